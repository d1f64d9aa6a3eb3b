/*
 * Serves an RSS 2.0 feed of tracking items after logging in with credentials taken from the
 * request. Page_Load logs the user in and finds the target project from a numeric "pid" or a
 * case-insensitive "project" name. It then writes either the items of a named saved query or three
 * lists of recently added, updated and commented items straight to the response stream. Failures
 * at login, project lookup or query lookup redirect to Feeds/FeedError.aspx with an encoded
 * message. GetMaxDate picks the latest of an item's activity dates to date query entries, and the
 * session is deleted once a feed has been written.
 */
namespace Mantis
{
    using System;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using MantisServiceLib;
	using MantisLib;
    using System.Xml;
    using System.Text;
    using VaultLib;

    public class BugTrackingFeed : System.Web.UI.Page
    {

        private void Page_Load(object sender, System.EventArgs e)
        {
            Int32 hr = 0;
            Int32 uid = -1;
            // Starts as the login-failed code so that, unless Login succeeds, the final branch
            // redirects with the credentials message.
            Int32 errorCode = (Int32)MantisServiceAPI.ItemErrorCode.IEC_ERR_LoginFailed;
            String sgmToken = null;
            String projID = "-1";
            Int32 pid = -1;
            String query;
            String userID;
            String password;
            String rssQueryName;
            // Base URL with a trailing slash; every link in the feed and every error redirect is
            // built from it.
            String httpserver = Helpers.GetServerBaseUrl(Request) + "/";
            String brandedProductName = VaultLib.Brander.ProductName;

            userID = Request.Params["user"];

            if (userID == null)
            {
                userID = String.Empty;
            }

            // "pass" takes precedence; "password" is read only when "pass" is absent, and a value
            // missing from both becomes an empty string.
            password = Request.Params["pass"];
            if (password == null)
            {
                password = Request.Params["password"];
                
                if (password == null)
                {
                    password = String.Empty;
                }
            }

            // A return of 0 means success; the session keys set next are the ones other code reads
            // for the current user, such as AtAGlanceGrid's row commands.
            hr = Helpers.Login(Session, userID, password, Session.SessionID, null, out sgmToken, out uid);


            if (hr == 0)
            {
                Session["Login"] = userID;
                Session["SGM_AUTHTICKET"] = sgmToken;
                Session["curr_uid"] = uid;
                errorCode = (Int32)MantisServiceAPI.ItemErrorCode.IEC_ERR_NoError;
            }

            if (errorCode == (Int32)MantisServiceAPI.ItemErrorCode.IEC_ERR_NoError)
            {
                //find the PID querey string
                query = Request.QueryString["pid"];
                
                // Any "pid" value that is present takes this branch, even an empty one, which
                // makes Int32.Parse throw so the catch below sets pid to -1.
                if (query != null && query.Length >= 0)
                {
                    projID = query;

                    try
                    {
                        pid = Int32.Parse(projID);
                        MantisProject proj = null;
                        // A project the service does not return leaves proj null, which resets pid
                        // to -1.
                        errorCode = MantisServiceAPI.MantisServiceAPI.ListProject(
                            uid,  pid, out proj);

                        //if theres an error or the project wasnt found 
                        //redirect to error page 
                        if (proj == null)
                        {
                            pid = -1;
                            projID = pid.ToString();
                        }



                    }
                    catch
                    {
                        pid = -1;
                        projID = pid.ToString();
                    }
                }
                else
                {
                    query = Request.QueryString["project"];
                    
                    if (query != null && query.Length > 0)
                    {
                        //find the PID that matches the project name
                        MantisProjectColl projs = null;
                        try
                        {
                            // A failed listing is logged and treated as no projects, leaving pid
                            // at -1.
                            errorCode = MantisServiceAPI.MantisServiceAPI.ListProjects(uid, out projs);
                        }
                        catch(Exception ex)
                        {
                            Helpers.LogException("BugTrackingFeed.aspx -", ex, 1);
                            projs = null;
                        }


						if (projs != null)
						{
							foreach (MantisProject proj in projs)
							{
								// Names are compared ignoring case and the first match wins, so
								// "project=web" selects a project named "Web".
								if (String.Compare(query, proj.Name, true) == 0)
								{
									pid = proj.ID;
									projID = pid.ToString();
									break;
								}
							}
						}
                     }

                }

                //if theres an error or the project wasnt found 
                //redirect to error page 
                if (errorCode != 0 || pid == -1)
                {
                    // A service error or an unresolved project, including a request with neither
                    // "pid" nor "project", replaces the code with 1407, so the feed-writing branch
                    // is skipped.
                    errorCode = 1407;
                }
            }


            if (errorCode == 0)
            {
                //if theres no query we show the "recent" box items
                //otherwise we're showing a particular query
                rssQueryName = Request.QueryString["qname"];

                // Clears anything already buffered so the XML is the only content, and declares
                // UTF-8 to match the writer's encoding.
                Response.ClearContent();
                Response.ContentEncoding = System.Text.Encoding.UTF8;
                Response.ContentType = "application/rss+xml";


                XmlTextWriter xtw = new XmlTextWriter(Response.OutputStream, Encoding.UTF8);

                xtw.WriteStartDocument();
                xtw.WriteStartElement("rss");
                xtw.WriteAttributeString("version", "2.0");
                // Declaring the dc prefix on the root lets the later creator elements, written
                // with the same namespace URI, be emitted with that prefix.
                xtw.WriteAttributeString("xmlns", "dc", null, "http://purl.org/dc/elements/1.1/");

               
                xtw.WriteStartElement("channel");


                if (rssQueryName != null && rssQueryName.Length > 0)
                {
                    //show RSS items from a query
                    MantisItemExpandedColl items=null;
                    CloudColl cloudItems = null;
                    SavedQuery pQuery = null;
                    Int32 cnt = 0;

                    // The query name arrives HTML-encoded in "qname" and is decoded before lookup;
                    // a returned count of 0 marks success and fills items, while pQuery stays null
                    // when no saved query has that name.
                    cnt = Helpers.RunSavedQuery(Page.Session, pid, Server.HtmlDecode(rssQueryName), true, ref pQuery, out items, out cloudItems);
                
                    if (pQuery != null)
                    {
                        xtw.WriteElementString("title",  brandedProductName + " Query - " + pQuery.Name);

                        if (pid > 0)
							xtw.WriteElementString("link", httpserver + "QueryItems.aspx?pid=" + projID + "&qid=" + pQuery.QueryID);
                        else
                            xtw.WriteElementString("link", httpserver + "QueryAllProjects.aspx?pid=" + projID + "&qid=" + pQuery.QueryID);

                        if (cnt == 0)
                        {
                            if (pQuery != null)
                                xtw.WriteElementString("description", brandedProductName + " " + pQuery.Name);

                            foreach (MantisItemExpanded item in items)
                            {
                                // Empty modified or commented dates are replaced with
                                // MantisDate.EmptyDate before the three dates are compared.
                                DateTime[] datesCalculator = new DateTime[3];
				                datesCalculator[0] = item.Created;
				                datesCalculator[1] = MantisDate.IsEmptyDate(item.LastModified) ? MantisDate.EmptyDate() : item.LastModified;
				                datesCalculator[2] = MantisDate.IsEmptyDate(item.LastCommented) ? MantisDate.EmptyDate() : item.LastCommented;
                        
                                DateTime maxDate = GetMaxDate(datesCalculator);

                                xtw.WriteStartElement("item");
                                xtw.WriteElementString("title", "[" + item.ID + "] - " + item.Description);

                                if (pid > 0)
									xtw.WriteElementString("link", httpserver + "ShowItem.aspx?pid=" + projID + "&itemid=" + item.ID);
                                else
                                    xtw.WriteElementString("link", httpserver + "ShowItem.aspx?pid=" + projID + "&itemid=" + item.ID);
								
								// The guid joins the item id and the latest activity time with no
								// separator, so it changes whenever the item gets newer activity
								// and feed readers treat it as a new entry.
								xtw.WriteStartElement("guid");
								xtw.WriteAttributeString("isPermaLink", "false");
								xtw.WriteString(item.ID.ToString());
								xtw.WriteString(maxDate.ToString("r"));
								xtw.WriteEndElement();
								
								xtw.WriteElementString("description", item.Details);
                                xtw.WriteElementString("pubDate", maxDate.ToString("r"));

                                // With neither a modification nor a comment, the reporter is the
                                // creator; otherwise the creator is whoever did the latest of the
                                // two.
                                if (MantisDate.IsEmptyDate(item.LastModified) &&
                                    MantisDate.IsEmptyDate(item.LastCommented))
                                {
                                    xtw.WriteElementString("creator", "http://purl.org/dc/elements/1.1/", item.Reporter);
                                }
                                else
                                {
                                    String userHTML = String.Empty;
                                    // If the latest date equals LastModified, including a tie with
                                    // LastCommented, the modifying user is shown; in every other
                                    // case the commenting user is shown.
                                    if (maxDate == item.LastModified)
                                    {
                                        userHTML = item.LastModifiedUserHtml;
                                    }
                                    else
                                    {
                                        userHTML = item.LastCommentedUserHtml;
                                    }

                                    xtw.WriteElementString("creator", "http://purl.org/dc/elements/1.1/", userHTML);
                                }
                                xtw.WriteEndElement();
                            }
                        }
                        else
                        {
                            // errorCode is still 0 when this runs, so the message is chosen from
                            // that value.
                            String errorMsg = (errorCode == (Int32)MantisServiceAPI.ItemErrorCode.IEC_ERR_LoginFailed) ? "Invalid%20Login%20Credentials" :
                                                                                            "Invalid%20Project%20ID";
                            Response.Redirect(httpserver + "Feeds/FeedError.aspx?error=" +
                                errorMsg);
                        }
                    }
                    else
                    {
                        // A null pQuery means no saved query matched the decoded name.
                        String errorMsg = "Invalid%20Query%20Name";

                        Response.Redirect(httpserver + "Feeds/FeedError.aspx?error=" +
                            errorMsg);
                    }
                }
                else
                {
                    // Without "qname" the channel describes the project's recent activity instead
                    // of a query.
                    xtw.WriteElementString("title", brandedProductName + " Bug Tracking Home");
					xtw.WriteElementString("link", httpserver + "Recent.aspx?pid=" + projID);
                    xtw.WriteElementString("description", brandedProductName + " Bug Tracking Latest Info");
             
                    MantisItemExpandedColl items;

                    //recently added items
                    items = Helpers.ListRecentAddedItems(Page, pid, 8, 0, true);
                    
                    // Each of the three lists may come back null, and then its section is left out
                    // of the feed.
                    if (items != null)
                    {
                        foreach (MantisItemExpanded item in items)
						{
							xtw.WriteStartElement("item");
							xtw.WriteElementString("title", "[Added " + item.ID + "] - " + item.Description);

                            if (pid > 0)
								xtw.WriteElementString("link", httpserver + "ShowItem.aspx?pid=" + projID + "&itemid=" + item.ID);
                            else
                                xtw.WriteElementString("link", httpserver + "ShowItem.aspx?pid=" + projID + "&itemid=" + item.ID);
							
							xtw.WriteStartElement("guid");
							xtw.WriteAttributeString("isPermaLink", "false");
							// Prefixing the guid with the list name keeps entries distinct when
							// one item appears in more than one of the three lists.
							xtw.WriteString("added" + item.ID.ToString());
							xtw.WriteEndElement();
							
							xtw.WriteElementString("description", item.Details);
							// Each list dates its entries by the event it reports: creation here,
							// then last modification and last comment in the next two lists.
							xtw.WriteElementString("pubDate", item.Created.ToString("r"));
							xtw.WriteElementString("creator", "http://purl.org/dc/elements/1.1/" , item.Reporter);
						
							xtw.WriteEndElement();
						}
					}

                    //recently updated items
                    items = Helpers.ListRecentUpdatedItems(Page, pid, 8, 0, true);

                    if (items != null)
                    {
						foreach (MantisItemExpanded item in items)
						{					
							xtw.WriteStartElement("item");
							xtw.WriteElementString("title", "[Modified " + item.ID + "] - " + item.Description);

                            if (pid > 0)
								xtw.WriteElementString("link", httpserver + "ShowItem.aspx?pid=" + projID + "&itemid=" + item.ID);
                            else
                                xtw.WriteElementString("link", httpserver + "ShowItem.aspx?pid=" + projID + "&itemid=" + item.ID);
							
							xtw.WriteStartElement("guid");
							xtw.WriteAttributeString("isPermaLink", "false");
							xtw.WriteString("updated" + item.ID.ToString());
							xtw.WriteEndElement();
							
							xtw.WriteElementString("description", item.Details);
							xtw.WriteElementString("pubDate", item.LastModified.ToString("r"));
							xtw.WriteElementString("creator", "http://purl.org/dc/elements/1.1/" , item.Reporter);
						
							xtw.WriteEndElement();
						}
					}

                    //recently commented items
                    items = Helpers.ListRecentCommentedItems(Page, pid, 8, 0, true);

                    if (items != null)
                    {
						foreach (MantisItemExpanded item in items)
						{
							xtw.WriteStartElement("item");
							xtw.WriteElementString("title", "[Commented " + item.ID + "] - " + item.Description);

                            if (pid > 0)
								xtw.WriteElementString("link", httpserver + "ShowItem.aspx?pid=" + projID + "&itemid=" + item.ID);
                            else
                                xtw.WriteElementString("link", httpserver + "ShowItem.aspx?pid=" + projID + "&itemid=" + item.ID);

							
							xtw.WriteStartElement("guid");
							xtw.WriteAttributeString("isPermaLink", "false");
							xtw.WriteString("commented" + item.ID.ToString());
							xtw.WriteEndElement();
							
							xtw.WriteElementString("description", item.Details);
							xtw.WriteElementString("pubDate", item.LastCommented.ToString("r"));
							xtw.WriteElementString("creator", "http://purl.org/dc/elements/1.1/" , item.Reporter);
						
							xtw.WriteEndElement();
						}
					}
                    
                }

                // The two end calls close channel and then rss, in that order.
                xtw.WriteEndElement();
                xtw.WriteEndElement();
                xtw.WriteEndDocument();

                // Flushing pushes the writer's buffered XML into the response stream before the
                // session is deleted.
                xtw.Flush();

                // The feed logs in on every request, so the session used for it is removed once
                // the output is written.
                Helpers.DeleteSession(Session);
            }
            else
            {
                // Reached when login failed or the project could not be resolved; only the
                // login-failed code gets the credentials message.
                String error = (errorCode == (Int32)MantisServiceAPI.ItemErrorCode.IEC_ERR_LoginFailed) ? "Invalid%20Login%20Credentials" :
                                                                                            "Invalid%20Project%20ID";
                
                Response.Redirect(httpserver + "Feeds/FeedError.aspx?error=" +
                    error);
            }
        }

        /// <summary>
        /// Returns the latest of the given dates and keeps the earlier entry on ties; dates[0]
        /// needs at least one element, and the only call here passes three.
        /// </summary>
        private DateTime GetMaxDate(DateTime[] dates) 
		{
			DateTime maxDate = dates[0];
			
			foreach (DateTime date in dates) 
			{
				if (date > maxDate) 
				{
					maxDate = date;
				}
			}
			
			return maxDate;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.Load += new System.EventHandler(this.Page_Load);
        }
		#endregion
	}
}
