/*
 * Lists the current user's saved queries in a grid, with row actions for deleting, renaming in
 * place and running them. OnInit reads pid into _nPID, which both scopes the list and chooses the
 * run URL. The list is fetched through MantisServiceLib.Helpers on the first request and after
 * each delete or rename, then kept in ViewState under "sqs". On a postback it is copied back into
 * _sqs, so row handlers can index it by grid row.
 */
using System;
using System.Collections;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using MantisServiceLib;
using MantisLib;


namespace Mantis
{
    public partial class ManageQueries : DragnetPage
    {

        /// <summary>
        /// Stays 0 when pid is absent or empty, which GetURLBase treats as all projects; int.Parse
        /// throws FormatException for a non-numeric pid.
        /// </summary>
        private int _nPID;

        protected Panel Panel1;
        protected Label LabelNone;
        protected GridView GridView1;

        /// <summary>
        /// Runs before Page_Load, so _nPID is set before the list is fetched. With no pid, the
        /// session's project entry is cleared.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {

            string pid = Page.Request.QueryString["pid"];
            if (pid != null && pid.Length > 0)
                _nPID = int.Parse(pid);
            else
                Page.Session["project"] = null;
            base.OnInit(e);
        }
        MantisCustomLabel _mcl1;
        MantisCustomLabel _mcl2;
        /// <summary>
        /// The caption is raw HTML assigned to the grid on every load.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            _mcl1 = (MantisCustomLabel)Page.Application["custom1"];
            _mcl2 = (MantisCustomLabel)Page.Application["custom2"];

            GridView1.Caption = "<div class='listheader'><table class='menucontainer' cellspacing='0' cellpadding='0'>  \r\n\t\t\t\t" +
                        "<tr>  <td class='listcaption'> <p>Saved Queries</p> </td>  </tr></table></div>";
            this.Page.Title = "Manage Queries";
           
