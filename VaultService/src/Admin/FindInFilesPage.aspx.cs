/*
 * Lets a repository administrator view and change the Find in Files indexing state of the current
 * repository. On first load the page reads the repository's index info from the admin API, maps
 * its status onto three radio items (On, Suspend, Off) and shows the last status message. Saving
 * converts the chosen item's value to an index status and sends one state change to the index web
 * service, together with the caller's security token. OnInit must bind the three item fields
 * before Page_Load or the save handler reads them.
 */
using System;
using VaultServiceAPILib;
using VaultLib;
using System.Resources;
using VaultWebLib;


namespace VaultService.Admin
{
    public class FindInFilesPage : VaultWebLib.VaultPage
    {
        protected VaultWebLib.CustomCaption _vwlCC;
        protected System.Web.UI.WebControls.RadioButtonList _rbFindInFilesStatus;
        protected System.Web.UI.WebControls.ListItem _liOn;
        protected System.Web.UI.WebControls.ListItem _liSuspend;
        protected System.Web.UI.WebControls.ListItem _liOff;
        /// <summary>
        /// Only read when the chosen status is Disabled; for any other status the change request
        /// carries PurgeExistingData false.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox _chkPurgeData;
        protected System.Web.UI.HtmlControls.HtmlGenericControl _htmlReindexWarning;
        protected System.Web.UI.WebControls.Label _lblFindInFileStatusMsgHeader;
        protected System.Web.UI.WebControls.Label _lblFindInFileStatusMsg;
        protected System.Web.UI.WebControls.Button _btnSave;

