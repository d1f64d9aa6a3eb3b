<%@ Control Language="C#" AutoEventWireup="true" Inherits="Mantis.FortressMainTabs" %>
<ul>
  <li id="bugtracking" runat="server"><asp:HyperLink ID="HyperLinkBugTracking" runat="server" Text="Work Items" NavigateUrl="Default.aspx" /></li>
  <li id="scc" runat="server"><asp:HyperLink ID="HyperLinkSCC" runat="server" Text="Source Code" /></li>
  <li id="admin" runat="server"><asp:HyperLink ID="HyperLinkAdmin" runat="server" Text="Admin" /></li>
</ul>
