/*
 * Form control for creating a tracker item in the project named by the pid query-string value.
 * Page_Load resolves the project and the user's permissions, which decide whether the public
 * checkbox row shows. It also fills a tag-cloud popup when the open items have tags. Button1_Click
 * copies the fields into a MantisItem, working out the access type, the fallback details and any
 * due date, time estimate and attachment, then passes it to Helpers.AddItem. Cancel redirects to
 * the user's tracking start page.
 */
namespace Mantis
{
	using System;
	using System.Text;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using MantisLib;
	using MantisServiceLib;
	using MantisServiceAPI;
	using MantisControlsLib;


	/// <summary>
	///		Summary description for AddEditItemControl.
	/// </summary>
	public class AddEditItemControl : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.TextBox txtDesc;
		protected System.Web.UI.WebControls.TextBox txtDetails;
		protected MantisControlsLib.UserDropDownList UserDropDownList1;
		protected MantisControlsLib.MilestonesListBox MilestonesListBox1;
		protected MantisControlsLib.TypeListBox TypeListBox1;
		protected MantisControlsLib.PriorityListBox PriorityListBox1;
		protected System.Web.UI.WebControls.Label lblCust1;
		protected System.Web.UI.WebControls.Label lblCust2;
		protected System.Web.UI.WebControls.TextBox txtCust1;
		protected System.Web.UI.WebControls.TextBox txtCust2;
		protected System.Web.UI.WebControls.TextBox TextBox1;
		protected System.Web.UI.WebControls.TextBox txtVersion;
		protected MantisControlsLib.PlatformListBox PlatformListBox1;
		protected MantisControlsLib.StatusListBox StatusListBox1;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label lblStatus;
		protected System.Web.UI.WebControls.TextBox txtAttachDesc;
		protected System.Web.UI.WebControls.TextBox txtTimeEstimate;
		protected MantisControlsLib.TimeUnitListBox TimeUnitListBox1;
		protected System.Web.UI.WebControls.TextBox txtDueDate;
		protected System.Web.UI.WebControls.Calendar DueDateCal;
		protected System.Web.UI.HtmlControls.HtmlTableRow trCalRow;
		protected System.Web.UI.WebControls.Label LabelDueDateError;
		protected MantisControlsLib.CategoriesListBox CategoriesListBox1;
		protected System.Web.UI.WebControls.TextBox txtComment;
		protected System.Web.UI.WebControls.Label lblComment;
		protected System.Web.UI.WebControls.CheckBox chkHTMLDetails;
		protected System.Web.UI.WebControls.CheckBox chkHTMLComment;
		protected System.Web.UI.WebControls.TextBox TextBoxTags;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divTagsButton;
		protected MantisControlsLib.TagCloudFloaty CloudTags;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Button btnSubmit;
		protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;

		protected System.Web.UI.WebControls.RequiredFieldValidator rfvDetails;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvDesc;

		private int				_nPid;

		protected HtmlInputFile fileUpload;

		protected System.Web.UI.HtmlControls.HtmlTableRow trCommentHtml;
		protected System.Web.UI.HtmlControls.HtmlTableRow trComment;
		protected System.Web.UI.HtmlControls.HtmlTableRow trStatus;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator2;
		protected System.Web.UI.WebControls.Label LabelError;
		protected System.Web.UI.WebControls.Label lblProject;
		protected MantisControlsLib.ProjectDropDownList ProjectDropDownList;
		protected AjaxControlToolkit.AutoCompleteExtender autoCompletTags;
		protected System.Web.UI.WebControls.Label LabelTags;
		protected MantisControlsLib.UserDropDownList UserdropdownlistResolver;
		protected System.Web.UI.WebControls.Label LabelTitle;


		public int PID
		{
			get
			{
				return _nPid;
			}
			set
			{
				_nPid = value;
			}
		}

