<%@ Control Language="C#" AutoEventWireup="true" Inherits="Mantis.SaveQueryControl" %>
<%@ Register TagPrefix="ajax" Namespace="AjaxControlToolkit" Assembly="AjaxControlToolkit" %>
<a id="linkSaveQuery" runat="server">Save Query</a>
<asp:Panel ID="Panel1" runat="server">
  <div id="savequeryas" runat="server">
    <h4 id="h1s" runat="server">Save query as</h4>
    <asp:TextBox ID="TextBoxName" runat="server" />
    <asp:Button ID="Button1" runat="server" Text="Save" OnClick="Button1_Click1" />
    <asp:Button ID="ButtonCancel" runat="server" Text="Cancel" />
  </div>
</asp:Panel>
<ajax:ModalPopupExtender ID="ModalPopupExtender1" runat="server" TargetControlID="linkSaveQuery" PopupControlID="Panel1" />
