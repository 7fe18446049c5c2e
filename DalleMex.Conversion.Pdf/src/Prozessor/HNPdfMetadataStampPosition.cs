/*
 * Names the four page corners where a PDF metadata stamp can be placed.
 */
using System.Web;

using log4net;

using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;


namespace DalleMex.Conversion.Pdf.Prozessor {
    public enum HNPdfMetadataStampPosition {
        /// <summary>
        /// Numbering starts at 1, so the other members are 2 to 4 and 0 matches no member.
        /// </summary>
        UpperLeft = 1,
        UpperRight,
        LowerLeft,
        LowerRight,
    }
}
