<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.QueryItemsControl" %>
<%@ Register TagPrefix="mc" Namespace="MantisControlsLib" Assembly="MantisControlsLib" %>
<%@ Register TagPrefix="uc" TagName="QueryCheckBoxes" Src="Querying.ascx" %>
<p>Saved query: <mc:SavedQueryList ID="SavedQueryList1" runat="server" AutoPostBack="true"
    OnSelectedIndexChanged="SavedQueryList1_SelectedIndexChanged" /></p>
<h4>Keywords</h4>
<p><asp:TextBox ID="textBoxKeyword" runat="server" Columns="40" />
  in <asp:CheckBox ID="CheckBoxDesc" runat="server" Text="Description" Checked="true" />
  <asp:CheckBox ID="CheckBoxDetails" runat="server" Text="Details" />
  <asp:CheckBox ID="CheckBoxComment" runat="server" Text="Comments" /></p>
<h4>Fields</h4>
<uc:QueryCheckBoxes ID="QueryTree1" runat="server" />
<h4>Dates</h4>
<table>
  <tr><td>From</td>
    <td><asp:TextBox ID="textBoxFrom" runat="server" />
      <asp:ImageButton ID="ImageButtonCalFrom" runat="server" AlternateText="Pick a date" CausesValidation="false" />
      <asp:Label ID="LabelFromInvalid" runat="server" Visible="false" EnableViewState="false" Text="Not a valid date" />
      <asp:Calendar ID="CalendarFrom" runat="server" Visible="false" /></td></tr>
  <tr><td>To</td>
    <td><asp:TextBox ID="textBoxTo" runat="server" />
      <asp:ImageButton ID="ImageButtonCalTo" runat="server" AlternateText="Pick a date" CausesValidation="false" />
      <asp:Label ID="LabelToInvalid" runat="server" Visible="false" EnableViewState="false" Text="Not a valid date" />
      <asp:Calendar ID="CalendarTo" runat="server" Visible="false" /></td></tr>
  <tr><td>Items</td>
    <td><asp:CheckBox ID="CheckBoxAdded" runat="server" Text="Added" Checked="true" />
      <asp:CheckBox ID="CheckBoxUpdated" runat="server" Text="Updated" />
      <asp:CheckBox ID="CheckBoxCommented" runat="server" Text="Commented" /></td></tr>
</table>
<h4>Tags</h4>
<p><asp:DropDownList ID="DropDownListTagFilterType" runat="server">
    <asp:ListItem Text="Any of these tags" Value="any" />
    <asp:ListItem Text="All of these tags" Value="all" />
    <asp:ListItem Text="Items with no tags" Value="none" />
  </asp:DropDownList>
  <asp:TextBox ID="TextBoxTags" runat="server" Columns="40" /></p>
<div id="divTagsButton" runat="server">Tags</div>
<mc:TagCloudFloaty ID="CloudTags" runat="server" />
<h4>Sort</h4>
<p>First by <mc:SortList ID="sortListPrimary" runat="server" /> then by <mc:SortList ID="sortListSecondary" runat="server" /></p>
<p><asp:Button ID="buttonSubmit" runat="server" Text="Query" /> <asp:Button ID="buttonCancel" runat="server" Text="Cancel" CausesValidation="false" /></p>
