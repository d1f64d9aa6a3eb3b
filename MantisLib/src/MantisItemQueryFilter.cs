/*
 * Holds the criteria of an item search and turns them into readable sentences. Most list criteria
 * are kept twice, as an ID array and a display-name array matched by index. The description
 * methods check the names in a fixed order, count how many produced text, and then append a date
 * clause. GetQueryDescription gives plain text and GetQueryDescriptionHtml gives encoded, bold
 * values, and its ref overload also fills a list of QueryUpItem entries built through
 * GetSelectedFields. GetQueryDescriptionForAdd takes criteria that have exactly one value, writes
 * them into the shared ItemForAdd item and describes that item, while ShallowCopy duplicates the
 * filter and shares its arrays.
 */
using System;
using System.Web;
using VaultLib;
using System.Collections;

namespace MantisLib
{
	#region Classes

	/// <summary>
	/// Callers set criteria through the accessors and then ask for a description, an item for
	/// adding, or a copy; no method here validates the criteria against each other.
	/// </summary>
	[Serializable]
	public sealed class MantisItemQueryFilter
	{
		/// <summary>
		/// Bit set choosing which date events the range applies to in the descriptions: 1 added, 2
		/// updated, 4 commented. With 0 the event words are empty, but the date range text still
		/// appears.
		/// </summary>
		private byte	_cbDateItemAreas			= 0;
		private bool	_bCaseSensitiveKeywords		= false;
		private bool	_bSearchItemsWithNoTags		= false;
		private string	_strKeywords				= null;

		/// <summary>
		/// Each ID array below pairs with the name array after it by index. GetSelectedFields and
		/// GetQueryDescriptionForAdd both take entry i of the IDs to match entry i of the names.
		/// </summary>
		private int[]   _nItemTypeIDs		= null;
		private string[]   _TypeStrings		= null;
		private int[]   _nItemStatusIDs		= null;
		private string[]   _StatusStrings		= null;
		private int[]   _nItemPriorityIDs	= null;
		private string[]   _PriorityStrings		= null;
		private int[]   _nAssigneeUIDs		= null;
		private string[]   _AssigneeStrings		= null;
		private int[]   _nResolverUIDs		= null;
		private string[]   _ResolverStrings		= null;
		private int[]   _nReporterUIDs		= null;
		private string[]   _ReporterStrings		= null;
		private int[]   _nTimeEstimateIDs	= null;
		private string[]   _TimeEstStrings		= null;
		private int[]   _nProjectIDs		= null;
		private string[]   _ProjectStrings		= null;
		private int[]   _nPlatformIDs		= null;
		private string[]   _PlatformStrings		= null;
		/// <summary>
		/// Single project ID exposed as ProjectLevelFilterID, kept apart from the Projects array;
		/// no description method reads it.
		/// </summary>
		private int		_nProjectID			= 0;
		private int[]   _nCategoryIDs		= null;
		private string[]   _CategoryStrings		= null;
		private int[]   _nMilestoneIDs		= null;
		private string[]   _MilestoneStrings		= null;
		private string	_strVersion			= null;
		private string	_strCustomLabel1	= null;
		private string	_strCustomLabel2	= null;
		/// <summary>
		/// Tag criteria as any-of and all-of lists, each turned into one string by
		/// MantisTagParser.ConvertToString when described.
		/// </summary>
		private string[]	_anyTags			= null;
		private string[]	_allTags			= null;
		private MantisItemQuerySort[] _miqsSorts		= null;

		/// <summary>
		/// Describes the item a user would add from this filter and fills ItemForAdd with the same
		/// values as a side effect. The milestone comes from the filter or from mileID with
		/// milename, and the custom titles fall back to Custom1 and Custom2 when empty. The text
		/// starts with "Item with " and the clauses follow in the order of the checks below.
		/// </summary>
		public string GetQueryDescriptionForAdd( int mileID, string milename, string strCustomTitle1, string strCustomTitle2)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder("Item with ");
			int nWords = 0;
			// Only a criterion with exactly one display name counts as a value for the new item.
			// With two or more names the criterion is left out of both the text and the item. The
			// ID array must be set whenever its name array has one entry, since element 0 of it is
			// read.
			if (_TypeStrings != null && _TypeStrings.Length == 1)
			{
				builder.Append(" Type: ");
				builder.Append(MakeStringFromArrayHtml(_TypeStrings));
				_itemForAdd.TypeID = Types[0];
				nWords++;
			}

			if (_PriorityStrings != null && _PriorityStrings.Length == 1)
			{
				builder.Append(" Priority: ");
				builder.Append(MakeStringFromArrayHtml(_PriorityStrings));
				_itemForAdd.PriorityID = Priorities[0];
				nWords++;
			}

			if (_ProjectStrings != null && _ProjectStrings.Length == 1)
			{
				builder.Append(" Project: ");
				builder.Append(MakeStringFromArrayHtml(_ProjectStrings));
				_itemForAdd.ProjectID = Projects[0];
				nWords++;
			}

			// Both tag blocks write Tags. When AllTags and AnyTags are both set, both appear in
			// the text, but the AnyTags string is written second and is the one left on the item.
			if (AllTags != null && AllTags.Length > 0)
			{
				builder.AppendFormat(" Tags: <b>{0}</b> ", System.Web.HttpUtility.HtmlEncode(MantisTagParser.ConvertToString(AllTags)));
				_itemForAdd.Tags = MantisTagParser.ConvertToString(AllTags);
				nWords ++;
			}
			if (AnyTags != null && AnyTags.Length > 0)
			{
				builder.AppendFormat(" Tags: <b>{0}</b> ", System.Web.HttpUtility.HtmlEncode(MantisTagParser.ConvertToString(AnyTags)));
				_itemForAdd.Tags = MantisTagParser.ConvertToString(AnyTags);
				nWords ++;
			}

			if (_AssigneeStrings != null && _AssigneeStrings.Length == 1)
			{
				builder.Append(" Assignee: ");
				builder.Append(MakeStringFromArrayHtml(_AssigneeStrings));
				_itemForAdd.AssigneeID = Assignees[0];
				nWords++;
			}

