/*
 * Provides a confirmation box that deletes one kind of record and then sends the user on. The page
 * sets DelType, DeleteName and DeleteObject and calls UpdateMessage to show the prompt. When the
 * user clicks Delete, DoDelete branches on DelType: it calls the matching Helpers delete routine,
 * refreshes the affected cache and redirects. The first GET remembers a same-host referrer in
 * PrevPage so an item deletion can return there. Cancel simply reloads the current URL.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MantisLib;
using MantisServiceLib;

namespace Mantis {
  public class ConfirmDelete : System.Web.UI.UserControl
  {
    protected System.Web.UI.WebControls.Label LblMessage;
    protected System.Web.UI.WebControls.Button btnDelete;
    protected System.Web.UI.WebControls.Button btnCancel;
    
    /// <summary>
    /// Only the initial GET stores the referrer; on the Delete postback the referrer would be this
    /// page itself, so PrevPage survives in ViewState instead.
    /// </summary>
    private void Page_Load(object sender, EventArgs e)
    {
       if (!Page.IsPostBack)
       {
         Uri referrer=Request.UrlReferrer;
         if (referrer!=null && IsLocalReferrer(referrer))
           PrevPage=referrer.ToString();
       } 
    }
    [
    Bindable(true),
    DefaultValue(""),
    Localizable(true),
    Browsable(true),
    Category("Appearance")
    ]
    public string PrevPage
    {
      get
      {
        string s = (string)ViewState["PrevPage"];
        return s == null ? String.Empty : s;
      }
      set
      {    
      ViewState["PrevPage"] = value;
      }
    }  
    /// <summary>
    /// Handlers are wired before base.OnInit, so they are attached before the Load event fires.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
      InitializeComponent();
      base.OnInit(e);
    }

    /// <summary>
    /// Accepts only absolute http/https URLs whose host matches the current request's host,
    /// ignoring case; a referrer from another host never becomes PrevPage.
    /// </summary>
    private bool IsLocalReferrer(Uri referrer)
    {
      return referrer.IsAbsoluteUri
        && (referrer.Scheme==Uri.UriSchemeHttp || referrer.Scheme==Uri.UriSchemeHttps)
        && String.Equals(referrer.Host,Request.Url.Host,StringComparison.OrdinalIgnoreCase);
    }

    private void InitializeComponent()
    {
     this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
     this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
     this.Load += new System.EventHandler(this.Page_Load);
    }

    private void btnDelete_Click(object sender, System.EventArgs e)
    {
      DoDelete();
    }

    /// <summary>
    /// Kept in a plain field rather than ViewState, so it is lost between requests. The page must
    /// set DelType again on every request, before the Delete click runs, or DoDelete matches no
    /// case.
    /// </summary>
    private string _strDelType;

    public string DelType
    {
      get
      {
        return (_strDelType);
      }
      set
      {    
      _strDelType=value;
      }
    }  
    public string DeleteName
    {
      set
      {    
        ViewState["dname"]=value;
      }
    }
    /// <summary>
    /// Stored in ViewState, so the value must be one ViewState can persist. DoDelete casts it to an
    /// Int32 or an entity type, depending on DelType.
    /// </summary>
    public Object DeleteObject
    {
      set
      {    
        ViewState["currentobject"]=value;
      }
    }
    /// <summary>
    /// Uses DelType as the resource key for a format string and fills its {0} with the stored
    /// DeleteName.
    /// </summary>
    public void UpdateMessage()
    {
       string dname=(string)ViewState["dname"];
       LblMessage.Text=String.Format(Resources.PageStrings.GetString(_strDelType),dname);
    }
    private void btnCancel_Click(object sender, EventArgs e)
    {
      // Reloads the same URL as a fresh GET and ends the response, discarding the postback.
      Response.Redirect(Request.Url.ToString(),true);
    }
    /// <summary>
    /// Int-id cases cast the stored object to Int32, while category, milestone, comment and
    /// attachment cases expect entity objects. A return code of 0 means success and leads to a
    /// cache refresh and redirect; any other code goes to HandleReturnCode.
    /// </summary>
    private void DoDelete() {
      switch(_strDelType) 
      {
        case ("deleteProject"):
        {
        // Starts at a nonzero value, so no success path is taken unless the helper actually
        // returns 0.
        Int32 delret=1;
        Int32 prID=(Int32)ViewState["currentobject"];
        try {
          delret=Helpers.DeleteProject(prID);
        } catch(Exception ex) {
          Session["error"] = ex;
          Response.Redirect("Error.aspx");
        }
        
        if (delret==0) {
          Helpers.UpdateAdminCache(Page,"Project_List");
          Response.Redirect("Default.aspx");
        }
        else
          Helpers.HandleReturnCode(delret);
        }
        break;
        
        case ("deleteGroup"):
        {
        Int32 prID=(Int32)ViewState["currentobject"];
        Int32 delret=1;
        try {
          delret=Helpers.DeleteGroup(Page,prID);
        } catch(Exception ex) {
          Session["error"] = ex;
          Response.Redirect("Error.aspx");
        }
        
        if (delret==0) {
          Int32 pid = 0;
          MantisProject prtask=(MantisProject)Session["CurrentProject"];
          // With a current project in Session, the project's group cache is refreshed and the
          // redirect keeps its pid. Otherwise the admin-wide group list is refreshed.
          if (prtask!=null) {
            pid=prtask.ID;
            Helpers.UpdateSessionCache(Page,pid,"GroupList");
            Response.Redirect(Helpers.GenerateProjURL("/VaultService/Admin/Groups.aspx",pid.ToString(),null));        
          }
          else {
            Helpers.UpdateAdminCache(Page,"GroupList");
            Response.Redirect("/VaultService/Admin/Groups.aspx");
          }
        }
        else
          Helpers.HandleReturnCode(delret);
        }
        break;
        
        case ("deleteCategory"):
        {
        MantisCategory cat=(MantisCategory)ViewState["currentobject"];
        MantisProject prtask=(MantisProject)Session["CurrentProject"];
        Int32 catID = -1;
        Int32 prID=0;
        Int32 delret=1;
        
        // A null category leaves catID at -1 and prID at 0, and these are still passed to
        // DeleteCategory.
        if (cat!=null) {
          catID=cat.ID;
          prID=cat.ProjectID;
        }      
        try {
          delret=Helpers.DeleteCategory(prID,catID);
        } catch(Exception ex) {
          Session["error"] = ex;
          Response.Redirect("Error.aspx");
        }
        
        if (delret==0) {
          Int32 pid = 0;
          if (prtask!=null) {
            pid=prtask.ID;
           }      
          // pid stays 0 when no current project is in Session, and that 0 goes into both the cache
          // refresh and the redirect URL.
          Helpers.UpdateSessionCache(Page,pid,"catlist");
          Response.Redirect(Helpers.GenerateProjURL("ListCategories.aspx",pid.ToString(),null));
        }
        else
          Helpers.HandleReturnCode(delret);
        }
        break;
        
        case ("deleteItem"):
        Helpers.DeleteItem(Page,(Int32)ViewState["currentobject"]);
        // Returns to the same-host referrer captured on the first GET; if none was captured,
        // PrevPage is an empty string.
        Response.Redirect(PrevPage);
        break;
        
        case ("deleteMilestone"):
        {
        MantisMilestone ms=(MantisMilestone)ViewState["currentobject"];
        MantisProject prtask=(MantisProject)Session["CurrentProject"];
        Int32 msID = -1;
        Int32 prID=-1;
        Int32 delret=1;
        
        // A null milestone leaves both ids at -1 before the delete call.
        if (ms!=null) {
          msID=ms.ID;
          prID=ms.ProjectID;
        }      
        
        try {
          delret=Helpers.DeleteMilestone(prID,msID);
        } catch(Exception ex) {
          Session["error"] = ex;
          Response.Redirect("Error.aspx");
        }
        
        if (delret==0) {
          Int32 pid = 0;
          if (prtask!=null) {
            pid=prtask.ID;
           }      
          Helpers.UpdateSessionCache(Page,pid,"Milestone_List");
          Response.Redirect(Helpers.GenerateProjURL("ListMilestones.aspx",pid.ToString(),null));
        }
        else
          Helpers.HandleReturnCode(delret);
        }
        break;
        
        case ("deleteStatus"):
        {
        Int32 prID=(Int32)ViewState["currentobject"];
        Int32 delret=1;
        try {
        delret=Helpers.DeleteItemStatus(Page,prID);
        } catch(Exception ex) {
          Session["error"] = ex;
          Response.Redirect("Error.aspx");
        }
        
        if (delret==0) {
          // Status, priority, type and platform deletions all refresh their own admin cache entry
          // and return to ListDatabaseOpts.aspx.
          Helpers.UpdateAdminCache(Page,"statuses");
          Response.Redirect("ListDatabaseOpts.aspx");
        }
        else
          Helpers.HandleReturnCode(delret);
        }
        break;
        
        case ("deletePriority"):
        {
        Int32 prID=(Int32)ViewState["currentobject"];
        Int32 delret=1;
        try {
          delret=Helpers.DeleteItemPriority(Page,prID);
        } catch(Exception ex) {
          Session["error"] = ex;
          Response.Redirect("Error.aspx");
        }
        
        if (delret==0) {
          Helpers.UpdateAdminCache(Page,"priorities");
          Response.Redirect("ListDatabaseOpts.aspx");
        }
        else
          Helpers.HandleReturnCode(delret);
        }
        break;
        
        case ("deleteType"):
        {
        Int32 prID=(Int32)ViewState["currentobject"];
        Int32 delret=1;
        try {
          delret=Helpers.DeleteType(Page,prID);
        } catch(Exception ex) {
          Session["error"] = ex;
          Response.Redirect("Error.aspx");
        }
        
        if (delret==0) {
          Helpers.UpdateAdminCache(Page,"types");
          Response.Redirect("ListDatabaseOpts.aspx");
        }
        else
          Helpers.HandleReturnCode(delret);
        }
        break;
        
        case ("deletePlatform"):
        {
        Int32 prID=(Int32)ViewState["currentobject"];
        Int32 delret=1;
        try {
          delret=Helpers.DeletePlatform(Page,prID);
        } catch(Exception ex) {
          Session["error"] = ex;
          Response.Redirect("Error.aspx");
        }
        
        if (delret==0) {
          Helpers.UpdateAdminCache(Page,"platforms");
          Response.Redirect("ListDatabaseOpts.aspx");
        }
        else
          Helpers.HandleReturnCode(delret);
        }
        break;
        case ("deleteComment"):
        MantisItemComment mic = (MantisItemComment)ViewState["currentobject"];
        // Comment and attachment deletions pass the entity's ids to the helper and do not redirect
        // afterwards, so the request continues on this page.
        Helpers.DeleteItemComment(Page,mic.ID,mic.MsgID);
        break;
        
        case ("deleteAttachment"): 
        MantisItemAttachment mia = (MantisItemAttachment)ViewState["currentobject"];
        Helpers.DeleteItemAttachment(Page,mia.MsgID,mia.AttID,-1);
        break;
          
      }
    }
  }
}
