<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="FortressServerHome.master" Inherits="Mantis.Default" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <asp:Label ID="LabelError" runat="server" Visible="false" />
  <asp:Label ID="LabelError2" runat="server" Visible="false" Text="Add a project on the server's admin pages." />
  <asp:PlaceHolder ID="PlaceHolder1" runat="server" />
</asp:Content>