			if (_ResolverStrings != null && _ResolverStrings.Length == 1)
			{
				builder.Append(" Resolver: ");
				builder.Append(MakeStringFromArrayHtml(_ResolverStrings));
				_itemForAdd.ResolverID = Resolvers[0];
				nWords++;
			}

			if (_CategoryStrings != null && _CategoryStrings.Length == 1)
			{
				builder.Append(" Category: ");
				builder.Append(MakeStringFromArrayHtml(_CategoryStrings));
				_itemForAdd.CategoryID = Categories[0];
				nWords++;
			}

			if ( (_MilestoneStrings != null && _MilestoneStrings.Length == 1) || mileID >= 0)
			{
				string   milestone = string.Empty;
				// mileID wins only when the criterion is absent, empty or has several entries.
				// With exactly one milestone string, that milestone is used even if mileID is
				// also given.
				if ((_MilestoneStrings == null || _MilestoneStrings.Length != 1) && mileID >= 0){
					milestone = milename;
					_itemForAdd.MilestoneID = mileID;
					// In this branch the current item is also stored in ItemsForAddHash under the
					// milestone ID, replacing any earlier entry for the same ID.
					this.ItemsForAddHash[mileID] = _itemForAdd;
				}
				else{
					// The milestone name from the filter is encoded but not wrapped in bold,
					// unlike the MakeStringFromArrayHtml values. In the other branch milename is
					// appended as given.
					milestone = System.Web.HttpUtility.HtmlEncode(_MilestoneStrings[0]);
					_itemForAdd.MilestoneID = Milestones[0];
				}
				builder.Append(" Milestone: ");
				builder.Append(milestone);
				nWords++;
			}

			if (_PlatformStrings != null && _PlatformStrings.Length == 1)
			{
				builder.Append(" Platform: ");
				builder.Append(MakeStringFromArrayHtml(_PlatformStrings));
				_itemForAdd.PlatformID = Platforms[0];
				nWords++;
			}

			if (_strVersion != null && _strVersion.Length>0)
			{
				builder.AppendFormat(" in version <b>{0}</b>", System.Web.HttpUtility.HtmlEncode(_strVersion));
				_itemForAdd.Version = Version;
				nWords++;
			}

			if (_strCustomLabel1 != null && _strCustomLabel1.Length>0)
			{
				builder.AppendFormat(" with a {0} value of <b>{1}</b> ", !string.IsNullOrEmpty(strCustomTitle1) ? strCustomTitle1 : "Custom1", System.Web.HttpUtility.HtmlEncode(_strCustomLabel1));
				_itemForAdd.Custom1 = CustomLabel1;
				nWords++;
			}

			if (_strCustomLabel2 != null && _strCustomLabel2.Length>0)
			{
				builder.AppendFormat(" with a {0} value of <b>{1}</b> ", !string.IsNullOrEmpty(strCustomTitle2) ? strCustomTitle2 : "Custom2", HttpUtility.HtmlEncode(_strCustomLabel2));
				_itemForAdd.Custom2 = CustomLabel2;
				nWords++;
			}

			// With no usable criterion the method returns null rather than the bare prefix. The
			// item still keeps whatever fields earlier calls set, since nothing here resets it.
			if ( nWords == 0 )
				return null;

			// Replace makes one left-to-right pass over the text. "Item with " followed by " Type:
			// " becomes "Item with Type: ", while a run of three spaces only shrinks to two.
			return builder.ToString().Replace("  "," ");
		}


		/// <summary>
		/// Pairs ids[i] with labels[i] into ItemFieldBase objects in order. A null ids gives null
		/// and an empty ids gives an empty array. labels must be set and at least as long as ids.
		/// For ids {3, 7} and labels {"A", "B"} the result holds (3, "A") then (7, "B").
		/// </summary>
		public ItemFieldBase[] GetSelectedFields( int[] ids, string[] labels )
		{
			if ( ids != null ){
				ItemFieldBase[] fields = new ItemFieldBase[ids.Length];
				for ( int i=0;i<ids.Length;i++ ){
					ItemFieldBase field = new ItemFieldBase(ids[i],labels[i]);
					fields[i] = field;
				}
				return fields;
			}
			return null;
		}

		/// <summary>
		/// Builds a plain-text sentence from every criterion with at least one value, in this
		/// order: type, priority, project, keywords, any tags, all tags, status, assignee,
		/// reporter, resolver, category, milestone, platform, version, custom 1 and custom 2, then
		/// the date range. Values are joined by MakeStringFromArray without encoding. Custom titles
		/// fall back to Custom1 and Custom2 when empty.
		/// </summary>
		public string GetQueryDescription(string strCustomTitle1, string strCustomTitle2)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder("Items ");
			int nWords = 0;
			if (_TypeStrings != null && _TypeStrings.Length>0)
			{
				builder.AppendFormat(" of Type {0}", MakeStringFromArray(_TypeStrings));
				nWords ++;
			}


			if (_PriorityStrings != null && _PriorityStrings.Length>0)
			{
				builder.AppendFormat(" with priority {0}", MakeStringFromArray(_PriorityStrings));
				nWords ++;
			}

			if (_ProjectStrings != null && _ProjectStrings.Length>0)
			{
				builder.AppendFormat(" in project(s) {0}", MakeStringFromArray(_ProjectStrings));
				nWords ++;
			}
            // KeywordAreas bits map to area words: 1 Description, 2 Details, and either 4 or 8
            // Comment, joined by " or ". With the default 0x0F the text names all three areas. A
            // value with none of these bits leaves the area text empty, so the sentence ends in
            // "in the".
            if (!String.IsNullOrEmpty(Keywords))
			{
                nWords++;
				string areas = string.Empty;
				if ((KeywordAreas & 1) == 1)
				{
					if (areas.Length > 0)
						areas += " or ";
					areas += " Description ";
				}
				if ((KeywordAreas & 2) == 2)
				{
					if (areas.Length > 0)
						areas += " or ";
					areas += " Details ";
				}
				if ((KeywordAreas & 8) == 8 || (KeywordAreas & 4) == 4)
				{
					if (areas.Length > 0)
						areas += " or ";
					areas += " Comment ";
				}

				builder.AppendFormat(" containing keyword(s) {0} in the {1} ", Keywords, areas);
				nWords ++;
			}

