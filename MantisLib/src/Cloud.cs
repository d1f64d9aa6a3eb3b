using System;
using System.Collections;

namespace MantisLib
{

  /// <summary>
  /// A data structure used for rendering a tag cloud.
  /// </summary>
  [Serializable]
  public class Cloud
  {
    /// <summary>
    /// Items are kept in insertion order; pages are cut from this order before any sorting is done.
    /// </summary>
    private ArrayList _items = new ArrayList();

    public Cloud() {}

    /// <summary>
    /// Adds a CloudItem to this cloud. A CloudItem consists of the tag itself (a name),
    /// and a 'size' that can be used to weight the tag in the cloud layout aesthetically.
    /// </summary>
    /// <param name="item">The CloudItem to add to this Cloud.</param>
    public void Add (CloudItem item)
    {
      _items.Add (item);
    }

    public int NumCloudItems {
      get {
        return _items.Count;
      }
    }


    /// <summary>
    /// Returns an array (of CloudItem[]) where each element is a 'page' of
    /// tags, and each page has the number of tags specified as the only arg.
    /// We can't render a cloud in one line; we need more control over the
    /// number of tags that appear in each row/line. 
    /// </summary>
    /// <param name="itemsPerPage">How many items to display per page/row</param>
    /// <returns>Array of pages, where each each element is a page of tags</returns>
    public CloudItem[][] PagedBy (int itemsPerPage)
    {
      // A zero or negative page size would make the modulo below meaningless (zero would divide by
      // zero), so it is rejected here.
      if (itemsPerPage <= 0)
      {
        throw new Exception ("Un-paged Tag clouds not supported without setting dontSortItemsWithinPages to true. Use the pre-sorted, 'flat' alphabetical list.");
      }
      ArrayList pages = new ArrayList ();
      ArrayList curPage = new ArrayList ();

      int i = 0;     
      for (i = 0; i < _items.Count; i++)
      {
        curPage.Add (_items[i]);
        // Closes a page after every itemsPerPage items, e.g. with 3 per page, indexes 2, 5 and 8
        // end a page.
        if (i % itemsPerPage == itemsPerPage-1)
        {
            pages.Add (curPage);
            curPage = new ArrayList ();
        }
      }
      // The last page may be short, e.g. 7 items at 3 per page gives pages of 3, 3 and 1.
      if (curPage.Count > 0)
      {
        pages.Add (curPage);
      }

      ArrayList allpages = new ArrayList ();
      foreach (ArrayList pg in pages)
      {
        // Sorting happens only within each page, so a row is alphabetical but the order of rows
        // still follows insertion order.
        pg.Sort(new CloudItem.NameComparer());
        allpages.Add (pg.ToArray (typeof (CloudItem)));
      }

      return (CloudItem[][])allpages.ToArray(typeof(CloudItem[]));
    }

    /// <summary>
    /// Returns an array (of CloudItem[]) where each element is a 'page' of
    /// tags, and each page has the number of tags specified as the first arg.
    /// If we don't care about the ordering or putting items on a row
    /// alphabetically, we can call this method with "true".
    /// </summary>
    /// <param name="itemsPerPage">How many items to display per page/row</param>
    /// <param name="dontSortItemsWithinPages">Controls whether to sort items within a page. This is
    /// useful for non-paged clouds, where we'd like to keep the items in the clouds
    /// alphabetical no matter what..</param>
    /// <returns>Array of pages, where each element is a page of tags</returns>
    public CloudItem[][] PagedBy (int itemsPerPage, bool dontSortItemsWithinPages)
    {
      if (dontSortItemsWithinPages)
      {
        // With sorting turned off, a page size of zero or less returns every item as one page
        // instead of throwing.
        if (itemsPerPage <= 0)
        {
          CloudItem[][] onePage = new CloudItem[1][];
          onePage[0] = (CloudItem[]) _items.ToArray (typeof(CloudItem));
          return onePage;
        }
        ArrayList pages = new ArrayList ();
        ArrayList curPage = new ArrayList ();

        int i = 0;
        for (i = 0; i < _items.Count; i++)
        {
          curPage.Add (_items[i]);
          // Same cut as the sorted overload, e.g. with 4 per page, pages close after items 4, 8
          // and 12.
          if ((i+1) % itemsPerPage == 0)
          {
            pages.Add ((CloudItem[])curPage.ToArray (typeof(CloudItem)));
            curPage = new ArrayList ();
          }
        }
        if (curPage.Count > 0)
        {
          pages.Add ((CloudItem[])curPage.ToArray (typeof(CloudItem)));
        }
     
        // An empty cloud with a positive page size gives an empty array of pages, not one empty
        // page.
        return (CloudItem[][])pages.ToArray (typeof(CloudItem[]));
      }
      else
      {
        // Sorted paging throws when itemsPerPage is zero or negative.
        return PagedBy (itemsPerPage);        
      }
    }

    /// <summary>
    /// Returns a flat (unpaged) array of strings, containing the names of tags
    /// starting with a specific string.
    /// </summary>
    /// <param name="str">The string to match for tags that start with it.</param>
    /// <param name="ignorevals">An array of tags to ignore names in (e.g. tags that shouldn't be shown)</param>
    /// <returns>The names of the matching tags</returns>
    public string[] GetItemsStartingWith (string str, string[] ignorevals)
    {
      ArrayList allitems = new ArrayList ();

      foreach (CloudItem ci in _items)
      {
        // The prefix match ignores case; an empty str matches every tag, and a null str or null
        // tag name throws.
        if (ci.Name.ToLower().StartsWith (str.ToLower()))
        {
          bool ignorethisval = false;
          // A tag is kept only when no entry in ignorevals equals its name, ignoring case; a null
          // ignorevals keeps every match.
          if (ignorevals != null)
          {
            foreach (string ignoreme in ignorevals)
            {
                // A null entry in ignorevals throws here.
                if (ignoreme.ToLower() == ci.Name.ToLower())
                    {
                  ignorethisval = true;
                  break;
                }
            }
            if (!ignorethisval)
            {
              allitems.Add (ci.Name);
            }
          }
          else
          {
            allitems.Add (ci.Name);
          }
        }
      }

      // Duplicate tag names are returned as many times as they were added.
      return (string[])allitems.ToArray (typeof(string));
    }
  }
}
