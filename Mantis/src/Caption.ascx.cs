/*
 * Renders a caption bar above an item list, with a view menu offering grouped/ungrouped,
 * customize, saved-query, cloud and show-all actions, and a collapsible panel whose open or closed
 * state persists in a browser cookie. Page_Load registers a shared client script that toggles
 * entries in the "f_clps" cookie. It then reads that cookie to set the panel's initial state and
 * builds the menu links from the current query string. Settings such as Text, Cid, Grouped and
 * ShowButtons live in ViewState, so the hosting page must set them before Load for them to take
 * effect on the first render.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MantisServiceLib;

namespace Mantis
{
    /// <summary>
    /// User control behind the item-list caption; clicking Image1 toggles the collapse cookie, and
    /// the server honours that cookie on the next request.
    /// </summary>
    public class Caption : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.Panel viewmenu;
        protected System.Web.UI.WebControls.HyperLink ButtonCustomize;
        protected System.Web.UI.WebControls.HyperLink ButtonGrouped;
        protected System.Web.UI.WebControls.LinkButton LinkButtonAll;
        protected System.Web.UI.HtmlControls.HtmlGenericControl GridViewCaption;
        protected System.Web.UI.WebControls.Image Image1;
        protected System.Web.UI.WebControls.Label LabelCaption;
        protected System.Web.UI.HtmlControls.HtmlGenericControl menuButtons;
        protected System.Web.UI.WebControls.HyperLink HyperLinkView;
        protected AjaxControlToolkit.HoverMenuExtender hmview;
        protected System.Web.UI.HtmlControls.HtmlGenericControl liSaveQuery;
        protected SaveQueryControl SaveQueryControl1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl liCloud;
        protected System.Web.UI.WebControls.HyperLink LinkShowCloud;
        protected AjaxControlToolkit.CollapsiblePanelExtender cPanel;
        protected System.Web.UI.UpdatePanel UpdatePanel1;

        protected void Page_Load(object sender, EventArgs e)
        {

            // Client-side cookie helpers: setCollapseCookie toggles one key inside the "f_clps"
            // cookie, which holds an '&'-joined list of name=1 pairs. An absent key is appended; a
            // present key is removed and the rest is written back. The cookie lasts 360 days, and
            // a write is skipped if the new cookie string would reach 4096 characters.
            string jsCookies = @"function setCollapseCookie ( cname ) {
    var value = null;
    name = escape(cname);
    var currentState = getCookie('f_clps');

    if (currentState != null) {
      value = getSubCookieAndRemove(currentState, name);
    }

    //if there isn't a value, add it
    if (value == null || value[0] == null) {
      var cookie_string;
       if (currentState == null || currentState.length == 0) {
         cookie_string = name + '=1';
       }
       else {
         cookie_string = currentState += '&' + name + '=1';
       }

       writeCookie (cookie_string);
     }
     else if (value[1] != null) {
       writeCookie (value[1]);
     }
   }

   function writeCookie ( value ) {
     var date = new Date();
     date.setTime(date.getTime()+(360*24*60*60*1000)); 
     var expires = '; expires='+date.toGMTString();
     var newcookie = 'f_clps=' + value + expires;   

     //4096 is max cookie string. If the new cookie is larger, don't set it
     if (newcookie.length < 4096) {
       document.cookie = newcookie;
     }
   }

   function getCookie ( cookie_name ) {
     var results = document.cookie.match ( cookie_name + '=(.*?)(;|$)' );

     if ( results )
       return ( unescape ( results[1] ) );
     else
       return null;
     }

   function getSubCookieAndRemove (cookie, key) {
     var nameValueList = cookie.split('&');
     var value = null;
     var index = -1;
     var s = '';

     for ( i=0; i<nameValueList.length; i++) {
       var nameValue = nameValueList[i].split('=');
       if (nameValue[0] == key) {
         value = nameValue[1];
         index = i;
         break;
       }
     }

     if (index >= 0) {
       nameValueList.splice(index, 1);

       for (j=0; j<nameValueList.length; j++) {
         if (s.length > 0)
           s += '&';

         s += nameValueList[j];
       }
     }
     return [value,s];
   }";

            ClientScriptManager cs=Page.ClientScript;
            // Registration is keyed on this type plus "captionscript", so several Caption controls
            // on one page emit the script block only once.
            if (!cs.IsClientScriptBlockRegistered(GetType(),"captionscript")) {
                cs.RegisterClientScriptBlock(GetType(),"captionscript",jsCookies,true);
            }
        
            if (SaveState) {
            
            // Turns the app-relative page path into a cookie-key prefix: "~/ListItems.aspx" loses
            // its "~/" and becomes "ListItems_aspx".
            string path=Page.AppRelativeVirtualPath;
            path=path.Remove(0,2);
            path=path.Replace(".","_");            
            var url=Request.Url;
                        
            HttpCookie ck=null;
            // The key combines page and control, e.g. "ListItems_aspx" + Cid "cap1" + "_cs" gives
            // "ListItems_aspxcap1_cs", so each caption on each page collapses independently.
            string k=path+this.Cid+"_cs";
            ck = Page.Request.Cookies["f_clps"];
            // The panel starts collapsed only when the cookie exists and contains this control's
            // key; a missing cookie or missing key leaves it expanded.
            if (ck!=null) {
              if (ck.Values[k]!=null) {
                cPanel.Collapsed=true;                
              }
              else {
                cPanel.Collapsed=false;
              }
            }
            else
            {
                cPanel.Collapsed=false;
            }
            // The click handler passes the same key the server just looked up, so the client
            // toggle and the server check stay in step.
            Image1.Attributes["onclick"]="setCollapseCookie('" + k + "')";
            }

            // GetGroupedText runs first because it may copy the "grouped" query value into the
            // Grouped property.
            ButtonGrouped.Text=GetGroupedText();
            ButtonGrouped.NavigateUrl=GetGroupedURL();
            ButtonCustomize.NavigateUrl=GetCustomizeURL();
            LabelCaption.Text=this.Text;

            // The hover menu attaches to the view link by UniqueID and pops up the viewmenu panel
            // by its client id. The collapsible extender targets whatever control id the page
            // placed in CollapsePanel.
            hmview.TargetControlID=HyperLinkView.UniqueID;
            hmview.PopupControlID=viewmenu.ClientID;
            cPanel.TargetControlID=this.CollapsePanel;

            // ShowButtons is a flag set: None hides the whole menu and disables its hover popup,
            // and All leaves every button as declared in markup. Any other combination shows each
            // button only when its bit is set.
            if (ShowButtons == ItemListButtons.None)
            {
                menuButtons.Visible = false;
                hmview.Enabled = false;
            }
            else if (ShowButtons != ItemListButtons.All)
            {
                ButtonGrouped.Visible = ((ShowButtons & ItemListButtons.Grouped) == ItemListButtons.Grouped);
                ButtonCustomize.Visible = ((ShowButtons & ItemListButtons.Customize) == ItemListButtons.Customize);
                liSaveQuery.Visible = SaveQueryControl1.Visible = ((ShowButtons & ItemListButtons.SavedQuery) == ItemListButtons.SavedQuery);
                liCloud.Visible = ((ShowButtons & ItemListButtons.Clouds) == ItemListButtons.Clouds);
                LinkButtonAll.Visible = ((ShowButtons & ItemListButtons.AllItems) == ItemListButtons.AllItems);
            }
    }

        /// <summary>
        /// Returns the label for the toggle, i.e. the state a click would switch to. A non-empty
        /// "grouped" query value overrides ViewState and is saved back. bool.Parse accepts only
        /// "true"/"false" in any casing and throws on anything else.
        /// </summary>
        public string GetGroupedText()
        {
            bool grp = Grouped;
            if (!String.IsNullOrEmpty(Request.QueryString["grouped"]))
            {
                grp = bool.Parse(Request.QueryString["grouped"]);
                Grouped = grp;
            }
            return (grp == false) ? "Grouped" : "Ungrouped";
        }

        /// <summary>
        /// Builds the ListItems.aspx link that flips grouping, carrying pid, qg and querytype=1.
        /// For example, with grp false the argument becomes "grouped=True".
        /// </summary>
        public string GetGroupedURL()
        {
            string tempgroupurl = String.Empty;
            string qid = Request.QueryString["qid"];
            string pid = Request.QueryString["pid"];
            string qg = Request.QueryString["qg"];
            bool grp = Grouped;
            if (!String.IsNullOrEmpty(Request.QueryString["grouped"]))
            {
                grp = bool.Parse(Request.QueryString["grouped"]);
            }
            // The qid argument is added only when the query string has a non-empty qid.
            if (qid != null && qid != String.Empty)
            {
                tempgroupurl = Helpers.GenerateProjURL("ListItems.aspx", pid, "grouped=" + !grp, "querytype="
                    + 1, "qg=" + qg, "qid=" + qid);
            }
            else
            {
                tempgroupurl = Helpers.GenerateProjURL("ListItems.aspx", pid, "grouped=" + !grp, "querytype="
                    + 1, "qg=" + qg);

            }
            return tempgroupurl;
        }

        /// <summary>
        /// Builds the DisplayPrefs.aspx link for the current project and query group. When qid is
        /// null or empty, an empty string is passed in its place.
        /// </summary>
        public string GetCustomizeURL()
        {

            string qid = Request.QueryString["qid"];
            string pid = Request.QueryString["pid"];
            string qg = Request.QueryString["qg"];
            string tempcustomizeurl = Helpers.GenerateProjURL("DisplayPrefs.aspx", pid, "qg=" + qg,
                                    (qid != null  && qid.Length > 0) ? "qid=" + qid : "");
            return tempcustomizeurl;
        }
        /// <summary>
        /// Raised when the "all items" link button posts back; the hosting page subscribes to
        /// reload its list.
        /// </summary>
        public event EventHandler NotifyShowAllClicked;

        private string _collapsePanel=String.Empty;

        protected void LinkButtonAll_Click(object sender, EventArgs e)
        {
            if (NotifyShowAllClicked != null)
            {
                NotifyShowAllClicked(sender, e);
            }
        }
        [
        DefaultValue("Items"),
        Bindable(true),
        Category("Appearance"),
        ]
        public string Text
        {
            get
            {
                string s = (string)ViewState["Text"];
                return s == null ? String.Empty : s;
            }
            set
            {
                ViewState["Text"] = value;
            }
        }

        [
        DefaultValue("Items"),
        Bindable(true),
        Category("Appearance")
        ]
        public string Cid
        {
            get
            {
                string s = (string)ViewState["Cid"];
                // Falls back to the control's ClientID, so the cookie key stays unique per control
                // even when Cid is not set.
                return s == null ? this.ClientID : s;
            }
            set
            {
                ViewState["Cid"] = value;
            }
        }

        [
        Bindable(true),
        DefaultValue(""),
        Localizable(true),
        Category("Appearance")
        ]
        public bool Grouped
        {
            get
            {
                object o = ViewState["grouped"];
                return o == null ? false : (bool)o;
            }
            set
            {
                ViewState["grouped"] = value;
            }
        }
        [
        Bindable(true),
        DefaultValue("true"),
        Category("Appearance")
        ]
        public ItemListButtons ShowButtons
        {
            get
            {
                object o = ViewState["showbuttons"];
                // Defaults to All, so every menu button stays visible unless the page restricts
                // them.
                return o == null ? ItemListButtons.All : (ItemListButtons)o;
            }
            set
            {
                _visibleButtons = value;
                ViewState["showbuttons"] = value;
            }
        }

        [
        Bindable(true),
        DefaultValue("true"),
        Category("Appearance")
        ]
        public string CollapsePanel
        {
            get
            {
                string s = (string)ViewState["CollapsePanel"];
                return s == null ? String.Empty : s;
            }
            set
            {
                _collapsePanel = value;
                ViewState["CollapsePanel"] = value;
            }
        }

        [
        Bindable(true),
        DefaultValue("true"),
        Category("Appearance")
        ]
        public Boolean SaveState
        {
            get
            {
                object o = ViewState["savestate"];
                // Defaults to true: without an explicit false, Page_Load reads and writes the
                // collapse cookie.
                return o == null ? true : (bool)o;
            }
            set
            {
                ViewState["savestate"] = value;
            }
        }

        [
        Bindable(true),
        DefaultValue("true"),
        Category("Appearance")
        ]
        public Int32 ExpandSize
        {
            get
            {
                object o = ViewState["ExpandSize"];
                // Always adds 5 to the stored value: unset gives 5, and a stored 20 gives 25.
                return ((o == null ? 0 : (Int32)o) + 5);
            }
            set
            {
                ViewState["ExpandSize"] = value;
            }
        }

        private ItemListButtons _visibleButtons;

        /// <summary>
        /// Changes the caption text after Load and asks UpdatePanel1 to re-render, so the new text
        /// reaches the browser during an asynchronous postback.
        /// </summary>
        public void UpdateCaption(String text)
        {
            LabelCaption.Text = text;
            UpdatePanel1.Update();
        }

        public string CloudLinkID
        {
            get
            {
                // Exposes the cloud link's UniqueID so other controls can target it. It is looked
                // up with FindControl among this control's children.
                return FindControl("LinkShowCloud").UniqueID;
            }
        }

    }
}
