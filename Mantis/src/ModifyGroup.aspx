<%@ Page Language="C#" MasterPageFile="FortressItemTracking.master" Inherits="MantisServiceLib.DragnetPage" Title="Group" %>
<%@ Register TagPrefix="uc" TagName="AddEditGroupControl" Src="AddEditGroupControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <h1>Group</h1>
  <uc:AddEditGroupControl ID="AddEditGroupControl1" runat="server" IsAdd="false" />
</asp:Content>
