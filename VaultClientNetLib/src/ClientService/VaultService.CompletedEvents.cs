/*
 * Supplies the SOAP client proxy with a VaultAuth header value and a cookie container, and defines
 * completion delegates and event argument types for its asynchronous calls. Operations with
 * nothing to return use plain AsyncCompletedEventArgs. Each argument class keeps the raw object
 * array of a finished call. It also hands the error, cancel flag and caller state to its base
 * class. In that array index 0 holds the operation's int return value, and the out or ref values
 * follow in parameter order. Every property calls RaiseExceptionIfNecessary before it touches the
 * array. A failed or cancelled call therefore throws as soon as a handler reads a result, instead
 * of yielding a half-filled value.
 */
namespace VaultClientNetLib.ClientService {
    using VaultLib;

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="VaultServiceSoap", Namespace="http://www.dorlaren.com/schemas/vault")]
    public partial class VaultService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        public VaultAuth VaultAuthValue = new VaultAuth();

        // Set Url before calling. The service keeps state (open queries, transactions) in the
        // ASP.NET session, so the session cookie is kept between calls.
        /// <remarks/>
        public VaultService() {
            // Transfer in VaultServiceTree gives its HttpWebRequest this same container. File
            // uploads and downloads therefore ride on the session the SOAP calls opened. If the
            // container is replaced after login, later requests lack the session cookie and the
            // server sees a new session.
            this.CookieContainer = new System.Net.CookieContainer();
        }

        // EndHistoryQueryAsync (other part) raises its completion through this event.
        /// <remarks/>
        public event EndHistoryQueryCompletedEventHandler EndHistoryQueryCompleted;

        /// <summary>
        /// These are ten private completion callbacks, one for each operation named in the field.
        /// They are null until assigned.
        /// </summary>
        private System.Threading.SendOrPostCallback ListDeletedObjectsOperationCompleted;
        private System.Threading.SendOrPostCallback CopyLabelByNameOperationCompleted;
        private System.Threading.SendOrPostCallback CopyLabelByIDOperationCompleted;
        private System.Threading.SendOrPostCallback ReplaceLabelOperationCompleted;
        private System.Threading.SendOrPostCallback AddLabelOperationCompleted;
        private System.Threading.SendOrPostCallback DeleteLabelOperationCompleted;
        private System.Threading.SendOrPostCallback BeginHistoryFavoriteQueryOperationCompleted;
        private System.Threading.SendOrPostCallback BeginHistoryQueryOperationCompleted;
        private System.Threading.SendOrPostCallback GetHistoryQueryItemsOperationCompleted;
        private System.Threading.SendOrPostCallback EndHistoryQueryOperationCompleted;
    }

    /// <remarks/>
    public delegate void UpdateLabelCommentCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void BeginTxImportCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void BlameRegionCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void BeginDownloadFilesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void EndDownloadFilesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void CheckOutFilesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void UndoCheckOutCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void GetUserOptionsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void GetUserOptionsExCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void SetUserEmailOptionsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void GetUserEmailOptionsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void GetHistoryFavoritesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void GetHistoryFavoriteItemCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void AddHistoryFavoriteCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void DeleteHistoryFavoriteCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void ModifyHistoryFavoriteCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void SetUserOptionsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void SetUserOptionsAndNotificationCriteriaCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    public delegate void ListDeletedObjectsCompletedEventHandler(object sender, ListDeletedObjectsCompletedEventArgs e);

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ListDeletedObjectsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        /// <summary>
        /// Holds the raw reply values in the order received: index 0 is the int return and index 1
        /// is the deleted-object list. The properties index it only after RaiseExceptionIfNecessary
        /// has passed, so a failed or cancelled call never reaches the array.
        /// </summary>
        private object[] results;

        /// <summary>
        /// The constructor is internal, so only code in this assembly builds these arguments. The
        /// error, cancel flag and user state go to AsyncCompletedEventArgs, which exposes them as
        /// Error, Cancelled and UserState.
        /// </summary>
        internal ListDeletedObjectsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public int Result {
            get {
                // Throws InvalidOperationException when the call was cancelled. When it failed, it
                // throws TargetInvocationException with Error as the inner exception. A handler
                // should check Cancelled and Error before reading Result.
                this.RaiseExceptionIfNecessary();
                // This is an unboxing cast. The slot must hold a boxed int, and a null or any
                // other type throws instead of yielding 0.
                return ((int)(this.results[0]));
            }
        }

        /// <remarks/>
        public VaultDeletedObject[] deletedlist {
            get {
                this.RaiseExceptionIfNecessary();
                // This is a reference cast, so a null slot comes back as null rather than
                // throwing. Callers should allow for a null list as well as an empty one.
                return ((VaultDeletedObject[])(this.results[1]));
            }
        }
    }

    /// <remarks/>
    public delegate void CopyLabelByNameCompletedEventHandler(object sender, CopyLabelByNameCompletedEventArgs e);

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CopyLabelByNameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        /// <summary>
        /// Uses the same layout as the ListDeletedObjects arguments: the int return is at index 0
        /// and a single result value is at index 1.
        /// </summary>
        private object[] results;

        internal CopyLabelByNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }

        /// <remarks/>
        public VaultLabelResult lRes {
            get {
                this.RaiseExceptionIfNecessary();
                // Index 1 holds the label result. Unlike the int at index 0, a null here passes
                // the cast and reaches the caller as null.
                return ((VaultLabelResult)(this.results[1]));
            }
        }
    }

    /// <remarks/>
    public delegate void CopyLabelByIDCompletedEventHandler(object sender, CopyLabelByIDCompletedEventArgs e);

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CopyLabelByIDCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        /// <summary>
        /// Matches CopyLabelByNameCompletedEventArgs slot for slot, with status at 0 and the
        /// VaultLabelResult at 1. The two classes differ only in which operation's reply they
        /// carry.
        /// </summary>
        private object[] results;

        internal CopyLabelByIDCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }

        /// <remarks/>
        public VaultLabelResult lRes {
            get {
                this.RaiseExceptionIfNecessary();
                return ((VaultLabelResult)(this.results[1]));
            }
        }
    }

    /// <remarks/>
    public delegate void ReplaceLabelCompletedEventHandler(object sender, ReplaceLabelCompletedEventArgs e);

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ReplaceLabelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal ReplaceLabelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }

        /// <remarks/>
        public VaultReplaceLabelItem vLabel {
            get {
                this.RaiseExceptionIfNecessary();
                // Index 1 here is a VaultReplaceLabelItem, not the VaultLabelResult of the copy
                // operations. Reusing a copy handler's cast on this slot would throw
                // InvalidCastException.
                return ((VaultReplaceLabelItem)(this.results[1]));
            }
        }
    }

    /// <remarks/>
    public delegate void AddLabelCompletedEventHandler(object sender, AddLabelCompletedEventArgs e);

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class AddLabelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal AddLabelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }

        /// <remarks/>
        public VaultLabelItem vLabel {
            get {
                this.RaiseExceptionIfNecessary();
                // For an added label, index 1 holds a VaultLabelItem, a third type distinct from
                // both the copy and replace results.
                return ((VaultLabelItem)(this.results[1]));
            }
        }
    }

    /// <remarks/>
    public delegate void DeleteLabelCompletedEventHandler(object sender, DeleteLabelCompletedEventArgs e);

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DeleteLabelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        /// <summary>
        /// Only Result reads this array, so only index 0 matters. Any further slots in the reply
        /// are never read.
        /// </summary>
        private object[] results;

        internal DeleteLabelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Reading Result is the only way a handler learns the operation's int outcome. As
                // in the other classes, that read throws first if the call failed or was
                // cancelled.
                return ((int)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public delegate void BeginHistoryFavoriteQueryCompletedEventHandler(object sender, BeginHistoryFavoriteQueryCompletedEventArgs e);

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class BeginHistoryFavoriteQueryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        /// <summary>
        /// Holds four reply values: index 0 the int return, 1 the history favorite, 2 the retrieved
        /// row count and 3 the query token string.
        /// </summary>
        private object[] results;

        internal BeginHistoryFavoriteQueryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }

        /// <remarks/>
        public VaultHistoryFavorite vhFav {
            get {
                this.RaiseExceptionIfNecessary();
                return ((VaultHistoryFavorite)(this.results[1]));
            }
        }

        /// <remarks/>
        public int nRowsRetrieved {
            get {
                this.RaiseExceptionIfNecessary();
                // The row count sits at index 2 because the favorite occupies index 1. The plain
                // history query keeps its count at index 1.
                return ((int)(this.results[2]));
            }
        }

        /// <remarks/>
        public string strQryToken {
            get {
                this.RaiseExceptionIfNecessary();
                // The token is cast as a reference type, so a null token comes back as null and
                // does not throw.
                return ((string)(this.results[3]));
            }
        }
    }

    /// <remarks/>
    public delegate void BeginHistoryQueryCompletedEventHandler(object sender, BeginHistoryQueryCompletedEventArgs e);

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class BeginHistoryQueryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        /// <summary>
        /// Holds three values, because this reply has no favorite: the int return at 0, the row
        /// count at 1 and the token at 2. A getter copied from the favorite variant without
        /// shifting its index would read the wrong slot. For example, taking index 2 as
        /// nRowsRetrieved here would unbox the token string and throw InvalidCastException.
        /// </summary>
        private object[] results;

        internal BeginHistoryQueryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }

        /// <remarks/>
        public int nRowsRetrieved {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[1]));
            }
        }

        /// <remarks/>
        public string strQryToken {
            get {
                this.RaiseExceptionIfNecessary();
                // The token is at index 2 here, versus index 3 in
                // BeginHistoryFavoriteQueryCompletedEventArgs.
                return ((string)(this.results[2]));
            }
        }
    }

    /// <remarks/>
    public delegate void GetHistoryQueryItemsCompletedEventHandler(object sender, GetHistoryQueryItemsCompletedEventArgs e);

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetHistoryQueryItemsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        /// <summary>
        /// Index 0 holds the int return and index 1 the array of history items.
        /// </summary>
        private object[] results;

        internal GetHistoryQueryItemsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }

        /// <remarks/>
        public VaultHistoryItem[] vhiItems {
            get {
                this.RaiseExceptionIfNecessary();
                // The items array passes through as a reference. A null slot yields null, and an
                // empty array yields an empty array.
                return ((VaultHistoryItem[])(this.results[1]));
            }
        }
    }

    /// <remarks/>
    public delegate void EndHistoryQueryCompletedEventHandler(object sender, EndHistoryQueryCompletedEventArgs e);

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class EndHistoryQueryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        /// <summary>
        /// Only index 0 is read, the int return of ending the history query.
        /// </summary>
        private object[] results;

        internal EndHistoryQueryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                // EndHistoryQueryCompleted hands handlers this class, so this getter is how they
                // see the outcome of ending the query.
                return ((int)(this.results[0]));
            }
        }
    }
}
