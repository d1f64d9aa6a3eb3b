/*
 * Shows the old and new values of one audit entry for an item. On the first load it reads the item
 * id, user id and time from the query string, gets the entry's "DETAILS" field through
 * Helpers.ListItemAuditField, and puts the two values into LabelOld and LabelNew. Postbacks leave
 * the labels as they are.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MantisServiceLib;

namespace Mantis
{
    public class AuditDetails : DragnetPage
    {
        protected System.Web.UI.WebControls.Label LabelOld;
        protected System.Web.UI.WebControls.Label LabelNew;

        //Overridden OnInit
        protected override void OnInit(EventArgs e)
        {
            this.InitializeComponent();
            base.OnInit(e);
        }
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        #region Methods
        void Page_Load(object sender, EventArgs e)
        {

            if (!this.Page.IsPostBack)
            {
                string itemid = Request.QueryString["itemid"];
                string uid = Request.QueryString["uid"];
                string when = Request.QueryString["when"];

                string[] pair = null;

                try
                {
                    // "when" is read as a tick count for the DateTime constructor. A missing or
                    // non-numeric parameter, or a failed lookup, throws inside the try and is
                    // swallowed, so pair stays null and both labels stay as they are.
                    Helpers.ListItemAuditField(this.Page.Session,
                        Convert.ToInt32(itemid),
                        Convert.ToInt32(uid),
                        new DateTime(Convert.ToInt64(when)),
                        "DETAILS", out pair);
                }
                catch { }

                this.Page.Title = "Audit Details";

                if (pair != null)
                {

                    // The text is encoded before "\r\n" is swapped for <br/>, so the added tags
                    // stay markup and stored text cannot add its own. For example, "a<b\r\nc"
                    // becomes "a&lt;b<br/>c". A lone "\n" is not converted.
                    LabelOld.Text = pair[0] != null ? HttpUtility.HtmlEncode(pair[0]).Replace("\r\n", "<br/>") : string.Empty;
                    LabelNew.Text = pair[1] != null ? HttpUtility.HtmlEncode(pair[1]).Replace("\r\n", "<br/>") : string.Empty;
                }
            }

        }
        #endregion
    }
}
