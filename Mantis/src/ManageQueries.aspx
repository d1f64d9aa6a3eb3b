<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="PreferencesMaster.master" Inherits="Mantis.ManageQueries" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <asp:Label ID="LabelNone" runat="server" Visible="false" Text="You have no saved queries." />
  <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false"
      OnRowEditing="GridView1_RowEditing" OnRowUpdating="GridView1_RowUpdating" OnRowCancelingEdit="GridView1_RowCancelingEdit">
    <Columns>
      <asp:CommandField ShowEditButton="true" EditText="Rename" UpdateText="Save" CancelText="Cancel" />
      <asp:TemplateField HeaderText="Name">
        <ItemTemplate>
          <asp:HyperLink ID="HyperLinkQuery" runat="server" Text='<%# Server.HtmlEncode((string)Eval("Name")) %>'
            NavigateUrl='<%# GetURLBase() + "&qid=" + Eval("QueryID") %>' />
        </ItemTemplate>
        <EditItemTemplate>
          <asp:TextBox ID="TextBoxName" runat="server" Text='<%# Bind("Name") %>' />
        </EditItemTemplate>
      </asp:TemplateField>
      <asp:TemplateField HeaderText="Description">
        <ItemTemplate><%# GetDescription(Container.DataItem) %></ItemTemplate>
      </asp:TemplateField>
      <asp:TemplateField>
        <ItemTemplate>
          <asp:Button ID="ButtonOK" runat="server" Text="Delete" CommandArgument='<%# Eval("QueryID") %>' OnClick="ButtonOK_Click" />
        </ItemTemplate>
      </asp:TemplateField>
    </Columns>
  </asp:GridView>
</asp:Content>
