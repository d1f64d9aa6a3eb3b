/*
 * Commits or abandons a client's batched source-control transaction. To commit, EndTx locks the
 * repository inside one SQL transaction, opens a Vault transaction, and applies each request item
 * in order to a reference copy of the current tree. It then repairs checkouts that the namespace
 * changes invalidated, saves the new tree and closes the Vault transaction. The main SQL commit
 * happens only after every step reports S_OK; only then are trigger plugins fired and the new tree
 * cached. Pending-object rows, the tree manager's transaction slot and the session's
 * post-transaction cleanup are handled after failed commits as well as successful ones.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;

using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

using VaultLib;
using VaultServiceBase;
using VaultServiceSQL;
using VaultLib.WebProvider;
using Vault;

namespace VaultServiceAPILib
{
	public partial class VaultServiceAPI
	{ 
        #region SOAP Methods
        /// <summary>
        /// nTxAction 1 commits the items in vit and 0 only logs a client abort; any other value
        /// skips straight to session cleanup. The returned status is the code of the step that
        /// stopped the commit, or S_OK. On success the out values give the begin date in local
        /// time, the new revision, one response per item and the new tree. If no SQL connection can
        /// be opened, a VaultDbException is thrown instead.
        /// </summary>
        public static int EndTx(int nTxUserID, string strTxID, int nTxAction,
            VaultIntTx vit, out VaultDateTime dtTxBegin, out long nNewRevision, out VaultResponseItem[] responses,
            out VaultRepository repNew)
        {
            // Captured once so that the same login hostname goes into the transaction container
            // and into the lock release for undone checkouts.
            VaultLoginInfo vli = VaultLoginInfo.Current;
            // This status is threaded through every step. Each later step checks for S_OK before
            // running, so a non-OK code from an earlier step usually reaches the caller unchanged.
            // A failed commit can replace it.
            int currStatus = VaultResponseCode.S_OK;
            // Read before any connection is opened, so a null vit fails here with no database work
            // done.
            int nVitItemCount = vit.Items.Length;
            // Declared outside the try block so the finally block knows where request processing
            // stopped and can fill in the responses that were never produced.
            int nCurItemIndex = 0;
            // Stays 0 when the Vault transaction is never opened. The pending-object cleanup after
            // the commit still runs with this value.
            long txID = 0;
            VaultRepository repCurrent = null;
            // Collects the result IDs returned by lock releases and by re-checkouts. After a
            // successful commit, all of them are reported in a single checkout-change trigger
            // event.
            List<int> checkOutNotificationItems = new List<int>();

            // Commit, rollback and abort progress goes to this log manager, while per-connection
            // problems are logged through the connection itself.
            VaultLogManager m_logMgr = VaultServiceAPISystem.GetVaultLogManager();

            // All out parameters get defined values up front, because several failure paths return
            // without ever assigning them.
            dtTxBegin = VaultDate.EmptyDate();
            nNewRevision = 0;
            responses = null;
            repNew = null;

            // Only action 1 touches the database. Action 0 logs the abort, and every other value
            // falls through to the session cleanup below.
            if (nTxAction == 1)
            {
                // Start a new Transaction
                VaultSqlConn conn = null;
                // When this fails, the else branch near the end closes any connection it got and
                // throws. Post-transaction cleanup is then never reached.
                currStatus = VaultServiceAPISystem.GetOpenSqlConn(out conn);

                if (currStatus == VaultResponseCode.S_OK)
                {
                    // The container carries the shared state of this transaction between the
                    // request processors: connection, IDs, working tree, namespace changes,
                    // checkouts and undo lists. It is disposed in the finally block.
                    VaultTransactionContainer vtc = new VaultTransactionContainer();
                    // The tree manager is shared application state. It tracks in-progress
                    // repository transactions and holds the cached current tree that other
                    // requests read.
                    VaultTreeManager treeManager = (VaultTreeManager)VaultServiceBase.ApplicationState.Instance["TreeManager"];
                    // Remains 0 unless the repository lock succeeds. The finally block passes this
                    // value to EndingRepositoryTransaction regardless.
                    int repositoryTransactionIndex = 0;

                    // The finally block belonging to this try always ends the tree manager slot,
                    // disposes the container and closes the main connection, even when a request
                    // processor throws.
                    try
                    {
                        // Everything that changes the repository runs inside this SQL transaction.
                        // If it cannot begin, the status becomes DBL_EXEC_TX_BEGIN_FAILED and no
                        // lock is taken.
                        if (conn.BeginTransaction() == true)
                        {
                            // Holds the revision the transaction starts from. It stays -1 if the
                            // tree is never loaded, and it is what the end-of-transaction trigger
                            // reports as the prior revision.
                            long CurrRevID = -1;

                            //
                            // First lock the repository
                            //
                            try
                            {
                                conn.LogMessage(VaultLogEntryType.Debug, "Attempting to acquire repository lock.");
                                // The lock is taken inside the main SQL transaction, so concurrent
                                // EndTx calls on the same repository wait here. The commit log
                                // messages further down record the lock as released once the
                                // commit goes through.
                                currStatus = VaultSqlSCC.LockRepository(conn, vit.RepID);
                            }
                            catch (Exception flre)
                            {                                
                                conn.LogMessage(VaultLogEntryType.Error, "Failed to acquire repository lock: " + flre.Message);
                                // Any exception from the lock attempt is logged and turned into
                                // the status code 1202 instead of propagating. The method still
                                // reaches the rollback and the pending-object cleanup below.
                                currStatus = 1202;
                            }
                            if (currStatus == VaultResponseCode.S_OK)
                            {
                                // Beyond this point the tree manager is told that a transaction is
                                // running on this repository. It receives the pending Vault
                                // transaction ID once one is opened.
                                conn.LogMessage(VaultLogEntryType.Debug, "Acquired repository lock.");
                                //
                                // Next we mark in the tree manager that we are starting a new repository transaction
                                //
                                repositoryTransactionIndex = treeManager.StartingRepositoryTransaction(vit.RepID);

                                //
                                // Next, check for existance of previous tree.
                                //
                                try
                                {
                                    // Loads the repository's current tree into repCurrent. The two
                                    // catches below turn tree-build and database failures into a
                                    // null tree, which later becomes DBL_TREE_MISSING.
                                    VaultServiceAPISystem.GetCurrentTree(conn, vit.RepID, ref repCurrent);
                                }
                                catch (VaultBuildTreeException)
                                {
                                    // Just treat this as if there is no tree because
                                    // if we return a fail here we don't get to store the failure
                                    // in the repository transaction
                                    repCurrent = null;
                                }
                                catch (VaultDbException)
                                {
                                    // Just treat this as if there is no tree because
                                    // if we return a fail here we don't get to store the failure
                                    // in the repository transaction
                                    repCurrent = null;
                                }

                                // Without a current tree nothing can be applied; the else branch
                                // sets DBL_TREE_MISSING and the transaction is rolled back.
                                if (repCurrent != null)
                                {

                                    // Each of these should be concurrency enabled.  If we have a
                                    // concurrency violation, we should fail the checkin.

                                    // Open the transaction in the database
                                    dtTxBegin = !VaultDate.IsEmptyDate(vit.ImportTxBegin) ? vit.ImportTxBegin : VaultDateTime.Now;

                                    // The begin date is the import's date when vit carries one,
                                    // otherwise the current time. It is passed by reference, so
                                    // the open call can replace it. A non-zero ImportUserID marks
                                    // the transaction as an import.
                                    try
                                    {
                                        currStatus = VaultSqlSCC.OpenSCCTransaction(conn, nTxUserID
                                            , vit.RepID, vit.Comment
                                            , (0 != vit.ImportUserID)
                                            , ref txID, ref dtTxBegin);
                                        // Recorded only after the open call returns normally. If
                                        // it throws, the catch below sets 1302 and CurrRevID keeps
                                        // its earlier value.
                                        CurrRevID = repCurrent.RevID;

                                        //
                                        // Store the pending tx ID in the tree manager
                                        //
                                        treeManager.SetPendingRepositoryTxID(vit.RepID, repositoryTransactionIndex, txID); 
                                    }
                                    catch (VaultDbException)
                                    {
                                        // A database exception while opening the Vault transaction
                                        // becomes status 1302, which stops all further steps.
                                        currStatus = 1302;
                                    }
                                    if (currStatus == VaultResponseCode.S_OK)
                                    {
                                        // Responses are allocated only once the Vault transaction
                                        // is open. Failures before this point leave responses
                                        // null, and the finally block then fills nothing.
                                        responses = new VaultResponseItem[nVitItemCount];
                                        
                                        // The pre-scan below runs over the current tree before any
                                        // request is applied. It decides whether a branch sandbox
                                        // check is needed and which existing objects must be
                                        // recorded as pending.
                                        bool needsObliteration = false;
                                        StringBuilder sb = new StringBuilder();
                                        VaultFindFolderEntry entry = null;
                                        // Request items are read here without a null check, unlike
                                        // the processing loop further down.
                                        foreach(VaultRequestItem req in vit.Items)
                                        {
                                            // Move, Delete, Rename and Pin act on existing
                                            // objects, so the IDs of those objects are collected.
                                            if( req.Type == VaultRequestType.Move || req.Type == VaultRequestType.Delete
                                                || req.Type == VaultRequestType.Rename || req.Type == VaultRequestType.Pin )
                                            {
                                                // The path is resolved in the current tree, not the
                                                // new one. A path that does not resolve adds
                                                // nothing. For example, a Move of an object with ID
                                                // 12 and a Delete of an object with ID 40 produce
                                                // the list "12,40," including the trailing comma.
                                                entry = repCurrent.GetFFEObjectByPath( req.ItemPath );
                                                if( entry != null )
                                                {
                                                    sb.Append(entry.FSObject.ID.ToString() + ",");
                                                }
                                            }
                                            else if( req.Type == VaultRequestType.BranchFolder || req.Type == VaultRequestType.CopyBranch || req.Type == VaultRequestType.Snapshot || req.Type == VaultRequestType.AddFileByReference )
                                            {
                                                // Branch, copy-branch, snapshot and add-by-reference
                                                // requests all trigger one sandbox check for the
                                                // session, however many of them there are.
                                                needsObliteration = true;
                                            }
                                        }

                                        if(needsObliteration)
                                        {
                                            // Runs on the main connection, inside the main SQL
                                            // transaction, before any request is applied.
                                            VaultSqlSCC.CheckSessionBranchSandboxForObliteration(conn, VaultLoginInfo.Current.SessionID);
                                        }

                                        // The pending objects are written through a second
                                        // connection with its own transaction, committed here
                                        // independently of the main transaction. The rows
                                        // therefore persist whatever happens to the main commit,
                                        // and they are deleted again after it.
                                        if( sb.Length > 0 )
                                        {
                                            VaultSqlConn pendingObjectConn = null;
                                            // A failure to open this second connection is reported
                                            // further down as DBL_EXEC_TX_FAILED rather than as
                                            // the connection's own code.
                                            currStatus = VaultServiceAPISystem.GetOpenSqlConn(out pendingObjectConn);
                                            if(currStatus == VaultResponseCode.S_OK)
                                            {
                                                try
                                                {
                                                if (pendingObjectConn.BeginTransaction() == true)
                                                {
                                                    try
                                                    {
                                                        // The checkout list is locked inside the second
                                                        // transaction before the pending rows are added. A
                                                        // database exception from the lock becomes
                                                        // DBL_EXEC_TX_FAILED.
                                                        currStatus = VaultSqlSCC.LockCheckoutList(pendingObjectConn, repCurrent.RepID, AppLockType.LockforCheckInSCC );
                                                    }
                                                    catch (VaultDbException) { currStatus = VaultResponseCode.DBL_EXEC_TX_FAILED; }

                                                    if (currStatus == VaultResponseCode.S_OK)
                                                    {
                                                        // Any non-OK result from adding the rows is reported
                                                        // as DBL_EXEC_TX_FAILED. The second transaction is
                                                        // then rolled back.
                                                        if (VaultSqlSCC.AddPendingTransactionObjects(pendingObjectConn, repCurrent.RepID, txID, sb.ToString()) != VaultResponseCode.S_OK)
                                                        {
                                                            currStatus = VaultResponseCode.DBL_EXEC_TX_FAILED;
                                                        }                             
                                                    }

                                                    if (currStatus == VaultResponseCode.S_OK)
                                                    {
                                                        // A failed commit of the pending rows sets
                                                        // DBL_EXEC_TX_COMMIT_FAILED. That stops request
                                                        // processing, and the main transaction is later
                                                        // rolled back.
                                                        bool txResult = pendingObjectConn.CommitTransaction();
                                                        if (txResult == false)
                                                            currStatus = VaultResponseCode.DBL_EXEC_TX_COMMIT_FAILED;
                                                    }
                                                    else
                                                    {
                                                        pendingObjectConn.RollbackTransaction();
                                                    } 
                                                }
                                                else { currStatus = VaultResponseCode.DBL_EXEC_TX_BEGIN_FAILED; }
                                                }
                                                finally
                                                {
                                                    // The second connection is closed whether its
                                                    // transaction committed, rolled back or threw.
                                                    pendingObjectConn.CloseConn();
                                                }
                                            }
                                            else
                                            {
                                                currStatus = VaultResponseCode.DBL_EXEC_TX_FAILED;
                                            }                                    
                                        }
                                        
                                    }
                                    // create the tx structure            
                                    if (currStatus == VaultResponseCode.S_OK)
                                    {
                                        // This is a non concurrency thing that happens after the concurrency enabled open succeeds
                                        vtc.dtBeginTx = dtTxBegin;
                                        // Processors receive the main connection through the
                                        // container, so their database writes belong to the main
                                        // SQL transaction and are undone by its rollback.
                                        vtc.IntermediateTx = vit;
                                        vtc.SQLConn = conn;
										vtc.TxID = txID;
										// TxItem starts at 0 and is incremented before each item
										// is handled. For example, while the third item (index 2)
										// is processed, TxItem is 3.
										vtc.TxItem = 0;
										vtc.UserID = nTxUserID;
                                        vtc.Hostname = vli.LoginHostname;
                                        ArrayList arrMoveRenameReqs = new ArrayList();

                                        // repNew and vtc.Rep are the same object, built from the
                                        // current tree for this transaction ID, and the processors
                                        // change it as they apply requests. The caller gets it
                                        // through repNew even if a later step fails. The tree
                                        // manager caches it only after a successful commit.
                                        repNew = vtc.Rep = repCurrent.ReferenceCopy(vtc.TxID, vtc.NewParentPaths);
                                        VaultRequestItem curr = null;

                                        // iterate through the requests
                                        nCurItemIndex = vtc.TxItem;
                                        // Requests are applied strictly in the order the client
                                        // sent them. Each one sees the tree as changed by the
                                        // requests before it.
                                        for (; nCurItemIndex < vit.Items.Length; nCurItemIndex++)
                                        {
                                            vtc.TxItem += 1;
                                            curr = vit.Items[nCurItemIndex];

                                            // A null item gets no response here and does not stop
                                            // the loop, though TxItem has already counted it. Its
                                            // slot stays null unless the finally block later
                                            // reaches it.
                                            if (curr != null)
                                            {
                                                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "EndTx: Applying " + VaultRequestType.GetRequestTypeName(curr.Type) + " to " + curr.ItemPath );
                                                // A request type with no case here gets no response
                                                // and leaves currStatus unchanged, so processing
                                                // continues with the next item.
                                                switch (curr.Type)
                                                {
                                                    case VaultRequestType.CheckIn:
                                                        VaultResponseCheckIn tmpResponseCheckIn = new VaultResponseCheckIn();
                                                        // In every case the processor's result is stored
                                                        // both as the item's response status and as
                                                        // currStatus. The check after the switch therefore
                                                        // stops the loop on the first failing item. CheckIn
                                                        // and AddFile use Process calls; the other types use
                                                        // PreCheckProcess calls with true.
                                                        tmpResponseCheckIn.Status = currStatus = VaultTransaction.ProcessCheckIn(currStatus,
                                                            (VaultRequestCheckIn)curr, tmpResponseCheckIn, vtc);
                                                        responses[nCurItemIndex] = tmpResponseCheckIn;
                                                        break;

                                                    case VaultRequestType.AddFile:
                                                        VaultResponseAddFile tmpResponseAddFile = new VaultResponseAddFile();
                                                        tmpResponseAddFile.Status = currStatus = VaultTransaction.ProcessAddFile(currStatus,
                                                            (VaultRequestAddFile)curr, tmpResponseAddFile, vtc);
                                                        responses[nCurItemIndex] = tmpResponseAddFile;
                                                        break;

                                                    case VaultRequestType.AddFolder:
                                                        VaultResponseAddFolder tmpResponseAddFolder = new VaultResponseAddFolder();
                                                        tmpResponseAddFolder.Status = currStatus = VaultTransaction.PreCheckProcessAddFolder(currStatus,
                                                            (VaultRequestAddFolder)curr, true, tmpResponseAddFolder, vtc);
                                                        responses[nCurItemIndex] = tmpResponseAddFolder;
                                                        break;

                                                    case VaultRequestType.ChangeProperty:
                                                        VaultResponseChangeProperty tmpResponseChangeProperty = new VaultResponseChangeProperty();
                                                        tmpResponseChangeProperty.Status = currStatus = VaultTransaction.PreCheckProcessChangeProperty(currStatus,
                                                            (VaultRequestChangeProperty)curr, tmpResponseChangeProperty, true, vtc);
                                                        responses[nCurItemIndex] = tmpResponseChangeProperty;
                                                        break;

                                                    case VaultRequestType.ChangeExtProperty:
                                                        VaultResponseChangeExtProperty tmpResponseCEP = new VaultResponseChangeExtProperty();
                                                        // The response object is created here but not passed
                                                        // to this processor; only its status is set from the
                                                        // result.
                                                        tmpResponseCEP.Status = currStatus = VaultTransaction.PreCheckProcessSetExtProperties(currStatus, (VaultRequestChangeExtProperty)curr, true, vtc);
                                                        responses[nCurItemIndex] = tmpResponseCEP;
                                                        break;

                                                    case VaultRequestType.Pin:
                                                        VaultResponseItem tmpPinResponseItem = new VaultResponseItem();
                                                        tmpPinResponseItem.Status = currStatus = VaultTransaction.PreCheckProcessPin(currStatus,
                                                            (VaultRequestPin)curr, true, vtc);
                                                        responses[nCurItemIndex] = tmpPinResponseItem;
                                                        break;

                                                    case VaultRequestType.Unpin:
                                                        VaultResponseItem tmpUnpinResponseItem = new VaultResponseItem();
                                                        tmpUnpinResponseItem.Status = currStatus = VaultTransaction.PreCheckProcessUnpin(currStatus,
                                                            (VaultRequestUnpin)curr, true, vtc);
                                                        responses[nCurItemIndex] = tmpUnpinResponseItem;
                                                        break;

                                                    case VaultRequestType.Share:
                                                        VaultResponseItem tmpShareResponseItem = new VaultResponseItem();
                                                        tmpShareResponseItem.Status = currStatus = VaultTransaction.PreCheckProcessShare(currStatus,
                                                            (VaultRequestShare)curr, true, vtc);
                                                        responses[nCurItemIndex] = tmpShareResponseItem;
                                                        break;

                                                    case VaultRequestType.BranchFolder:
                                                    case VaultRequestType.CopyBranch:
                                                    case VaultRequestType.Snapshot:
                                                    case VaultRequestType.AddFileByReference:
                                                        VaultResponseItem tmpBranchOrSnapResponse = new VaultResponseItem();
                                                        // Receives the session ID, the same one the sandbox
                                                        // check in the pre-scan used for these four request
                                                        // types.
                                                        tmpBranchOrSnapResponse.Status = currStatus = VaultTransaction.PreCheckProcessBranchOrSnapshot(currStatus,
                                                            VaultLoginInfo.Current.SessionID, (VaultRequestBranch)curr, true , vtc);
                                                        responses[nCurItemIndex] = tmpBranchOrSnapResponse;
                                                        break;

                                                    case VaultRequestType.Rollback:
                                                        VaultResponseRollback tmpResponseRollback = new VaultResponseRollback();
                                                        tmpResponseRollback.Status = currStatus = VaultTransaction.PreCheckProcessRollback(currStatus, (VaultRequestRollback)curr, true, vtc);
                                                        responses[nCurItemIndex] = tmpResponseRollback;
                                                        break;

                                                    case VaultRequestType.Move:
                                                        VaultResponseItem tmpMoveResponseItem = new VaultResponseItem();
                                                        tmpMoveResponseItem.Status = currStatus = VaultTransaction.PreCheckProcessMove(currStatus,
                                                            (VaultRequestMove)curr, true, vtc);
                                                        responses[nCurItemIndex] = tmpMoveResponseItem;
                                                        arrMoveRenameReqs.Add(curr);
                                                        break;

                                                    case VaultRequestType.Rename:
                                                        VaultResponseItem tmpRenameResponseItem = new VaultResponseItem();
                                                        tmpRenameResponseItem.Status = currStatus = VaultTransaction.PreCheckProcessRename(currStatus,
                                                            (VaultRequestRename)curr, true, vtc);
                                                        responses[nCurItemIndex] = tmpRenameResponseItem;
                                                        arrMoveRenameReqs.Add(curr);
                                                        break;

                                                    case VaultRequestType.Delete:
                                                    case VaultRequestType.DestroyBranch:
                                                        VaultResponseDelete tmpResponseDelete = new VaultResponseDelete();
                                                        // DestroyBranch shares the delete processor, so both
                                                        // request types must arrive as VaultRequestDelete.
                                                        tmpResponseDelete.Status = currStatus = VaultTransaction.PreCheckProcessDelete(currStatus,
                                                            (VaultRequestDelete)curr, tmpResponseDelete, true, vtc);
                                                        responses[nCurItemIndex] = tmpResponseDelete;
                                                        arrMoveRenameReqs.Add(curr);
                                                        break;

                                                    case VaultRequestType.Undelete:
                                                        VaultResponseItem tmpUndeleteResponseItem = new VaultResponseItem();
                                                        tmpUndeleteResponseItem.Status = currStatus = VaultTransaction.PreCheckProcessUndelete(currStatus,
                                                            (VaultRequestUndelete)curr, true, vtc);
                                                        responses[nCurItemIndex] = tmpUndeleteResponseItem;
                                                        break;

                                                    case VaultRequestType.Obliterate:
                                                    {                            
                                                        VaultResponseObliterate tmpObliterateResponse = new VaultResponseObliterate();
                                                        VaultStringColl obliteratedFolders = new VaultStringColl();
                                                        VaultStringColl branchedFolders = new VaultStringColl();
                                                        // Both collections are filled by the processor. They
                                                        // are then copied into the response as string
                                                        // arrays: the obliterated objects and the branched
                                                        // folders reported as conflicts.
                                                        tmpObliterateResponse.Status = currStatus = VaultTransaction.PreCheckProcessObliterate(currStatus,
                                                            (VaultRequestObliterate)curr, 
                                                            ref obliteratedFolders,
                                                            ref branchedFolders,
                                                            true, 
                                                            vtc);                            
                                                        tmpObliterateResponse.BranchedConflicts = (string[])branchedFolders.ToArray(typeof(string));
                                                        tmpObliterateResponse.ObliteratedObjects = (string[])obliteratedFolders.ToArray(typeof(string));
                                                        responses[nCurItemIndex] = tmpObliterateResponse;  
                                                    }
                                                    break;

                                                }
                                                VaultServiceAPISystem.LogMessage(VaultLogEntryType.Debug, "EndTx: Finished Applying " + VaultRequestType.GetRequestTypeName(curr.Type) + " to " + curr.ItemPath);

                                                // Breaking leaves nCurItemIndex on the failed item,
                                                // whose response is already set. The finally block
                                                // fills only the slots after it.
                                                if (currStatus != VaultResponseCode.S_OK)
                                                {
                                                    // we're choking - probably because of a concurrency violation
                                                    break;
                                                }                      
                                            }
                                        }

                                        // Checkout repair runs only when the applied requests
                                        // recorded at least one namespace change.
                                        if (currStatus == VaultResponseCode.S_OK && vtc.NamespaceChangeList.Count > 0)
                                        {
                                            VaultFSObjects fsObjects;
                                            int fileOffset;
                                            fileOffset = 0;
                                            fsObjects = new VaultFSObjects();

                                            // The checkout list may already have been loaded into
                                            // the container during processing; it is fetched only
                                            // when still null.
                                            if (vtc.CheckOuts == null)
                                            {
                                                try
                                                {
                                                    bool hasChildCheckOuts = false;
                                                    VaultCheckOutItemColl checkOutItems = null;
                                                    VaultCheckOutReleaseColl checkOutReleaseItems = null;

                                                    // Checkouts are read through the container's
                                                    // connection for the new tree's repository and
                                                    // revision. A non-OK result or any exception becomes
                                                    // DBL_REPOSITORY_ACCESS_ERROR, which stops the
                                                    // commit.
                                                    currStatus = VaultSqlSCC.GetFSLockChanges(vtc.SQLConn, false
                                                        , vtc.Rep.RepID, 0, -1, vtc.Rep.RevID, 1
                                                        , ref hasChildCheckOuts, ref checkOutItems, ref checkOutReleaseItems);

                                                    if (currStatus == VaultResponseCode.S_OK)
                                                    {
                                                        vtc.CheckOuts = checkOutItems;
                                                    }
                                                    else
                                                    {
                                                        currStatus = VaultResponseCode.DBL_REPOSITORY_ACCESS_ERROR;
                                                    }
                                                }
                                                catch (Exception gflcEx)
                                                {
                                                    vtc.SQLConn.LogException( gflcEx ); 
                                                    currStatus = VaultResponseCode.DBL_REPOSITORY_ACCESS_ERROR;
                                                }
                                            }

                                            if (currStatus == VaultResponseCode.S_OK)
                                            {
                                                if (vtc.CheckOuts != null)
                                                {
                                                    // do we have any check outs?                                            
                                                    if (vtc.CheckOuts.Count > 0)
                                                    {
                                                        ArrayList undoCheckoutRequests = new ArrayList();
                                                        List<VaultNamespaceChangeCheckOut> checkOutRequests = new List<VaultNamespaceChangeCheckOut>();

                                                        // walk through outstanding check outs
                                                        foreach (VaultCheckOutItem chk in vtc.CheckOuts)
                                                        {
                                                            // Every user of every checked-out file is examined,
                                                            // so one file can produce several undo and redo
                                                            // requests.
                                                            foreach (VaultCheckOutUser user in chk.CheckOutUsers)
                                                            {
                                                                bool needsUndo = false;
                                                                bool needsRedo = false;
                                                                string newPath = String.Empty;

                                                                // The checkout's old repository path is looked up in
                                                                // the new tree. If it no longer resolves, that
                                                                // user's checkout is undone, whoever holds it.
                                                                if (vtc.Rep.GetObjectsByPath(user.RepPath, out fsObjects, out fileOffset) != VaultResponseCode.S_OK)
                                                                {
                                                                    needsUndo = true;
                                                                }

                                                                // Only checkouts held by the user running this
                                                                // commit can be moved to a new path. Checkouts held
                                                                // by others that still resolve are left untouched.
                                                                if (!needsUndo && string.Compare(user.Name, VaultLoginInfo.Current.LoginVaultUser.Login, true) == 0)
                                                                {
                                                                    newPath = vtc.NamespaceChangeList.GetNewPath(user.RepPath);
                                                                    needsUndo = needsRedo = (String.Compare(newPath, user.RepPath, true) != 0);
                                                                }

                                                                if (needsUndo)
                                                                {
                                                                    VaultRequestUndoCheckOut undoCheckOutRequest = new VaultRequestUndoCheckOut();
                                                                    undoCheckOutRequest.Hostname = user.Hostname;
                                                                    undoCheckOutRequest.ID = chk.FileID;
                                                                    undoCheckOutRequest.ItemPath = user.RepPath;
                                                                    undoCheckoutRequests.Add(undoCheckOutRequest);
                                                                }

                                                                if (needsRedo)
                                                                {
                                                                    VaultNamespaceChangeCheckOut checkOutRequest =  new VaultNamespaceChangeCheckOut();
                                                                    checkOutRequest.ObjID = chk.FileID;
                                                                    checkOutRequest.FolderObjID = user.FolderID;
                                                                    // The version ID comes from the last object returned
                                                                    // by the lookup of the old path above, which
                                                                    // succeeded for every redo.
                                                                    checkOutRequest.TargetObjVerID = fsObjects[fsObjects.Count - 1].ObjVerID;
                                                                    checkOutRequest.CheckOutType = user.LockType;
                                                                    checkOutRequest.Comment = user.Comment;
                                                                    checkOutRequest.Hostname = user.Hostname;
                                                                    checkOutRequest.ItemPath = newPath;
                                                                    string newLocalPath = string.Empty;
                                                                    // The local path is kept only when the item stays in
                                                                    // the same repository folder. For example, /src/a.cs
                                                                    // renamed to /src/b.cs turns local C:\w\src\a.cs
                                                                    // into C:\w\src\b.cs, while a move to /lib/a.cs
                                                                    // leaves the local path empty.
                                                                    if (String.Compare(RepositoryPath.GetFolder(user.RepPath), RepositoryPath.GetFolder(newPath), true ) == 0)
                                                                    {
                                                                        newLocalPath = Path.Combine(Path.GetDirectoryName(user.LocalPath), RepositoryPath.GetLeafName(newPath));
                                                                    }
                                                                    checkOutRequest.LocalPath = newLocalPath;
                                                                    checkOutRequest.MiscInfo = user.MiscInfo;
                                                                    checkOutRequests.Add(checkOutRequest);
                                                                }
                                                            }

                                                        }

                                                        // Re-checkouts are nested inside this block. That
                                                        // loses nothing, because every redo also set
                                                        // needsUndo and so produced an undo request.
                                                        if (undoCheckoutRequests.Count > 0)
                                                        {
                                                            try
                                                            {
                                                                // This time the checkout list is locked on the main
                                                                // connection, so the lock and the release below are
                                                                // part of the main SQL transaction.
                                                                currStatus = VaultSqlSCC.LockCheckoutList(conn, repCurrent.RepID, AppLockType.LockforCheckInSCC);
                                                            }
                                                            catch (VaultDbException)
                                                            {
                                                                currStatus = VaultResponseCode.DBL_EXEC_TX_FAILED;
                                                            }

                                                            if (currStatus == VaultResponseCode.S_OK)
                                                            {
                                                                int checkOutResultId = -1;
                                                                // Releases all collected undo requests in one call.
                                                                // A result ID is kept for the later notification
                                                                // only on success and when it is not -1.
                                                                currStatus = ReleaseLocks(conn, vli.LoginHostname, vit.RepID, nTxUserID, undoCheckoutRequests, false, false, out checkOutResultId);
                                                                if (currStatus == VaultResponseCode.S_OK && checkOutResultId != -1)
                                                                {
                                                                    checkOutNotificationItems.Add(checkOutResultId);
                                                                }
                                                            }


                                                            if (currStatus == VaultResponseCode.S_OK && checkOutRequests.Count > 0)
                                                            {
                                                                // The checkout XML is built from resource templates:
                                                                // an opening root, one formatted element per
                                                                // request, and a closing root. Paths are
                                                                // HTML-encoded so characters such as & or < cannot
                                                                // break the XML.
                                                                string tempItemCheckOutXml = VaultServiceAPISystem.GetResourceString("SqlXmlLockItems");
                                                                StringBuilder sbXml = new StringBuilder();
                                                                sbXml.Append(VaultServiceAPISystem.GetResourceString("SqlXmlOpenRoot"));
                                                                for (int coIndex = 0; coIndex < checkOutRequests.Count; coIndex++)
                                                                {
                                                                    VaultNamespaceChangeCheckOut checkoutRequest = checkOutRequests[coIndex];

                                                                    // Each request's search path is turned into two
                                                                    // 64-bit values from its MD5 hash, and both are
                                                                    // written into the item's XML element.
                                                                    long hash = 0;
                                                                    long xtrahash = 0;
                                                                    Misc.ConvertStringToMD5BufferSqlInt64s(checkoutRequest.SearchItemPath, out hash, out xtrahash);

                                                                    sbXml.AppendFormat(tempItemCheckOutXml,
                                                                        coIndex,
                                                                        checkoutRequest.ObjID,
                                                                        checkoutRequest.TargetObjVerID,
                                                                        checkoutRequest.FolderObjID,
                                                                        checkoutRequest.CheckOutType,
                                                                        HttpUtility.HtmlEncode(checkoutRequest.ItemPath),
                                                                        HttpUtility.HtmlEncode(checkoutRequest.LocalPath),
                                                                        hash, xtrahash);
                                                                }
                                                                sbXml.Append(VaultServiceAPISystem.GetResourceString("SqlXmlCloseRoot"));
                                                            
                                                                try
                                                                {
                                                                    int checkOutResultId = -1;
                                                                    HybridDictionary htStatic = null;

                                                                    // All re-checkouts go in a single call. It uses the
                                                                    // transaction's comment and the MiscInfo of the
                                                                    // first request for every item.
                                                                    currStatus = VaultSqlSCC.CheckOutItems(conn, nTxUserID, vit.RepID, VaultLoginInfo.Current.LoginHostname,
                                                                        sbXml.ToString(), vit.Comment, checkOutRequests[0].MiscInfo, ref checkOutResultId, ref htStatic );
                                                                    if (currStatus == VaultResponseCode.S_OK && checkOutResultId != -1)
                                                                    {
                                                                        checkOutNotificationItems.Add(checkOutResultId);
                                                                    }

                                                                    // Check static hash status.
                                                                    if (currStatus == VaultResponseCode.S_OK)
                                                                    {
                                                                        // The per-item statuses returned in htStatic are
                                                                        // scanned, and the first non-OK one found becomes
                                                                        // the overall status, which fails the commit.
                                                                        foreach (DictionaryEntry item in htStatic)
                                                                        {
                                                                            int status = (int)item.Value;
                                                                            if (status != VaultResponseCode.S_OK)
                                                                            {
                                                                                currStatus = status;
                                                                                break;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch(VaultDbException vdbex)
                                                                {
                                                                    // A database exception carries its own status code;
                                                                    // any other exception is logged and reported as
                                                                    // DBL_REPOSITORY_XML_ERROR.
                                                                    currStatus = vdbex.StatusCode;
                                                                }
                                                                catch (Exception xmlEx)
                                                                {
                                                                    conn.LogException(xmlEx);
                                                                    currStatus = VaultResponseCode.DBL_REPOSITORY_XML_ERROR;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // The new tree is saved only when processing and checkout
                                        // repair both succeeded. It is still inside the main SQL
                                        // transaction, so a later failure rolls the save back.
                                        if (currStatus == VaultResponseCode.S_OK)
                                        {
                                            // SAVE OUT THE TREE, with undos
                                            currStatus = SaveRepository(vtc, repCurrent, repNew);
                                            
                                            if (currStatus == VaultResponseCode.S_OK && vtc.UndoCheckouts.Count > 0)
                                            {
                                                int checkOutResultId = -1;
                                                // Releases the undo-checkout requests collected in
                                                // the container during processing, through the same
                                                // connection. Unlike the earlier release, the last
                                                // flag here is true.
                                                currStatus = ReleaseLocks(vtc.SQLConn, vli.LoginHostname, vit.RepID, vtc.UserID, vtc.UndoCheckouts, false, true, out checkOutResultId);
                                                if (currStatus == VaultResponseCode.S_OK && checkOutResultId != -1)
                                                {
                                                    checkOutNotificationItems.Add(checkOutResultId);
                                                }
                                            }

                                            if (currStatus == VaultResponseCode.S_OK)
                                            {
                                                try
                                                {
                                                    // Closing the Vault transaction is the last database
                                                    // step before the commit. A database exception here
                                                    // sets that exception's status code.
                                                    currStatus = VaultSqlSCC.CloseSCCTransaction(conn, nTxUserID, vit.RepID, vtc.TxID);
                                                    if (currStatus == VaultResponseCode.S_OK)
                                                    {
                                                        // The new revision number is the Vault transaction
                                                        // ID itself.
                                                        nNewRevision = vtc.TxID;

                                                        // And we need to clear undercutting Sharefolders (and their descendents)
                                                        repNew.CleanShareFolderEntries();

                                                        // We need to generate inheritance change for root checked in folders
                                                        foreach (VaultFolder folder in vtc.ClosedOutRootFolders)
                                                        {
                                                            // Each root folder closed out during processing is
                                                            // passed the old revision, the new revision and the
                                                            // new tree's shared items.
                                                            folder.CloseOutParentFolder(repCurrent.RevID, nNewRevision, repNew.SharedItems);
                                                        }

                                                        if(vtc.RefreshSecurityAssignments)
                                                        {
                                                            // A failed refresh of security assignments only logs
                                                            // a warning naming the repository. The status stays
                                                            // S_OK and the commit proceeds.
                                                            if(VaultSqlSCC.RefreshSecurityAssignments(conn, repCurrent.RepID, vtc.TxID, repCurrent.RevID ) != VaultResponseCode.S_OK)
                                                            {
                                                                conn.LogMessage(VaultLogEntryType.Warning, string.Format(VaultServiceAPISystem.GetResourceString("FailRefreshSecurityRights" ), repNew.RepName));
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (VaultDbException vde)
                                                {
                                                    currStatus = vde.StatusCode;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    currStatus = VaultResponseCode.DBL_TREE_MISSING;
                                }
                            }

                            // Optional tree verification, switched on by a system setting, runs
                            // before the commit, so a verification failure rolls back the whole
                            // transaction.
                            if( currStatus == VaultResponseCode.S_OK )
                            {
                                bool verifyTree = VaultServiceAPISystem.GetVerifyTreeIntegrity();
                                if( verifyTree )
                                {
                                    currStatus = VerifyTree( vit, conn, repNew, nNewRevision, m_logMgr );
                                }
                            }

                            {
                                bool txResult;
                                // This block runs for every outcome once the SQL transaction
                                // began, including a failed repository lock. Only an S_OK status
                                // reaches the commit.
                                if (currStatus == VaultResponseCode.S_OK)
                                {
                                    m_logMgr.LogMessage(VaultLogEntryType.Debug, "EndTx():  Begin commit changes for TxID " + vtc.TxID + ", which will release repository lock." );
                                    txResult = conn.CommitTransaction();
                                    if (txResult == false)
                                    {
                                        // If the commit fails, a rollback is attempted. txResult
                                        // stays false whether or not the rollback succeeds, so
                                        // the success path never runs after a failed commit.
                                        conn.RollbackTransaction();
                                    }
                                    if (txResult == true)
                                    {
                                        // Trigger plugins hear about the transaction only after a
                                        // successful commit. The event carries the revision the
                                        // transaction started from.
                                        VaultServiceAPISystem.GenerateEventTriggerPlugins(new VaultTriggerEventEndTx(vit.RepID, txID, CurrRevID, nTxUserID));
                                        if(checkOutNotificationItems.Count > 0 )
                                            VaultServiceAPISystem.GenerateEventTriggerPlugins(new VaultTriggerEventCheckOutChange(checkOutNotificationItems.ToArray(), nTxUserID));
                                        
                                        m_logMgr.LogMessage(VaultLogEntryType.Debug, "Released repository lock for TxID " + vtc.TxID);
                                        m_logMgr.LogMessage(VaultLogEntryType.Debug, "EndTx():    End commit changes for TxID " + vtc.TxID );
                                        m_logMgr.LogMessage(VaultLogEntryType.Debug, "EndTx(): Begin cache tree changes for TxID " + vtc.TxID);
                                        // The new tree becomes the cached current tree only after
                                        // the commit, so readers of the cache never see
                                        // uncommitted changes.
                                        treeManager.CacheNewCurrentTree(repNew);
                                        m_logMgr.LogMessage(VaultLogEntryType.Debug, "EndTx():   End cache tree changes for TxID " + vtc.TxID);
                                    }
                                    else
                                    {
                                        // A failed commit turns the whole call into
                                        // DBL_EXEC_TX_COMMIT_FAILED, even though every earlier
                                        // step succeeded.
                                        currStatus = VaultResponseCode.DBL_EXEC_TX_COMMIT_FAILED;
                                        m_logMgr.LogMessage(VaultLogEntryType.Error, "EndTx():  SQL transaction (for Vault TxID " + vtc.TxID + " failed to commit and has been successfully rolled back." );
                                    }
                                }
                                else
                                {
                                    m_logMgr.LogMessage(VaultLogEntryType.Debug, "EndTx(): Failed commit changes for TxID " + vtc.TxID );
                                    // Rolling back discards the tree save, checkout changes and
                                    // Vault transaction rows written on the main connection. The
                                    // pending-object rows were committed separately, so they
                                    // survive and are removed next.
                                    conn.RollbackTransaction();
                                }
                                // A short transaction of its own on the main connection deletes
                                // this transaction's pending-object rows. Failures here are only
                                // logged and never change the returned status.
                                if(conn.BeginTransaction() == true)
                                {
                                    if(VaultSqlSCC.DeletePendingTransactionObjects(conn, vit.RepID, txID) == VaultResponseCode.S_OK)
                                    {
                                        if( !conn.CommitTransaction() )
                                        {
                                            conn.LogMessage(VaultLogEntryType.Error, "Failed to commit transaction deleting pending transaction objects for TxID " + vtc.TxID);
                                        }   
                                    }
                                    else
                                    {
                                        conn.RollbackTransaction();
                                    }                            
                                }
                                else
                                {
                                    conn.LogMessage(VaultLogEntryType.Error, "Unable to begin SQL transaction for deleting pending transaction objects for TxID " + vtc.TxID);
                                }
                            }
                        }
                        else
                        {
                            currStatus = VaultResponseCode.DBL_EXEC_TX_BEGIN_FAILED;
                        }
                    }
                    finally
                    {
                        // Runs even when a processor throws. The tree manager slot is ended, the
                        // container is disposed and the main connection is closed, in that order.
                        treeManager.EndingRepositoryTransaction(repositoryTransactionIndex, vit.RepID);
                        vtc.Dispose();
                        conn.CloseConn();

                        // Make sure all the responses have something in them.
                        if (responses != null)
                        {
                            // Starts where processing stopped, so items never reached get a
                            // placeholder response. Items handled before a failure keep their real
                            // responses.
                            for (; nCurItemIndex < nVitItemCount; nCurItemIndex++)
                            {
                                // Each empty slot gets a VaultResponseItem constructed with 1.
                                if (responses[nCurItemIndex] == null)
                                    responses[nCurItemIndex] = new VaultResponseItem(1);
                            }
                        }
                    }

                }
                else
                {
                    // The connection that could not be opened is closed if it exists. The status
                    // becomes a thrown VaultDbException, so the caller gets no status return and
                    // no session cleanup runs.
                    if(conn != null) conn.CloseConn();
                    throw new VaultDbException(currStatus);
                }
            }
            else if (nTxAction == 0)
            {
                // An abort does no database work and returns S_OK with empty out values.
                m_logMgr.LogMessage(VaultLogEntryType.Debug, "EndTx():    Client aborted the transaction." );
            }

            // Session cleanup runs after commits, failed commits and aborts alike, but is skipped
            // when an exception escapes above.
            PostTransactionCleanup( VaultLoginInfo.Current.SessionID );

            // Converted to local time on every returning path; after an abort this converts the
            // empty date set at the start.
            dtTxBegin = dtTxBegin.ToLocalTime();
            return currStatus;
        }
        #endregion
    }
}
