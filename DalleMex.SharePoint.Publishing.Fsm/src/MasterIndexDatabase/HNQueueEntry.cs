using System;
using DalleMex.Common;

namespace DalleMex.SharePoint.Publishing.Fsm.MasterIndexDatabase
{
	/// <summary>
	/// Summary description for HNQueueEntry.
	/// </summary>
	public class HNQueueEntry
	{
		/// <summary>
		/// Holds one publication request for a document. The string setters trim values to the
		/// sizes the master index database accepts.
		/// </summary>
		private HNString	docId;
		private HNBoolean	priority;
		private HNDateTime	pubDate;
		private HNString	pubAction;
		private HNString	audience;
		private HNBoolean	effective;
		private HNString	status;
		private HNString	ktServer;
		private HNInt16     retryFailed;

		#region public HNString DocId
		/// <summary>
		/// Gets or sets the doc id.
		/// </summary>
		/// <value>The doc id.</value>
		public HNString DocId
		{
			get
			{
				return docId;
			}
			set
			{
				// Limited to 64 characters. The constructor goes through this setter, so an
				// incoming docId is limited there too.
				docId = HNMasterIndexDatabase.EnsureMaximumSize( value, 64 );
			}
		}
		#endregion public HNString DocId

		#region public HNBoolean Priority
		/// <summary>
		/// Gets or sets the priority.
		/// </summary>
		/// <value>The priority.</value>
		public HNBoolean Priority
		{
			get
			{
				return priority;
			}
			set
			{
				priority = value;
			}
		}
		#endregion public HNBoolean Priority

		#region public HNDateTime PubDate
		/// <summary>
		/// Gets or sets the pub date.
		/// </summary>
		/// <value>The pub date.</value>
		public HNDateTime PubDate
		{
			get
			{
				return pubDate;
			}
			set
			{
				pubDate = value;
			}
		}
		#endregion public HNDateTime PubDate

		#region public HNString	PubAction
		/// <summary>
		/// Gets or sets publication action.
		/// </summary>
		/// <value>The pub action.</value>
		public HNString PubAction
		{
			get
			{
				return pubAction;
			}
			set
			{
				// Limited to 32 characters. The constructor default is written to the field
				// directly and does not pass through this limit.
				pubAction = HNMasterIndexDatabase.EnsureMaximumSize( value, 32 );
			}
		}
		#endregion public HNString	PubAction

		#region public HNString Audience
		/// <summary>
		/// Gets or sets the audience.
		/// </summary>
		/// <value>The audience.</value>
		public HNString Audience
		{
			get
			{
				return audience;
			}
			set
			{
				audience = HNMasterIndexDatabase.EnsureMaximumSize( value, 32 );
			}
		}
		#endregion public HNString Audience

		#region public HNBoolean Effective
		/// <summary>
		/// Gets or sets a value indicating whether [effective].
		/// </summary>
		/// <value><c>true</c> if [effective]; otherwise, <c>false</c>.</value>
		public HNBoolean Effective
		{
			get
			{
				return effective;
			}
			set
			{
				effective = value;
			}
		}
		#endregion public HNBoolean Effective

		#region public HNString Status
		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>The status.</value>
		public HNString Status
		{
			get
			{
				return status;
			}
			set
			{
				// Limited to 64 characters, which leaves room for the longest HNStatus value, "In
				// Progress".
				status = HNMasterIndexDatabase.EnsureMaximumSize( value, 64 );
			}
		}
		#endregion public HNString Status

        #region public HNString KtServer
        /// <summary>
        /// Gets or sets the KT server.
        /// </summary>
        /// <value>The KT server.</value>
        public HNString KtServer
        {
            get
            {
                return ktServer;
            }
            set
            {
                ktServer = HNMasterIndexDatabase.EnsureMaximumSize(value, 64);
            }
        }
        #endregion public HNString KtServer
		#region public HNInt16 RetryFailed
		/// <summary>
		/// Gets or sets the retry failed.
		/// </summary>
		/// <value>The retry failed.</value>
        public HNInt16 RetryFailed
		{
			get
			{
				return retryFailed;
			}
			set
			{
				retryFailed = value;
			}
		}
		#endregion public HNInt16 RetryFailed

		#region class HNPriority

        /// <summary>
        /// Class HNPriority.
        /// </summary>
        public class HNPriority
        {
            /// <summary>
            /// The low value
            /// </summary>
            public const bool LowValue = false;
            /// <summary>
            /// The high value
            /// </summary>
            public const bool HighValue = true;

            /// <summary>
            /// The low
            /// </summary>
            public static HNBoolean Low = new HNBoolean(LowValue);
            /// <summary>
            /// The high
            /// </summary>
            public static HNBoolean High = new HNBoolean(HighValue);
        }
		#endregion class HNPriority

		#region class HNPubAction

        /// <summary>
        /// Class HNPubAction.
        /// </summary>
        public class HNPubAction
		{
            /// <summary>
            /// The publish value
            /// </summary>
            public const string PublishValue = "Publish";
            /// <summary>
            /// Publish meta
            /// </summary>
            public const string PublishMetaValue = "PublishMeta";
            /// <summary>
            /// The delete value
            /// </summary>
            public const string DeleteValue = "Delete";

