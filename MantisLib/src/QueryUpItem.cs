/*
 * Holds one labelled group of selected values for a query summary: a display type, a repeater
 * type, a prefix, a label and the list of values. It builds a comma-separated ID string and a
 * readable "A, B or C" text from those values, and sorts groups by repeater type.
 */
using System;
using System.Collections;
using System.Web;

namespace MantisLib {
	[Serializable]
	public class QueryUpItem : IComparable {

		public QueryUpItem() {

		}

		/// <summary>
		/// Defaults to select_multi and RepeaterType.None. The first constructor leaves the
		/// repeater type at None.
		/// </summary>
		QueryUpDisplayType _type = QueryUpDisplayType.select_multi;
        public QueryUpDisplayType DisplayType
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
		RepeaterType _repeaterType = RepeaterType.None;
        public RepeaterType RepeaterType
        {
            get
            {
                return _repeaterType;
            }
            set
            {
                _repeaterType = value;
            }
        }
        /// <summary>
        /// Starts null. SelectedIDs, SelectedIDString and ValueString all throw until it is set.
        /// </summary>
        ArrayList _values = null;
        public ArrayList Values
        {
            get
            {
                return _values;
            }
            set
            {
                _values = value;
            }
        }

        /// <summary>
        /// Every element must be an ItemFieldBase, or the cast throws InvalidCastException.
        /// </summary>
        public int[] SelectedIDs {
            get {
                int[] ids = new int[ this.Values.Count ];
                for ( int i=0; i<this.Values.Count; ++i ) {
                    ids[i] = ((ItemFieldBase)Values[i]).ID;
                }
                return ids;
            }
        }

        /// <summary>
        /// Joins the IDs with commas and no spaces, for example "3,5,9". An empty list gives an
        /// empty string.
        /// </summary>
        public string SelectedIDString {
            get {
                string ret = string.Empty;
                for ( int i=0; i<this.Values.Count; ++i ) {
                    if ( ret.Length > 0 ) {
                        ret += ",";
                    }
                    ret += ((ItemFieldBase)Values[i]).ID.ToString();
                }
                ret = ret.Replace("  "," ");
                return ret;
            }
        }

        private string _label;
        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }
        private string _prefix;
        public string Prefix
        {
            get
            {
                return _prefix;
            }
            set
            {
                _prefix = value;
            }
        }

        private string[] _valuestrings;
        public string[] ValuesStrings
        {
            get
            {
                return _valuestrings;
            }
            set
            {
                _valuestrings = value;
            }
        }

        public string ValueString
        {
            get
            {
                return MakeStringFromArray(Values);
            }
        }

		/// <summary>
		/// Joins the labels with ", ", except that " or " goes before the last element when it is
		/// not a string. For example, items A, B and C give "A, B or C". ItemFieldBase entries
		/// contribute LabelHtml, and strings are added as they are.
		/// </summary>
		private string MakeStringFromArray(ArrayList vals)
		{
			string ret = string.Empty;
			for (int i =0;i<vals.Count;i++)
			{
				 if (ret.Length > 0) 
				{
					if (i == vals.Count - 1&&!(vals[i] is string))
					{
						ret += " or ";
					} else {
						ret += ", ";
					}
				}
				if ( vals[i] is ItemFieldBase )
				{
					ret += String.Format("{0}", ((ItemFieldBase)vals[i]).LabelHtml);
				}
				else if (vals[i] is string)
				{
					ret += String.Format("{0}",(string)vals[i]);
				}
			}
			// String.Replace works on non-overlapping pairs, so a run of three spaces becomes two,
			// not one.
			ret = ret.Replace("  "," ");
			return ret;
		}

		public QueryUpItem( QueryUpDisplayType type, string prefix, string label, ArrayList values) {
			_type = type;
			_label = label;
			_values = values;
			_prefix = prefix;
		}
		public QueryUpItem( RepeaterType rt, QueryUpDisplayType type, string prefix, string label, ArrayList values) {
			_type = type;
			_label = label;
			_values = values;
			_repeaterType = rt;
			_prefix = prefix;
		}

		/// <summary>
		/// Orders by the enum's underlying value only. A non-QueryUpItem argument throws
		/// InvalidCastException.
		/// </summary>
		public int CompareTo( object obj ) {
			return this.RepeaterType.CompareTo( ((QueryUpItem)obj).RepeaterType );
		}
	}
}
