<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.SummariesControl" %>
<%@ Register TagPrefix="mc" Namespace="MantisControlsLib" Assembly="MantisControlsLib" %>
<%@ Register TagPrefix="uc" TagName="AtAGlanceGrid" Src="AtAGlanceGrid.ascx" %>
<%@ Register TagPrefix="uc" TagName="SummaryGrid" Src="SummaryGrid.ascx" %>
<mc:SummariesTabs ID="SummariesTabs1" runat="server" />
<asp:MultiView ID="MultiView1" runat="server">
  <asp:View ID="ataglanceview" runat="server">
    <uc:AtAGlanceGrid ID="AtAGlanceGrid1" runat="server" />
  </asp:View>
  <asp:View ID="assigneeview" runat="server">
    <asp:Repeater ID="RepeaterAssignee" runat="server"><ItemTemplate>
      <uc:SummaryGrid ID="SummaryGrid1" runat="server" SummaryType="assignee" SummaryItems='<%# Eval("SummaryItems") %>'
        MilestoneID='<%# Eval("MilestoneID") %>' MilestoneName='<%# Eval("MilestoneName") %>' Caption='<%# GetCaption(Eval("MilestoneName"), Eval("GoalDate")) %>' />
    </ItemTemplate></asp:Repeater>
  </asp:View>
  <asp:View ID="categoryview" runat="server">
    <asp:Repeater ID="RepeaterCategory" runat="server"><ItemTemplate>
      <uc:SummaryGrid ID="SummaryGrid1" runat="server" SummaryType="category" SummaryItems='<%# Eval("SummaryItems") %>'
        MilestoneID='<%# Eval("MilestoneID") %>' MilestoneName='<%# Eval("MilestoneName") %>' Caption='<%# GetCaption(Eval("MilestoneName"), Eval("GoalDate")) %>' />
    </ItemTemplate></asp:Repeater>
  </asp:View>
  <asp:View ID="platformview" runat="server">
    <asp:Repeater ID="RepeaterPlatform" runat="server"><ItemTemplate>
      <uc:SummaryGrid ID="SummaryGrid1" runat="server" SummaryType="platform" SummaryItems='<%# Eval("SummaryItems") %>'
        MilestoneID='<%# Eval("MilestoneID") %>' MilestoneName='<%# Eval("MilestoneName") %>' Caption='<%# GetCaption(Eval("MilestoneName"), Eval("GoalDate")) %>' />
    </ItemTemplate></asp:Repeater>
  </asp:View>
  <asp:View ID="priorityview" runat="server">
    <asp:Repeater ID="RepeaterPriority" runat="server"><ItemTemplate>
      <uc:SummaryGrid ID="SummaryGrid1" runat="server" SummaryType="priority" SummaryItems='<%# Eval("SummaryItems") %>'
        MilestoneID='<%# Eval("MilestoneID") %>' MilestoneName='<%# Eval("MilestoneName") %>' Caption='<%# GetCaption(Eval("MilestoneName"), Eval("GoalDate")) %>' />
    </ItemTemplate></asp:Repeater>
  </asp:View>
  <asp:View ID="reporterview" runat="server">
    <asp:Repeater ID="RepeaterReporter" runat="server"><ItemTemplate>
      <uc:SummaryGrid ID="SummaryGrid1" runat="server" SummaryType="reporter" SummaryItems='<%# Eval("SummaryItems") %>'
        MilestoneID='<%# Eval("MilestoneID") %>' MilestoneName='<%# Eval("MilestoneName") %>' Caption='<%# GetCaption(Eval("MilestoneName"), Eval("GoalDate")) %>' />
    </ItemTemplate></asp:Repeater>
  </asp:View>
  <asp:View ID="resolverview" runat="server">
    <asp:Repeater ID="RepeaterResolver" runat="server"><ItemTemplate>
      <uc:SummaryGrid ID="SummaryGrid1" runat="server" SummaryType="resolver" SummaryItems='<%# Eval("SummaryItems") %>'
        MilestoneID='<%# Eval("MilestoneID") %>' MilestoneName='<%# Eval("MilestoneName") %>' Caption='<%# GetCaption(Eval("MilestoneName"), Eval("GoalDate")) %>' />
    </ItemTemplate></asp:Repeater>
  </asp:View>
  <asp:View ID="statusview" runat="server">
    <asp:Repeater ID="RepeaterStatus" runat="server"><ItemTemplate>
      <uc:SummaryGrid ID="SummaryGrid1" runat="server" SummaryType="status" SummaryItems='<%# Eval("SummaryItems") %>'
        MilestoneID='<%# Eval("MilestoneID") %>' MilestoneName='<%# Eval("MilestoneName") %>' Caption='<%# GetCaption(Eval("MilestoneName"), Eval("GoalDate")) %>' />
    </ItemTemplate></asp:Repeater>
  </asp:View>
  <asp:View ID="timestview" runat="server">
    <asp:Repeater ID="RepeaterTimeEstimate" runat="server"><ItemTemplate>
      <uc:SummaryGrid ID="SummaryGrid1" runat="server" SummaryType="time-estimate" SummaryItems='<%# Eval("SummaryItems") %>'
        MilestoneID='<%# Eval("MilestoneID") %>' MilestoneName='<%# Eval("MilestoneName") %>' Caption='<%# GetCaption(Eval("MilestoneName"), Eval("GoalDate")) %>' />
    </ItemTemplate></asp:Repeater>
  </asp:View>
</asp:MultiView>
