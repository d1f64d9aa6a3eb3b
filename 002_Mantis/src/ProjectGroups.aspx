<%@ Page Language="C#" MasterPageFile="FortressItemTracking.master" Inherits="MantisServiceLib.DragnetPage" Title="Groups" %>
<%@ Register TagPrefix="uc" TagName="GroupsGrid" Src="GroupsGrid.ascx" %>
<%@ Register TagPrefix="uc" TagName="EditPublicGroups" Src="EditPublicGroups.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <h1>Groups</h1>
  <uc:GroupsGrid ID="GroupsGrid1" runat="server" />
  <uc:EditPublicGroups ID="EditPublicGroups1" runat="server" />
</asp:Content>
