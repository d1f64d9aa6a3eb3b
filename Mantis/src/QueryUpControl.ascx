<%@ Control Language="C#" AutoEventWireup="true" Inherits="Mantis.QueryUpControl" %>
<%@ Register TagPrefix="mc" Namespace="MantisControlsLib" Assembly="MantisControlsLib" %>
<%@ Register TagPrefix="iee" Namespace="InlineEditExtender" Assembly="AjaxControlToolkit" %>
<ul>
<asp:Repeater ID="Repeater1" runat="server" EnableViewState="false" OnItemCreated="Repeater1_ItemCreated">
  <ItemTemplate>
    <li>
      <%# Eval("Prefix") %>
      <asp:Label ID="LabelValues" runat="server" Text='<%# Eval("ValueString") %>' />
      <asp:HiddenField ID="HiddenFieldCheckedValues" runat="server" />
      <asp:TextBox ID="TextBox1" runat="server" Text='<%# Eval("ValueString") %>'
          Visible='<%# (MantisLib.QueryUpDisplayType)Eval("DisplayType") != MantisLib.QueryUpDisplayType.select_multi %>' />
      <asp:Panel ID="CheckBoxPanel" runat="server"
          Visible='<%# (MantisLib.QueryUpDisplayType)Eval("DisplayType") == MantisLib.QueryUpDisplayType.select_multi %>'>
        <mc:CheckBoxRepeater ID="valRepeater" runat="server" RepeatLayout="Flow" />
        <asp:HyperLink ID="LinkButtonOK" runat="server" Text="OK" />
        <asp:HyperLink ID="LinkButtonClose" runat="server" Text="Close" />
      </asp:Panel>
      <iee:InlineEditExtenderExtender ID="InlineEditExtender1" runat="server" />
    </li>
  </ItemTemplate>
</asp:Repeater>
</ul>
<asp:LinkButton ID="LinkButton1" runat="server" Text="Refresh" OnClick="LinkButtonRefresh_Click" />
