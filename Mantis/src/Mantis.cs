/*
 * Serves three pages of an item tracker, plus two event-argument types that carry a milestone id
 * or nothing. Audit reads an item id from the query string, loads that item's audit trail through
 * Helpers and binds it to a grid. Its public methods turn one row's field name and value into
 * display text, a link-visibility flag or a link target. AttachmentUpload checks a session cookie,
 * saves the raw POST body as an attachment of a message, and reports the outcome only through the
 * HTTP status code. QueryAllProjects only sets up its master pages' tab, body attribute and title.
 */
namespace Mantis
{
	using System;
	using System.IO;
	using System.Web;
	using System.Web.Security;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using MantisControlsLib;
	using MantisServiceLib;
	using MantisLib;
	using VaultWebLib;
	using Helpers = MantisServiceLib.Helpers;

	public class MilestoneChangedEventArg : System.EventArgs
	{
		private int _MileID = -1;
		public int MilestoneID
		{
			get 
			{
				return _MileID;
			}
			set 
			{
				_MileID = value;
			}
		}
			
		/// <summary>
		/// The constructor is the only way to create the object, so the -1 default is always
		/// replaced by the given id.
		/// </summary>
		public MilestoneChangedEventArg(int mileID)
		{
			_MileID = mileID;
		}
	}


	public class ItemAddedEventArgs : System.EventArgs
	{
		public ItemAddedEventArgs()
		{
		}
	}

	/// <summary>
	/// Summary description for Audit.
	/// </summary>
	public class Audit : MantisServiceLib.DragnetPage
	{
		protected System.Web.UI.WebControls.LinkButton ButtonDetails;
		/// <summary>
		/// Item and project ids are parsed again from the query string on every request, postbacks
		/// included, and stay 0 when the parameter is absent.
		/// </summary>
		private int _nItemID;
		private int _nPID;
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		/// <summary>
		/// Each SetText call overwrites this before reading it, so no value carries over from one
		/// call to the next.
		/// </summary>
		private string _strField=string.Empty;
		protected System.Web.UI.WebControls.Literal LiteralTitle;
		protected MantisControlsLib.BugTrackingTabs sidebar;
		protected MantisControlsLib.Footer Footer1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl h1;
		protected MantisControlsLib.ProjectTitle ProjectTitle1;

		/// <summary>
		/// This is filled only on the first request; on postbacks it stays null and nothing is
		/// rebound.
		/// </summary>
		private AuditTrailColl _atColl;
		private enum DisplayValType {Old, New};

		protected MantisControlsLib.BugTrackingTabs sidegar;

		// Customized header
		protected ProjectNavBar ProjectNavBar1;
		protected CustomCaption cc1;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			string sItem = Request.QueryString["itemid"];			
			string sPID = Request.QueryString["pid"];
			FortressItemTracking childPage = (FortressItemTracking)Master;

			// int.Parse throws FormatException for a non-numeric id, so such a request fails
			// instead of falling back to 0.
			if(sItem != null)
				_nItemID = int.Parse(sItem);

			if(sPID != null)
				_nPID = int.Parse(sPID);

            // The ids are parsed before this point, and SetNavigateURLForDetails reads _nItemID
            // during DataBind inside Display, so this block must come after the parsing.
            if (!Page.IsPostBack)
            {
                Helpers.ListItemAudit(Page, _nItemID, out _atColl);
                Display();
            }

			// This uses the raw query string value, so a missing itemid shows just "Item ".
			cc1.Text = "Item " + sItem;
			Page.Title = "Item Audit";
		}

		public string SetTextForOldColumn(string strField, string strVal)
		{
			string result = string.Empty;
			_strField = strField;

			// The comparison ignores case. An access type is stored as an integer and shown as the
			// AccessType member name, so "access type" with "2" gives the name of the member
			// valued 2, or "2" if none is defined. A null or non-numeric value makes int.Parse
			// throw.
			if(string.Compare(_strField, "ACCESS TYPE", true) == 0)
			{
				int nAccessType = int.Parse(strVal);
				result = ((AccessType) nAccessType).ToString();
			}
			else if((string.Compare(_strField, "DETAILS", true) != 0) &&
				(string.Compare(_strField, "DETAILS DIFF", true) != 0))
			{
				result = strVal;
			}

			return result;
		}
		
