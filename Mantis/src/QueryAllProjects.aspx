<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="FortressServerHome.master" Inherits="Mantis.QueryAllProjects" %>
<%@ Register TagPrefix="uc" TagName="QueryItemsControl" Src="QueryItemsControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <h3>Query All Projects</h3>
  <uc:QueryItemsControl ID="QueryItemsControl1" runat="server" IsAllProjects="true" />
</asp:Content>
