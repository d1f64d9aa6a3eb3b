<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="FortressItemTracking.master" Inherits="Mantis.AuditDetails" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <h3>Details</h3>
  <table>
    <tr><th>Old Value</th><th>New Value</th></tr>
    <tr><td valign="top"><asp:Label ID="LabelOld" runat="server" /></td><td valign="top"><asp:Label ID="LabelNew" runat="server" /></td></tr>
  </table>
</asp:Content>