        /// <summary>
        /// Fills the radio list from the repository's stored index state. If the API call fails,
        /// both the list and the Save button are disabled, so no change can be posted. If the
        /// status is not recognized, the list stays usable but On and Suspend are disabled and an
        /// error is shown. EnabledIndexing selects On but, unlike Enabled, does not enable Suspend.
        /// </summary>
        private void RefreshControlRepositoryIndexInfo(int nRepID)
        {
            RepositoryIndexInfo riRepositoryInfo = null;
            if (VaultAdminServiceAPI.GetRepositoryIndexInfo(nRepID, out riRepositoryInfo)
                == (int)DragnetLib.ErrorConstants.ERROR_SUCCESS)
            {
                if (riRepositoryInfo.IndexStatus == RepositoryIndexInfo.RepositoryIndexStatus.Enabled)
                {
                    _liOn.Selected = true;
                    // Suspend is enabled here only for the Enabled and Suspended states. For other
                    // states it keeps whatever enabled state the markup gives it.
                    _liSuspend.Enabled = true;
                }
                else if (riRepositoryInfo.IndexStatus == RepositoryIndexInfo.RepositoryIndexStatus.EnabledIndexing)
                {
                    _liOn.Selected = true;
                }
                else if (riRepositoryInfo.IndexStatus == RepositoryIndexInfo.RepositoryIndexStatus.Suspended)
                {
                    _liSuspend.Selected = true;
                    _liSuspend.Enabled = true;
                }
                else if (riRepositoryInfo.IndexStatus == RepositoryIndexInfo.RepositoryIndexStatus.Disabled)
                {
                    _liOff.Selected = true;
                }
                else
                {
                    _liOn.Enabled = false;
                    _liSuspend.Enabled = false;
                    base.ShowErrorMessage("An error occurred retrieving Find In Files status information for {0}"
                        , Helpers.RepName(nRepID));
                }
                // The last status message is shown for every status the call returned,
                // unrecognized ones included.
                _lblFindInFileStatusMsg.Text = riRepositoryInfo.LastStatusMessage;
            }
            else
            {
                base.ShowErrorMessage("An error occurred retrieving Find In Files status information for {0}", Helpers.RepName(nRepID));
                _rbFindInFilesStatus.Enabled = _btnSave.Enabled = false;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Page_Load is attached by hand here, so it runs as the page's Load handler.
            Load += new EventHandler(Page_Load);
            // The list's items carry no IDs, so their fields are set from it (by value).
            _liOn = _rbFindInFilesStatus.Items.FindByValue("1");
            _liSuspend = _rbFindInFilesStatus.Items.FindByValue("2");
            _liOff = _rbFindInFilesStatus.Items.FindByValue("3");
            base.OnInit(e);
        }

        protected void Page_Load(Object sender, EventArgs e)
        {
            // The access check runs before any repository name or index data is read.
            Helpers.RequireRepositoryAdmin();

            // State is loaded only on the first request. On postbacks the selection and enabled
            // flags come from view state, so the user's pick is not overwritten before
            // _btnSave_Click runs.
            if (!IsPostBack)
            {
                _vwlCC.Text = string.Format("Find in Files Status - {0}", Helpers.RepName(base.RepID));
                RefreshControlRepositoryIndexInfo(this.RepID);
            }

            if (_btnSave.Enabled)
            {
                try
                {
                    Convert.ToInt32(_rbFindInFilesStatus.SelectedItem.Value);
                }
                catch {}
            }
        }

        protected void _btnSave_Click(object sender, EventArgs e)
        {
            // Unknown marks "nothing to send". If no item is selected (SelectedItem is null) or
            // its value does not convert, the exception is swallowed and the block below is
            // skipped without any message.
            RepositoryIndexInfo.RepositoryIndexStatus nIndexStatus = RepositoryIndexInfo.RepositoryIndexStatus.Unknown;

            try
            {
                nIndexStatus = RepositoryIndexInfo.ConvertIntToRepositoryIndexStatus(
                    Convert.ToInt32(_rbFindInFilesStatus.SelectedItem.Value));
            }
            catch
            {
            }

            if (nIndexStatus != RepositoryIndexInfo.RepositoryIndexStatus.Unknown)
            {
                VaultPluginClientLib.VaultIndexService.RepositoryIndexStateChange state = 
                    new VaultPluginClientLib.VaultIndexService.RepositoryIndexStateChange();
                state.RepID = RepID;
                state.IndexStatus = nIndexStatus;
                // Purging existing index data is requested only when turning indexing off. For
                // example, Off with the box checked sends true, while Suspend with the box checked
                // sends false.
                state.PurgeExistingData = (nIndexStatus == RepositoryIndexInfo.RepositoryIndexStatus.Disabled) ? this._chkPurgeData.Checked : false;
                // The service takes an array of changes; this page always sends exactly one, for
                // the current repository.
                System.Collections.Generic.List<VaultPluginClientLib.VaultIndexService.RepositoryIndexStateChange> changes
                    = new System.Collections.Generic.List<VaultPluginClientLib.VaultIndexService.RepositoryIndexStateChange>(1);
                changes.Add(state);

                // The token is read through Helpers under the key SecurityToken and passed with
                // the request.
                Guid securityTokenID = Helpers.GetSecurityToken("SecurityToken");

                VaultPluginClientLib.VaultIndexService.VaultIndexService indexService = new VaultPluginClientLib.VaultIndexService.VaultIndexService();
                // The service URL is derived from the current request; it is also written into the
                // failure log below.
                indexService.Url = Helpers.GetVaultIndexServiceURL(Request);

                int nRval = 1;
                try
                {
                    nRval = indexService.ChangeRepositoryIndexState(securityTokenID, changes.ToArray());
                    // Zero means the request was accepted. Any other value is turned into text
                    // with GetErrorString, then logged and shown.
                    if (nRval == 0)
                    {
                        ShowFeedbackMessage(FeedbackMessageType.Information,
                            "The request to change settings have been sent to the Index Server.  " +
                            "It may take a moment before the change is seen.  If you encounter a problem saving " +
                            "this setting, please check the Index Server log file for additional information.");
                        // Cleared after success so the box does not stay checked for a later
                        // Disabled save.
                        _chkPurgeData.Checked = false;
                    }
                    else
                    {
                        String sErr = string.Format("An error occurred updating the Find in Files for {0}. [{1}]"
                            , Helpers.RepName(state.RepID)
                            , VaultServiceAPISystem.GetErrorString(nRval));
                        VaultServiceAPISystem.LogMessage(VaultServiceBase.VaultLogEntryType.Error, sErr);
                        ShowErrorMessage(sErr);
                    }
                    // After any answer from the service, Save and both status labels are hidden,
                    // because the status shown was read before this change.
                    _btnSave.Visible = false;
                    this._lblFindInFileStatusMsgHeader.Visible = this._lblFindInFileStatusMsg.Visible = false;
                }
                catch (Exception ex)
                {
                    String sMsg = String.Empty;
                    // Only SOAP faults get the server's message extracted. For other exceptions
                    // the log gets an empty detail plus the exception itself, and the user sees
                    // ex.Message.
                    if (ex is System.Web.Services.Protocols.SoapException)
                        sMsg = VaultLib.SoapExceptions.GetSoapExceptionErrorMessage(ex);

                    VaultServiceAPISystem.LogMessage(
                        VaultServiceBase.VaultLogEntryType.Error, 
                        ex, 
                        "An error occurred updating the Find in Files on {0} for Repository {1}. {2}", 
                        (!String.IsNullOrEmpty(indexService.Url)) ? indexService.Url : "http://???", 
                        Helpers.RepName(state.RepID), sMsg);

                    if (sMsg.Length == 0)
                        sMsg = ex.Message;
                    ShowErrorMessage(string.Format("An error occurred updating the Find in Files for some of the repositories. {0}", sMsg));
                    _btnSave.Visible = false;
                }
            }
        }
    }
}
