/*
 * Lists every folder path of the page's repository in a drop-down, depth first from "$". The list
 * is read on the first load only, not on a postback, and SelectedPath builds the control before
 * reading the chosen path.
 */
using System.Collections.Generic;
using System.Web.UI.WebControls;
using VaultLib;
using VaultServiceAPILib;
using VaultWebLib;

namespace VaultService
{
	/// <summary>
	/// Picks a folder of the repository the page's query string names (repid).
	/// </summary>
	public class WebRepository : CompositeControl
	{
		private DropDownList _ddlFolders;

		public int GetRepID()
		{
			return ((VaultPage)Page).RepID;
		}

		public string SelectedPath
		{
			get
			{
				EnsureChildControls();
				return _ddlFolders.SelectedValue;
			}
		}

		protected override void CreateChildControls()
		{
			_ddlFolders = new DropDownList { ID = "Folders" };
			Controls.Add(_ddlFolders);
			VaultFolderDelta root;
			if (!Page.IsPostBack && VaultServiceAPI.GetRepositoryFolderDelta(VaultServiceAPISystem.GetSessionUserID(), GetRepID(), "$", 0, 0, false, out root) == VaultClientException.Success)
			{
				Stack<VaultFolderDelta> todo = new Stack<VaultFolderDelta>(new[] { root });
				while (todo.Count > 0)
				{
					VaultFolderDelta f = todo.Pop();
					_ddlFolders.Items.Add(f.FullPath);
					// Subfolders are pushed last to first so they pop in order: with $/A and $/B
					// under $, the list runs $, then $/A with everything under it, then $/B.
					for (int i = f.Folders.Length - 1; i >= 0; i--)
						todo.Push(f.Folders[i]);
				}
			}
		}
	}
}