		/// <summary>
		/// This applies the same rules as SetTextForOldColumn: access types become enum names, the
		/// two details fields become empty, and any other value passes through unchanged.
		/// </summary>
		public string SetTextForNewColumn(string strField, string strVal)
		{
			string result = string.Empty;
			_strField = strField;
			if(string.Compare(_strField, "ACCESS TYPE", true) == 0)
			{
				int nAccessType = int.Parse(strVal);
				result = ((AccessType) nAccessType).ToString();
			}
			else if((string.Compare(_strField, "DETAILS", true) != 0) &&
				(string.Compare(_strField, "DETAILS DIFF", true) != 0))
			{
				result = strVal;
			}
			
			return result;
		}

		public bool IsDetailsLinkVisible(string strField)
		{
			return ((string.Compare(strField, "DETAILS", true) == 0) ||
				(string.Compare(strField, "DETAILS DIFF", true) == 0));
		}

		public string SetNavigateURLForDetails(
			int nUserID,
			System.DateTime dtWhenChanged, 
			string strFieldName, 
			string strVal)
		{
			string result = string.Empty;

			// For DETAILS the value is ignored and the link is keyed by user and change time in
			// ticks. For example, item 42 and user 7 give
			// "AuditDetails.aspx?itemid=42&uid=7&when=" followed by the ticks.
			if(string.Compare(strFieldName, "DETAILS", true) == 0)
			{
				result = string.Format("{0}?{1}={2}&{3}={4}&{5}={6}", 
					"AuditDetails.aspx", 
					"itemid", _nItemID,
					"uid", nUserID,
					"when", dtWhenChanged.Ticks);
			}
			else if(string.Compare(strFieldName, "DETAILS DIFF", true) == 0)
			{
				// For DETAILS DIFF the row value becomes diffid and is inserted without URL
				// encoding. Any other field gets an empty string.
				result = string.Format("{0}?{1}={2}&{3}={4}", 
					"AuditDetailDiff.aspx", 
					"itemid", _nItemID,
					"diffid", strVal);
			}

			return result;
		}

