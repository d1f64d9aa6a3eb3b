<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.SortByMilestoneControl" %>
<%@ Register TagPrefix="mc" Namespace="MantisControlsLib" Assembly="MantisControlsLib" %>
<%@ Register TagPrefix="ajax" Namespace="AjaxControlToolkit" Assembly="AjaxControlToolkit" %>
<%@ Register TagPrefix="uc" TagName="QueryUpControl" Src="QueryUpControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="Caption" Src="Caption.ascx" %>
<%@ Register TagPrefix="uc" TagName="Clouds" Src="Clouds.ascx" %>
<%@ Register TagPrefix="uc" TagName="ListItemsControl" Src="ListItemsControl.ascx" %>
<mc:OpenTabs ID="OpenTabs1" runat="server" Visible="false" />
<uc:QueryUpControl ID="QueryUpControl1" runat="server" />
<uc:Caption ID="Caption1" runat="server" />
<ajax:HoverMenuExtender ID="HoverMenuClouds" runat="server" />
<uc:Clouds ID="_clouds" runat="server" Visible="false" />
<asp:Panel ID="PanelCollapse1" runat="server">
  <uc:ListItemsControl ID="ListItemsControlSingle" runat="server" />
</asp:Panel>
<asp:Repeater ID="Repeater1" runat="server">
  <ItemTemplate>
    <uc:Caption ID="Caption2" runat="server" />
    <uc:ListItemsControl ID="ListItemsControlMultiple" runat="server" />
  </ItemTemplate>
</asp:Repeater>
