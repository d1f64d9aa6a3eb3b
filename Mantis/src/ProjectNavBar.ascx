<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.ProjectNavBar" %>
<%@ Register TagPrefix="uc" TagName="FortressMainTabs" Src="FortressMainTabsUserControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="GoToControl" Src="GoToControl.ascx" %>
<ul>
  <li id="bugtracking" runat="server"><asp:HyperLink ID="HyperLinkBugTracking" runat="server" Text="Work Items" NavigateUrl="Recent.aspx" /></li>
  <li id="projectadmin" runat="server"><asp:HyperLink ID="HyperLinkProjectAdmin" runat="server" Text="Project Admin" /></li>
  <li id="preferences" runat="server"><asp:HyperLink ID="HyperLinkPreferences" runat="server" Text="Preferences" NavigateUrl="DisplayPrefs.aspx" /></li>
</ul>
<uc:FortressMainTabs ID="FortressMainTabs1" runat="server" />
<uc:GoToControl ID="GoToControl1" runat="server" />
