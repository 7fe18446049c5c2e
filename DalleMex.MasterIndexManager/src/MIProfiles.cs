/*
 * Loads a profile XML file and adds one MIProfile per element child of the root, in document
 * order, skipping comments and text nodes. The hiding indexer casts entries back to MIProfile, so
 * adding other object types through inherited ArrayList methods makes that cast throw.
 */
using System.IO;
using System.Reflection;
using System.Xml;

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
            _profiles.Load(filePath);

            //create elements one by one
            MIProfile mp;
            foreach ( XmlNode profile in _profiles.DocumentElement.ChildNodes) 
            {
                if (profile.NodeType != XmlNodeType.Element) continue;
                mp = new MIProfile(profile);
                Add(mp);
            }//for
        }//ctor

        private Stream getProfileXsd()
        {
            Assembly a = this.GetType().Assembly;
            // The resource name is the assembly name plus ".profiles.xsd";
            // GetManifestResourceStream returns null when no such embedded resource exists.
            return a.GetManifestResourceStream(a.GetName().Name + ".profiles.xsd");
        }

    }//class
}//ns
