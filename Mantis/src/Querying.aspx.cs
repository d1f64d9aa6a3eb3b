/*
 * Builds a query filter for items from two checkbox trees and three text boxes, and can load a
 * saved filter back into them. OnInit reads the project id from the 'pid' query string. On the
 * first request it also builds each tree's top-level field nodes and their value child nodes,
 * leaving out the project node when a project id is given and the access type node unless public
 * items are allowed. Page_Load registers client script that spreads checkbox changes through the
 * trees, points each node's link at its own checkbox, and restores expansion from a cookie. The
 * QueryFilter property reads checked nodes into a MantisItemQueryFilter or checks nodes from one,
 * while the event handlers write expansion back to the cookie and the hide-inactive checkbox
 * rebuilds the user and milestone lists.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using MantisLib;
using MantisServiceLib;
using System.Web.SessionState;

namespace Mantis
{
    /// <summary>
    /// User control that owns the two query trees; its state lives in the controls and in _nPID,
    /// which OnInit sets before Page_Load, the event handlers or QueryFilter read it.
    /// </summary>
    public class QueryCheckBoxes : System.Web.UI.UserControl
    {

        
        /// <summary>
        /// Read by CreateChildNodes when it builds user and milestone lists, so its value must be
        /// settled before those lists are built.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox CheckBoxHideInactive;
        /// <summary>
        /// The first tree holds the fields from GetQueryTreeP1Values and the second those from
        /// GetQueryTreeP2Values; each top-level node's text names a field and its children carry
        /// value ids, which the filter methods match by lowercased text.
        /// </summary>
        protected MyQueryTreeView MyQueryTreeView1;
        protected MyQueryTreeView MyQueryTreeView2;

        /// <summary>
        /// Free-text filters copied to and from the filter's Version, CustomLabel1 and
        /// CustomLabel2; the custom captions are set from application state in OnInit.
        /// </summary>
        protected System.Web.UI.WebControls.Label LabelVersion;
        protected System.Web.UI.WebControls.TextBox TextBoxVersion;
        protected System.Web.UI.WebControls.Label LabelCustom1;
        protected System.Web.UI.WebControls.TextBox TextBoxCustom1;

        protected System.Web.UI.WebControls.Label LabelCustom2;
        protected System.Web.UI.WebControls.TextBox TextBoxCustom2;



        /// <summary>
        /// Project id from the 'pid' query string; it stays 0 when the parameter is absent or not a
        /// number. A nonzero value drops the project node and is passed to the user, milestone and
        /// category lookups; 0 or less selects the all-projects cookie name.
        /// </summary>
        private int _nPID;
        /// <summary>
        /// Expansion cookie read in Page_Load; null when the browser sent none, which
        /// IsExpandedNode treats as all nodes collapsed.
        /// </summary>
        private HttpCookie _expandedNodes;
        
        
        /// <summary>
        /// Reads the checkbox directly; on a first request it holds the saved 'queryhideinactive'
        /// preference when that parsed.
        /// </summary>
        public bool HideInactive
        {
            get
            {
                return CheckBoxHideInactive.Checked;
            }
        }

        /// <summary>
        /// The getter builds a new filter from the current check state on every call; the setter
        /// clears and re-checks the nodes, and on trees with no nodes it only fills the text boxes.
        /// </summary>
        public MantisLib.MantisItemQueryFilter QueryFilter
        {
            get
            {
                return GetSelectedItems();
            }
            set
            {
                SelectItems(value);
            }
        }



        /// <summary>
        /// Pushes one field's selected ids from the filter into a top-level node, chosen by its
        /// lowercased text, e.g. a node 'Status' takes qf.Statuses. For 'project' with a project id
        /// set it writes that id into the passed filter instead of touching the node; access type
        /// and unlisted texts leave the node unchanged.
        /// </summary>
        private void CheckQueryNodes(FortressTreeNode tn, MantisItemQueryFilter qf)
        {
            switch (tn.Text.ToLower())
            {
                case "project":
                    if (_nPID != 0)
                    {
                        qf.ProjectLevelFilterID = _nPID;
                    }
                    else
                    {
                        tn.SelectedValues = qf.Projects;
                    }
                    break;
                case "type":
                    tn.SelectedValues = qf.Types;
                    break;
                case "platform":
                    tn.SelectedValues = qf.Platforms;
                    break;
                case "status":
                    tn.SelectedValues = qf.Statuses;
                    break;
                case "priority":
                    tn.SelectedValues = qf.Priorities;
                    break;
                case "resolver":
                    tn.SelectedValues = qf.Resolvers;
                    break;
                case "reporter":
                    tn.SelectedValues = qf.Reporters;
                    break;
                case "assignee":
                    tn.SelectedValues = qf.Assignees;
                    break;
                case "milestone":
                    tn.SelectedValues = qf.Milestones;
                    break;
                case "category":
                    tn.SelectedValues = qf.Categories;
                    break;


            }
        }

        /// <summary>
        /// Resets both trees, then applies the filter: each top-level node and its direct children
        /// are unchecked before CheckQueryNodes sets the node's selected values, so fields the
        /// filter leaves empty end with nothing checked. Only two levels are cleared, matching the
        /// depth CreateTreeNode builds.
        /// </summary>
        private void SelectItems(MantisItemQueryFilter qf)
        {
            foreach (FortressTreeNode tn in MyQueryTreeView1.Nodes)
            {
                //clear all
                tn.Checked = false;
                foreach (FortressTreeNode childNode in tn.ChildNodes)
                {
                    childNode.Checked = false;
                }
                CheckQueryNodes(tn, qf);
            }

            foreach (FortressTreeNode tn1 in MyQueryTreeView2.Nodes)
            {
                //clear all
                tn1.Checked = false;
                foreach (FortressTreeNode childNode in tn1.ChildNodes)
                {
                    childNode.Checked = false;
                }
                CheckQueryNodes(tn1, qf);
            }

            TextBoxVersion.Text = qf.Version;
            TextBoxCustom1.Text = qf.CustomLabel1;
            TextBoxCustom2.Text = qf.CustomLabel2;
        }

        /// <summary>
        /// Records which top-level nodes of both trees are expanded, in one cookie whose name
        /// follows the same project rule Page_Load reads with. Only expanded nodes that have
        /// children are written, as 'True' under the node's text, so a node with the same text in
        /// both trees shares one key and collapsed nodes are simply not written.
        /// </summary>
        public void SaveExpandedNodes()
        {
            string cookiename = "querynode_cookie";

            // A _nPID of 0 or less uses a cookie name separate from project-scoped pages.
            if (_nPID <= 0)
            {
                cookiename = "querynodeall_cookie";
            }

            HttpCookie ncookie = Response.Cookies[cookiename];
            if (ncookie == null)
            {
               ncookie = new HttpCookie(cookiename);
            }

            // Without an expiry the browser would drop the cookie when it closes;
            // DateTime.MaxValue keeps the expansion across sessions.
            ncookie.Expires = DateTime.MaxValue;
           
            foreach (TreeNode node in MyQueryTreeView1.Nodes)
            {
                if (node.ChildNodes != null && node.ChildNodes.Count > 0)
                {
                    if (node.Expanded == true)
                    {
                        ncookie.Values[node.Text] = true.ToString();
                    }
                }

            }

            foreach (TreeNode node in MyQueryTreeView2.Nodes)
            {
                if (node.ChildNodes != null && node.ChildNodes.Count > 0)
                {
                    if (node.Expanded == true)
                    {
                        ncookie.Values[node.Text] = true.ToString();
                    }
                }

            }

            // Sends the updated cookie in the response so the next request's Page_Load can read
            // it.
            Response.SetCookie(ncookie);
            
        }

        protected override void OnUnload(EventArgs e)
        {
            base.OnUnload(e);
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Runs before Page_Load and the postback event handlers, so _nPID and, on a first request,
        /// the tree nodes are in place for them. Tree nodes, the hide-inactive preference and the
        /// custom captions are built only when the page is not a postback.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            string sPID = Request.QueryString["pid"];

            if (sPID != null && sPID != string.Empty)
            {
                // A pid that fails to parse is ignored, leaving _nPID at 0 as if no project were
                // given.
                try
                {
                    _nPID = System.Int32.Parse(sPID);
                }
                catch
                {
                }
            }

            UserPermissions p = null;
            Helpers.ListUserPermissions(this.Page, out p);
            MantisProject currentProject = (MantisProject)this.Session["CurrentProject"];


            // The access type field is offered only when a current project is in session, it
            // allows public items, and the user's permissions are not limited to public access for
            // _nPID.
            bool bAllowPublicAccess = false;
            if (currentProject != null)
            {
                if (currentProject.AllowPublicItems &&
                    (!p.HasPublicAccessOnly(_nPID)))
                {
                    bAllowPublicAccess = true;

                }
            }

            if (!IsPostBack)
            {


                // Restored before the child lists are built, because CreateChildNodes filters
                // users and milestones by this checkbox; a missing or unparsable preference leaves
                // the declared state.
                string sHideInactive = Helpers.GetUserPref(Page, "queryhideinactive");
                if (sHideInactive != null)
                {
                    try
                    {
                        CheckBoxHideInactive.Checked = Boolean.Parse(sHideInactive);
                    }
                    catch
                    {
                    }
                }
                // One top-level node per P1 entry, in list order, skipping the project node when a
                // project id is set. CheckBoxHideInactive_CheckedChanged finds nodes by position,
                // so this order matters.
                ArrayList queryValues = MantisItemBase.GetQueryTreeP1Values();
                FortressTreeNode tn = null;
                foreach (QueryTreeP1 p1 in queryValues)
                {
                    tn = null;
                    if (!(_nPID != 0 && (p1.DisplayName.ToLower() == "project")))
                    {
                        tn = CreateTreeNode(p1.DisplayName);
                    }
                    
                    if (tn != null)
                    {
                        MyQueryTreeView1.Nodes.Add(tn);
                    }
                }

                // Same for P2 entries; the 'access type' node is skipped unless public access was
                // allowed above.
                ArrayList queryP2Values = MantisItemBase.GetQueryTreeP2Values();
                foreach (QueryTreeP2 p2 in queryP2Values)
                {
                    tn = null;
                    if (!(bAllowPublicAccess == false && (p2.DisplayName.ToLower() == "access type")))
                    {
                        tn = CreateTreeNode(p2.DisplayName);
                    }
                    if (tn != null)
                    {
                        MyQueryTreeView2.Nodes.Add(tn);
                    }
                }

                // Custom field captions come from application state under 'custom1' and 'custom2',
                // with a colon appended.
                MantisCustomLabel label1 = (MantisCustomLabel)Page.Application["custom1"];
                MantisCustomLabel label2 = (MantisCustomLabel)Page.Application["custom2"];
                LabelCustom1.Text = label1.LabelHtml + ":";
                LabelCustom2.Text = label2.LabelHtml + ":";


                // Both trees get the same two attributes naming CheckChanged(event).
                MyQueryTreeView1.Attributes.Add("OnTreeNodeCheckChanged", "CheckChanged(event)");
                MyQueryTreeView1.Attributes.Add("OnSelectedIndexChanged", "CheckChanged(event)");

                MyQueryTreeView2.Attributes.Add("OnTreeNodeCheckChanged", "CheckChanged(event)");
                MyQueryTreeView2.Attributes.Add("OnSelectedIndexChanged", "CheckChanged(event)");


                


            }



            
            
        }

        /// <summary>
        /// True only when the cookie exists, holds a non-empty value under key, and that value
        /// parses as true; every other case reads as collapsed. Example: after SaveExpandedNodes
        /// stores 'True' under 'Status', IsExpandedNode("Status") returns true.
        /// </summary>
        protected bool IsExpandedNode(string key)
        {
            return (_expandedNodes != null
                    && _expandedNodes[key] != null
                    && _expandedNodes[key] != string.Empty
                    && Boolean.Parse(_expandedNodes[key])
                    );
        }

        #endregion

        /// <summary>
        /// Runs on every request after OnInit. It registers the checkbox script once per page,
        /// reads the expansion cookie and applies it to top-level nodes on the first request only,
        /// then sets every node's link to click its own checkbox.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {

            string cscriptkey = "CheckBoxClickScript";
            Type cstype = GetType();

            //Get a ClientScriptManager reference from the Page class.
            ClientScriptManager cs = Page.ClientScript;

            // Check to see if the client script block is already registered.
            if (!cs.IsClientScriptBlockRegistered(cstype, cscriptkey))
            {
                // OnTreeClick acts only on checkbox clicks: it sets every checkbox in the div
                // after the clicked node's table to the same state, then walks upward. Going up,
                // checking a box checks each ancestor, while unchecking keeps an ancestor checked
                // if any box in the same child div is still checked, e.g. unchecking one of two
                // checked statuses leaves 'Status' checked. onTreeLinkClicked clicks the given
                // checkbox, and accessKeys gives each checkbox followed by a link an access key
                // equal to the link's first letter.
                StringBuilder cstext = new StringBuilder();
                cstext.Append(@"
                            var accessKeyStrings;

                            
                            function accessKeys()
                            {
                                 
                                if (document.getElementsByTagName)
                                {
                                    var boxes = document.getElementsByTagName('input');
                                    for (var i=0; i<boxes.length; i++)
                                    {
                                        if (boxes[i].type == 'checkbox')
                                        {
                                            var box = boxes[i];
                                            var nxtSibling = box.nextSibling;
                                            if (nxtSibling && nxtSibling.tagName.toLowerCase() == 'a')
                                            {
                                                var boxText = nxtSibling.text;
                                                if (box.accesskey)
                                                {
                                                    box.accesskey = boxText.substring(0,1);                                                                             
                                                }
                                                else 
                                                {                                                                        
                                                    box.setAttribute('accesskey', boxText.substring(0,1));
                                                }
                                           
                                            }
                                        }
                                    }
                                }   
                            }
                           

                           
                           function OnTreeClick(evt)
                           {
                                var src = window.event != window.undefined ? window.event.srcElement : evt.target;
                                var isChkBoxClick = (src.tagName.toLowerCase() == 'input' && src.type == 'checkbox');
                                if(isChkBoxClick)
                                {
                                    var parentTable = GetParentByTagName('table', src);
                                    var nxtSibling = parentTable.nextSibling;
                                    if(nxtSibling && nxtSibling.nodeType == 1)//check if nxt sibling is not null & is an element node
                                    {
                                        if(nxtSibling.tagName.toLowerCase() == 'div') //if node has children
                                        {
                                            //check or uncheck children at all levels
                                            CheckUncheckChildren(parentTable.nextSibling, src.checked);
                                        }
                                    }
                                    //check or uncheck parents at all levels
                                    CheckUncheckParents(src, src.checked);
                                }
                           } 
                           function CheckUncheckChildren(childContainer, check)
                           {
                              var childChkBoxes = childContainer.getElementsByTagName('input');
                              var childChkBoxCount = childChkBoxes.length;
                              for(var i = 0; i<childChkBoxCount; i++)
                              {
                                childChkBoxes[i].checked = check;
                              }
                           }

                           function CheckUncheckParents(srcChild, check)
                           {
                               var parentDiv = GetParentByTagName('div', srcChild);
                               var parentNodeTable = parentDiv.previousSibling;
                               
                               if(parentNodeTable)
                                {
                                    var checkUncheckSwitch;
                                    
                                    if(check) //checkbox checked
                                    {
                                        checkUncheckSwitch = true;
                                        //var isAllSiblingsChecked = AreAllSiblingsChecked(srcChild);
                                        //if(isAllSiblingsChecked)
                                        //    checkUncheckSwitch = true;
                                        //else    
                                        //    return; //do not need to check parent if any(one or more) child not checked
                                    }
                                    else //checkbox unchecked
                                    {
                                        if (OneSiblingChecked(srcChild))
                                        {
                                            checkUncheckSwitch = true;
                                        }
                                        else
                                        {
                                            checkUncheckSwitch = false;
                                        }
                                    }
                                    
                                    var inpElemsInParentTable = parentNodeTable.getElementsByTagName('input');
                                    if(inpElemsInParentTable.length > 0)
                                    {
                                        var parentNodeChkBox = inpElemsInParentTable[0]; 
                                        parentNodeChkBox.checked = checkUncheckSwitch; 
                                        //do the same recursively
                                        CheckUncheckParents(parentNodeChkBox, checkUncheckSwitch);
                                    }
                                }
                           }

                           function OneSiblingChecked(chkBox)
                           {
                             var parentDiv = GetParentByTagName('div', chkBox);
                             var childCount = parentDiv.childNodes.length;
                             for(var i=0; i<childCount; i++)
                             {
                                if(parentDiv.childNodes[i].nodeType == 1) //check if the child node is an element node
                                {
                                    if(parentDiv.childNodes[i].tagName.toLowerCase() == 'table')
                                    {
                                       var prevChkBox = parentDiv.childNodes[i].getElementsByTagName('input')[0];
                                      //if any of sibling nodes are not checked, return false
                                      if(prevChkBox.checked) 
                                      {
                                        return true;
                                      } 
                                    }
                                }
                             }
                             return false;
                           }

                           function AreAllSiblingsChecked(chkBox)
                           {
                             var parentDiv = GetParentByTagName('div', chkBox);
                             var childCount = parentDiv.childNodes.length;
                             for(var i=0; i<childCount; i++)
                             {
                                if(parentDiv.childNodes[i].nodeType == 1) //check if the child node is an element node
                                {
                                    if(parentDiv.childNodes[i].tagName.toLowerCase() == 'table')
                                    {
                                       var prevChkBox = parentDiv.childNodes[i].getElementsByTagName('input')[0];
                                      //if any of sibling nodes are not checked, return false
                                      if(!prevChkBox.checked) 
                                      {
                                        return false;
                                      } 
                                    }
                                }
                             }
                             return true;
                           }



                           //utility function to get the container of an element by tagname
                           function GetParentByTagName(parentTagName, childElementObj)
                           {
                              var parent = childElementObj.parentNode;
                              while(parent.tagName.toLowerCase() != parentTagName.toLowerCase())
                              {
                                 parent = parent.parentNode;
                              }
                            return parent;    
                           }

                          
                        
                          function checkOrUncheckAll(val)
                          {     
                            // var field = document.forms[0].elements[val];
                             alert('checked ' + val.name);
                          } 

                          

                            function onTreeLinkClicked(val)
                            {
                                //click the checkbox
                                val.click();
                              //val.select();


                            }
                                    
                            function onAccessKeyEvent(val)
                            {
                                //click the checkbox
                                val.select();

                            }                  
                                                      
                            ");

                // The true argument has the script manager wrap the text in script tags; the type
                // and key check above keeps the block from being added twice on one page.
                cs.RegisterClientScriptBlock(cstype, cscriptkey, cstext.ToString(), true);


            }

            // Same cookie name rule as SaveExpandedNodes; the two must agree or saved expansion is
            // never read back.
            string cookiename = "querynode_cookie";

            if (_nPID <= 0)
            {
                cookiename = "querynodeall_cookie";
            }

            _expandedNodes = Request.Cookies[cookiename];


            // index follows the order the tree numbers its node checkboxes: each top-level node,
            // then each of its children, counting across the whole tree. Example: with two top
            // nodes of three children each, the second top node is n4 and its children are n5 to
            // n7. The count covers only two levels, the depth CreateTreeNode builds.
            int index = 0;

            
            foreach (FortressTreeNode node in MyQueryTreeView1.Nodes)
            {
                string key = node.Text;
                
                if (!this.Page.IsPostBack)
                {
                    // Expansion comes from the cookie only on the first request; on postbacks
                    // Expanded is left as it is.
                    node.Expanded = IsExpandedNode(key);
                }
                
                string as1 = MyQueryTreeView1.ClientID + "n" + index + "CheckBox";

                string nodeKeySB = as1;
                
                CheckBox cb = new CheckBox();
                cb.ID = nodeKeySB;
                cb.AccessKey = node.Text[0].ToString();

                // The node text becomes a javascript link that clicks the node's checkbox, found
                // by the id built above, so clicking a label acts like clicking its box.
                node.NavigateUrl = "javascript:onTreeLinkClicked(document.getElementById('" + as1 + "'))";

                index++;


                foreach (FortressTreeNode childNode in node.ChildNodes)
                {

                    as1 = MyQueryTreeView1.ClientID + "n" + (index++) + "CheckBox";

                    childNode.NavigateUrl = "javascript:onTreeLinkClicked(document.getElementById('" + as1 + "'))";

                }
            }


            // Numbering restarts at 0 because these ids carry the second tree's own ClientID.
            index = 0;

            foreach (FortressTreeNode node in MyQueryTreeView2.Nodes)
            {
                string key = node.Text;

                if (!this.Page.IsPostBack)
                {
                    node.Expanded = IsExpandedNode(key);
                }

                string as1 = MyQueryTreeView2.ClientID + "n" + index + "CheckBox";

                string nodeKeySB = as1;

                CheckBox cb = new CheckBox();
                cb.ID = nodeKeySB;
                cb.AccessKey = node.Text[0].ToString();

                node.NavigateUrl = "javascript:onTreeLinkClicked(document.getElementById('" + as1 + "'))";

                index++;


                foreach (FortressTreeNode childNode in node.ChildNodes)
                {

                    as1 = MyQueryTreeView2.ClientID + "n" + (index++) + "CheckBox";

                    childNode.NavigateUrl = "javascript:onTreeLinkClicked(document.getElementById('" + as1 + "'))";

                }
            }

            
        }



        /// <summary>
        /// Copies one checked top-level node's selected child ids and their display strings into
        /// the matching pair of filter fields, chosen by the node's lowercased text. For 'project'
        /// with a project id set, only ProjectLevelFilterID is written; unlisted texts change
        /// nothing.
        /// </summary>
        private void FillInFilterSelectedNodes(FortressTreeNode tn, ref MantisItemQueryFilter qf)
        {
            switch (tn.Text.ToLower())
            {
                case "project":
                    if (_nPID != 0)
                    {
                        qf.ProjectLevelFilterID = _nPID;
                    }
                    else
                    {
                        qf.Projects = tn.SelectedItems.itemIds;
                        qf.ProjectStrings = tn.SelectedItems.itemStrings;
                    }
                    break;
                case "type":
                    qf.Types = tn.SelectedItems.itemIds;
                    qf.TypeStrings = tn.SelectedItems.itemStrings;
                    break;
                case "platform":
                    qf.Platforms = tn.SelectedItems.itemIds;
                    qf.PlatformStrings = tn.SelectedItems.itemStrings;
                    break;
                case "status":
                    qf.Statuses = tn.SelectedItems.itemIds;
                    qf.StatusStrings = tn.SelectedItems.itemStrings;
                    break;
                case "priority":
                    qf.Priorities = tn.SelectedItems.itemIds;
                    qf.PriorityStrings = tn.SelectedItems.itemStrings;
                    break;
                case "resolver":
                    qf.Resolvers = tn.SelectedItems.itemIds;
                    qf.ResolverStrings = tn.SelectedItems.itemStrings;
                    break;
                case "reporter":
                    qf.Reporters = tn.SelectedItems.itemIds;
                    qf.ReporterStrings = tn.SelectedItems.itemStrings;
                    break;
                case "assignee":
                    qf.Assignees = tn.SelectedItems.itemIds;
                    qf.AssigneeStrings = tn.SelectedItems.itemStrings;
                    break;
                case "milestone":
                    qf.Milestones = tn.SelectedItems.itemIds;
                    qf.MilestoneStrings = tn.SelectedItems.itemStrings;
                    break;
                case "category":
                    qf.Categories = tn.SelectedItems.itemIds;
                    qf.CategoryStrings = tn.SelectedItems.itemStrings;
                    break;
                case "access type":
                    // Applied only when exactly one of Public and Private is selected, e.g.
                    // selecting only Private sets ItemAccessType to Private; with both or neither
                    // the filter keeps the value GetSelectedItems gave it.
                    if (tn.SelectedValues.Length == 1)
                    {
                        qf.ItemAccessType = (AccessType)tn.SelectedValues[0];

                    }

                    break;



            }

        }





        /// <summary>
        /// Builds a fresh filter with ItemAccessType set to (AccessType)(-1) and
        /// ProjectLevelFilterID set to _nPID. Only checked top-level nodes contribute, so a field
        /// whose node is unchecked keeps the constructor's value even if some children are checked
        /// on the server side. The text boxes are copied last.
        /// </summary>
        private MantisItemQueryFilter GetSelectedItems()
        {
            MantisItemQueryFilter filter = new MantisItemQueryFilter();
            filter.ItemAccessType = (AccessType)(-1);
            filter.ProjectLevelFilterID = _nPID;

            foreach (FortressTreeNode node in MyQueryTreeView1.Nodes)
            {
                if (node.Checked)
                {
                    FillInFilterSelectedNodes(node, ref filter);
                }
            }


            foreach (FortressTreeNode node in MyQueryTreeView2.Nodes)
            {
                if (node.Checked)
                {
                    FillInFilterSelectedNodes(node, ref filter);
                }
            }


            filter.Version = TextBoxVersion.Text;
            filter.CustomLabel1 = TextBoxCustom1.Text;
            filter.CustomLabel2 = TextBoxCustom2.Text;
            



            return filter;
        }



        /// <summary>
        /// Appends one child node per value of the named field under tn, matched
        /// case-insensitively, with the value's ID as the node value. Values come from the Helpers
        /// lists; users, milestones and categories are fetched with _nPID, and unknown names add
        /// nothing.
        /// </summary>
        private void CreateChildNodes(ref FortressTreeNode tn, string s)
        {
            List<ItemFieldBase> l = new List<ItemFieldBase>();

            switch (s.ToLower())
            {
                case "type":
                    {
                        MantisItemTypeColl types = null;
                        Helpers.ListTypes(Page, out types);
                        l = new List<ItemFieldBase>((MantisItemType[])types.ToArray(typeof(MantisItemType)));
                    }
                    break;
                case "platform":
                    {
                        MantisPlatformColl platforms = null;
                        Helpers.ListPlatforms(Page, out platforms);
                        l = new List<ItemFieldBase>((MantisPlatform[])platforms.ToArray(typeof(MantisPlatform)));
                    }
                    break;
                case "status":
                    {
                        MantisStatusColl statuses = null;
                        Helpers.ListItemStatusValues(Page, out statuses);
                        l = new List<ItemFieldBase>((MantisStatus[])statuses.ToArray(typeof(MantisStatus)));
                    }
                    break;
                case "priority":
                    {
                        MantisPriorityColl priorities = null;
                        Helpers.ListItemPriorities(Page, out priorities);
                        l = new List<ItemFieldBase>((MantisPriority[])priorities.ToArray(typeof(MantisPriority)));
                    }
                    break;
                case "resolver":
                case "reporter":
                case "assignee":
                    {
                        MantisUserColl users = null;
                        MantisUserColl temp = new MantisUserColl();

                        Helpers.ListUsers(Session, _nPID, out users);
                        // With hide-inactive on, only active users are kept; otherwise the fetched
                        // collection itself is used, so the '(None)' entry below is inserted into
                        // it.
                        if (CheckBoxHideInactive.Checked)
                        {
                            foreach (MantisUser user in users)
                            {
                                if (user.Active)
                                    temp.Add(user);
                            }
                        }
                        else
                        {
                            temp = users;
                        }

                        // Assignee and resolver lists start with a '(None)' user of id 0; the
                        // reporter list does not.
                        if (s.ToLower() != "reporter")
                        {
                            MantisUser noneUser = new MantisUser(0, "(None)");
                            noneUser.Name = "(None)";
                            temp.Insert(0, noneUser);
                        }

                        l = new List<ItemFieldBase>((MantisUser[])temp.ToArray(typeof(MantisUser)));
                    }
                    break;
                case "milestone":
                    {
                        MantisMilestoneColl milestones = null;
                        MantisMilestoneColl temp = new MantisMilestoneColl();
                        Helpers.ListMilestones(Session, _nPID, out milestones);
                        if (CheckBoxHideInactive.Checked)
                        {
                            foreach (MantisMilestone milestone in milestones)
                            {
                                if (milestone.Active)
                                    temp.Add(milestone);
                            }
                        }
                        else
                        {
                            temp = milestones;
                        }
                        // Milestones always start with a '(None)' milestone of id 0 tied to _nPID,
                        // added after the inactive filter.
                        temp.Insert(0, new MantisMilestone(0, "(None)", string.Empty, MantisDate.EmptyDate(), _nPID));
                        l = new List<ItemFieldBase>((MantisMilestone[])temp.ToArray(typeof(MantisMilestone)));
                    }
                    break;
                case "category":
                    {
                        MantisCategoryColl cats = null;
                        Helpers.ListCategories(Session, _nPID, out cats);
                        // Categories are not filtered by activity; a '(None)' category of id 0 is
                        // put first.
                        cats.Insert(0, new MantisCategory(0, _nPID, "(None)", 0, string.Empty, 0, string.Empty, string.Empty));
                        l = new List<ItemFieldBase>((MantisCategory[])cats.ToArray(typeof(MantisCategory)));
                    }
                    break;
                // Access type adds its two children directly, Public then Private, each valued by
                // the enum's integer, and leaves l empty so the loop below adds nothing.
                case "access type":
                    FortressTreeNode btn = null;
                    btn = new FortressTreeNode(((AccessType)(int)AccessType.Public).ToString(), ((int)AccessType.Public).ToString());
                    btn.SelectAction = TreeNodeSelectAction.Expand;
                    tn.ChildNodes.Add(btn);
                    btn = new FortressTreeNode(((AccessType)(int)AccessType.Private).ToString(), ((int)AccessType.Private).ToString());
                    btn.SelectAction = TreeNodeSelectAction.Expand;
                    tn.ChildNodes.Add(btn);

                    break;
                case "project":
                    {
                        MantisProjectColl projects = null;
                        Helpers.ListProjects(Session, out projects);
                        l = new List<ItemFieldBase>((MantisProject[])projects.ToArray(typeof(MantisProject)));
                    }
                    break;
            }

            foreach (ItemFieldBase iFB in l)
            {
                FortressTreeNode btn = null;
                string strLabel;
                // The label prefers NameHtml and falls back to LabelHtml when NameHtml is null or
                // empty.
                if (iFB.NameHtml != null && iFB.NameHtml != string.Empty)  strLabel = iFB.NameHtml;
                else strLabel = iFB.LabelHtml;
                btn = new FortressTreeNode(strLabel, iFB.ID.ToString());
                // With Expand as the select action, clicking a node expands it rather than
                // selecting it.
                btn.SelectAction = TreeNodeSelectAction.Expand;
                tn.ChildNodes.Add(btn);
            }
        }



        /// <summary>
        /// Top-level field node: its text is the field name, its value is empty, and
        /// CreateChildNodes fills its children; the lowercased text is what later switches match
        /// on.
        /// </summary>
        private FortressTreeNode CreateTreeNode(string s)
        {
            FortressTreeNode tn = new FortressTreeNode(s, string.Empty);
            tn.SelectAction = TreeNodeSelectAction.Expand;

            CreateChildNodes(ref tn, s);

            return tn;
        }

        /// <summary>
        /// Reads the current filter and saves which nodes are expanded.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            MantisItemQueryFilter qf = GetSelectedItems();
            
            SaveExpandedNodes();
            
        }

        /// <summary>
        /// Both tree selection handlers only save the expansion state.
        /// </summary>
        protected void MyQueryTreeView1_SelectedNodeChanged(object sender, EventArgs e)
        {
            SaveExpandedNodes();
        }

        protected void MyQueryTreeView1_SelectedNodeChanged1(object sender, EventArgs e)
        {
            SaveExpandedNodes();
        }

        /// <summary>
        /// After saving expansion, rebuilds the assignee, resolver, milestone and reporter children
        /// so they follow the checkbox's new state. Nodes are found by position, which follows the
        /// P1/P2 list order; rebuilt children start unchecked, and any exception is swallowed.
        /// </summary>
        protected void CheckBoxHideInactive_CheckedChanged(object sender, EventArgs e)
        {
            SaveExpandedNodes();

            try
            {
                FortressTreeNode miltn = (FortressTreeNode)MyQueryTreeView2.Nodes[0];
                FortressTreeNode reptn = (FortressTreeNode)MyQueryTreeView2.Nodes[3];
                FortressTreeNode restn = (FortressTreeNode)MyQueryTreeView1.Nodes[3];
                FortressTreeNode asstn = (FortressTreeNode)MyQueryTreeView1.Nodes[2];

                // With a project id the first tree has no project node, so assignee is at 2 and
                // resolver at 3; with _nPID 0 or less both move up by one, to 3 and 4.
                if (_nPID <= 0)
                {
                    restn = (FortressTreeNode)MyQueryTreeView1.Nodes[4];
                    asstn = (FortressTreeNode)MyQueryTreeView1.Nodes[3];
                }

                miltn.ChildNodes.Clear();
                reptn.ChildNodes.Clear();
                restn.ChildNodes.Clear();
                asstn.ChildNodes.Clear();

                CreateChildNodes(ref asstn, "Assignee");
                CreateChildNodes(ref restn, "Resolver");
                CreateChildNodes(ref miltn, "Milestone");
                CreateChildNodes(ref reptn, "Reporter");

            }
            catch {}
            
            
        }





    }
}