		/// <summary>
		/// Built fresh for each request and filled only by Button1_Click and GetAttachment.
		/// </summary>
		private MantisItem	_mItem = new MantisItem();
		protected System.Web.UI.HtmlControls.HtmlTableRow trPrivate;
		protected System.Web.UI.WebControls.CheckBox chkPublic;
		/// <summary>
		/// True only when the project allows public items and the user is not limited to public
		/// access; in every other case it keeps its default of false.
		/// </summary>
		private bool		_bDisplayPublic;

		private MantisProject _mp;

		#region private functions

		private void Page_Load(object sender, System.EventArgs e)
		{

			// int.Parse throws if pid is missing or not a number, so this control needs a numeric
			// pid in the URL.
			_nPid = int.Parse( Request.QueryString[ "pid" ] );

			//Get the current project.
			_mp = (MantisProject)Session[ "CurrentProject" ];
			// The project cached in session is used first, with Helpers.ListProject as the
			// fallback; _mp can still be null afterwards, which the check below allows for.
			if ( _mp == null )
			{
				Helpers.ListProject(Page, _nPid, out _mp);
			}

			// speedup: because Itemcontrols EventValidation is slow!
			ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(btnSubmit);

			Helpers.ListUserPermissions( Page, out _up );
			if (_mp != null)
			{
				if ( _mp.AllowPublicItems )
				{
					if ( _up.HasPublicAccessOnly(_nPid) )
					{
						_bDisplayPublic = false;
					}
					else
					{
						_bDisplayPublic = true;
					}
				}
			}

			// Defaults, captions and the private row are set on the first request only; on
			// postbacks the controls keep their posted state.
			if ( ! Page.IsPostBack )
			{
				UserDropDownList1.SelectDefault = true;
				UserdropdownlistResolver.SelectDefault = true;
				MilestonesListBox1.SelectDefault = true;
				CategoriesListBox1.SelectDefault = true;
				PlatformListBox1.SelectDefault = true;

				MantisCustomLabel mcl1, mcl2;
				mcl1 = (MantisCustomLabel)Application[ "custom1" ];
				mcl2 = (MantisCustomLabel)Application[ "custom2" ];

				lblCust1.Text = mcl1.LabelHtml + ":";
				lblCust2.Text = mcl2.LabelHtml + ":";

				if ( _bDisplayPublic )
				{
					trPrivate.Visible = true;
				}
				else
				{
					trPrivate.Visible = false;
				}
			}
			txtDesc.Focus();
			Session["pid"] = PID;


			MantisLib.Cloud cloud;

			Int32 result = MantisServiceAPI.GetOpenItemTags( Helpers.GetCurrUIDAndUpdateSession(Session),
																				Int32.Parse( Request.QueryString["pid"] ),
																				true,
																				out cloud );

			// A zero result with a non-empty cloud counts as success; anything else hides the tag
			// button.
			if( result == 0 && cloud != null && cloud.NumCloudItems > 0 )
			{
				// Cached per project; for example, pid 7 is stored under "7-alltags".
				Session[ PID + "-alltags" ] = cloud;

				StringBuilder sb = new StringBuilder();
				// The click script toggles the popup through fToggle, places it at left 0 and 24px
				// down, and sets gClickedWindow so the script from ScriptToHideTagCloud ignores
				// this same click.
				sb.Append( "fToggle('" );
				sb.Append( CloudTags.ClientID );
				sb.Append( "'); document.getElementById('" );
				sb.Append( CloudTags.ClientID );
				sb.Append( "').style.marginLeft='0'; document.getElementById('" );
				sb.Append( CloudTags.ClientID );
				sb.Append( "').style.marginTop='24px'; gClickedWindow = true;" );

				divTagsButton.Attributes[ "onclick" ] = sb.ToString(); // onclick is case sensitive!
				CloudTags.TagsPerPage = 50;
				// OnTagClick supplies each tag's click script, so clicking a tag calls fAddTag
				// with its name and the tags text box id.
				CloudTags.Populate_Flat( cloud, null, new MantisControlsLib.TagCloudFloaty.TagToStringFunction(this.OnTagClick) );
				TextBoxTags.Attributes["onclick"] = "gClickedWindow = true;"; // close popup when clicked in textbox!
			}
			else
			{
				divTagsButton.Visible = false;
			}
		}

