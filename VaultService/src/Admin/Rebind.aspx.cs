/*
 * Runs a three-step admin wizard that rebinds solutions and projects in a repository. The user
 * picks a repository path in WebRepository1, confirms the server URL, then reviews a grid of found
 * files and commits the ones they check. Each step is shown or hidden on postback by setting the
 * display style of Panel1, PanelStep2, PanelStep3 and FinishedPanel, and a step advances only when
 * a path is selected. The chosen path is kept in session under "RebindSelection" so Selection and
 * SelectedPath can read it back on later requests. Rebinding builds one check-in request per
 * checked row whose "<disk path>.test" file exists, and commits them all in one call.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using VaultServiceAPILib;
using VaultServiceBase;
using VaultLib;

namespace VaultService.Admin
{
    public partial class Rebind : VaultWebLib.VaultPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Defines client helpers hideBox, onUpdating and onUpdated, which hide or show an
            // element found by id through $get.
            string script = "\r\n<script type='text/javascript' language='javascript'>\r\n    function hideBox(comp1)\r\n     {\r\n        \r\n        var p = $get(comp1);\r\n      \r\n        p.style.display = 'none';\r\n\r\n     }\r\n    function onUpdating(nameofprogdiv){\r\n        // get the update progress div\r\n        var updateProgressDiv = $get(nameofprogdiv); \r\n\r\n        \r\n        // make it visible        \r\n        updateProgressDiv.style.display = '';\t    \r\n        \r\n           \r\n    }\r\n\r\n    function onUpdated(nameofprogdiv) {\r\n        // get the update progress div\r\n        var updateProgressDiv = $get(nameofprogdiv); \r\n        // make it invisible\r\n        updateProgressDiv.style.display = 'none';\r\n\r\n\r\n    }\r\n</script>";

            // Registered on every load, postbacks included, because startup script output belongs
            // to a single response and is not carried in view state.
            Page.ClientScript.RegisterStartupScript(this.GetType(), "Updating", script);


            // Title and the default server URL are set on first load only; on postbacks
            // TextBoxServerURL keeps its text from view state, including any edits.
            if (!IsPostBack)
            {
                this.Page.Title = "Rebind Projects and Solution";
                AdminMaster master = this.Page.Master as AdminMaster;
                master.InnerPageTitle = this.Title;
                


                VaultServerEmailOptions opt = null;
                // A return code of 0 plus a non-empty ServerURL uses the configured email server
                // URL, cleaned by Emailer.CleanURL, with "/VaultService" appended; any other
                // outcome falls back to the URL from Helpers.ServerUrl().
                int nResult = VaultAdminServiceAPI.GetServerEmailOptions(out opt);
                if (nResult == 0 && opt != null && opt.ServerURL != string.Empty)
                {
                    TextBoxServerURL.Text = Emailer.CleanURL(opt.ServerURL) + "/VaultService";
                }
                else
                {
                    TextBoxServerURL.Text = VaultWebLib.Helpers.ServerUrl() + "VaultService";
                }
            }

            // On every load a non-empty tree selection is copied into session, so later steps see
            // the most recent path.
            if (WebRepository1.SelectedPath != null && 
                WebRepository1.SelectedPath != string.Empty)
            {
                this.Selection = WebRepository1.SelectedPath;
            }
        }

        /// <summary>
        /// Returns the RepID inherited from the base page, as text.
        /// </summary>
        public string GetRepID()
        {
            return RepID.ToString();
        }

        protected void GridViewSolutions_Sorted(object sender, EventArgs e)
        {
            // Save off the sort info to the page state, so I can retain it across refreshes.
            this.PageState["SortExpression"] = GridViewSolutions.SortExpression;
            this.PageState["SortDirection"] = GridViewSolutions.SortDirection;
        }

        protected void Button3_Click(object sender, EventArgs e)
        {
          
        }

        /// <summary>
        /// With no path selected the click does nothing and step 1 stays visible.
        /// </summary>
        protected void Panel1NextButton_Clicked(object sender, EventArgs e)
        {
            if (WebRepository1.SelectedPath != null &&
                WebRepository1.SelectedPath != string.Empty)
            {
                this.Panel1.Style["display"] = "none";
                this.PanelStep2.Style["display"] = "normal";
            }
        }

        /// <summary>
        /// Moving to step 3 also reloads the grid, so the list reflects the path selected now.
        /// </summary>
        protected void ButtonPanel2_Clicked(object sender, EventArgs e)
        {
            if (WebRepository1.SelectedPath != null &&
                WebRepository1.SelectedPath != string.Empty)
            {
                this.PanelStep2.Style["display"] = "none";
                this.PanelStep3.Style["display"] = "normal";

                ReloadSolutions(sender, e);
            }
        }

        /// <summary>
        /// The finished panel is shown before BindSolutions runs, so it appears even when
        /// BindSolutions reports an error or finds nothing to commit.
        /// </summary>
        protected void ButtonRebind_Clicked(object sender, EventArgs e)
        {
            if (WebRepository1.SelectedPath != null &&
                WebRepository1.SelectedPath != string.Empty)
            {
                this.PanelStep3.Style["display"] = "none";
                this.FinishedPanel.Style["display"] = "normal";

                BindSolutions(sender, e);
            }

            
       
        }

        protected void ReloadSolutions(object sender, EventArgs e)
        {
            try
            {
                // In explanation, {0} is the selected path, {1} the LabelFileTypes text, and {2}
                // is "<br />", so each "{2}{2}" becomes a blank line; for example, path "$/App"
                // and "*.sln" gives "Below is a list of the files under $/App with file extensions
                // *.sln.<br /><br />Please review…".
                LabelExplanation.Text = String.Format(explanation, SelectedPath(), Extensions(), "<br />");
                // Errors from the grid's data source while binding are caught below and shown as
                // one message.
                GridViewSolutions.DataBind();
            }
            catch (Exception exc)
            {
                string sError = exc.Message;
                // Walks the inner-exception chain and joins every message with a line break; an
                // outer "A" wrapping an inner "B" gives "A\r\nB".
                while (exc.InnerException != null)
                {
                    sError += "\r\n" + exc.InnerException.Message;
                    exc = exc.InnerException;
                }
                ShowErrorMessage(sError);
            }
        }

        protected void BindSolutions(object sender, EventArgs e)
        {
            // Holds VaultCheckInRequest objects in an untyped list, which is then handed as-is to
            // CommitRequests.
            ArrayList arrSolutionsToBind = new ArrayList();

            foreach (GridViewRow row in GridViewSolutions.Rows)
            {
                // Cell 0 holds the checkbox and cell 1 holds the three hidden fields; rows without
                // the checkbox are skipped.
                CheckBox chk = (CheckBox)row.Cells[0].FindControl("CheckBoxSelectItem");
                if (chk != null)
                {
                    if (chk.Checked)
                    {
                        HiddenField h = (HiddenField)row.Cells[1].FindControl("HiddenFieldFilePath");
                        string sFilePath = h.Value;

                        h = (HiddenField)row.Cells[1].FindControl("HiddenRepositoryPath");
                        string sRepositoryPath = h.Value;

                        h = (HiddenField)row.Cells[1].FindControl("HiddenPathOnDisk");
                        string sPathOnDisk = h.Value;

                        // A checked row is committed only if a companion file named with ".test"
                        // appended to its disk path exists; for example, "C:\w\App.sln" needs
                        // "C:\w\App.sln.test". Checked rows without one are dropped without a
                        // message of their own.
                        if (File.Exists(sPathOnDisk + ".test"))
                        {
                            // The request is built from the tree's repository ID, the row's
                            // repository path, its disk path and the companion path.
                            VaultCheckInRequest req = VaultServiceAPI.CreateRequestCheckIn(this.WebRepository1.GetRepID(),
                                sRepositoryPath,
                                sPathOnDisk,
                                sPathOnDisk + ".test");
                            arrSolutionsToBind.Add(req);
                        }
                    }
                }
            }
            try
            {
                // When no row qualified, the error is shown and the commit is skipped; the
                // finished panel is already visible.
                if (arrSolutionsToBind.Count == 0)
                {
                    ShowErrorMessage("There were no bindable projects or solutions selected.");
                    return;
                }
                // All requests go in a single commit for the logged-in user, with a comment that
                // includes the short product name from Brander.
                int nResult = VaultServiceAPI.CommitRequests(VaultWebLib.Helpers.LoggedInUserID(),
                                                            WebRepository1.GetRepID(),
                                                            arrSolutionsToBind,
                                                            null,
                                                            string.Format("Rebinding projects and solutions to {0} Visual Studio Enhanced Client.", VaultLib.Brander.ShortProductName));
                // A return code of 0 means success; the count reported is the number of requests
                // sent, not the number of rows checked.
                if (nResult == 0)
                {
                    LabelCommitResults.Text = "Committed changes to " + arrSolutionsToBind.Count +
                                              " solutions and projects." +
                                              "<br />" +
                                              "<br />" +
                                              "If users have these files on disk, please" +
                                              " ask them to update their bindings by using a GET LATEST from the GUI client." +
                                              "<br />" +
                                              "<br />" +
                                              "For information on opening your solution in Visual Studio, " +
                                              "<a href=\"http://support.example/viewtopic.php?f=13&t=11590\" target=\"_blank\">click here</a> " +
                                              "";
                }
                else
                {
                    // A nonzero return code is turned into readable text by Helpers.ErrorMessage.
                    string msg = "Error while committing changes: " +
                        VaultWebLib.Helpers.ErrorMessage(nResult);
                    ShowErrorMessage(msg);
                    LabelCommitResults.Text = "Encountered an error";
                    return;
                }
            }
            catch (Exception exc)
            {
                // SOAP faults are reduced to their status code and reported in the same form as a
                // failed return code; any other exception reports its chained messages and leaves
                // LabelCommitResults unchanged.
                if (exc is VaultSoapException)
                {
                    string msg = "Error while committing changes: " +
                        VaultWebLib.Helpers.ErrorMessage(
                        SoapExceptions.GetSoapExceptionStatusCodeInt(exc));
                    ShowErrorMessage(msg);
                    LabelCommitResults.Text = "Encountered an error";
                    return;
                }
                string sError = exc.Message;
                while (exc.InnerException != null)
                {
                    sError += "\r\n" + exc.InnerException.Message;
                    exc = exc.InnerException;
                }
                ShowErrorMessage(sError);
            }
        }

 
        /// <summary>
        /// Session-backed, so the value lasts across requests and is shared by any page in the same
        /// session that uses the "RebindSelection" key; a missing entry reads as "" rather than
        /// null.
        /// </summary>
        public string Selection
        {
            get
            {

                object oPathSelection = Session["RebindSelection"];

                if( oPathSelection == null )
                {
                    return "";
                }
                else
                {
                    return (string)oPathSelection;
                }
            }
            set
            {
                Session["RebindSelection"] = value;
            }
        }
 

        /// <summary>
        /// A non-empty tree selection overwrites the stored value before it is returned. A null
        /// tree path also passes this test and clears the entry, so the getter then returns "".
        /// </summary>
        public string SelectedPath()
        {
            if(WebRepository1.SelectedPath != "")
            {
                Selection = WebRepository1.SelectedPath;
            }

            return Selection;
        }

        /// <summary>
        /// Returns whatever text LabelFileTypes holds; that text fills {1} in the explanation.
        /// </summary>
        public string Extensions()
        {
            return LabelFileTypes.Text;
        }

        // Help user select all items
        protected void LinkButtonSelectAll_Click(object sender, EventArgs e)
        {
            // Checks every data-row checkbox; the grid is not rebound, so only the checkbox state
            // changes.
            foreach (GridViewRow row in GridViewSolutions.Rows)
            {
                if (row.RowType == DataControlRowType.DataRow)
                {
                    CheckBox chk = (CheckBox)row.Cells[0].FindControl("CheckBoxSelectItem");
                    if (chk != null)
                    {
                        chk.Checked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of select-all: clears every data-row checkbox without rebinding.
        /// </summary>
        protected void LinkButtonSelectNone_Click(object sender, EventArgs e)
        {
            foreach (GridViewRow row in GridViewSolutions.Rows)
            {
                if (row.RowType == DataControlRowType.DataRow)
                {
                    CheckBox chk = (CheckBox)row.Cells[0].FindControl("CheckBoxSelectItem");
                    if (chk != null)
                    {
                        chk.Checked = false;
                    }
                }
            }
        }
        /// <summary>
        /// Format string used in ReloadSolutions, where {0} is the path, {1} the extensions and {2}
        /// a line break.
        /// </summary>
        private static string explanation =
          "Below is a list of the files under {0} with file extensions {1}." +
          "{2}{2}" +
          "Please review the list of solutions and projects. " +
          "You will see \"Failed to Bind\" errors when a solution contains " +
          "unsupported project types. Those solutions and " +
          "projects should not be re-bound with this tool.{2}{2}Instead, manually unbind " +
          "and rebind " +
          "those items from within Visual Studio. Otherwise, only the supported projects in your " +
          "solution will be re-bound, the solution will have mixed bindings, and fail to open from " +
          "within Visual Studio.";
    }
}
