<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="FortressServerHome.master" Inherits="Mantis.ListDatabaseOpts" %>
<%@ Register TagPrefix="uc" TagName="AddEditStatusControl" Src="AddEditStatusControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="AddEditTypeControl" Src="ManageTypePriorityAndPlat.ascx" %>
<%@ Register TagPrefix="uc" TagName="AddEditPlatformControl" Src="AddEditPlatformControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="AddEditPriorityControl" Src="AddEditPriorityControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <h3>Database Options</h3>
  <uc:AddEditStatusControl ID="AddEditStatusControl1" runat="server" />
  <uc:AddEditTypeControl ID="AddEditTypeControl1" runat="server" />
  <uc:AddEditPriorityControl ID="AddEditPriorityControl1" runat="server" />
  <uc:AddEditPlatformControl ID="AddEditPlatformControl1" runat="server" />
</asp:Content>
