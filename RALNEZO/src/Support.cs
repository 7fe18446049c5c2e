/*
 * Static helpers pass a feature number and a key to native toolkit calls, either to unlock a
 * module or to ask whether it is still locked. Each enum member is cast to int before the call, so
 * the numbers themselves are what reach the native layer.
 */
namespace RALNEZO
{
	///<summary>
	///Unlocks and queries the licensed feature modules of the toolkit.
	///</summary>
	[System.Serializable]
	public class Support
	{
		#region Public methods

		public static void Unlock(Support.FeatureConstants feature, string key)
		{
			// Nothing from the native call is returned; use IsLocked afterwards to see the result.
			RALNEZO.Wrapper.Ltkrn.L_UnlockSupport((int)feature, key);
		}

		public static bool IsLocked(Support.FeatureConstants feature)
		{
			// Any nonzero native result means locked; zero means unlocked.
			return RALNEZO.Wrapper.Ltkrn.L_IsSupportLocked((int)feature) != 0;
		}

		#endregion

		#region Enum
		/// <summary>
		/// Values run contiguously from 0 to 29.
		/// </summary>
		public enum FeatureConstants : int
		{
			Document = 0,
			GifLzw = 1,
			TifLzw = 2,
			FpxExtensions = 3,
			Ocr = 4,
			Multimedia = 5,
			Medical = 6,
			Vector = 7,
			MedicalNet = 8,
			Barcodes1d = 9,
			Barcodes2dRead = 10,
			Barcodes2dWrite = 11,
			BarcodesPdfRead = 12,
			BarcodesPdfWrite = 13,
			Internet = 14,
			VectorDwg = 15,
			VectorDxf = 16,
			VectorMisc = 17,
			VectorAll = 18,
			VectorDwf = 19,
			Mrc = 20,
			Pdf = 21,
			VectorView = 22,
			DigitalPaint = 23,
			J2k = 24,
			Cmw = 25,
			Dicom = 26,
			ExtGray = 27,
			Bitonal = 28,
			MedicalSecurity = 29,
		}
		#endregion
	}
}
