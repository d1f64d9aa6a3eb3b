<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.GroupsGrid" %>
<%@ Register TagPrefix="uc" TagName="ConfirmDelete" Src="ConfirmDelete.ascx" %>
<asp:DataGrid ID="DataGridGroups" runat="server" AutoGenerateColumns="false">
  <Columns>
    <asp:BoundColumn HeaderText="ID" DataField="ID" />
    <asp:BoundColumn HeaderText="Name" DataField="Name" />
    <asp:BoundColumn HeaderText="Description" DataField="Description" />
    <asp:BoundColumn HeaderText="Project" DataField="ProjectID" />
    <asp:ButtonColumn Text="Modify" CommandName="Modify" />
    <asp:ButtonColumn Text="Delete" CommandName="Delete" />
    <asp:BoundColumn HeaderText="Status" DataField="Status" />
  </Columns>
</asp:DataGrid>
<uc:ConfirmDelete ID="cd" runat="server" Visible="false" />
