<%@ Control Language="C#" AutoEventWireup="false" Inherits="Mantis.ItemDetailsControl" %>
<%@ Register TagPrefix="mc" Namespace="MantisControlsLib" Assembly="MantisControlsLib" %>
<%@ Register TagPrefix="vw" Namespace="VaultWebLib" Assembly="VaultWebLib" %>
<%@ Register TagPrefix="ajax" Namespace="AjaxControlToolkit" Assembly="AjaxControlToolkit" %>
<%@ Register TagPrefix="iee" Namespace="InlineEditExtender" Assembly="AjaxControlToolkit" %>
<%@ Register TagPrefix="uc" TagName="AddEditComment" Src="AddEditComment.ascx" %>
<%@ Register TagPrefix="uc" TagName="ConfirmDelete" Src="ConfirmDelete.ascx" %>
<vw:CustomCaption ID="CustomCaption1" runat="server" />
<p><asp:Label ID="LabelError" runat="server" EnableViewState="false" /></p>
<uc:ConfirmDelete ID="cdItem" runat="server" Visible="false" DelType="deleteItem" />
<ul>
  <li><div id="diveditbutton" runat="server"><asp:HyperLink ID="LinkButtonModify" runat="server" Text="Modify" />
    <asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" />
    <input type="button" id="ButtonCancel" runat="server" value="Cancel" /></div></li>
  <li><asp:HyperLink ID="LinkAudit" runat="server" Text="Audit trail" /></li>
  <li id="liDelete" runat="server"><asp:LinkButton ID="LinkButtonDelete" runat="server" Text="Delete" OnClick="LinkButtonDelete_Click" /></li>
</ul>
<table>
  <tr><td>Title:</td><td><asp:Label ID="LabelDescription" runat="server" /> <asp:TextBox ID="TextBoxDescription" runat="server" Columns="80" /></td></tr>
  <tr id="trAccessType" runat="server"><td>Access:</td><td><asp:Label ID="LabelPublic" runat="server" />
    <asp:DropDownList ID="DropDownListAType" runat="server"><asp:ListItem Value="1" Text="Public" /><asp:ListItem Value="2" Text="Private" /></asp:DropDownList></td></tr>
  <tr><td>Status:</td><td><asp:Label ID="LabelStatus" runat="server" /> <mc:StatusListBox ID="StatusListBox1" runat="server" /></td></tr>
  <tr><td>Type:</td><td><asp:Label ID="LabelType" runat="server" /> <mc:TypeListBox ID="Types" runat="server" /></td></tr>
  <tr><td>Priority:</td><td><asp:Label ID="LabelPriority" runat="server" /> <mc:PriorityListBox ID="Priorities" runat="server" /></td></tr>
  <tr><td>Platform:</td><td><asp:Label ID="LabelPlatform" runat="server" /> <mc:PlatformListBox ID="Platforms" runat="server" /></td></tr>
  <tr><td>Project:</td><td><asp:Label ID="LabelProject" runat="server" /> <mc:ProjectDropDownList ID="Projects" runat="server" /></td></tr>
  <tr><td>Category:</td><td><asp:Label ID="LabelCategory" runat="server" /> <mc:CategoriesListBox ID="Categories" runat="server" /></td></tr>
  <tr><td>Milestone:</td><td><asp:Label ID="LabelMilestone" runat="server" /> <mc:MilestonesListBox ID="Milestones" runat="server" /></td></tr>
  <tr><td>Assignee:</td><td><asp:Label ID="LabelAssignee" runat="server" /> <mc:UserDropDownList ID="Assignees" runat="server" /></td></tr>
  <tr><td>Resolver:</td><td><asp:Label ID="LabelResolver" runat="server" /> <mc:UserDropDownList ID="Resolvers" runat="server" /></td></tr>
  <tr><td>Version:</td><td><asp:Label ID="LabelVersion" runat="server" /> <asp:TextBox ID="TextBoxVersion" runat="server" /></td></tr>
  <tr><td>Time estimate:</td><td><asp:Label ID="LabelTimeEstimate" runat="server" /> <asp:Label ID="LabelTimeUnit" runat="server" />
    <asp:TextBox ID="TextBoxTimeEstimate" runat="server" Columns="6" /> <mc:TimeUnitListBox ID="TimeUnits" runat="server" /></td></tr>
  <tr><td>Actual time:</td><td><asp:Label ID="LabelActualTime" runat="server" /></td></tr>
  <tr><td>Remaining:</td><td><asp:Label ID="LabelRemainingEstimate" runat="server" /></td></tr>
  <tr><td>Due date:</td><td><asp:Label ID="LabelDueDate" runat="server" /> <asp:TextBox ID="TextBoxDueDate" runat="server" /></td></tr>
  <tr><td><asp:Label ID="labelCustom1Title" runat="server" /></td><td><asp:Label ID="LabelCustom1" runat="server" /> <asp:TextBox ID="TextBoxC1" runat="server" /></td></tr>
  <tr><td><asp:Label ID="LabelCustom2Title" runat="server" /></td><td><asp:Label ID="LabelCustom2" runat="server" /> <asp:TextBox ID="TextBoxC2" runat="server" /></td></tr>
  <tr><td>Tags:</td><td><asp:Label ID="LabelTags" runat="server" /> <asp:Label ID="Labeltagholder" runat="server" />
    <asp:TextBox ID="TextBoxTags" runat="server" Columns="60" />
    <div id="divTagsButton" runat="server">Tags...</div>
    <mc:TagCloudFloaty ID="CloudTags" runat="server" /></td></tr>
  <tr><td>Details:</td><td><asp:Panel ID="panelDetails" runat="server"><div id="divDetails" runat="server">
    <mc:LinkNotationViewer ID="LinkNotationViewerDetails" runat="server" />
    <asp:CheckBox ID="chkHTMLDetails" runat="server" Text="Details are HTML" /></div></asp:Panel></td></tr>
