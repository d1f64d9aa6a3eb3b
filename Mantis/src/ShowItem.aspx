<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="FortressItemTracking.master" Inherits="Mantis.ShowItem" %>
<%@ Register TagPrefix="ajax" Namespace="AjaxControlToolkit" Assembly="AjaxControlToolkit" %>
<%@ Register TagPrefix="uc" TagName="ItemDetails" Src="ItemDetailsControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <table><tr>
    <td id="tdSidebar" runat="server">
      <asp:HyperLink ID="HyperLinkPrev" runat="server" Text="Previous" /> <asp:HyperLink ID="HyperLinkNext" runat="server" Text="Next" />
      <asp:GridView ID="GridViewItemList" runat="server" AutoGenerateColumns="false" AllowPaging="true" ShowHeader="false">
        <Columns>
          <asp:TemplateField>
            <ItemTemplate>
              <asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl='<%# GetSideURL(Eval("ID")) %>' Text='<%# Eval("ID") + " " + Eval("Description") %>' />
              <asp:Label ID="ImageView1" runat="server" />
              <ajax:PopupControlExtender ID="ImageView_PopupControlExtender" runat="server" TargetControlID="ImageView1" />
            </ItemTemplate>
          </asp:TemplateField>
        </Columns>
      </asp:GridView>
    </td>
    <td><uc:ItemDetails ID="details" runat="server" /></td>
  </tr></table>
</asp:Content>
