<%@ Page Language="C#" AutoEventWireup="false" Inherits="Mantis.OpenItemsAllProjects" MasterPageFile="FortressServerHome.master" %>
<%@ Register TagPrefix="mc" Namespace="MantisControlsLib" Assembly="MantisControlsLib" %>
<%@ Register TagPrefix="uc" TagName="SortByMilestoneControl" Src="SortByMilestoneControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <mc:ProjectTitle ID="ProjectTitle1" runat="server" />
  <uc:SortByMilestoneControl ID="SortByMilestoneControl1" runat="server" QueryType="5" />
</asp:Content>
