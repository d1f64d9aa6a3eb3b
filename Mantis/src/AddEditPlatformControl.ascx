<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.AddEditPlatformControl" %>
<%@ Register TagPrefix="uc" TagName="ConfirmDelete" Src="ConfirmDelete.ascx" %>
<h4>Platforms</h4>
<uc:ConfirmDelete ID="confirmDelete" runat="server" Visible="false" />
<asp:DataGrid ID="DataGrid1" runat="server" AutoGenerateColumns="false">
  <Columns>
    <asp:BoundColumn HeaderText="ID" DataField="ID" ReadOnly="true" />
    <asp:BoundColumn HeaderText="Platform" DataField="Label" />
    <asp:EditCommandColumn EditText="Edit" UpdateText="Update" CancelText="Cancel" />
    <asp:ButtonColumn CommandName="Delete" Text="Delete" />
  </Columns>
</asp:DataGrid>
<p><asp:Label ID="Label1" runat="server" Text="New platform" AssociatedControlID="txtTypeName" /> <asp:TextBox ID="txtTypeName" runat="server" />
  <asp:LinkButton ID="btnAddType" runat="server" Text="Add" /></p>