		public string ScriptToHideTagCloud
		{
			get
			{
				// The script hides the popup unless gClickedWindow is set; if it is set, the
				// script only clears it. Because the button and the tags box set the flag, their
				// own clicks do not close the popup. When CloudTags is null the script is empty.
				if( CloudTags != null )
				{
					return "if( !gClickedWindow ){ fHide('" + CloudTags.ClientID + "'); } else{ gClickedWindow = false; }";
				}
				return "";
			}
		}

		UserPermissions	_up;

		/// <summary>
		/// Returns client script rather than a value: an expression that reads the tags box's
		/// current text in the browser.
		/// </summary>
		public string GetContextKeyScript()
		{
			return "document.getElementById('" + TextBoxTags.ClientID + "').value";
		}

		private string OnTagClick(MantisLib.CloudItem tag)
		{
			// JavaScriptStringEncode escapes quotes and backslashes, so a tag such as it's cannot
			// end the single-quoted literal early.
			return "fAddTag('" + HttpUtility.JavaScriptStringEncode( tag.Name ) + "','" + TextBoxTags.ClientID + "');";
		}

		#endregion

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnSubmit.Click += new System.EventHandler(this.Button1_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		private void Button1_Click(object sender, System.EventArgs e)
		{
			// Nothing is saved unless every validator on the page has passed.
			if ( this.Page.IsValid)
			{
				DateTime	d;

				// The due date is optional; text that fails to parse shows LabelDueDateError and
				// returns before anything is saved.
				if ( txtDueDate.Text.Length > 0 )
				{
					if (! MantisLibUtils.ParseDate( txtDueDate.Text, out d ) )
					{
						LabelDueDateError.Visible = true;
						return;
					}

					_mItem.DueDate = d;
				}

				_mItem.AssigneeID = int.Parse( UserDropDownList1.SelectedValue );
				_mItem.ResolverID = int.Parse( UserdropdownlistResolver.SelectedValue );

				int	nCatId;
				nCatId = int.Parse( CategoriesListBox1.SelectedValue );
				// A value of -1 leaves CategoryID unset, so the item keeps its default; milestones
				// below follow the same rule.
				if ( nCatId != -1 )
				{
					_mItem.CategoryID = nCatId;
				}

				_mItem.TypeID = int.Parse( TypeListBox1.SelectedValue );
				_mItem.Custom1 = txtCust1.Text;
				_mItem.Custom2 = txtCust2.Text;
				_mItem.Description = txtDesc.Text;
				// Details falls back to the description only when the box is exactly empty;
				// whitespace is kept as typed.
				if ( txtDetails.Text == string.Empty )
				{
					_mItem.Details = _mItem.Description;
				}
				else
				{
					_mItem.Details = txtDetails.Text;
				}
				_mItem.Html = chkHTMLDetails.Checked;
				// A project without public items forces Private. A user limited to public access
				// always gets Public. Everyone else chooses with chkPublic, where unchecked means
				// Private.
				if ( ! _mp.AllowPublicItems )
				{
					_mItem.ItemAccessType = AccessType.Private;
				}
				else
				{
					if ( _mp.AllowPublicItems )
					{
						bool	bPrivateOnlyUser;
						bPrivateOnlyUser = _up.HasPublicAccessOnly( _nPid );

						if ( !bPrivateOnlyUser )
						{
							if (chkPublic.Checked)
							{
								_mItem.ItemAccessType =  AccessType.Public;
							}
							else
							{
								_mItem.ItemAccessType = AccessType.Private;
							}
						}
						else
						{
							_mItem.ItemAccessType  = AccessType.Public;
						}
					}
				}

				int	nMileId;
				nMileId = int.Parse( MilestonesListBox1.SelectedValue );
				if ( nMileId != -1 )
				{
					_mItem.MilestoneID = nMileId;
				}

				_mItem.PlatformID = int.Parse (PlatformListBox1.SelectedValue );
				_mItem.PriorityID = int.Parse( PriorityListBox1.SelectedValue );
				_mItem.ProjectID = _nPid;

				// Both estimate fields are set only when a value is typed; int.Parse throws on
				// text that is not a whole number.
				if ( txtTimeEstimate.Text.Length > 0 )
				{
					_mItem.TimeEstimateValue = int.Parse( txtTimeEstimate.Text );
					_mItem.TimeEstimateUnitID = int.Parse( TimeUnitListBox1.SelectedValue );
				}

				_mItem.Version = txtVersion.Text;
				_mItem.Tags = TextBoxTags.Text; // for new ajax autotag feauture

				// GetAttachment must run before AddItem so the file is carried on _mItem.
				this.GetAttachment();

				Helpers.AddItem( this.Page, _mItem );
			}
		}

		private void GetAttachment()
		{
			// An empty file-input value means no file was chosen, so no attachment is added.
			if ( fileUpload.Value != string.Empty )
			{
				//then add the attachment
				MantisItemAttachmentFullDetail	mAtt = new MantisItemAttachmentFullDetail();
				mAtt.AttStream = fileUpload.PostedFile.InputStream;
				mAtt.ContentType = fileUpload.PostedFile.ContentType;
				mAtt.FileCRC = 0;
				mAtt.FileLength = fileUpload.PostedFile.ContentLength;
				mAtt.Description = txtAttachDesc.Text;
				string	sName = fileUpload.PostedFile.FileName;

				// The posted name can be a full client path. Trimming and then splitting on both
				// slash kinds keeps the last segment: C:\docs\a.txt splits into C:, docs and
				// a.txt, giving a.txt.
				sName = sName.Trim( new char[] { '\\', '/' } );
				string[]	splitFileName;
				splitFileName = sName.Split(  new char[] { '\\', '/' } );
				mAtt.FileName = splitFileName[ (splitFileName.Length - 1) ];

				MantisItemAttachmentFullDetailColl attachmentColl;
				attachmentColl = new MantisItemAttachmentFullDetailColl();
				attachmentColl.Add( mAtt );

				_mItem.AddedAttachments = attachmentColl;
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			String	sPage;
			sPage = Helpers.ListTrackingStartPage( Page );

			// The page name is compared case-insensitively; the summaries page also gets
			// sumtype=at-a-glance.
			if ( sPage.ToLower() == "Summaries.aspx".ToLower() )
			{
				Response.Redirect ( Helpers.GenerateProjURL ( sPage, _nPid.ToString(), new string[] { "sumtype=at-a-glance" } ) );
			}
			else
			{
				Response.Redirect ( Helpers.GenerateProjURL ( sPage, _nPid.ToString(), null ) );
			}
		}

		protected void DueDateCal_SelectionChanged(object sender, System.EventArgs e)
		{
			DateTime dt_Selected;
			string	s;


			DateTime selDate = DueDateCal.SelectedDate;
			// Rebuilt from year, month and day so that any time part is dropped before formatting.
			dt_Selected = new DateTime (selDate.Year, DueDateCal.SelectedDate.Month, DueDateCal.SelectedDate.Day);

			// The format gives a two-digit day, an abbreviated month name in the current culture,
			// and a four-digit year.
			s = dt_Selected.ToString("dd-MMM-yyyy");

			txtDueDate.Text = s;

			// A picked date replaces whatever was typed, so the earlier parse error no longer
			// applies.
			LabelDueDateError.Visible = false;


		}

		protected void ImageButtonCalendar_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			trCalRow.Visible = true;
			DueDateCal.Visible = true;

			// With an empty box the calendar opens unchanged. A date that parses is shown and
			// selected; text that does not parse selects the current moment instead, without
			// moving the visible month.
			if (txtDueDate.Text != string.Empty)
			{
				DateTime dt;
				dt = new DateTime();
				bool bSuccess;

				bSuccess = MantisLibUtils.ParseDate(txtDueDate.Text, out dt);

				if (bSuccess )
				{
					DueDateCal.VisibleDate = dt;
					DueDateCal.SelectedDate = dt;
				}
				else
				{
					DueDateCal.SelectedDate = System.DateTime.Now;
				}
			}
		}
	}
}
