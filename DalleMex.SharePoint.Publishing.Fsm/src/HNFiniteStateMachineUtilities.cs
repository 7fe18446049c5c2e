/*
 * Applies one incoming SOAP publishing request to the MasterIndex database inside a single
 * read-committed transaction, and retries the whole attempt up to 16 times with a 250 ms pause
 * when it throws. ProcessSoapMessage drives processSoapMessage, which takes a named system mutex
 * keyed by publication id, opens the connection and transaction, and dispatches on SoapAction to
 * one of the on* handlers. The handlers share per-message state through fields: the message, the
 * database wrapper, currentMainEntry, disabledPendingQueueEntries and subStepMessage, which is set
 * before a step runs so that a failure can report where it stopped. onPublish and onPublishMeta
 * disable the publication's pending queue entries first, write main and queue entries, prune the
 * disabled list through removeObsoleteQueueEntries and handleExpirationDate, and re-enable the
 * pending entries as their last step.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using DalleMex;
using DalleMex.Common;
using DalleMex.SharePoint.Publishing.Fsm.MasterIndexDatabase;

namespace DalleMex.SharePoint.Publishing.Fsm
{
	/// <summary>
	/// Handlers are protected virtual so a subclass can replace a single action. Per-message state
	/// lives in instance fields that are overwritten on every attempt, so two concurrent calls on
	/// one instance would share and overwrite each other's message, connection and entry state.
	/// </summary>
	public class HNFiniteStateMachineUtilities
	{
        /// <summary>
        /// Category passed to every HnLogger call in this class.
        /// </summary>
        private const string traceCategory = "HNFiniteStateMachine";

		protected HNConfigurationTransmission configuration;
		/// <summary>
		/// Assigned at the start of each attempt; every handler reads its request fields from here
		/// rather than from a parameter.
		/// </summary>
		protected HNSoapMessage				  soapMessage;

        /// <summary>
        /// Built fresh for each attempt over sqlCommand, so every read and write it performs is
        /// enlisted in the current transaction and is undone together on rollback.
        /// </summary>
        protected HNMasterIndexDatabase       masterIndexDatabase;

        /// <summary>
        /// Connection, transaction and command are recreated on every attempt; the connection is
        /// closed in the finally block of processSoapMessage whether the attempt commits or fails.
        /// </summary>
        protected SqlConnection               sqlConnection;
		protected SqlTransaction              sqlTransaction;
		protected SqlCommand                  sqlCommand;

		/// <summary>
		/// Any publish mode other than "createNewMainEntry" switches onPublish to the path that
		/// reuses an existing main entry by DocId instead of creating a new DocId for every changed
		/// publish.
		/// </summary>
		public HNFiniteStateMachineUtilities(string masterIndexConnection, string fsmPublishMode) {
			this.masterIndexConnection = masterIndexConnection;
			this.fsmPublishMode        = fsmPublishMode;
		}

        /// <summary>
        /// Field initializers run before the constructor body, so the values passed to the
        /// constructor always replace these defaults.
        /// </summary>
        private string masterIndexConnection = "";
        private string fsmPublishMode        = "createNewMainEntry";
		/// <summary>
		/// Names the step currently running inside a handler; it is appended to the error text when
		/// an attempt fails and is reset to null after a successful commit.
		/// </summary>
		private string subStepMessage;

        /// <summary>
        /// Must be assigned before processing; it receives the null-message error and the final
        /// failure warning, and it is handed to the database wrapper on every attempt, so a null
        /// value turns those paths into a NullReferenceException.
        /// </summary>
        private HNSystemLog systemLog;
        public HNSystemLog SystemLog {
            get { return systemLog; }
            set { systemLog = value; }
        }

        /// <summary>
        /// Main entry built from the message or loaded from the database by the active handler;
        /// removeObsoleteQueueEntries and handleExpirationDate read it, so they can only run after
        /// a handler has assigned it.
        /// </summary>
        private HNMainEntry currentMainEntry;
        /// <summary>
        /// Pending queue entries of the publication that were disabled at the start of a publish or
        /// approve; the bookkeeping methods delete entries from the database and drop them from
        /// this collection by key, so it reflects what is still to be re-enabled.
        /// </summary>
        private HNQueueEntryCollection disabledPendingQueueEntries;

		/// <summary>
		/// A null message is logged once and dropped without any retry. Otherwise attempts 1 to 15
		/// pass retryFailed = true, which only writes a trace warning on failure, and attempt 16
		/// passes false, so only the last failure reaches the system log. For example, if three
		/// attempts fail and the fourth commits, three trace warnings are written and about 750 ms
		/// are spent sleeping.
		/// </summary>
		public virtual void ProcessSoapMessage(HNSoapMessage soapMessage) {
            if (soapMessage == null) {
                HnLogger.ErrorCritical(traceCategory, "Failed to process soap message [soapMessage is null]");
                systemLog.CreateError("Failed to process soap message [soapMessage is null]");
                return;
            }

            // The loop stops at the first attempt that commits; processSoapMessage reports success
            // only after a commit.
            for (int count = 1; count <= 16; count++) {
                if (processSoapMessage(soapMessage, count < 16, count))
                    break;
                
                // The pause follows every failed attempt, so 16 failures spend about 4000 ms in
                // total sleeping.
                System.Threading.Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Returns true only after the transaction commits; any exception from the mutex,
        /// connection, handler or commit is caught, the transaction is rolled back, a message is
        /// logged, and false is returned so the caller can retry.
        /// </summary>
        private bool processSoapMessage(HNSoapMessage soapMessage, bool retryFailed, int currentTry) {
            // Names the current phase of the attempt; it is reassigned before each phase so the
            // catch block can say which phase failed.
            string msgTmp = null;
            System.Threading.Mutex mutex = null;
            try {
                string keyStr = null;
                // Reading Pub_ID can throw, for example when it is null; the exception is
                // swallowed and a random GUID name is used instead, and that name only serializes
                // this one attempt against itself.
                try { keyStr = string.Format("FsmMutex_{0}", soapMessage.Pub_ID.Value); }
                catch { }
                if (String.IsNullOrEmpty(keyStr))
                    keyStr = string.Format("FsmMutex_{0}", Guid.NewGuid().ToString("n"));
                // A named mutex is visible across processes on the machine, so messages for the
                // same publication are processed one at a time even when several workers receive
                // them.
                mutex = new System.Threading.Mutex(false, keyStr);
                // AbandonedMutexException means the previous owner ended without releasing the
                // mutex; the wait still grants ownership, so processing continues.
                try { mutex.WaitOne(); } catch (System.Threading.AbandonedMutexException) { }

        		msgTmp              = "Failed to load the soap message.";
                this.soapMessage    = soapMessage;

        		msgTmp              = "Failed to connect to the MasterIndex database.";
        		sqlCommand          = new SqlCommand();
                // When tracing is on, the connection string is logged with any password replaced
                // by asterisks.
                if (HnEventReceiver.IsTraceEnabled) {
                    SqlConnectionStringBuilder traceConnection = new SqlConnectionStringBuilder(masterIndexConnection);
                    if (!String.IsNullOrEmpty(traceConnection.Password))
                        traceConnection.Password = "*****";
                    HnLogger.Verbose(traceCategory, String.Format("Connecting to database using '{0}'", traceConnection.ConnectionString));
                }
                sqlConnection       = new SqlConnection(this.masterIndexConnection);
                sqlConnection.Open();
                // All handler work runs in this one transaction, so a failure at any point also
                // rolls back earlier steps such as the disabling of pending queue entries.
                sqlTransaction      = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                sqlCommand.Connection = sqlConnection;
                sqlCommand.Transaction = sqlTransaction;
                masterIndexDatabase = new HNMasterIndexDatabase(sqlCommand);
                masterIndexDatabase.SystemLog = systemLog;

        		// A SoapAction that matches no case runs no handler; the empty transaction is
        		// still committed and the attempt counts as a success. The handlers' boolean
        		// results are not checked here.
        		switch (this.soapMessage.SoapAction) {
        			case "DocDelete":	msgTmp = "Failed to delete the document.";	    onDocDelete();		break;
        			case "PubDelete":	msgTmp = "Failed to delete the publication.";	onPubDelete();		break;
        			case "FolderDelete":msgTmp = "Failed to delete the folder.";	    onFolderDelete();	break;
        			case "Publish":		msgTmp = "Failed to publish the document.";		onPublish();		break;
        			case "PublishMeta":	msgTmp = "Failed to publish the document.";		onPublishMeta();	break;
        			case "Approve":		msgTmp = "Failed to approve the document.";	    onApprove();		break;
        		}

        		msgTmp     = "Failed to commit the transaction in the MasterIndex database.";
        		// Committing is the only way this method returns true; a commit failure falls into
        		// the catch block with its own phase text.
        		sqlTransaction.Commit();

        		// Cleared on success only; after a failure the next attempt sets its own text once
        		// it reaches a handler step.
        		subStepMessage = null;
                return true;
            }
            catch (Exception ex) {
        		// Rollback errors are swallowed so that the original exception is the one
        		// reported.
        		try {
        		    if (sqlTransaction!=null) sqlTransaction.Rollback();
        		}
        		catch {
        		}

                // The error text is built one item per line: phase text, sub-step text, then the
                // message of the exception and of each inner exception. Example: "Failed to
                // publish the document.", then "Failed to insert the main entry with DocId='42'.",
                // then the outer and inner exception messages.
                StringBuilder exceptionMsg = new StringBuilder();
                if (!String.IsNullOrEmpty(msgTmp))
                    exceptionMsg.Append(msgTmp);
                if (exceptionMsg.Length > 0) exceptionMsg.AppendLine();
                if (!String.IsNullOrEmpty(subStepMessage))
                    exceptionMsg.Append(subStepMessage);
                    
                for (Exception iter = ex; iter != null; iter = iter.InnerException) {
                    if (exceptionMsg.Length > 0) exceptionMsg.AppendLine();
                    exceptionMsg.Append(iter.Message);
                }

                // Failures before the last attempt only go to the trace log; the last failure also
                // goes to the system log.
                if (retryFailed) {
                    HnLogger.Warning(traceCategory, String.Format("Current processing failed. Soap message will be processed again [{0}][{1}]", currentTry, exceptionMsg.ToString()));
                } else {
                    HnLogger.Warning(traceCategory, String.Format("Failed to process soap message [{0}]", exceptionMsg.ToString()));
                    systemLog.CreateWarning(String.Format("Failed to process soap message [{0}]", exceptionMsg.ToString()));
                }
            }
            finally {
                try {
                    // ReleaseMutex throws when this thread does not own the mutex, such as when
                    // creating or waiting on it failed; that exception is swallowed so Close and
                    // the connection cleanup still run.
                    if (mutex != null) mutex.ReleaseMutex();
                } catch {}
                try {
                    if (mutex != null) mutex.Close();
                } catch {}

                // The connection is closed only when it reached the Open state, so a failed Open
                // does not raise a second exception here.
                if (sqlConnection != null && sqlConnection.State == ConnectionState.Open)
                    sqlConnection.Close();
            }

            // Reached only after the catch block has run, since the try block returns true on
            // success.
            return false;
        }

        /// <summary>
        /// Order matters: pending queue entries for the document are deleted first, so even when no
        /// main entry exists the queue is cleared. With an entry, in-progress entries are
        /// cancelled, the stored source is deleted, and one Delete queue entry is queued per
        /// audience and effectiveness the entry is published in.
        /// </summary>
        protected virtual bool onDocDelete() {
    		HNString docId = soapMessage.Doc_ID;
    
            subStepMessage = String.Format("Failed to delete pending queue entries by DocId ['{0}'].", docId.Value);
            masterIndexDatabase.DeletePendingQueueEntriesByDocId(docId);
    
    		subStepMessage = String.Format("Failed to access the main entry with DocId='{0}'.", docId.Value);
    		HNMainEntry mainEntry = masterIndexDatabase.GetMainEntry(docId, false);
    		// Nothing more to undo when the document was never stored; the method returns true and
    		// the removal of pending entries is still committed.
    		if (mainEntry==null) {
    		    return true;
    		}
    		
            subStepMessage = String.Format("Failed to access queue entries by DocId ['{0}'] which are currently 'In Progress'.", docId.Value);
            masterIndexDatabase.CancelCurrentlyProcessedQueueEntriesByDocId(docId);

    		masterIndexDatabase.DeleteMainEntrySource(mainEntry.DocId);
    		
    		createDeleteQueueEntries(mainEntry);

    		return true;
        }

        /// <summary>
        /// Applies the document removal to every main entry of the publication. Pending entries are
        /// deleted and in-progress ones cancelled once for the whole publication before the
        /// per-entry loop; an empty collection leaves only those two steps.
        /// </summary>
        protected virtual bool onPubDelete() {
    		HNString pubId = soapMessage.Pub_ID;
    		HnLogger.Verbose(traceCategory, "this.soapMessage.Pub_ID: " + soapMessage.Pub_ID.Value);
    
            subStepMessage = String.Format("Failed to delete pending queue entries by PubId ['{0}'].", pubId.Value);
            masterIndexDatabase.DeletePendingQueueEntriesByPubId(pubId);

            subStepMessage = String.Format("Failed to access queue entries by PubId ['{0}'] which are currently 'In Progress'.", pubId.Value);
            masterIndexDatabase.CancelCurrentlyProcessedQueueEntriesByPubId(pubId);

    		HNMainEntryCollection hnMainEntryCollection = masterIndexDatabase.GetMainEntriesByPubId(pubId, false, null, null, null, null);
    		foreach (HNMainEntry hnMainEntry in hnMainEntryCollection) {
    			masterIndexDatabase.DeleteMainEntrySource(hnMainEntry.DocId);
    			createDeleteQueueEntries(hnMainEntry);
    		}

    		return true;
        }

        /// <summary>
        /// Same sequence as the publication removal, scoped by folder: queue cleanup for the folder
        /// first, then source deletion and Delete queue entries for each main entry found in it.
        /// </summary>
        protected virtual bool onFolderDelete() {
    		HNString folderId = soapMessage.Folder_ID;

    		masterIndexDatabase.DeletePendingQueueEntriesByFolderId(folderId);
    		
            subStepMessage = String.Format("Failed to access queue entries by FolderId ['{0}'] which are currently 'In Progress'.", folderId.Value);
            masterIndexDatabase.CancelCurrentlyProcessedQueueEntriesByFolderId(folderId);

    		HNMainEntryCollection hnMainEntryCollection = masterIndexDatabase.GetMainEntriesByFolderId(folderId, false, null, null, null, null);
    		foreach (HNMainEntry hnMainEntry in hnMainEntryCollection) {
       			masterIndexDatabase.DeleteMainEntrySource(hnMainEntry.DocId);
    			createDeleteQueueEntries(hnMainEntry);
    		}

    		return true;
        }

        /// <summary>
        /// One HNQueueEntry object is reused and inserted up to four times, once for each audience
        /// and effectiveness pair in which the main entry is published; its Audience and Effective
        /// fields are changed before each insert. For example, an entry published only as effective
        /// in Production gets exactly one insert, Production with Effective.
        /// </summary>
        private void createDeleteQueueEntries(HNMainEntry hnMainEntry) {
    		string docIdStr = hnMainEntry.DocId.Value;
    		
            subStepMessage                           = String.Format("Failed to create a queue entry with DocId='{0}'.", docIdStr);
    		HNQueueEntry hnQueueEntry                = new HNQueueEntry(hnMainEntry.DocId);
    
    		// A request without priority falls back to Low.
    		hnQueueEntry.Priority					 = soapMessage.Request_Priority.IsNull ? HNQueueEntry.HNPriority.Low : soapMessage.Request_Priority;
    		// PubDate is the current time, so the Delete entries are due at once.
    		hnQueueEntry.PubDate                     = new HNDateTime(DateTime.Now);
    		hnQueueEntry.PubAction                   = HNQueueEntry.HNPubAction.Delete;
    		hnQueueEntry.Status                      = HNQueueEntry.HNStatus.Pending;

    		subStepMessage                           = String.Format("Failed to insert a queue entry with DocId='{0}'.", docIdStr);

            // Audience is set once before the Approval pair and once before the Production pair;
            // only Effective changes between the two inserts of a pair.
            hnQueueEntry.Audience      = HNQueueEntry.HNAudience.Approval;
    		if (hnMainEntry.IsPublished(HNQueueEntry.HNEffective.Effective, HNQueueEntry.HNAudience.Approval)) {
                hnQueueEntry.Effective = HNQueueEntry.HNEffective.Effective;
                subStepMessage         = String.Format("Failed to insert a queue entry with DocId='{0}', Audience='{1}' and , Effective={2}.", docIdStr, hnQueueEntry.Audience.Value, hnQueueEntry.Effective.IsNull ? "" : hnQueueEntry.Effective.Value.ToString().ToLower());
                masterIndexDatabase.InsertQueueEntry(hnQueueEntry);
    		}
    		if (hnMainEntry.IsPublished(HNQueueEntry.HNEffective.NonEffective, HNQueueEntry.HNAudience.Approval)) {
                hnQueueEntry.Effective = HNQueueEntry.HNEffective.NonEffective;
                subStepMessage         = String.Format("Failed to insert a queue entry with DocId='{0}', Audience='{1}' and , Effective={2}.", docIdStr, hnQueueEntry.Audience.Value, hnQueueEntry.Effective.IsNull ? "" : hnQueueEntry.Effective.Value.ToString().ToLower());
                masterIndexDatabase.InsertQueueEntry(hnQueueEntry);
    		}
    
            hnQueueEntry.Audience      = HNQueueEntry.HNAudience.Production;
    		if (hnMainEntry.IsPublished(HNQueueEntry.HNEffective.Effective, HNQueueEntry.HNAudience.Production)) {
                hnQueueEntry.Effective = HNQueueEntry.HNEffective.Effective;
                subStepMessage         = String.Format("Failed to insert a queue entry with DocId='{0}', Audience='{1}' and , Effective={2}.", docIdStr, hnQueueEntry.Audience.Value, hnQueueEntry.Effective.IsNull ? "" : hnQueueEntry.Effective.Value.ToString().ToLower());
                masterIndexDatabase.InsertQueueEntry(hnQueueEntry);
    		}
    		if (hnMainEntry.IsPublished(HNQueueEntry.HNEffective.NonEffective, HNQueueEntry.HNAudience.Production)) {
                hnQueueEntry.Effective = HNQueueEntry.HNEffective.NonEffective;
                subStepMessage         = String.Format("Failed to insert a queue entry with DocId='{0}', Audience='{1}' and , Effective={2}.", docIdStr, hnQueueEntry.Audience.Value, hnQueueEntry.Effective.IsNull ? "" : hnQueueEntry.Effective.Value.ToString().ToLower());
                masterIndexDatabase.InsertQueueEntry(hnQueueEntry);
    		}
    
            // Reset so a later failure outside this helper does not report a stale queue-entry
            // step.
            subStepMessage = null;
    		return;
        }

        #region "onPublish"

        /// <summary>
        /// Registers a publish request: the profile is looked up, a main entry is built from the
        /// message and checked for required fields, and the publication's pending queue entries are
        /// disabled. The main entry is then matched against stored entries, given a new DocId or
        /// updated, or inserted. Publish queue entries are written for the chosen audience, plus
        /// expiration, downrev and retention handling where they apply. Finally the pending entries
        /// are re-enabled. Each early return still lets processSoapMessage commit whatever was
        /// already written.
        /// </summary>
        protected virtual bool onPublish() {
            if (HnEventReceiver.IsTraceEnabled)
                HnLogger.Verbose(traceCategory, String.Format("Accessing the profile entry for DocType '{0}'", soapMessage.Doc_Type.Value));

    		subStepMessage             			= String.Format("Failed to access the profile entry for DocType ['{0}'].", soapMessage.Doc_Type.IsNull ? "" : soapMessage.Doc_Type.Value);
    		HNProfileEntry profileEntry			= masterIndexDatabase.GetProfileEntry(soapMessage.Doc_Type);
    		// A missing profile throws, which rolls back the attempt and leads to a retry, up to
    		// 16 attempts.
    		if (profileEntry==null) {
    			throw new Exception("Even the 'default' document type definition couldn't be found in the MasterIndex database.");
    		}

            if (HnEventReceiver.IsTraceEnabled)
                HnLogger.Verbose(traceCategory, "Creating main entry");

            subStepMessage                          = String.Format("Failed to create a main entry.");
            // This is a static member, so setting it here also affects every later HNMainEntry
            // construction in the process, including the one in onPublishMeta.
            HNMainEntry.IsDefaultRequestPublicationDate = true;
            currentMainEntry                        = new HNMainEntry(soapMessage);

            subStepMessage                          = String.Format("Failed to check non-nullable fields.");
    		// These checks run before any write, so ignoring an incomplete message returns true
    		// and commits an empty transaction; the message is not retried.
    		if (currentMainEntry.DocId.IsNull)        { HnLogger.Warning(traceCategory, "Soap will be ignored [DocId is empty].");        systemLog.CreateWarning("Soap will be ignored [DocId is empty]."); return true; }
    		if (currentMainEntry.PubId.IsNull)        { HnLogger.Warning(traceCategory, "Soap will be ignored [PubId is empty].");        systemLog.CreateWarning("Soap will be ignored [PubId is empty]."); return true; }
    		if (currentMainEntry.PubTitle.IsNull)     { HnLogger.Warning(traceCategory, "Soap will be ignored [PubTitle is empty].");     systemLog.CreateWarning("Soap will be ignored [PubTitle is empty]."); return true; }
    		if (currentMainEntry.Version.IsNull)      { HnLogger.Warning(traceCategory, "Soap will be ignored [Version is empty].");      systemLog.CreateWarning("Soap will be ignored [Version is empty]."); return true; }
    		if (currentMainEntry.XmlSource.IsNull)    { HnLogger.Warning(traceCategory, "Soap will be ignored [XmlSource is empty].");    systemLog.CreateWarning("Soap will be ignored [XmlSource is empty]."); return true; }
    		if (currentMainEntry.SourceFileName.IsNull) { HnLogger.Warning(traceCategory, "Soap will be ignored [SourceFileName is empty].");  systemLog.CreateWarning("Soap will be ignored [SourceFileName is empty]."); return true; }
    		if (currentMainEntry.Source.IsNull)      { HnLogger.Warning(traceCategory, "Soap will be ignored [Source is empty].");      systemLog.CreateWarning("Soap will be ignored [Source is empty]."); return true; }
    	
            // The stored document type comes from the profile entry found, not from the message.
            currentMainEntry.DocType          = profileEntry.DocType;

            if (HnEventReceiver.IsTraceEnabled)
                HnLogger.Verbose(traceCategory, String.Format("Disabling pending queue entries by PubId '{0}'", currentMainEntry.PubId.Value));

            subStepMessage                    = String.Format("Failed to disable pending queue entries by PubId ['{0}'].", currentMainEntry.PubId.Value);
    		// The disabled entries are kept in the field for the bookkeeping methods; disabling
    		// happens inside the open transaction, so a later exception rolls it back together
    		// with everything else.
    		disabledPendingQueueEntries       = masterIndexDatabase.DisablePendingQueueEntriesByPubId(currentMainEntry.PubId);

            HnLogger.Verbose(traceCategory, "Processing main entry.");

            subStepMessage                    = String.Format("Failed to access the main entry with DocId='{0}'.", currentMainEntry.DocId.Value);

            try
            {
                // Looks for a stored entry with the same publication, version and modification
                // date. Any exception in this block, including one from the lookup, is swallowed,
                // and processing continues with the regular path below.
                HNMainEntry tmpMainEntry = masterIndexDatabase.GetMainEntry(currentMainEntry.PubId, currentMainEntry.Version, currentMainEntry.LastModDate, true);

                // Applies only when the mode is not "createNewMainEntry", the versions match, and
                // the stored entry has neither an approval nor a production status. That stored
                // entry is then reused: its content is overwritten if the hash differs, pending
                // entries are re-enabled, and no new queue entries are created.
                if (tmpMainEntry != null && fsmPublishMode != "createNewMainEntry" && currentMainEntry.Version.Value == tmpMainEntry.Version.Value
                    && tmpMainEntry.StatusApp.IsNull && tmpMainEntry.StatusProd.IsNull)
                {
                    // Hash codes serve as the test for changed content; DocId is copied first so
                    // the update targets the stored row.
                    if (tmpMainEntry.GetHashCode() != currentMainEntry.GetHashCode())
                    {
                        currentMainEntry.DocId = tmpMainEntry.DocId;
                        masterIndexDatabase.UpdateMainEntry(currentMainEntry, true, false);
                    }

                    masterIndexDatabase.EnablePendingQueueEntriesByPubId(currentMainEntry.PubId);

                    subStepMessage = null;
                    HnLogger.Information(traceCategory, "This main entry already exists with pending queue entries.");
                    return true;
                }
            }
            catch (System.Exception)
            { 
            }
            
            

            // get latest main entry
    		HNMainEntry hnMainEntry;
            // With reuse enabled, the stored entry is found by the incoming DocId; in
            // "createNewMainEntry" mode the latest entry of the publication is used for comparison
            // instead.
            if (fsmPublishMode != "createNewMainEntry")
                hnMainEntry = masterIndexDatabase.GetMainEntry(currentMainEntry.DocId, true);
            else
                hnMainEntry = masterIndexDatabase.GetLatestMainEntry(currentMainEntry.PubId, true);

            if (hnMainEntry != null) {

        		subStepMessage = String.Format("Failed to create a new DocId (old DocId='{0}').", currentMainEntry.DocId.Value);

                if (fsmPublishMode != "createNewMainEntry")
                {
                    // True when the stored version is lower than the incoming one. For example,
                    // stored 3 and incoming 5 gives true, and the entry then gets a fresh DocId
                    // and a version suffix in its title.
                    bool downVersioning = (hnMainEntry.Version.Value < currentMainEntry.Version.Value);
                    // True when the stored entry has no source and is not published as effective
                    // to either audience.
                    bool neverPublished = (hnMainEntry.Source.IsNull && !hnMainEntry.IsPublished(HNQueueEntry.HNEffective.Effective, HNQueueEntry.HNAudience.Approval) && !hnMainEntry.IsPublished(HNQueueEntry.HNEffective.Effective, HNQueueEntry.HNAudience.Production));
                    if (downVersioning || neverPublished) {
                        // Candidate DocIds are the hash of a random GUID as a decimal string,
                        // tried until no main entry has that id. The loop leaves hnMainEntry null,
                        // which sends the entry down the insert branch below.
                        do {
                            currentMainEntry.DocId = Guid.NewGuid().GetHashCode().ToString();
        				    hnMainEntry            = masterIndexDatabase.GetMainEntry(currentMainEntry.DocId, false);
                        } while (hnMainEntry != null);

                        if (downVersioning) {
                            // Keeps the title within 254 characters. For example, a display
                            // version "2.0" gives the suffix " (2.0)" of length 6, so the title is
                            // limited to 248 characters before the suffix is appended.
                            string docVersionTitleSuffix = String.Format(" ({0})", currentMainEntry.DisplayVersion);
                            currentMainEntry.DocumentTitle = HNMasterIndexDatabase.EnsureMaximumSize(currentMainEntry.DocumentTitle, 254 - docVersionTitleSuffix.Length) + docVersionTitleSuffix;
                        }
                    }
                }
                else
                {
                    // In "createNewMainEntry" mode equal hashes mean the same content was already
                    // registered; pending entries are re-enabled and nothing else is written.
                    int currentHashCode  = currentMainEntry.GetHashCode();
                    int hnMainEntryHashCode = hnMainEntry.GetHashCode();
                    HnLogger.Verbose(traceCategory, String.Format("Comparing main entries for '{0}' [{1}]: current='{2}' existing='{3}'", currentMainEntry.PubTitle.Value, currentMainEntry.PubId.Value, currentHashCode, hnMainEntryHashCode));
                    
                    if (hnMainEntryHashCode == currentHashCode)
                    {
                        masterIndexDatabase.EnablePendingQueueEntriesByPubId(currentMainEntry.PubId);
                        
                        HnLogger.Information(traceCategory, "This main entry has been already processed.");
                        return true;
                    }

                    // These two flags are only written to the trace log.
                    bool hasCurrentlyProcessedQueueEntries = masterIndexDatabase.HasCurrentlyProcessedQueueEntriesByPubId(currentMainEntry.PubId);
                    bool hasCompletedQueueEntries          = masterIndexDatabase.HasCompletedQueueEntriesByDocId(currentMainEntry.DocId);
                    HnLogger.Verbose(traceCategory, String.Format("Generating new DocId for request '{0}' [{1}]: hasCompletedQueueEntries='{2}' hasCurrentlyProcessedQueueEntries='{3}'", currentMainEntry.PubTitle.Value, currentMainEntry.PubId.Value, hasCompletedQueueEntries, hasCurrentlyProcessedQueueEntries));
                    // Changed content in this mode always gets a new DocId, so each changed
                    // publish becomes a separate main entry; the loop leaves hnMainEntry null,
                    // which leads to an insert.
                    do {
                        currentMainEntry.DocId = Guid.NewGuid().GetHashCode().ToString();
                        hnMainEntry            = masterIndexDatabase.GetMainEntry(currentMainEntry.DocId, false);
                    } while (hnMainEntry != null);
                    HnLogger.Verbose(traceCategory, String.Format("New DocId '{0}' generated [{1}]", currentMainEntry.DocId.Value, currentMainEntry.PubId.Value));
                }
            }

            // Set when unchanged content must be published again because a newer version of the
            // publication exists; it later triggers publishing to the opposite audience as well.
            bool downReving = false;
            if (hnMainEntry != null) {
                // A non-null entry here only comes from the reuse mode without a fresh DocId.
                // Equal content counts as already processed, unless some entry of the publication
                // has a higher version than the incoming one.
                if (hnMainEntry.GetHashCode() == currentMainEntry.GetHashCode()) {

        		    subStepMessage  = String.Format("Failed to check if the main entry with DocId='{0}' has been downreved.", currentMainEntry.DocId.Value);
                    bool downRev    = false;
                    HNMainEntryCollection hnMainEntryCollection = masterIndexDatabase.GetMainEntriesByPubId(currentMainEntry.PubId, false, null, null, null, null);
                    for (int i = 0, len = hnMainEntryCollection.Count; i < len; i++) {
                        if (hnMainEntryCollection[i].Version.Value > currentMainEntry.Version.Value) {
                            downRev = true;
                            // Setting i to len ends the loop after the first higher version is
                            // found.
                            i       = len;
                        }
                    }

                    if (!downRev) {
                        masterIndexDatabase.EnablePendingQueueEntriesByPubId(currentMainEntry.PubId);

                        HnLogger.Information(traceCategory, "This main entry has been already processed.");
                        return true;
                    }
                    // Unchanged content continues without an update of the main entry, only to
                    // queue it again.
                    downReving = true;
                }
                else {
                    // update
                    subStepMessage = String.Format("Failed to update the main entry with DocId='{0}'.", currentMainEntry.DocId.Value);
        		    masterIndexDatabase.UpdateMainEntry(currentMainEntry, true, false);
                }
            }
            else {
                subStepMessage  = String.Format("Failed to insert the main entry with DocId='{0}'.", currentMainEntry.DocId.Value);
    		    masterIndexDatabase.InsertMainEntry(currentMainEntry);
            }

    		// Priority defaults to Low. Audience is Approval when either the main entry or the
    		// profile has an approval notification email, and Production only when both are empty.
    		HNBoolean           hnPriority     = currentMainEntry.RequestPriority    .IsNull ? HNQueueEntry.HNPriority.Low         : currentMainEntry.RequestPriority;
    		HNString            hnAudience     = currentMainEntry.NotificationEmailApp.IsNull && profileEntry.NotificationEmailApp.IsNull ? HNQueueEntry.HNAudience.Production : HNQueueEntry.HNAudience.Approval;

            HNQueueEntry queueEntryT;
    		subStepMessage = String.Format("Failed to continue if the main entry with DocId='{0}' immediatlely expires.", currentMainEntry.DocId.Value);
    		// An expiration at or before the publication date, or already in the past, makes the
    		// request expire at once. The disabled entries for this DocId are deleted, Delete
    		// entries are queued for each audience and effectiveness in which it is published,
    		// pending entries are re-enabled, and the method stops. The main entry written above
    		// stays.
    		if (!currentMainEntry.RequestExpirationDate.IsNull) {
    			if (currentMainEntry.RequestExpirationDate.Value <= currentMainEntry.RequestPublicationDate.Value || currentMainEntry.RequestExpirationDate.Value < DateTime.Now) {
    				for (int i = 0, len = disabledPendingQueueEntries.Count; i < len; i++) {
    					queueEntryT = disabledPendingQueueEntries[i];
    					if (queueEntryT.DocId.Value == currentMainEntry.DocId.Value) {
    						masterIndexDatabase.DeleteQueueEntry(queueEntryT);
    					}
    				}
    				
    				HNQueueEntry queueEntry	= new HNQueueEntry(currentMainEntry.DocId);
    				queueEntry.Priority			= hnPriority;
    				queueEntry.PubDate			= new HNDateTime(DateTime.Now);
    				queueEntry.PubAction		= HNQueueEntry.HNPubAction.Delete;
    				queueEntry.Status			= HNQueueEntry.HNStatus.Pending;

                    queueEntry.Audience      = HNQueueEntry.HNAudience.Approval;
                    if (currentMainEntry.IsPublished(HNQueueEntry.HNEffective.Effective, HNQueueEntry.HNAudience.Approval)) {
                        queueEntry.Effective = HNQueueEntry.HNEffective.Effective;
                        masterIndexDatabase.InsertQueueEntry(queueEntry);
                    }
                    if (currentMainEntry.IsPublished(HNQueueEntry.HNEffective.NonEffective, HNQueueEntry.HNAudience.Approval)) {
                        queueEntry.Effective = HNQueueEntry.HNEffective.NonEffective;
                        masterIndexDatabase.InsertQueueEntry(queueEntry);
                    }

                    queueEntry.Audience      = HNQueueEntry.HNAudience.Production;
                    if (currentMainEntry.IsPublished(HNQueueEntry.HNEffective.Effective, HNQueueEntry.HNAudience.Production)) {
                        queueEntry.Effective = HNQueueEntry.HNEffective.Effective;
                        masterIndexDatabase.InsertQueueEntry(queueEntry);
                    }
                    if (currentMainEntry.IsPublished(HNQueueEntry.HNEffective.NonEffective, HNQueueEntry.HNAudience.Production)) {
                        queueEntry.Effective = HNQueueEntry.HNEffective.NonEffective;
                        masterIndexDatabase.InsertQueueEntry(queueEntry);
                    }
                    
    				masterIndexDatabase.EnablePendingQueueEntriesByPubId(currentMainEntry.PubId);

                    HnLogger.Information(traceCategory, "This main entry expires immediately.");
                    return true;
    			}
    		}

            // The requested effective date is used only when the profile manages effective
            // versions and that date is set and not before the publication date; otherwise the
            // publication date is used. Example: publication day 5 with effective day 10 gives day
            // 10, and with effective day 3 gives day 5.
            HNDateTime hnEffectiveDate = profileEntry.EffectiveVersionManagement.Value && !currentMainEntry.RequestEffectiveDate.IsNull && currentMainEntry.RequestEffectiveDate.Value >= currentMainEntry.RequestPublicationDate.Value ? currentMainEntry.RequestEffectiveDate : currentMainEntry.RequestPublicationDate;

            // The entry counts as new whenever hnMainEntry is null, which includes a DocId freshly
            // generated above.
            removeObsoleteQueueEntries(hnMainEntry == null, hnAudience, hnEffectiveDate);

            // With effective version management there are two publish entries: a non-effective one
            // at the publication date and an effective one at the effective date. Without it only
            // the effective entry is written, at the publication date.
            if (profileEntry.EffectiveVersionManagement.Value) {
                subStepMessage = String.Format("Failed to insert the non-effective 'publish' queue entry.");
                queueEntryT                  = new HNQueueEntry(currentMainEntry.DocId);
                queueEntryT.Priority         = hnPriority;
                queueEntryT.PubDate          = currentMainEntry.RequestPublicationDate;
                queueEntryT.PubAction        = HNQueueEntry.HNPubAction.Publish;
                queueEntryT.Audience         = hnAudience;
                queueEntryT.Effective        = HNQueueEntry.HNEffective.NonEffective;
                queueEntryT.Status           = HNQueueEntry.HNStatus.Pending;
                masterIndexDatabase.InsertQueueEntry(queueEntryT);
            }

            subStepMessage               = String.Format("Failed to insert the effective 'publish' queue entry.");
            queueEntryT                  = new HNQueueEntry(currentMainEntry.DocId);
            queueEntryT.Priority         = hnPriority;
            queueEntryT.PubDate          = hnEffectiveDate;
            queueEntryT.PubAction        = HNQueueEntry.HNPubAction.Publish;
            queueEntryT.Audience         = hnAudience;
            queueEntryT.Effective        = HNQueueEntry.HNEffective.Effective;
            queueEntryT.Status           = HNQueueEntry.HNStatus.Pending;
            masterIndexDatabase.InsertQueueEntry(queueEntryT);

            // Queues the Delete at expiration and the republish of the earlier version, and prunes
            // the disabled list accordingly.
            if (!currentMainEntry.RequestExpirationDate.IsNull)
                handleExpirationDate(hnAudience, hnEffectiveDate);

            if (downReving) {
                subStepMessage = String.Format("Failed to process opposite audience on downrev.");
                // Opposite audience
                HNString hnOppositeAudience = hnAudience;
                // On a downrev the other audience is also republished when the entry currently has
                // the status "Published" there; at most one of these two conditions can hold,
                // since hnAudience has a single value.
                if (hnAudience.Value == HNQueueEntry.HNAudience.Approval.Value  && currentMainEntry.StatusProd.Value == "Published") hnOppositeAudience = HNQueueEntry.HNAudience.Production;
                if (hnAudience.Value == HNQueueEntry.HNAudience.Production.Value && currentMainEntry.StatusApp.Value  == "Published") hnOppositeAudience = HNQueueEntry.HNAudience.Approval;
                // Reference comparison works because hnOppositeAudience starts as the same
                // reference as hnAudience and is only ever reassigned to the other constant.
                if (!Object.ReferenceEquals(hnOppositeAudience, hnAudience)) {
                    removeObsoleteQueueEntries(hnMainEntry == null, hnOppositeAudience, hnEffectiveDate);

                    if (profileEntry.EffectiveVersionManagement.Value) {
                        queueEntryT                  = new HNQueueEntry(currentMainEntry.DocId);
                        queueEntryT.Priority         = hnPriority;
                        queueEntryT.PubDate          = currentMainEntry.RequestPublicationDate;
                        queueEntryT.PubAction        = HNQueueEntry.HNPubAction.Publish;
                        queueEntryT.Audience         = hnOppositeAudience;
                        queueEntryT.Effective        = HNQueueEntry.HNEffective.NonEffective;
                        queueEntryT.Status           = HNQueueEntry.HNStatus.Pending;
                        masterIndexDatabase.InsertQueueEntry(queueEntryT);
                    }

                    queueEntryT                  = new HNQueueEntry(currentMainEntry.DocId);
                    queueEntryT.Priority         = hnPriority;
                    queueEntryT.PubDate          = hnEffectiveDate;
                    queueEntryT.PubAction        = HNQueueEntry.HNPubAction.Publish;
                    queueEntryT.Audience         = hnOppositeAudience;
                    queueEntryT.Effective        = HNQueueEntry.HNEffective.Effective;
                    queueEntryT.Status           = HNQueueEntry.HNStatus.Pending;
                    masterIndexDatabase.InsertQueueEntry(queueEntryT);

            		if (!currentMainEntry.RequestExpirationDate.IsNull)
                        handleExpirationDate(hnOppositeAudience, hnEffectiveDate);
                }
            }

            // Retention keeps the stored source of the first entries and removes it from older
            // ones. DocIds with queue entries from the query with the current time are collected
            // as exclusions. The main entries of the publication are then walked in the order
            // returned, with a counter that starts at the retention value and drops for every
            // entry that is kept.
            if (profileEntry.EffectiveVersionManagement.Value && profileEntry.EffectiveVersionRetention.Value > 0) {
        		subStepMessage             = String.Format("Failed to process effective version retention.");
                System.Collections.Specialized.StringCollection exclusions = new System.Collections.Specialized.StringCollection();
        		HNQueueEntryCollection qeCollectionEx = masterIndexDatabase.GetQueueEntriesByPubId(currentMainEntry.PubId, new HNDateTime(DateTime.Now), null, null, null, null);
        		for (int i=0, j=qeCollectionEx.Count; i<j; i++) {
        		    queueEntryT = qeCollectionEx[i];
        		    if (!exclusions.Contains(queueEntryT.DocId))
        			    exclusions.Add(queueEntryT.DocId);
        		}

                // Trace with retention 2: the first three entries decrement the counter to 1, 0
                // and -1, and their sources are kept. From the fourth entry on, entries that are
                // not excluded and have a production status lose their source, and all others
                // decrement the counter further.
                int postMaxCount = profileEntry.EffectiveVersionRetention.Value;
        		HNMainEntryCollection hnMainEntryCollection = masterIndexDatabase.GetMainEntriesByPubId(currentMainEntry.PubId, false, null, null, null, null);
        		for (int i=0, j=hnMainEntryCollection.Count; i<j; i++) {
        			HNMainEntry mainEntry = hnMainEntryCollection[i];
       			    if (postMaxCount < 0 && !exclusions.Contains(mainEntry.DocId) && !mainEntry.StatusProd.IsNull)
       				    masterIndexDatabase.DeleteMainEntrySource(mainEntry.DocId);
       				else
       				    postMaxCount--;
        		}
            }

            // Enabling new queue entries in two steps so no publishing engine could have been processed earlier
            if (HnEventReceiver.IsTraceEnabled)
                HnLogger.Verbose(traceCategory, "Enabling queue entries.");

            subStepMessage = String.Format("Failed to enable the currently disabled queue entries.");
            // Runs after every insert and delete, so the publication's queue is enabled only once
            // the complete set is in place; processSoapMessage commits afterwards.
            masterIndexDatabase.EnablePendingQueueEntriesByPubId(currentMainEntry.PubId);

            subStepMessage = null;
    		return true;
        }

        #endregion

        /// <summary>
        /// Registers a metadata-only publish. An empty SourcePath ends it at once, while a null one
        /// does not match "" and continues. Unlike onPublish, missing required fields are filled
        /// with defaults, the stored entry is always found by DocId, in-progress entries for the
        /// DocId are cancelled, and queue entries use the PublishMeta action without downrev or
        /// opposite-audience handling.
        /// </summary>
        protected virtual bool onPublishMeta() {
    		if (soapMessage.SourcePath == "") {
    		    return true;
    		}

            subStepMessage               = String.Format("Failed to access the profile entry for DocType ['{0}'].", soapMessage.Doc_Type.IsNull ? "" : soapMessage.Doc_Type.Value);
    		HNProfileEntry profileEntry  = masterIndexDatabase.GetProfileEntry(soapMessage.Doc_Type);
    		if (profileEntry == null) {
    			throw new Exception("Even the 'default' document type definition couldn't be found in the MasterIndex database.");
    		}

            subStepMessage               = String.Format("Failed to create a main entry.");
            currentMainEntry             = new HNMainEntry(soapMessage);

            subStepMessage               = String.Format("Failed to check non-nullable fields.");
    		// Missing ids get the hash of a random GUID, missing texts an empty string and a
    		// missing version a fixed default, so this path never ignores a message for incomplete
    		// fields.
    		if (currentMainEntry.DocId.IsNull)        currentMainEntry.DocId     = Guid.NewGuid().GetHashCode().ToString();
    		if (currentMainEntry.PubId.IsNull)        currentMainEntry.PubId     = Guid.NewGuid().GetHashCode().ToString();
    		if (currentMainEntry.PubTitle.IsNull)     currentMainEntry.PubTitle  = new HNString("");
    		currentMainEntry.DocType      = profileEntry.DocType;
    		if (currentMainEntry.Version.IsNull)    currentMainEntry.Version  = new HNInt64(4294967296L);
    		if (currentMainEntry.XmlSource.IsNull)    currentMainEntry.XmlSource = new HNString("");
    		if (currentMainEntry.SourceFileName.IsNull)    currentMainEntry.SourceFileName = new HNString("");

            subStepMessage               = String.Format("Failed to delete pending queue entries by PubId ['{0}'].", currentMainEntry.PubId.Value);
    		disabledPendingQueueEntries  = masterIndexDatabase.DisablePendingQueueEntriesByPubId(currentMainEntry.PubId);
            // In-progress entries for the document are cancelled here as well, so no running job
            // keeps processing the previous state.
            masterIndexDatabase.CancelCurrentlyProcessedQueueEntriesByDocId(currentMainEntry.DocId);

    		subStepMessage               = String.Format("Failed to access the main entry with DocId='{0}'.", currentMainEntry.DocId.Value);
    		HNMainEntry hnMainEntry      = masterIndexDatabase.GetMainEntry(currentMainEntry.DocId, true);
    		if (hnMainEntry != null) {
        		subStepMessage = String.Format("Failed to create a new DocId (old DocId='{0}').", currentMainEntry.DocId.Value);
    		    // Same new-DocId rule as in onPublish: a lower stored version or a never-published
    		    // stored entry leads to a new DocId and leaves hnMainEntry null.
    		    bool downVersioning = (hnMainEntry.Version.Value < currentMainEntry.Version.Value);
        		bool neverPublished = (hnMainEntry.Source.IsNull && !hnMainEntry.IsPublished(HNQueueEntry.HNEffective.Effective, HNQueueEntry.HNAudience.Approval) && !hnMainEntry.IsPublished(HNQueueEntry.HNEffective.Effective, HNQueueEntry.HNAudience.Production));
    		    if (downVersioning || neverPublished) {
    		        do {
        		        currentMainEntry.DocId  = Guid.NewGuid().GetHashCode().ToString();
    				    hnMainEntry = masterIndexDatabase.GetMainEntry(currentMainEntry.DocId, false);
            		} while (hnMainEntry != null);
        		
            		if (downVersioning) {
            		    string docVersionTitleSuffix = String.Format(" ({0})", currentMainEntry.DisplayVersion);
            		    currentMainEntry.DocumentTitle = HNMasterIndexDatabase.EnsureMaximumSize(currentMainEntry.DocumentTitle, 254 - docVersionTitleSuffix.Length) + docVersionTitleSuffix;
            		}
        		}
		    }

    		// A null hnMainEntry covers both a DocId not yet stored and a freshly generated DocId.
    		if (hnMainEntry!=null) {
        		subStepMessage = String.Format("Failed to update the main entry with DocId='{0}'.", currentMainEntry.DocId.Value);
        		masterIndexDatabase.UpdateMainEntry(currentMainEntry, false, false);
    		}
    		else {
        		subStepMessage = String.Format("Failed to insert the main entry with DocId='{0}'.", currentMainEntry.DocId.Value);
        		masterIndexDatabase.InsertMainEntry(currentMainEntry);
    		}

    		HNBoolean hnPriority   = currentMainEntry.RequestPriority    .IsNull ? HNQueueEntry.HNPriority.Low : currentMainEntry.RequestPriority;
    		// Same audience rule as onPublish: Approval when either notification email is set,
    		// otherwise Production.
    		HNString  hnAudience   = currentMainEntry.NotificationEmailApp.IsNull && profileEntry.NotificationEmailApp.IsNull ? HNQueueEntry.HNAudience.Production : HNQueueEntry.HNAudience.Approval;

            HNQueueEntry queueEntryT;
    		subStepMessage = String.Format("Failed to continue if the main entry with DocId='{0}' immediatlely expires.", currentMainEntry.DocId.Value);
    		if (!currentMainEntry.RequestExpirationDate.IsNull) {
    			// Same immediate-expiry handling as in onPublish, without the trace message.
    			if (currentMainEntry.RequestExpirationDate.Value <= currentMainEntry.RequestPublicationDate.Value || currentMainEntry.RequestExpirationDate.Value < DateTime.Now) {
    				for (int i = 0, len = disabledPendingQueueEntries.Count; i < len; i++) {
    					queueEntryT = disabledPendingQueueEntries[i];
    					if (queueEntryT.DocId.Value == currentMainEntry.DocId.Value) {
    						masterIndexDatabase.DeleteQueueEntry(queueEntryT);
    					}
    				}
    				
    				HNQueueEntry queueEntry	 = new HNQueueEntry(currentMainEntry.DocId);
    				queueEntry.Priority			 = hnPriority;
    				queueEntry.PubDate			 = new HNDateTime(DateTime.Now);
    				queueEntry.PubAction		 = HNQueueEntry.HNPubAction.Delete;
    				queueEntry.Status				 = HNQueueEntry.HNStatus.Pending;
    
                    queueEntry.Audience      = HNQueueEntry.HNAudience.Approval;
                    if (currentMainEntry.IsPublished(HNQueueEntry.HNEffective.Effective, HNQueueEntry.HNAudience.Approval)) {
                        queueEntry.Effective = HNQueueEntry.HNEffective.Effective;
                        masterIndexDatabase.InsertQueueEntry(queueEntry);
                    }
                    if (currentMainEntry.IsPublished(HNQueueEntry.HNEffective.NonEffective, HNQueueEntry.HNAudience.Approval)) {
                        queueEntry.Effective = HNQueueEntry.HNEffective.NonEffective;
                        masterIndexDatabase.InsertQueueEntry(queueEntry);
                    }

                    queueEntry.Audience      = HNQueueEntry.HNAudience.Production;
                    if (currentMainEntry.IsPublished(HNQueueEntry.HNEffective.Effective, HNQueueEntry.HNAudience.Production)) {
                        queueEntry.Effective = HNQueueEntry.HNEffective.Effective;
                        masterIndexDatabase.InsertQueueEntry(queueEntry);
                    }
                    if (currentMainEntry.IsPublished(HNQueueEntry.HNEffective.NonEffective, HNQueueEntry.HNAudience.Production)) {
                        queueEntry.Effective = HNQueueEntry.HNEffective.NonEffective;
                        masterIndexDatabase.InsertQueueEntry(queueEntry);
                    }
                    
    				masterIndexDatabase.EnablePendingQueueEntriesByPubId(currentMainEntry.PubId);

    				return true;
    			}
    		}

            // Same effective-date choice as onPublish.
            HNDateTime hnEffectiveDate = profileEntry.EffectiveVersionManagement.Value && !currentMainEntry.RequestEffectiveDate.IsNull && currentMainEntry.RequestEffectiveDate.Value >= currentMainEntry.RequestPublicationDate.Value ? currentMainEntry.RequestEffectiveDate : currentMainEntry.RequestPublicationDate;

            // isNewMainEntry is true when the entry was inserted above, so non-effective entries
            // of other documents at or after the effective date are removed as well.
            removeObsoleteQueueEntries(hnMainEntry == null, hnAudience, hnEffectiveDate);

            if (profileEntry.EffectiveVersionManagement.Value) {
                subStepMessage = String.Format("Failed to insert the non-effective 'publish' queue entry.");
                queueEntryT                  = new HNQueueEntry(currentMainEntry.DocId);
                queueEntryT.Priority         = hnPriority;
                queueEntryT.PubDate          = currentMainEntry.RequestPublicationDate;
                // PublishMeta distinguishes these entries from the full publish entries that
                // onPublish writes.
                queueEntryT.PubAction        = HNQueueEntry.HNPubAction.PublishMeta;
                queueEntryT.Audience         = hnAudience;
                queueEntryT.Effective        = HNQueueEntry.HNEffective.NonEffective;
                queueEntryT.Status           = HNQueueEntry.HNStatus.Pending;
                masterIndexDatabase.InsertQueueEntry(queueEntryT);
            }

            subStepMessage               = String.Format("Failed to insert the effective 'publish' queue entry.");
            queueEntryT                  = new HNQueueEntry(currentMainEntry.DocId);
            queueEntryT.Priority         = hnPriority;
            queueEntryT.PubDate          = hnEffectiveDate;
            queueEntryT.PubAction        = HNQueueEntry.HNPubAction.PublishMeta;
            queueEntryT.Audience         = hnAudience;
            queueEntryT.Effective        = HNQueueEntry.HNEffective.Effective;
            queueEntryT.Status           = HNQueueEntry.HNStatus.Pending;
            masterIndexDatabase.InsertQueueEntry(queueEntryT);

            if (!currentMainEntry.RequestExpirationDate.IsNull)
                handleExpirationDate(hnAudience, hnEffectiveDate);

            // Same retention walk as onPublish: after the first retention + 1 kept entries, the
            // sources of eligible older entries are deleted.
            if (profileEntry.EffectiveVersionManagement.Value && profileEntry.EffectiveVersionRetention.Value > 0) {
        		subStepMessage             = String.Format("Failed to process effective version retention.");
                System.Collections.Specialized.StringCollection exclusions = new System.Collections.Specialized.StringCollection();
        		HNQueueEntryCollection qeCollectionEx = masterIndexDatabase.GetQueueEntriesByPubId(currentMainEntry.PubId, new HNDateTime(DateTime.Now), null, null, null, null);
        		for (int i=0, j=qeCollectionEx.Count; i<j; i++) {
        		    queueEntryT = qeCollectionEx[i];
        		    if (!exclusions.Contains(queueEntryT.DocId))
        			    exclusions.Add(queueEntryT.DocId);
        		}

                int postMaxCount = profileEntry.EffectiveVersionRetention.Value;
        		HNMainEntryCollection hnMainEntryCollection = masterIndexDatabase.GetMainEntriesByPubId(currentMainEntry.PubId, false, null, null, null, null);
        		for (int i=0, j=hnMainEntryCollection.Count; i<j; i++) {
        			HNMainEntry mainEntry = hnMainEntryCollection[i];
       			    if (postMaxCount < 0 && !exclusions.Contains(mainEntry.DocId) && !mainEntry.StatusProd.IsNull)
       				    masterIndexDatabase.DeleteMainEntrySource(mainEntry.DocId);
       				else
       				    postMaxCount--;
        		}
            }

            // Enabling new queue entries in two steps so no publishing engine could have been processed earlier
            subStepMessage = String.Format("Failed to enable the currently disabled queue entries.");
            // Re-enables the publication's pending entries after all changes, as in onPublish.
            masterIndexDatabase.EnablePendingQueueEntriesByPubId(currentMainEntry.PubId);

            subStepMessage     = null;
    		return true;
        }

        /// <summary>
        /// Records an approval of a stored document and queues it for Production. An unknown DocId
        /// returns true with nothing written. The document type from the message takes precedence
        /// over the stored one. Existing publish entries with the same key are updated rather than
        /// duplicated, so a repeated approval does not create a second set.
        /// </summary>
        protected virtual bool onApprove() {
            HNString docId = soapMessage.Doc_ID;

    		subStepMessage                  = String.Format("Failed to access the main entry with DocId='{0}'.", docId.Value);
    		currentMainEntry                = masterIndexDatabase.GetMainEntry(docId, false);
    		if (currentMainEntry==null) {
    			return true;
    		}

            // A message without a document type reuses the type already stored on the main entry.
            HNString                        hnDocType = soapMessage.Doc_Type.IsNull ? currentMainEntry.DocType : soapMessage.Doc_Type;
    		subStepMessage                  = String.Format("Failed to access the profile entry for DocType ['{0}'].", hnDocType.IsNull ? "" : hnDocType.Value);
    		HNProfileEntry profileEntry     = masterIndexDatabase.GetProfileEntry(hnDocType);
    		if (profileEntry == null) {
    			throw new Exception("Even the 'default' document type definition couldn't be found in the MasterIndex database.");
    		}

            subStepMessage           = String.Format("Failed to disable pending queue entries by PubId ['{0}'].", currentMainEntry.PubId.Value);
    		// The disabled entries feed the immediate-expiry branch and the bookkeeping methods
    		// below.
    		disabledPendingQueueEntries	  = masterIndexDatabase.DisablePendingQueueEntriesByPubId(currentMainEntry.PubId);

            subStepMessage           = String.Format("Failed to access queue entries with DocId='{0}'.", docId.Value);
            masterIndexDatabase.GetQueueEntriesByPubId(docId, null, null, null, null, HNQueueEntry.HNStatus.InProgress);

    		// Only the approval date and approver are copied from the message; the rest of the
    		// stored entry is written back unchanged.
    		currentMainEntry.LastApprovalDate = soapMessage.Last_Approval_Date;
    		currentMainEntry.LastApprover     = soapMessage.Last_Approver;
    		masterIndexDatabase.UpdateMainEntry(currentMainEntry, false, true);

            HNQueueEntry queueEntryT;
    		HNBoolean          hnPriority    = currentMainEntry.RequestPriority    .IsNull ? HNQueueEntry.HNPriority.Low : currentMainEntry.RequestPriority;
    		// An approval always targets Production, whatever audience the entry was first
    		// published to.
    		HNString           hnAudience    = HNQueueEntry.HNAudience.Production;

    		subStepMessage = String.Format("Failed to continue if the main entry with DocId='{0}' immediatlely expires.", docId.Value);

    		if (!currentMainEntry.RequestExpirationDate.IsNull) {
    			// Same immediate-expiry handling as the publish handlers, based on the stored
    			// dates.
    			if (currentMainEntry.RequestExpirationDate.Value <= currentMainEntry.RequestPublicationDate.Value || currentMainEntry.RequestExpirationDate.Value < DateTime.Now) {
    				for (int i = 0, len = disabledPendingQueueEntries.Count; i < len; i++) {
    					queueEntryT = disabledPendingQueueEntries[i];
    					if (queueEntryT.DocId.Value == currentMainEntry.DocId.Value) {
    						masterIndexDatabase.DeleteQueueEntry(queueEntryT);
    					}
    				}
    				
    				HNQueueEntry queueEntry	 = new HNQueueEntry(currentMainEntry.DocId);
    				queueEntry.Priority			 = hnPriority;
    				queueEntry.PubDate			 = new HNDateTime(DateTime.Now);
    				queueEntry.PubAction		 = HNQueueEntry.HNPubAction.Delete;
    				queueEntry.Status				 = HNQueueEntry.HNStatus.Pending;
                    queueEntry.Audience      = HNQueueEntry.HNAudience.Approval;
                    if (currentMainEntry.IsPublished(HNQueueEntry.HNEffective.Effective, HNQueueEntry.HNAudience.Approval)) {
                        queueEntry.Effective = HNQueueEntry.HNEffective.Effective;
                        masterIndexDatabase.InsertQueueEntry(queueEntry);
                    }
                    if (currentMainEntry.IsPublished(HNQueueEntry.HNEffective.NonEffective, HNQueueEntry.HNAudience.Approval)) {
                        queueEntry.Effective = HNQueueEntry.HNEffective.NonEffective;
                        masterIndexDatabase.InsertQueueEntry(queueEntry);
                    }

                    queueEntry.Audience      = HNQueueEntry.HNAudience.Production;
                    if (currentMainEntry.IsPublished(HNQueueEntry.HNEffective.Effective, HNQueueEntry.HNAudience.Production)) {
                        queueEntry.Effective = HNQueueEntry.HNEffective.Effective;
                        masterIndexDatabase.InsertQueueEntry(queueEntry);
                    }
                    if (currentMainEntry.IsPublished(HNQueueEntry.HNEffective.NonEffective, HNQueueEntry.HNAudience.Production)) {
                        queueEntry.Effective = HNQueueEntry.HNEffective.NonEffective;
                        masterIndexDatabase.InsertQueueEntry(queueEntry);
                    }

    				masterIndexDatabase.EnablePendingQueueEntriesByPubId(currentMainEntry.PubId);

    				return true;
    			}
    		}

            // Same effective-date choice as the publish handlers, using the dates stored on the
            // main entry.
            HNDateTime hnEffectiveDate = profileEntry.EffectiveVersionManagement.Value && !currentMainEntry.RequestEffectiveDate.IsNull && currentMainEntry.RequestEffectiveDate.Value >= currentMainEntry.RequestPublicationDate.Value ? currentMainEntry.RequestEffectiveDate : currentMainEntry.RequestPublicationDate;

            // Passing false keeps the non-effective disabled entries of other documents in
            // Production at or after the effective date; only effective ones of other documents
            // are removed.
            removeObsoleteQueueEntries(false, hnAudience, hnEffectiveDate);
            
            subStepMessage = String.Format("Failed to insert the non-effective 'publish' queue entry.");
            if (profileEntry.EffectiveVersionManagement.Value) {
                queueEntryT                  = new HNQueueEntry(currentMainEntry.DocId);
                queueEntryT.Priority         = hnPriority;
                queueEntryT.PubDate          = currentMainEntry.RequestPublicationDate;
                queueEntryT.PubAction        = HNQueueEntry.HNPubAction.Publish;
                queueEntryT.Audience         = hnAudience;
                queueEntryT.Effective        = HNQueueEntry.HNEffective.NonEffective;
                queueEntryT.Status           = HNQueueEntry.HNStatus.Pending;

                // When a matching entry already exists, only its status is updated, so approving
                // twice does not add a duplicate non-effective entry.
                if (masterIndexDatabase.ExistsQueueEntry(queueEntryT))
                    masterIndexDatabase.UpdateQueueEntryStatus(queueEntryT);
                else 
                    masterIndexDatabase.InsertQueueEntry(queueEntryT);
            }

            subStepMessage               = String.Format("Failed to insert the effective 'publish' queue entry.");
            queueEntryT                  = new HNQueueEntry(currentMainEntry.DocId);
            queueEntryT.Priority         = hnPriority;
            queueEntryT.PubDate          = hnEffectiveDate;
            queueEntryT.PubAction        = HNQueueEntry.HNPubAction.Publish;
            queueEntryT.Audience         = hnAudience;
            queueEntryT.Effective        = HNQueueEntry.HNEffective.Effective;
            queueEntryT.Status           = HNQueueEntry.HNStatus.Pending;
           	// Same existence check for the effective entry.
           	if (masterIndexDatabase.ExistsQueueEntry(queueEntryT))
                masterIndexDatabase.UpdateQueueEntryStatus(queueEntryT);
            else
                masterIndexDatabase.InsertQueueEntry(queueEntryT);

            if (!currentMainEntry.RequestExpirationDate.IsNull)
                handleExpirationDate(hnAudience, hnEffectiveDate);

            subStepMessage = null;
    		return true;
        }

        #region "Bookkeeping"

        /// <summary>
        /// Deletes, from the database and from the disabled list, every disabled entry of the
        /// current DocId. It also deletes entries of other documents for the same audience whose
        /// PubDate is at or after the effective date, but only when the main entry has no
        /// expiration date. Example: with effective day 10, another document's effective Production
        /// entry at day 12 is deleted, one at day 8 is kept.
        /// </summary>
        private void removeObsoleteQueueEntries(bool isNewMainEntry, HNString audience, HNDateTime effectiveDate) {
            subStepMessage = String.Format("Unable to remove obsolete queue entry from database.");
            
            StringCollection removedQueueEntryKeys = new StringCollection();
            HNQueueEntry queueEntryT = null;

            bool isExpiring = !currentMainEntry.RequestExpirationDate.IsNull;
            for (int i = 0, len = disabledPendingQueueEntries.Count; i < len; i++) {
                queueEntryT = disabledPendingQueueEntries[i];
                if (queueEntryT.DocId.Value == currentMainEntry.DocId.Value) {
                    removedQueueEntryKeys.Add(HNQueueEntryCollection.GetQueueEntryKey(queueEntryT));
                    masterIndexDatabase.DeleteQueueEntry(queueEntryT);
                }
                else if (queueEntryT.Audience.Value == audience.Value && effectiveDate.Value <= queueEntryT.PubDate.Value && !isExpiring) {
                    // For an existing main entry, non-effective entries of other documents are
                    // kept; only effective ones are superseded.
                    if (!isNewMainEntry && !queueEntryT.Effective.Value) continue;
                    removedQueueEntryKeys.Add(HNQueueEntryCollection.GetQueueEntryKey(queueEntryT));
                    masterIndexDatabase.DeleteQueueEntry(queueEntryT);
                }
            }

            subStepMessage = String.Format("Unable to remove queue entry from collection.");
            // Keys are removed only after the scan, so the indexes used while iterating stay
            // valid.
            for (int i=0, j=removedQueueEntryKeys.Count; i<j; i++) {
                disabledPendingQueueEntries.Remove(removedQueueEntryKeys[i]);
            }
        }

        /// <summary>
        /// Queues a Delete for the current document at its expiration date and, when an earlier
        /// effective Publish for the audience exists at or before that date, a Publish of that
        /// document at the same moment. The earlier version thus returns when this one expires.
        /// Entries marked here are removed only from the in-memory list, not deleted from the
        /// database.
        /// </summary>
        private void handleExpirationDate(HNString audience, HNDateTime effectiveDate) {
            HNQueueEntry subQueueEntry = null;
            HNQueueEntry queueEntryT   = null;
            string key;
            StringCollection removedQueueEntryKeys = new StringCollection();

            // Resolving Delete from expiring previous publish
            for (int i = 0, len = disabledPendingQueueEntries.Count; i < len; i++) {
                // Trace with effective day 10 and expiration day 20: Publish A at day 5 becomes
                // the candidate but is not marked. Publish B at day 12 is marked and becomes the
                // candidate. An entry at day 25 ends the scan.
                queueEntryT = disabledPendingQueueEntries[i];
                if (queueEntryT.Audience.Value == audience.Value && queueEntryT.Effective.Value) {
                    // Only entries due no later than the expiration are considered; the first
                    // later entry stops the scan, so entries after it in the list are not
                    // examined.
                    if (queueEntryT.PubDate.Value <= currentMainEntry.RequestExpirationDate.Value) {
                        if (effectiveDate.Value <= queueEntryT.PubDate.Value) {
                            removedQueueEntryKeys.Add(HNQueueEntryCollection.GetQueueEntryKey(queueEntryT));
                        }
                        // The last matching Publish seen in list order becomes the entry
                        // republished at expiration.
                        if (queueEntryT.PubAction.Value == HNQueueEntry.HNPubAction.Publish.Value) {
                            subQueueEntry = queueEntryT;
                        }
                    }
                    else {
                        i = len;
                    }
                }
            }

            // Inserting a delete at expiration
    		queueEntryT                  = new HNQueueEntry(currentMainEntry.DocId);
            // Priority follows the request and defaults to Low, as in the handlers.
            queueEntryT.Priority         = currentMainEntry.RequestPriority.IsNull ? HNQueueEntry.HNPriority.Low : currentMainEntry.RequestPriority;
    		queueEntryT.PubDate			 = currentMainEntry.RequestExpirationDate.Value;
    		queueEntryT.PubAction		 = HNQueueEntry.HNPubAction.Delete;
            queueEntryT.Audience         = audience;
            queueEntryT.Effective        = HNQueueEntry.HNEffective.Effective;
            queueEntryT.Status           = HNQueueEntry.HNStatus.Pending;
            masterIndexDatabase.InsertQueueEntry(queueEntryT);

            // The last active publish is kept and published again at expiration
            if (subQueueEntry != null) {
    			key = HNQueueEntryCollection.GetQueueEntryKey(subQueueEntry);
    			// The republished entry stays in the disabled list, so it is re-enabled with the
    			// rest instead of dropped.
    			if (removedQueueEntryKeys.Contains(key)) {
    			    removedQueueEntryKeys.Remove(key);
    			}
            }

            if (subQueueEntry != null) {
           		// The new Publish keeps the earlier entry's DocId and priority but takes the
           		// current expiration date, audience and Effective flag.
           		queueEntryT                  = new HNQueueEntry(subQueueEntry.DocId);
                queueEntryT.Priority         = subQueueEntry.Priority;
        		queueEntryT.PubDate			 = currentMainEntry.RequestExpirationDate.Value;
        		queueEntryT.PubAction		 = HNQueueEntry.HNPubAction.Publish;
                queueEntryT.Audience         = audience;
                queueEntryT.Effective        = HNQueueEntry.HNEffective.Effective;
                queueEntryT.Status           = HNQueueEntry.HNStatus.Pending;
                masterIndexDatabase.InsertQueueEntry(queueEntryT);
            }

            // Marked entries leave only the in-memory list, so later bookkeeping calls in the same
            // request do not consider them again.
            for (int i = 0, len = removedQueueEntryKeys.Count; i < len; i++) {
                disabledPendingQueueEntries.Remove(removedQueueEntryKeys[i]);
            }
        }

        #endregion
    }
}
