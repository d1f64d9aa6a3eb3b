<%@ Control Language="C#" AutoEventWireup="true" Inherits="Mantis.Clouds" %>
<%@ Register TagPrefix="mc" Namespace="MantisControlsLib" Assembly="MantisControlsLib" %>
<asp:Panel ID="Panel1" runat="server">
  <div id="divAssignee" runat="server">Assignee</div>
  <mc:TagCloudFloaty ID="CloudAssignee" runat="server" />
  <div id="divCategory" runat="server" visible="false">Category</div>
  <mc:TagCloudFloaty ID="CloudCategory" runat="server" />
  <div id="divMilestone" runat="server" visible="false">Milestone</div>
  <mc:TagCloudFloaty ID="CloudMilestone" runat="server" />
  <div id="divPlatform" runat="server">Platform</div>
  <mc:TagCloudFloaty ID="CloudPlatform" runat="server" />
  <div id="divPriority" runat="server">Priority</div>
  <mc:TagCloudFloaty ID="CloudPriority" runat="server" />
  <div id="divProject" runat="server" visible="false">Project</div>
  <mc:TagCloudFloaty ID="CloudProject" runat="server" />
  <div id="divReporter" runat="server">Reporter</div>
  <mc:TagCloudFloaty ID="CloudReporter" runat="server" />
  <div id="divResolver" runat="server">Resolver</div>
  <mc:TagCloudFloaty ID="CloudResolver" runat="server" />
  <div id="divStatus" runat="server">Status</div>
  <mc:TagCloudFloaty ID="CloudStatus" runat="server" />
  <div id="divTag" runat="server">Tag</div>
  <mc:TagCloudFloaty ID="CloudTag" runat="server" />
  <div id="divType" runat="server">Type</div>
  <mc:TagCloudFloaty ID="CloudType" runat="server" />
</asp:Panel>
