<%@ Page Language="C#" AutoEventWireup="false" Inherits="Mantis.MyRecent" MasterPageFile="FortressItemTracking.master" %>
<%@ Register TagPrefix="mc" Namespace="MantisControlsLib" Assembly="MantisControlsLib" %>
<%@ Register TagPrefix="uc" TagName="Caption" Src="Caption.ascx" %>
<%@ Register TagPrefix="uc" TagName="ListItemsControl" Src="ListItemsControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderButtonsInProject" runat="server">
  <asp:LinkButton ID="ButtonCustomize" runat="server" Text="Customize" OnClick="ButtonCustomize_Click" />
</asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <mc:ProjectTitle ID="ProjectTitle1" runat="server" />
  <uc:Caption ID="CaptionAdded" runat="server" Text="Added" />
  <asp:Panel ID="Panel1" runat="server">
    <uc:ListItemsControl ID="ListItemsControlAdded" runat="server" Type="Created" OnRefreshNeeded="ItemRefreshNeeded" />
  </asp:Panel>
  <uc:Caption ID="CaptionUpdated" runat="server" Text="Updated" />
  <asp:Panel ID="Panel2" runat="server">
    <uc:ListItemsControl ID="ListItemsControlUpdated" runat="server" Type="Updated" OnRefreshNeeded="ItemRefreshNeeded" />
  </asp:Panel>
  <uc:Caption ID="CaptionCommented" runat="server" Text="Commented" />
  <asp:Panel ID="Panel3" runat="server">
    <uc:ListItemsControl ID="ListItemsControlCommented" runat="server" Type="Commented" OnRefreshNeeded="ItemRefreshNeeded" />
  </asp:Panel>
</asp:Content>
