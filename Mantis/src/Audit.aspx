<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="FortressItemTracking.master" Inherits="Mantis.Audit" %>
<%@ Register TagPrefix="vw" Namespace="VaultWebLib" Assembly="VaultWebLib" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderButtonsInProject" runat="server">
  <asp:LinkButton ID="ButtonDetails" runat="server" Text="Item Details" CausesValidation="false" />
</asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <vw:CustomCaption ID="cc1" runat="server" />
  <asp:DataGrid ID="DataGrid1" runat="server" AutoGenerateColumns="false">
    <Columns>
      <asp:BoundColumn HeaderText="Date" DataField="WhenChanged" DataFormatString="{0:dd-MMM-yyyy HH:mm:ss}" />
      <asp:BoundColumn HeaderText="User" DataField="UserLogin" />
      <asp:BoundColumn HeaderText="Field" DataField="FieldName" />
      <asp:TemplateColumn HeaderText="Old Value">
        <ItemTemplate><%# Server.HtmlEncode(SetTextForOldColumn((string)Eval("FieldName"), (string)Eval("OldValue"))) %></ItemTemplate>
      </asp:TemplateColumn>
      <asp:TemplateColumn HeaderText="New Value">
        <ItemTemplate><%# Server.HtmlEncode(SetTextForNewColumn((string)Eval("FieldName"), (string)Eval("NewValue"))) %>
          <asp:HyperLink ID="HyperLinkDetails" runat="server" Text="View" Visible='<%# IsDetailsLinkVisible((string)Eval("FieldName")) %>'
            NavigateUrl='<%# SetNavigateURLForDetails((int)Eval("UserID"), (DateTime)Eval("WhenChanged"), (string)Eval("FieldName"), (string)Eval("NewValue")) %>' />
        </ItemTemplate>
      </asp:TemplateColumn>
    </Columns>
  </asp:DataGrid>
</asp:Content>
