/*
 * Reads a publication id and version from a file by scanning its text line by line for hn:pub_id
 * and hn:version elements, without parsing it as XML. Scanning stops once both tags have been seen
 * or the file ends. Any read or number failure sets PubId to "" and Version to -1.
 */
using System;
using System.IO;

namespace DalleMex.Common
{
    public class HNSoapFileInfo
    {
        public readonly FileInfo    Info;
        public readonly string      PubId;
        public readonly long        Version;

        public HNSoapFileInfo(string fileName)
        {
            this.Info = new FileInfo(fileName);
            StreamReader    sr = null;

            try
            {
                string  line = "";
                int     start,
                        end;
                bool    gotpubid     = false,
                        gotversionid = false;

                sr = new StreamReader(fileName);
                while (((line = sr.ReadLine()) != null) && (!gotpubid || !gotversionid))
                {
                    if ((start = line.IndexOf("<hn:pub_id")) > -1)
                    {
                        // Skips the 10 characters of "<hn:pub_id" plus ">", so for
                        // "<hn:pub_id>A7</hn:pub_id>" start lands on "A" and the substring is
                        // "A7"; the closing tag must be on the same line.
                        start += 11;
                        if (start < (end = line.IndexOf("</hn:pub_id>")))
                        {
                            PubId = line.Substring(start, end - start);
                        }
                        // The tag counts as found even when its content is empty or not closed on
                        // this line; PubId then stays null.
                        gotpubid = true;
                    }
                    else if ((start = line.IndexOf("<hn:version")) > -1)
                    {
                        // Same skip: the 11 characters of "<hn:version" plus ">".
                        start += 12;
                        if (start < (end = line.IndexOf("</hn:version>")))
                        {
                            // A non-numeric version throws into the catch below, which resets both
                            // values.
                            Version = Int64.Parse(line.Substring(start, end - start));
                        }
                        gotversionid = true;
                    }
                }
            }
            catch {
                this.PubId = "";
                this.Version = -1;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }

            // A PubId that was never found stays null rather than "", so Version keeps its default
            // 0 in that case.
            if (this.PubId == "")
            {
                this.Version = -1;
            }
        }
    }
}
