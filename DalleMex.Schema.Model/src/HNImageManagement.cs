/*
 * Holds the image settings of a publication as strings and two flags, and writes and reads them as
 * a single imagemanagement element. ToXmlString fills four settings with fixed defaults when they
 * are empty, so an empty value in those four is not kept in the XML. LoadFromXml reads every
 * attribute back without adding defaults of its own.
 */
using System;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// This class defines the schema type to setup how to manage images in a publication.
	/// </summary>
	public class HNImageManagement
	{
		/// <summary>
		/// Sizes, resolution and bit depth are kept as unparsed text, and no numeric range is
		/// checked here.
		/// </summary>
		public string ImageMaximumWidth = "";
		public string ImageResolution = "";
		public string ImagePalette = "";
		public string ImageDithering = "";
		public string ImageBitsPerPixel = "";
		public string ImageThumbNailWidth = "";
		public string ImageThumbNailHeight = "";
        /// <summary>
        /// Saved under the publishchecked attribute rather than a thumbnail name.
        /// </summary>
        public bool   ImageThumbNailsCheck = false;
        public bool   UseMetafileCheck = false;


        public HNImageManagement()
        {
        }


        /// <summary>
        /// This ToString() method is only used to display the object 
        /// and should not be used for XML serialization.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
		{
            // Returns a constant label rather than any of the settings.
            return "HNImageManagement";
		}
		/// <summary>
		/// Create XML from the class.
		/// </summary>
		/// <returns></returns>
		public string ToXmlString(string indent)
		{
            string ostr = indent + "<imagemanagement";
            ostr = ostr + " width=\"" + HNSchema.EncodeAttributeValue(ImageMaximumWidth) + "\"";
            // Empty resolution, bit depth, palette and dithering are written as 72, 24, Optimized
            // and Ordered. For example, an object with an empty ImageResolution is written with
            // resolution 72, and loading that XML gives ImageResolution from 72 instead of an
            // empty value. Width and thumbnail sizes get no such default.
            ostr = ostr + " resolution=\"" + ((ImageResolution == "")?"72":HNSchema.EncodeAttributeValue(ImageResolution)) + "\"";
            ostr = ostr + " bitsperpixel=\"" + ((ImageBitsPerPixel == "") ? "24" : HNSchema.EncodeAttributeValue(ImageBitsPerPixel)) + "\"";
            ostr = ostr + " imagepalette=\"" + ((ImagePalette == "") ? "Optimized" : HNSchema.EncodeAttributeValue(ImagePalette)) + "\"";
            ostr = ostr + " dithering=\"" + ((ImageDithering == "") ? "Ordered" : HNSchema.EncodeAttributeValue(ImageDithering)) + "\"";
            ostr = ostr + " thumbnailwidth=\"" + HNSchema.EncodeAttributeValue(ImageThumbNailWidth) + "\"";
            ostr = ostr + " thumbnailheight=\"" + HNSchema.EncodeAttributeValue(ImageThumbNailHeight) + "\"";
            ostr = ostr + " publishchecked=\"" + (ImageThumbNailsCheck ? "true" : "false") + "\"";
            ostr = ostr + " usemetafile=\"" + ((UseMetafileCheck) ? "true" : "false") + "\"";
            // The element is self-closing and has no child nodes.
            ostr = ostr + "/>" + Environment.NewLine;
            return ostr;
		}

		/// <summary>
		/// Create class from XML data.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static HNImageManagement LoadFromXml(XmlNode node)
		{
			// A null node gives an object with all strings empty and both flags false.
			if(node == null)
			{
                return new HNImageManagement(); // empty
			}

            HNImageManagement hnImageManagement = new HNImageManagement();
            hnImageManagement.ImageMaximumWidth = HNSchema.DecodeAttributeValue(node.Attributes["width"]);
            hnImageManagement.ImageResolution = HNSchema.DecodeAttributeValue(node.Attributes["resolution"]);
            hnImageManagement.ImageBitsPerPixel = HNSchema.DecodeAttributeValue(node.Attributes["bitsperpixel"]);
            hnImageManagement.ImagePalette = HNSchema.DecodeAttributeValue(node.Attributes["imagepalette"]);
            hnImageManagement.ImageDithering = HNSchema.DecodeAttributeValue(node.Attributes["dithering"]);
            hnImageManagement.ImageThumbNailWidth = HNSchema.DecodeAttributeValue(node.Attributes["thumbnailwidth"]);
            hnImageManagement.ImageThumbNailHeight = HNSchema.DecodeAttributeValue(node.Attributes["thumbnailheight"]);
            // Only the exact text true sets a flag. A missing attribute or any other value leaves
            // it false.
            hnImageManagement.ImageThumbNailsCheck = (node.Attributes["publishchecked"] == null) ? false : (node.Attributes["publishchecked"].Value == "true") ? true : false;
            hnImageManagement.UseMetafileCheck = (node.Attributes["usemetafile"] == null) ? false : (node.Attributes["usemetafile"].Value == "true") ? true : false;
            return hnImageManagement;
		}

	} // public class HNImageManagement

} // namespace DalleMex.
