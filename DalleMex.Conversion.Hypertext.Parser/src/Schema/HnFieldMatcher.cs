/*
 * Detects metadata in paragraphs and list items by finding field elements with a configured name
 * anywhere in the element's subtree. Each field's content is cut down with the matcher's SubField
 * pattern through GetSubtractedText, and every non-empty result is reported to the owning detector
 * through OnMatch. Exceptions are logged as warnings and are not rethrown.
 */
using System;
using System.Collections.Specialized;
using log4net;
using DalleMex.Schema.Model;

namespace DalleMex.Conversion.Hypertext.Parser.Schema
{
    public class HnFieldMatcher : HnMatcher
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        private HNFieldMatcher matcher;

        public override string SubtractionPattern
        {
            get { return this.matcher.SubField; }
        }

        public override bool IsFullMatch
        {
            get {return this.isFullMatch;}
        }
        /// <summary>
        /// This field is never reassigned, so IsFullMatch is always true for this matcher.
        /// </summary>
        private bool isFullMatch = true;

        public HnFieldMatcher(HNFieldMatcher matcher, HnDetectorEntry hnDetectorEntry) : base(hnDetectorEntry)
        {
            this.matcher = matcher;
        }

        public override void FindMatch(HnParagraphElement hnParagraphElement)
        {
            try
            {
                StringCollection fieldValues = getFieldValues(hnParagraphElement, this.matcher.FieldName);

                string match;
                // Matches are reported one at a time in the order the fields were found. If a
                // later step throws, the matches already passed to OnMatch stay reported.
                for (int i = 0; i < fieldValues.Count; i++)
                {
                    match = HnMatcher.GetSubtractedText(fieldValues[i], this.SubtractionPattern);
                    if (match != "")
                        this.DetectorEntry.Detector.OnMatch(this, match);
                }
            }
            catch (Exception ex)
            {
                log.WarnFormat("Can not detect metadata in paragraph '{0}' using field matcher due to exception [{1}].", hnParagraphElement.InnerText, ex.Message);
            }
        }

        public override void FindMatch(HnListItemElement hnListItemElement)
        {
            try
            {
                StringCollection fieldValues = getFieldValues(hnListItemElement, this.matcher.FieldName);

                string match;
                // Works like the paragraph overload, with a list item as the search root.
                for (int i = 0; i < fieldValues.Count; i++)
                {
                    match = HnMatcher.GetSubtractedText(fieldValues[i], this.SubtractionPattern);
                    if (match != "")
                        this.DetectorEntry.Detector.OnMatch(this, match);
                }
            }
            catch (Exception ex)
            {
                log.WarnFormat("Can not detect metadata in list paragraph '{0}' using field matcher due to exception [{1}].", hnListItemElement.InnerText, ex.Message);
            }
        }

        /// <summary>
        /// Recurses depth first into every child that is itself a parent element, and collects the
        /// Content of each field whose Name equals fieldName exactly. For example, two matching
        /// fields, one of them nested in a child, give two values in the order they are met.
        /// Duplicates are kept.
        /// </summary>
        private StringCollection getFieldValues(IHnParentElement parentElement, string fieldName)
        {
            StringCollection fieldValues = new StringCollection();

            HnNode[] children = parentElement.Children;
            for (int i = 0, aLength = children.Length; i < aLength; i++)
            {
                // A field element is not searched further, so fields nested inside a field are not
                // collected.
                if (children[i] is HnFieldElement)
                {
                    HnFieldElement hnFieldElement = (HnFieldElement)children[i];
                    if (hnFieldElement.Attributes.Name == fieldName)
                        fieldValues.Add(hnFieldElement.Attributes.Content);
                } 
                else 
                {
                    if (children[i] is IHnParentElement)
                    {
                        StringCollection subFieldValues = getFieldValues((IHnParentElement)children[i], fieldName);
                        for (int j = 0, bLength = subFieldValues.Count; j < bLength; j++)
                            fieldValues.Add(subFieldValues[j]);
                    }
                }
            }
            return fieldValues;
        }
    }
}
