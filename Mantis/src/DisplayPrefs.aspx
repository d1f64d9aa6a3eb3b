<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="PreferencesMaster.master" Inherits="Mantis.DisplayPrefs" %>
<%@ Register TagPrefix="mc" Namespace="MantisControlsLib" Assembly="MantisControlsLib" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <h3>Display Preferences</h3>
  <p><asp:Label ID="Label1" runat="server" Text="Start page" AssociatedControlID="DropDownListPages" />
    <asp:DropDownList ID="DropDownListPages" runat="server">
      <asp:ListItem Value="Recent.aspx" Text="Recent Items" />
      <asp:ListItem Value="MyRecent.aspx" Text="My Recent Items" />
      <asp:ListItem Value="MyOpenItems.aspx" Text="My Open" />
      <asp:ListItem Value="OpenItems.aspx" Text="Open" />
      <asp:ListItem Value="AddItem.aspx" Text="Add" />
      <asp:ListItem Value="QueryItems.aspx" Text="Query" />
      <asp:ListItem Value="Summaries.aspx" Text="Summaries" />
    </asp:DropDownList></p>
  <p><asp:Label ID="Label2" runat="server" Text="Open items view" AssociatedControlID="DropDownListOpen" />
    <asp:DropDownList ID="DropDownListOpen" runat="server" /></p>
  <h4>Query result columns</h4>
  <mc:ColumnsCheckBoxList ID="CheckboxlistQueryCols" runat="server" RepeatColumns="3" />
  <p><asp:Button ID="buttonQueryDefault" runat="server" Text="Restore Defaults" /></p>
  <h4>Recent items</h4>
  <p><asp:Label ID="LabelNumRecentRows" runat="server" Text="Rows to show" AssociatedControlID="TextBoxNumRecentRows" />
    <asp:TextBox ID="TextBoxNumRecentRows" runat="server" Columns="4" /></p>
  <mc:ColumnsCheckBoxList ID="CheckboxlistRecent" runat="server" RepeatColumns="3" />
  <p><asp:Button ID="ButtonRecentDefault" runat="server" Text="Restore Defaults" /></p>
  <p><asp:Button ID="ButtonSubmit" runat="server" Text="Save" /> <asp:Button ID="ButtonCancel" runat="server" Text="Cancel" /></p>
  <p><asp:Label ID="LabelMessage" runat="server" EnableViewState="false" /></p>
</asp:Content>