			if (AnyTags != null && AnyTags.Length>0)
			{
				builder.AppendFormat(" with any of these tags: {0} ", MantisTagParser.ConvertToString(AnyTags));
				nWords ++;
			}

			if (AllTags != null && AllTags.Length>0)
			{
				builder.AppendFormat(" with all of these tags: {0} ", MantisTagParser.ConvertToString(AllTags));
				nWords ++;
			}

			if (_StatusStrings != null && _StatusStrings.Length>0)
			{
				builder.AppendFormat(" with a status of {0}", MakeStringFromArray(_StatusStrings));
				nWords ++;
			}

			if (_AssigneeStrings != null && _AssigneeStrings.Length>0)
			{
				builder.AppendFormat(" assigned to {0}", MakeStringFromArray(_AssigneeStrings));
				nWords ++;
			}

			if (_ReporterStrings != null && _ReporterStrings.Length>0)
			{
				builder.AppendFormat(" reported by {0}", MakeStringFromArray(_ReporterStrings));
				nWords ++;
			}

			if (_ResolverStrings != null && _ResolverStrings.Length>0)
			{
				builder.AppendFormat(" with resolver {0}", MakeStringFromArray(_ResolverStrings));
				nWords ++;
			}

			if (_CategoryStrings != null && _CategoryStrings.Length>0)
			{
				builder.AppendFormat(" in Category {0}", MakeStringFromArray(_CategoryStrings));
				nWords ++;
			}

			if (_MilestoneStrings != null && _MilestoneStrings.Length>0)
			{
				builder.AppendFormat(" in Milestone {0}", MakeStringFromArray(_MilestoneStrings));
				nWords ++;
			}

			if (_PlatformStrings != null && _PlatformStrings.Length>0)
			{
				builder.AppendFormat(" on Platforms {0}", MakeStringFromArray(_PlatformStrings));
				nWords ++;
			}

			if (!string.IsNullOrEmpty(_strVersion))
			{
				builder.AppendFormat(" in version {0} ", _strVersion);
				nWords ++;
			}

			if (!string.IsNullOrEmpty(_strCustomLabel1))
			{
				builder.AppendFormat(" with a {0} value of {1} ", !string.IsNullOrEmpty(strCustomTitle1) ? strCustomTitle1 : "Custom1", _strCustomLabel1);
				nWords ++;
			}

			if (!string.IsNullOrEmpty(_strCustomLabel2))
			{
				builder.AppendFormat(" with a {0} value of {1} ", !string.IsNullOrEmpty(strCustomTitle2) ? strCustomTitle2 : "Custom2", _strCustomLabel2);
				nWords ++;
			}

			// The builder is reset only when no criterion matched, and the date clause below is
			// still appended to "All items ". The date clause itself never adds to nWords.
			if (nWords == 0)
				builder = new System.Text.StringBuilder("All items ");

			string s = string.Empty;
			// With bits 1, 2 and 4 all set, s becomes " added , updated or commented ". With only
			// 1 and 2 it is " added or updated ", and with only 4 it is " commented ".
			if ((DateItemAreas & 1) == 1)
			{
				s += " added ";
			}
			if ((DateItemAreas & 2) == 2)
			{
				if (s.Length > 0)
				{
					if ((DateItemAreas & 4) == 4)
						s += ", ";
					else
						s += " or ";
				}
				s += " updated ";
			}
			if ((DateItemAreas & 4) == 4)
			{
				if (s.Length > 0)
					s += " or ";
				s += " commented ";
			}

