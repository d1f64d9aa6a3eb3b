using System.Collections;
using System.DirectoryServices;
using System.Windows.Forms;
using Microsoft.Web.Administration;

namespace CustomActionExe
{
	/// <summary>
	/// Asks which web site takes the server's virtual directories (IIS 5/6): the metabase path
	/// of its Root.
	/// </summary>
	public class FormWebsite : Form
	{
		protected ListBox listSites = new ListBox { Left = 12, Top = 12, Width = 300, Height = 140 };

		public FormWebsite()
		{
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 156, Top = 160 };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 237, Top = 160 };
			Text = "Choose a website";
			ClientSize = new System.Drawing.Size(324, 195);
			Controls.AddRange(new Control[] { listSites, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public ArrayList WebSites
		{
			set
			{
				foreach (DirectoryEntry site in value)
				{
					listSites.Items.Add(site.Path);
				}
				listSites.SelectedIndex = 0;
			}
		}

		public string ChosenSite
		{
			get { return listSites.SelectedItem + "/Root"; }
		}
	}

	/// <summary>
	/// Asks which IIS 7 web site takes the server's applications.
	/// </summary>
	public class FormIIS7Website : FormWebsite
	{
		private SiteCollection _sites;

		public new SiteCollection WebSites
		{
			set
			{
				_sites = value;
				foreach (Site site in value)
				{
					listSites.Items.Add(site.Name);
				}
				listSites.SelectedIndex = 0;
			}
		}

		public new Site ChosenSite
		{
			get { return _sites[(string)listSites.SelectedItem]; }
		}
	}
}
