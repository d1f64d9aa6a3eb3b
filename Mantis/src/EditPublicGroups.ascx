<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.EditPublicGroups" %>
<p><asp:Label ID="lblHeader" runat="server" Text="Public access groups" /></p>
<p><asp:Label ID="lblMessage" runat="server" Text="Members of the assigned groups have public access only: the items they file are public." /></p>
<table>
  <tr>
    <td><asp:Label ID="lblUnassigned" runat="server" Text="Groups" /><br />
      <asp:ListBox ID="lbUnAssigned" runat="server" SelectionMode="Multiple" Rows="8" DataTextField="Name" DataValueField="ID" /></td>
    <td><asp:Button ID="btnRight" runat="server" Text="&gt;" CausesValidation="false" /><br />
      <asp:Button ID="btnAllRight" runat="server" Text="&gt;&gt;" CausesValidation="false" /><br />
      <asp:Button ID="btnAllLeft" runat="server" Text="&lt;&lt;" CausesValidation="false" /><br />
      <asp:Button ID="btnLeft" runat="server" Text="&lt;" CausesValidation="false" /></td>
    <td><asp:Label ID="lblAssigned" runat="server" Text="Public groups" /><br />
      <asp:ListBox ID="lbAssigned" runat="server" SelectionMode="Multiple" Rows="8" DataTextField="Name" DataValueField="ID" /></td>
  </tr>
</table>
<asp:Label ID="Label1" runat="server" />
