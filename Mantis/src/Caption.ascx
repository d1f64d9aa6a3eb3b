<%@ Control Language="C#" AutoEventWireup="true" Inherits="Mantis.Caption" %>
<%@ Register TagPrefix="ajax" Namespace="AjaxControlToolkit" Assembly="AjaxControlToolkit" %>
<%@ Register TagPrefix="uc" TagName="SaveQueryControl" Src="SaveQueryControl.ascx" %>
<h3 id="GridViewCaption" runat="server">
  <asp:Image ID="Image1" runat="server" ImageUrl="Style/Images/collapse.png" AlternateText="Collapse" />
  <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional" RenderMode="Inline">
    <ContentTemplate><asp:Label ID="LabelCaption" runat="server" /></ContentTemplate>
  </asp:UpdatePanel>
</h3>
<ul id="menuButtons" runat="server">
  <li><asp:HyperLink ID="HyperLinkView" runat="server" Text="View" />
    <asp:Panel ID="viewmenu" runat="server">
      <ul>
        <li><asp:HyperLink ID="ButtonGrouped" runat="server" /></li>
        <li><asp:HyperLink ID="ButtonCustomize" runat="server" Text="Customize" /></li>
        <li id="liSaveQuery" runat="server"><uc:SaveQueryControl ID="SaveQueryControl1" runat="server" /></li>
        <li id="liCloud" runat="server"><asp:HyperLink ID="LinkShowCloud" runat="server" Text="Clouds" /></li>
        <li><asp:LinkButton ID="LinkButtonAll" runat="server" Text="Show all" OnClick="LinkButtonAll_Click" /></li>
      </ul>
    </asp:Panel>
  </li>
</ul>
<ajax:HoverMenuExtender ID="hmview" runat="server" />
<ajax:CollapsiblePanelExtender ID="cPanel" runat="server" />
