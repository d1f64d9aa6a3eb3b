// Stand-in for the inline edit extenders built on the AJAX control toolkit, which no registry
// here serves. The real ones swap a label (LabelControlID) for its edit control
// (TargetControlID) on the client; these render nothing, so both show as they are.
using AjaxControlToolkit;

namespace InlineEditExtender
{
	/// <summary>
	/// Edits a value of a query; the value goes to a hidden field.
	/// </summary>
	public class InlineEditExtenderExtender : ExtenderControlBase
	{
		public string LabelControlID { get; set; }
		public string HiddenControlIDValue { get; set; }
		public string CheckBoxListControlIDValue { get; set; }
		public string OKControlIDValue { get; set; }
		public string CancelControlIDValue { get; set; }
	}

	/// <summary>
	/// Edits a field of an item, with the item's modify and cancel buttons and change comment.
	/// </summary>
	public class InlineEditExtenderForModifyExtender : ExtenderControlBase
	{
		public string LabelControlID { get; set; }
		public string OriginalValue { get; set; }
		public string ExtraTargets { get; set; }
		public string CommentDiv { get; set; }
		public string ModifyControlIdValue { get; set; }
		public string CancelControlIdValue { get; set; }
	}
}
