using System;
using System.Collections.Generic;
using System.Xml;

namespace DalleMex.Setup.PlugIn
{
    /// <summary>
    /// Represents a service information.
    /// </summary>
    public class ServiceInfo
    {
        #region Private Variables
        private string fileName;
        private string serviceName;
        private string displayName;
        private List<ServiceValidationModes> validationModes = new List<ServiceValidationModes>();
        private string userName;
        private string userPassword;
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the file name of the service.
        /// </summary>
        /// <value>A string value that represents the file name of the service.</value>
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }
        /// <summary>
        /// Gets or sets the name of the service.
        /// </summary>
        /// <value>A string value that represents the name of the service.</value>
        public string ServiceName
        {
            get
            {
                return serviceName;
            }
            set
            {
                serviceName = value;
            }
        }
        /// <summary>
        /// Gets or sets the display name of the service.
        /// </summary>
        /// <value>A string value that represents the display name of the service.</value>
        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
            }
        }
        /// <summary>
        /// Gets or sets list of validation modes.
        /// </summary>
        /// <value>A list that represents the validation modes.</value>
        public List<ServiceValidationModes> ValidationModes
        {
            get
            {
                return validationModes;
            }
            set
            {
                validationModes = value;
            }
        }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        /// <value>A string value that represents the user name.</value>
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }
        /// <summary>
        /// Gets or sets the user password.
        /// </summary>
        /// <value>A string value that represents the user password.</value>
        public string UserPassword
        {
            get
            {
                return userPassword;
            }
            set
            {
                userPassword = value;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public ServiceInfo()
        { }
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="node">An XmlNode instance where values for the properties are read from.</param>
        public ServiceInfo(XmlNode node)
        {
            // The fileName, serviceName, displayName and validate attributes must all be present,
            // or reading Value throws NullReferenceException.
            this.fileName = node.Attributes["fileName"].Value;
            this.serviceName = node.Attributes["serviceName"].Value;
            this.displayName = node.Attributes["displayName"].Value;
            // validate is a comma-separated list, matched after lowercasing and trimming. For
            // example, "SQL, Moss" gives Sql then Moss. A repeated token such as "sql,sql" adds
            // the mode twice.
            string s = node.Attributes["validate"].Value.ToLower();
            foreach (string v in s.Split(new char[] { ',' }))
            {
                switch (v.Trim())
                {
                    // Empty entries, as in "sql,,moss" or a trailing comma, are skipped. This
                    // continue moves to the next token of the loop.
                    case "":
                        continue;
                    case "sql":
                        validationModes.Add(ServiceValidationModes.Sql);
                        break;
                    case "moss":
                        validationModes.Add(ServiceValidationModes.Moss);
                        break;
                    case "office":
                        validationModes.Add(ServiceValidationModes.Office);
                        break;
                    // An unknown token discards the modes collected so far, but later tokens are
                    // still added. For example, "sql,xyz,moss" gives only Moss.
                    default:
                        this.validationModes.Clear();
                        break;
                }

            }
        }
        #endregion
    }
}
