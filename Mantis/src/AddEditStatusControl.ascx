<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.AddEditStatusControl" %>
<%@ Register TagPrefix="mc" Namespace="MantisControlsLib" Assembly="MantisControlsLib" %>
<%@ Register TagPrefix="uc" TagName="ConfirmDelete" Src="ConfirmDelete.ascx" %>
<h4>Statuses</h4>
<uc:ConfirmDelete ID="confirmDelete" runat="server" Visible="false" />
<asp:DataGrid ID="DataGrid1" runat="server" AutoGenerateColumns="false">
  <Columns>
    <asp:BoundColumn HeaderText="ID" DataField="ID" ReadOnly="true" />
    <asp:BoundColumn HeaderText="Status" DataField="Label" />
    <asp:TemplateColumn HeaderText="Meaning">
      <ItemTemplate><asp:Label ID="LabelMeaning" runat="server" Text='<%# Eval("StatusMeaning") %>' Visible='<%# IsStatusMeaningVisible(Eval("ID")) %>' /></ItemTemplate>
      <EditItemTemplate><mc:StatusMeaningList ID="statusMeaning" runat="server" SelectedValue='<%# ((int)Eval("StatusMeaning")).ToString() %>'
        Visible='<%# IsStatusMeaningVisible(Eval("ID")) %>' /></EditItemTemplate>
    </asp:TemplateColumn>
    <asp:EditCommandColumn EditText="Edit" UpdateText="Update" CancelText="Cancel" />
    <asp:ButtonColumn CommandName="Delete" Text="Delete" />
  </Columns>
</asp:DataGrid>
<p><asp:Label ID="Label1" runat="server" Text="New status" AssociatedControlID="txtStatusName" /> <asp:TextBox ID="txtStatusName" runat="server" />
  <asp:Label ID="Label2" runat="server" Text="meaning" AssociatedControlID="DropDownList1" /> <mc:StatusMeaningList ID="DropDownList1" runat="server" />
  <asp:LinkButton ID="btnAddStatus" runat="server" Text="Add" /></p>
