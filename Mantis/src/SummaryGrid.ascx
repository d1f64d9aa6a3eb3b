<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.SummaryGrid" %>
<%@ Register TagPrefix="uc" TagName="Caption" Src="Caption.ascx" %>
<uc:Caption ID="Caption1" runat="server" />
<asp:Panel ID="Panel1" runat="server">
  <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false">
    <Columns>
      <asp:TemplateField HeaderText="Name">
        <ItemTemplate><asp:LinkButton ID="LinkButtonName" runat="server" CommandName="gotoItemList"
          CommandArgument='<%# Eval("ID") %>' Text='<%# Server.HtmlEncode((string)Eval("Label")) %>' /></ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField HeaderText="Items" DataField="Count" />
      <asp:TemplateField />
      <asp:TemplateField />
    </Columns>
  </asp:GridView>
</asp:Panel>
