/*
 * Reads the Transmission part of the XML configuration and can write it back as XML. The
 * constructor stores the optional default event-log name and level in static fields, then requires
 * the Mode attribute and lowercases it. It builds the EventRouter, Soap and FiniteStateMachine
 * objects only for child elements that exist, so any of those properties may be null. ToXml emits
 * the mode and then the present subsections in that same order.
 */
using System.Xml;
using System.Text;
using System;

namespace DalleMex.Common
{
	/// <summary>
	/// Configuration settings for HNTransmission.exe.
	/// </summary>
	public class HNConfigurationTransmission : HNConfiguration
	{
		#region Public properties

		/// <summary>The default event log name.</summary>
		public static string DefaultEventLogName { get { return _DefaultEventLogName; } }
		/// <summary>The default event log level.</summary>
		public static int DefaultEventLogLevel { get { return _DefaultEventLogLevel; } }

		string _TransmissionMode;
		/// <summary>
		/// The setter stores the value as given, without the lowercasing that the constructor
		/// applies.
		/// </summary>
		public string TransmissionMode { 
			get { return _TransmissionMode; } 
			set { _TransmissionMode = value; }
		}

		private Configuration.Transmission.HNEventRouter _EventRouter;
		public Configuration.Transmission.HNEventRouter EventRouter { 
			get { return _EventRouter; }
		}

		private Configuration.Transmission.HNFiniteStateMachine _FiniteStateMachine;
		public Configuration.Transmission.HNFiniteStateMachine FiniteStateMachine { 
			get { return _FiniteStateMachine; }
		}
		
		private Configuration.Transmission.HNSoap _Soap;
		public Configuration.Transmission.HNSoap Soap { 
			get { return _Soap; }
		}
		#endregion

		#region Constructor

		public HNConfigurationTransmission()
		{
            /// Get configuration file (c.f. HNConfiguration.GetConfigurationXmlNode.)
			XmlNode mRoot = ConfigurationXmlDocument;
			XmlNode searchResult;
			string rootName = "transmission";
			string searchKey = "";
			try {
				/// Optional value.
				searchKey = "@DefaultEventLogName";
				searchResult = mRoot.SelectSingleNode("/DallemexConfiguration/Transmission/@DefaultEventLogName");
				if (searchResult != null) {
					_DefaultEventLogName = searchResult.Value;
				}
				/// Optional value.
				searchKey = "@DefaultEventLogLevel";
				searchResult = mRoot.SelectSingleNode("/DallemexConfiguration/Transmission/@DefaultEventLogLevel");
				if (searchResult != null) {
					_DefaultEventLogLevel = int.Parse(searchResult.Value);
				}
				/// Required value.
				searchKey = "@Mode";
				// A missing Mode makes searchResult null, so .Value throws and the catch reports
				// '@Mode'. For example, Mode='SOAP' is stored as 'soap'.
				searchResult = mRoot.SelectSingleNode("/DallemexConfiguration/Transmission/@Mode");
				_TransmissionMode = searchResult.Value.ToLower();
			}
			catch { 
				string nodePath = "/DallemexConfiguration/Transmission";
				throw new ArgumentException(String.Format(
					"Invalid or missing configuration settings for {0}: {1}{2}'{3}'.",
					rootName, searchKey, System.Environment.NewLine, nodePath),nodePath); }

			// These subsections are read outside the try, so exceptions from their constructors
			// are not turned into ArgumentException here.
			searchResult = mRoot.SelectSingleNode("/DallemexConfiguration/Transmission/EventRouter");
			if (searchResult != null) {
				_EventRouter = new Configuration.Transmission.HNEventRouter(searchResult);
			}
			
			searchResult = mRoot.SelectSingleNode("/DallemexConfiguration/Transmission/Soap");
			if (searchResult != null) {
				_Soap = new Configuration.Transmission.HNSoap(searchResult);
			}
			
			searchResult = mRoot.SelectSingleNode("/DallemexConfiguration/Transmission/FiniteStateMachine");
			if (searchResult != null) {
				_FiniteStateMachine = new Configuration.Transmission.HNFiniteStateMachine(searchResult);
			}
		}
		#endregion

		#region HNConfigurationTransmission Methods

		public string ToXml(string indent)
		{
			StringBuilder sb = new StringBuilder();
			string nl = Environment.NewLine;
			// Children are indented one space deeper than the Transmission element; an indent of
			// two spaces gives three for the subsections.
			string indent2 = indent + " ";

			sb.Append(indent).Append("<Transmission").Append(nl);
			// Only Mode is written as an attribute; the static default event-log settings are not
			// included in the output.
			sb.Append(indent).Append(" Mode='").Append(HNWebTools.EncodeAttributeValue(_TransmissionMode)).Append("'").Append(nl);
			sb.Append(indent).Append(" >").Append(nl);

			if (_EventRouter != null) {
				sb.Append(_EventRouter.ToXml(indent2));
			}
			
			if (_Soap != null) {
				sb.Append(_Soap.ToXml(indent2));
			}
			
			if (_FiniteStateMachine != null) {
				sb.Append(_FiniteStateMachine.ToXml(indent2));
			}
			
			sb.Append(indent).Append("</Transmission>").Append(nl);

			return sb.ToString();
		}
		#endregion

		private static string _DefaultEventLogName = "LogDalleMex";
		private static int _DefaultEventLogLevel = 1;
	}
}
