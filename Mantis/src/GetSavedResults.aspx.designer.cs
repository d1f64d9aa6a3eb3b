namespace Mantis
{
    public partial class GetSavedResults
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
