/*
 * Defines one comparer that orders item records by a named column, plus a family of ArrayList
 * subclasses that each accept one element type. Each collection stores its elements in the base
 * ArrayList as object, so its typed Add and Remove forward to the base, and its typed indexer
 * casts the stored object back on read. A few collections add extra helpers: lookup by ID
 * (MantisPriorityColl and MantisItemExpandedColl), removal by ID (MantisItemExpandedColl and
 * PermissionGroupUserColl), construction from an array or ArrayList, or a stored project ID.
 * MantisItemComparer needs the column key before Compare is called, given either through the
 * two-argument constructor or by setting _st directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MantisLib
{
	#region IComparers
	/// <summary>
	/// Compares by the column named in _st. Most cases cast both arguments to MantisItemExpanded,
	/// but "date_time" casts them to DateTime, so the arguments must match the chosen key or the
	/// cast throws InvalidCastException.
	/// </summary>
	public class MantisItemComparer : IComparer
	{
		/// <summary>
		/// When true, each case swaps its operands, which turns ascending order into descending.
		/// </summary>
		public bool _bReverse;
		/// <summary>
		/// Column key that selects the switch case. It must match a case label exactly, including
		/// spaces and capitals, and it defaults to "ID".
		/// </summary>
		public string _st = "ID";

		/// <summary>
		/// With no arguments the comparer sorts ascending by ID.
		/// </summary>
		public MantisItemComparer()
		{
		}

		public MantisItemComparer(string st, bool reverse)
		{
			_st = st;
			_bReverse = reverse;
		}

		#region IComparer Members

		/// <summary>
		/// Returns negative, zero or positive as x sorts before, with or after y. Example: with _st
		/// "ID" and IDs 5 and 9, the ascending case returns 5.CompareTo(9), which is below zero;
		/// with _bReverse set it returns 9.CompareTo(5), so 9 comes first.
		/// </summary>
		public int Compare(object x, object y)
		{
			switch (_st)
			{
				case "date_time":
					if (!_bReverse)
						return ((DateTime)x).CompareTo((DateTime)y);
					else
						return ((DateTime)y).CompareTo((DateTime)x);
				// Compares the enum's integer values, so in ascending order Public (1) sorts
				// before Private (2).
				case "Access Type":
					if (_bReverse)
						return ((int)((MantisItemExpanded)y).ItemAccessType).CompareTo((int)((MantisItemExpanded)x).ItemAccessType);
					else
						return ((int)((MantisItemExpanded)x).ItemAccessType).CompareTo((int)((MantisItemExpanded)y).ItemAccessType);
				case "Assignee":
					if (_bReverse)
						return ((MantisItemExpanded)y).Assignee.CompareTo(((MantisItemExpanded)x).Assignee);
					else
						return ((MantisItemExpanded)x).Assignee.CompareTo(((MantisItemExpanded)y).Assignee);
				case "Resolver":
					if (_bReverse)
						return ((MantisItemExpanded)y).Resolver.CompareTo(((MantisItemExpanded)x).Resolver);
					else
						return ((MantisItemExpanded)x).Resolver.CompareTo(((MantisItemExpanded)y).Resolver);
				case "Category":
					if (_bReverse)
						return ((MantisItemExpanded)y).Category.CompareTo(((MantisItemExpanded)x).Category);
					else
						return ((MantisItemExpanded)x).Category.CompareTo(((MantisItemExpanded)y).Category);
				case "Date Created":
					if (_bReverse)
						return ((MantisItemExpanded)y).Created.CompareTo(((MantisItemExpanded)x).Created);
					else
						return ((MantisItemExpanded)x).Created.CompareTo(((MantisItemExpanded)y).Created);
				case "Date Modified":
					if (_bReverse)
						return ((MantisItemExpanded)y).LastModified.CompareTo(((MantisItemExpanded)x).LastModified);
					else
						return ((MantisItemExpanded)x).LastModified.CompareTo(((MantisItemExpanded)y).LastModified);
				case "Modified By":
					if (_bReverse)
						return ((MantisItemExpanded)y).LastModifiedUser.CompareTo(((MantisItemExpanded)x).LastModifiedUser);
					else
						return ((MantisItemExpanded)x).LastModifiedUser.CompareTo(((MantisItemExpanded)y).LastModifiedUser);
				case "Last Commented By":
					if (_bReverse)
						return ((MantisItemExpanded)y).LastCommentedUser.CompareTo(((MantisItemExpanded)x).LastCommentedUser);
					else
						return ((MantisItemExpanded)x).LastCommentedUser.CompareTo(((MantisItemExpanded)y).LastCommentedUser);
				case "Last Commented":
					if (_bReverse)
						return ((MantisItemExpanded)y).LastCommented.CompareTo(((MantisItemExpanded)x).LastCommented);
					else
						return ((MantisItemExpanded)x).LastCommented.CompareTo(((MantisItemExpanded)y).LastCommented);
				case "Description":
					if (_bReverse)
						return ((MantisItemExpanded)y).Description.CompareTo(((MantisItemExpanded)x).Description);
					else
						return ((MantisItemExpanded)x).Description.CompareTo(((MantisItemExpanded)y).Description);
				case "ID":
					if (_bReverse)
						return ((MantisItemExpanded)y).ID.CompareTo(((MantisItemExpanded)x).ID);
					else
						return ((MantisItemExpanded)x).ID.CompareTo(((MantisItemExpanded)y).ID);
				// Orders by MilestoneDate first and falls back to the Milestone name only when the
				// dates compare equal. Reversing applies to both keys; for example, two equal
				// dates with names "A" and "B" give "A" first ascending and "B" first reversed.
				case "Milestone":
					if (_bReverse)
					{
						//Sorted by Date before name
						if (((MantisItemExpanded)y).MilestoneDate.CompareTo(((MantisItemExpanded)x).MilestoneDate) == 0)
							return ((MantisItemExpanded)y).Milestone.CompareTo(((MantisItemExpanded)x).Milestone);
						else
							return ((MantisItemExpanded)y).MilestoneDate.CompareTo(((MantisItemExpanded)x).MilestoneDate);
					}
					else
					{
						if (((MantisItemExpanded)x).MilestoneDate.CompareTo(((MantisItemExpanded)y).MilestoneDate) == 0)
							return ((MantisItemExpanded)x).Milestone.CompareTo(((MantisItemExpanded)y).Milestone);
						else
							return ((MantisItemExpanded)x).MilestoneDate.CompareTo(((MantisItemExpanded)y).MilestoneDate);
					}
				case "Platform":
					if (_bReverse)
						return ((MantisItemExpanded)y).Platform.CompareTo(((MantisItemExpanded)x).Platform);
					else
						return ((MantisItemExpanded)x).Platform.CompareTo(((MantisItemExpanded)y).Platform);
				// Compares PriorityID rather than a name; Status and Type below likewise compare
				// StatusID and TypeID.
				case "Priority":
					if (_bReverse)
						return ((MantisItemExpanded)y).PriorityID.CompareTo(((MantisItemExpanded)x).PriorityID);
					else
						return ((MantisItemExpanded)x).PriorityID.CompareTo(((MantisItemExpanded)y).PriorityID);
				case "Project":
					if (_bReverse)
						return ((MantisItemExpanded)y).Project.CompareTo(((MantisItemExpanded)x).Project);
					else
						return ((MantisItemExpanded)x).Project.CompareTo(((MantisItemExpanded)y).Project);
				case "Custom1":
					if (_bReverse)
						return ((MantisItemExpanded)y).Custom1.CompareTo(((MantisItemExpanded)x).Custom1);
					else
						return ((MantisItemExpanded)x).Custom1.CompareTo(((MantisItemExpanded)y).Custom1);
				case "Custom2":
					if (_bReverse)
						return ((MantisItemExpanded)y).Custom2.CompareTo(((MantisItemExpanded)x).Custom2);
					else
						return ((MantisItemExpanded)x).Custom2.CompareTo(((MantisItemExpanded)y).Custom2);
				case "Reporter":
					if (_bReverse)
						return ((MantisItemExpanded)y).Reporter.CompareTo(((MantisItemExpanded)x).Reporter);
					else
						return ((MantisItemExpanded)x).Reporter.CompareTo(((MantisItemExpanded)y).Reporter);
				case "Status":
					if (_bReverse)
						return ((MantisItemExpanded)y).StatusID.CompareTo(((MantisItemExpanded)x).StatusID);
					else
						return ((MantisItemExpanded)x).StatusID.CompareTo(((MantisItemExpanded)y).StatusID);
				case "Type":
					if (_bReverse)
						return ((MantisItemExpanded)y).TypeID.CompareTo(((MantisItemExpanded)x).TypeID);
					else
						return ((MantisItemExpanded)x).TypeID.CompareTo(((MantisItemExpanded)y).TypeID);
				case "Tags":
					if (_bReverse)
						return ((MantisItemExpanded)y).Tags.CompareTo(((MantisItemExpanded)x).Tags);
					else
						return ((MantisItemExpanded)x).Tags.CompareTo(((MantisItemExpanded)y).Tags);
				// A key matching no case makes every pair compare equal, so sorting with it gives
				// no meaningful order.
				default:
					return 0;
			}
		}

		#endregion
	}
	#endregion

	#region ArrayLists

	/// <summary>
	/// The base object-taking Add and indexer remain callable, so an element of another type stored
	/// that way makes the typed indexer throw InvalidCastException.
	/// </summary>
	[Serializable]
	public class MantisPriorityColl : System.Collections.ArrayList
	{
		public MantisPriorityColl()
		{
		}

		public int Add(MantisPriority m)
		{
			return base.Add(m);
		}

		public void Remove(MantisPriority m)
		{
			base.Remove(m);
		}

		//ID's, not index
		public MantisPriority Find(int id)
		{
			// Linear scan over the whole list. It returns the first element whose ID matches, or
			// null when none does or the list is empty.
			foreach (MantisPriority m in this)
			{
				if (m.ID == id)
					return m;
			}
			return null;
		}
		
		//Index!
		public void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}
		
		/// <summary>
		/// The getter casts the stored object, so a null slot reads as null and an element of
		/// another type throws.
		/// </summary>
		public MantisPriority this[int index]
		{
			get
			{
				return (MantisPriority)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
	}

	/// <summary>
	/// Same typed-wrapper pattern as MantisPriorityColl, but with no lookup by ID.
	/// </summary>
	[Serializable]
	public class MantisCustomLabelColl : System.Collections.ArrayList
	{
		public MantisCustomLabelColl()
		{
		}

		public int Add(MantisCustomLabel m)
		{
			return base.Add(m);
		}

		public void Remove(MantisCustomLabel m)
		{
			base.Remove(m);
		}

		//Index!
		public void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		public MantisCustomLabel this[int index]
		{
			get
			{
				return (MantisCustomLabel)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
	}

	/// <summary>
	/// Same typed-wrapper pattern, holding MantisItem.
	/// </summary>
	[Serializable]
	public class MantisItemColl : System.Collections.ArrayList
	{
		public MantisItemColl()
		{
		}

		public int Add(MantisItem m)
		{
			return base.Add(m);
		}

		public void Remove(MantisItem m)
		{
			base.Remove(m);
		}

		//Index!
		public void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		public MantisItem this[int index]
		{
			get
			{
				return (MantisItem)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
	}
	
	#region MantisItemExpandedColl

	/// <summary>
	/// Besides the typed wrappers, this list can be built from an array and can find or remove
	/// elements by item ID.
	/// </summary>
	[Serializable]
	public class MantisItemExpandedColl : System.Collections.ArrayList
	{
		public MantisItemExpandedColl()
		{
		}

		/// <summary>
		/// Appends the items in array order; a null array makes the foreach throw
		/// NullReferenceException.
		/// </summary>
		public MantisItemExpandedColl(MantisItemExpanded[] items)
		{
			foreach (MantisItemExpanded mi in items)
				this.Add(mi);
		}

		/// <summary>
		/// Returns this same instance, not a copy, so changes made through the result affect this
		/// list.
		/// </summary>
		public MantisItemExpandedColl GetItems()
		{
			return this;
		}

		public int Add(MantisItemExpanded m)
		{
			return base.Add(m);
		}

		public void Remove(MantisItemExpanded m)
		{
			base.Remove(m);
		}

		//Used only in certain instances where each item does not have all the changed
		//attributes, ie for NewCommentArtifacts array. Using collections as part of the items
		//would add unnecessary overhead.
		public void Remove(int id, bool bFirstOnly)
		{
			// Matching indexes are collected first and removed after the loop, because changing an
			// ArrayList during foreach makes the enumerator throw InvalidOperationException.
			if (this.Count > 0)
			{
				int j = 0;
				List<int> remove = new List<int>();
				foreach (MantisItemExpanded m in this)
				{
					if (m.ID == id)
					{
						// Inserting at the front keeps the indexes in descending order, so each
						// RemoveAt leaves the lower indexes still valid. Example: matches at 1 and
						// 4 give [4, 1]; removing 4 and then 1 deletes the right items, whereas
						// removing 1 first would shift the second match down to 3.
						remove.Insert(0, j);
						// With bFirstOnly set, only the earliest match is removed; otherwise every
						// element with this ID is removed.
						if (bFirstOnly)
							break;
					}
					j++;
				}

				if (remove.Count > 0)
				{
					foreach (int i in remove)
					{
						base.RemoveAt(i);
					}
				}
			}
		}

		//ID's, not index
		public MantisItemExpanded Find(int id)
		{
			// Stays null unless a match is found, so an empty list or a missing ID both return
			// null.
			MantisItemExpanded mOut = null;

			if (this.Count > 0)
			{
				foreach (MantisItemExpanded m in this)
				{
					if (m.ID == id)
					{
						mOut = m;
						break;
					}
				}
			}
			return mOut;
		}

		//Index!
		public void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		public MantisItemExpanded this[int index]
		{
			get
			{
				return (MantisItemExpanded)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
	}
	#endregion

	[Serializable]
	public class MantisItemFullDetailColl : System.Collections.ArrayList
	{
		public MantisItemFullDetailColl()
		{
		}

		/// <summary>
		/// The list starts with mifd as its only element, even when mifd is null.
		/// </summary>
		public MantisItemFullDetailColl(MantisItemFullDetail mifd)
		{
			base.Add(mifd);
		}

		public int Add(MantisItemFullDetail m)
		{
			return base.Add(m);
		}

		public void Remove(MantisItemFullDetail m)
		{
			base.Remove(m);
		}

		//Index!
		public void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		public MantisItemFullDetail this[int index]
		{
			get
			{
				return (MantisItemFullDetail)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
	}

	/// <summary>
	/// Same typed-wrapper pattern, holding MilestoneAaG; SummaryItemColl, MilestoneSummaryColl and
	/// AuditTrailColl below follow it too.
	/// </summary>
	[Serializable]
	public class MilestoneAaGColl : System.Collections.ArrayList
	{
		public MilestoneAaGColl()
		{
		}

		public int Add(MilestoneAaG m)
		{
			return base.Add(m);
		}

		public void Remove(MilestoneAaG m)
		{
			base.Remove(m);
		}

		//Index!
		public void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		public MilestoneAaG this[int index]
		{
			get
			{
				return (MilestoneAaG)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
	}

	[Serializable]
	public class SummaryItemColl : System.Collections.ArrayList
	{
		public SummaryItemColl()
		{
		}

		public int Add(SummaryItem m)
		{
			return base.Add(m);
		}

		public void Remove(SummaryItem m)
		{
			base.Remove(m);
		}

		//Index!
		public void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		public SummaryItem this[int index]
		{
			get
			{
				return (SummaryItem)base[index];
			}
			set
			{
				base[index] = value;
			}
		}


	}

	[Serializable]
	public class MilestoneSummaryColl : System.Collections.ArrayList
	{
		public MilestoneSummaryColl()
		{
		}

		public int Add(MilestoneSummary m)
		{
			return base.Add(m);
		}

		public void Remove(MilestoneSummary m)
		{
			base.Remove(m);
		}

		//Index!
		public void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		public MilestoneSummary this[int index]
		{
			get
			{
				return (MilestoneSummary)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		
	}

	[Serializable]
	public class AuditTrailColl : System.Collections.ArrayList
	{
		public AuditTrailColl()
		{
		}

		public int Add(AuditTrail at)
		{
			return base.Add(at);
		}

		public void Remove(AuditTrail at)
		{
			base.Remove(at);
		}

		//Index!
		public void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		public AuditTrail this[int index]
		{
			get
			{
				return (AuditTrail)base[index];
			}
			set
			{
				base[index] = value;
			}
		}


	}

	/// <summary>
	/// Typed list that also carries a project ID. There is no parameterless constructor, so the ID
	/// must be given at creation, and it can be changed later through ProjectID. The ID is only
	/// stored here; this class does not filter elements by it.
	/// </summary>
	[Serializable]
	public class EmailNotificationColl : System.Collections.ArrayList
	{
		private int _nProjectID;

		public EmailNotificationColl(int nProjectID)
		{
			_nProjectID = nProjectID;
		}

		public int ProjectID
		{
			get { return _nProjectID; }
			set { _nProjectID = value; }
		}

		public int Add(EmailNotification en)
		{
			return base.Add(en);
		}

		public void Remove(EmailNotification en)
		{
			base.Remove(en);
		}

		//Index!
		public void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		public EmailNotification this[int index]
		{
			get
			{
				return (EmailNotification)base[index];
			}
			set
			{
				base[index] = value;
			}
		}


	}

	[Serializable]
	public class PermissionGroupUserColl : System.Collections.ArrayList
	{
		public PermissionGroupUserColl()
		{
		}

		/// <summary>
		/// Copies the elements of ar in order, casting each to PermissionGroupUser. An element of
		/// another type throws InvalidCastException, and a null ar throws NullReferenceException.
		/// </summary>
		public PermissionGroupUserColl(ArrayList ar)
		{
			foreach (PermissionGroupUser pgu in ar)
				Add(pgu);
		}

        /// <summary>
        /// Appends all of c in order; this overload accepts only this collection type.
        /// </summary>
        public void AddRange(PermissionGroupUserColl c)
        {
            base.AddRange(c);
        }

		public int Add(PermissionGroupUser pgu)
		{
			return base.Add(pgu);
		}

		public void Remove(PermissionGroupUser pgu)
		{
			base.Remove(pgu);
		}

		//finds object by pgu.ID, NOT the index!
		public PermissionGroupUser Remove(int id)
		{
			// Finds the first element with the given ID, removes it and returns it. If nothing
			// matches, it returns null and leaves the list unchanged.
			PermissionGroupUser pgu = null;

			foreach (PermissionGroupUser pguTmp in this)
			{
				if (pguTmp.ID == id)
				{
					pgu = pguTmp;
					break;
				}
			}

			if (pgu != null)
				base.Remove(pgu);

			return pgu;
		}

		//Index!
		public void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		public PermissionGroupUser this[int index]
		{
			get
			{
				return (PermissionGroupUser)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
	}

	#endregion
}
