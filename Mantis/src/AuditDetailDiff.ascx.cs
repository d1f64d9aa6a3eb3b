namespace Mantis
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
    using MantisLib;
    using MantisServiceLib;

	/// <summary>
	///	Displays the differences in changes in the various fields
	///	Counts logged by mantis between the before and after image states.
	///	</summary>
	public class AuditDetailDiff : MantisServiceLib.DragnetPage
	{
		protected Repeater rpDiffs;

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
		}

		protected override void OnLoad(EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				Page.Title = "Audit Details";
				ItemDetailsDiffList ms = null;
				string id = Request.QueryString["itemid"];
				string ann = Request.QueryString["diffid"];
				try
				{
					// Any failure, such as a missing or non-numeric itemid or diffid, is
					// swallowed. The page then shows an empty list.
					Helpers.ListAuditTrailDiffItem(this.Page.Session, Convert.ToInt32(id), Convert.ToInt64(ann), out ms);
				} 
				catch {}
				// if nothing was returned we display nothing
				finally
				{
					if(ms == null) 
						ms = new ItemDetailsDiffList();
				}

				rpDiffs.DataSource = ms;
				rpDiffs.DataBind();
			}
			base.OnLoad(e) ;
		}
	}
}
