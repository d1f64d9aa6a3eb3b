<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.AtAGlanceGrid" %>
<%@ Register TagPrefix="uc" TagName="Caption" Src="Caption.ascx" %>
<uc:Caption ID="Caption1" runat="server" />
<asp:Panel ID="Panel1" runat="server">
  <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" OnRowCommand="GridView1_RowCommand">
    <Columns>
      <asp:BoundField HeaderText="Milestone" DataField="MilestoneHtml" HtmlEncode="false" />
      <asp:BoundField HeaderText="Goal date" DataField="GoalDate" DataFormatString="{0:dd-MMM-yyyy}" />
      <asp:TemplateField HeaderText="Open">
        <ItemTemplate><asp:LinkButton ID="LinkButtonOpen" runat="server" CommandName="getopenitems" CommandArgument='<%# Eval("MilestoneID") %>' Text='<%# Eval("Open") %>' /></ItemTemplate>
      </asp:TemplateField>
      <asp:TemplateField HeaderText="Resolved">
        <ItemTemplate><asp:LinkButton ID="LinkButtonUnresolved" runat="server" CommandName="getunresolveditems" CommandArgument='<%# Eval("MilestoneID") %>' Text='<%# Eval("Unresolved") %>' /></ItemTemplate>
      </asp:TemplateField>
      <asp:TemplateField HeaderText="My open">
        <ItemTemplate><asp:LinkButton ID="LinkButtonMyOpen" runat="server" CommandName="getmyopen" CommandArgument='<%# Eval("MilestoneID") %>' Text='<%# Eval("MyOpen") %>' /></ItemTemplate>
      </asp:TemplateField>
      <asp:TemplateField HeaderText="My resolved">
        <ItemTemplate><asp:LinkButton ID="LinkButtonMyUnresolved" runat="server" CommandName="getmyunresolved" CommandArgument='<%# Eval("MilestoneID") %>' Text='<%# Eval("MyUnresolved") %>' /></ItemTemplate>
      </asp:TemplateField>
      <asp:TemplateField HeaderText="Urgent">
        <ItemTemplate><asp:LinkButton ID="LinkButtonUrgent" runat="server" CommandName="geturgent" CommandArgument='<%# Eval("MilestoneID") %>' Text='<%# Eval("Urgent") %>' /></ItemTemplate>
      </asp:TemplateField>
      <asp:TemplateField HeaderText="Unassigned">
        <ItemTemplate><asp:LinkButton ID="LinkButtonUnassigned" runat="server" CommandName="getunassigned" CommandArgument='<%# Eval("MilestoneID") %>' Text='<%# Eval("Unassigned") %>' /></ItemTemplate>
      </asp:TemplateField>
    </Columns>
  </asp:GridView>
</asp:Panel>
