/*
 * Unit tests for MantisLib that need no server: each test builds its objects in memory, calls one
 * group of methods and checks what comes back. The query filter tests fill parallel ID and label
 * arrays, then read back the generated descriptions, the item prepared for adding and the editable
 * criteria list. The collection and item tests cover grouping, lookup by ID, removal, sorting,
 * change detection and attribute tables. The text tests cover the line diff, tag parsing, cloud
 * paging and date parsing. No test shares state with another.
 */
using System;
using System.Collections;
using MantisLib;
using Xunit;

public class QueryFilterTests
{
	[Fact]
	public void DescriptionForAddFillsTheItemFromSingleCriteria()
	{
		MantisItemQueryFilter qf = new MantisItemQueryFilter();
		qf.Types = new int[] { 4 };
		qf.TypeStrings = new string[] { "Bug" };
		qf.Priorities = new int[] { 2, 3 };
		qf.PriorityStrings = new string[] { "Low", "High" };
		qf.CustomLabel1 = "one";
		qf.CustomLabel2 = "two";

		// -1 with null strings means no milestone is given, and "Team" is the label the
		// description uses for the second custom value.
		string s = qf.GetQueryDescriptionForAdd(-1, null, null, "Team");

		// A criterion fills the item for adding when the filter holds one value for it: the single
		// type gives TypeID 4, while the two priorities leave PriorityID at 0.
		Assert.Equal(4, qf.ItemForAdd.TypeID);
		Assert.Equal(0, qf.ItemForAdd.PriorityID);
		Assert.Equal("one", qf.ItemForAdd.Custom1);
		Assert.Equal("two", qf.ItemForAdd.Custom2);
		Assert.Contains("Type: <b>Bug</b>", s);
		Assert.Contains("with a Team value of <b>two</b>", s);
	}

	[Fact]
	public void DescriptionForAddTakesTheGivenMilestoneOrNothing()
	{
		MantisItemQueryFilter qf = new MantisItemQueryFilter();
		// With no criteria and no milestone given, there is nothing to describe and the result is
		// null.
		Assert.Null(qf.GetQueryDescriptionForAdd(-1, null, null, null));

		// A milestone passed in is copied into the item, and its name appears in the text as
		// given, with "<1>" unescaped.
		string s = qf.GetQueryDescriptionForAdd(7, "M<1>", null, null);
		Assert.Equal(7, qf.ItemForAdd.MilestoneID);
		Assert.Contains("Milestone: M<1>", s);

		// An empty MilestoneStrings array does not stop the given milestone 8 from being used.
		qf.MilestoneStrings = new string[0];
		qf.GetQueryDescriptionForAdd(8, "M2", null, null);
		Assert.Equal(8, qf.ItemForAdd.MilestoneID);

		// With -1 passed and one milestone in the filter, the filter's own label is used, and it
		// is HTML-escaped, unlike the name passed in.
		qf.MilestoneStrings = new string[] { "<i>Beta</i>" };
		qf.Milestones = new int[] { 9 };
		Assert.Contains("Milestone: &lt;i&gt;Beta&lt;/i&gt;", qf.GetQueryDescriptionForAdd(-1, null, null, null));
	}

	[Fact]
	public void DescriptionJoinsValuesAndDates()
	{
		MantisItemQueryFilter qf = new MantisItemQueryFilter();
		// An empty filter is described as matching all items.
		Assert.StartsWith("All items", qf.GetQueryDescription(null, null));

		// Three values are joined with commas and a final "or", giving "Open, New or Closed".
		qf.StatusStrings = new string[] { "Open", "New", "Closed" };
		// The two date area flags are named together, and because only DateFrom is set the text
		// reads "after".
		qf.DateItemAreas = MantisItemQueryFilterDateItemAreas.Added | MantisItemQueryFilterDateItemAreas.Commented;
		qf.DateFrom = new DateTime(2020, 1, 2);
		string s = qf.GetQueryDescription(null, null);
		Assert.Contains("with a status of Open, New or Closed", s);
		Assert.Contains("added or commented after", s);
	}

