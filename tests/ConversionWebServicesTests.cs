using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Xml;
using DalleMex.Common.Transformation;
using Xunit;

namespace DalleMex.Tests
{
	/// <summary>The KT conversion service on a queue folder of its own, the conversion web services site queuing into it and
	/// the SharePoint stand-in.</summary>
	public sealed class ConversionSiteFixture : IDisposable
	{
		public readonly ConversionServiceFixture Service = new ConversionServiceFixture();
		public readonly SiteHost Host;

		public ConversionSiteFixture()
		{
			Host = new SiteHost(new[] { "HNConversionWebServices/HNConversionWebServices", "stubs/SharePointWebServices/SharePoint" }, (config, url) => config
				.Replace("value=\"/tmp/dallemex/kt/queue\"", "value=\"" + Service.QueueFolder + "\"")
				.Replace("http://127.0.0.1:8080/", url));
		}

		/// <summary>Tracks a request on service until it is completed or failed.</summary>
		public XmlDocument Track(string service, string token)
		{
			for (int i = 0; i < 600; i++)
			{
				XmlDocument answer = Host.Get("HNConversionWebServices/" + service + ".asmx/Track?requestId=" + token);
				string status = answer.DocumentElement.GetAttribute("Status");
				if (status == "completed" || status == "failed") return answer;
				Thread.Sleep(100);
			}
			return null;
		}

		public void Dispose()
		{
			Host.Dispose();
			Service.Dispose();
		}
	}

	public class ConversionWebServicesTests : IClassFixture<ConversionSiteFixture>
	{
		const string Site = "HNConversionWebServices/";
		readonly ConversionSiteFixture site;

		public ConversionWebServicesTests(ConversionSiteFixture site)
		{
			this.site = site;
		}

		string Pdf(string name, int pages)
		{
			return ConversionServiceFixture.MakePdf(Path.Combine(site.Service.QueueFolder, name), pages);
		}

		static int PageCount(byte[] pdf)
		{
			return PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(pdf), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount;
		}

		[Fact]
		public void CompoundPdfIsMergedByTheService()
		{
			string files = String.Format("<fileList><file path='{0}'/><file path='{1}'/></fileList>", Pdf("c1.pdf", 1), Pdf("c2.pdf", 2));
			string output = Path.Combine(site.Service.QueueFolder, "compound-out.pdf");
			XmlDocument answer = site.Host.Get(Site + "CompoundPdf.asmx/Convert?inputFilesXml=" + Uri.EscapeDataString(files) + "&requestType=&metaDataXml=&watermarkHorizontalFile=&watermarkVerticalFile=&outputFile=" + Uri.EscapeDataString(output) + "&priority=3");
			Assert.Equal("accepted", answer.DocumentElement.GetAttribute("Bill"));
			Assert.Equal("completed", site.Track("CompoundPdf", answer.DocumentElement.GetAttribute("Token")).DocumentElement.GetAttribute("Status"));
			Assert.Equal(3, PageCount(File.ReadAllBytes(output)));
			// No input file is refused before anything is queued.
			Assert.Equal("refused", site.Host.Get(Site + "CompoundPdf.asmx/Convert?inputFilesXml=" + Uri.EscapeDataString("<fileList/>") + "&requestType=&metaDataXml=&watermarkHorizontalFile=&watermarkVerticalFile=&outputFile=x.pdf&priority=3").DocumentElement.GetAttribute("Bill"));
		}

		[Fact]
		public void StampedPdfComesBackFromStampByUrl()
		{
			string pdf = Convert.ToBase64String(File.ReadAllBytes(Pdf("s.pdf", 2)));
			XmlDocument answer = site.Host.Get(Site + "Stamper.asmx/StampByUrl?inputFile=" + Uri.EscapeDataString(Path.Combine(site.Service.QueueFolder, "s.pdf")) + "&stamp=" + Uri.EscapeDataString(Pdf("stamp.pdf", 1)) + "&priority=2");
			Assert.Equal(2, PageCount(Convert.FromBase64String(answer.DocumentElement.InnerText)));
			Assert.NotEqual(pdf, answer.DocumentElement.InnerText);
			// The stamp's duration is in the performance store, and Manager picks the configured Stamper.
			Assert.Equal("1", site.Host.Get(Site + "Stamper.asmx/PerfomanceStore").DocumentElement.GetAttribute("AverageCount"));
			Assert.EndsWith("/HNConversionWebServices/Stamper.asmx", site.Host.Get(Site + "Manager.asmx/GetStamperWebServiceUrl").DocumentElement.InnerText);
		}