			// The clause depends on which ends are empty according to MantisDate.IsEmptyDate. With
			// both ends set, "between" uses short dates. With one end set, "after" or "before"
			// uses the full default DateTime text. With neither set, nothing is added.
			if (!MantisDate.IsEmptyDate(_dtFrom) && !MantisDate.IsEmptyDate(_dtTo))
			{
				builder.AppendFormat(" {0} between {1} and {2} ", s, _dtFrom.ToShortDateString(), _dtTo.ToShortDateString());
			}
			else if (!MantisDate.IsEmptyDate(_dtFrom) && MantisDate.IsEmptyDate(_dtTo))
			{
				builder.AppendFormat(" {0} after {1} ", s, _dtFrom);
			}
			else if (MantisDate.IsEmptyDate(_dtFrom) && !MantisDate.IsEmptyDate(_dtTo))
			{
				builder.AppendFormat(" {0} before {1} ", s, _dtTo);
			}
			// Same single-pass space collapse as in GetQueryDescriptionForAdd, so the doubled
			// spaces left between clauses shrink to one.
			return builder.ToString().Replace("  "," ");
		}

		/// <summary>
		/// Gives the same clauses in the same order as GetQueryDescription. Each value is
		/// HTML-encoded and bold, either through MakeStringFromArrayHtml or inline, and the date
		/// range is wrapped in bold. Custom titles and the keyword area words go in without
		/// encoding.
		/// </summary>
		public string GetQueryDescriptionHtml(string strCustomTitle1, string strCustomTitle2)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder("Items ");
			int nWords = 0;
			if (_TypeStrings != null && _TypeStrings.Length>0)
			{
				builder.AppendFormat(" of Type {0}", MakeStringFromArrayHtml(_TypeStrings));
				nWords ++;
			}


			if (_PriorityStrings != null && _PriorityStrings.Length>0)
			{
				builder.AppendFormat(" with priority {0}", MakeStringFromArrayHtml(_PriorityStrings));
				nWords ++;
			}

			if (_ProjectStrings != null && _ProjectStrings.Length>0)
			{
				builder.AppendFormat(" in project(s) {0}", MakeStringFromArrayHtml(_ProjectStrings));
				nWords ++;
			}
            if (!String.IsNullOrEmpty(Keywords))
			{
                nWords++;
				string areas = string.Empty;
				if ((KeywordAreas & 1) == 1)
				{
					if (areas.Length > 0)
						areas += " or ";
					areas += " Description ";
				}
				if ((KeywordAreas & 2) == 2)
				{
					if (areas.Length > 0)
						areas += " or ";
					areas += " Details ";
				}
				if ((KeywordAreas & 8) == 8  || (KeywordAreas & 4) == 4)
				{
					if (areas.Length > 0)
						areas += " or ";
					areas += " Comment ";
				}

				builder.AppendFormat(" containing keyword(s) <b>{0}</b> in the {1} ", HttpUtility.HtmlEncode(Keywords), areas);
				nWords ++;
			}

			if (AnyTags != null && AnyTags.Length>0)
			{
				builder.AppendFormat(" with any of these tags: <b>{0}</b> ", HttpUtility.HtmlEncode(MantisTagParser.ConvertToString(AnyTags)));
				nWords ++;
			}

			if (AllTags != null && AllTags.Length>0)
			{
				builder.AppendFormat(" with all of these tags: <b>{0}</b> ", HttpUtility.HtmlEncode(MantisTagParser.ConvertToString(AllTags)));
				nWords ++;
			}

			if (_StatusStrings != null && _StatusStrings.Length>0)
			{
				builder.AppendFormat(" with a status of {0}", MakeStringFromArrayHtml(_StatusStrings));
				nWords ++;
			}

			if (_AssigneeStrings != null && _AssigneeStrings.Length>0)
			{
				builder.AppendFormat(" assigned to {0}", MakeStringFromArrayHtml(_AssigneeStrings));
				nWords ++;
			}

			if (_ReporterStrings != null && _ReporterStrings.Length>0)
			{
				builder.AppendFormat(" reported by {0}", MakeStringFromArrayHtml(_ReporterStrings));
				nWords ++;
			}

			if (_ResolverStrings != null && _ResolverStrings.Length>0)
			{
				builder.AppendFormat(" with resolver {0}", MakeStringFromArrayHtml(_ResolverStrings));
				nWords ++;
			}

			if (_CategoryStrings != null && _CategoryStrings.Length>0)
			{
				builder.AppendFormat(" in Category {0}", MakeStringFromArrayHtml(_CategoryStrings));
				nWords ++;
			}

			if (_MilestoneStrings != null && _MilestoneStrings.Length>0)
			{
				builder.AppendFormat(" in Milestone {0}", MakeStringFromArrayHtml(_MilestoneStrings));
				nWords ++;
			}

			if (_PlatformStrings != null && _PlatformStrings.Length>0)
			{
				builder.AppendFormat(" on Platforms {0}", MakeStringFromArrayHtml(_PlatformStrings));
				nWords ++;
			}

			if (!string.IsNullOrEmpty(_strVersion))
			{
				builder.AppendFormat(" in version <b>{0}</b> ", HttpUtility.HtmlEncode(_strVersion));
				nWords ++;
			}

			if (!string.IsNullOrEmpty(_strCustomLabel1))
			{
				builder.AppendFormat(" with a {0} value of <b>{1}</b> ", !string.IsNullOrEmpty(strCustomTitle1) ? strCustomTitle1 : "Custom1", HttpUtility.HtmlEncode(_strCustomLabel1));
				nWords ++;
			}

			if (!string.IsNullOrEmpty(_strCustomLabel2))
			{
				builder.AppendFormat(" with a {0} value of <b>{1}</b> ", !string.IsNullOrEmpty(strCustomTitle2) ? strCustomTitle2 : "Custom2", HttpUtility.HtmlEncode(_strCustomLabel2));
				nWords ++;
			}

			if ( nWords == 0 )
				builder = new System.Text.StringBuilder("All items ");

			string s = string.Empty;
			if ((DateItemAreas & 1) == 1)
			{
				s += " added ";
			}
			if ((DateItemAreas & 2) == 2)
			{
				if (s.Length > 0)
				{
					if ((DateItemAreas & 4) == 4)
						s += ", ";
					else
						s += " or ";
				}
				s += " updated ";
			}
			if ((DateItemAreas & 4) == 4)
			{
				if (s.Length > 0)
					s += " or ";
				s += " commented ";
			}

			if (!MantisDate.IsEmptyDate(_dtFrom) && !MantisDate.IsEmptyDate(_dtTo))
			{
				builder.AppendFormat(" {0} <b>between {1} and {2}</b> ", s, _dtFrom.ToShortDateString(), _dtTo.ToShortDateString());
			}
			else if (!MantisDate.IsEmptyDate(_dtFrom) && MantisDate.IsEmptyDate(_dtTo))
			{
				builder.AppendFormat(" {0} <b>after {1}</b> ", s, _dtFrom);
			}
			else if (MantisDate.IsEmptyDate(_dtFrom) && !MantisDate.IsEmptyDate(_dtTo))
			{
				builder.AppendFormat(" {0} <b>before {1}</b> ", s, _dtTo);
			}
			return builder.ToString().Replace("  "," ");
		}
		/// <summary>
		/// Produces the same HTML text as the two-argument overload and also builds q with one
		/// QueryUpItem for each clause, in text order. List criteria become select_multi entries
		/// from GetSelectedFields, so each ID array must be set whenever its name array has
		/// entries. Keyword, tag, version and custom values become text entries holding one string.
		/// </summary>
		public string GetQueryDescriptionHtml(string strCustomTitle1, string strCustomTitle2, ref ArrayList q)
		{
			// q is always replaced with a new list, so entries a caller passed in are dropped. For
			// a filter with no criteria and no dates, q comes back empty.
			q = new ArrayList();
			System.Text.StringBuilder builder = new System.Text.StringBuilder("Items ");
			int nWords = 0;
			if (_TypeStrings != null && _TypeStrings.Length>0)
			{
				builder.AppendFormat(" of Type {0}", MakeStringFromArrayHtml(_TypeStrings));
				q.Add( new QueryUpItem(RepeaterType.Type,QueryUpDisplayType.select_multi, "of Type", "Type",  new ArrayList( GetSelectedFields(_nItemTypeIDs,_TypeStrings))  ));
				nWords ++;
			}


			if (_PriorityStrings != null && _PriorityStrings.Length>0)
			{
				builder.AppendFormat(" with priority {0}", MakeStringFromArrayHtml(_PriorityStrings));
				q.Add( new QueryUpItem(RepeaterType.Priority,QueryUpDisplayType.select_multi, "with Priority", "Priority",  new ArrayList( GetSelectedFields(_nItemPriorityIDs,_PriorityStrings))  ));
				nWords ++;
			}

			if (_ProjectStrings != null && _ProjectStrings.Length>0)
			{
				builder.AppendFormat(" in project(s) {0}", MakeStringFromArrayHtml(_ProjectStrings));
				q.Add( new QueryUpItem(RepeaterType.Project,QueryUpDisplayType.select_multi, "in Project(s)", "Project", new ArrayList( GetSelectedFields(_nProjectIDs,_ProjectStrings))  ));
				nWords ++;
			}
            if (!String.IsNullOrEmpty(Keywords))
			{
                nWords++;
				string areas = string.Empty;
				if ((KeywordAreas & 1) == 1)
				{
					if (areas.Length > 0)
						areas += " or ";
					areas += " Description ";
				}
				if ((KeywordAreas & 2) == 2)
				{
					if (areas.Length > 0)
						areas += " or ";
					areas += " Details ";
				}
				if ((KeywordAreas & 8) == 8 || (KeywordAreas & 4) == 4)
				{
					if (areas.Length > 0)
						areas += " or ";
					areas += " Comment ";
				}

				builder.AppendFormat(" containing keyword(s) <b>{0}</b> in the {1} ", HttpUtility.HtmlEncode(Keywords), areas);
				// The label embeds the same area words as the text, and the entry holds the raw
				// keywords rather than the encoded form shown in bold.
				q.Add( new QueryUpItem(RepeaterType.Keyword,QueryUpDisplayType.text, string.Format("with keyword(s) in the {0}: ", areas), "Keywords", new ArrayList( new string[]{Keywords} ) ));
				nWords ++;
			}

			if (AnyTags != null && AnyTags.Length>0)
			{
				builder.AppendFormat(" with any of these tags: <b>{0}</b> ", HttpUtility.HtmlEncode(MantisTagParser.ConvertToString(AnyTags)));
				// Tag entries hold the single string from MantisTagParser.ConvertToString, not one
				// value per tag.
				q.Add( new QueryUpItem(RepeaterType.AnyTags,QueryUpDisplayType.text, "with any of these tags: ", "AnyTags", new ArrayList( new string[]{MantisTagParser.ConvertToString(AnyTags)} ) ));
				nWords ++;
			}

			if (AllTags != null && AllTags.Length>0)
			{
				builder.AppendFormat(" with all of these tags: <b>{0}</b> ", HttpUtility.HtmlEncode(MantisTagParser.ConvertToString(AllTags)));
				q.Add( new QueryUpItem(RepeaterType.AllTags,QueryUpDisplayType.text, "with all of these tags: ", "All Tags", new ArrayList( new string[]{MantisTagParser.ConvertToString(AllTags)} ) ));
				nWords ++;
			}

			if (_StatusStrings != null && _StatusStrings.Length>0)
			{
				builder.AppendFormat(" with a status of {0}", MakeStringFromArrayHtml(_StatusStrings));
				q.Add( new QueryUpItem(RepeaterType.Status,QueryUpDisplayType.select_multi, "with Statuses ", "Status",  new ArrayList( GetSelectedFields(_nItemStatusIDs,_StatusStrings))  ));
				nWords ++;
			}

			if (_AssigneeStrings != null && _AssigneeStrings.Length>0)
			{
				builder.AppendFormat(" assigned to {0}", MakeStringFromArrayHtml(_AssigneeStrings));
				q.Add( new QueryUpItem(RepeaterType.Assignee,QueryUpDisplayType.select_multi, "assigned to ", "Assignee",  new ArrayList( GetSelectedFields(_nAssigneeUIDs,_AssigneeStrings))  ));
				nWords ++;
			}

			if (_ReporterStrings != null && _ReporterStrings.Length>0)
			{
				builder.AppendFormat(" reported by {0}", MakeStringFromArrayHtml(_ReporterStrings));
				q.Add( new QueryUpItem(RepeaterType.Reporter,QueryUpDisplayType.select_multi, "reported by ", "Reporter", new ArrayList( GetSelectedFields(_nReporterUIDs,_ReporterStrings))  ));
				nWords ++;
			}

			if (_ResolverStrings != null && _ResolverStrings.Length>0)
			{
				builder.AppendFormat(" with resolver {0}", MakeStringFromArrayHtml(_ResolverStrings));
				q.Add( new QueryUpItem(RepeaterType.Resolver,QueryUpDisplayType.select_multi, "with resolver ", "Resolver", new ArrayList( GetSelectedFields(_nResolverUIDs,_ResolverStrings))  ));
				nWords ++;
			}

			if (_CategoryStrings != null && _CategoryStrings.Length>0)
			{
				builder.AppendFormat(" in Category {0}", MakeStringFromArrayHtml(_CategoryStrings));
				q.Add( new QueryUpItem(RepeaterType.Category,QueryUpDisplayType.select_multi, "in Categories ", "Category", new ArrayList( GetSelectedFields(_nCategoryIDs,_CategoryStrings))  ));
				nWords ++;
			}

			if (_MilestoneStrings != null && _MilestoneStrings.Length>0)
			{
				builder.AppendFormat(" in Milestone {0}", MakeStringFromArrayHtml(_MilestoneStrings));
				q.Add( new QueryUpItem(RepeaterType.Milestone,QueryUpDisplayType.select_multi, "in Milestones", "Milestone", new ArrayList( GetSelectedFields(_nMilestoneIDs,_MilestoneStrings))  ));
				nWords ++;
			}

			if (_PlatformStrings != null && _PlatformStrings.Length>0)
			{
				builder.AppendFormat(" on Platforms {0}", MakeStringFromArrayHtml(_PlatformStrings));
				q.Add( new QueryUpItem(RepeaterType.Platform,QueryUpDisplayType.select_multi, "on Platforms ", "Platform", new ArrayList( GetSelectedFields(_nPlatformIDs,_PlatformStrings))  ));
				nWords ++;
			}

			if (!string.IsNullOrEmpty(_strVersion))
			{
				builder.AppendFormat(" in version <b>{0}</b> ", HttpUtility.HtmlEncode(_strVersion));
				// The version entry holds the HTML-encoded string, while the keyword, tag and
				// custom entries hold raw strings.
				q.Add( new QueryUpItem(RepeaterType.Version,QueryUpDisplayType.text, "in Version", "Version",  new ArrayList( new string[]{HttpUtility.HtmlEncode(_strVersion)} ) ));
				nWords ++;
			}

			if (!string.IsNullOrEmpty(_strCustomLabel1))
			{
				builder.AppendFormat(" with a {0} value of <b>{1}</b> ", !string.IsNullOrEmpty(strCustomTitle1) ? strCustomTitle1 : "Custom1", HttpUtility.HtmlEncode(_strCustomLabel1));
				q.Add( new QueryUpItem(RepeaterType.Custom1,QueryUpDisplayType.text, String.Format("with a {0} value of",(!string.IsNullOrEmpty(strCustomTitle1) ? strCustomTitle1 : "Custom1")), "Custom1",  new ArrayList( new string[]{_strCustomLabel1} ) ));
				nWords ++;
			}

			if (!string.IsNullOrEmpty(_strCustomLabel2))
			{
				builder.AppendFormat(" with a {0} value of <b>{1}</b> ", !string.IsNullOrEmpty(strCustomTitle2) ? strCustomTitle2 : "Custom2", HttpUtility.HtmlEncode(_strCustomLabel2));
				q.Add( new QueryUpItem(RepeaterType.Custom2,QueryUpDisplayType.text, String.Format("with a {0} value of ",(!string.IsNullOrEmpty(strCustomTitle2) ? strCustomTitle2 : "Custom2")), "Custom2",  new ArrayList( new string[]{_strCustomLabel2} ) ));
				nWords ++;
			}

			if ( nWords == 0 )
				builder = new System.Text.StringBuilder("All items ");

            // These event words have no trailing spaces, unlike the other two methods, and s also
            // starts the labels of the date entries. With only bit 1 set, the from label reads "
            // added between ".
            string s = string.Empty;
			if ((DateItemAreas & 1) == 1)
			{
				s += " added";
			}

			if ((DateItemAreas & 2) == 2)
			{
				if (s.Length > 0)
				{
					if ((DateItemAreas & 4) == 4)
						s += ", ";
					else
						s += " or ";
				}
				s += " updated";
			}
			if ((DateItemAreas & 4) == 4)
			{
				if (s.Length > 0)
					s += " or ";
				s += " commented";
			}

			if (!MantisDate.IsEmptyDate(_dtFrom) && !MantisDate.IsEmptyDate(_dtTo))
			{
				builder.AppendFormat(" {0} <b>between {1} and {2}</b> ", s, _dtFrom.ToShortDateString(), _dtTo.ToShortDateString());
				// With both dates the DateTo entry is added before DateFrom, the reverse of the
				// text order. Entries use the dd-MMM-yyyy format, while the text shows short
				// dates.
				q.Add( new QueryUpItem(RepeaterType.DateTo, QueryUpDisplayType.date, " and ", "to", new ArrayList( new string[]{_dtTo.ToString("dd-MMM-yyyy")} ) ));
				q.Add( new QueryUpItem(RepeaterType.DateFrom, QueryUpDisplayType.date, s + " between ", "from", new ArrayList( new string[]{_dtFrom.ToString("dd-MMM-yyyy")} ) ));
			}
			else if (!MantisDate.IsEmptyDate(_dtFrom) && MantisDate.IsEmptyDate(_dtTo))
			{
				builder.AppendFormat(" {0} <b>after {1}</b> ", s, _dtFrom);
				q.Add( new QueryUpItem(RepeaterType.DateFrom, QueryUpDisplayType.date, s + " after ", "after", new ArrayList( new string[]{_dtFrom.ToString("dd-MMM-yyyy")} ) ));
			}
			else if (MantisDate.IsEmptyDate(_dtFrom) && !MantisDate.IsEmptyDate(_dtTo))
			{
				builder.AppendFormat(" {0} <b>before {1}</b> ", s, _dtTo);
				q.Add( new QueryUpItem(RepeaterType.DateTo, QueryUpDisplayType.date, s + " before ", "before", new ArrayList( new string[]{_dtTo.ToString("dd-MMM-yyyy")} ) ));
			}
			return builder.ToString().Replace("  "," ");
		}
        
		/// <summary>
		/// The row limit and time bounds start at -1. ShallowCopy carries them over, but the
		/// description methods never read them.
		/// </summary>
		private int		_nRowLimit					= -1;
		/// <summary>
		/// Both ends start as MantisDate.EmptyDate(), and the description methods test them with
		/// IsEmptyDate to decide whether a bound exists.
		/// </summary>
		private DateTime	_dtFrom						= MantisDate.EmptyDate();
		private DateTime	_dtTo						= MantisDate.EmptyDate();
		private int		_nTimeEstMinFrom			= -1;
		private int		_nTimeEstMinTo				= -1;

		private int		_nTimeRemainMinFrom			= -1;
		private int		_nTimeRemainMinTo			= -1;


		private bool	_bAllInclusiveKeywords		= true;
		/// <summary>
		/// The default 0x0F sets all four keyword area bits, so a filter made with the
		/// parameterless constructor names Description, Details and Comment when keywords are set.
		/// </summary>
		private byte	_cbKeywordSearchAreas		= 0x0F;
		private AccessType	_atItemAccessType			= AccessType.Undefined;
		private string   _strQueryDescription		= string.Empty;

		/// <summary>
		/// Map from milestone ID to item, filled by GetQueryDescriptionForAdd only when a mileID of
		/// 0 or more is used.
		/// </summary>
		private Hashtable ItemsForAddHash			= new Hashtable();
		/// <summary>
		/// Shared item that GetQueryDescriptionForAdd writes into. Nothing here resets it, so
		/// values from an earlier call remain unless overwritten. It is exposed as ItemForAdd.
		/// </summary>
		private MantisItem		_itemForAdd				= new MantisItem();

		private Hashtable			_queryHash				= new Hashtable();
		

		public MantisItemQueryFilter()
		{
		}

		/// <summary>
		/// The areas argument replaces the 0x0F default, so passing 0 leaves keyword descriptions
		/// with no area words.
		/// </summary>
		public MantisItemQueryFilter(string strKeywords, byte cbKeywordAreas, int[] nProjectIDs)
		{
			_strKeywords = strKeywords;
			_cbKeywordSearchAreas = cbKeywordAreas;
			_nProjectIDs = nProjectIDs;
		}
		/// <summary>
		/// Wraps the single project ID into a one-element Projects array. ProjectLevelFilterID is
		/// left at 0.
		/// </summary>
		public MantisItemQueryFilter(string strKeywords, byte cbKeywordAreas, int nProjectID)
		{
			_strKeywords = strKeywords;
			_cbKeywordSearchAreas = cbKeywordAreas;
			_nProjectIDs = new int[]{nProjectID};
		}

		private MantisItemQueryFilter(MantisItemQueryFilter qf)
		{
		}

		/// <summary>
		/// Returns a new filter with the criteria fields assigned one by one. Arrays are shared by
		/// reference: changing an element through either filter shows in both, while assigning a
		/// new array to one leaves the other alone. ItemForAdd, Sorts, ItemAccessType,
		/// TimeEstimates and TimeEstStrings are not assigned and keep the values of a new filter.
		/// </summary>
		public MantisItemQueryFilter ShallowCopy()
		{
			MantisItemQueryFilter ret = new MantisItemQueryFilter();
			ret._cbDateItemAreas = _cbDateItemAreas;
			ret._dtFrom = _dtFrom;
			ret._dtTo = _dtTo;
			ret._nTimeEstMinFrom = _nTimeEstMinFrom;
			ret._nTimeEstMinTo = _nTimeEstMinTo;
			ret._nTimeRemainMinFrom = _nTimeRemainMinFrom;
			ret._nTimeRemainMinTo = _nTimeRemainMinTo;
			ret._nRowLimit = _nRowLimit;
            ret._bCaseSensitiveKeywords = _bCaseSensitiveKeywords;
            ret._bAllInclusiveKeywords = _bAllInclusiveKeywords;
			ret._bSearchItemsWithNoTags = _bSearchItemsWithNoTags;
			ret._strKeywords = _strKeywords;
			ret._cbKeywordSearchAreas = _cbKeywordSearchAreas;
			ret._nItemTypeIDs = _nItemTypeIDs;
			ret._nItemStatusIDs = _nItemStatusIDs;
			ret._nItemPriorityIDs = _nItemPriorityIDs;
			ret._nAssigneeUIDs = _nAssigneeUIDs;
			ret._nResolverUIDs = _nResolverUIDs;
			ret._nReporterUIDs = _nReporterUIDs;
			ret._nProjectIDs = _nProjectIDs;
			ret._nPlatformIDs = _nPlatformIDs;
			ret._nProjectID = _nProjectID;
			ret._nCategoryIDs = _nCategoryIDs;
			ret._nMilestoneIDs = _nMilestoneIDs;
			ret._strVersion = _strVersion;
			ret._strCustomLabel1 = _strCustomLabel1;
			ret._strCustomLabel2 = _strCustomLabel2;
			ret._anyTags = _anyTags;
			ret._allTags = _allTags;

			ret._AssigneeStrings = _AssigneeStrings;
			ret._CategoryStrings = _CategoryStrings;
			ret._MilestoneStrings = _MilestoneStrings;
			ret._PlatformStrings = _PlatformStrings;
			// Some name arrays go through the public setters instead of the fields. Those setters
			// only assign the field, so the result is the same.
			ret.PriorityStrings = _PriorityStrings;
			ret.ProjectStrings = _ProjectStrings;
			ret.ReporterStrings = _ReporterStrings;
			ret.ResolverStrings = _ResolverStrings;
			ret.StatusStrings = _StatusStrings;
			ret._TypeStrings = _TypeStrings;
			
			return ret;
		}

		#region Accessors
		/// <summary>
		/// The description methods read bit 1 as added, 2 as updated and 4 as commented. Other bits
		/// have no effect on the text.
		/// </summary>
		public byte DateItemAreas
		{
			get
			{
				return _cbDateItemAreas;
			}
			set
			{
				_cbDateItemAreas = value;
			}
		}

		public int RowLimit
		{
			get { return _nRowLimit; }
			set {_nRowLimit = value; }
		}

		public bool CaseSensitiveKeywords
		{
			get{ return _bCaseSensitiveKeywords; }
			set{ _bCaseSensitiveKeywords = value; }
		}
		public bool AllInclusiveKeywords
		{
			get{ return _bAllInclusiveKeywords;}
			set{ _bAllInclusiveKeywords = value;}
		}
		public bool SearchItemsWithNoTags
		{
			get{ return _bSearchItemsWithNoTags;}
			set{ _bSearchItemsWithNoTags = value;}
		}

		public DateTime DateFrom
		{
			get { return _dtFrom; }
			set{_dtFrom = value; }
		}
		public DateTime DateTo
		{
			get { return _dtTo; }
			set{ _dtTo = value; }
		}
                                    

		public int TimeEstimateMinFrom
		{
			get { return _nTimeEstMinFrom; }
			set{ _nTimeEstMinFrom = value; }
		}

		public int TimeEstimateMinTo 
		{
			get { return _nTimeEstMinTo; }
			set{ _nTimeEstMinTo = value; }
		}

		public string Keywords
		{
			get {return _strKeywords; }
			set { _strKeywords = value;}
		}
		/// <summary>
		/// Bits read by the description methods: 1 Description, 2 Details, 4 or 8 Comment.
		/// </summary>
		public byte KeywordAreas
		{
			get {return _cbKeywordSearchAreas; }
			set { _cbKeywordSearchAreas = value;}
		}

		/// <summary>
		/// GetQueryDescriptionForAdd reads element 0 of Types, Priorities, Projects, Assignees,
		/// Resolvers, Categories, Milestones and Platforms whenever the matching name array has
		/// exactly one entry.
		/// </summary>
		public int[] Types 
		{
			get{return _nItemTypeIDs;}
			set{_nItemTypeIDs = value;}
		}
		public int[] Statuses 
		{
			get{return _nItemStatusIDs;}
			set{_nItemStatusIDs = value;}
		}
		public int[] Priorities 
		{
			get{return _nItemPriorityIDs;}
			set{_nItemPriorityIDs = value;}
		}
		public int[] Assignees
		{
			get{return _nAssigneeUIDs;}
			set{_nAssigneeUIDs = value;}
		}
		public int[] Resolvers 
		{
			get{return _nResolverUIDs;}
			set{_nResolverUIDs = value;}
		}
		public int[] Reporters 
		{
			get{return _nReporterUIDs;}
			set{_nReporterUIDs = value;}
		}
		public int[] TimeEstimates
		{
			get{return _nTimeEstimateIDs;}
            set { _nTimeEstimateIDs = value; }
		}
		public int[] Projects
		{
			get{return _nProjectIDs;}
            set { _nProjectIDs = value; }
		}
		public int[] Platforms
		{
			get{return _nPlatformIDs;}
			set{_nPlatformIDs = value;}
		}


		/// <summary>
		/// Display names that match the ID arrays by index. These names, not the IDs, decide which
		/// clauses appear in the descriptions.
		/// </summary>
		public string[] TypeStrings
		{
			get{return _TypeStrings;}
			set{_TypeStrings = value;}
		}
		public string[] StatusStrings
		{
			get{return _StatusStrings;}
			set{_StatusStrings = value;}
		}
		public string[] PriorityStrings
		{
			get{return _PriorityStrings;}
			set{_PriorityStrings = value;}
		}
		public string[] AssigneeStrings
		{
			get{return _AssigneeStrings;}
			set{_AssigneeStrings = value;}
		}
		public string[] ResolverStrings
		{
			get{return _ResolverStrings;}
			set{_ResolverStrings = value;}
		}
		public string[] ReporterStrings
		{
			get{return _ReporterStrings;}
			set{_ReporterStrings = value;}
		}
		public string[] TimeEstStrings
		{
			get{return _TimeEstStrings;}
            set { _TimeEstStrings = value; }
		}
		public string[] ProjectStrings
		{
			get{return _ProjectStrings;}
            set { _ProjectStrings = value; }
		}
		public string[] PlatformStrings
		{
			get{return _PlatformStrings;}
			set{_PlatformStrings = value;}
		}
		/// <summary>
		/// An empty or null Version, CustomLabel1 or CustomLabel2 leaves its clause out of every
		/// description.
		/// </summary>
		public string Version
		{
			get{return _strVersion;}
			set{_strVersion = value;}
		}
		public string CustomLabel1
		{
			get{return _strCustomLabel1;}
			set{_strCustomLabel1 = value;}
		}
		public string CustomLabel2
		{
			get{return _strCustomLabel2;}
			set{_strCustomLabel2 = value;}
		}	
		public AccessType ItemAccessType
		{
			get{return _atItemAccessType;}
			set{_atItemAccessType = value;}
		}
	
		/// <summary>
		/// Set to null or an empty array to leave the tag clause out.
		/// </summary>
		public string[] AnyTags
		{
			get{return _anyTags;}
			set{_anyTags = value;}
		}
		public string[] AllTags
		{
			get{return _allTags;}
			set{_allTags = value;}
		}

		/// <summary>
		/// Backs _nProjectID, which is separate from Projects and is set by ShallowCopy but not by
		/// the constructors.
		/// </summary>
		public int ProjectLevelFilterID
		{
			get{return _nProjectID;}
			set{_nProjectID = value;}
		}
		public int[] Categories
		{
			get{return _nCategoryIDs;}
			set{_nCategoryIDs = value;}
		}
		public int[] Milestones
		{
			get{return _nMilestoneIDs;}
			set{_nMilestoneIDs = value;}
		}
		public string[] CategoryStrings
		{
			get{return _CategoryStrings;}
			set{_CategoryStrings = value;}
		}
		public string[] MilestoneStrings
		{
			get{return _MilestoneStrings;}
			set{_MilestoneStrings = value;}
		}
		public MantisItemQuerySort[] Sorts
		{
			get { return _miqsSorts; }
			set { _miqsSorts = value; }
		}
		/// <summary>
		/// Assigning a new item here changes the object that later GetQueryDescriptionForAdd calls
		/// write into.
		/// </summary>
		public MantisItem ItemForAdd
		{
			get{ return _itemForAdd;}
			set{_itemForAdd = value;}
		}
		#endregion
		#region Utilities
		/// <summary>
		/// Joins values with ", " and puts " or " before the last one: {"A", "B", "C"} gives "A, B
		/// or C". An empty array gives an empty string. The separator check uses the builder
		/// length, so if the first value is empty, {"", "B"} gives just "B".
		/// </summary>
		private string MakeStringFromArray(string[] vals)
		{
			System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
			for (int i=0; i<vals.Length; i++)
			{
				if (strBuild.Length > 0)
				{
					if (i < vals.Length - 1)
						strBuild.Append(", ");
					else
						strBuild.Append(" or ");
				}
				strBuild.AppendFormat( "{0}", vals[i]);
			}
			return strBuild.ToString();
		}
		/// <summary>
		/// Same joining as MakeStringFromArray, but each value is HTML-encoded and wrapped in bold,
		/// so {"A", "B"} gives "&lt;b&gt;A&lt;/b&gt; or &lt;b&gt;B&lt;/b&gt;".
		/// </summary>
		private string MakeStringFromArrayHtml(string[] vals)
		{
			System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
			for (int i=0; i<vals.Length; i++)
			{
				if (strBuild.Length > 0)
				{
					if (i < vals.Length - 1)
						strBuild.Append(", ");
					else
						strBuild.Append(" or ");
				}
				strBuild.AppendFormat( "<b>{0}</b>", HttpUtility.HtmlEncode(vals[i]));
			}
			return strBuild.ToString();
		}

		#endregion
	}

	#endregion


}