            /// <summary>
            /// The publish
            /// </summary>
            public static HNString Publish = new HNString(PublishValue);
            /// <summary>
            /// Publish meta
            /// </summary>
            public static HNString PublishMeta = new HNString(PublishMetaValue);
            /// <summary>
            /// The delete
            /// </summary>
            public static HNString Delete = new HNString(DeleteValue);
		}
		#endregion class HNPubAction

		#region class HNAudience

        /// <summary>
        /// Class HNAudience.
        /// </summary>
        public class HNAudience
		{
            /// <summary>
            /// The approval value
            /// </summary>
            public const string ApprovalValue = "Approval";
            /// <summary>
            /// The production value
            /// </summary>
            public const string ProductionValue = "Production";

            /// <summary>
            /// The approval
            /// </summary>
            public static HNString Approval = new HNString(ApprovalValue);
            /// <summary>
            /// The production
            /// </summary>
            public static HNString Production = new HNString(ProductionValue);
		}
		#endregion class HNAudience

		#region class HNEffective

        /// <summary>
        /// Class HNEffective.
        /// </summary>
        public class HNEffective
		{
            /// <summary>
            /// The effective value
            /// </summary>
            public const bool EffectiveValue = true;
            /// <summary>
            /// The non effective value
            /// </summary>
            public const bool NonEffectiveValue = false;

            /// <summary>
            /// The effective
            /// </summary>
            public static HNBoolean Effective = new HNBoolean(EffectiveValue);
            /// <summary>
            /// The non effective
            /// </summary>
            public static HNBoolean NonEffective = new HNBoolean(NonEffectiveValue);
		}
		#endregion class HNEffective

		#region class HNStatus

        /// <summary>
        /// Class HNStatus.
        /// </summary>
        public class HNStatus
		{
            /// <summary>
            /// The pending
            /// </summary>
            public const string PendingValue	= "Pending";
            /// <summary>
            /// The in progress
            /// </summary>
            public const string InProgressValue = "In Progress";
            /// <summary>
            /// The completed
            /// </summary>
            public const string CompletedValue	= "Completed";
            /// <summary>
            /// The cancel
            /// </summary>
            public const string CancelValue		= "Cancel";
            /// <summary>
            /// The cancelled
            /// </summary>
            public const string CancelledValue	= "Cancelled";
            /// <summary>
            /// The failed value
            /// </summary>
            public const string FailedValue		= "Failed";
            /// <summary>
            /// The disabled value
            /// </summary>
            public const string DisabledValue	= "Disabled";

            /// <summary>
            /// The pending
            /// </summary>
            public static HNString Pending = new HNString(PendingValue);
            /// <summary>
            /// The in progress
            /// </summary>
            public static HNString InProgress = new HNString(InProgressValue);
            /// <summary>
            /// The completed
            /// </summary>
            public static HNString Completed = new HNString(CompletedValue);
            /// <summary>
            /// The cancelled
            /// </summary>
            public static HNString Cancelled = new HNString(CancelledValue);
            /// <summary>
            /// The failed
            /// </summary>
            public static HNString Failed = new HNString(FailedValue);
            /// <summary>
            /// The disabled
            /// </summary>
            public static HNString Disabled = new HNString(DisabledValue);
		}
		#endregion class HNStatus

		#region public HNQueueEntry( HNString docId )
		/// <summary>
		/// Initializes a new instance of the <see cref="HNQueueEntry"/> class.
		/// </summary>
		/// <param name="docId">The doc id.</param>
		public HNQueueEntry( HNString docId )
		{
			// DocId goes through its property so the 64-character limit applies. The other members
			// are assigned to their fields directly because the defaults already fit.
			DocId				= docId									;
			// The defaults are low priority, Publish to Production, effective, and Pending, dated
			// with local time at construction.
			priority			= HNPriority.Low						;
			pubDate				= new HNDateTime(DateTime.Now)			;
			// These defaults are the shared static instances, so every new entry refers to the
			// same HNString and HNBoolean objects until a setter replaces them.
			pubAction			= HNPubAction.Publish					;
			audience			= HNAudience.Production					;
			effective			= HNEffective.Effective					;
			status				= HNStatus.Pending						;
			ktServer			= new HNString()						;
			retryFailed			= new HNInt16()							;
		}
		#endregion public HNQueueEntry(HNString docId)
		
		#region public HNQueueEntry Clone()
		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns></returns>
		public HNQueueEntry Clone()
		{
			// The initializer copies field references as they are, without the size checks, so the
			// clone shares the same value objects as the source entry. It also records its own
			// construction time first, and that time is then overwritten with the source's
			// pubDate.
			return new HNQueueEntry( docId )
			{
				priority       = priority,
				pubDate        = pubDate,
				pubAction      = pubAction,
				audience       = audience,
				effective      = effective,
				status         = status,
				ktServer       = ktServer,
				retryFailed    = retryFailed,
			};
		}
		#endregion public HNQueueEntry Clone()

	}
}
