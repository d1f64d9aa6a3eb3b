<%@ Page Language="C#" AutoEventWireup="false" Inherits="Mantis.Login" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Log in</title></head>
<body>
<form id="form1" runat="server">
  <h1>Log in</h1>
  <p>User name <asp:TextBox ID="TextBoxUser" runat="server" /></p>
  <p>Password <asp:TextBox ID="TextBoxPassword" runat="server" TextMode="Password" /></p>
  <p><asp:Button ID="ButtonLogin" runat="server" Text="Log in" /></p>
  <p><asp:Label ID="LabelMessage" runat="server" EnableViewState="false" /></p>
</form>
</body>
</html>
