<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.AddEditPriorityControl" %>
<%@ Register TagPrefix="uc" TagName="ConfirmDelete" Src="ConfirmDelete.ascx" %>
<h4>Priorities</h4>
<uc:ConfirmDelete ID="confirmDelete" runat="server" Visible="false" />
<asp:DataGrid ID="DataGrid1" runat="server" AutoGenerateColumns="false">
  <Columns>
    <asp:BoundColumn HeaderText="ID" DataField="ID" ReadOnly="true" />
    <asp:BoundColumn HeaderText="Priority" DataField="Label" />
    <asp:EditCommandColumn EditText="Edit" UpdateText="Update" CancelText="Cancel" />
    <asp:ButtonColumn CommandName="Delete" Text="Delete" />
  </Columns>
</asp:DataGrid>
<p><asp:Label ID="Label1" runat="server" Text="New priority" AssociatedControlID="txtPriorityName" /> <asp:TextBox ID="txtPriorityName" runat="server" />
  <asp:LinkButton ID="btnAddPriority" runat="server" Text="Add" /></p>
