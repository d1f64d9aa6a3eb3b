<%@ Page Language="C#" AutoEventWireup="false" Inherits="Mantis.Error" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Error</title></head>
<body>
<form id="form1" runat="server">
  <h1>Error</h1>
  <p><asp:Label ID="LabelMessage" runat="server" /></p>
  <p><asp:HyperLink ID="LinkLogin" runat="server" Visible="false" Text="Log in" NavigateUrl="Login.aspx" /></p>
</form>
</body>
</html>
