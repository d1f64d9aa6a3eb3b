<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.GoToControl" %>
<asp:TextBox ID="txtGoto" runat="server" /> <asp:Button ID="btnGoto" runat="server" Text="Go" />
