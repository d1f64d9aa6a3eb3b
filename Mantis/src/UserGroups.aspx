<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="FortressServerHome.master" Inherits="Mantis.UserGroups" Title="User's groups" %>
<%@ Register TagPrefix="uc" TagName="EditGroups" Src="EditGroups.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <h1>Groups of the user</h1>
  <uc:EditGroups ID="EditGroups1" runat="server" />
  <p><asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" /></p>
</asp:Content>
