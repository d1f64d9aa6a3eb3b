/*
 * A checkbox tree for building item queries. MyQueryTreeView makes every node it creates a
 * FortressTreeNode, where a top-level node stands for a field and its children are that field's
 * values, each child's Value holding an integer id. SelectedValues and SelectedItems read the
 * ticked children back. Setting SelectedValues ticks the matching children and expands their
 * parent. After postback data is loaded, the tree ticks any top-level node that has a ticked
 * child.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;


namespace Mantis
{
    [ToolboxData("<{0}:MyQueryTreeView runat=server></{0}:MyQueryTreeView>"),	DefaultProperty("Text")]
    public class MyQueryTreeView : System.Web.UI.WebControls.TreeView
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Forces view state on after base init, whatever the markup says, so node state saved
            // in it comes back on postback.
            this.EnableViewState = true;
        }

        protected override TreeNode CreateNode()
        {
            // Nodes the tree builds itself become FortressTreeNode. The casts in LoadPostData and
            // in the node's properties rely on this, since a foreach over plain TreeNode items
            // would throw InvalidCastException.
            return new FortressTreeNode(this,false);
        }

        /// <summary>
        /// A field's node counts as ticked when one of its values is, as the page's script would
        /// tick it (that script does not fit the tree as this server renders it).
        /// </summary>
        protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // The base call applies the posted checkbox states first, so SelectedValues can see
            // them. Only root nodes are visited, and this pass only ever adds ticks.
            bool bChanged = base.LoadPostData(postDataKey, postCollection);
            foreach (FortressTreeNode tn in Nodes)
                tn.Checked |= tn.SelectedValues.Length > 0;
            return bChanged;
        }

    }



    public class QueryNodeData : System.Web.UI.IHierarchyData
    {
        #region System.Web.UI.IHierarchyData Members

        public System.Web.UI.IHierarchicalEnumerable GetChildren()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public System.Web.UI.IHierarchyData GetParent()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool HasChildren
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public object Item
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public string Path
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public string Type
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        #endregion
    }




    public class FortressTreeNode : TreeNode
    {
        private MyQueryTreeView _owner;

        /// <summary>
        /// Collects ids and display texts of the ticked children in the same order, so itemIds[i]
        /// and itemStrings[i] describe the same child. Int32.Parse throws FormatException if a
        /// ticked child's Value is not an integer.
        /// </summary>
        public QueryListItems SelectedItems
        {
            get
            {
                QueryListItems qlis;

                qlis = new QueryListItems();
                
                List<int> val = new List<int>();
                List<String> strVal = new List<string>();
                foreach (FortressTreeNode tn in this.ChildNodes)
                {
                    if(tn.Checked)
                    {
                        val.Add(Int32.Parse(tn.Value));
                        strVal.Add(tn.Text);

                    }
                }
                qlis.itemIds = val.ToArray();
                qlis.itemStrings = strVal.ToArray();

                return qlis;

            }
        }

        public int [] SelectedValues
        {
            get
            {
                List<int> val = new List<int>(); 
                foreach (FortressTreeNode tn in this.ChildNodes)
                {
                    if(tn.Checked)
                        val.Add(Int32.Parse(tn.Value));
                }
                return val.ToArray();
            }

            // Null changes nothing. For each id, only the first child whose Value string equals it
            // is ticked, and ids with no match are ignored. For example, {3, 9} on a node with
            // children valued "3" and "5" ticks child "3", then ticks and expands this node, while
            // 9 has no effect. Existing ticks are never cleared.
            set
            {
                if (value == null)
                    return;
                foreach(int v in value)
                {
                    bool found = false;
                    foreach (FortressTreeNode tn in this.ChildNodes)
                    {
                        if(tn.Value == v.ToString())
                        {
                            found = true;
                            tn.Checked = true;
                            break;

                        }
                    }
                    if (found)
                    {
                        this.Checked = true;
                        if (this.Checked)
                            this.Expanded = true;
                    }

                }
            }
        }
        
        public string TextValue = string.Empty;

        public TextBox TB = new TextBox();

        public FortressTreeNode() : base()
        {
        }

        /// <summary>
        /// Used by CreateNode, and keeps the owning tree.
        /// </summary>
        public FortressTreeNode(MyQueryTreeView owner, bool isroot) : base(owner, isroot)
        {
            _owner = owner;
        }




        /// <summary>
        /// Starts collapsed. The SelectedValues setter expands it once one of its values is
        /// matched.
        /// </summary>
        public FortressTreeNode(string text, string value)
            : base(text, value)
        {
            this.Text = text;
            this.Value = value;
            this.Expanded = false;
        }

        protected override void RenderPreText(HtmlTextWriter writer)
        {
            // Adds a name attribute derived from the node text with spaces turned into
            // underscores, so "Fix Version" gives "Fix_Version". Empty text adds no attribute.
            if (this.Text != string.Empty)
                writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Name, this.Text.Replace(" ", "_"));
            base.RenderPreText(writer);
        }

    }
}
