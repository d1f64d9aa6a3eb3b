<%@ Page Language="C#" MasterPageFile="FortressServerHome.master" Inherits="MantisServiceLib.DragnetPage" Title="User's groups" %>
<%@ Register TagPrefix="uc" TagName="EditGroups" Src="EditGroups.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <h1>Groups of the user</h1>
  <uc:EditGroups ID="EditGroups1" runat="server" />
</asp:Content>