</table>
<table id="changecomment" runat="server">
  <tr><td>Change comment:</td><td><asp:TextBox ID="TextBoxChangeComment" runat="server" TextMode="MultiLine" Rows="4" Columns="80" /><br />
    <asp:CheckBox ID="chkHTMLComment" runat="server" Text="Comment is HTML" /></td></tr>
</table>
<iee:InlineEditExtenderForModifyExtender ID="ieeDesc" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieePublic" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieeStatus" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieePriority" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieeProject" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieeC1" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieeC2" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieeVersion" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieeTimeEstimate" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieeTimeUnit" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieeDueDate" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieeCategory" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieeMilestone" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieeType" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieePlatform" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieeAssignee" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieeResolver" runat="server" />
<iee:InlineEditExtenderForModifyExtender ID="ieeTags" runat="server" />
<ajax:TabContainer ID="TabContainer2" runat="server" OnActiveTabChanged="TabContainer2_ActiveTabChanged">
  <ajax:TabPanel ID="tabCommentList" runat="server" HeaderText="Comments">
    <asp:Panel ID="PanelCommentList" runat="server">
      <asp:DataList ID="DataList1" runat="server" OnEditCommand="DataList1_EditCommand" OnUpdateCommand="DataList1_UpdateCommand"
          OnDeleteCommand="DataList1_DeleteCommand" OnCancelCommand="DataList1_CancelCommand" OnItemCommand="DataList1_ItemCommand" OnItemDataBound="DataList1_ItemDataBound">
        <ItemTemplate>
          <h4><%# Eval("SubjectHtml") %></h4>
          <p><%# Eval("UserLoginHtml") %>, <%# Eval("Posted") %>
          <asp:ImageButton ID="ButtonEdit" runat="server" CommandName="Edit" AlternateText="Edit" Visible='<%# IsEditVisible(Eval("UID")) %>' />
          <asp:ImageButton ID="ButtonDelete" runat="server" CommandName="Delete" AlternateText="Delete" Visible='<%# IsEditVisible(Eval("UID")) %>' /></p>
          <uc:ConfirmDelete ID="confirmDeleteComment" runat="server" Visible="false" DelType="deleteComment" />
          <mc:LinkNotationViewer ID="LinkNotationViewerCommentDetails" runat="server" ModifyMode="false" Text='<%# GetCommentContent(Eval("Content")) %>' Escape='<%# !(bool)Eval("Html") %>' />
        </ItemTemplate>
        <EditItemTemplate>
          Subject: <asp:TextBox ID="TextBoxEditSubject" runat="server" Columns="80" Text='<%# Eval("Subject") %>' /><br />
          <asp:TextBox ID="TextBoxEditContent" runat="server" TextMode="MultiLine" Rows="8" Columns="80" Text='<%# Eval("Content") %>' /><br />
          <asp:CheckBox ID="CheckBoxUseHTML" runat="server" Text="Body is HTML" Checked='<%# Eval("Html") %>' /><br />
          Attachment: <input type="file" id="fileUpload" runat="server" /> Description: <asp:TextBox ID="TextBoxEditAttDesc" runat="server" /><br />
          <asp:Button ID="ButtonUpdate" runat="server" CommandName="Update" Text="Update" />
          <asp:Button ID="ButtonCancelEdit" runat="server" CommandName="Cancel" Text="Cancel" />
        </EditItemTemplate>
      </asp:DataList>
    </asp:Panel>
  </ajax:TabPanel>
  <ajax:TabPanel ID="tabAddComment" runat="server" TabIndex="1" HeaderText="Add Comment">
    <uc:AddEditComment ID="AddEditCommentControl1" runat="server" />
  </ajax:TabPanel>
  <ajax:TabPanel ID="tabAttachments" runat="server" TabIndex="2" HeaderText="Attachments">
    <asp:DataGrid ID="DataGridAttachments" runat="server" AutoGenerateColumns="false" OnItemCommand="DataGridAttachmentsCommand">
      <Columns>
        <asp:TemplateColumn HeaderText="File">
          <ItemTemplate><asp:HyperLink ID="LinkAttachment" runat="server" Text='<%# Eval("FileName") %>' NavigateUrl='<%# "GetAttachment.aspx?msgid=" + Eval("MsgID") + "&attid=" + Eval("AttID") %>' /></ItemTemplate>
        </asp:TemplateColumn>
        <asp:BoundColumn DataField="Description" HeaderText="Description" />
        <asp:BoundColumn DataField="FileLength" HeaderText="Size" />
        <asp:TemplateColumn>
          <ItemTemplate><asp:LinkButton ID="LinkButtonDeleteAtt" runat="server" Text="Delete" CommandName="DeleteAttachment" CommandArgument='<%# Eval("AttID") %>' /></ItemTemplate>
        </asp:TemplateColumn>
      </Columns>
    </asp:DataGrid>
    <p>File: <asp:FileUpload ID="FileUpload1" runat="server" /> Description: <asp:TextBox ID="TextBoxAttDetails" runat="server" />
      <asp:Button ID="ButtonAddAttachment" runat="server" Text="Add Attachment" /></p>
  </ajax:TabPanel>
  <ajax:TabPanel ID="tabTimeTracking" runat="server" TabIndex="3" HeaderText="Time Tracking">
    <asp:DataGrid ID="DataGridTimeLogEntries" runat="server" AutoGenerateColumns="false" OnItemCommand="DataGridTimeLogEntriesCommand">
      <Columns>
        <asp:BoundColumn DataField="TimeLogDateDisplay" HeaderText="Date" />
        <asp:BoundColumn DataField="TimeLogDurationValue" HeaderText="Duration" />
        <asp:BoundColumn DataField="TimeLogComment" HeaderText="Comment" />
        <asp:TemplateColumn>
          <ItemTemplate><asp:LinkButton ID="LinkButtonEditTime" runat="server" Text="Edit" CommandName="Edit" CommandArgument='<%# Eval("TimeLogEntryID") %>' />
            <asp:LinkButton ID="LinkButtonDeleteTime" runat="server" Text="Delete" CommandName="Delete" CommandArgument='<%# Eval("TimeLogEntryID") %>' /></ItemTemplate>
        </asp:TemplateColumn>
      </Columns>
    </asp:DataGrid>
    <p><asp:Label ID="LabelAddEditTimeLogEntry" runat="server" Text="Add Time Log Entry" /><asp:Label ID="LabelTimeLogEntryEdited" runat="server" Text="0" Visible="false" /></p>
    <table>
      <tr><td>Date:</td><td><asp:TextBox ID="TimeLogEntryDate" runat="server" />
        <asp:ImageButton ID="ImageButtonCalendar" runat="server" AlternateText="Calendar" OnClick="ImageButtonCalendar_Click" />
        <asp:Label ID="LabelTimeLogEntryError" runat="server" Visible="false" Text="The date is not valid." /></td></tr>
      <tr id="trCalRow" runat="server" visible="false"><td></td><td><asp:Calendar ID="TimeLogEntryCal" runat="server" Visible="false" OnSelectionChanged="TimeLogEntryCal_SelectionChanged" /></td></tr>
      <tr><td>Duration:</td><td><asp:TextBox ID="TimeLogEntryDuration" runat="server" Columns="6" /> <mc:TimeUnitListBox ID="TimeLogEntryUnitListBox" runat="server" />
        <asp:Label ID="LabelTimeLogDurationError" runat="server" Visible="false" Text="The duration must be a whole number from 1 to 95000." /></td></tr>
      <tr><td>Kind:</td><td><mc:TimeLogEntryTypeListBox ID="TimeLogEntryTypeDropDownList" runat="server" /></td></tr>
      <tr><td>User:</td><td><mc:UserDropDownList ID="TimeLogEntryUserDropDownList" runat="server" /></td></tr>
      <tr><td>Comment:</td><td><asp:TextBox ID="TimeLogEntryComment" runat="server" Columns="60" /></td></tr>
    </table>
    <p><asp:Button ID="ButtonAddEditTimeLogEntry" runat="server" Text="Save Time Log Entry" /> <asp:Button ID="ButtonCancelTimeLogEntry" runat="server" Text="Cancel" /></p>
  </ajax:TabPanel>
</ajax:TabContainer>
