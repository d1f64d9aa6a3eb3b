/*
 * A user control that shows a summary collection in a grid and turns a click on a row's link into
 * a filtered item list. The parent sets SummaryItems, SummaryType, the milestone and the caption
 * before Load, and Page_Load binds the grid on every request. GridView1_RowCommand builds a
 * MantisItemQueryFilter for the clicked row, limited to the milestone and project. It stores the
 * filter in session under a new GUID and redirects to ListItems.aspx with that GUID.
 */
namespace Mantis
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using MantisLib;
	using MantisServiceLib;
	using MantisServiceAPI;

	public class SummaryGrid : System.Web.UI.UserControl
	{
        protected System.Web.UI.WebControls.GridView GridView1;
		private string _strSumCol = String.Empty;
		/// <summary>
		/// Project ID kept as a string. It is parsed into the filter's ProjectLevelFilterID and
		/// passed on in the redirect URL.
		/// </summary>
		private string _strPID = "0";
		private int _mileID;
		private string _strMileName = String.Empty;
		private MantisLib.SummaryItemColl _mSumCol;
		private string _caption = String.Empty;
		protected Mantis.Caption Caption1;
		protected System.Web.UI.WebControls.Panel Panel1;

		public SummaryItemColl SummaryItems
		{
			get{return _mSumCol;}
			set{_mSumCol = value;}
		}
		public string SummaryType
		{
			get{return _strSumCol;}
			set{_strSumCol = value;}
		}
		public int MilestoneID
		{
			set{_mileID = value;}
		}

		public string Caption
		{
			set{_caption = value;}
		}
		public string MilestoneName
		{
			get{return _strMileName;}
			set{_strMileName = value;}
		}
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Keeps the default "0" when the query string has no pid.
			_strPID = Request.QueryString["pid"] ?? _strPID;
			BindGrid();
			Caption1.ShowButtons = Mantis.ItemListButtons.None;
			Caption1.CollapsePanel = Panel1.UniqueID;
			Caption1.Text = _caption;
			
			if(_strSumCol == "resolver")
			{
				// Hides the fourth column for resolver summaries.
				GridView1.Columns[3].Visible = false;
			}
		}
		public void BindGrid()
		{
			GridView1.DataSource = _mSumCol;
			GridView1.DataBind();
		}
		#region Web Form Designer generated code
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
			this.Load += new System.EventHandler(this.Page_Load);
            this.GridView1.RowCommand += new GridViewCommandEventHandler(this.GridView1_RowCommand);
		}
		#endregion

		protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
		{			
			if(e.CommandName.Equals("gotoItemList"))
			{
				int id = 0;
				MantisItemQueryFilter mFilter = new MantisItemQueryFilter();
				// The row's command argument is the summarized ID and the link text is its display
				// name. A null argument leaves id at 0.
				string strID = (string)e.CommandArgument;
				string strName = ((LinkButton)e.CommandSource).Text;
				
				if(strID != null)
				{
					id = int.Parse(strID);					
				}
				
				mFilter.Milestones = new int[] {_mileID};
				mFilter.MilestoneStrings = new string[]{_strMileName};
				mFilter.ProjectLevelFilterID = int.Parse(_strPID);
				
				// Summaries other than status limit the list to open statuses. A status summary
				// sets Statuses itself below.
				if(_strSumCol != "status")
				{
					string[] openNames = null;
					mFilter.Statuses = MantisServiceLib.Helpers.GetOpenStatusIDs(ref openNames);
					mFilter.StatusStrings = openNames;
				}				
				
				// Example: SummaryType "category", argument "7" and link text "UI" give Categories
				// {7} together with the open statuses. An unmatched type keeps only the milestone,
				// project and open-status filters.
				switch(_strSumCol)
				{
					case "assignee":
						mFilter.Assignees = new int[] {id};
						mFilter.AssigneeStrings = new string[]{strName};
						break;
					case "category":
						mFilter.Categories = new int[] {id};
						mFilter.CategoryStrings = new string[]{strName};
						break;
					case "platform":
						mFilter.Platforms = new int[] {id};
						mFilter.PlatformStrings = new string[]{strName};
						break;
					case "status":
						mFilter.Statuses = new int[] {id};
						mFilter.StatusStrings = new string[]{strName};
						break;
					case "priority":
						mFilter.Priorities = new int[] {id};
						mFilter.PriorityStrings = new string[]{strName};
						break;
					case "reporter":
						mFilter.Reporters = new int[] {id};
						mFilter.ReporterStrings = new string[]{strName};
						break;
					case "resolver":
						mFilter.Resolvers = new int[] {id};
						mFilter.ResolverStrings = new string[]{strName};
						mFilter.Statuses = new int[] {3}; //resolved
						break;
                    case "time-estimate":
                        {
                            int min = -1;
                            int max = -1;
                            // The helper converts the summary ID into a time-estimate range of
                            // minimum and maximum minutes.
                            MantisServiceLib.Helpers.ConvertTimeEstimateSummaryIDToMinutes(id, out min, out max);
                            mFilter.TimeEstimateMinFrom = min;
                            mFilter.TimeEstimateMinTo = max;
                            break;
                        }
				}
                

				Guid g = Guid.NewGuid();
				// A fresh key is made for each click, so separate filters in the same session do
				// not overwrite each other. ListItems receives the key as qg.
				Session[g.ToString()] = mFilter;

                Response.Redirect(MantisServiceLib.Helpers.GenerateProjURL("ListItems.aspx", _strPID, new string[] { "qg=" + g.ToString() }));

			}
		}
	}
}
