<%@ Control Language="C#" AutoEventWireup="true" Inherits="Mantis.QueryCheckBoxes" %>
<%@ Register TagPrefix="mq" Namespace="Mantis" Assembly="Mantis" %>
<p><asp:CheckBox ID="CheckBoxHideInactive" runat="server" AutoPostBack="true" Text="Hide inactive users and milestones"
    OnCheckedChanged="CheckBoxHideInactive_CheckedChanged" /></p>
<table>
  <tr>
    <td valign="top"><mq:MyQueryTreeView ID="MyQueryTreeView1" runat="server" ShowCheckBoxes="All" ShowExpandCollapse="true"
        OnSelectedNodeChanged="MyQueryTreeView1_SelectedNodeChanged" /></td>
    <td valign="top"><mq:MyQueryTreeView ID="MyQueryTreeView2" runat="server" ShowCheckBoxes="All" ShowExpandCollapse="true"
        OnSelectedNodeChanged="MyQueryTreeView1_SelectedNodeChanged1" /></td>
  </tr>
</table>
<table>
  <tr><td><asp:Label ID="LabelVersion" runat="server" Text="Version:" AssociatedControlID="TextBoxVersion" /></td>
    <td><asp:TextBox ID="TextBoxVersion" runat="server" /></td></tr>
  <tr><td><asp:Label ID="LabelCustom1" runat="server" AssociatedControlID="TextBoxCustom1" /></td>
    <td><asp:TextBox ID="TextBoxCustom1" runat="server" /></td></tr>
  <tr><td><asp:Label ID="LabelCustom2" runat="server" AssociatedControlID="TextBoxCustom2" /></td>
    <td><asp:TextBox ID="TextBoxCustom2" runat="server" /></td></tr>
</table>