		[Fact]
		public void PriorityNumbersMapToTheQueuePriorities()
		{
			string input = Pdf("a.pdf", 1);
			foreach (var priority in new[] { Tuple.Create(3, "High"), Tuple.Create(2, "Medium"), Tuple.Create(7, "Low") })
			{
				XmlDocument answer = site.Host.Get(Site + "Archive.asmx/Convert?inputFile=" + Uri.EscapeDataString(input) + "&author=tester&priority=" + priority.Item1);
				string token = answer.DocumentElement.GetAttribute("Token");
				Assert.Equal(priority.Item2, site.Service.Queue.GetRequestPriority(token).ToString());
				Assert.Equal("completed", site.Track("Archive", token).DocumentElement.GetAttribute("Status"));
				Assert.Equal(1, PageCount(File.ReadAllBytes(Path.Combine(site.Service.QueueFolder, token, "archive.pdf"))));
			}
		}

		/// <summary>A PDF request as the service's clients write it: a serialized HNRequest with its file in Document/SourceFile.</summary>
		string PdfRequest(string token, string name)
		{
			HNRequest request = new HNRequest(token);
			request.RequestType = "Pdf";
			request.FilePath = Path.Combine(site.Host.Data, name);
			request.Formats.Add(new HNFormat("pdf", "pdf", ""));
			request.Serialize(site.Host.Data);
			XmlDocument xml = new XmlDocument();
			xml.Load(Path.Combine(site.Host.Data, HNRequest.SerializedRequestFileName));
			xml.DocumentElement.SelectSingleNode("Document").AppendChild(xml.CreateElement("SourceFile")).InnerText = Convert.ToBase64String(File.ReadAllBytes(Pdf(name, 1)));
			return xml.DocumentElement.OuterXml;
		}

		/// <summary>Posts ConvertSoap and fetches the completed conversion's zip.</summary>
		ZipArchive ConvertSoap(string xml, string token)
		{
			string soap = "<?xml version='1.0' encoding='utf-8'?><soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'><soap:Body><ConvertSoap xmlns='http://www.lorriria.com/'><xml>"
				+ xml + "</xml><priority>3</priority></ConvertSoap></soap:Body></soap:Envelope>";
			StringContent content = new StringContent(soap, Encoding.UTF8, "text/xml");
			content.Headers.Add("SOAPAction", "\"http://www.lorriria.com/ConvertSoap\"");
			string posted = site.Host.Post(Site + "HNKTConversionWebService.asmx", content);
			Assert.True(posted.Contains("Bill=\"accepted\""), posted);
			Assert.Equal("completed", site.Track("HNKTConversionWebService", token).DocumentElement.GetAttribute("Status"));
			byte[] zip = Convert.FromBase64String(site.Host.Get(Site + "HNKTConversionWebService.asmx/GetConversion?requestId=" + token).DocumentElement.InnerText);
			return new ZipArchive(new MemoryStream(zip));
		}

		[Fact]
		public void SoapRequestIsConvertedAndFetchedAsZip()
		{
			string token = "_soap_" + Guid.NewGuid().ToString("n");
			using (ZipArchive archive = ConvertSoap(PdfRequest(token, "k.pdf").Replace("<Request ", "<Request xmlns=\"\" "), token))
				Assert.NotNull(archive.GetEntry("k.pdftk.pdf"));
			Assert.Equal("true", site.Host.Get(Site + "HNKTConversionWebService.asmx/RemoveConversion?requestId=" + token).DocumentElement.InnerText);
			Assert.False(Directory.Exists(Path.Combine(site.Service.QueueFolder, token)));
		}

		// A batch completes once its sub-requests have, and comes back with their conversions
		[Fact]
		public void BatchOfRequestsCompletesWithItsSubRequests()
		{
			string token = "_batch_" + Guid.NewGuid().ToString("n"), sub = "_sub_" + Guid.NewGuid().ToString("n");
			using (ZipArchive archive = ConvertSoap("<Requests xmlns=\"\" Token=\"" + token + "\">" + PdfRequest(sub, "m.pdf") + "</Requests>", token))
				Assert.NotNull(archive.GetEntry(sub + "/m.pdftk.pdf"));
		}
	}
}