		private void Display()
		{
			// The grid is bound only when Helpers.ListItemAudit produced a collection; otherwise
			// it keeps its prior contents.
			if(_atColl != null)
			{
				DataGrid1.DataSource = _atColl;
				DataGrid1.DataBind();
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent must run before base.OnInit so that the Click and Load handlers are
		/// attached before those events fire.
		/// </summary>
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
			this.ButtonDetails.Click += new System.EventHandler(this.ButtonDetails_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void ButtonDetails_Click(object sender, System.EventArgs e)
		{
			string url = "ShowItem.aspx";
			// On this postback, Page_Load has already parsed _nPID and _nItemID from the query
			// string again, so the redirect goes back to the same item in the same project.
			Response.Redirect(Helpers.GenerateProjURL(url, _nPID.ToString(), "itemid=" + _nItemID.ToString()));
		}
	}

	/// <summary>
	/// This page is called when an attachment is uploaded. If this call fails, it will 
	/// tell the client to delete the attachment's metadata.
	/// </summary>
	public class AttachmentUpload : System.Web.UI.Page
	{
		/// <summary>
		/// The POST request should contain a queryString that allows the page to 
		/// know the following:
		///		-File name.
		///		-Message ID, in order to associate the attachment with the correct message.
		///		-User ID.
		///	The request shoud also contain the session header, so this page can check
		///	that the user is authenticated.
		///	After the required querystring parameters and the session header 
		///	are checked, the page opens up the request's Stream to read
		///	from.
		///	When done, an appropriate status code is returned;
		///	'200' for success and '500' for internal server errors (Meaning that the
		///	database is not updated).
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			string SessionHeaderName = "_sessionHdr";
			bool isAuthenticated = false;
			
			
			// Any buffered output is discarded and the status starts at 200. Later branches
			// replace it with 401, 404 or 500, and the response carries no body.
			Response.Clear();	
			Response.StatusCode = 200;
			Helpers.LogMessage(DNLogEntryType.Sys, "Receiving an uploaded file.");
			//
			// At least, there is a querystring.
			//
			if(this.Request.Cookies != null && SessionHeaderName != null)
			{
				HttpCookie cookie = this.Request.Cookies[SessionHeaderName];
				if(cookie != null)
				{
					// Any exception from the auth check counts as unauthenticated, which leads to
					// a 401 below.
					try
					{
						String ticket;
						int errCode = MantisServiceAPI.MantisServiceAPI.CheckAuth(cookie.Value, out ticket);
						isAuthenticated = (errCode == 0)? false : true;
					}
					catch
					{
						// The same false value results whether the cookie is missing or the check
						// throws.
						isAuthenticated = false;
					}
				}
			}
			
			if(isAuthenticated)
			{
				String msgId = null;
				String fileName = null;
				String userID = null;
				String description = null;

				if(this.Request.QueryString != null)
				{
					msgId = this.Request.QueryString["msgid"];
					fileName = this.Request.QueryString["filename"];
					userID = this.Request.QueryString["uid"];
					description = this.Request.QueryString["description"];
					// Without msgid or filename the request ends with 404 before the body is
					// touched. uid is not checked here, so a missing uid makes int.Parse throw
					// inside the inner try, which gives a 500.
					if(msgId != null && fileName != null)
					{
                        // This parse sits outside the try blocks, so a non-numeric msgid throws
                        // out of Page_Load instead of setting a status code.
                        int _msgId = int.Parse(msgId);
						System.IO.Stream attFlow;
						try
						{
							// The whole request body is the file content. Its length comes from
							// the stream, the content type from the request, and the CRC is fixed
							// at 0.
							attFlow = this.Request.InputStream;
							if(attFlow != null)
							{
                                MantisItemAttachmentFullDetail newAtt = new MantisItemAttachmentFullDetail();
                                newAtt.MsgID = _msgId;
                                newAtt.AttStream = attFlow;
                                newAtt.ContentType = this.Request.ContentType;
                                newAtt.FileCRC = 0;
                                newAtt.FileLength = attFlow.Length;
                                newAtt.FileName = fileName;
                                // The description is optional; when it is absent, the property
                                // keeps whatever default the detail object has.
                                if (description != null)
                                {
                                    newAtt.Description = description;
                                }

								// Helpers.AddAttachment takes a collection, so the single
								// attachment is wrapped in one.
								MantisItemAttachmentFullDetailColl atts = new MantisItemAttachmentFullDetailColl();
                                atts.Add(newAtt);
								try
								{
                                    // A database failure is logged and turned into a 500. Success
                                    // leaves the initial 200.
                                    Helpers.AddAttachment(Session, _msgId, int.Parse(userID), atts);
								}
								catch(Exception ex)
								{
									Helpers.LogMessage(DNLogEntryType.Err, "an exception occured while updating " + 
										"the database: " + ex.Message);
									this.Response.StatusCode = 500;
								}
							}
							else
							{
								// A null input stream is reported as 404, the same status as
								// missing parameters.
								this.Response.StatusCode = 404;
							}
						}
						catch(Exception ex)
						{
							// This catches failures from reading the stream or building the
							// attachment, but not database errors, which the inner catch has
							// already handled.
							Helpers.LogMessage(DNLogEntryType.Err, "an exception while opening up the " +
								"request's input stream: " + ex.Message);
							this.Response.StatusCode = 500;
						}
					}
					else
					{
						this.Response.StatusCode = 404;
						Helpers.LogMessage(DNLogEntryType.Err, "The filename or the message ID is invalid" +
							" or missing. ");
						return;
					}
				}
			}
			else
			{
				//
				// 401 Unauthorized
				//
				this.Response.StatusCode = 401;
				Helpers.LogMessage(DNLogEntryType.Err, "User not authenticated");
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
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}

	/// <summary>
	/// Summary description for QueryAllProjects.
	/// </summary>
	public class QueryAllProjects : MantisServiceLib.DragnetPage
	{
		protected System.Web.UI.WebControls.Label LabelKeyword;
		protected System.Web.UI.WebControls.Label labelSearch;
		protected System.Web.UI.WebControls.CheckBox CheckBoxDesc;
		protected System.Web.UI.WebControls.CheckBox CheckBoxDetails;
		protected System.Web.UI.WebControls.CheckBox CheckBoxComment;
		protected System.Web.UI.WebControls.Label labelStaus;
		protected MantisControlsLib.TypeListBox TypeListBox1;
		protected MantisControlsLib.StatusListBox StatusListBox1;
		protected MantisControlsLib.PriorityListBox PriorityListBox1;
		protected MantisControlsLib.UserDropDownList UserDropDownList1;
		protected System.Web.UI.WebControls.Label labelPriority;
		protected System.Web.UI.WebControls.Label labelType;
		protected System.Web.UI.WebControls.Label labelAssignee;
		protected System.Web.UI.WebControls.Label labelCategory;
		protected System.Web.UI.WebControls.Label LabelMilestone;
		protected System.Web.UI.WebControls.Label labelReporter;
        protected MantisControlsLib.CategoriesListBox CategoriesListBox1;
		protected MantisControlsLib.MilestonesListBox MilestonesListBox1;
		protected MantisControlsLib.UserDropDownList UserDropDownList2;
		protected System.Web.UI.WebControls.Label labelProject;
		protected System.Web.UI.WebControls.Label labelPlatform;
		protected MantisControlsLib.PlatformListBox PlatformListBox1;
		protected MantisControlsLib.ProjectDropDownList ProjectDropDownList1;
		protected System.Web.UI.WebControls.Label labelVersion;
		protected System.Web.UI.WebControls.Label labelCustom1;
		protected System.Web.UI.WebControls.Label labelCustom2;
		protected System.Web.UI.WebControls.TextBox textBoxCust1;
		protected System.Web.UI.WebControls.TextBox textBoxCust2;
		protected System.Web.UI.WebControls.Label labelPrimary;
		protected System.Web.UI.WebControls.Label labelSecondary;

		protected System.Web.UI.WebControls.Button buttonSubmit;
		protected System.Web.UI.WebControls.Button buttonCancel;
		protected System.Web.UI.WebControls.TextBox textBoxKeyword;
		protected System.Web.UI.WebControls.Label labelListItems;
		protected System.Web.UI.WebControls.CheckBox CheckBox1;
		protected System.Web.UI.WebControls.CheckBox CheckBox2;
		protected System.Web.UI.WebControls.CheckBox CheckBox3;

		protected System.Web.UI.WebControls.Label labelFrom;
		protected System.Web.UI.WebControls.Label labelTo;

		protected System.Web.UI.WebControls.Button buttonCalFrom;
		protected System.Web.UI.WebControls.Button buttonCal2;
		protected System.Web.UI.WebControls.Calendar Calendar1;
		protected System.Web.UI.WebControls.Calendar Calendar2;

		protected System.Web.UI.WebControls.TextBox textBoxFrom;
		protected System.Web.UI.WebControls.TextBox textBoxTo;
		protected System.Web.UI.WebControls.LinkButton ButtonCustomize;

		protected MantisControlsLib.BugTrackingTabs BugTrackingTabs1;
		protected SortList sortListPrimary;
		protected SortList sortListSecondary;

		/// <summary>
		/// Page_Load reads ScriptToHideTagCloud from this control, so it must exist before Load.
		/// </summary>
		protected QueryItemsControl QueryItemsControl1 = new QueryItemsControl();
		protected MantisControlsLib.ServerHomeMenu sidebar;

		protected string _pid = string.Empty;

		protected MantisControlsLib.Footer Footer1;

		protected System.Web.UI.HtmlControls.HtmlGenericControl body;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The page assumes two levels of master pages: the direct master selects the tab, and
			// the outer one receives the body attribute. Either cast throws InvalidCastException
			// if the page is placed under different masters.
			FortressServerHome childPage = (FortressServerHome)Master;
			childPage.SelectedTab = "Query Projects";			
			
			// Hide the tag cloud display.
			FortressMain parentPage = (FortressMain)Page.Master.Master;
			// The control's script is set as a body attribute on the outermost master, which keeps
			// the tag cloud hidden on this page.
			parentPage.SetBodyAtribute = this.QueryItemsControl1.ScriptToHideTagCloud;
			
			Page.Title = "Query All Projects";
		}


		#region Web Form Designer generated code
		/// <summary>
		/// Calling InitializeComponent before base.OnInit attaches Page_Load in time for the Load
		/// event.
		/// </summary>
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
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
