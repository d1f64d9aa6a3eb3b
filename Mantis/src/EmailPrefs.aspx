<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="PreferencesMaster.master" Inherits="Mantis.EmailPrefs" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <h3>Email Preferences</h3>
  <p><asp:CheckBox ID="CheckBoxHTML" runat="server" Text="Send email as HTML" /></p>
  <asp:Panel ID="ProjectDiv" runat="server" Visible="false">
    <h4><asp:Literal ID="LiteralProjTitle" runat="server" /></h4>
    <p><asp:CheckBox ID="CheckBoxProject" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxProject_CheckedChanged" />
      <asp:DropDownList ID="DropDownListProject" runat="server" /></p>
  </asp:Panel>
  <h4>Global Options</h4>
  <p><asp:CheckBox ID="CheckBoxGlobal" runat="server" AutoPostBack="true" Text="Send email on activity for items in all projects" OnCheckedChanged="CheckBoxGlobal_CheckedChanged" />
    <asp:DropDownList ID="DropDownListGlobal" runat="server" /></p>
  <p><asp:Button ID="ButtonSubmit" runat="server" Text="Save" /></p>
  <p><asp:Label ID="labelMessage" runat="server" EnableViewState="false" /></p>
</asp:Content>
