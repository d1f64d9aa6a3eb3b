<%@ Page Language="C#" AutoEventWireup="false" Inherits="Mantis.ListItemsAllProjects" MasterPageFile="FortressServerHome.master" %>
<%@ Register TagPrefix="uc" TagName="SortByMilestoneControl" Src="SortByMilestoneControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <uc:SortByMilestoneControl ID="SortByMilestoneControl1" runat="server" />
</asp:Content>
