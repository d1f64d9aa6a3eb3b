<%@ Page Language="C#" AutoEventWireup="false" Inherits="VaultService.Admin.FindInFilesPage" %>
<%@ Register TagPrefix="vwl" Namespace="VaultWebLib" Assembly="VaultWebLib" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Find in Files</title></head>
<body>
  <form id="FindInFilesForm" runat="server">
    <vwl:CustomCaption ID="_vwlCC" runat="server" />
    <asp:RadioButtonList ID="_rbFindInFilesStatus" runat="server">
      <asp:ListItem Value="1" Text="On" />
      <asp:ListItem Value="2" Text="Suspend" Enabled="false" />
      <asp:ListItem Value="3" Text="Off" />
    </asp:RadioButtonList>
    <div id="_htmlReindexWarning" runat="server">Turning Find in Files off and on again indexes the repository anew.</div>
    <asp:CheckBox ID="_chkPurgeData" runat="server" Text="Purge the indexed data when turning it off" />
    <p><asp:Label ID="_lblFindInFileStatusMsgHeader" runat="server" Text="Last status: " /><asp:Label ID="_lblFindInFileStatusMsg" runat="server" /></p>
    <asp:Button ID="_btnSave" runat="server" Text="Save" OnClick="_btnSave_Click" />
  </form>
</body>
</html>
