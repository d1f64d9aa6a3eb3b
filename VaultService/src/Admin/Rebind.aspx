<%@ Page Language="C#" MasterPageFile="~/AdminMaster.Master" Inherits="VaultService.Admin.Rebind" %>
<%@ Register TagPrefix="vwl" Namespace="VaultWebLib" Assembly="VaultWebLib" %>
<%@ Register TagPrefix="vault" Namespace="VaultService" Assembly="VaultService" %>
<%@ Register TagPrefix="ajax" Namespace="AjaxControlToolkit" Assembly="AjaxControlToolkit" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
  <asp:Panel ID="Panel1" runat="server">
    <p>Step 1: the folder whose solutions and projects (<asp:Label ID="LabelFileTypes" runat="server" Text=".sln, .csproj, .vbproj" />) are to be bound to this server.</p>
    <vault:WebRepository ID="WebRepository1" runat="server" />
    <asp:Button ID="Panel1NextButton" runat="server" Text="Next" OnClick="Panel1NextButton_Clicked" />
    <ajax:AnimationExtender ID="AnimationExtender2" runat="server" TargetControlID="Panel1NextButton" />
  </asp:Panel>
  <asp:Panel ID="PanelStep2" runat="server" style="display:none">
    <p>Step 2: the URL of the server they are to be bound to.</p>
    <asp:TextBox ID="TextBoxServerURL" runat="server" Columns="60" />
    <asp:Button ID="ButtonPanel2" runat="server" Text="Next" OnClick="ButtonPanel2_Clicked" />
    <ajax:AnimationExtender ID="AnimationExtender3" runat="server" TargetControlID="ButtonPanel2" />
  </asp:Panel>
  <asp:Panel ID="PanelStep3" runat="server" style="display:none">
    <p><asp:Label ID="LabelExplanation" runat="server" /></p>
    <vwl:CustomCaption ID="cc1" runat="server" Text="Solutions and projects" />
    <asp:LinkButton ID="LinkButtonSelectAll" runat="server" Text="Select all" OnClick="LinkButtonSelectAll_Click" />
    <asp:LinkButton ID="LinkButtonSelectNone" runat="server" Text="Select none" OnClick="LinkButtonSelectNone_Click" />
    <asp:ObjectDataSource ID="ObjectDataSourceSolutions" runat="server" TypeName="VaultService.Admin.RebindSolutions" SelectMethod="Select">
      <SelectParameters>
        <asp:QueryStringParameter Name="repid" QueryStringField="repid" Type="Int32" />
        <asp:SessionParameter Name="selection" SessionField="RebindSelection" Type="String" />
        <asp:ControlParameter Name="extensions" ControlID="LabelFileTypes" PropertyName="Text" Type="String" />
        <asp:ControlParameter Name="serverURL" ControlID="TextBoxServerURL" PropertyName="Text" Type="String" />
      </SelectParameters>
    </asp:ObjectDataSource>
    <asp:GridView ID="GridViewSolutions" runat="server" DataSourceID="ObjectDataSourceSolutions" AutoGenerateColumns="false" OnSorted="GridViewSolutions_Sorted" EmptyDataText="None found">
      <Columns>
        <asp:TemplateField><ItemTemplate><asp:CheckBox ID="CheckBoxSelectItem" runat="server" /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField HeaderText="File">
          <ItemTemplate>
            <%# Eval("RepositoryPath") %>
            <asp:HiddenField ID="HiddenFieldFilePath" runat="server" Value='<%# Eval("FilePath") %>' />
            <asp:HiddenField ID="HiddenRepositoryPath" runat="server" Value='<%# Eval("RepositoryPath") %>' />
            <asp:HiddenField ID="HiddenPathOnDisk" runat="server" Value='<%# Eval("PathOnDisk") %>' />
          </ItemTemplate>
        </asp:TemplateField>
        <asp:BoundField HeaderText="Binding" DataField="Status" />
      </Columns>
    </asp:GridView>
    <asp:Button ID="ButtonRebind" runat="server" Text="Rebind" OnClick="ButtonRebind_Clicked" />
    <ajax:AnimationExtender ID="AnimationExtender1" runat="server" TargetControlID="ButtonRebind" />
  </asp:Panel>
  <asp:Panel ID="FinishedPanel" runat="server" style="display:none">
    <asp:Label ID="LabelCommitResults" runat="server" />
  </asp:Panel>
</asp:Content>
