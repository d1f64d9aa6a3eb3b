<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.ConfirmDelete" %>
<p><asp:Label ID="LblMessage" runat="server" /></p>
<p><asp:Button ID="btnDelete" runat="server" Text="Delete" CausesValidation="false" /> <asp:Button ID="btnCancel" runat="server" Text="Cancel" CausesValidation="false" /></p>
