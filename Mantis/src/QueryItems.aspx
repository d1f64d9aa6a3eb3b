<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="FortressItemTracking.master" Inherits="Mantis.QueryItems" %>
<%@ Register TagPrefix="uc" TagName="QueryItemsControl" Src="QueryItemsControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderButtonsInProject" runat="server">
  <asp:LinkButton ID="ButtonCustomize" runat="server" Text="Customize columns" CausesValidation="false" />
</asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <h3>Query</h3>
  <uc:QueryItemsControl ID="QueryItemsControl1" runat="server" />
</asp:Content>
