namespace DalleMex.Conversion
{
	using System.Xml.XPath;
	using System.Reflection;
	using DalleMex.Common.Transformation;
	
	/// <summary>
	/// KT overwrite
	/// </summary>
	public class HNRequest : DalleMex.Common.Transformation.HNRequest
	{
		#region Constructors ..............................................
		
		public HNRequest() : base() {}
				
		protected HNRequest(DalleMex.Common.Transformation.HNRequest request) : base(request) {}

		#endregion

		#region Public methods ............................................
			
		/// <summary>
		/// KT overwrite: 
		/// This has to be defined because there is a new HN Request type
		/// that has to be passed on to the KT serivce as parameter
		/// </summary>
		public new static HNRequest Deserialize(string folderPath)
		{
			// The protected copy constructor wraps the base result so callers get this type.
			// Because `new` only hides the base method, a call made through the base type still
			// returns the base type.
			return new HNRequest(DalleMex.Common.Transformation.HNRequest.Deserialize(folderPath));
		}
		#endregion

		#region Private members ...........................................
		
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		#endregion
	}
}
