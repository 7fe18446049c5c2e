using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using System.Text;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Xsl;
using System.Web.UI.HtmlControls;
using System.Data.SqlTypes;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Collections.Generic;
using System.Reflection;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages.Communication;
using Microsoft.SharePoint.Navigation;

namespace DalleMex.WSS.WCMS.UI
{
    /// <summary>
    /// Helper for loading embedded HTML templates and filling {name} placeholders in them; the
    /// context passed in is not kept.
    /// </summary>
    public class HNBaseWebPart
    {
        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="context"></param>
        public HNBaseWebPart(HttpContext context)
        {
        }

        /// <summary>
        /// Replaces the placeholders with the value in the 
        /// string for the stringbuilder
        /// </summary>
        /// <param name="sBuilder"></param>
        /// <param name="placeHolder"></param>
        /// <param name="strToReplace"></param>
        /// <returns></returns>
        public StringBuilder ReplacePlaceholder(StringBuilder sBuilder, string placeHolder, string strToReplace)
        {
            // StringBuilder.Replace changes the builder in place, so callers may ignore the return
            // value. It replaces every occurrence, and an empty placeHolder throws.
            sBuilder = sBuilder.Replace(placeHolder, strToReplace);
            return sBuilder;
        }

        /// <summary>
        /// removes the html tags for the 
        /// string that is passed 
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public string RemoveHtmlTags(string input)
        {

            // Removes every substring of the form <...> that contains no nested angle brackets;
            // text outside tags is kept.
            Regex rgx = new Regex(@"<[^<>]+>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            MatchCollection matches = rgx.Matches(input);

            for (int i = 0; i < matches.Count; i++)
            {
                input = input.Replace(matches[i].Value, "");
            }
            return input;
        }


        /// <summary>
        /// removes a regular expresssion placeholder block 
        /// example : {placeholderName:BEGIN}SOmething{placeholderName:END}
        /// </summary>
        /// <param name="sbuilder"></param>
        /// <param name="placeHolder"></param>
        /// <returns></returns>
        public StringBuilder HidePlaceholder(StringBuilder sbuilder, string placeHolder)
        {
            Regex newreg;
            // placeHolder is not regex-escaped, so it must contain no regex metacharacters. The
            // lazy match ends at the first END marker after the BEGIN.
            newreg = new Regex("{" + placeHolder + ":BEGIN}(.*?){" + placeHolder + ":END}", RegexOptions.Singleline);



            Match matcher = newreg.Match(sbuilder.ToString());

            // If there is no match, Index and Length are 0 and nothing is removed; only the first
            // block is hidden.
            sbuilder.Remove(matcher.Index, matcher.Length);

            return sbuilder;
        }

        /// <summary>
        /// gets a regular expresssion placeholder block 
        /// example : {placeholderName:BEGIN}SOmething{placeholderName:END}
        /// </summary>
        /// <param name="sbuilder"></param>
        /// <param name="placeHolder"></param>
        /// <returns></returns>
        public StringBuilder GetPlaceholder(StringBuilder sbuilder, string placeHolder)
        {
            Regex newreg;
            newreg = new Regex("{" + placeHolder + ":BEGIN}(.*?){" + placeHolder + ":END}", RegexOptions.Singleline);



            Match matcher = newreg.Match(sbuilder.ToString());


            // The result includes the BEGIN and END markers themselves; with no match it is empty.
            StringBuilder output = new StringBuilder(matcher.Value);

            return output;
        }

        /// <summary>
        /// Removes all the unused placeholders from the 
        /// content page 
        /// </summary>
        /// <param name="sbuilder"></param>
        /// <returns></returns>
        public StringBuilder RemoveUnusedPlaceholders(StringBuilder sbuilder)
        {

            Regex newreg;


            // The trailing (.*?) matches nothing, so only the marker itself is removed and the
            // enclosed content stays.
            newreg = new Regex("{(.*?):BEGIN}(.*?)");


            MatchCollection matches = newreg.Matches(sbuilder.ToString());

            // Removal goes from the last match back to the first, so earlier match indexes stay
            // valid while text is being removed.
            for (int i = matches.Count - 1; i >= 0; i--)
            {
                sbuilder.Remove(matches[i].Index, matches[i].Length);
            }

            // END markers are matched again after the BEGIN pass, because the first removal
            // shifted every index.
            newreg = new Regex("{(.*?):END}(.*?)");

            matches = newreg.Matches(sbuilder.ToString());
            for (int i = matches.Count - 1; i >= 0; i--)
            {
                sbuilder.Remove(matches[i].Index, matches[i].Length);
            }


            return sbuilder;

        }

        /// <summary>
        /// Loads the html for the user control
        /// </summary>
        /// <param name="resourcePath"></param>
        public StringBuilder LoadControlHtml(string resourcePath)
        {

            Assembly assembly = Assembly.GetExecutingAssembly();

            // The resource name is the Controls namespace prefix plus resourcePath, for example
            // DalleMex.WSS.WCMS.Controls.PubInfo.PubInfo.htm. An unknown name returns a null
            // stream, and the StreamReader then throws.
            Stream stream = assembly.GetManifestResourceStream("DalleMex.WSS.WCMS.Controls." + resourcePath);
            StreamReader reader = new StreamReader(stream);

            StringBuilder response = new StringBuilder(reader.ReadToEnd());

            return response;
        }

        /// <summary>
        /// Gets the WebFilesUrl app setting for the user control
        /// </summary>
        public string WebFilesUrl
        {
            // This is null when the app setting is missing; SetGlobalPaths would then turn "~/"
            // into "/".
            get { return System.Configuration.ConfigurationSettings.AppSettings["WebFilesUrl"]; }
        }

        /// <summary>
        /// sets all the global paths in the html with the jspath
        /// </summary>
        /// <param name="sBuilder"></param>
        /// <returns></returns>
        public StringBuilder SetGlobalPaths(StringBuilder sBuilder)
        {
            // Every "~/" in the HTML is rewritten, including any that appear in text content
            // rather than in paths.
            return sBuilder.Replace("~/", this.WebFilesUrl + "/");

        }
    }
}
