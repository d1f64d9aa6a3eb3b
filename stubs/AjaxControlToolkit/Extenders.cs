// Stand-in for the AJAX control toolkit's extenders, which no registry here serves. The real
// ones add client-side behaviour (animations, a modal popup) to the control named by
// TargetControlID; these render nothing, so the extended controls show as they are.
using System.Web.UI;

namespace AjaxControlToolkit
{
	public class AnimationExtender : Control
	{
		public string TargetControlID { get; set; }
	}

	public class ModalPopupExtender : Control
	{
		public string TargetControlID { get; set; }
		public string PopupControlID { get; set; }
	}
}
