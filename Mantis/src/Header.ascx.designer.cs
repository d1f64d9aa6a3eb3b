namespace Mantis
{
	public partial class Header
	{
		protected System.Web.UI.HtmlControls.HtmlTable TableHeader;
		protected System.Web.UI.WebControls.LinkButton LinkButtonServerHome;
		protected System.Web.UI.WebControls.HyperLink LinkButtonHelp;
		protected System.Web.UI.WebControls.LinkButton LinkButtonLogout;
		protected System.Web.UI.HtmlControls.HtmlGenericControl search;
		protected System.Web.UI.HtmlControls.HtmlTable TableProjectNav;
		protected System.Web.UI.HtmlControls.HtmlGenericControl listItemServerHome;
		protected System.Web.UI.HtmlControls.HtmlGenericControl listItemLogout;
		protected System.Web.UI.WebControls.HyperLink LinkButtonAbout;
		protected System.Web.UI.HtmlControls.HtmlGenericControl listItemHelp;
		protected System.Web.UI.WebControls.HyperLink LinkButtonPrefs;
		protected System.Web.UI.HtmlControls.HtmlGenericControl listItemAbout;
		protected System.Web.UI.WebControls.Literal LabelUsername;
	}
}
