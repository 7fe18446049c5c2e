namespace DalleMex.Conversion.Hypertext.Parser.Schema
{
	/// <summary>
	/// Detector class for handling regex and non-regex word/phase matching.
	/// </summary>
	public abstract class HnDetector
	{
		/// <summary>
		/// Each entry checks the element in turn in the order held by the collection, so earlier
		/// entries may wrap or subtract text before later ones see it.
		/// </summary>
		protected HnDetectorEntryCollection hnDetectorEntries;
		
		/// <summary>
		/// Gets extraction mode.
		/// </summary>
		/// <value>The extraction mode.</value>
		public abstract HnDetector.HnExtractionMode ExtractionMode
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether match detection 
		/// is applied in elements which
		/// is already generating HyperNav links.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if allow match detection in link; otherwise, <c>false</c>.
		/// </value>
		public abstract bool AllowMatchInLinkingElements {get;}

		/// <summary>
		/// Gets or sets the topic.
		/// </summary>
		/// <value>The topic.</value>
		public HnTopic Topic;

		/// <summary>
		/// Initializes a new instance of the <see cref="HnDetector"/> class.
		/// </summary>
		public HnDetector()
		{
			this.hnDetectorEntries = new HnDetectorEntryCollection();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HnDetector"/> class.
		/// </summary>
		/// <param name="hnTopic">The hn topic.</param>
		public HnDetector(HnTopic hnTopic)
		{
			this.Topic = hnTopic;
			this.hnDetectorEntries = new HnDetectorEntryCollection();
		}

		/// <summary>
		/// Checks the specified  against the specified hn paragraph view and re-determine matches after
		/// removing the matching text, continuously via declaratively calling OnMatch functions.
		/// </summary>
		/// <param name="hnParagraphElement">The hn paragraph contents.</param>
		public virtual void Check(HnParagraphElement hnParagraphElement)
		{
			// Entries run in order on the same element, and each sees the contents as changed by
			// the ones before it.
			for (int i = 0, ii = this.hnDetectorEntries.Count; i < ii; i++)
			{
				this.hnDetectorEntries[i].Check(hnParagraphElement);
			}
		}
		
		/// <summary>
		/// Checks the specified  against the specified list paragraph element and re-determine matches after
		/// removing the matching text, continuously via declaratively calling OnMatch functions.
		/// </summary>
		/// <param name="hnListItemElement">The hn list item element.</param>
		public virtual void Check(HnListItemElement hnListItemElement)
		{
			for (int i = 0, ii = this.hnDetectorEntries.Count; i < ii; i++)
			{
				this.hnDetectorEntries[i].Check(hnListItemElement);
			}
		}
		
		#region "Overridable methods"
		/// <summary>
		/// Do any preparation work at this point.
		/// </summary>
		public virtual void BeginCheck() 
		{}

		/// <summary>
		/// Executes the on match action. This point can be overriden to add actual links or metadata reference
		/// from the matched text.
		/// </summary>
		/// <param name="hnMatcher">The hn matcher.</param>
		public virtual void OnMatch(HnMatcher hnMatcher)
		{}
		
		/// <summary>
		/// Executes the on match action. This point can be overriden to add actual links or metadata reference
		/// from the matched text.
		/// </summary>
		/// <param name="hnMatcher">The hn matcher.</param>
		/// <param name="matchedText">The matched text.</param>
		public virtual void OnMatch(HnMatcher hnMatcher, string matchedText)
		{}
		
		/// <summary>
		/// Executes the on match action. This point can be overriden to add actual links or metadata reference
		/// from the matched nodes.
		/// </summary>
		/// <param name="hnMatcher">The hn matcher.</param>
		/// <param name="matchedNodes">The matched nodes.</param>
		public virtual void OnMatch(HnMatcher hnMatcher, HnInlineContents matchedNodes)
		{}
		
		/// <summary>
		/// Executes the on match action. This point can be overriden to finalizing any matching work.
		/// Do any finalization work at this point.
		/// </summary>
		public virtual void EndCheck() 
		{}
		#endregion //"Overridable methods"

		/// <summary>
		/// Nodes wraps matched spans into placeholders; Text only reports matched strings; None
		/// runs no extraction in the pattern matcher; ExtractIfCompleted is for detectors that
		/// only test whole paragraphs themselves and never extract.
		/// </summary>
		public enum HnExtractionMode
		{
			Nodes,
			Text,
			None,
			ExtractIfCompleted
		}
	}
}
