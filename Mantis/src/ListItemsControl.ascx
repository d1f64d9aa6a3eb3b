<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.ListItemsControl" %>
<%@ Register TagPrefix="mc" Namespace="MantisControlsLib" Assembly="MantisControlsLib" %>
<%@ Register TagPrefix="ajax" Namespace="AjaxControlToolkit" Assembly="AjaxControlToolkit" %>
<asp:Panel ID="PanelListButtons" runat="server">
  <asp:MultiView ID="MultiView1" runat="server" ActiveViewIndex="0">
    <asp:View ID="ViewEditable" runat="server">
      <table id="TableEditable" runat="server">
        <tr>
          <td>
            <asp:Label ID="LabelEdit" runat="server" Text="Edit" />
            <asp:Panel ID="PanelEdit" runat="server">
              <asp:LinkButton ID="LinkButtonEditSelected" runat="server" Text="Edit selected" OnClick="LinkButtonEditSelected_Click" />
              <asp:LinkButton ID="LinkButtonBatchEdit" runat="server" Text="Batch edit selected" OnClick="LinkButtonBatchEdit_Click" />
              <asp:LinkButton ID="LinkButtonBatchEditAll" runat="server" Text="Batch edit all" OnClick="LinkButtonBatchEditAll_Click" />
            </asp:Panel>
            <ajax:DropDownExtender ID="DropDownExtenderEdit" runat="server" TargetControlID="LabelEdit" />
          </td>
          <td>
            <asp:Label ID="LabelStatus" runat="server" Text="Status" />
            <asp:Panel ID="PanelStatus" runat="server"><mc:DropDownRepeater ID="StatusValues" runat="server" Type="Status" /></asp:Panel>
            <ajax:DropDownExtender ID="DropDownExtenderStatus" runat="server" TargetControlID="LabelStatus" />
          </td>
          <td>
            <asp:Label ID="LabelPriority" runat="server" Text="Priority" />
            <asp:Panel ID="PanelPriority" runat="server"><mc:DropDownRepeater ID="PriorityValues" runat="server" Type="Priority" /></asp:Panel>
            <ajax:DropDownExtender ID="DropDownExtenderPriority" runat="server" TargetControlID="LabelPriority" />
          </td>
          <td>
            <asp:Label ID="LabelUser" runat="server" Text="Assignee" />
            <asp:Panel ID="PanelUsers" runat="server"><mc:DropDownRepeater ID="AssigneeValues" runat="server" Type="Assignee" /></asp:Panel>
            <ajax:DropDownExtender ID="DropDownExtenderUsers" runat="server" TargetControlID="LabelUser" />
          </td>
          <td>
            <asp:Label ID="LabelMilestone" runat="server" Text="Milestone" />
            <asp:Panel ID="PanelMilestone" runat="server"><mc:DropDownRepeater ID="MilestoneValues" runat="server" Type="Milestone" /></asp:Panel>
            <ajax:DropDownExtender ID="DropDownExtenderMilestone" runat="server" TargetControlID="LabelMilestone" />
          </td>
          <td>
            <asp:Label ID="LabelCat" runat="server" Text="Category" />
            <asp:Panel ID="PanelCategory" runat="server"><mc:DropDownRepeater ID="CategoryValues" runat="server" Type="Category" /></asp:Panel>
            <ajax:DropDownExtender ID="DropDownExtenderCategory" runat="server" TargetControlID="LabelCat" />
          </td>
          <td>
            <asp:Label ID="LabelAdd" runat="server" Text="Add" />
            <asp:Panel ID="PanelAdd" runat="server">
              <asp:LinkButton ID="LinkButtonAdd" runat="server" Visible="false" />
              <asp:TextBox ID="TextBoxDescription" runat="server" />
              <asp:Button ID="ButtonAdd" runat="server" Text="Add" OnClick="ButtonAdd_Click" />
              <br />
              <asp:Label ID="LabelOptionAddCurrent" runat="server" />
              <asp:TextBox ID="TextBoxCurrentDescription" runat="server" />
              <asp:Button ID="ButtonAddCurrent" runat="server" Text="Add to this list" OnClick="ButtonAddCurrent_Click" />
            </asp:Panel>
            <ajax:DropDownExtender ID="DropDownExtenderAdd" runat="server" TargetControlID="LabelAdd" />
          </td>
          <td>
            <asp:Label ID="LabelSave" runat="server" Text="Save" />
            <asp:Panel ID="PanelSave" runat="server">
              <asp:LinkButton ID="LinkButtonSaveSelected" runat="server" Text="Save selected" OnClick="LinkButtonSaveSelected_Click" />
              <asp:LinkButton ID="LinkButtonSaveAll" runat="server" Text="Save all" OnClick="LinkButtonSaveAll_Click" />
            </asp:Panel>
            <ajax:DropDownExtender ID="DropDownExtenderSave" runat="server" TargetControlID="LabelSave" />
          </td>
        </tr>
      </table>
    </asp:View>
    <asp:View ID="ViewReadOnly" runat="server">
      <asp:Label ID="LabelSaveReadOnly" runat="server" Text="Save" />
      <asp:Panel ID="PanelSaveReadOnly" runat="server">
        <asp:LinkButton ID="LinkButtonSaveSelectedReadOnly" runat="server" Text="Save selected" OnClick="LinkButtonSaveSelected_Click" />
        <asp:LinkButton ID="LinkButtonSaveAllReadOnly" runat="server" Text="Save all" OnClick="LinkButtonSaveAll_Click" />
      </asp:Panel>
      <ajax:DropDownExtender ID="DropDownExtenderSaveReadOnly" runat="server" TargetControlID="LabelSaveReadOnly" />
    </asp:View>
  </asp:MultiView>
</asp:Panel>
<asp:HiddenField ID="HiddenSaveURL" runat="server" />
<asp:UpdatePanel ID="UpdatePanelGridView" runat="server" UpdateMode="Conditional">
  <ContentTemplate>
    <asp:GridView ID="GridViewWorkItems" runat="server" AutoGenerateColumns="false" AllowSorting="true" AllowPaging="true" PageSize="50"
        OnSorting="GridViewWorkItems_Sorting" OnRowCreated="GridViewWorkItems_RowCreated">
      <Columns>
        <asp:TemplateField>
          <HeaderTemplate><asp:CheckBox ID="CheckBoxAll" runat="server" AutoPostBack="true" OnCheckedChanged="CheckAllNone" /></HeaderTemplate>
          <ItemTemplate><asp:CheckBox ID="CheckBoxSelectItem" runat="server" /></ItemTemplate>
        </asp:TemplateField>
        <asp:TemplateField HeaderText="ID" SortExpression="ID">
          <ItemTemplate><asp:Label ID="ImageView1" runat="server" /><asp:HyperLink ID="HyperLinkID" runat="server" Text='<%# Eval("ID") %>' NavigateUrl='<%# GetURL((int)Eval("ID"), (int)Eval("ProjectID")) %>' /></ItemTemplate>
        </asp:TemplateField>
      </Columns>
    </asp:GridView>
  </ContentTemplate>
</asp:UpdatePanel>
<ajax:UpdatePanelAnimationExtender ID="UpdatePanelGridView_AnimationExtender" runat="server" TargetControlID="UpdatePanelGridView" />
<asp:Panel ID="PanelDetails" runat="server" />
