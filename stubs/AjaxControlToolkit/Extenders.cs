// Stand-in for the AJAX control toolkit's extenders, which no registry here serves. The real
// ones add client-side behaviour (animations, popups, hover menus, drop-downs, collapsing,
// auto-completion) to the control named by TargetControlID; these render nothing, so the
// extended controls show as they are.
using System.Drawing;
using System.Web.UI;

namespace AjaxControlToolkit
{
	public class ExtenderControlBase : Control
	{
		public string TargetControlID { get; set; }
		public string BehaviorID { get; set; }
		public bool Enabled { get; set; } = true;
	}

	public class AnimationExtender : ExtenderControlBase {}

	public class ModalPopupExtender : ExtenderControlBase
	{
		public string PopupControlID { get; set; }
	}

	public class HoverMenuExtender : ExtenderControlBase
	{
		public string PopupControlID { get; set; }
	}

	public class PopupControlExtender : ExtenderControlBase {}

	public class CollapsiblePanelExtender : ExtenderControlBase
	{
		public bool Collapsed { get; set; }
	}

	public class DropDownExtender : ExtenderControlBase
	{
		public Color HighlightBorderColor { get; set; }
		public Color DropArrowBackColor { get; set; }
		public string DropArrowImageUrl { get; set; }
	}

	public class AutoCompleteExtender : ExtenderControlBase {}

	public class UpdatePanelAnimationExtender : ExtenderControlBase {}
}