	[Fact]
	public void HtmlDescriptionListsEachCriterionForEditing()
	{
		MantisItemQueryFilter qf = new MantisItemQueryFilter();
		qf.Keywords = "crash";
		qf.Categories = new int[] { 5, 6 };
		qf.CategoryStrings = new string[] { "UI", "<db>" };
		qf.DateFrom = new DateTime(2020, 1, 2);
		qf.DateTo = new DateTime(2020, 2, 3);
		// The list starts null and is filled through the ref argument with one QueryUpItem per
		// criterion, which Find then searches.
		ArrayList q = null;

		string s = qf.GetQueryDescriptionHtml(null, null, ref q);

		Assert.Contains("<b>&lt;db&gt;</b>", s);
		QueryUpItem cat = Find(q, RepeaterType.Category);
		// The chosen category IDs are kept both as an array and as the comma-joined "5,6"; the
		// shown value escapes the labels and joins them with "or".
		Assert.Equal(new int[] { 5, 6 }, cat.SelectedIDs);
		Assert.Equal("5,6", cat.SelectedIDString);
		Assert.Equal("UI or &lt;db&gt;", cat.ValueString);
		Assert.Equal(QueryUpDisplayType.text, Find(q, RepeaterType.Keyword).DisplayType);
		Assert.Equal(QueryUpDisplayType.date, Find(q, RepeaterType.DateFrom).DisplayType);
		Assert.Equal(QueryUpDisplayType.date, Find(q, RepeaterType.DateTo).DisplayType);
	}

	[Fact]
	public void ShallowCopyKeepsCriteriaButNotSorts()
	{
		// The single project ID given to the constructor becomes a one-element Projects array.
		MantisItemQueryFilter qf = new MantisItemQueryFilter("x", MantisItemQueryFilterKeywordAreas.Detail, 3);
		qf.Sorts = new MantisItemQuerySort[] { new MantisItemQuerySort("Priority", false) };
		MantisItemQueryFilter copy = qf.ShallowCopy();
		Assert.Equal(new int[] { 3 }, copy.Projects);
		Assert.Equal(MantisItemQueryFilterKeywordAreas.Detail, copy.KeywordAreas);
		// The copy keeps the criteria, but its Sorts is null even though the source had one.
		Assert.Null(copy.Sorts);
	}

	/// <summary>
	/// Returns the first criterion of the given kind, and throws with the kind in its message when
	/// there is none, so a missing criterion fails the test.
	/// </summary>
	private static QueryUpItem Find(ArrayList q, RepeaterType t)
	{
		foreach (QueryUpItem i in q)
			if (i.RepeaterType == t)
				return i;
		throw new Exception("no " + t);
	}
}

public class CollectionTests
{
	private static MantisStatus Status(int id, ItemStatusType meaning)
	{
		MantisStatus s = new MantisStatus("S" + id);
		s.ID = id;
		s.StatusMeaning = meaning;
		return s;
	}

	[Fact]
	public void StatusesAreGroupedByMeaning()
	{
		MantisStatusColl c = new MantisStatusColl(new MantisStatus[] {
			Status(1, ItemStatusType.Open), Status(2, ItemStatusType.Completed),
			Status(3, ItemStatusType.Resolution), Status(4, ItemStatusType.Open) });

		// Statuses 1 and 4 are the Open ones; the unresolved set adds the Completed status 2 but
		// leaves out the Resolution status 3.
		Assert.Equal(new int[] { 1, 4 }, c.OpenStatuses());
		Assert.Equal(new string[] { "S1", "S4" }, c.OpenStatusStrings());
		Assert.Equal(new int[] { 1, 2, 4 }, c.UnresolvedStatuses());
		Assert.Equal(new int[] { 2 }, c.CompletedStatuses());
		Assert.Equal(3, c.Find(3).ID);
		// Looking up an ID that is not in the collection gives null, not an exception.
		Assert.Null(c.Find(9));
	}

	[Fact]
	public void MilestonesMatchById()
	{
		MantisMilestoneColl c = new MantisMilestoneColl();
		c.Add(new MantisMilestone(5, "Beta", string.Empty, new DateTime(2020, 1, 1), 1));
		// Contains matches on the ID alone: a milestone with ID 5 but a different name, date and
		// project still counts.
		Assert.True(c.Contains(new MantisMilestone(5, "Other", string.Empty, DateTime.Now, 2)));
		Assert.False(c.Contains(6));
		Assert.Equal("Beta", c.Find(5).Name);
	}

