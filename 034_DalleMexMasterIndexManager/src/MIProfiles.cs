using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;

namespace DalleMex.MasterIndexManager
{
    /// <summary>
    /// Summary description for MIProfiles.
    /// </summary>
    public class MIProfiles: System.Collections.ArrayList
    {
        private XmlDocument _profiles = new XmlDocument();

        public new MIProfile this[int index] 
        {
            get {return (MIProfile)base[index];}
        }

        public MIProfiles(){}

        public MIProfiles(string filePath)
        {
            // the file must match the embedded profiles.xsd before its profiles are taken
            XmlSchemaCollection xsd = new XmlSchemaCollection();
            xsd.Add(null, new XmlTextReader(getProfileXsd()));
            ValidationStatus status = new Validator().Validate(filePath, xsd, null);
            if (!status.Passed)
                throw new XmlSchemaException(status.ErrorMessages, null);

            _profiles.Load(filePath);

            //create elements one by one
            MIProfile mp;
            foreach ( XmlNode profile in _profiles.DocumentElement.ChildNodes) 
            {
                mp = new MIProfile(profile);
                Add(mp);
            }//for
        }//ctor

        private Stream getProfileXsd()
        {
            Assembly a = this.GetType().Assembly;
            Stream s = a.GetManifestResourceStream(a.GetName().Name + ".profiles.xsd");
            return s;
        }

    }//class
}//ns
