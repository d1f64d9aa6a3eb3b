<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.AddEditGroupControl" %>
<%@ Register TagPrefix="mc" Namespace="MantisControlsLib" Assembly="MantisControlsLib" %>
<%@ Register TagPrefix="uc" TagName="EditUsersInGroup" Src="EditUsersInGroup.ascx" %>
<asp:ValidationSummary ID="ValidationSummary1" runat="server" />
<table>
  <tr id="projectrow" runat="server">
    <td><asp:Label ID="lblProject" runat="server" Text="Project" AssociatedControlID="ProjectDropDownList" /></td>
    <td><mc:ProjectDropDownList ID="ProjectDropDownList" runat="server" /></td>
  </tr>
  <tr>
    <td><asp:Label ID="lblGroupName" runat="server" Text="Group name" AssociatedControlID="txtGroupName" /></td>
    <td><asp:TextBox ID="txtGroupName" runat="server" />
      <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtGroupName" Display="Dynamic"
        ErrorMessage="A group needs a name." Text="*" /></td>
  </tr>
  <tr>
    <td><asp:Label ID="lblDescription" runat="server" Text="Description" AssociatedControlID="txtDesc" /></td>
    <td><asp:TextBox ID="txtDesc" runat="server" TextMode="MultiLine" Rows="3" Columns="40" /></td>
  </tr>
</table>
<uc:EditUsersInGroup ID="ctrlEditUsers" runat="server" />
<p><asp:Button ID="ButtonSubmit" runat="server" Text="Save" /> <asp:Button ID="ButtonCancel" runat="server" Text="Cancel" CausesValidation="false" /></p>
