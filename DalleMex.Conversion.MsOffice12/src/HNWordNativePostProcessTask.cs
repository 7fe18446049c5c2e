/*
 * Rewrites a Word-generated HTML file in place so that each VML shape with image data also gets a
 * plain img fallback. The file is read with the encoding returned by
 * HNGlobalNativePostProcessTools.Update, and each v:shape block is scanned for its style size and
 * imagedata tags. One img tag per "%%"-delimited reference is placed after the shape inside a
 * non-VML conditional block. The file is then written back with the same encoding, and an empty
 * file is left as it is.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Globalization;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

using log4net;

using DalleMex.Common.Transformation;
using DalleMex.Common.Configuration.Conversions;

namespace DalleMex.Conversion.MsOffice12
{
	public class HNWordNativePostProcessTask:HNTask
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		// --------------------------------------------------
		//  Constructor
		// --------------------------------------------------

		/// <summary>
		/// Initialize.
		/// </summary>
		/// <param name="cfgTask"></param>
		public HNWordNativePostProcessTask(CfgTask cfgTask):base(cfgTask)
		{
		}

		// --------------------------------------------------
		//  Process
		// --------------------------------------------------

		/// <summary>
		/// Execute the task.
		/// </summary>
		/// <param name="request"></param>
		/// <param name="queueInfo"></param>
		/// <param name="properties"></param>
		protected override void process(HNRequest request,HNConversionQueueInfo queueInfo,NameValueCollection properties)
		{
			string inputFile=properties["inputFile"];

			try{
				if(!File.Exists(inputFile)){
					throw new Exception(String.Format("Input file '{0}' does not exist",inputFile));
				}

				// Set default properties in common
				Encoding encoding=HNGlobalNativePostProcessTools.Update(inputFile);

				// Read HTML file
				string html=null;
				// The share flags let other handles read, write or delete the file while it is
				// open here.
				using(StreamReader streamReader=new StreamReader(new FileStream(inputFile,FileMode.Open,FileAccess.Read,FileShare.Read | FileShare.Write | FileShare.Delete),encoding)){
					html=streamReader.ReadToEnd();
				}
				if(string.IsNullOrEmpty(html)){
					return;
				}

				// Update VML blocks
				Regex regexShape=new Regex(@"<v:shape .*?/v:shape>",RegexOptions.Singleline);
				// The lookbehind accepts only a style attribute inside a "<v:shape " tag. The
				// capture ends before the next quote, so the closing quote is never part of the
				// value.
				Regex regexShapeStyle=new Regex(@"(?<=<v:shape [^<>]*?style=[""']).+?(?=[""'])",RegexOptions.Singleline);
				Regex regexImageData=new Regex(@"<v:imagedata[^>]*?>",RegexOptions.Singleline);
				for(Match matchShape=regexShape.Match(html);matchShape.Success;matchShape=matchShape.NextMatch()){
					string shape=matchShape.Value;
					// A match that starts at an earlier, unclosed "<v:shape " is cut back to the
					// last opening tag, so each block holds one shape.
					if(shape.LastIndexOf("<v:shape ")>0){
						shape=shape.Substring(shape.LastIndexOf("<v:shape "));
					}

					// Check if block contains image data
					if(!shape.Contains("<v:imagedata ")){
						continue;
					}

					// Retrieve image dimensions
					double imageWidth=0;
					double imageHeight=0;

					Match matchStyle=regexShapeStyle.Match(shape);
					if(matchStyle.Success){
						string attVal=matchStyle.Value;
						if(!string.IsNullOrEmpty(attVal)){
							// Retrieve width
							int indexOf=attVal.IndexOf("width:");
							if(indexOf>-1){
								// The size is the text after "width:" up to the first ';' or
								// quote, and its last two characters are dropped as the unit. A
								// value ending "in" is multiplied by 72: "width:1.5in;" gives 108.
								// A size last in the style has no terminator, so it is not read.
								string size=attVal.Substring(indexOf+6);
								if(size.IndexOfAny(new char[]{';','"','\''})>0){
									size=size.Substring(0,size.IndexOfAny(new char[]{';','"','\''}));
									log.DebugFormat("attVal: '{0}'",size);
									if(size.Length>2){
										imageWidth=double.Parse(size.Substring(0,size.Length-2),NumberFormatInfo.InvariantInfo);
										if(size.EndsWith("in")){
											imageWidth*=72;
										}
									}
								}
							}

							// Retrieve height
							indexOf=attVal.IndexOf("height:");
							if(indexOf>-1){
								string size=attVal.Substring(indexOf+7);
								if(size.IndexOfAny(new char[]{';','"','\''})>0){
									size=size.Substring(0,size.IndexOfAny(new char[]{';','"','\''}));
									log.DebugFormat("attVal: '{0}'",size);
									if(size.Length>2){
										// Same parsing as width. A number that double.Parse
										// rejects throws and makes the whole task fail.
										imageHeight=double.Parse(size.Substring(0,size.Length-2),NumberFormatInfo.InvariantInfo);
										if(size.EndsWith("in")){
											imageHeight*=72;
										}
									}
								}
							}
						}
					}

					// Retrieve image URLs
					StringBuilder sb=new StringBuilder();
					for(Match matchData=regexImageData.Match(shape);matchData.Success;matchData=matchData.NextMatch()){
						string url=matchData.Value;
						if(url.IndexOf("%%")>-1){
							// The reference runs from the first "%%" through the last "%%" in the
							// tag. A tag without "%%" adds no img.
							url=url.Substring(url.IndexOf("%%"));
							url=url.Substring(0,url.LastIndexOf("%%")+2);

							// Create IMG block for HNIPFB
							sb.AppendFormat(@"<img border=""0"" src=""{0}"" style=""",url);
							if(imageWidth>0){
								sb.AppendFormat(@"width:{0}pt;",imageWidth.ToString(NumberFormatInfo.InvariantInfo));
							}
							if(imageHeight>0){
								sb.AppendFormat(@"height:{0}pt;",imageHeight.ToString(NumberFormatInfo.InvariantInfo));
							}
							sb.Append("\" />");
						}
					}

					// Keep old block and add new IMG block
					if(sb.Length>0){
						// Replace puts the fallback after every identical copy of this shape text
						// in html. Matches are still taken from the original string.
						html=html.Replace(shape,String.Format("{0}<![if !vml]>{1}<![endif]>",shape,sb));
					}
				}

				// Write updated HTML
				using(StreamWriter streamWriter=new StreamWriter(
					new FileStream(inputFile,FileMode.Create,FileAccess.Write,FileShare.Read|FileShare.Write|FileShare.Delete),
					encoding)){
					// FileMode.Create truncates the file before the updated HTML is written.
					streamWriter.Write(html);
				}
			}catch(Exception e){
				log.ErrorFormat("Failed to post process native HTML file '{0}' [{1}].",inputFile,e.Message);
				throw;
			}
		}
	}
}
