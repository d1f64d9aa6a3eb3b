<%@ Page Language="C#" AutoEventWireup="false" Inherits="Mantis.Help" %>
<asp:PlaceHolder ID="PlaceHolder1" runat="server" />
