/*
 * Client-side SOAP proxy calls for the service's label, deleted-object listing and history query
 * operations. Each operation comes in up to four forms that share one wire call: a blocking method
 * that calls Invoke, a Begin/End pair built on BeginInvoke and EndInvoke, and an event-based Async
 * method whose completion runs through a private handler. The private handler raises the matching
 * Completed event. In every form, the operation name string and the order of the argument array
 * must match the blocking method, because the base class finds the SOAP metadata by that name.
 * History queries share a token: the begin-query calls return it in strQryToken, and
 * GetHistoryQueryItems and EndHistoryQuery take it back.
 */
namespace VaultClientNetLib.ClientService {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Description;
    using VaultLib;

    public partial class VaultService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Sends the value of the member named VaultAuthValue as a SOAP header with the request.
        /// Invoke finds this method by the string "ListDeletedObjects" and uses its attributes to
        /// build the message. Renaming the method without changing that string would break the
        /// call. deletedlist is ref, so the array the caller holds is serialized into the request,
        /// and the variable is then replaced by the array in the response.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("VaultAuthValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dorlaren.com/schemas/vault/ListDeletedObjects", RequestNamespace="http://www.dorlaren.com/schemas/vault", ResponseNamespace="http://www.dorlaren.com/schemas/vault", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ListDeletedObjects(int nRepID, string directoryPath, bool recursive, ref VaultDeletedObject[] deletedlist) {
            // The four elements must stay in the order of the method's parameters, because the
            // serializer matches them by position and not by name.
            object[] results = this.Invoke("ListDeletedObjects", new object[] {
                        nRepID,
                        directoryPath,
                        recursive,
                        deletedlist});
            // Invoke returns the return value first and then each ref or out parameter in
            // declaration order. Here that is {status, deletedlist}, so index 1 is the returned
            // list and index 0 is the int result.
            deletedlist = ((VaultDeletedObject[])(results[1]));
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// Has no SOAP attributes of its own. BeginInvoke looks up the blocking ListDeletedObjects
        /// by name and uses its header and binding settings. deletedlist is passed by value here;
        /// the list the server returns comes back only through EndListDeletedObjects.
        /// </summary>
        public System.IAsyncResult BeginListDeletedObjects(int nRepID, string directoryPath, bool recursive, VaultDeletedObject[] deletedlist, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ListDeletedObjects", new object[] {
                        nRepID,
                        directoryPath,
                        recursive,
                        deletedlist}, callback, asyncState);
        }
        
        /// <summary>
        /// EndInvoke waits for the call that asyncResult stands for. It rethrows any error from
        /// that call, so deletedlist is set only on success. The result array has the same layout
        /// as in the blocking call.
        /// </summary>
        public int EndListDeletedObjects(System.IAsyncResult asyncResult, out VaultDeletedObject[] deletedlist) {
            object[] results = this.EndInvoke(asyncResult);
            deletedlist = ((VaultDeletedObject[])(results[1]));
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// Passes a null userState, so the ListDeletedObjectsCompleted event for this call carries
        /// no caller state to tell it apart from other outstanding calls.
        /// </summary>
        public void ListDeletedObjectsAsync(int nRepID, string directoryPath, bool recursive, VaultDeletedObject[] deletedlist) {
            this.ListDeletedObjectsAsync(nRepID, directoryPath, recursive, deletedlist, null);
        }
        
        /// <summary>
        /// Event-based form. The call returns at once, and the outcome arrives only through the
        /// ListDeletedObjectsCompleted event, so subscribe before calling.
        /// </summary>
        public void ListDeletedObjectsAsync(int nRepID, string directoryPath, bool recursive, VaultDeletedObject[] deletedlist, object userState) {
            // Creates the callback delegate once, on first use. Later calls reuse the same
            // delegate instead of allocating a new one.
            if ((this.ListDeletedObjectsOperationCompleted == null)) {
                this.ListDeletedObjectsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListDeletedObjectsOperationCompleted);
            }
            // InvokeAsync posts the completion callback through the synchronization context that
            // was current when this method ran. Called from a UI thread, the handler therefore
            // runs back on that thread.
            this.InvokeAsync("ListDeletedObjects", new object[] {
                        nRepID,
                        directoryPath,
                        recursive,
                        deletedlist}, this.ListDeletedObjectsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Receives the InvokeCompletedEventArgs built by the base class. If nothing is subscribed,
        /// the results and any error are dropped without notice. Otherwise the raw Results array,
        /// Error, Cancelled flag and UserState are wrapped in the typed event args, which hold the
        /// same {status, deletedlist} layout as the blocking call.
        /// </summary>
        private void OnListDeletedObjectsOperationCompleted(object arg) {
            if ((this.ListDeletedObjectsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListDeletedObjectsCompleted(this, new ListDeletedObjectsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// lRes is out only, so it is not part of the request: the argument array has five
        /// elements, while the method has six parameters. nOldLabelName is a string despite its
        /// prefix, and it is sent as given.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("VaultAuthValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dorlaren.com/schemas/vault/CopyLabelByName", RequestNamespace="http://www.dorlaren.com/schemas/vault", ResponseNamespace="http://www.dorlaren.com/schemas/vault", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int CopyLabelByName(int nRepID, string nOldLabelName, string strItemPath, string strNewName, string strLabelComment, out VaultLabelResult lRes) {
            object[] results = this.Invoke("CopyLabelByName", new object[] {
                        nRepID,
                        nOldLabelName,
                        strItemPath,
                        strNewName,
                        strLabelComment});
            // The response array is {status, lRes}. The label result is at index 1 and the int
            // status is at index 0.
            lRes = ((VaultLabelResult)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The begin form has no lRes parameter at all. The label result can only be read through
        /// EndCopyLabelByName once the call completes.
        /// </summary>
        public System.IAsyncResult BeginCopyLabelByName(int nRepID, string nOldLabelName, string strItemPath, string strNewName, string strLabelComment, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CopyLabelByName", new object[] {
                        nRepID,
                        nOldLabelName,
                        strItemPath,
                        strNewName,
                        strLabelComment}, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the call ends and rethrows any failure. On success it unpacks lRes from
        /// index 1 in the same way as the blocking method.
        /// </summary>
        public int EndCopyLabelByName(System.IAsyncResult asyncResult, out VaultLabelResult lRes) {
            object[] results = this.EndInvoke(asyncResult);
            lRes = ((VaultLabelResult)(results[1]));
            return ((int)(results[0]));
        }
        
        public void CopyLabelByNameAsync(int nRepID, string nOldLabelName, string strItemPath, string strNewName, string strLabelComment) {
            this.CopyLabelByNameAsync(nRepID, nOldLabelName, strItemPath, strNewName, strLabelComment, null);
        }
        
        /// <summary>
        /// The delegate field is filled once, on first use. The outcome, including lRes, reaches
        /// callers only through CopyLabelByNameCompleted.
        /// </summary>
        public void CopyLabelByNameAsync(int nRepID, string nOldLabelName, string strItemPath, string strNewName, string strLabelComment, object userState) {
            if ((this.CopyLabelByNameOperationCompleted == null)) {
                this.CopyLabelByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCopyLabelByNameOperationCompleted);
            }
            this.InvokeAsync("CopyLabelByName", new object[] {
                        nRepID,
                        nOldLabelName,
                        strItemPath,
                        strNewName,
                        strLabelComment}, this.CopyLabelByNameOperationCompleted, userState);
        }
        
        /// <summary>
        /// Skips event creation entirely when CopyLabelByNameCompleted has no subscribers.
        /// Otherwise it forwards the result array and error unchanged.
        /// </summary>
        private void OnCopyLabelByNameOperationCompleted(object arg) {
            if ((this.CopyLabelByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CopyLabelByNameCompleted(this, new CopyLabelByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same shape as CopyLabelByName, but the source label is named by a long ID instead of a
        /// string, and it uses its own SOAP action. lRes is again out only and is not sent.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("VaultAuthValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dorlaren.com/schemas/vault/CopyLabelByID", RequestNamespace="http://www.dorlaren.com/schemas/vault", ResponseNamespace="http://www.dorlaren.com/schemas/vault", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int CopyLabelByID(int nRepID, long nOldLabelID, string strItemPath, string strNewName, string strLabelComment, out VaultLabelResult lRes) {
            object[] results = this.Invoke("CopyLabelByID", new object[] {
                        nRepID,
                        nOldLabelID,
                        strItemPath,
                        strNewName,
                        strLabelComment});
            // Index 1 holds the label result and index 0 holds the status, just as in
            // CopyLabelByName.
            lRes = ((VaultLabelResult)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The long nOldLabelID stays in second place in the array to match the blocking method's
        /// parameter order.
        /// </summary>
        public System.IAsyncResult BeginCopyLabelByID(int nRepID, long nOldLabelID, string strItemPath, string strNewName, string strLabelComment, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CopyLabelByID", new object[] {
                        nRepID,
                        nOldLabelID,
                        strItemPath,
                        strNewName,
                        strLabelComment}, callback, asyncState);
        }
        
        /// <summary>
        /// Waits for completion and rethrows a failure before lRes is assigned.
        /// </summary>
        public int EndCopyLabelByID(System.IAsyncResult asyncResult, out VaultLabelResult lRes) {
            object[] results = this.EndInvoke(asyncResult);
            lRes = ((VaultLabelResult)(results[1]));
            return ((int)(results[0]));
        }
        
        public void CopyLabelByIDAsync(int nRepID, long nOldLabelID, string strItemPath, string strNewName, string strLabelComment) {
            this.CopyLabelByIDAsync(nRepID, nOldLabelID, strItemPath, strNewName, strLabelComment, null);
        }
        
        /// <summary>
        /// The delegate is created lazily once. Results come through CopyLabelByIDCompleted.
        /// </summary>
        public void CopyLabelByIDAsync(int nRepID, long nOldLabelID, string strItemPath, string strNewName, string strLabelComment, object userState) {
            if ((this.CopyLabelByIDOperationCompleted == null)) {
                this.CopyLabelByIDOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCopyLabelByIDOperationCompleted);
            }
            this.InvokeAsync("CopyLabelByID", new object[] {
                        nRepID,
                        nOldLabelID,
                        strItemPath,
                        strNewName,
                        strLabelComment}, this.CopyLabelByIDOperationCompleted, userState);
        }
        
        private void OnCopyLabelByIDOperationCompleted(object arg) {
            if ((this.CopyLabelByIDCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CopyLabelByIDCompleted(this, new CopyLabelByIDCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// vLabel is ref. The object the caller passes is serialized into the request, and the
        /// variable is then pointed at a new object deserialized from the response. Other
        /// references to the original object do not see the server's changes.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("VaultAuthValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dorlaren.com/schemas/vault/ReplaceLabel", RequestNamespace="http://www.dorlaren.com/schemas/vault", ResponseNamespace="http://www.dorlaren.com/schemas/vault", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ReplaceLabel(int nRepID, ref VaultReplaceLabelItem vLabel) {
            object[] results = this.Invoke("ReplaceLabel", new object[] {
                        nRepID,
                        vLabel});
            // Replaces the caller's reference with the returned item at index 1. Index 0 is the
            // status.
            vLabel = ((VaultReplaceLabelItem)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// Takes vLabel by value. The updated item is available only through EndReplaceLabel's out
        /// parameter.
        /// </summary>
        public System.IAsyncResult BeginReplaceLabel(int nRepID, VaultReplaceLabelItem vLabel, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReplaceLabel", new object[] {
                        nRepID,
                        vLabel}, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the call ends. The returned item replaces nothing the caller passed
        /// earlier; it arrives as a fresh out value.
        /// </summary>
        public int EndReplaceLabel(System.IAsyncResult asyncResult, out VaultReplaceLabelItem vLabel) {
            object[] results = this.EndInvoke(asyncResult);
            vLabel = ((VaultReplaceLabelItem)(results[1]));
            return ((int)(results[0]));
        }
        
        public void ReplaceLabelAsync(int nRepID, VaultReplaceLabelItem vLabel) {
            this.ReplaceLabelAsync(nRepID, vLabel, null);
        }
        
        /// <summary>
        /// The delegate is created once and then reused. The returned item reaches the caller
        /// through ReplaceLabelCompleted.
        /// </summary>
        public void ReplaceLabelAsync(int nRepID, VaultReplaceLabelItem vLabel, object userState) {
            if ((this.ReplaceLabelOperationCompleted == null)) {
                this.ReplaceLabelOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReplaceLabelOperationCompleted);
            }
            this.InvokeAsync("ReplaceLabel", new object[] {
                        nRepID,
                        vLabel}, this.ReplaceLabelOperationCompleted, userState);
        }
        
        private void OnReplaceLabelOperationCompleted(object arg) {
            if ((this.ReplaceLabelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReplaceLabelCompleted(this, new ReplaceLabelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same exchange as ReplaceLabel, with a VaultLabelItem. The item is sent, and the caller's
        /// variable is then replaced by the item the server returns.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("VaultAuthValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dorlaren.com/schemas/vault/AddLabel", RequestNamespace="http://www.dorlaren.com/schemas/vault", ResponseNamespace="http://www.dorlaren.com/schemas/vault", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int AddLabel(int nRepID, ref VaultLabelItem vLabel) {
            object[] results = this.Invoke("AddLabel", new object[] {
                        nRepID,
                        vLabel});
            // A new object from the response at index 1. Any values the server fills in appear
            // only on it, not on the object originally passed.
            vLabel = ((VaultLabelItem)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// vLabel goes out by value. Read the server's copy back through EndAddLabel.
        /// </summary>
        public System.IAsyncResult BeginAddLabel(int nRepID, VaultLabelItem vLabel, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AddLabel", new object[] {
                        nRepID,
                        vLabel}, callback, asyncState);
        }
        
        /// <summary>
        /// Rethrows any failure from the call before the out item is set.
        /// </summary>
        public int EndAddLabel(System.IAsyncResult asyncResult, out VaultLabelItem vLabel) {
            object[] results = this.EndInvoke(asyncResult);
            vLabel = ((VaultLabelItem)(results[1]));
            return ((int)(results[0]));
        }
        
        public void AddLabelAsync(int nRepID, VaultLabelItem vLabel) {
            this.AddLabelAsync(nRepID, vLabel, null);
        }
        
        /// <summary>
        /// Lazily creates the callback once. The outcome is delivered only through
        /// AddLabelCompleted.
        /// </summary>
        public void AddLabelAsync(int nRepID, VaultLabelItem vLabel, object userState) {
            if ((this.AddLabelOperationCompleted == null)) {
                this.AddLabelOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddLabelOperationCompleted);
            }
            this.InvokeAsync("AddLabel", new object[] {
                        nRepID,
                        vLabel}, this.AddLabelOperationCompleted, userState);
        }
        
        private void OnAddLabelOperationCompleted(object arg) {
            if ((this.AddLabelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AddLabelCompleted(this, new AddLabelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends only input values. There is no ref or out parameter, so the response carries just
        /// the int status.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("VaultAuthValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dorlaren.com/schemas/vault/DeleteLabel", RequestNamespace="http://www.dorlaren.com/schemas/vault", ResponseNamespace="http://www.dorlaren.com/schemas/vault", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int DeleteLabel(int nRepID, long nLabelID, string strItemPath) {
            object[] results = this.Invoke("DeleteLabel", new object[] {
                        nRepID,
                        nLabelID,
                        strItemPath});
            // With no ref or out parameters, the results array holds only the return value at
            // index 0.
            return ((int)(results[0]));
        }
        
        public System.IAsyncResult BeginDeleteLabel(int nRepID, long nLabelID, string strItemPath, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteLabel", new object[] {
                        nRepID,
                        nLabelID,
                        strItemPath}, callback, asyncState);
        }
        
        /// <summary>
        /// Waits for the call and rethrows any failure. Otherwise it returns the status only.
        /// </summary>
        public int EndDeleteLabel(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        public void DeleteLabelAsync(int nRepID, long nLabelID, string strItemPath) {
            this.DeleteLabelAsync(nRepID, nLabelID, strItemPath, null);
        }
        
        /// <summary>
        /// The delegate is created on first use. Subscribers to DeleteLabelCompleted receive the
        /// status.
        /// </summary>
        public void DeleteLabelAsync(int nRepID, long nLabelID, string strItemPath, object userState) {
            if ((this.DeleteLabelOperationCompleted == null)) {
                this.DeleteLabelOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteLabelOperationCompleted);
            }
            this.InvokeAsync("DeleteLabel", new object[] {
                        nRepID,
                        nLabelID,
                        strItemPath}, this.DeleteLabelOperationCompleted, userState);
        }
        
        /// <summary>
        /// When no handler is attached, the status and any error are discarded.
        /// </summary>
        private void OnDeleteLabelOperationCompleted(object arg) {
            if ((this.DeleteLabelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteLabelCompleted(this, new DeleteLabelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// A blocking call despite the name: "Begin" is part of the service operation name. Three
        /// ref values travel both ways. vhFav, nRowsRetrieved and strQryToken are all sent with
        /// their current values and then overwritten from the response, and the returned token is
        /// what the later GetHistoryQueryItems and EndHistoryQuery calls take.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("VaultAuthValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dorlaren.com/schemas/vault/BeginHistoryFavoriteQuery", RequestNamespace="http://www.dorlaren.com/schemas/vault", ResponseNamespace="http://www.dorlaren.com/schemas/vault", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int BeginHistoryFavoriteQuery(ref VaultHistoryFavorite vhFav, int nRowLimit, ref int nRowsRetrieved, ref string strQryToken) {
            object[] results = this.Invoke("BeginHistoryFavoriteQuery", new object[] {
                        vhFav,
                        nRowLimit,
                        nRowsRetrieved,
                        strQryToken});
            // Response layout is {status, vhFav, nRowsRetrieved, strQryToken}. For example, {0,
            // fav, 25, token} sets nRowsRetrieved to 25 and replaces the token.
            vhFav = ((VaultHistoryFavorite)(results[1]));
            nRowsRetrieved = ((int)(results[2]));
            strQryToken = ((string)(results[3]));
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous Begin wrapper of the operation named BeginHistoryFavoriteQuery, hence
        /// the doubled prefix. The ref values of the blocking form are passed by value here and
        /// come back through EndBeginHistoryFavoriteQuery.
        /// </summary>
        public System.IAsyncResult BeginBeginHistoryFavoriteQuery(VaultHistoryFavorite vhFav, int nRowLimit, int nRowsRetrieved, string strQryToken, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("BeginHistoryFavoriteQuery", new object[] {
                        vhFav,
                        nRowLimit,
                        nRowsRetrieved,
                        strQryToken}, callback, asyncState);
        }
        
        /// <summary>
        /// Unpacks the same four-element layout as the blocking form. Index 3 is the token needed
        /// for the later item and end calls.
        /// </summary>
        public int EndBeginHistoryFavoriteQuery(System.IAsyncResult asyncResult, out VaultHistoryFavorite vhFav, out int nRowsRetrieved, out string strQryToken) {
            object[] results = this.EndInvoke(asyncResult);
            vhFav = ((VaultHistoryFavorite)(results[1]));
            nRowsRetrieved = ((int)(results[2]));
            strQryToken = ((string)(results[3]));
            return ((int)(results[0]));
        }
        
        public void BeginHistoryFavoriteQueryAsync(VaultHistoryFavorite vhFav, int nRowLimit, int nRowsRetrieved, string strQryToken) {
            this.BeginHistoryFavoriteQueryAsync(vhFav, nRowLimit, nRowsRetrieved, strQryToken, null);
        }
        
        /// <summary>
        /// The delegate is created once. The token and row count reach subscribers through
        /// BeginHistoryQueryCompleted's sibling event, BeginHistoryFavoriteQueryCompleted.
        /// </summary>
        public void BeginHistoryFavoriteQueryAsync(VaultHistoryFavorite vhFav, int nRowLimit, int nRowsRetrieved, string strQryToken, object userState) {
            if ((this.BeginHistoryFavoriteQueryOperationCompleted == null)) {
                this.BeginHistoryFavoriteQueryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnBeginHistoryFavoriteQueryOperationCompleted);
            }
            this.InvokeAsync("BeginHistoryFavoriteQuery", new object[] {
                        vhFav,
                        nRowLimit,
                        nRowsRetrieved,
                        strQryToken}, this.BeginHistoryFavoriteQueryOperationCompleted, userState);
        }
        
        private void OnBeginHistoryFavoriteQueryOperationCompleted(object arg) {
            if ((this.BeginHistoryFavoriteQueryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.BeginHistoryFavoriteQueryCompleted(this, new BeginHistoryFavoriteQueryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// reqHQ is passed by value, so it is sent but never returned, unlike vhFav in the favorite
        /// variant. Only nRowsRetrieved and strQryToken are read back from the response.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("VaultAuthValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dorlaren.com/schemas/vault/BeginHistoryQuery", RequestNamespace="http://www.dorlaren.com/schemas/vault", ResponseNamespace="http://www.dorlaren.com/schemas/vault", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int BeginHistoryQuery(VaultHistoryQueryRequest reqHQ, int nRowLimit, ref int nRowsRetrieved, ref string strQryToken) {
            object[] results = this.Invoke("BeginHistoryQuery", new object[] {
                        reqHQ,
                        nRowLimit,
                        nRowsRetrieved,
                        strQryToken});
            // Because reqHQ is not returned, the row count sits at index 1 and the token at index
            // 2. That is one position earlier than in BeginHistoryFavoriteQuery, where they are at
            // 2 and 3. Copying the unpacking from one method to the other would misread the array.
            nRowsRetrieved = ((int)(results[1]));
            strQryToken = ((string)(results[2]));
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The Begin wrapper of the BeginHistoryQuery operation. The row count and token come back
        /// through EndBeginHistoryQuery.
        /// </summary>
        public System.IAsyncResult BeginBeginHistoryQuery(VaultHistoryQueryRequest reqHQ, int nRowLimit, int nRowsRetrieved, string strQryToken, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("BeginHistoryQuery", new object[] {
                        reqHQ,
                        nRowLimit,
                        nRowsRetrieved,
                        strQryToken}, callback, asyncState);
        }
        
        /// <summary>
        /// Uses the three-element layout {status, nRowsRetrieved, strQryToken}, matching the
        /// blocking form.
        /// </summary>
        public int EndBeginHistoryQuery(System.IAsyncResult asyncResult, out int nRowsRetrieved, out string strQryToken) {
            object[] results = this.EndInvoke(asyncResult);
            nRowsRetrieved = ((int)(results[1]));
            strQryToken = ((string)(results[2]));
            return ((int)(results[0]));
        }
        
        public void BeginHistoryQueryAsync(VaultHistoryQueryRequest reqHQ, int nRowLimit, int nRowsRetrieved, string strQryToken) {
            this.BeginHistoryQueryAsync(reqHQ, nRowLimit, nRowsRetrieved, strQryToken, null);
        }
        
        /// <summary>
        /// The delegate is created lazily. The returned token reaches subscribers of
        /// BeginHistoryQueryCompleted.
        /// </summary>
        public void BeginHistoryQueryAsync(VaultHistoryQueryRequest reqHQ, int nRowLimit, int nRowsRetrieved, string strQryToken, object userState) {
            if ((this.BeginHistoryQueryOperationCompleted == null)) {
                this.BeginHistoryQueryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnBeginHistoryQueryOperationCompleted);
            }
            this.InvokeAsync("BeginHistoryQuery", new object[] {
                        reqHQ,
                        nRowLimit,
                        nRowsRetrieved,
                        strQryToken}, this.BeginHistoryQueryOperationCompleted, userState);
        }
        
        private void OnBeginHistoryQueryOperationCompleted(object arg) {
            if ((this.BeginHistoryQueryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.BeginHistoryQueryCompleted(this, new BeginHistoryQueryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes the token returned by one of the begin-query calls, plus nStart and nEnd, which
        /// are sent exactly as given. vhiItems is ref: the array passed in is serialized into the
        /// request, and the variable is replaced by the array the server returns.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("VaultAuthValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dorlaren.com/schemas/vault/GetHistoryQueryItems", RequestNamespace="http://www.dorlaren.com/schemas/vault", ResponseNamespace="http://www.dorlaren.com/schemas/vault", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetHistoryQueryItems(string strQryToken, int nStart, int nEnd, ref VaultHistoryItem[] vhiItems) {
            object[] results = this.Invoke("GetHistoryQueryItems", new object[] {
                        strQryToken,
                        nStart,
                        nEnd,
                        vhiItems});
            // The response is {status, vhiItems}, so the returned items are at index 1.
            vhiItems = ((VaultHistoryItem[])(results[1]));
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The passed vhiItems goes out by value. The returned items are read through
        /// EndGetHistoryQueryItems.
        /// </summary>
        public System.IAsyncResult BeginGetHistoryQueryItems(string strQryToken, int nStart, int nEnd, VaultHistoryItem[] vhiItems, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetHistoryQueryItems", new object[] {
                        strQryToken,
                        nStart,
                        nEnd,
                        vhiItems}, callback, asyncState);
        }
        
        /// <summary>
        /// Rethrows a failed call before vhiItems is assigned.
        /// </summary>
        public int EndGetHistoryQueryItems(System.IAsyncResult asyncResult, out VaultHistoryItem[] vhiItems) {
            object[] results = this.EndInvoke(asyncResult);
            vhiItems = ((VaultHistoryItem[])(results[1]));
            return ((int)(results[0]));
        }
        
        public void GetHistoryQueryItemsAsync(string strQryToken, int nStart, int nEnd, VaultHistoryItem[] vhiItems) {
            this.GetHistoryQueryItemsAsync(strQryToken, nStart, nEnd, vhiItems, null);
        }
        
        /// <summary>
        /// The delegate is created on first use. Returned items reach subscribers of
        /// GetHistoryQueryItemsCompleted.
        /// </summary>
        public void GetHistoryQueryItemsAsync(string strQryToken, int nStart, int nEnd, VaultHistoryItem[] vhiItems, object userState) {
            if ((this.GetHistoryQueryItemsOperationCompleted == null)) {
                this.GetHistoryQueryItemsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetHistoryQueryItemsOperationCompleted);
            }
            this.InvokeAsync("GetHistoryQueryItems", new object[] {
                        strQryToken,
                        nStart,
                        nEnd,
                        vhiItems}, this.GetHistoryQueryItemsOperationCompleted, userState);
        }
        
        private void OnGetHistoryQueryItemsOperationCompleted(object arg) {
            if ((this.GetHistoryQueryItemsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetHistoryQueryItemsCompleted(this, new GetHistoryQueryItemsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// A blocking service call, not the End half of an asynchronous pair. It sends only the
        /// token from a begin-query call and returns just the int status.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("VaultAuthValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dorlaren.com/schemas/vault/EndHistoryQuery", RequestNamespace="http://www.dorlaren.com/schemas/vault", ResponseNamespace="http://www.dorlaren.com/schemas/vault", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int EndHistoryQuery(string strQryToken) {
            // The single-element array carries only the token, matching the one parameter.
            object[] results = this.Invoke("EndHistoryQuery", new object[] {
                        strQryToken});
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous Begin wrapper of the operation named EndHistoryQuery, hence the name.
        /// </summary>
        public System.IAsyncResult BeginEndHistoryQuery(string strQryToken, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("EndHistoryQuery", new object[] {
                        strQryToken}, callback, asyncState);
        }
        
        /// <summary>
        /// The End half of that wrapper. It waits for the call and returns only the status at index
        /// 0.
        /// </summary>
        public int EndEndHistoryQuery(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        public void EndHistoryQueryAsync(string strQryToken) {
            this.EndHistoryQueryAsync(strQryToken, null);
        }
        
        /// <summary>
        /// The delegate is created once. The status is delivered through EndHistoryQueryCompleted.
        /// </summary>
        public void EndHistoryQueryAsync(string strQryToken, object userState) {
            if ((this.EndHistoryQueryOperationCompleted == null)) {
                this.EndHistoryQueryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEndHistoryQueryOperationCompleted);
            }
            this.InvokeAsync("EndHistoryQuery", new object[] {
                        strQryToken}, this.EndHistoryQueryOperationCompleted, userState);
        }
        
        private void OnEndHistoryQueryOperationCompleted(object arg) {
            if ((this.EndHistoryQueryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EndHistoryQueryCompleted(this, new EndHistoryQueryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The blocking version-history counterpart of BeginHistoryFavoriteQuery, with nRepID and
        /// nStartVersion also sent. Six values go out, and the response layout is {status, hfav,
        /// nRowsRetrieved, strQryToken}, so nRepID, nRowLimit and nStartVersion are input only.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("VaultAuthValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dorlaren.com/schemas/vault/BeginVersionHistoryFavoriteQuery", RequestNamespace="http://www.dorlaren.com/schemas/vault", ResponseNamespace="http://www.dorlaren.com/schemas/vault", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int BeginVersionHistoryFavoriteQuery(ref VaultHistoryFavorite hfav, int nRepID, int nRowLimit, long nStartVersion, ref int nRowsRetrieved, ref string strQryToken) {
            object[] results = this.Invoke("BeginVersionHistoryFavoriteQuery", new object[] {
                        hfav,
                        nRepID,
                        nRowLimit,
                        nStartVersion,
                        nRowsRetrieved,
                        strQryToken});
            // Index 1 is hfav, index 2 the row count and index 3 the token. The inputs do not
            // shift these positions, because only ref values are returned.
            hfav = ((VaultHistoryFavorite)(results[1]));
            nRowsRetrieved = ((int)(results[2]));
            strQryToken = ((string)(results[3]));
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The Begin wrapper of BeginVersionHistoryFavoriteQuery. All six values are passed by
        /// value in the same order as the blocking method, so none of the ref results are available
        /// from this call itself.
        /// </summary>
        public System.IAsyncResult BeginBeginVersionHistoryFavoriteQuery(VaultHistoryFavorite hfav, int nRepID, int nRowLimit, long nStartVersion, int nRowsRetrieved, string strQryToken, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("BeginVersionHistoryFavoriteQuery", new object[] {
                        hfav,
                        nRepID,
                        nRowLimit,
                        nStartVersion,
                        nRowsRetrieved,
                        strQryToken}, callback, asyncState);
        }
    }
}
