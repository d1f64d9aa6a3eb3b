<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="FortressItemTracking.master" Inherits="Mantis.AddItem" %>
<%@ Register TagPrefix="uc" TagName="AddEditItem" Src="AddEditItem.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <h1>Add Item</h1>
  <uc:AddEditItem ID="AddEditItemControl1" runat="server" />
</asp:Content>
