using System;
using DalleMex.Common;
using DalleMex.SharePoint.Publishing.Fsm.MasterIndexDatabase;

namespace DalleMex.SharePoint.Publishing.Fsm
{
	/// <summary>
	/// HNFiniteStateMachineEventInfo
	/// </summary>
    public class HNFiniteStateMachineEventInfo : EventArgs
	{
        /// <summary>
        /// Each constructor sets only the members it takes. The rest stay null, so handlers must
        /// check the members they need.
        /// </summary>
        private HNConfigurationTransmission configuration;
        private HNSoapFileInfo soapFileInfo;
        private HNSoapMessage soapMessage;

		#region public HNConfigurationTransmission Configuration
		/// <summary>
		/// Gets the configuration.
		/// </summary>
		/// <value>The configuration.</value>
		public HNConfigurationTransmission Configuration
		{
			get
			{
				return configuration;
			}
		}
		#endregion public HNConfigurationTransmission Configuration
		#region public HNSoapFileInfo SoapFileInfo
		/// <summary>
		/// Gets the SOAP file information.
		/// </summary>
		/// <value>The SOAP file info.</value>
		public HNSoapFileInfo SoapFileInfo
		{
			get
			{
				return soapFileInfo;
			}
		}
		#endregion public HNSoapFileInfo SoapFileInfo
        #region public HNSoapMessage SoapMessage
        /// <summary>
        /// Gets the SOAP message.
        /// </summary>
        /// <value>The SOAP message.</value>
        public HNSoapMessage SoapMessage
        {
            get
            {
                return soapMessage;
            }
        }
        #endregion public HNSoapMessage SoapMessage

        #region public HNFiniteStateMachineEventInfo()
        /// <summary>
        /// Initializes a new instance of the <see cref="HNFiniteStateMachineEventInfo"/> class.
        /// </summary>
        public HNFiniteStateMachineEventInfo()
		{
		}
		#endregion public HNFiniteStateMachineEventInfo()

		#region public HNFiniteStateMachineEventInfo(HNConfigurationTransmission configuration)
        /// <summary>
        /// Initializes a new instance of the <see cref="HNFiniteStateMachineEventInfo"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public HNFiniteStateMachineEventInfo(HNConfigurationTransmission configuration)
		{
			this.configuration = configuration;
		}
		#endregion public HNFiniteStateMachineEventInfo(HNConfigurationTransmission configuration)
		#region public HNFiniteStateMachineEventInfo(HNConfigurationTransmission configuration, HNSoapFileInfo soapFileInfo)
		/// <summary>
        /// Initializes a new instance of the <see cref="HNFiniteStateMachineEventInfo"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="soapFileInfo">The SOAP file info.</param>
        public HNFiniteStateMachineEventInfo(HNConfigurationTransmission configuration, HNSoapFileInfo soapFileInfo)
		{
			this.configuration = configuration;
			this.soapFileInfo  = soapFileInfo;
		}
        #endregion public HNFiniteStateMachineEventInfo(HNConfigurationTransmission configuration, HNSoapFileInfo soapFileInfo)
        #region public HNFiniteStateMachineEventInfo(HNConfigurationTransmission configuration, HNSoapFileInfo soapFileInfo, HNSoapMessage soapMessage)
        /// <summary>
        /// Initializes a new instance of the <see cref="HNFiniteStateMachineEventInfo"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="soapFileInfo">The SOAP file info.</param>
        /// <param name="soapMessage">The SOAP message.</param>
        public HNFiniteStateMachineEventInfo(HNConfigurationTransmission configuration, HNSoapFileInfo soapFileInfo, HNSoapMessage soapMessage)
        {
            this.configuration = configuration;
            this.soapFileInfo  = soapFileInfo;
            this.soapMessage   = soapMessage;
        }
        #endregion public HNFiniteStateMachineEventInfo(HNConfigurationTransmission configuration, HNSoapFileInfo soapFileInfo, HNSoapMessage soapMessage)
    }
}
