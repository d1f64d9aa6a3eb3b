<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.AddEditCommentControl" %>
<table>
  <tr><td colspan="2"><asp:Label ID="LabelHeader" runat="server" Text="Add Comment" /></td></tr>
  <tr id="error" runat="server" visible="false"><td colspan="2"><asp:Label ID="LabelError" runat="server" /></td></tr>
  <tr><td>Subject:</td><td><asp:TextBox ID="TextBoxSubject" runat="server" Columns="80" /></td></tr>
  <tr><td><asp:Label ID="LabelBody" runat="server" Text="Body:" /></td><td><asp:TextBox ID="TextBoxDetails" runat="server" TextMode="MultiLine" Rows="8" Columns="80" /><br />
    <asp:CheckBox ID="CheckBoxUseHTML" runat="server" Text="Body is HTML" /></td></tr>
  <tr id="AttachmentRow" runat="server" visible="false"><td>Attachment:</td><td><asp:FileUpload ID="FileUpload1" runat="server" /> <asp:TextBox ID="TextBoxAttDesc" runat="server" /></td></tr>
  <tr><td></td><td><asp:Button ID="ButtonUpdate" runat="server" Text="Add Comment" OnClick="ButtonUpdate_Click" /></td></tr>
</table>
