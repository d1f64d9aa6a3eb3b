<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.EditUsersInGroup" %>
<table>
  <tr>
    <td>Users<br /><asp:ListBox ID="lbUnAssigned" runat="server" SelectionMode="Multiple" Rows="8" DataTextField="Label" DataValueField="ID" /></td>
    <td><asp:Button ID="btnRight" runat="server" Text="&gt;" CausesValidation="false" /><br />
      <asp:Button ID="btnAllRight" runat="server" Text="&gt;&gt;" CausesValidation="false" /><br />
      <asp:Button ID="btnAllLeft" runat="server" Text="&lt;&lt;" CausesValidation="false" /><br />
      <asp:Button ID="btnLeft" runat="server" Text="&lt;" CausesValidation="false" /></td>
    <td><asp:Label ID="lblAssigned" runat="server" Text="Members" /><br />
      <asp:ListBox ID="lbAssigned" runat="server" SelectionMode="Multiple" Rows="8" DataTextField="Label" DataValueField="ID" /></td>
  </tr>
</table>
