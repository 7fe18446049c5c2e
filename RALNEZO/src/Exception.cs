namespace RALNEZO
{
	using System;
    using RALNEZO.Wrapper;

	/// <summary>
	/// Exception for the toolkit's numeric result codes. When the caller gives no message of their
	/// own, Message is looked up from the code. When the code is Win32Exception, the operating
	/// system's last error is also kept.
	/// </summary>
	[Serializable]
	public class Exception : System.ApplicationException
	{
		/// <summary>
		/// Starts at Success, so an instance built without a code reports "Function successful" as
		/// its Message.
		/// </summary>
		private CodeConstants m_code = CodeConstants.Success;
		/// <summary>
		/// This is only filled in when the code is Win32Exception. For every other code it stays 0.
		/// </summary>
		private int m_lastError = 0;
        /// <summary>
        /// When true, Message returns the caller's text unchanged, and the code is not used to pick
        /// the text.
        /// </summary>
        private bool m_userMessage = false;

		/// <summary>
		/// This builds with no message and a Success code. Message then resolves to the table entry
		/// for Success.
		/// </summary>
		public Exception()
		{
            m_code = CodeConstants.Success;
        }
        /// <summary>
        /// The caller's message always wins over the table, even though the code stays Success.
        /// </summary>
        public Exception(string message)
            : base(message)
        {
            m_userMessage = true;
        }
        /// <summary>
        /// This keeps the caller's message and inner exception. The code stays Success and
        /// LastError stays 0.
        /// </summary>
        public Exception(string message, System.Exception inner)
            : base(message, inner)
        {
            m_userMessage = true;
        }
        /// <summary>
        /// Both the caller's message and the code are kept. Message still returns the caller's
        /// text, so the code is available only through Code.
        /// </summary>
        public Exception(string message, Exception.CodeConstants code)
            : base(message)
        {
            m_code = code;
            // The last error is read here, inside the constructor. Any system call made between
            // the failing call and this point can overwrite it, so this should be built straight
            // after the failure.
            if (m_code == RALNEZO.Exception.CodeConstants.Win32Exception)
                m_lastError = Win32.GetLastError();
            else
                m_lastError = 0;
            // This is set after the code, so a user message always overrides the table lookup.
            m_userMessage = true;
        }
        /// <summary>
        /// Message will come from the built-in tables for this code.
        /// </summary>
        public Exception(Exception.CodeConstants code)
        {
            m_code = code;
            // This captures the operating system's last error at construction time, and only for
            // Win32Exception.
            if (m_code == RALNEZO.Exception.CodeConstants.Win32Exception)
                m_lastError = Win32.GetLastError();
            else
                m_lastError = 0;
        }
        /// <summary>
        /// Setting this after construction changes what Message returns when there is no user
        /// message. It does not re-read LastError.
        /// </summary>
        public CodeConstants Code
        {
            get
            {
                return this.m_code;
            }
            set
            {
                this.m_code = value;
            }
        }
        /// <summary>
        /// This is settable, so it may be changed to hold a value that was never read from the
        /// system.
        /// </summary>
        public int LastError
        {
            get
            {
                return this.m_lastError;
            }
            set
            {
                this.m_lastError = value;
            }
        }
        /// <summary>
        /// This returns the caller's message if one was given. Otherwise it maps the code onto one
        /// of three text tables. A code outside every range gives an empty string, never null.
        /// </summary>
        public override string Message
        {
            get
            {
                // This stays empty when the code falls in no range, or when the table slot for the
                // code is blank.
                string text = "";
                if (m_userMessage)
                    text = base.Message;
                else
                {
                    // This turns the code into a table offset as 5 - code. For example,
                    // SuccessIgnoreMarker 5 gives 0, Success 1 gives 4, Failure 0 gives 5,
                    // NoMemory -1 gives 6, and LtdlgResDllNotLoaded -901 gives 906. Codes above 5
                    // give a negative offset and match no range.
                    int index = ((int)m_code - 5) * -1;
                    // Offsets 0 to 906 cover codes 5 down to -901. The general table must keep
                    // exactly 907 entries in code order, with "" at each unused code.
                    if (index >= 0 && index <= 906)
                        text = m_ralnezoErrorText[index];
                    else if (index >= 10005 && index <= 10010)
                        text = m_dotnetErrorText[index - 10005];
                    else if (index >= 20005 && index <= 20049)
                        text = m_ocrErrorText[index - 20005];
                }
                // Example: Win32Exception -10000 gives offset 10005, which reads entry 0 of the
                // .NET table. OcrFailure -20000 gives 20005, which reads entry 0 of the OCR table.
                // OcrLocked -20044 gives 20049, which reads entry 44.
                return text;
            }
        }
		/// <summary>
		/// These are the result codes. Values of 1 and above report success, and values of 0 and
		/// below report failure. The toolkit codes run from 5 down to -901, the .NET codes from
		/// -10000 to -10005, and the OCR codes from -20000 to -20044. Each of these ranges must
		/// stay in step with its text table.
		/// </summary>
		public enum CodeConstants : int
		{
			/// <summary>
			/// This is the highest code the text lookup accepts, and it maps to offset 0.
			/// </summary>
			SuccessIgnoreMarker			= 5,//  Function successful. Ignore this marker
			SuccessRetry					    = 4,//  Function successful. Retry doing the failed op
			SuccessDelete					= 3,//  Function successful. Delete file before quiting
			SuccessAbort					= 2,//  Function successful. You can quit now.
			Success						    = 1,//  Function successful
			/// <summary>
			/// Offset 5. Codes between here and -19 map to offsets 6 through 24.
			/// </summary>
			Failure						    = 0,//  Function not successful
			NoMemory						= -1,//  Not enough memory available
			NoBitmap						= -2,//  Invalid bitmap handle
			MemoryTooLow					= -3,//  Not enough memory available
			FileSeek						= -4,//  Error seeking to position
			FileWrite						= -5,//  Error writing file
			FileGone						= -6,//  File not present - abort
			FileRead						= -7,//  Error reading file
			InvFileName					    = -8,//  Invalid filename specified
			FileFormat					    = -9,//  Invalid file format
			FileNotFound					= -10,//  File not found
			InvRange						= -11,//  Invalid width/height
			ImageType						= -12,//  Image format recognized, but sub-type not supported
			InvParameter					= -13,//  Invalid parameter passed
			FileOpen						= -14,//  Not able to open file
			UnknownCompression				= -15,//  Unknown compression format
			FeatureNotSupported				= -16,//  Feature not available
			Not256Color					    = -17,//  VGA card only supports 256 colors (8 bit)
			Printer						    = -18,//  Printer error
			CrcCheck						= -19,//  Data CRC check error
			/// <summary>
			/// -20 has no member, so offset 25 in the text table is "".
			/// </summary>
			QFactor						    = -21,//  Invalid QFactor specified
			TargaInstall					= -22,//  TARGA not installed
			OutputType					    = -23,//  Invalid compression format
			XOrigin						    = -24,//  X origin specified invalid
			YOrigin						    = -25,//  Y origin specified invalid
			VideoType						= -26,//  Invalid video mode
			BitPerPixel					    = -27,//  Invalid bits/pixel
			WindowSize					    = -28,//  Invalid window size
			NormalAbort					    = -29,//  Escape key pressed
			/// <summary>
			/// This code and -31 to -62 have no text, so their table slots are "".
			/// </summary>
			NotInitialized				    = -30,

			CuBusy = -31,
			InvalidTableType = -32,
			UnequalTables = -33,
			InvalidBuffer = -34,
			MissingTileData = -35,
			InvalidQValue = -36,
			InvalidData = -37,
			InvalidCompressedType = -38,
			InvalidComponentnum = -39,
			InvalidPixelType = -40,
			InvalidPixelSampling = -41,
			InvalidSourceFile = -42,
			InvalidTargetFile = -43,
			InvalidImageDims = -44,
			InvalidTileDims = -45,
			InvalidPixBuffDims = -46,
			SegmentOverflow = -47,
			InvalidSubSampling = -48,
			InvalidQVisTable = -49,
			InvalidDcCodeTable = -50,
			InvalidAcCodeTable = -51,
			InsufficientData = -52,
			MissingFuncPointer = -53,
			TooManyDcCodeTables = -54,
			TooManyAcCodeTables = -55,
			InvalidSubImage = -56,
			InvalidAbortion = -57,
			CuNoSupport = -58,
			CuFailure = -59,
			BadPointer = -60,
			HeaderDataFailure = -61,
			CompressedDataFailure = -62,
			/// <summary>
			/// This value and LoadFontData carry the same text, at offsets 68 and 69.
			/// </summary>
			FixedPalData = -63,			// 'Fixed palette data not found
			LoadFontData = -64,			// 'Fixed palette data not found
			NoStamp = -65,				// 'Stamp not found

			/// <summary>
			/// -66 to -69 are unused and fill four "" slots ahead of offset 75.
			/// </summary>
			G3CodeInvalid					= -70,          // Invalid group 3 code
			G3CodeEof						= -71,          // Group3 code end of file
			G3CodeEol						= -72,          // Group3 code end of code
			PrematureEof					= -73,          // Premature EOF at scanline
			PrematureEol					= -74,          // Premature end-of-line code
			UncompEof						= -75,          // Premature end-of-line code
			ActIncomp						= -76,          // Premature end-of-line code
			BadDecodeState					= -77,          // Premature end-of-line code
			VersionNumber					= -78,          // Bad version number
			TwainNodsm						= -79,          // Twain source manager not found
			TwainBummer						= -80,          // Twain failure due to unknown causes
			TwainLowMemory					= -81,          // Twain not enough memory to perform operation
			TwainNods						= -82,          // Twain no data source
			TwainMaxConnections				= -83,          // Twain DS is connected to max possible apps
			TwainOperationError				= -84,          // Twain DS or DSM reported error, app shouldn't
			TwainBadCap						= -85,          // Twain unknown capability
			TwainBadProtocol				= -86,          // Twain unrecognized MSG DG DAT combination
			TwainBadValue					= -87,          // Twain data parameter out of range
			TwainSeqError					= -88,          // Twain DG DAT MSG out of expected sequence
			TwainBadDest					= -89,          // Twain unknown destination App/Src in DSM_Entry
			TwainCancel						= -90,          // Twain operation was cancelled
			PanWindowNotCreated				= -91,          // PanWindow creation failed
			NotEnoughImages					= -92,          // Not Enough Images
			TwainCapUnsupported				= -93,
			TwainFileXferUnsupported		= -94,

			/// <summary>
			/// -95 to -99 are unused, so there are five "" slots before this at offset 105.
			/// </summary>
			UserAbort						= -100,			// User cancelled the operation

			/// <summary>
			/// The whole FlashPix range from -101 to -130 shares one generic text. Only -131 to
			/// -134 carry more detail.
			/// </summary>
			FpxInvalidFormatError			= -101,			// The Fpx file is not properly formed
			FpxFileWriteError				= -102,			// An error writing to the file occurred (disk full, etc.)
			FpxFileReadError				= -103,			// An error occurred reading the file (wrong format, etc.)
			FpxFileNotFound					= -104,			// The file to write the FlashPix structure too, or read from was not found
			FpxColorConversionError			= -105,			// Something went wrong during a color conversion
			FpxSeverInitError				= -106,			// The FlashPix IPI was too old, and LV can not start it
			FpxLowMemoryError				= -107,			// There is not enough memory to execute the desired action
			FpxImageTooBigError				= -108,			// The image can not be made into a FlashPix image because it is too big
			FpxInvalidCompressionError		= -109,			// An undefined or unimplemented data compression method was chosen
			FpxInvalidResolution			= -110,			// A resolution level requested does not exist in its target file
			FpxInvalidFpxHandle				= -111,			// An Hfpximage passed in was invalid
			FpxTooManyLines					= -112,			// The caller requested a ROI that contained too many lines
			FpxBadCoordinates				= -113,			// The caller requested a ROI that is not valid
			FpxFileSystemFull				= -114,			// No space left on the device
			FpxMissingTable					= -115,			// A requested table cannot be located
			FpxReturnParameterTooLarge		= -116,			// A returned table or value is too large to be placed in its destination variable
			FpxNotView						= -117,			// Composite view internal error
			FpxViewIsTranformless			= -118,			// View has no transform
			FpxError						= -119,			// Generic Error
			FpxUnimplementedFunction		= -120,			// Functionailty is not implemented
			FpxInvalidImageDesc				= -121,			// Function found an invalid Image Descriptor
			FpxInvalidJpegTable				= -122,			// Function found an invalid Jpeg table
			FpxIllegalJpegId				= -123,			// Function found an invalid Jpeg table
			FpxMemoryAllocationFailed		= -124,			// Function was unable to allocate memory
			FpxNoMemoryManagement			= -125,			// The IMemorySubSystem was passed in as a NULL pointer
			FpxObjectCreationFailed			= -126,			// Generic COM object creation error
			FpxExtensionFailed				= -127,			// NULL Flashpix extension object pointer
			FpxFreeNullPtr					= -128,			// NULL pointer with nonzero size field in FPX data structure
			FpxInvalidTile					= -129,			// Tile out of range
			FpxFileInUse					= -130,			// The file is already open
			FpxFileCreateError				= -131,			// The Ole32 function StgCreateDocfile has returned a status of STG_E_FILEALREADYEXISTS for an existing file
															// which has only read access, but we call it with write access
			FpxFileNotOpenError				= -132,			// The operation is incompatible with the file mode
			FpxUserAbort					= -133,			// The user aborted the operation
			FpxOleFileError					= -134,			// OLE file error occurrred which was not located above

	        /// <summary>
	        /// -135 to -139 are unused, giving five "" slots before offset 145.
	        /// </summary>
	        BadTag                          = -140,         // Bad Tag
			InvalidStampSize				= -141,         // Invalid Stamp Size
			BadStamp						= -142,         // Stamp is present but data is corrupted

			DocumentNotEnabled				= -143,			// An error occured

			ImageEmpty						= -144,			// An error occured, loading empty image

			NoChange						= -145,			// Informational only, no changes made

			LzwLocked						= -146,			// LzwLocked error code returned to when unlocking file encoders/decoders.			
			FpxExtensionsLocked			    = -147,			// FpxLocked error code returned when unlocking fpx decoder.
			AnnLocked						= -148,			// ANN error code returned when unlocking annotations

			Exception						= -149,			// Generic exception code

			DlgCanceled						= -150,			// User canceled the common dialog
			DlgFailed						= -151,			// Error creating the common dialog

			/// <summary>
			/// -152 to -159 are unused, giving eight "" slots before offset 165.
			/// </summary>
			IsisNoCurscanner			    = -160,			// No scanner is currently selected
			IsisScanDriverNotLoaded			= -161,			// The selected scanner driver could not be loaded
			IsisCancel						= -162,			// The operation was cancelled
			IsisBadTagOrValue				= -163,			// The scanner driver did not accept a setting, or a setting is wrong
			IsisNotReady					= -164,			// The scanner is offline or otherwise not ready
			IsisNoPage						= -165,			// There is no more paper in the auto document feeder
			IsisJam							= -166,			// The scanner has a paper jam
			IsisScannerError				= -167,			// A generic scanner error
			IsisBusy						= -168,			// The scanner is already scanning
			IsisFileError					= -169,			// The scanner driver has a generic error (too long options, etc.)
			IsisNetworkError				= -170,			// The scanner is not found on the network
			IsisNotInstalled				= -171,			// The ISIS driver is not installed
			IsisNoPixDflt				    = -172,			// The pixdflt.ini file is missing so ISIS support cannot work
			IsisPixVersion				    = -173,			// There was something wrong with the pixp13.dll file's version
			IsisPermNoAccess				= -174,			// Some resource was not accessible by the driver

			/// <summary>
			/// -175 to -179 are unused, giving five "" slots before offset 185.
			/// </summary>
			DocNotInitialized				=-180,			// document handle is not initialized
			DocHandle						=-181,			// DOCHANDLE invalid
			DocEmpty						=-182,			// Document handle is empty
			DocInvalidFont					=-183,			// Font number is invalid
			DocInvalidPage					=-184,			// Page number is invalid
			DocInvalidRule					=-185,			// Rule number is invalid
			DocInvalidZone					=-186,			// Zone number is invalid
			DocTypeZone						=-187,			// Zone type is invalid
			DocInvalidColumn				=-188,			// Column number is invalid
			DocInvalidLine					=-189,			// Line number is invalid
			DocInvalidWord					=-190,			// Word number is invalid
			OcrObseleteLocked					=-191,			// OCR toolkit is locked.
			OcrObseleteNotInitialized			=-192,			// OCR not initialized
			OcrObseleteMaxRegions				=-193,			// Too many regions found
			OcrObseleteOption					=-194,			// The option was not initialized
			OcrObseleteConvertDib				=-195,			// Failed to convert DNG to DIB
			OcrObseleteCanceled					=-196,			// The client over rode an action
			OcrObseleteInvalidOutput			=-197,			// OCR output format is illegal
			OcrObseleteBlocked					=-198,			// The OCR engine is ohangn for input
			OcrObseleteRpcmem					=-199,			// The run time system can not allocate more dynamic memory
			OcrObseleteFatal					=-200,			// The OCR engine has run into an illegal condition
			OcrObseleteBadtag					=-201,			// The API language does not contain this tag (not used in this API)
			OcrObseleteBadval					=-202,			// The value is not within range
			OcrObseleteBadtype					=-203,			// This function does not support this TYPE_CODE
			OcrObseleteNofile					=-204,			// no file name associated with the token
			OcrObseleteBadtok					=-205,			// a token was corrupted
			OcrObseleteBadfmt					=-206,			// Illegal output, or source  FORMAT_CODE
			OcrObseleteBadmatch					=-207,			// The file was not consistent with its token
			OcrObseleteNosupport				=-208,			// The requested feature was not supported
			OcrObseleteBadid					=-209,			// The engine language was not recognized
			OcrObseleteNolang					=-210,			// This language is not installed
			OcrObseleteLangovfl					=-211,			// can not install more languages
			OcrObseleteNoisrc					=-212,			// No image source has been declared
			OcrObseleteNotidl					=-213,			// expecting to engine to be idle
			OcrObseleteNover					=-214,			// Not blocked on verification
			OcrObseleteNodraw					=-215,			// Not blocked on progress draw
			OcrObseleteMemerr					=-216,			// Local process could_not buffer the IPC call
			OcrObseleteBadrgn					=-217,			// The region index was invalid
			OcrObseleteNoicr					=-218,			// The LMEMCONV code was not found
			OcrObseleteNoactv					=-219,			// There is not pending work for this token
			OcrObseleteNomore					=-220,			// No more regions or consumentes tokens to read
			OcrObseleteNotwait					=-221,			// Not waiting on recognition call
			OcrObseleteLexovfl					=-222,			// Something is out of range
			OcrObseletePreproc					=-223,			// Bitmap preprocessing failed
			OcrObseleteBadfile					=-224,			// A content was corrupt or the file can be found
			OcrObseleteBadscan					=-225,			// Scan failed
			OcrObseleteNoimg					=-226,			// The source is not an image
			OcrObseleteNolicn					=-227,			// license not found
			OcrObseleteNolcsrv					=-228,			// License server not found
			OcrObseleteLmemerr					=-229,			// Memory not allocated properly
			OcrObseleteReschng					=-230,			// The image resolution was changed multiple times
			OcrObseleteBadplgn					=-231,			// An invalid polygon was passed
			OcrObseleteNosink					=-232,			// No sink tokens
			OcrObseleteNosrc					=-233,			// No image buffers where loaded
			OcrObseleteNotok					=-234,			// The must be no resource limit or this token cannot be changed
			OcrObseleteImbufovfl				=-235,			// The memoryu buffer is full
			OcrObseleteTmout					=-236,			// Time out on IPC call
			OcrObseleteBadvrs					=-237,			// The server returned that was not the matching version
			OcrObseleteTagnnw					=-238,			// This tag cannot be changed now
			OcrObseleteSrvcan					=-239,			// The server canceled this process
			OcrObseleteWrfail					=-240,			// A write operation failed
			OcrObseleteScncan					=-241,			// The scan was canceled
			OcrObseleteRgoccld					=-242,			// The region was occluded
			OcrObseleteNotornt					=-243,			// The could not be orientated
			OcrObseleteAccden					=-244,			// The  OCR toolkit is not licensed
			OcrObseleteBaduor					=-245,			// An illegal UOR code was sent

			/// <summary>
			/// -246 to -249 are unused, giving four "" slots before offset 255.
			/// </summary>
			Recording						= -250,         // Wave device currently recording
			ComPressor						= -251,         // Could not find WAV compressor
			SoundDevice						= -252,         // A problem occurred with the sound card
			DeviceInuse						= -253,         // Sound device is in use
			InvTrackType					= -254,         // Invalid media track type
			NoSoundCard						= -255,         // No sound card was found
			NotRecording					= -256,         // Not currently recording
			InvMode							= -257,         // open mode wasn't READ or WRITE
			NoVideoModule					= -258,         // Problem initializing video module
			QueueFull						= -259,         // message queue for thread is full
			ConfigureRestart				= -260,         // Configure was successful, but you need to restart

			InvHandle						= -261,			// Invalid Handle

			/// <summary>
			/// -262 to -269 are unused, giving eight "" slots before offset 275.
			/// </summary>
			HostResolve						= -270,         // Can't resolve host name
			CantInitialize					= -271,         // Can't initialize server
			NoConnection					= -272,         // Connection is invalid
			HostNotFound					= -273,         // Host name not found
			NotServer						= -274,         // Not a server
			NoConnections					= -275,         // no connections waiting
			ConnectRefused					= -276,         // connection refused
			IsConnected						= -277,         // computer is already connected
			NetUnreach						= -278,         // network is unreachable from host
			TimeOut							= -279,         // connection timeout
			NetDown							= -280,         // network subsystem is down
			NoBuffers						= -281,         // too many connections
			NoFileFescr						= -282,         // no available file handles
			DataQueued						= -283,         // data is queued
			Unknown							= -284,         // unknown network error
			ConnectReset					= -285,         // connection was reset
			TransferAborted					= -286,         // transfer has been aborted
			DshowFailure					= -287,         // DirectShow is not installed.
			RegistryRead					= -288,         // Cannot read from registry.
			WaveFormat						= -289,         // Wave format is not supported.
			InsuficientBuffer				= -290,         // Buffer size too small
			WaveConvert						= -291,
			MultimediaNotEnabled			= -292,         // An attempt to enable multimedia capabilities not unlocked.

			CapConnect						= -293,			// Error connecting capture device.
			CapDisconnect					= -294,			//	Error disconnecting capture device.
			DiskIsfull						= -295,			// Error not enough disk space.
			CapOverlay						= -296,			// Cannot set capture overlay.
			CapPreview						= -297,			// Cannot set capture preview.
			CapCopy							= -298,			// Copy to clipboard failed.
			CapWindow						= -299,			// Capture window failure.
			CapIsCapturing					= -300,			// Operation invalid during capture.
			NoStreams						= -301,			// There are no streams to play

			CreateStream					= -302,			// Creating streams failed
			FrameDelete						= -303,			// Delete data failed

			/// <summary>
			/// -304 to -308 are unused, giving five "" slots before offset 314.
			/// </summary>
			DxfFilterMissing				= -309,			// DXF filter is needed for this action

			PageNotFound					= -310,
			DeleteLastPage					= -311,
			NoHotkey						= -312,
			CannotCreateHotkeyWindow		= -313,
			MedicalNotEnabled				= -314,         //  An attempt to enable medical capabilities not unlocked.
			JbigNotEnabled					= -315,         //  An attempt to enable JBIG capabilities not unlocked.
			UndoStackEmpty					= -316,
			NoToolbar						= -317,
			MedicalNetNotEnabled			= -318,         //  Could not unlock medical network capabilities.
			JbigFilterMissing				= -319,         //  The JBIG filter was not found.
			CaptureStillInProcess			= -320,
			InvalidDelay					= -321,
			InvalidCount					= -322,
			InvalidInterval					= -323,
			HotkeyConflictsWithCancelKey	= -324,
			CaptureInvalidAreaType			= -325,
			CaptureNoOptionStructure		= -326,
			CaptureInvalidFillPattern		= -327,
			CaptureInvalidLineStyle			= -328,
			CaptureInvalidInfowndPos		= -329,
			CaptureInvalidInfowndSize		= -330,
			CaptureZeroAreaSize				= -331,
			CaptureFileAccessFailed			= -332,
			CaptureInvalid32BitExeOrDll		= -333,
			CaptureInvalidResourceType		= -334,
			CaptureInvalidResourceIndex		= -335,
			CaptureNoActiveWindow			= -336,
			CaptureCannotCaptureWindow		= -337,
			CaptureStringIDNotDefined		= -338,
			CaptureDelayLessThanZero		= -339,
			CaptureNoMenu					= -340,

			/// <summary>
			/// -341 to -349 are unused, giving nine "" slots before offset 355.
			/// </summary>
			BrowseFailed					= -350,
			NothingToDo						= -351,
			InternetNotEnabled				= -352,

			LvkrnMissing					= -353,			// LVKRN is needed for this function
			CmwLocked						= -354,			// compoundd file has not been read/written yet
			CmwFilterMissing				= -355,

			/// <summary>
			/// -356 to -359 are unused, giving four "" slots before offset 365.
			/// </summary>
			InvHorzSize						= -360,			// The horizontal size is outside the specification.
			InvVertSize						= -361,			// The veritical size is outside the specification
			AspectRatio						= -362,			// Invalid pel aspect ratio
			BitRate							= -363,			// Invalid bitrate
			VbvBuffer						= -364,			// VBV Buffer Size is isn't valid
			ChromaFormat					= -365,			// Invalid chroma format
			VideoFormat						= -366,			// Invalid video format
			ColorPrimary					= -367,			// Invalid number of color primaries
			TransferChar					= -368,			// Invalid number of transfer characteristics
			MatrixCoeff						= -369,			// Invalid number of matrix coeeficients
			DisplayHorzsize					= -370,			// Invalid horizontal display size
			DisplayVertsize					= -371,			// Invalid vertical display size
			IntraDcPrec						= -372,			// Invalid Intra DC Precision
			Fcode							= -373,			// Invalid f code
			SrchWindow						= -374,			// Invalid motion data search window
			ProFileid						= -375,			// Invalid profile id
			LevelId							= -376,			// Invalid level id
			ProfileIdNs						= -377,			// Encoder doesn't support scalabale bitstreams
			InvCombination					= -378,			// Undefined Profile & Level id combination
			BpicNotAllowed					= -379,			// B Pictures not allowed
			RptFirstMustBeZero				= -380,			// Repeat first must be zero
			FrameRate						= -381,			// Invalid frame rate

			/// <summary>
			/// -382 to -399 are unused, giving eighteen "" slots before offset 405.
			/// </summary>
			VectorNotEnabled				= -400,			// Vector capability not unlocked before vector method/property was called.
			VectorDxfNotEnabled				= -401,			// Vector DXF capability not unlocked before vector dxf method/property was called.
			VectorDwgNotEnabled				= -402,			// Vector DWG capability not unlocked before vector dwg method/property was called.
			VectorMiscNotEnabled			= -403,			// Vector filters capability not unlocked before vector filters method/property was called.
			TagMissing						= -404,			// A required tag is missing
			VectorDwfNotEnabled				= -405,			// Vector DWF capability not unlocked before vector dwf method/property was called.
			NoUndoStack						= -406,			// There is no undo stack
			UndoDisabled					= -407,			// Undo is disabled
			PdfNotEnabled					= -408,			// PDF capability is not enabled

			/// <summary>
			/// -409 is unused, so offset 414 is "".
			/// </summary>
			BarcodeDigitCheck				= -410,			// Invalid error check digit.
			BarcodeInvalidType				= -411,			// Invalid code type
			BarcodeTextOut					= -412,			// Invalid text out option.
			BarcodeWidth					= -413,			// Invalid width value.
			BarcodeHeight					= -414,			// Invalid height value.
			BarcodeToSmall					= -415,			// String too small.
			BarcodeString					= -416,			// Invalid string
			BarcodeNotFound					= -417,			// No bar code recognition string value.
			BarcodeUnits					= -418,			// Invalid measurement unit
			BarcodeMultipleMaxCount			= -419,			// Invalid multiple max count.
			BarcodeGroup					= -420,			// Invalid group value.
			BarcodeNoData					= -421,			// Error BARCODEDATA structure value.
			BarcodeNotFoundDuplicated		= -422,			// Not found any duplicated barcode.
			BarcodeLastDuplicated			= -423,			// Last duplicated barcode
			BarcodeStringLength				= -424,			// Barcode struct datastring is wrong.
			BarcodeLocation					= -425,			// Barcode location on an area is the wrong value.
			Barcode1dLocked					= -426,			// Barcode 1D is Locked
			Barcode2dReadLocked				= -427,			// Barcode Read 2D (CodeOne) is Locked
			Barcode2dWriteLocked			= -428,			// Barcode Write 2D (CodeOne) is Locked
			BarcodePdfReadLocked			= -429,			// Barcode Read PDF is Locked
			BarcodePdfWriteLocked			= -430,			// Barcode Write PDF is Locked

			/// <summary>
			/// This is the same value as NetOutOfHandles, so both names share offset 440. -431 to
			/// -434 are unused.
			/// </summary>
			NetFirst						= -435,
			NetOutOfHandles					= -435,			// Net - Out of Handles
			NetTimeOut						= -436,			// Net - TimeOut
			NetExtendedError				= -437,			// Net - Extended Error
			NetInternalError				= -438,			// Net - Internal Error
			NetInvalidUrl					= -439,			// Net - Invalid URL
			NetUnrecognizedScheme			= -440,			// Net - Unrecognized Scheme
			NetNameNotResolved				= -441,			// Net - Name Not Resolved
			NetProtocolNotFound				= -442,			// Net - Protocol Not Found
			NetInvalidOption				= -443,			// Net - Invalid Option
			NetBadOptionLength				= -444,			// Net - Bad Option Length
			NetOptionNnotSettable			= -445,			// Net - Option Not Settable
			NetShutdown						= -446,			// Net - Shutdown
			NetIncorrectUserName			= -447,			// Net - Incorrect Username
			NetIncorrectPassword			= -448,			// Net - Incorrect Password
			NetLoginFailure					= -449,			// Net - Login Failure
			NetInvalidOperation				= -450,			// Net - Invalid Operation
			NetOperationCancelled			= -451,			// Net - Operation Canceled
			NetIncorrectHandleType			= -452,			// Net - Incorrect Handle Type
			NetIncorrectHandleState			= -453,			// Net - Incorrect Handle State
			NetNotProxyRequest				= -454,			// Net - Not proxy Request
			NetRegistryValueNotFound		= -455,			// Net - Registry Value Not Found
			NetBadRegistryParameter			= -456,			// Net - Bad Registry Parameter
			NetNoDirectAccess				= -457,			// Net - No Direct Access
			NetNoContext					= -458,			// Net - No Context
			NetNoCallback					= -459,			// Net - No Callback
			NetRequestPending				= -460,			// Net - Request Pending
			NetIncorrectFormat				= -461,			// Net - Incorrect Format
			NetItemNotFound					= -462,			// Net - Item Not Found
			NetCannotConnect				= -463,			// Net - Cannot Connect
			NetConnectionAborted			= -464,			// Net - Connection Aborted
			NetConnectionReset				= -465,			// Net - Connection Reset
			NetForceRetry					= -466,			// Net - Force Retry
			NetInvalidProxyRequest			= -467,			// Net - Invalid Proxy Request
			NetNeedUi						= -468,			// Net - Need UI
			NetHandleExists					= -469,			// Net - Handle Exists
			NetSecCertDateInvalid			= -470,			// Net - SEC Cert Date Invalid
			NetSecCertCnInvalid				= -471,			// Net - SEC Cert CN Invalid
			NetHttpToHttpsOnRedir			= -472,			// Net - HTTP to HTTPS on Redir
			NetHttpsToHttpOnRedir			= -473,			// Net - HTTPS to HTTP on Redir
			NetMixedSecurity				= -474,			// Net - Mixed Security
			NetChgPostIsNonSecure			= -475,			// Net - Chg Post is Non Secure
			NetPostIsNonSecure				= -476,			// Net - Post is Non Secure
			NetClientAuthCertNeeded			= -477,			// Net - Client Auth Cert Needed
			NetInvalidCa					= -478,			// Net - Invalid CA
			NetClientAuthNotSetup			= -479,			// Net - Client Auth Not Setup
			NetAsyncThreadFailed			= -480,			// Net - Async Thread Failed
			NetRedirectSchemeChange			= -481,			// Net - Redirect Scheme Change
			NetDialogPending				= -482,			// Net - Dialog Pending
			NetRetryDalog					= -483,			// Net - Retry Dialog
			NetHttpsHttpSubmitRedir			= -484,			// Net - HTTPS HTTP Submit Redir
			NetInsertCdrom					= -485,			// Net - Insert CDRom
			NetHttpHeaderNotFound			= -486,			// Net - HTTP Header Not Found
			NetHttpDownLevelServer			= -487,			// Net - HTTP Downlevel Server
			NetHttpInvalidServerResponse	= -488,			// Net - HTTP Invalid Server Response
			NetHttpInvalidHeader			= -489,			// Net - HTTP Invalid Header
			NetHttpInvalidQueryRequest		= -490,			// Net - HTTP Invalid Query Request
			NetHttpHeaderAlreadyExists		= -491,			// Net - HTTP Header Already Exists
			NetHttpRedirectFailed			= -492,			// Net - HTTP Redirect Failed
			NetHttpNotRedirected			= -493,			// Net - HTTP Not Redirected
			NetHttpCookieNeedsConfirmation	= -494,			// Net - HTTP Cookie Needs Confirmation
			NetHttpCookieDeclined			= -495,			// Net - HTTP Cookie Declined
			NetHttpRedirectNeedsConfirmation= -496,			// Net - HTTP Redirect Needs Confirmation
			NetNoOpenRequest				= -497,			// Net - No Open Request

			/// <summary>
			/// -498 and -499 are unused, giving two "" slots before offset 505.
			/// </summary>
			VectorIsLocked					= -500,			// Vector is locked
			VectorIsEmpty					= -501,			// Vector is empty
			VectorLayerNotFound				= -502,			// Layer is not found
			VectorLayerIsLocked				= -503,			// Layer is locked
			VectorLayerAlreadyExists		= -504,			// Layer is not found
			VectorObjectNotFound			= -505,			// Object is not found
			VectorInvalidObjectTYPE			= -506,			// Invalid object type
			VectorPenNotFound				= -507,			// Pen is not found
			VectorBrushNotFound				= -508,			// Brush is not found
			VectorFontNotFound				= -509,			// Font is not found
			VectorBitmapNotFound			= -510,			// Bitmap is not found
			VectorPointNotFound				= -511,			// Point is not found
			VectorEngineNotFound			= -512,			// Vector engine is not found
			VectorInvalidEngine				= -513,			// Vector engine is invalid
			VectorClipboard					= -514,			// Clipboard error
			VectorClipboardIsEmpty			= -515,			// Clipboard is empty
			VectorCantAddText				= -516,			// Cannot add text
			VectorCantReadWmf				= -517,			// Cannot read WMF
			VectorGroupNotFound				= -518,			// Group is not found 
			VectorGroupAlreadyExists		= -519,			// Group already exists

			/// <summary>
			/// -520 to -529 are unused, giving ten "" slots before offset 535.
			/// </summary>
			Jp2Failure						= -530,			// Jp2 failure
			Jp2Signature					= -531,			// Jp2 signature failure
			Jp2Unsupported					= -532,			// Jp2 unsupported feature
			J2kFailure						= -533,			// J2k failure
			J2kNoSoc						= -534,			// J2k No SOC
			J2kNoSot						= -535,			// J2k No SOT
			J2kInformationSet				= -536,			// J2k Information set
			J2kLowTargetSize				= -537,			// J2k Low target size
			J2kDecompositionLevel			= -538,			// J2k Decomposition level
			J2kMarkerValue					= -539,			// J2k Marker value
			J2kUnsupported					= -540,			// J2k Unsupported feature
			J2kFilterMissing				= -541,			// The J2K filter is needed.
			J2kLocked						= -542,			// The JPEG2000 support is locked

			/// <summary>
			/// This shares -560 with TwainNotAvailable. Both names read "Twain not available" at
			/// offset 565.
			/// </summary>
			TwainNoLibrary					= -560,			// Twain.dll or Twain32.dll missing or corrupt
			TwainNotAvailable				= -560,			// Twain not available
			TwainInvalidDll					= -561,			// Invalid Twain DLL used
			TwainNotInitialized				= -562,			// Twain not initialized
			TwainCanceled					= -563,			// Operation canceled
			TwainCheckStatus				= -564,			// Check Twain status
			TwainEndOfList					= -565,			// End Of List reached
			TwainCapNotSupported			= -566,			// Capability not supported
			TwainSourceNotOpen				= -567,			// Cannot open source
			TwainInvalidValue				= -568,			// Bad Value Passed
			TwainInvalidState				= -569,			// Invalide Twain state
			TwainCapsNegNotEnded			= -570,			// Capability negotiation is not ended
			TwainOpenFile 					= -571,			// Cannot open file
			TwainInvHandle					= -572,			// Invalid handle
			TwainWriteToFile 	            = -573,			// Cannot write to file
			TwainInvVersionNum  			= -574,			// Invalid version
			TwainReadFromFile 				= -575,			// Cannot read from file
			TwainNotValidFile				= -576,			// Invalid file
			TwainInvAccessRight				= -577,			// Invalid access right
			/// <summary>
			/// This value is positive. It equals SuccessAbort, so Message returns that success text
			/// at offset 3.
			/// </summary>
			TwainStopEnumeration			= 2,			// Stop enumeration

			/// <summary>
			/// -578 to -599 are unused, giving twenty-two "" slots before offset 605.
			/// </summary>
			PaintInternal					= -600,			// Painting internal error
			PaintInvData					= -601,			// Invalid painting data
			PaintNoResources				= -602,			// No resources available
			PaintNotEnabled					= -603,			// DigitalPaint not enabled

			/// <summary>
			/// -604 to -629 are unused, giving twenty-six "" slots before offset 635.
			/// </summary>
			ContainerInvHandle				= -630,			// Invalid handle
			ContainerInvOperation			= -631,			// An operation was requested on an invalid container or container was used in an improper context
			ContainerNoResources			= -632,			// Out of resources

			/// <summary>
			/// -633 to -659 are unused, giving twenty-seven "" slots before offset 665.
			/// </summary>
			ToolbarNoResources				= -660,			// No resources available
			ToolbarInvState					= -661,			// Invalid state
			ToolbarInvHandle				= -662,			// Invalid handle

			/// <summary>
			/// -663 to -689 are unused, giving twenty-seven "" slots before offset 695.
			/// </summary>
			AutomationInvHandle				= -690,			// Automation - invalid automation handle
			AutomationInvState				= -691,			// Automation - invalid automation state

			/// <summary>
			/// -692 to -699 are unused, giving eight "" slots before offset 705.
			/// </summary>
			InvSegHandle					= -700,			// Segmentation - Invalid segmentation handle
			InvSegData						= -701,			// Segmentation - Invalid segmentation data
			InvLayerData					= -702,			// Segmentation - Invalid layer data
			MrcNotAllocated					= -703,			// Segmentation - The requested layer is not allocated
			InvMinSegment					= -704,			// Segmentation - Invalid segmentation minimum segment
			SegmentationFailure				= -705,			// Segmentation - Segmentation general error
			MrcInvPage						= -706,			// Segmentation - invalid or unavailable page number in the multipage session

			/// <summary>
			/// -707 to -720 are unused, giving fourteen "" slots before offset 726.
			/// </summary>
			PdfFileEncrypted				= -721,			// The PDF file is encrypted: cannot load it.
			PdfInvalidPassword				= -722,			// The specified password is not the user password: cannot load it.
			PdfFaxNotEnabled				= -723,			// The PDF Fax support is not enabled.
			PdfJpegNotEnabled				= -724,			// The PDF JPEG support is not enabled.
			PdfInvDocStructuringComments	= -725,			// Invalid PDF Document Structuring Conventions comments.
			PdfFontsDirectoryNotFound		= -726,			// The fonts directory was not found.
			PdfCannotEditFile				= -727,			// Cannot edit the loaded file.
			PdfBadContent					= -728,			// Invalid content stream.
			PdfBadInitializationFiles		= -729,			// Invalid initialization file(s).

			/// <summary>
			/// -730 to -769 are unused, giving forty "" slots before offset 775.
			/// </summary>
			SvgFileSizeRead					= -770,			// Error reading SVG file
			SvgRootNotSvg					= -771,			// Error in root element of document. Document root node must be an <svg>
			SvgNotFoundRootElement			= -772,			// Not found root element
			SvgInvElement					= -773,			// Found an element that is not in SVG namespace
			SvgDuplicatedAttribute			= -774,			// Found duplicated attribute name within an element
			SvgInvAttribute					= -775,			// Found an attribute that is not in SVG namespace
			SvgInvAttributeValue			= -776,			// An attribute has NULL value or invalid numeric value
			SvgBadCssProperty				= -777,			// Found an invalid CSS property
			SvgMissingRequiredAttribute 	= -778,			// Document is not conform to svg specification, due to missing attributes
			SvgDuplicatedId					= -779,			// Duplicated id
			SvgInvCoordinatesNumber			= -780,			// Parse error, while detected for pair of coordinates (x1,y1) at least x1 was missing
			SvgInvStringComma				= -781,			// Parse error, while detected for required character comma."

			/// <summary>
			/// -782 to -784 are unused, giving three "" slots before offset 790.
			/// </summary>
			InvalidFormat					= -785,			// Invalid color space, format not supported for non-planar conversion. Format not supported for current method conversion
			UnsupportedMethod				= -786,			// Method not supported, due to error with vertical subsampling
			OpeningProfile					= -787,			// Profile cannot be opened
			InvalidColorProfile				= -788,			// Color profile is invalid for color conversion
			InvalidStructSize				= -789,			// Invalid structure size or other invalid property parameter
			/// <summary>
			/// -790 is unused, so offset 795 is "".
			/// </summary>
			UVNotMultiples					= -791,			// U and V values must be multiples of 2 for non-planar conversion. Values of U needs to be multiples of 2 in non-planar conversion. Values of V needs to be multiples of 2 in non-planar conversion.
			NoNonPlanarVerticalSubsamplingSupported = -792,		// Non-planar vertical subsampling not supported
			PlanarAlignmentNotSupported		= -793,			// Planar alignment not supported
			UnsupportedConversion			= -794,			// Unsupported non-planar conversion
			TruncateHeight					= -795,			// Image height is truncated, conversion may be sucessful
			TruncateWidth					= -796,			// Image width is truncated, conversion may be sucessful
			TruncateWidthAndHeight			= -797,			// Image width and height are both truncated, conversion may be sucessful


			/// <summary>
			/// -798 and -799 are unused, giving two "" slots before offset 805.
			/// </summary>
			LayerMissing						= -800,			// A layers is missed in the file.
			BadMarker							= -801,			// Invalid Marker occurred when reading/writing the jpeg file.

			AudioMissing					= -802,			// The audio data is not present

			DicomNotEnabled					= -803,
			ExtgrayNotEnabled				= -804,     // Run-time does not support bpp > 16 or < 1

			/// <summary>
			/// -805 to -899 are unused. They give ninety-five "" slots before offset 905, and the
			/// last table entry sits at offset 906 for -901.
			/// </summary>
			LtclrDllNotLoaded				= -900,
			LtdlgResDllNotLoaded			= -901,
#region Below are .net specific error codes.
			// .NET specific error codes
			Win32Exception						= -10000,
			/// <summary>
			/// This must be the next value after Win32Exception. The .NET text table is read at
			/// offset (5 - code) - 10005, so each value here lines up with its entry.
			/// </summary>
			ColorPaletteNotInitialized				= -10001,
			DimensionNotSupported					= -10002,
			BitmapIsLocked						= -10003,
			BitmapIsNotLocked						= -10004,
			/// <summary>
			/// -10005 is the last code with .NET text, at entry 5. Adding codes here needs both the
			/// text table and the 10010 bound in Message extended.
			/// </summary>
			BitmapIsLinked						= -10005,

			// OCR specific error codes
			OcrFailure						= -20000,		// Function not successful
			/// <summary>
			/// The OCR codes map to entries in order, with -20000 at entry 0.
			/// </summary>
			OcrBadBadParameter				= -20001,		// A bad parameter was encountered
			OcrBadSequence					= -20002,		// Some other processing is required before calling this routine
			OcrBadSegmentNumber				= -20003,		// The segment number is invalid
			OcrInternalError				= -20004,		// An internal error occurred
			OcrUnknownError				  	= -20005,		// An unknown error occurred

			OcrCancel						= -20006,		// The operation was aborted because the user canceled
			OcrSelfCancel				 	= -20007,		// The OCR engine or other internal process canceled itself
			OcrNoLicense				  	= -20008,		// Caller does not have a license for the requested functionality
			OcrBufferOverflow				= -20009,		// Given data was too large for internal buffers
			OcrBadLanguage				 	= -20010,		// The specified language is invalid
			OcrAccessDenied				 	= -20011,		// Client is not authorized to perform this action
			OcrSegmentMismatch				= -20012,		// Invalid segment type
			OcrNoVerifier				 	= -20013,		// No client verification callback set
			OcrNoTextPlane				 	= -20014,		// There is no text plane in this image
			OcrBadPageType				 	= -20015,		// Operation not valid for this type of page
			OcrBadSegInfo					= -20016,		// Invalid segment information was encountered
			OcrBadImgsegInfo				= -20017,		// Invalid image segment information was encountered
			OcrUnmappedOcrError				= -20018,		// Unmapped OCR error
			OcrApiConfigError				= -20019,		// Some file or registry not set up properly
			OcrBadPageItem					= -20020,		// A page item or usage was requested that does not exist
			OcrTooManyResolutions			= -20021,		// Too many resolution changes in a document
			OcrOcrFatal						= -20022,		// An unrecoverable error has occurred in OCR
			OcrUnSupportedCodePage			= -20023,		// An unsupported code page was used
			OcrNoMemory						= -20024,		// An out of memory condition occurred
			OcrDllNotLoaded					= -20025,		// ScanSoft DLLs are not loaded
			OcrInvHandle					= -20026,		// Invalid OCR handle
			OcrInvPage						= -20027,		// There is no loaded page for the OCR engine
			OcrInvPageIndex					= -20028,		// The specified page doesn't exist
			OcrInvSegmentFlags				= -20029,		// The segment flags that were passed are invalid
			OcrNoHitPoint					= -20030,		// The specified point doesn't hit any segment
			OcrInvParameter					= -20031,		// Invalid parameter passed
			OcrNoBitmap						= -20032,		// Invalid bitmap handle
			OcrAddPageFailed				= -20033,		// Failure while trying to load bitmap(s) into OCR engine
			OcrExportPageFailed				= -20034,		// Failure while trying to load page(s) from OCR engine into bitmap(s)
			OcrExportSegmentFailed			= -20035,		// Failure while trying to load segment from OCR engine into bitmap
			OcrSetTrainingFile				= -20036,		// Can't set the passed file name as a training file
			OcrLoadTrainingFile				= -20037,		// Can't load the specified training file
			OcrWriteTrainingFile			= -20038,		// Error writing to a training file
			OcrGetNextAltWord				= -20039,		// Error getting alternate spelling of a word
			OcrInvCallbackUsage				= -20040,		// Invalid callback usage
			OcrDlgFailed					= -20041,		// An error occurred during creation of the verification dialog
			OcrDlgCanceled					= -20042,		// The verification dialog was canceled by user
			OcrDlgInvString					= -20043,		// The length of passed string exceeds the maximum string limit
			/// <summary>
			/// -20044 is entry 44, the last one the 20049 bound in Message accepts. A new OCR code
			/// needs both the table and that bound extended.
			/// </summary>
			OcrLocked						= -20044,		// The OCR toolkit is locked
#endregion
        }

#region Text For Errors List
		/// <summary>
		/// This is indexed by 5 - code for codes 5 to -901. Entry order follows descending code
		/// value, and "" fills each unused code, so adding or removing one line shifts the text for
		/// every later code.
		/// </summary>
		private static string[] m_ralnezoErrorText = new string[]
		{
			"Function successful. Ignore this marker"
			,"Function successful. Retry doing the failed op"
			,"Function successful. Delete file before quiting"
			,"Function successful. You can quit now."
			,"Function successful"
			,"Function not successful"
			,"Not enough memory available"
			,"Invalid bitmap handle"
			,"Not enough memory available"
			,"Error seeking to position"
			,"Error writing file"
			,"File not present - abort"
			,"Error reading file"
			,"Invalid filename specified"
			,"Invalid file format"
			,"File not found"
			,"Invalid width/height"
			,"Image format recognized, but sub-type not supported"
			,"Invalid parameter passed"
			,"Not able to open file"
			,"Unknown compression format"
			,"Feature not available"
			,"VGA card only supports 256 colors (8 bit)"
			,"Printer error"
			,"Data CRC check error"
			,""
			,"Invalid QFactor specified"
			,"TARGA not installed"
			,"Invalid compression format"
			,"X origin specified invalid"
			,"Y origin specified invalid"
			,"Invalid video mode"
			,"Invalid bits/pixel"
			,"Invalid window size"
			,"Escape key pressed"
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,"Fixed palette data not found"
			,"Fixed palette data not found"
			,"Stamp not found"
			,""
			,""
			,""
			,""
			,"Invalid group 3 code"
			,"Group3 code end of file"
			,"Group3 code end of code"
			,"Premature EOF at scanline"
			,"Premature end-of-line code"
			,"Premature end-of-line code"
			,"Premature end-of-line code"
			,"Premature end-of-line code"
			,"Bad version number"
			,"Twain source manager not found"
			,"Twain failure due to unknown causes"
			,"Twain not enough memory to perform operation"
			,"Twain no data source"
			,"Twain DS is connected to max possible apps"
			,"Twain DS or DSM reported error, app shouldn't"
			,"Twain unknown capability"
			,"Twain unrecognized MSG DG DAT combination"
			,"Twain data parameter out of range"
			,"Twain DG DAT MSG out of expected sequence"
			,"Twain unknown destination App/Src in DSM_Entry"
			,"Twain operation was cancelled"
			,"PanWindow creation failed"
			,"Not Enough Images"
			,"Twain capability unsupported"
			,"Twain File Transfer unsupported"
			,""
			,""
			,""
			,""
			,""
			,"User cancelled the operation"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error"
			,"Internal FlashPix Error (Cannot create file)"
			,"Internal FlashPix Error (OLE File I/O error)"
			,"Internal FlashPix Error (User aborted operation)"
			,"Internal FlashPix Error (OLE File I/O error)"
			,""
			,""
			,""
			,""
			,""
			,"Bad Tag"
			,"Invalid stamp size"
			,"Stamp is present but data is corrupted"
			,"Document Express capability is required to use this method/property"
			,"Image is empty"
			,"The image hasn't changed"
			,"The LZW capabilities are locked"
			,"The FlashPix extension capabilities are locked"
			,"One or more annotation objects are still locked"
			,"An unspecified exception occured - could be memory access violations"
			,"Common dialog was canceled by user"
			,"An error occured during creation of the common dialog"
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,"No ISIS Scanner selected"
			,"ISIS Scanner driver failed to load"
			,"ISIS operation cancelled"
			,"Bad ISIS Tag or Bad Tag Value"
			,"ISIS Scanner not ready"
			,"No page in the ISIS Scanner"
			,"ISIS Scanner Jam error"
			,"ISIS Scanner driver error"
			,"ISIS Scanner is busy"
			,"ISIS File driver error"
			,"ISIS Network error"
			,"ISIS is not installed - you need to have ISIS installed to use this method/property"
			,"ISIS is not installed"
			,"ISIS version is incorrect"
			,"No permission/access"
			,""
			,""
			,""
			,""
			,""
			,"Document not initialized"
			,"Document handle error"
			,"Empty document"
			,"Invalid font"
			,"Invalid page"
			,"Invalid rule"
			,"Invalid zone"
			,"Invalid type of zone"
			,"Invalid column"
			,"Invalid line"
			,"Invalid word"
			,"OCR locked"
			,"OCR not initialized"
			,"Too many regions"
			,"Invalid option"
			,"Conversion to DIB"
			,"Operation canceled"
			,"Invalid OCR output format"
			,"OCR blocked"
			,"Internally used"
			,"Fatal condition detected call technical support"
			,"Bad tag in tag value set"
			,"Value bad or out of range"
			,"Wrong type used to make IO_TOKEN_T"
			,"Cannot access specified file"
			,"invalid IO_TOKEN_T"
			,"Invalid input format"
			,"Image incompatible with IO_TOKEN_T"
			,"Paramameter or file format not supported"
			,"Invalid index for language/lexicon"
			,"Language not loaded/installed"
			,"Too many langauge packs"
			,"No image source declared"
			,"OCR must be idle to make this call"
			,"OCR not blocked on verification"
			,"OCR not blocked on  progress draw"
			,"OCR process memory error"
			,"Region index error"
			,"Server not found or down"
			,"There are no active io_tokens in OCR"
			,"Nothing (more) to read"
			,"OCR must be waiting to make this call"
			,"Too many lexicons, remove one"
			,"Bitmap preprocessing failed"
			,"Bad file or file content associated with the passed IO_TOKEN_T"
			,"Scanner failure"
			,"Recognition, or region retrieval with no image"
			,"Licensed version of OCR could not acquire a license from server"
			,"Licensed version of OCR could not find license server"
			,"Local memory error"
			,"Image resolution change within a document too many times"
			,"Bad Polygon used to define region"
			,"No sink token available for use"
			,"No source token available for use"
			,"Unable to specify token to unblock OCR"
			,"Image buffer full/overflow"
			,"Timout error on IPC to server"
			,"Server is for wrong version"
			,"Tag cannot have value changed at this time"
			,"Server canceled processing on its initiative"
			,"I/O write failed (no space)"
			,"Scan canceled by user at scanner"
			,"Region is totally occluded"
			,"Could not orient text"
			,"Access denied to this feature see your sales rep"
			,"Invalid UOR passed to the server"
			,""
			,""
			,""
			,""
			,"Wave device is already recording"
			,"Invalid compressor specified"
			,"Problem with sound card"
			,"Sound device is currently in use"
			,"Invalid media track for operation"
			,"No sound card found"
			,"Not currently recording"
			,"Invalid open mode"
			,"No Video Module"
			,"Queue is full"
			,"Configuration was successful, but you need to restart Windows"
			,"Invalid handle"
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,"Can't resolve host name"
			,"Can't initialize server"
			,"Connection is invalid"
			,"Host name not found"
			,"Computer isn't a server"
			,"No connections waiting"
			,"Connection refused"
			,"Computer already connected"
			,"Network is unreachable from host"
			,"Connection timeout"
			,"Network subsystem is down"
			,"Too many connections"
			,"No available file handles"
			,"Data is queued"
			,"Unknown network error"
			,"Connection was reset"
			,"Transfer was aborted"
			,"DirectShow isn't installed correctly"
			,"Error reading from the registry"
			,"The wave format is not supported"
			,"The buffer size is too small"
			,"Error converting the sound format"
			,"Video capabilities must be unlocked to use this method/property"
			,"Error connecting to capture device"
			,"Error disconnecting capture device"
			,"Not enough disk space"
			,"Error setting capture overlay"
			,"Error setting capture preview"
			,"Error copying to clipboard"
			,"Error with capture window"
			,"Operation invalid during capture"
			,"No streams to play"
			,"Error creating streams"
			,"Error deleting frames"
			,""
			,""
			,""
			,""
			,""
			,"The DXF filter is needed to use this function"
			,"Page not found"
			,"You cannot delete a page from a file containing only one page"
			,"There is no hotkey"
			,"Error creating the hotkey window"
			,"Medical Express capability is required to use this function"
			,"JBIG capability is required to use this function"
			,"Undo stack is empty - too many undos"
			,"ActiveX error - the toolbar window was not created"
			,"Medical Network Express capability is required to use this function"
			,"The JBIG filter is needed to use this function"
			,"Capture Still In Progress"
			,"Invalid Delay"
			,"Invalid Count"
			,"Invalid Interval"
			,"Hotkey Conflicts With Cancelkey"
			,"Invalid Area Type"
			,"No Option Structure"
			,"Invalid Fill Pattern"
			,"Invalid Line Style"
			,"Invalid Info Window Position"
			,"Invalid Info Window Size"
			,"Zero Area Size"
			,"File Access Failed"
			,"Invalid 32-bit EXE or DLL"
			,"Invalid Resource Type"
			,"Invalid Resource Index"
			,"No Active Window"
			,"Cannot Capture Window"
			,"String ID Not Defined"
			,"Delay Less Than Zero"
			,"No Menu"
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,"Directory browsing failed"
			,"There is nothing to do!"
			,"Internet capability is required to use this function"
			,"The LVKRN DLL is needed to use this function"
			,"The CMW support is locked"
			,"CMW filter is needed to use this function"
			,""
			,""
			,""
			,""
			,"The horizontal size is outside the specification"
			,"The veritical size is outside the specification"
			,"Invalid pel aspect ratio"
			,"Invalid bitrate"
			,"VBV Buffer Size is isn't valid"
			,"Invalid chroma format"
			,"Invalid video format"
			,"Invalid number of color primaries"
			,"Invalid number of transfer characteristics"
			,"Invalid number of matrix coeeficients"
			,"Invalid horizontal display size"
			,"Invalid vertical display size"
			,"Invalid Intra DC Precision"
			,"Invalid f code"
			,"Invalid motion data search window"
			,"Invalid profile id"
			,"Invalid level id"
			,"Encoder doesn't support scalabale bitstreams"
			,"Undefined Profile & Level id combination"
			,"B Pictures not allowed"
			,"Repeat first must be zero"
			,"Invalid frame rate"
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,"Vector capability is required to use this function"
			,"Vector DXF capability is required to use this function"
			,"Vector DWG capability is required to use this function"
			,"Vector filters capability is required to use this function"
			,"Tag not found"
			,"Vector DWF capability is required to use this function"
			,"There is no undo stack"
			,"The undo is disabled"
			,"PDF capability is required to use this function"
			,""
			,"Invalid error check digit"
			,"Invalid bar code type"
			,"Invalid bar code text out option"
			,"Invalid bar code width"
			,"Invalid bar code height"
			,"Bar code string is too small"
			,"Invalid bar code string for a specified bar code type"
			,"No bar code recognition"
			,"Invalid bar code measurement unit"
			,"Invalid multiple max count"
			,"Invalid bar code group"
			,"Invalid BARCODEDATA structure"
			,"No duplicated bar code"
			,"Reached the last duplicated bar code"
			,"Invalid bar code data string length"
			,"Invalid bar code area location"
			,"Bar Code 1D is locked"
			,"Bar Code Read 2D (CodeOne) is locked"
			,"Bar Code Write 2D (CodeOne) is locked"
			,"Bar Code Read PDF is locked"
			,"Bar Code Write PDF is locked"
			,""
			,""
			,""
			,""
			,"NET - Out of Handles"
			,"NET - TimeOut"
			,"NET - Extended Error"
			,"NET - Internal Error"
			,"NET - Invalid URL"
			,"NET - Unrecognized Scheme"
			,"NET - Name Not Resolved"
			,"NET - Protocol Not Found"
			,"NET - Invalid Option"
			,"NET - Bad Option Length"
			,"NET - Option Not Settable"
			,"NET - Shutdown"
			,"NET - Incorrect Username"
			,"NET - Incorrect Password"
			,"NET - Login Failure"
			,"NET - Invalid Operation"
			,"NET - Operation Canceled"
			,"NET - Incorrect Handle Type"
			,"NET - Incorrect Handle State"
			,"NET - Not proxy Request"
			,"NET - Registry Value Not Found"
			,"NET - Bad Registry Parameter"
			,"NET - No Direct Access"
			,"NET - No Context"
			,"NET - No Callback"
			,"NET - Request Pending"
			,"NET - Incorrect Format"
			,"NET - Item Not Found"
			,"NET - Cannot Connect"
			,"NET - Connection Aborted"
			,"NET - Connection Reset"
			,"NET - Force Retry"
			,"NET - Invalid Proxy Request"
			,"NET - Need UI"
			,"NET - Handle Exists"
			,"NET - SEC Cert Date Invalid"
			,"NET - SEC Cert CN Invalid"
			,"NET - HTTP to HTTPS on Redir"
			,"NET - HTTPS to HTTP on Redir"
			,"NET - Mixed Security"
			,"NET - Chg Post is Non Secure"
			,"NET - Post is Non Secure"
			,"NET - Client Auth Cert Needed"
			,"NET - Invalid CA"
			,"NET - Client Auth Not Setup"
			,"NET - Async Thread Failed"
			,"NET - Redirect Scheme Change"
			,"NET - Dialog Pending"
			,"NET - Retry Dialog"
			,"NET - HTTPS HTTP Submit Redir"
			,"NET - Insert CDRom"
			,"NET - HTTP Header Not Found"
			,"NET - HTTP Downlevel Server"
			,"NET - HTTP Invalid Server Response"
			,"NET - HTTP Invalid Header"
			,"NET - HTTP Invalid Query Request"
			,"NET - HTTP Header Already Exists"
			,"NET - HTTP Redirect Failed"
			,"NET - HTTP Not Redirected"
			,"NET - HTTP Cookie Needs Confirmation"
			,"NET - HTTP Cookie Declined"
			,"NET - HTTP Redirect Needs Confirmation"
			,"NET - No Open Request"
			,""
			,""
			,"Vector is locked"
			,"Vector is empty"
			,"Layer is not found"
			,"Layer is locked"
			,"Layer is not found"
			,"Object is not found"
			,"Invalid object type"
			,"Pen is not found"
			,"Brush is not found"
			,"Font is not found"
			,"Bitmap is not found"
			,"Point is not found"
			,"Vector engine not found"
			,"Invalid vector engine"
			,"Clipboard error"
			,"Clipboard is empty"
			,"Cannot add text"
			,"Cannot read WMF"
			,"Group is not found "
			,"Group already exists"
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,"JP2 Failure"
			,"JP2 Signature"
			,"JP2 Unsupported1"
			,"J2K Failure"
			,"J2K No SOC"
			,"J2K No SOT"
			,"J2K Information Set"
			,"J2K Low Target Size"
			,"J2K Decomposition Level"
			,"J2K Marker Value"
			,"J2K Unsupported2"
			,"J2K filter is needed to use this function"
			,"J2K support is locked"
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,"Twain not available"
			,"Invalid Twain DLL used"
			,"Twain not initialized"
			,"Operation canceled"
			,"Check Twain status"
			,"End Of List reached"
			,"Capability not supported"
			,"Cannot open source"
			,"Bad Value Passed"
			,"Invalide Twain state"
			,"Capability negotiation is not ended"
			,"Cannot open file"
			,"Invalid handle"
			,"Cannot write to file"
			,"Invalid version"
			,"Cannot read from file"
			,"Invalid file"
			,"Invalid access right"
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,"Internal error (Call Corvane)"
			,"Internal error (Call Corvane)"
			,"Internal error (Call Corvane)"
			,"DigitalPaint capability is required to use this function"
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,"Container - Invalid Container"
			,"Container - Invalid Operation"
			,"Container - No Resources"
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,"Toolbar - No Resources"
			,"Toolbar - Invalid State"
			,"Toolbar - Invalid Handle"
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,"Automation - Invalid Handle"
			,"Automation - Invalid State"
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,"Segmentation - Invalid Handle"
			,"Segmentation - Invalid Data"
			,"Segmentation - Invalid Layer Data"
			,"Segmentation - MRC Not Allocated"
			,"Segmentation - Invalid Min Segment"
			,"Segmentation - Failure"
			,"Segmentation - Invalid MRC Page"
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,"PDF - File Is Encrypted"
			,"PDF - Invalid Password"
			,"PDF - Fax Not Enabled"
			,"PDF - JPEG Not Enabled"
			,"PDF - Invalid Document Structure Comments"
			,"PDF - Fonts Directory Not Found"
			,"PDF - Cannot Edit File"
			,"PDF - Bad Content"
			,"PDF - Bad Initialization File"
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,"SVG - File Size Read"
			,"SVG - Root Not Svg"
			,"SVG - Root Element Not Found"
			,"SVG - Invalid Element"
			,"SVG - Duplicated Attribute"
			,"SVG - Invalid Attribute"
			,"SVG - Invalid Attribute Value"
			,"SVG - Bad CSS Property"
			,"SVG - Missing Required Attribute"
			,"SVG - Duplicated Id"
			,"SVG - Invalid Coordinates Number"
			,"SVG - Invalid String Comma"
			,""
			,""
			,""
			,"ColorSpace - Invalid Format"
			,"ColorSpace - Unsupported Method"
			,"ColorSpace - Error Opening Profile"
			,"ColorSpace - Invalid Color Profile"
			,"ColorSpace - Invalid Struct Size"
			,""
			,"ColorSpace - UV Not Multiples"
			,"ColorSpace - No Nonplanar Vertical Subsampling Supported"
			,"ColorSpace - Planar Alignment Not Supported"
			,"ColorSpace - Unsupported Conversion"
			,"ColorSpace - Truncate Height"
			,"ColorSpace - Truncate Width"
			,"ColorSpace - Truncate Width And Height"
			,""
			,""
			,"Missing Layer"
			,"Bad JPEG Marker"
			,"The Audio Data Is Not Present"
			,"Dicom Support Is Required To Use This Function"
			,"Extended Grayscale Support Is Required To Use This Function"
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,""
			,"The Ltclr13n dll is not loaded"
			,"The LtDlgRes13n dll is not loaded"
		};

		/// <summary>
		/// This is indexed by (5 - code) - 10005 for codes -10000 to -10005. It must keep exactly
		/// six entries in code order.
		/// </summary>
		private static string[] m_dotnetErrorText = new string[]
		{
			"Win32 Exception"							
			,"Color palette not initialized"
			,"Dimension not supported"
			,"Bitmap is locked"
			,"Bitmap is not locked"
			,"Bitmap is linked and cannot be changed"
		};

		/// <summary>
		/// This is indexed by (5 - code) - 20005 for codes -20000 to -20044. It must keep exactly
		/// 45 entries in code order.
		/// </summary>
		private static string[] m_ocrErrorText = new string[]
		{
			"Function not successful", 
			"A bad parameter was encountered",
			"Some other processing is required before calling this routine",
			"The segment number is invalid",
			"An internal error occurred",
			"An unknown error occurred",
	
			"The operation was aborted because the user canceled",
			"The OCR engine or other internal process canceled itself",
			"Caller does not have a license for the requested functionality",
			"Given data was too large for internal buffers",
			"The specified language is invalid",
			"Client is not authorized to perform this action",
			"Invalid segment type",
			"No client verification callback set",
			"There is no text plane in this image",
			"Operation not valid for this type of page",
			"Invalid segment information was encountered",
			"Invalid image segment information was encountered",
			"Unmapped OCR error",
			"Some file or registry not set up properly",
			"A page item or usage was requested that does not exist",
			"Too many resolution changes in a document",
			"An unrecoverable error has occurred in OCR",
			"An unsupported code page was used",
			"An out of memory condition occurred",
			"ScanSoft DLLs are not loaded",
			"Invalid OCR handle",
			"There is no loaded page for the OCR engine",
			"The specified page doesn't exist",
			"The segment flags that were passed are invalid",
			"The specified point doesn't hit any segment",
			"Invalid parameter passed",
			"Invalid bitmap handle",
			"Failure while trying to load bitmap(s) into OCR engine",
			"Failure while trying to load page(s) from OCR engine into bitmap(s)",
			"Failure while trying to load segment from OCR engine into bitmap",
			"Can't set the passed file name as a training file",
			"Can't load the specified training file",
			"Error writing to a training file",
			"Error getting alternate spelling of a word",
			"Invalid callback usage",
			"An error occurred during creation of the verification dialog",
			"The verification dialog was canceled by user",
			"The length of passed string exceeds the maximum string limit",
			"The OCR toolkit is locked"
		};
#endregion

	}
}
