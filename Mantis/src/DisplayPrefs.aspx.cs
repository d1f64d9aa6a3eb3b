/*
 * Lets a user view and change their display preferences: start page, number of recent rows,
 * initial open view, and the columns shown in the query and recent lists. On the first request,
 * Page_Load reads the saved values through the Helpers calls, fills the controls, and stores a
 * same-site referer in ViewState as PrevPage. The two default buttons reset one checkbox list from
 * the comma-separated defaults in DefaultPrefs. ButtonSubmit joins the checked columns into
 * comma-separated strings and saves everything through Helpers.AddEditUserPrefs. It then either
 * shows a confirmation or redirects to PrevPage, depending on whether a "prev" query value was
 * supplied.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MantisLib;
using MantisServiceLib;
using MantisControlsLib;
using System.Collections.Specialized;
using System.Resources;

namespace Mantis
{
    /// <summary>
    /// Summary description for DisplayPrefs.
    /// </summary>
    public class DisplayPrefs : DragnetPage
    {
        
        protected System.Web.UI.WebControls.Button buttonDefault;
        protected System.Web.UI.WebControls.Button Button2;
        protected System.Web.UI.WebControls.Label LabelNumRecentRows;
        protected System.Web.UI.WebControls.TextBox TextBoxNumRecentRows;
        protected MantisControlsLib.PreferenceTabs PreferenceTabs1;
        protected MantisControlsLib.PreferenceTabs sidebar;
        protected MantisControlsLib.Footer Footer1;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.DropDownList DropDownListPages;
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.Button Button3;
        protected System.Web.UI.WebControls.Button buttonQueryDefault;
        protected System.Web.UI.WebControls.Button ButtonRecentDefault;
        protected System.Web.UI.WebControls.Button ButtonSubmit;
        protected System.Web.UI.WebControls.Button ButtonCancel;
        /// <summary>
        /// Read from the "prev" query value on every request; when it is non-empty, a successful
        /// submit redirects to PrevPage instead of showing a message.
        /// </summary>
        protected string _strReferer = string.Empty;
        protected System.Collections.ArrayList queryCols;
        protected System.Collections.ArrayList recentCols;
        private int nRows;
        /// <summary>
        /// Overwritten by Helpers.ListTrackingStartPage on the first request and then used to
        /// preselect DropDownListPages.
        /// </summary>
        private string strStartPage = "Recent.aspx";
        protected MantisControlsLib.ColumnsCheckBoxList CheckboxlistQueryCols;
        protected MantisControlsLib.ColumnsCheckBoxList CheckboxlistRecent;
        protected MantisControlsLib.ProjectTitle ProjectTitle1;
        protected System.Web.UI.WebControls.Label LabelMessage;
		private string _strPID = "0";
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.DropDownList DropDownListOpen;

        /// <summary>
        /// Page to return to.
        /// </summary>
        [System.ComponentModel.Browsable(true),
        System.ComponentModel.Localizable(true),
        System.ComponentModel.Bindable(true),
        System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue("")]
        public string PrevPage
        {
            // Returns an empty string rather than null when nothing has been stored, so
            // Response.Redirect(PrevPage) never receives null.
            get
            {
                string s = (string)ViewState["PrevPage"];
                if (s != null)
                {
                    return s;
                }
                else
                {
                    return string.Empty;
                }
            }

            set
            {
                ViewState["PrevPage"] = value;
            }
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
			_strReferer = Request.QueryString["prev"];
          
                if (!this.Page.IsPostBack)
                {
                        // Captured only on the first request, because on postbacks the referer
                        // would be this page's own URL; ViewState carries the first value through
                        // later postbacks.
                        PrevPage = LocalReferer(Request.ServerVariables["HTTP_REFERER"]);
                }
			_strPID = Request.QueryString["pid"];
            this.Page.Title = "Display Preferences";
			
			if (!this.Page.IsPostBack)
            {
				string[] queryCols;
				string [] recentCols;
                // These defaults stay in use when the status list cannot be loaded or contains no
                // status with ID 2 or 3.
                string openView = "1";
                string viewOpen = "Open";
                string completed = "Completed";
                MantisStatusColl statuses = null;
                if (statuses == null)
                {
                    Helpers.ListItemStatusValues(this.Page, out statuses);
                }

                if (statuses != null)
                {
                    try
                    {
                        // A status with ID 2 supplies the text of option "1" and ID 3 the text of
                        // option "2". For example, a status 3 labelled "Done" makes the second
                        // option read "Done" while its value stays "2".
                        foreach (MantisStatus s in statuses)
                        {
                            if (s.ID == 2)
                            {
                                viewOpen= s.LabelHtml;
                            }
                            else if (s.ID == 3)
                            {
                                completed= s.LabelHtml;
                            }
                        }
                    }
                    catch
                    {
                   
                    }
                }
             
				Helpers.ListQueryColumnPrefs(this.Page, out queryCols);
				Helpers.ListRecentPrefs(this.Page, out recentCols, out nRows);
                Helpers.ListTrackingStartPage(this.Page, out strStartPage);
                // Overwrites the "1" default with the saved view; the value must be "1" or "2" to
                // match one of the two options built below.
                Helpers.ListOpenInitView(this.Page, out openView);

             
                ListItem[] arrOpenViewItems = new ListItem[2];
                arrOpenViewItems[0] = new ListItem(viewOpen, "1");
                arrOpenViewItems[1] = new ListItem(completed, "2");

                DropDownListOpen.Items.AddRange(arrOpenViewItems);
                // The items are added first so that this value can be matched against them.
                DropDownListOpen.SelectedValue = openView;
				this.CheckboxlistRecent.CheckedValues = new ArrayList(recentCols);
				this.CheckboxlistQueryCols.CheckedValues = new ArrayList(queryCols);
				this.TextBoxNumRecentRows.Text = nRows.ToString();
                DropDownListPages.SelectedValue = strStartPage;
            }
        }

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>

		private void InitializeComponent()
		{    
            this.buttonQueryDefault.Click += new System.EventHandler(this.buttonQueryDefault_Click);
            this.ButtonRecentDefault.Click += new System.EventHandler(this.ButtonRecentDefault_Click);
            this.ButtonSubmit.Click += new System.EventHandler(this.ButtonSubmit_Click);
            this.ButtonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

        private string LocalReferer(string referer)
        {
            Uri refererUri;
            if (!string.IsNullOrEmpty(referer)
                && Uri.TryCreate(referer, UriKind.Absolute, out refererUri)
                && (refererUri.Scheme == Uri.UriSchemeHttp || refererUri.Scheme == Uri.UriSchemeHttps)
                && string.Equals(refererUri.Authority, Request.Url.Authority, StringComparison.OrdinalIgnoreCase))
            {
                return referer;
            }
            return string.Empty;
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            Response.Redirect(PrevPage);
        }

        /// <summary>
        /// Clears the current checks and applies the default query columns, split on commas.
        /// </summary>
        private void buttonQueryDefault_Click(object sender, System.EventArgs e)
        {
            this.CheckboxlistQueryCols.ClearSelection();
            string queryCol = MantisLib.DefaultPrefs.GetDefaultQueryColumns();
			string[] queryCols = queryCol.Split(',');
			this.CheckboxlistQueryCols.CheckedValues = new ArrayList(queryCols);
        }

        private void ButtonRecentDefault_Click(object sender, System.EventArgs e)
        {
            this.CheckboxlistRecent.ClearSelection();
            string recentCol = MantisLib.DefaultPrefs.GetDefaultRecentColumns();
			string[] recentCols = recentCol.Split(',');
			this.CheckboxlistRecent.CheckedValues = new ArrayList(recentCols);
        }

        /// <summary>
        /// Builds the preference set from the current control values; the column lists are joined
        /// with commas, so checked values "id" and "title" become "id,title", and no checks give an
        /// empty string.
        /// </summary>
        private void ButtonSubmit_Click(object sender, System.EventArgs e)
        {
            NameValueCollection prefs = new NameValueCollection();
            prefs["start_page"] = DropDownListPages.SelectedValue;
            // Saved as typed; this method does not parse or range-check the text.
            prefs["recent_rows"] = TextBoxNumRecentRows.Text;
            prefs["open_view"] = DropDownListOpen.SelectedValue;
            ArrayList queryColsList = CheckboxlistQueryCols.CheckedValues;
            ArrayList recentColsList = CheckboxlistRecent.CheckedValues;
            string query_cols = string.Empty;
			if (queryColsList != null && queryColsList.Count > 0)
			{
				string selVal;

				foreach (object val in queryColsList)
				{
					selVal = val.ToString();
					if (query_cols.Length > 0)
					{
                           query_cols += ",";
					}
					query_cols += selVal;
				}
			}

			string recent_cols = string.Empty;
			if (recentColsList != null && recentColsList.Count > 0)
			{
				string selVal;

				foreach (object val in recentColsList)
				{
					selVal = val.ToString();
					if (recent_cols.Length > 0)
					{
                        recent_cols += ",";
					}
					recent_cols += selVal;
				}
			}
			prefs["query_cols"] = query_cols;
			prefs["recent_cols"] = recent_cols;
			Helpers.AddEditUserPrefs(this.Page, prefs);
			// Without a "prev" value the user stays here and sees a message. With one, the user is
			// sent back to PrevPage, and passing true ends the response immediately.
			if(this._strReferer == string.Empty || this._strReferer == null)
			{
				this.LabelMessage.Text = @"Your display preferences have been saved.";
			}else
			{
                Response.Redirect(PrevPage, true);
            }
        }
    }
}