            // The first request fetches from the service and binds; a postback only restores _sqs,
            // and the event handlers that run after Load rebind as needed.
            if (!Page.IsPostBack)
            { 
                MantisServiceLib.Helpers.ListSavedQueriesWithDetails(Session, _nPID, ref _sqs);
                this.ViewState["sqs"] = _sqs;
                BindGrid();
            }
            else
            {
               
                // The stored collection is read back as an ArrayList, as _sqs itself is cast
                // elsewhere, and copied item by item into this request's fresh _sqs. Row indexes
                // therefore line up with the rows bound on the last render.
                ArrayList sqsSS = (ArrayList)this.ViewState["sqs"];
                foreach(SavedQuery sq2 in sqsSS)
                {
                    _sqs.Add(sq2);
                }
                if (_sqs == null || _sqs.Count == 0)
                {
                    this.LabelNone.Visible = true;
                }
            }
        }

        /// <summary>
        /// A new, empty collection for every request; it is filled either from the service or from
        /// ViewState.
        /// </summary>
        SavedQueryColl _sqs = new SavedQueryColl();
        /// <summary>
        /// Data-binding helper that renders a saved query's filter as HTML. The two custom field
        /// labels fall back to "Custom1" and "Custom2" when their Label is empty or when reading
        /// them throws, for instance when the application entry is missing and the access hits
        /// null.
        /// </summary>
        protected string GetDescription(object o)
        {
            string sDescription = string.Empty;
            if (o != null)
            {
                SavedQuery sq = (SavedQuery)o;

                string c1 = "Custom1";
                try
                {
                    MantisCustomLabel custom1 = (MantisCustomLabel)Page.Application["custom1"];
                    c1 = string.IsNullOrEmpty(custom1.Label) ? "Custom1" : custom1.LabelHtml;
                }
                catch { }

                string c2 = "Custom2";
                try
                {
                    MantisCustomLabel custom2 = (MantisCustomLabel)Page.Application["custom2"];
                    c2 = string.IsNullOrEmpty(custom2.Label) ? "Custom2" : custom2.LabelHtml;
                }
                catch { }

                sDescription = sq.QueryFilter.GetQueryDescriptionHtml(c1, c2);
            }
            return sDescription;
        }
  
        /// <summary>
        /// The button's CommandArgument carries the query id. After the delete, the list is fetched
        /// again instead of edited in place, so the grid shows what the service now holds.
        /// </summary>
        protected void ButtonOK_Click(object sender, EventArgs e)
        {
            int n = int.Parse(((System.Web.UI.WebControls.Button)(sender)).CommandArgument);
            MantisServiceLib.Helpers.DeleteQuery(Session, n);
            ((ArrayList)_sqs).Clear();
            MantisServiceLib.Helpers.ListSavedQueriesWithDetails(Session, _nPID, ref _sqs);
            this.ViewState["sqs"] = _sqs;
            this.BindGrid();
        }


        /// <summary>
        /// The grid is rebound first so that the row renders its edit template; only after that can
        /// TextBoxName be found in it and focused.
        /// </summary>
        protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
        {
            GridView1.EditIndex = e.NewEditIndex;
            this.BindGrid();
            TextBox tb = GridView1.Rows[e.NewEditIndex].FindControl("TextBoxName") as TextBox;
            if (tb != null)
            {
                tb.Focus();
            }
        }

        /// <summary>
        /// A pid below 1 runs the query across all projects; for pid 7 the result is
        /// "QueryItems.aspx?pid=7".
        /// </summary>
        public string GetURLBase()
        {
            if (_nPID < 1)
                return "QueryAllProjects.aspx?pid=0";
            else
                return "QueryItems.aspx?pid=" + _nPID;
        }

        /// <summary>
        /// The new name is the text of the first TextBox in the row's second cell, or an empty
        /// string if there is none. A nonzero result from RenameQuery is turned into a message from
        /// the error-string resources, or "Unknown Error" if the lookup throws, and then thrown.
        /// The catch stores the exception in Session["error"] and redirects to Error.aspx; with
        /// endResponse true the rest of the handler does not run.
        /// </summary>
        protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
           
            GridViewRow row = GridView1.Rows[e.RowIndex];

            int n = 0;

            string s = string.Empty;
            foreach (Control c in row.Cells[1].Controls)
            {
                if (c is TextBox)
                {
                    s = ((TextBox)c).Text;
                    break;
                }
            }
            SavedQuery sq = _sqs[e.RowIndex];
            sq.Name = s; 
            try
            {
                n = MantisServiceLib.Helpers.RenameQuery(Session, _sqs[e.RowIndex].QueryID, s);
                if (n != 0)
                {
                    string errMsg = "Unknown Error";
                    try
                    {
                        errMsg = MantisLib.Resources.DragnetErrorStrings.GetString(n.ToString());
                    }
                    catch { }
                    throw new IssueTrackingException(errMsg, n);
                }
            }
            catch (Exception ex)
            {
                Session["error"] = ex;
                Response.Redirect("Error.aspx", true);
            }

            ((ArrayList)_sqs).Clear();
            MantisServiceLib.Helpers.ListSavedQueriesWithDetails(Session, _nPID, ref _sqs);


            // Setting EditIndex to -1 takes the grid out of edit mode before the refreshed list is
            // bound.
            GridView1.EditIndex = -1;
            this.ViewState["sqs"] = _sqs;
            this.BindGrid();
        }

        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            GridView1.EditIndex = -1;
            this.BindGrid();
        }

        /// <summary>
        /// LabelNone is made visible when the list is empty; nothing here hides it again.
        /// </summary>
        private void BindGrid()
        {
            GridView1.DataSource = _sqs;
            GridView1.DataBind();
            if (_sqs== null || _sqs.Count == 0)
            {
                this.LabelNone.Visible = true;
            }
        }

        /// <summary>
        /// val must be a boxed int, or the unboxing cast throws. For 50 the result is 50 * 0.94 / 2
        /// + 100 = 123.5.
        /// </summary>
        public double GetOffSet(object val)
        {
            int i = (int)val;
            return (i * .94 / 2.0) + 100;
        }
    }
}
