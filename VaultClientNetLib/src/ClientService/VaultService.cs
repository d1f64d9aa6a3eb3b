namespace VaultClientNetLib.ClientService
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;




    public partial class VaultService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <remarks/>
        public event UpdateLabelCommentCompletedEventHandler UpdateLabelCommentCompleted;
        /// <remarks/>
        public event BeginTxImportCompletedEventHandler BeginTxImportCompleted;
        /// <remarks/>
        public event BlameRegionCompletedEventHandler BlameRegionCompleted;
        /// <remarks/>
        public event BeginDownloadFilesCompletedEventHandler BeginDownloadFilesCompleted;
        /// <remarks/>
        public event EndDownloadFilesCompletedEventHandler EndDownloadFilesCompleted;
        /// <remarks/>
        public event CheckOutFilesCompletedEventHandler CheckOutFilesCompleted;
        /// <remarks/>
        public event UndoCheckOutCompletedEventHandler UndoCheckOutCompleted;

        /// <remarks/>
        public event GetUserOptionsCompletedEventHandler GetUserOptionsCompleted;

        /// <remarks/>
        public event GetUserOptionsExCompletedEventHandler GetUserOptionsExCompleted;

        /// <remarks/>
        public event SetUserEmailOptionsCompletedEventHandler SetUserEmailOptionsCompleted;

        /// <remarks/>
        public event GetUserEmailOptionsCompletedEventHandler GetUserEmailOptionsCompleted;

        /// <remarks/>
        public event GetHistoryFavoritesCompletedEventHandler GetHistoryFavoritesCompleted;

        /// <remarks/>
        public event GetHistoryFavoriteItemCompletedEventHandler GetHistoryFavoriteItemCompleted;

        /// <remarks/>
        public event AddHistoryFavoriteCompletedEventHandler AddHistoryFavoriteCompleted;

        /// <remarks/>
        public event DeleteHistoryFavoriteCompletedEventHandler DeleteHistoryFavoriteCompleted;

        /// <remarks/>
        public event ModifyHistoryFavoriteCompletedEventHandler ModifyHistoryFavoriteCompleted;

        /// <remarks/>
        public event SetUserOptionsCompletedEventHandler SetUserOptionsCompleted;

        /// <remarks/>
        public event SetUserOptionsAndNotificationCriteriaCompletedEventHandler SetUserOptionsAndNotificationCriteriaCompleted;

        /// <remarks/>
        public event ListDeletedObjectsCompletedEventHandler ListDeletedObjectsCompleted;
        /// <remarks/>
        public event CopyLabelByNameCompletedEventHandler CopyLabelByNameCompleted;

        /// <remarks/>
        public event CopyLabelByIDCompletedEventHandler CopyLabelByIDCompleted;
        /// <remarks/>
        public event ReplaceLabelCompletedEventHandler ReplaceLabelCompleted;

        /// <remarks/>
        public event AddLabelCompletedEventHandler AddLabelCompleted;
        /// <remarks/>
        public event DeleteLabelCompletedEventHandler DeleteLabelCompleted;

        /// <remarks/>
        public event BeginHistoryFavoriteQueryCompletedEventHandler BeginHistoryFavoriteQueryCompleted;

        /// <remarks/>
        public event BeginHistoryQueryCompletedEventHandler BeginHistoryQueryCompleted;

        /// <remarks/>
        public event GetHistoryQueryItemsCompletedEventHandler GetHistoryQueryItemsCompleted;
    }
}