	[Fact]
	public void ExpandedItemsRemoveByIdFromTheEnd()
	{
		MantisItemExpandedColl c = new MantisItemExpandedColl();
		// Descriptions come from Count at the time of each add, so the IDs 1, 2, 1, 3, 1 get d0 to
		// d4.
		foreach (int id in new int[] { 1, 2, 1, 3, 1 })
			c.Add(new MantisItemExpanded { ID = id, Description = "d" + c.Count });
		// Two of the five items are left, so every item with ID 1 is removed, and d1 (ID 2) and d3
		// (ID 3) stay in their order.
		c.Remove(1, false);
		Assert.Equal(2, c.Count);
		Assert.Equal("d1", c[0].Description);
		Assert.Equal("d3", c.Find(3).Description);
	}
}

public class ItemTests
{
	private static MantisItemExpanded Item(int id, string milestone, DateTime date)
	{
		return new MantisItemExpanded { ID = id, Milestone = milestone, MilestoneDate = date };
	}

	[Fact]
	public void ItemsSortByMilestoneDateThenName()
	{
		ArrayList a = new ArrayList { Item(1, "B", new DateTime(2021, 1, 1)), Item(2, "A", new DateTime(2021, 1, 1)), Item(3, "C", new DateTime(2020, 1, 1)) };
		// Ascending, the 2020 milestone comes first, then the two 2021 ones by name (A before B),
		// giving 3, 2, 1; descending reverses this.
		a.Sort(new MantisItemComparer(ItemSortType.MILESTONE, false));
		Assert.Equal(new object[] { 3, 2, 1 }, Ids(a));
		a.Sort(new MantisItemComparer(ItemSortType.MILESTONE, true));
		Assert.Equal(new object[] { 1, 2, 3 }, Ids(a));
		a.Sort(new MantisItemComparer());
		Assert.Equal(new object[] { 1, 2, 3 }, Ids(a));
	}

	[Fact]
	public void ChangeIgnoresLineBreakStyleOnly()
	{
		MantisItem a = new MantisItem { ID = 1, Description = "d", Details = "one\r\ntwo" };
		MantisItem b = new MantisItem { ID = 1, Description = "d", Details = "one\ntwo" };
		// Details that differ only in CRLF against LF do not count as a change, but a different
		// Tags value does.
		Assert.False(a.HasItemChanged(b));
		b.Tags = "x";
		Assert.True(a.HasItemChanged(b));
		b.Tags = a.Tags;
		// With every field equal again, a change comment on the other item is enough for it to
		// count as changed.
		b.ChangeComment = new MantisItemComment();
		Assert.True(a.HasItemChanged(b));
	}

	[Fact]
	public void ItemsCompareByIdAcrossKinds()
	{
		MantisItemBase a = new MantisItemBase { ID = 2 };
		// CompareTo orders by ID across the item kinds: 2 against 5 is negative, 2 against 1
		// positive, equal IDs give 0.
		Assert.True(a.CompareTo(new MantisItemFullDetail { ID = 5 }) < 0);
		Assert.True(a.CompareTo(new MantisItemExpanded { ID = 1 }) > 0);
		Assert.Equal(0, a.CompareTo(new MantisItem { ID = 2 }));
		// An item built from an expanded item equals one set up directly with the same ID,
		// description and details.
		Assert.True(new MantisItem(new MantisItemExpanded { ID = 3, Description = "x", Details = "y" }).Equals(new MantisItem { ID = 3, Description = "x", Details = "y" }));
	}

	[Fact]
	public void AttributesGiveOrderedQueryTreesAndColumns()
	{
		// The first-level query tree entries come back in this fixed order of display names.
		ArrayList p1 = MantisItemBase.GetQueryTreeP1Values();
		Assert.Equal(new string[] { "Project", "Type", "Status", "Assignee", "Resolver" },
			(string[])new ArrayList(Array.ConvertAll(p1.ToArray(), o => ((QueryTreeP1)o).DisplayName)).ToArray(typeof(string)));
		Assert.Equal("ipriority", MantisItemBase.GetSortColumnHash()["priority"]);
		// The summary column table maps a name to three column names, the ID column appearing
		// twice.
		Assert.Equal(new string[] { "priorityid", "prioritylabel", "priorityid" }, (string[])MantisItemBase.GetSummaryColumnHash()["priority"]);
	}

