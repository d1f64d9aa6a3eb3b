using System;

namespace MantisLib
{
	/// <summary>
	/// Public and Private start at 1; Undefined is -1, so a zero AccessType is not a named member.
	/// </summary>
	public enum AccessType
	{
		/// <summary>
		/// Probably only useful if you're choosing included and excluded in the query, and you want the query to find private, public or any access type of item
		/// </summary>
		Undefined					= -1,
		Public						= 1,
		Private						= 2
	};
	/// <summary>
	/// Identifies whether the user, project etc is Active or Inactive
	/// </summary>
	public enum ActiveStatus
	{		
		Inactive					= 0,
		Active						= 1
	}
	public enum AllowDenyVal
	{
		Deny						= 0,
		Allow						= 1
	}
	public enum DNLogEntryType
	{
		ForcedInformation			= 0,
		Error						= 1,
		Err							= 1,
		Misc						= 2,
		Information					= 3,
		Sys							= 4,
		Warning						= 5,
		DataAccess					= 7,
		Debug						= 10
	}
	public enum DbStatus
	{
		Inactive					= 0,
		System						= 1,
		User						= 2,
		Deleted						= 3
	}
	/// <summary>
	/// Email Action has nothing to do with email generation.<para/>
	/// It is used in:<para/>
	/// UserListItem.cs (DLC Config)<para/>
	/// MantisClient.cs (DLC Config)<para/>
	/// UserDispatcher.cs (DLC Client)<para/>
	/// - Controls whether or not users are limited to the ProjectList set in the DLC Config<para/>
	/// </summary>
	public enum EmailAction
	{
		NotifyForNone				= 0,
		NotifyForAll				= 1,
		NotifyForAssignee			= 2
	}
	/// <summary>
	/// Open, Completed and Resolution start at 2; a zero value matches no member.
	/// </summary>
	public enum ItemStatusType
	{
		/// <summary>
		/// Probably only useful if you're choosing included and excluded in the query, and you want the query to find open, resolution and completed items
		/// </summary>
		Undefined					= -1,
		Open						= 2,
		Completed					= 3,
		Resolution					= 4
	}
	public enum ItemTypeVal
	{
		All							= 0,
		Unknown						= 1,
		Bug							= 2,
		Feature						= 3,
		Task						= 4,
		Discussion					= 5
	}
	/// <summary>
	/// Backed by short, so a cast from a wider integer truncates before any name check.
	/// </summary>
	public enum MantisUserAuthType : short
	{
		//Vault itself
		Vault						= 0,
		//Vault and Active Directory (mixed)
		ActiveDirectory				= 1,
		//Mantis Sandbox Database
		Mantis						= 2,
		//SourceOffSite
		SourceOffSite				= 3
	}
	public enum MantisYesNo
	{
		No							= 0,
		Yes							= 1
	}
	public enum NotificationType
	{		
		None						= 0,
		AddItem						= 1,
		ModifyItem					= 2,
		AddItemComment				= 3,
		ModifyItemComment			= 4,
		DeleteItemComment			= 5,
		AddAttachment				= 7,
		DeleteAttachment			= 6
	}
	public enum PermissionType
	{
		UserDirect					= 0,
		GroupInherited				= 1,
		ProjectDefault				= 2,
		GlobalAdmin					= 3
	}
	/// <summary>
	/// Values rise with rights, from None at 0 to Admin at 3, so numeric comparison orders
	/// permission levels.
	/// </summary>
	public enum PermissionVal
	{
		None						= 0,
		Read						= 1,
		Modify						= 2,
		Admin						= 3
	}
	//Specific to Mantisbt 1.2.x, will no longer be used in Mantisbt 1.3.x
	public enum PlatformVal
	{
		Unknown						= 1,
		Windows						= 2,
		Unix						= 3,
		Mac							= 4
	}
	/// <summary>
	/// PriorityVal rises from Unknown at 1 to Urgent at 5, so sorting on the numeric ID puts
	/// Unknown first.
	/// </summary>
	public enum PriorityVal
	{
		Unknown						= 1,
		Low							= 2,
		Medium						= 3,
		High						= 4,
		Urgent						= 5
	}
	public enum QueryItemType
	{
		Assignee,
		Resolver,
		Reporter,
		Type,
		Priority,
		Status,
		Milestone,
		Category,
		TimeEstimate,
		Platform,
		Project
	}
	public enum QueryUpDisplayType
	{
		text,
		select_one,
		select_multi,
		date
	}
	public enum RepeaterType
	{
		Project,
		Keyword,
		Type,
		Milestone,		//not ReportedInMilestone: using Fixed in milestone"
		Status,
		Priority,
		Assignee,
		Category,
		Resolver,
		Reporter,
		Platform,
		Version,
		Custom1,
		Custom2,
		AllTags,
		AnyTags,
		DateFrom,		//For the Query dates which don't show the apply
		DateTo,			//checkboxes, which are TimestampFrom & TimestampTo
		None
	}
	public enum StatusVal
	{
		Unconfirmed					= 1,
		Open						= 2,
		Resolved					= 3,
		Verified_Resolved			= 4,
		Invalid						= 5,
		Disregard					= 6,
		Duplicate					= 7
	}
	/// <summary>
	/// Values rise with the length of the estimate, except Unknown at 1, which sorts before
	/// OneHour.
	/// </summary>
	public enum TimeEstimateVal
	{
		Unknown						= 1,
		OneHour						= 2,
		TwoHours					= 3,
		FourHours					= 4,
		OneDay						= 5,
		TwoDays						= 6,
		OneWeek						= 7,
		OneMonth					= 8
	}
	[Flags]
	public enum UpdateTypes
	{
		None						= 0,
		Projects					= 1,
		Users						= 2,
		Groups						= 4,
		/// <summary>
		/// Categories is 5, the same bits as Projects plus Groups, so a flag test for Categories
		/// also matches a value combining Projects and Groups.
		/// </summary>
		Categories					= 5
	}
}
