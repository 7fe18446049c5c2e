using System;

namespace DalleMex.MasterIndexManager
{
    /// <summary>
    /// Use this struct in conjunction with &lt;ValidateDocsForPublication&gt; as an out parameter to see
    /// if all of the documents marked for publication are valid.
    /// </summary>
    public struct ValidationStatus
    {
        /// <summary>
        /// Boolean reflecting whether or not the validation passed
        /// </summary>
        public bool Passed;

        /// <summary>
        /// Error messages if the validation failed.
        /// </summary>
        public string ErrorMessages;
    }

    /// <summary>
    /// Sets the action with the changed entry.
    /// </summary>
    public enum RequestQueueMarkEntryAs
    {
        /// <summary>
        /// The request is marked as "pending"
        /// </summary>
        Pending,

        /// <summary>
        /// The request is marked as "canceled"
        /// </summary>
        Cancel,

        /// <summary>
        /// The request is marked as "delete". forthwith.
        /// </summary>
        Delete
    }

    /// <summary>
    /// The types of requests one may be interested in viewing
    /// </summary>
    public enum RequestQueueType
    {
        /// <summary>
        /// This returns all of the requests.
        /// </summary>
        AllRequests,

        /// <summary>
        /// This only returns all of the pending requests that are for the current time.
        /// </summary>
        PendingCurrent,

        /// <summary>
        /// This only returns requests that are scheduled for publication in the future
        /// </summary>
        PendingFuture,

        /// <summary>
        /// Request queue items that have been completed
        /// </summary>
        Completed,

        /// <summary>
        /// This only returns request queue items that didn't complete.
        /// </summary>
        PublicationErrors,

        /// <summary>
        /// This only returns the canceled publication requests.
        /// </summary>
        Canceled,

        /// <summary>
        /// This only returns requests that are pending or in progress.
        /// </summary>
        PendingOrInProgress,

        /// <summary>
        /// The whole request queue: all of the requests.
        /// </summary>
        REQUESTQUEUE = AllRequests
    }

    /// <summary>
    /// These are actions that can happen on the server when
    /// processing your request.
    /// </summary>
    public enum RequestQueueActionType
    {
        /// <summary>
        /// All actions
        /// </summary>
        All = 0,

        /// <summary>
        /// Delete something from the server
        /// </summary>
        Delete = 1,

        /// <summary>
        /// Publish something
        /// </summary>
        Publish = 2,

        /// <summary>
        /// All actions
        /// </summary>
        ALL = All
    }
}