	[Fact]
	public void HtmlCommentsBecomePlainText()
	{
		ItemPost p = new ItemPost(1, 1, true, "s", "a<br>b<p>c <i>d</i> &amp; e");
		string nl = Environment.NewLine;
		// <br> gives one line break, <p> two, other tags are dropped and &amp; is decoded; passing
		// true returns the content unchanged.
		Assert.Equal("a" + nl + "b" + nl + nl + "c d & e", p.GetNotifyDetails(false));
		Assert.Equal(p.Content, p.GetNotifyDetails(true));
	}

	private static object[] Ids(ArrayList a)
	{
		// IDs are boxed so the result compares element by element with the expected object arrays.
		return Array.ConvertAll(a.ToArray(), o => (object)((MantisItemExpanded)o).ID);
	}
}

public class TextTests
{
	[Fact]
	public void DiffListsTheChangedBlocks()
	{
		ItemDetailsDiffList d = new ItemDetailsDiffList("a\nb\nc\nd", "a\r\nB\r\nc\r\nd\r\ne");
		Assert.Equal(2, d.Count);
		Assert.Equal(1, d[0].OrigLineNumber);
		Assert.Equal("b", d[0].OrigLines);
		Assert.Equal("B", d[0].ModLines);
		Assert.Equal(0, d[1].OrigNumberOfLines);
		Assert.Equal(4, d[1].ModLineNumber);
		Assert.Equal("e", d[1].ModLines);
		Assert.Empty(new ItemDetailsDiffList("same", "same"));
	}

	[Fact]
	public void TagsAreNormalizedOnce()
	{
		// Tags are lowercased, split on commas and spaces, and the repeated "ui" and the empty
		// quoted tag are dropped.
		Assert.Equal(new string[] { "ui", "crash" }, MantisTagParser.ParseAndNormalize(" UI, crash ui \"\" "));
		// Each entry keeps the text as typed; "Big!" normalizes to "big", while ".." has no
		// normalized form and gives null.
		UserTagEntry[] t = MantisTagParser.ParseKeepingOriginals("Big! ..");
		Assert.Equal("Big!", t[0].Original);
		Assert.Equal("big", t[0].Normalized);
		Assert.Null(t[1].Normalized);
		Assert.Equal("a b", MantisTagParser.ConvertToString(new string[] { "a", "b" }));
	}

	[Fact]
	public void CloudPagesAreSortedWithinEachPage()
	{
		Cloud c = new Cloud();
		foreach (string n in new string[] { "d", "a", "c", "b", "e" })
			c.Add(new CloudItem(n, n, 1));
		// Five items in pages of two make three pages, the first opening with "a" and the last
		// holding "e".
		CloudItem[][] pages = c.PagedBy(2);
		Assert.Equal(3, pages.Length);
		Assert.Equal("a", pages[0][0].Name);
		Assert.Equal("e", pages[2][0].Name);
		// A page size of zero throws unless true is passed, which puts every item on one page.
		Assert.Single(c.PagedBy(0, true));
		Assert.Throws<Exception>(() => c.PagedBy(0));
		// The prefix match ignores case, so "C" finds "c".
		Assert.Equal(new string[] { "c" }, c.GetItemsStartingWith("C", null));
	}

	[Fact]
	public void DatesParseInThePagesFormat()
	{
		DateTime d;
		// Dates are read as day, abbreviated month and four-digit year; a failed parse leaves the
		// out value as an empty date.
		Assert.True(MantisLibUtils.ParseDate("05-Mar-2021", out d));
		Assert.Equal(new DateTime(2021, 3, 5), d);
		Assert.False(MantisLibUtils.ParseDate("not a date", out d));
		Assert.True(MantisDate.IsEmptyDate(d));
	}
}
