/*
 * Names the current query filter and saves it, or renames an existing saved query when the request
 * carries a positive qid. OnLoad picks the mode on each request. On the first request a positive
 * qid sets the link text to "Rename Query". On a postback, rename mode is taken again only if the
 * link text still reads "Rename Query", since _isRename and _nQid start afresh every request.
 * Button1_Click1 then renames or adds through MantisServiceLib.Helpers and sends any failure to
 * Error.aspx through Session["error"]. UpdateButtons lets a caller put the control back into save
 * mode.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Resources;
using MantisLib;

namespace Mantis
{
public partial class SaveQueryControl : System.Web.UI.UserControl {
    protected System.Web.UI.WebControls.Panel Panel1;
    protected System.Web.UI.HtmlControls.HtmlGenericControl savequeryas;
    protected System.Web.UI.HtmlControls.HtmlGenericControl h1s;
    protected System.Web.UI.WebControls.TextBox TextBoxName;
    protected System.Web.UI.WebControls.Button Button1;
    protected System.Web.UI.WebControls.Button ButtonCancel;
    protected AjaxControlToolkit.ModalPopupExtender ModalPopupExtender1;
    protected System.Web.UI.HtmlControls.HtmlAnchor linkSaveQuery;

    protected override void OnLoad(EventArgs e)
    {
        // Stays -1 when qid is absent or cannot be parsed, because parse errors are swallowed;
        // only values above 0 enable rename mode.
        int qid = -1;
        try
        {
            string sqid = Request.QueryString["qid"];
            if (!string.IsNullOrEmpty(sqid))
            {
                qid = int.Parse(sqid);
            }
        }
        catch
        {

        }
        if (qid > 0)
        {
            if (!this.Page.IsPostBack)
            {
                linkSaveQuery.InnerText = "Rename Query";
                _isRename = true;
                _nQid = qid;
            }
            else if (string.Compare(linkSaveQuery.InnerText, "Rename Query", true) == 0)
            {
                // The link text is compared ignoring case; a text changed by UpdateButtons keeps
                // the control in save mode even when qid is present.
                _isRename = true;
                _nQid = qid;
            }
        }

        // document.hasFocus points at the text box while it has focus and is reset to null when it
        // loses focus.
        TextBoxName.Attributes.Add("onFocus", "document.hasFocus=this;");
        TextBoxName.Attributes.Add("onBlur", "document.hasFocus=null;");

        MantisServiceLib.Helpers.TieButton(TextBoxName, Button1);

        // Hovering over the text box gives it focus.
        TextBoxName.Attributes.Add("onmouseover", "this.focus();");
    }

    /// <summary>
    /// Both start as save mode on every request; only OnLoad and UpdateButtons change them.
    /// </summary>
    private int _nQid = -1;
    private bool _isRename = false;
    /// <summary>
    /// In rename mode the page is reloaded at the same URL after a successful rename. In save mode
    /// the filter is taken from session state and added, with no redirect on success. In both modes
    /// a nonzero result becomes an IssueTrackingException, with its message looked up from the
    /// error-string resources or "Unknown Error", and it is caught and routed to Error.aspx.
    /// </summary>
    protected void Button1_Click1(object sender, EventArgs e)
    {
        MantisItemQueryFilter qfilter = null;
        SavedQuery sq = new SavedQuery();
        int n = 0;
        if (_isRename)
        {
            try
            {
                n = MantisServiceLib.Helpers.RenameQuery(Session, _nQid, TextBoxName.Text);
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
            // Reached only on success, since the redirect in the catch ends the response.
            if (n == 0)
            {
                Response.Redirect(this.Request.Url.ToString());
            }
        }
        else
        {
            try
            {
                // qg names the session entry that holds the current filter; the cast requires that
                // entry to be a MantisItemQueryFilter or null.
                string queryGuid = Request.QueryString["qg"];
                qfilter = (MantisItemQueryFilter)Session[queryGuid];
                n = MantisServiceLib.Helpers.AddQuery(Session, TextBoxName.Text, qfilter, ref sq);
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

        }
    }

    /// <summary>
    /// Sets the link text to the caller's value and drops rename mode and the stored query id for
    /// the rest of the request.
    /// </summary>
    internal void UpdateButtons(string p)
    {
        linkSaveQuery.InnerText = p;
        _isRename = false;
        _nQid = -1;
    }
}
}
