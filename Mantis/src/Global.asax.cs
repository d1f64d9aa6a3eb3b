/*
 * Handles application and session lifecycle events for the web application. Application_Start
 * reads configuration settings into the shared MantisServiceAPICache, starts the file log manager
 * with two startup entries and obtains the WIT event controller. It then loads the custom field
 * labels and publishes the first two in application state. Session_Start records the client's
 * address and, when reverse DNS is on, its host name. Requests with a backslash or a non-canonical
 * physical path get a 404, unhandled errors transfer to Error.aspx, and shutdown signals the event
 * controller and the log manager to stop.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Net;
using System.Configuration;
using System.Diagnostics;
using System.Security.Principal;
using System.IO;
using MantisServiceAPI;
using MantisLib;
using MantisServiceLib;
using VaultServiceBase;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;


namespace Mantis
{
    public class Global : System.Web.HttpApplication
    {
        private System.ComponentModel.IContainer components;

        public Global()
        {
            InitializeComponent();
        }	

        protected void Application_Start(Object sender, EventArgs e)
        {
            String appSetting;
            MantisServiceAPICache msCache;
			
            // SqlCommandTimeout is applied only if it parses as an integer from 10 to 7200; "30"
            // is applied, while "5" or "abc" leave the cache's value unchanged.
            appSetting = ConfigurationManager.AppSettings["SqlCommandTimeout"];

            msCache = MantisServiceAPI.MantisServiceAPI.GetMantisServiceAPICache();

            if (appSetting != null && appSetting.Length > 0)
            {
                Int32 idx = 0;
                try
                {
                    idx = Convert.ToInt32(appSetting);
                    if (idx >= 10 && idx <= 7200)
                        msCache.SqlCommandTimeout = idx;
                }
                catch
                {
                }
            }
            

            String fileName = String.Empty;
            DNLogLevel logLevel = DNLogLevel.None;
            DNLogArchiveType logArchType = DNLogArchiveType.Archive;
            Boolean overwriteOnStart = false;
            Boolean reverseDNS= false;
            // All logging settings are read in one try block, so a value that fails to convert,
            // such as a LogOverwriteOnStartup that Convert.ToBoolean rejects, stops reading there
            // and keeps the defaults for the settings after it.
            try
            {
                appSetting = ConfigurationManager.AppSettings["LogDirectory"];

                if (appSetting != null && appSetting.Length > 0)
                {
                    fileName = appSetting;
                }
                else
                {
                    fileName = DNLogManager_File.DefaultLogDirectory;
                }

                // The log file name from DNLogManager_File is appended to either the configured
                // directory or the default one.
                fileName = Path.Combine(fileName, DNLogManager_File.LogFileName);

                appSetting = ConfigurationManager.AppSettings["LogLevel"];
                if (appSetting != null && appSetting.Length > 0)
                {
                    logLevel = MantisServiceAPI.MantisServiceAPI.LookupLogLevelByString(appSetting);
                }

                appSetting = ConfigurationManager.AppSettings["LogArchive"];
                if (appSetting != null && appSetting.Length > 0)
                {
                    logArchType = MantisServiceAPI.MantisServiceAPI.LookupLogArchiveTypeByString(appSetting);
                }

                appSetting = ConfigurationManager.AppSettings["LogOverwriteOnStartup"];
                if (appSetting != null && appSetting.Length > 0)
                {
                    overwriteOnStart = Convert.ToBoolean(appSetting);
                }

                appSetting = ConfigurationManager.AppSettings["LogReverseDNSLookup"];
                if (appSetting != null && appSetting.Length > 0)
                {
                    reverseDNS = Convert.ToBoolean(appSetting);
                }
            }
            catch
            {
            }

            // The identity the application runs under is handed to the log manager along with the
            // settings read above.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();

            msCache.LogManager = DNLogManager_File.CreateDNLogManager_File(
                        fileName, logLevel, logArchType, reverseDNS, overwriteOnStart, identity);

            // Startup entries are queued only when the manager was created; failures while reading
            // version info are swallowed so they cannot stop startup.
            if (msCache.LogManager != null)
            {
                msCache.LogManager.StartLogManagerThread();
                
                try
                {
                    FileVersionInfo vInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                    DNLogEntry lge = new DNLogEntry();
                
                    lge.Type = DNLogEntryType.Misc;
                    lge.Misc = String.Format(MantisServiceAPI.MantisServiceAPI.GetResourceString("LogMsg_DragnetStartup0"),
                        Environment.NewLine, vInfo.Comments,  vInfo.CompanyName, vInfo.ProductVersion, vInfo.LegalCopyright);

                     msCache.LogManager.EnqueLogEntry(lge);

                    lge = new DNLogEntry();
                
                    lge.Type = DNLogEntryType.Misc;
                    lge.Misc = String.Format(MantisServiceAPI.MantisServiceAPI.GetResourceString("LogMsg_DragnetStartup1"),
                        Environment.NewLine, msCache.LogManager.LogLevel, msCache.LogManager.UseReverseDNS);

                    msCache.LogManager.EnqueLogEntry(lge);
                }
                catch
                {
                }
            }
			
				// Obtains the controller instance once at startup and discards the reference;
				// Application_End fetches it again to signal shutdown.
				WITEventController.GetInstance();

            try
            {
                MantisServiceAPI.MantisServiceAPI.ListCustomLabels(msCache.CustomLabels);
                // The lines after this block index labels 0 and 1, so every path here leaves at
                // least two: none loaded gives two default titles ending in "1" and "2", one
                // loaded gets a second plain title, and a failure replaces them all with the two
                // numbered defaults.
                if (msCache.CustomLabels.Count == 0)
                {
                    msCache.CustomLabels.Add(new MantisCustomLabel(-1, MantisServiceAPI.MantisServiceAPI.GetResourceString("CustomFieldTitle") + "1", false, false));
					msCache.CustomLabels.Add(new MantisCustomLabel(-1, MantisServiceAPI.MantisServiceAPI.GetResourceString("CustomFieldTitle") + "2", false, false));
                }
                else if (msCache.CustomLabels.Count == 1)
                {
					msCache.CustomLabels.Add(new MantisCustomLabel(-1,MantisServiceAPI.MantisServiceAPI.GetResourceString("CustomFieldTitle"),false,false));
                }
            }
            catch (Exception ex)
            {
                Helpers.LogException("Global::Application_Start", ex, 1);
                msCache.CustomLabels.Clear();
                msCache.CustomLabels.Add(new MantisCustomLabel(-1, MantisServiceAPI.MantisServiceAPI.GetResourceString("CustomFieldTitle") + "1", false, false));
				msCache.CustomLabels.Add(new MantisCustomLabel(-1, MantisServiceAPI.MantisServiceAPI.GetResourceString("CustomFieldTitle") + "2", false, false));
            }

            Application["custom1"] = msCache.CustomLabels[0];
            Application["custom2"] = msCache.CustomLabels[1];
        }
        protected void Session_Start(Object sender, EventArgs e)
        {
            // With reverse DNS off, no log manager, or a failed lookup, the session's host name
            // stays the raw address.
            String hostString = Request.UserHostAddress;
            String hostName = hostString;
            MantisServiceAPICache msCache = MantisServiceAPI.MantisServiceAPI.GetMantisServiceAPICache();

            if (msCache.LogManager != null)
            {
                if (msCache.LogManager.UseReverseDNS)
                {
                    try
                    {
                        IPHostEntry hostEntry = Dns.GetHostEntry(hostString);

                        if (hostEntry != null)
                            hostName = hostEntry.HostName;
                    }
                    catch
                    {
                    }
                }
            }


            Session["SessionHostName"] = hostName;
            Session["SessionHostAddress"] = hostString;
		}

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
            // A backslash in the path, or a physical path that Path.GetFullPath changes when
            // normalising it, is answered as not found before any page runs.
            if (Request.Path.IndexOf('\\') >= 0 ||
                    System.IO.Path.GetFullPath(Request.PhysicalPath) != Request.PhysicalPath)
            {
                throw new HttpException(404, "Not Found");
            }
        }

        protected void Application_EndRequest(Object sender, EventArgs e)
        {
        }
			
        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
        }

        protected void Application_Error(Object sender, EventArgs e)
        {
			// Every unhandled error ends with a transfer to Error.aspx instead of the default
			// error response.
			Server.Transfer("Error.aspx");
        }

        protected void Session_End(Object sender, EventArgs e)
        {
            // Helpers.DeleteSession runs for each ending session, the same call the feed page
            // makes after writing its output.
            Helpers.DeleteSession(Session);
        }
        
		protected void Application_End(Object sender, EventArgs e)
        {
			WITEventController witController = (WITEventController)WITEventController.GetInstance();

			if (witController != null)
			{
				// The controller is signalled first; the log manager's exit flag is set after it.
				witController.SetShutdownControllerFlag(true);
			}
				
			// Code that runs on application shutdown
            MantisServiceAPICache msCache = (MantisServiceAPICache)Application["MSAPICache"];
            // The exit flag is set only when a cache stored in application state under
            // "MSAPICache" exists and has a log manager.
            if (msCache != null && msCache.LogManager != null)
            {
                msCache.LogManager.SetExitFlag();
            }
                
        }

        private void InitializeComponent()
        {    
            this.components = new System.ComponentModel.Container();
        }
    }
}
