/*
 * Wraps calls to the dragnet web service for the connection class. Each public method logs its
 * start and finish under the "connection" log class when that class is enabled, passes its
 * arguments to _dragnetService and returns the service's result. A WebException is replaced by a
 * plain Exception whose message comes from GetNoServerMessage, while SOAP and other exceptions
 * propagate unchanged. Shared fields hold the supported service versions, download buffering and
 * timeouts, and a small exception type marks aborted connections.
 */
using System;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using System.Xml.Serialization;
using VaultLib;
using VaultClientNetLib.ServerManager;
using VaultClientNetLib.VaultService;
using VaultClientNetLib.VaultPlugin;
using VaultClientNetLib.ServerAdmin;
using VaultClientNetLib.VersionedVaultService;
using VaultClientNetLib.DragnetService;
using System.Xml.XPath;

namespace VaultClientNetLib
{
    public partial class VaultConnection
    {

        public int DeleteDragnetQuery(int qid) 
        {
            int retval = 0;
            string method = null;
            // method stays null when logging is off, so the finally block writes "finished" only
            // after "started" was written, and the reflection lookup of the method name is
            // skipped.
            if (SimpleLogger.Log.IsClassEnabled("connection"))
            {
                method = MethodBase.GetCurrentMethod().Name;
                SimpleLogger.Log.WriteLine("connection", "{0} started.", method);
            }
            try
            {
                retval = _dragnetService.DeleteQuery(qid);
            }
            catch (WebException e)
            {
                // Callers get a plain Exception rather than a WebException, so code that handles a
                // missing server must catch Exception and rely on the message text.
                throw new Exception(GetNoServerMessage(e));
            }
            catch (System.Web.Services.Protocols.SoapHeaderException)
            {
                // SoapHeaderException derives from SoapException, so this more specific catch must
                // come first or the code will not compile. A bare throw keeps the original stack
                // trace.
                throw;
            }
            catch (System.Web.Services.Protocols.SoapException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // This runs on success and on every rethrow, so each logged start is paired with a
                // finish.
                if (method != null) SimpleLogger.Log.WriteLine("connection", "{0} finished.", method);
            }
            return retval;
        }

        public int ListDragnetOpenItems(int pid, bool sendDetails, out MantisLib.MantisItemExpanded[] items, out MantisLib.CloudColl clouds)
        {
            int retval = 0;
            string method = null;
            if (SimpleLogger.Log.IsClassEnabled("connection"))
            {
                method = MethodBase.GetCurrentMethod().Name;
                SimpleLogger.Log.WriteLine("connection", "{0} started.", method);
            }
            try
            {
                // The out parameters are filled by the service call. If the call throws, the
                // method never returns, so callers do not see them half-set.
                retval = _dragnetService.ListOpenItems(pid, sendDetails, out items, out clouds);
            }
            catch (WebException e)
            {
                throw new Exception(GetNoServerMessage(e));
            }
            catch (System.Web.Services.Protocols.SoapHeaderException)
            {
                throw;
            }
            catch (System.Web.Services.Protocols.SoapException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (method != null) SimpleLogger.Log.WriteLine("connection", "{0} finished.", method);
            }
            return retval;
        }

        public int ListDragnetMyOpenItems(int pid, bool sendDetails, out MantisLib.MantisItemExpanded[] items, out MantisLib.CloudColl clouds)
        {
            int retval = 0;
            string method = null;
            if (SimpleLogger.Log.IsClassEnabled("connection"))
            {
                method = MethodBase.GetCurrentMethod().Name;
                SimpleLogger.Log.WriteLine("connection", "{0} started.", method);
            }
            try
            {
                // This differs from ListDragnetOpenItems only in the service method it calls. The
                // wrapping and error handling are the same.
                retval = _dragnetService.ListMyOpenItems(pid, sendDetails, out items, out clouds);
            }
            catch (WebException e)
            {
                throw new Exception(GetNoServerMessage(e));
            }
            catch (System.Web.Services.Protocols.SoapHeaderException)
            {
                throw;
            }
            catch (System.Web.Services.Protocols.SoapException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (method != null) SimpleLogger.Log.WriteLine("connection", "{0} finished.", method);
            }
            return retval;
        }

        /**
         * Get the userid associated with the dragnet user currently logged in. 
         */
        public int GetDragnetLoggedInUserID()
        {
            // retval has no initializer, yet the return compiles because every catch rethrows. The
            // return is reached only after the service call has assigned it.
            int retval;
            string method = null;
            if (SimpleLogger.Log.IsClassEnabled("connection"))
            {
                method = MethodBase.GetCurrentMethod().Name;
                SimpleLogger.Log.WriteLine("connection", "{0} started.", method);
            }
            try
            {
                retval = _dragnetService.GetLoggedInUserID();
            }
            catch (WebException e)
            {
                throw new Exception(GetNoServerMessage(e));
            }
            catch (System.Web.Services.Protocols.SoapHeaderException)
            {
                throw;
            }
            catch (System.Web.Services.Protocols.SoapException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (method != null) SimpleLogger.Log.WriteLine("connection", "{0} finished.", method);
            }
            return retval;
        }


        /// <summary>
        /// Each list has one entry for now. The standard and pro client lists do not overlap.
        /// </summary>
        private int[] _vaultStdClientSupportedServiceVersions = new int[] { 9 };
        private int[] _vaultProClientSupportedServiceVersions = new int[] { 509 };
        /// <summary>
        /// This starts at -1, which is in neither supported list.
        /// </summary>
        private int _serviceVersion = -1;

        public enum AccessLevelType { Client, Admin, PluginWebService };

        public delegate void ProgressUpdateFunc(int nPercent);

        /// <summary>
        /// This is a 128 KiB buffer (131072 bytes) allocated once for each connection.
        /// </summary>
        private byte[] _downloadBuffer = new byte[131072];
        protected int _downloadTimeout = 3600000; // one hour in milliseconds
        /// <summary>
        /// 7200000 ms is two hours, twice the download timeout.
        /// </summary>
        protected int _servicerequestTimeout = 7200000;
        /// <summary>
        /// This is the default service base, pointing at the local machine.
        /// </summary>
        private string _strDragnetServiceBase = "http://localhost/VaultPro";

        private object _abortingLock = new object();

        /// <summary>
        /// This starts as an empty string, not null.
        /// </summary>
        public string LastAttemptedConnection = String.Empty;
    }

    public class ConnectionAbortException : Exception
    {
        /// <summary>
        /// This carries no message or inner exception, so its type alone marks an abort.
        /// </summary>
        public ConnectionAbortException() : base() { }

    }
}
