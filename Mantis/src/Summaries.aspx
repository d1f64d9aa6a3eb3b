<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="FortressItemTracking.master" Inherits="Mantis.Summaries" %>
<%@ Register TagPrefix="uc" TagName="SummariesControl" Src="SummariesControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <uc:SummariesControl ID="SummariesControl1" runat="server" />
</asp:Content>
