<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="FortressItemTracking.master" Inherits="Mantis.AuditDetailDiff" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderBodyInProject" runat="server">
  <h3>Details Changes</h3>
  <asp:Repeater ID="rpDiffs" runat="server">
    <HeaderTemplate><table><tr><th>Old</th><th>New</th></tr></HeaderTemplate>
    <ItemTemplate>
      <tr>
        <td valign="top">Line <%# Eval("OrigLineNumber") %> (<%# Eval("OrigNumberOfLines") %> lines)<pre><%# Server.HtmlEncode((string)Eval("OrigLines")) %></pre></td>
        <td valign="top">Line <%# Eval("ModLineNumber") %> (<%# Eval("ModNumberOfLines") %> lines)<pre><%# Server.HtmlEncode((string)Eval("ModLines")) %></pre></td>
      </tr>
    </ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
  </asp:Repeater>
</asp:Content>
