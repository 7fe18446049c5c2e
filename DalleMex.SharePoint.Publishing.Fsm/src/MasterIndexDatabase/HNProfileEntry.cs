using System;
using DalleMex.Common;

namespace DalleMex.SharePoint.Publishing.Fsm.MasterIndexDatabase
{
	/// <summary>
	/// Summary description for HNProfileEntry.
	/// </summary>
	public class HNProfileEntry
	{
		#region Configuration Setting Values

		/// <summary>
		/// Profile settings for one document type. Only DocType is fixed at construction; all other
		/// settings are public fields that stay unset until a caller assigns them.
		/// </summary>
		protected HNConfigurationTransmission			configuration;

		#region public readonly HNString DocType
        /// <summary>
        /// The document type
        /// </summary>
        public readonly HNString DocType;
		#endregion public readonly HNString DocType
		#region public HNString PubCategory
        /// <summary>
        /// The pub category
        /// </summary>
        public HNString PubCategory;
		#endregion public HNString PubCategory
		#region public HNString Transformer
        /// <summary>
        /// The transformer
        /// </summary>
        public HNString Transformer;
		#endregion public HNString Transformer
		#region public HNString Language
        /// <summary>
        /// The language
        /// </summary>
        public HNString Language;
		#endregion public HNString Language
		#region public HNString PubDatabaseProd
        /// <summary>
        /// The pub database production
        /// </summary>
        public HNString PubDatabaseProd;
		#endregion public HNString PubDatabaseProd
		#region public HNString UrlTargetProd
        /// <summary>
        /// The URL target production
        /// </summary>
        public HNString UrlTargetProd;
		#endregion public HNString UrlTargetProd
		#region public HNBoolean TransformedFormat
        /// <summary>
        /// The transformed format
        /// </summary>
        public HNBoolean TransformedFormat;
		#endregion public HNBoolean TransformedFormat
		#region public HNString TransformedOptions
        /// <summary>
        /// The transformed options
        /// </summary>
        public HNString TransformedOptions;
		#endregion public HNString TransformedOptions
		#region public HNString Xslt
        /// <summary>
        /// The XSLT
        /// </summary>
        public HNString Xslt;
		#endregion public HNString Xslt
		#region public HNBoolean FlashFormat
        /// <summary>
        /// The flash format
        /// </summary>
        public HNBoolean FlashFormat;
		#endregion public HNBoolean FlashFormat
		#region public HNString FlashOptions
        /// <summary>
        /// The flash options
        /// </summary>
        public HNString FlashOptions;
		#endregion public HNString FlashOptions
		#region public HNBoolean PdfFormat
        /// <summary>
        /// The PDF format
        /// </summary>
        public HNBoolean PdfFormat;
		#endregion public HNBoolean PdfFormat
		#region public HNBoolean PdfAFormat
        /// <summary>
        /// The pdfa format
        /// </summary>
        public HNBoolean PdfAFormat;
		#endregion public HNBoolean PdfAFormat
		#region public HNString PdfOptions
        /// <summary>
        /// The PDF options
        /// </summary>
        public HNString PdfOptions;
		#endregion public HNString PdfOptions
		#region public HNBoolean HtmlFormat
        /// <summary>
        /// The HTML format
        /// </summary>
        public HNBoolean HtmlFormat;
		#endregion public HNBoolean HtmlFormat
		#region public HNString HtmlOptions
        /// <summary>
        /// The HTML options
        /// </summary>
        public HNString HtmlOptions;
		#endregion public HNString HtmlOptions
		#region public HNBoolean SourceFormat
        /// <summary>
        /// The source format
        /// </summary>
        public HNBoolean SourceFormat;
		#endregion public HNBoolean SourceFormat
		#region public HNString SourceOptions
        /// <summary>
        /// The source options
        /// </summary>
        public HNString SourceOptions;
		#endregion public HNString SourceOptions
		#region public HNString SchemaName
        /// <summary>
        /// The schema name
        /// </summary>
        public HNString SchemaName;
		#endregion public HNString SchemaName
		#region public HNString NotificationEmailApp
        /// <summary>
        /// The notification email application
        /// </summary>
        public HNString NotificationEmailApp;
		#endregion public HNString NotificationEmailApp
		#region public HNString NotificationEmailProd
        /// <summary>
        /// The notification email production
        /// </summary>
        public HNString NotificationEmailProd;
		#endregion public HNString NotificationEmailProd
		#region public HNBoolean EffectiveVersionManagement
        /// <summary>
        /// The effective version management
        /// </summary>
        public HNBoolean EffectiveVersionManagement;
        #endregion public HNBoolean EffectiveVersionManagement
		#region public HNInt16 EffectiveVersionRetention
        /// <summary>
        /// The effective version retention
        /// </summary>
        public HNInt16 EffectiveVersionRetention;
		#endregion public HNInt16 EffectiveVersionRetention
		#region public HNString NonEffectiveVersionRetention
        /// <summary>
        /// The non effective version retention
        /// </summary>
        public HNString NonEffectiveVersionRetention;
        #endregion public HNString NonEffectiveVersionRetention
		#region public HNString PublicationReaders
        /// <summary>
        /// The publication readers
        /// </summary>
        public HNString PublicationReaders;
        #endregion public HNString PublicationReaders
		#endregion Configuration Setting Values

		#region public HNProfileEntry( HNString docType )
		/// <summary>
		/// Initializes a new instance of the <see cref="HNProfileEntry"/> class.
		/// </summary>
		/// <param name="docType">Type of the doc.</param>
		public HNProfileEntry( HNString docType )
		{
			// DocType is readonly, so a profile cannot be moved to another type. A different
			// document type needs a new instance.
			DocType	 = docType	;
		}
		#endregion public HNProfileEntry( HNString docType )
	}
}
