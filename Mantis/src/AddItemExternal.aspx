<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="FortressMain.Master" Inherits="Mantis.AddItemExternal" %>
<%@ Register TagPrefix="mc" Namespace="MantisControlsLib" Assembly="MantisControlsLib" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBody" runat="server">
  <h1>Add an Item</h1>
  <p><asp:Label ID="LabelError" runat="server" /></p>
  <asp:ValidationSummary ID="ValidationSummary1" runat="server" />
  <table>
    <tr><td>Title:</td><td><asp:TextBox ID="txtDesc" runat="server" Columns="80" />
      <asp:RequiredFieldValidator ID="rfvDesc" runat="server" ControlToValidate="txtDesc" ErrorMessage="A title is required." Text="*" /></td></tr>
    <tr><td>Details:</td><td><asp:TextBox ID="txtDetails" runat="server" TextMode="MultiLine" Rows="10" Columns="80" />
      <asp:RequiredFieldValidator ID="rfvDetails" runat="server" ControlToValidate="txtDetails" ErrorMessage="Details are required." Text="*" /></td></tr>
    <tr><td>Type:</td><td><mc:TypeListBox ID="TypeListBox1" runat="server" /></td></tr>
    <tr><td>Category:</td><td><mc:CategoriesListBox ID="CategoriesListBox1" runat="server" /></td></tr>
    <tr><td>Platform:</td><td><mc:PlatformListBox ID="PlatformListBox1" runat="server" /></td></tr>
    <tr><td>Version:</td><td><asp:TextBox ID="txtVersion" runat="server" /></td></tr>
    <tr id="trCustom1" runat="server" visible="false"><td><asp:Label ID="lblCust1" runat="server" /></td><td><asp:TextBox ID="txtCust1" runat="server" /><asp:PlaceHolder ID="PlaceHolderC1" runat="server" /></td></tr>
    <tr id="trCustom2" runat="server" visible="false"><td><asp:Label ID="lblCust2" runat="server" /></td><td><asp:TextBox ID="txtCust2" runat="server" /><asp:PlaceHolder ID="PlaceHolderC2" runat="server" /></td></tr>
    <tr><td>Attachment:</td><td><input type="file" id="fileUpload" runat="server" /></td></tr>
    <tr><td>Attachment description:</td><td><asp:TextBox ID="txtAttachDesc" runat="server" Columns="60" /></td></tr>
  </table>
  <p><asp:Button ID="btnSubmit" runat="server" Text="Submit" /></p>
</asp:Content>
