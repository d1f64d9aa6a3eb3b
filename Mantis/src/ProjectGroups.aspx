<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="FortressItemTracking.master" Inherits="Mantis.ProjectGroups" Title="Groups" %>
<%@ Register TagPrefix="uc" TagName="GroupsGrid" Src="GroupsGrid.ascx" %>
<%@ Register TagPrefix="uc" TagName="EditPublicGroups" Src="EditPublicGroups.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <h1>Groups</h1>
  <uc:GroupsGrid ID="GroupsGrid1" runat="server" />
  <uc:EditPublicGroups ID="EditPublicGroups1" runat="server" />
  <p><asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" /></p>
</asp:Content>
