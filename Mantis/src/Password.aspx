<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="PreferencesMaster.master" Inherits="Mantis.Password" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <h3>Change Password</h3>
  <asp:ValidationSummary ID="ValidationSummary1" runat="server" />
  <table>
    <tr><td>Old password</td><td><asp:TextBox ID="TextBoxOld" runat="server" TextMode="Password" /></td></tr>
    <tr><td>New password</td><td><asp:TextBox ID="TextBoxNew" runat="server" TextMode="Password" /></td></tr>
    <tr><td>Retype new password</td><td><asp:TextBox ID="TextboxRetype" runat="server" TextMode="Password" />
      <asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="TextboxRetype" ControlToCompare="TextBoxNew"
        Operator="Equal" Type="String" Display="Dynamic" ErrorMessage="The new password and its confirmation do not match." Text="*" /></td></tr>
  </table>
  <p><asp:Button ID="buttonSubmit" runat="server" Text="Change Password" /></p>
  <p><asp:Label ID="LabelMessage" runat="server" EnableViewState="false" /></p>
</asp:Content>
