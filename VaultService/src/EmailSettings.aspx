<%@ Page Language="C#" Inherits="VaultService.EmailSettings" %>
<%@ Register TagPrefix="ajax" Namespace="AjaxControlToolkit" Assembly="AjaxControlToolkit" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>E-mail Settings</title></head>
<body>
  <form id="EmailSettingsForm" runat="server">
    <h2>E-mail Settings</h2>
    <table>
      <tr><td>SMTP server</td><td><asp:TextBox ID="TextBoxSMTPServer" runat="server" /></td></tr>
      <tr><td>SMTP port</td><td><asp:TextBox ID="TextBoxSMTPPort" runat="server" /></td></tr>
      <tr><td></td><td><asp:CheckBox ID="CheckBoxUseSSL" runat="server" Text="Use SSL" /></td></tr>
      <tr><td>User name</td><td><asp:TextBox ID="TextBoxSMTPAuthUser" runat="server" /></td></tr>
      <tr><td>Password</td><td><asp:TextBox ID="TextBoxSMTPPassword" runat="server" TextMode="Password" /></td></tr>
      <tr><td>From address</td><td><asp:TextBox ID="TextBoxFromAddress" runat="server" /></td></tr>
      <tr><td>Server URL</td><td><asp:TextBox ID="TextBoxServerURL" runat="server" /></td></tr>
      <tr><td>Digest send time</td><td><asp:TextBox ID="TextBoxDigestSendTime" runat="server" /></td></tr>
    </table>
    <asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" />
    <asp:LinkButton ID="LinkButtonOpenTestEmail" runat="server" Text="Send a test message" OnClientClick="return false;" />
    <asp:Panel ID="PanelTestEmail" runat="server">
      Test address: <asp:TextBox ID="TestEmailAddress" runat="server" />
      <asp:Button ID="ButtonSendTestEmail" runat="server" Text="Send" OnClick="ButtonSendTestEmail_Click" />
      <asp:Button ID="ButtonCancelTestEmail" runat="server" Text="Cancel" OnClientClick="return false;" />
    </asp:Panel>
    <ajax:AnimationExtender ID="AnimationExtender2" runat="server" TargetControlID="ButtonSendTestEmail" />
    <ajax:ModalPopupExtender ID="PanelTestEmail_ModalPopupExtender" runat="server" TargetControlID="LinkButtonOpenTestEmail" PopupControlID="PanelTestEmail" />
  </form>
</body>
</html>
