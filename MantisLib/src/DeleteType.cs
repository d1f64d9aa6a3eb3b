/*
 * One string token for each kind of deletable record, such as item, project, milestone or
 * attachment, kept as constants on a class with a private constructor.
 */
namespace MantisLib
{
  public sealed class DeleteType
  {
    public const string ITEM = "deleteItem";
    public const string PROJECT = "deleteProject";
    public const string GROUP = "deleteGroup";
    public const string MILESTONE = "deleteMilestone";
    public const string CATEGORY = "deleteCategory";
    public const string STATUS = "deleteStatus";
    public const string PRIORITY = "deletePriority";
    public const string TYPE= "deleteType";
    public const string PLATFORM = "deletePlatform";
    public const string TIME_EST = "deleteTimeEst";
    public const string COMMENT = "deleteComment"; 
    public const string ATTACHMENT = "deleteAttachment";

    /// <summary>
    /// With no access modifier this constructor is private, so no DeleteType instance can be
    /// created from outside.
    /// </summary>
    DeleteType() {}
  }
}
