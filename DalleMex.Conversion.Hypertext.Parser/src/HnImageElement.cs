using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using DalleMex.Conversion.Hypertext.Parser.SimpleTypes;

namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// An image. CreateImageFromFile stores the picture in the resources folder of the output as
	/// "topic{SeqNum}_{name}", so a topic's files can be found by its sequence number, and Source
	/// holds that file name. Width and height are pixels at 96 dpi.
	/// </summary>
	public class HnImageElement : HnElement
	{
		public const string ElementName = "image";

		public override string TagName
		{
			get { return ElementName; }
		}

		protected HnImageElementAttributes attributes = new HnImageElementAttributes();
		public HnImageElementAttributes Attributes
		{
			get { return this.attributes; }
			set { this.attributes = value; }
		}

		public HnImageElement()
		{
		}

		/// <summary>
		/// Stores the image unchanged and takes its size from the picture itself.
		/// </summary>
		public void CreateImageFromFile(string imagePath, HnDocumentSettings documentSettings)
		{
			this.CreateImageFromFile(imagePath, 0, 0, 0, 0, 0, 0, false, documentSettings);
		}

		/// <summary>
		/// width and height are points (0 = the picture's own size); left, top, right and bottom
		/// cut that percentage off each side. Formats a browser cannot show (for example EMF,
		/// WMF, TIFF, BMP) are stored as PNG. With resample the stored picture is scaled to the
		/// display size as well.
		/// </summary>
		public void CreateImageFromFile(string imagePath, double width, double height,
			double left, double top, double right, double bottom, bool resample, HnDocumentSettings documentSettings)
		{
			string resourcesDir = documentSettings.ResourcesSubDirectory;
			if (!Directory.Exists(resourcesDir))
				Directory.CreateDirectory(resourcesDir);

			string name = this.attributes.Name != "" ? this.attributes.Name : Path.GetFileName(imagePath);
			string prefix = string.Format("topic{0}_", documentSettings.Topic_SeqNum);
			string extension = Path.GetExtension(name).ToLower();
			bool webType = extension == ".png" || extension == ".jpg" || extension == ".jpeg" || extension == ".gif";
			bool crop = left > 0 || top > 0 || right > 0 || bottom > 0;

			Image image = null;
			try { image = Image.FromFile(imagePath); }
			catch { }

			if (image == null)
			{
				// A picture that cannot be read is passed on as it is.
				this.attributes.Source = prefix + name;
				if (File.Exists(imagePath))
					File.Copy(imagePath, Path.Combine(resourcesDir, this.attributes.Source), true);
				this.setSize(width, height);
				return;
			}

			using (image)
			{
				if (width <= 0 || height <= 0)
				{
					width = image.Width * 72.0 / 96.0;
					height = image.Height * 72.0 / 96.0;
				}
				if (webType && !crop && !resample)
				{
					this.attributes.Source = prefix + name;
					File.Copy(imagePath, Path.Combine(resourcesDir, this.attributes.Source), true);
				}
				else
				{
					int x = (int)(image.Width * left / 100), y = (int)(image.Height * top / 100);
					Rectangle sourceRect = new Rectangle(x, y,
						Math.Max(1, (int)(image.Width * (100 - right) / 100) - x),
						Math.Max(1, (int)(image.Height * (100 - bottom) / 100) - y));
					Size size = resample ? new Size(Math.Max(1, (int)(width * 96 / 72)), Math.Max(1, (int)(height * 96 / 72))) : sourceRect.Size;
					using (Bitmap bitmap = new Bitmap(size.Width, size.Height))
					{
						using (Graphics g = Graphics.FromImage(bitmap))
							g.DrawImage(image, new Rectangle(Point.Empty, size), sourceRect, GraphicsUnit.Pixel);

						ImageFormat format = ImageFormat.Png;
						if (!webType)
							name = Path.GetFileNameWithoutExtension(name) + "." + HnImageTypes.Png.ToString().ToLower();
						else if (extension == ".gif")
							format = ImageFormat.Gif;
						else if (extension != ".png")
							format = ImageFormat.Jpeg;
						this.attributes.Source = prefix + name;
						bitmap.Save(Path.Combine(resourcesDir, this.attributes.Source), format);
					}
				}
			}
			this.setSize(width, height);
		}

		private void setSize(double width, double height)
		{
			if (width > 0) this.attributes.Width = Math.Round(width * 96 / 72).ToString(NumberFormatInfo.InvariantInfo);
			if (height > 0) this.attributes.Height = Math.Round(height * 96 / 72).ToString(NumberFormatInfo.InvariantInfo);
		}

		internal override HnNode Clone(bool deep)
		{
			HnImageElement clone = new HnImageElement();
			this.attributes.CopyTo(clone.attributes);
			return clone;
		}

		/// <summary>
		/// Written inline, without indent or line break.
		/// </summary>
		public override string ToHnXml(string indent)
		{
			if (this.Ignore) return "";

			if (this.revisionId != null && this.attributes["revId"] == null && (this.ParentNode == null || this.ParentNode.RevisionId == null))
				this.attributes.Insert(0, new HnAttribute("revId", this.revisionId, HnAttributeUsageTypes.Optional));

			StringBuilder sb = new StringBuilder();
			sb.Append("<").Append(this.FullQualifiedTagName);
			sb.Append(this.attributes.ToHnXml()).Append(" />");
			return sb.ToString();
		}

		internal override void Load(XmlNode xmlNode, HnDocument hnDocument)
		{
		}

		public class HnImageElementAttributes : HnAttributeCollection
		{
			public string Name { get { return this["name"].Value; } set { this["name"].Value = value; } }
			public string Source { get { return this["source"].Value; } set { this["source"].Value = value; } }
			public string Width { get { return this["width"].Value; } set { this["width"].Value = value; } }
			public string Height { get { return this["height"].Value; } set { this["height"].Value = value; } }
			public string AltText { get { return this["alt"].Value; } set { this["alt"].Value = value; } }

			public HnImageElementAttributes()
			{
				this.Add(new HnAttribute("name"));
				this.Add(new HnAttribute("source"));
				this.Add(new HnAttribute("width"));
				this.Add(new HnAttribute("height"));
				this.Add(new HnAttribute("alt"));
			}
		}
	}
}
