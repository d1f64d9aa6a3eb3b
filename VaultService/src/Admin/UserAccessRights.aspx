<%@ Page Language="C#" MasterPageFile="~/AdminMaster.Master" Inherits="VaultService.Admin.UserAccessRights" %>
<%@ Register TagPrefix="vwl" Namespace="VaultWebLib" Assembly="VaultWebLib" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <vwl:CustomCaption ID="cc1" runat="server" Text="Repositories" />
  <asp:GridView ID="GridViewRepositories" runat="server" DataSourceID="ObjectDataSourceRepositories" AllowSorting="true" AutoGenerateColumns="false">
    <Columns>
      <asp:BoundField HeaderText="Repository" DataField="Name" SortExpression="Name" />
      <asp:BoundField HeaderText="Access" DataField="Access" SortExpression="Access" />
    </Columns>
  </asp:GridView>
  <vwl:CustomCaption ID="cc2" runat="server" Text="Folder rights" />
  <asp:GridView ID="GridViewFolders" runat="server" DataSourceID="ObjectDataSourceFolders" AutoGenerateColumns="false" EmptyDataText="None">
    <Columns>
      <asp:BoundField HeaderText="Repository" DataField="Name" />
      <asp:BoundField HeaderText="Folder" DataField="Path" />
      <asp:BoundField HeaderText="Rights" DataField="Access" />
    </Columns>
  </asp:GridView>
  <span id="spanProjectAccess" runat="server">
    <vwl:CustomCaption ID="cc3" runat="server" Text="Project groups" />
    <asp:GridView ID="GridViewProjects" runat="server" DataSourceID="ObjectDataSourceProjects" AutoGenerateColumns="false" EmptyDataText="None">
      <Columns>
        <asp:BoundField HeaderText="Project" DataField="Name" />
        <asp:BoundField HeaderText="Group" DataField="Path" />
      </Columns>
    </asp:GridView>
  </span>
  <asp:Button ID="ButtonDone" runat="server" Text="Done" OnClick="ButtonDone_Click" />
  <asp:ObjectDataSource ID="ObjectDataSourceRepositories" runat="server" TypeName="VaultServiceSQLLib.UserAccessRightsData" SelectMethod="GetRepositories" SortParameterName="sort">
    <SelectParameters><asp:QueryStringParameter Name="uid" QueryStringField="uid" Type="Int32" /></SelectParameters>
  </asp:ObjectDataSource>
  <asp:ObjectDataSource ID="ObjectDataSourceFolders" runat="server" TypeName="VaultServiceSQLLib.UserAccessRightsData" SelectMethod="GetFolders">
    <SelectParameters><asp:QueryStringParameter Name="uid" QueryStringField="uid" Type="Int32" /></SelectParameters>
  </asp:ObjectDataSource>
  <asp:ObjectDataSource ID="ObjectDataSourceProjects" runat="server" TypeName="VaultServiceSQLLib.UserAccessRightsData" SelectMethod="GetProjects">
    <SelectParameters><asp:QueryStringParameter Name="uid" QueryStringField="uid" Type="Int32" /></SelectParameters>
  </asp:ObjectDataSource>
</asp:Content>
