<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.AddEditItemControl" %>
<%@ Register TagPrefix="mc" Namespace="MantisControlsLib" Assembly="MantisControlsLib" %>
<asp:ValidationSummary ID="ValidationSummary1" runat="server" />
<table>
  <tr><td>Title:</td><td><asp:TextBox ID="txtDesc" runat="server" Columns="80" />
    <asp:RequiredFieldValidator ID="rfvDesc" runat="server" ControlToValidate="txtDesc" ErrorMessage="A title is required." Text="*" /></td></tr>
  <tr><td>Details:</td><td><asp:TextBox ID="txtDetails" runat="server" TextMode="MultiLine" Rows="10" Columns="80" /><br />
    <asp:CheckBox ID="chkHTMLDetails" runat="server" Text="Details are HTML" /></td></tr>
  <tr><td>Type:</td><td><mc:TypeListBox ID="TypeListBox1" runat="server" /></td></tr>
  <tr><td>Priority:</td><td><mc:PriorityListBox ID="PriorityListBox1" runat="server" /></td></tr>
  <tr><td>Platform:</td><td><mc:PlatformListBox ID="PlatformListBox1" runat="server" /></td></tr>
  <tr><td>Category:</td><td><mc:CategoriesListBox ID="CategoriesListBox1" runat="server" /></td></tr>
  <tr><td>Milestone:</td><td><mc:MilestonesListBox ID="MilestonesListBox1" runat="server" /></td></tr>
  <tr><td>Assignee:</td><td><mc:UserDropDownList ID="UserDropDownList1" runat="server" /></td></tr>
  <tr><td>Resolver:</td><td><mc:UserDropDownList ID="UserdropdownlistResolver" runat="server" /></td></tr>
  <tr id="trPrivate" runat="server"><td>Public:</td><td><asp:CheckBox ID="chkPublic" runat="server" Text="Visible to public users" /></td></tr>
  <tr><td>Version:</td><td><asp:TextBox ID="txtVersion" runat="server" /></td></tr>
  <tr><td>Time estimate:</td><td><asp:TextBox ID="txtTimeEstimate" runat="server" Columns="6" />
    <asp:RegularExpressionValidator ID="RegularExpressionValidator2" runat="server" ControlToValidate="txtTimeEstimate" ValidationExpression="\d*" ErrorMessage="The time estimate must be a whole number." Text="*" />
    <mc:TimeUnitListBox ID="TimeUnitListBox1" runat="server" /></td></tr>
  <tr><td>Due date:</td><td><asp:TextBox ID="txtDueDate" runat="server" />
    <asp:ImageButton ID="ImageButtonCalendar" runat="server" AlternateText="Calendar" OnClick="ImageButtonCalendar_Click" CausesValidation="false" />
    <asp:Label ID="LabelDueDateError" runat="server" Visible="false" Text="The due date is not a valid date." /></td></tr>
  <tr id="trCalRow" runat="server" visible="false"><td></td><td><asp:Calendar ID="DueDateCal" runat="server" Visible="false" OnSelectionChanged="DueDateCal_SelectionChanged" /></td></tr>
  <tr><td><asp:Label ID="lblCust1" runat="server" /></td><td><asp:TextBox ID="txtCust1" runat="server" /></td></tr>
  <tr><td><asp:Label ID="lblCust2" runat="server" /></td><td><asp:TextBox ID="txtCust2" runat="server" /></td></tr>
  <tr><td>Tags:</td><td><asp:TextBox ID="TextBoxTags" runat="server" Columns="60" />
    <div id="divTagsButton" runat="server">Tags...</div>
    <mc:TagCloudFloaty ID="CloudTags" runat="server" /></td></tr>
  <tr><td>Attachment:</td><td><input type="file" id="fileUpload" runat="server" /></td></tr>
  <tr><td>Attachment description:</td><td><asp:TextBox ID="txtAttachDesc" runat="server" Columns="60" /></td></tr>
</table>
<p><asp:Button ID="btnSubmit" runat="server" Text="Submit" /> <asp:Button ID="btnCancel" runat="server" Text="Cancel" CausesValidation="false" /></p>
