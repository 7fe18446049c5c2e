using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using DalleMex.Common;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using DalleMex.Conversion;
using Xunit;

// The KT conversion service (DalleMex.KnowledgeTransformation.ConversionService) started as mono-service starts it (OnStart), with the shipped
// configuration pointed at a temporary queue folder; requests are queued as the web services queue them.
public class ConversionServiceFixture : IDisposable
{
    public readonly string QueueFolder;
    public readonly HNQueue Queue;
    readonly AppDomain domain;
    static object service;

    static void Start()
    {
        Assembly exe = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RendaLor.exe"));
        service = Activator.CreateInstance(exe.GetType("DalleMex.KnowledgeTransformation.ConversionService.RendaLor"), true);
        service.GetType().GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { new string[0] });
    }

    static void Stop()
    {
        service.GetType().GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
    }

    public ConversionServiceFixture() : this(Path.Combine(Path.GetTempPath(), "conv_" + Guid.NewGuid().ToString("n"))) { }

    // the service on another queue folder (the KT's conversion queue in the transformation tests)
    internal ConversionServiceFixture(string queueFolder)
    {
        QueueFolder = queueFolder;
        string bin = AppDomain.CurrentDomain.BaseDirectory;
        Directory.CreateDirectory(QueueFolder);
        string config = File.ReadAllText(Path.Combine(bin, "data", "Conversion", "DallemexConfiguration.xml")).Replace("/tmp/dallemex/kt/queue", QueueFolder)
            .Replace("<Conversions ", "<Conversions TypesDefaultDirectory=\"" + bin + "\" ").Replace("ReportTemplate.docx", Path.Combine(bin, "ReportTemplate.docx"));
        File.WriteAllText(Path.Combine(QueueFolder, "config.xml"), config);
        // The service reads AppSetting HNConfigurationFile, so it runs in its own application domain
        // with a configuration file that sets it, as RendaLor.exe.config does.
        string appConfig = Path.Combine(QueueFolder, "app.config");
        File.WriteAllText(appConfig, "<configuration><appSettings><add key=\"HNConfigurationFile\" value=\"" + Path.Combine(QueueFolder, "config.xml") + "\" /></appSettings></configuration>");
        domain = AppDomain.CreateDomain("conversion", null, new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = appConfig });
        domain.DoCallBack(Start);
        Queue = new HNQueue(QueueFolder);
    }

    public static string MakePdf(string path, int pages)
    {
        PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();
        for (int i = 0; i < pages; i++) document.AddPage();
        document.Save(path);
        return path;
    }

    /// <summary>A .docx with one paragraph of text.</summary>
    public static void MakeDocx(string path, string text)
    {
        using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
        using (StreamWriter writer = new StreamWriter(zip.CreateEntry("word/document.xml").Open()))
            writer.Write("<w:document xmlns:w='http://schemas.openxmlformats.org/wordprocessingml/2006/main'><w:body><w:p><w:r><w:t>" + text + "</w:t></w:r></w:p></w:body></w:document>");
    }

    /// <summary>Queues a request for fileName (written by write) and waits for its final status.</summary>
    public string Run(string requestType, string fileName, string format, Action<string> write, string custom1 = "")
    {
        string token = "_t_" + Guid.NewGuid().ToString("n");
        string folder = Path.Combine(QueueFolder, token);
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, fileName);
        write(file);
        HNRequest request = new HNRequest(token);
        request.RequestType = requestType;
        request.Priority = HNRequestPriority.High;
        request.FilePath = file;
        foreach (string name in format.Split(',')) request.Formats.Add(new HNFormat(name, name, ""));
        request.Document.Custom1 = custom1;
        request.Serialize(folder);
        Queue.AddRequest(token, requestType, HNRequestPriority.High);
        for (int i = 0; i < 600; i++)
        {
            string status = Queue.GetRequestStatus(token).Status;
            if (status == "completed" || status == "failed") return status;
            Thread.Sleep(100);
        }
        return "timeout";
    }

    public void Dispose()
    {
        domain.DoCallBack(Stop);
    }
}

public class ConversionTests : IClassFixture<ConversionServiceFixture>
{
    readonly ConversionServiceFixture service;
    public ConversionTests(ConversionServiceFixture service) { this.service = service; }

    static int PageCount(string path)
    {
        return PdfSharp.Pdf.IO.PdfReader.Open(path, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount;
    }

    [Fact]
    public void CompoundPdf_MergesInputsAndWatermarks()
    {
        string a = ConversionServiceFixture.MakePdf(Path.Combine(service.QueueFolder, "a.pdf"), 1);
        string b = ConversionServiceFixture.MakePdf(Path.Combine(service.QueueFolder, "b.pdf"), 2);
        string w = ConversionServiceFixture.MakePdf(Path.Combine(service.QueueFolder, "w.pdf"), 1);
        string output = null;
        string status = service.Run("CompoundPdf", "compound.xml", "pdf", f =>
        {
            File.WriteAllText(f, string.Format("<CompoundPdf><Input><File Path='{0}'/><File Path='{1}'/></Input><Watermark><Vertical Path='{2}'/><Horizontal Path='{2}'/></Watermark><Output><File Name='merged.pdf'/></Output></CompoundPdf>", a, b, w));
            output = Path.Combine(Path.GetDirectoryName(f), "merged.pdf");
        });
        Assert.Equal("completed", status);
        Assert.Equal(3, PageCount(output));
        Assert.True(new FileInfo(output).Length > new FileInfo(a).Length + new FileInfo(b).Length);
        // each input's status, as Track shows it
        XmlDocument files = new XmlDocument();
        files.LoadXml(service.Queue.GetRequestStatus(Path.GetFileName(Path.GetDirectoryName(output))).InnerXml);
        Assert.Equal(new[] { "completed", "completed" }, files.SelectNodes("/Files/File/@status").Cast<XmlNode>().Select(n => n.Value));
    }

    [Fact]
    public void Stamp_WatermarksTheSingleInput()
    {
        string input = ConversionServiceFixture.MakePdf(Path.Combine(service.QueueFolder, "in.pdf"), 1);
        string stamp = ConversionServiceFixture.MakePdf(Path.Combine(service.QueueFolder, "stamp.pdf"), 1);
        string output = Path.Combine(service.QueueFolder, "stamped.pdf");
        string status = service.Run("StampByUrl", "stamp.xml", "pdf", f =>
        {
            HNSingleInputXml xml = new HNSingleInputXml();
            xml.InputFile = input;
            xml.OutputFile = output;
            xml.Serialize(f);
        }, stamp);
        Assert.Equal("completed", status);
        Assert.True(new FileInfo(output).Length > new FileInfo(input).Length);
    }

    // Debian's pdftk (.ci/run installs it)
    [Fact]
    public void Pdf_RewrittenByPdfTk()
    {
        string folder = null;
        string status = service.Run("Default", "doc.pdf", "pdf", f => { ConversionServiceFixture.MakePdf(f, 2); folder = Path.GetDirectoryName(f); });
        Assert.Equal("completed", status);
        Assert.Equal(2, PageCount(Path.Combine(folder, "doc.pdftk.pdf")));
    }

    // The SAPI stand-in over Debian's espeak-ng, then Debian's lame (.ci/run installs both)
    [Fact]
    public void Text_SpokenIntoMp3()
    {
        string folder = null;
        string status = service.Run("Default", "note.txt", "mp3", f => { File.WriteAllText(f, "Hello"); folder = Path.GetDirectoryName(f); });
        Assert.Equal("completed", status);
        byte[] mp3 = File.ReadAllBytes(Path.Combine(folder, "note.mp3"));
        Assert.True(mp3.Length > 1000 && (mp3[0] == 'I' || mp3[0] == 0xFF));
    }

    // The Word stand-in (stubs/MsOffice) prepares the PDF and the native HTML, which is post-processed
    [Fact]
    public void Word_PreparedToPdfAndNativeHtml()
    {
        string folder = null;
        string status = service.Run("Default", "memo.docx", "pdf,native", f => { ConversionServiceFixture.MakeDocx(f, "Quarterly memo"); folder = Path.GetDirectoryName(f); });
        Assert.Equal("completed", status);
        Assert.Equal(1, PageCount(Path.Combine(folder, "pdf", "memo.pdf")));
        Assert.Contains("<p>Quarterly memo</p>", File.ReadAllText(Path.Combine(folder, "native", "memo.htm")));
    }

    // The report from the shipped template, queued as a compound PDF whose .docx goes to the Word conversion
    [Fact]
    public void Report_BuiltFromTemplateIntoCompoundPdf()
    {
        string attachment = Convert.ToBase64String(File.ReadAllBytes(ConversionServiceFixture.MakePdf(Path.Combine(service.QueueFolder, "att.pdf"), 2)));
        string folder = null;
        string status = service.Run("ReportItems", "report.xml", "pdf", f =>
        {
            File.WriteAllText(f, "<Report Title='R&amp;D weekly' FileUrl='http://host/weekly.docx' Type='items'><Items><Item Url='http://host/1'><Fields><Field Name='Title'>Q&amp;A &lt;first item&gt;</Field>" +
                "<Field Name='Status'>Approved;#1;#Done</Field></Fields><Attachments Url='http://host/1/'><Attachment Name='att.pdf'>" + attachment + "</Attachment></Attachments></Item></Items></Report>");
            folder = Path.GetDirectoryName(f);
        });
        Assert.Equal("completed", status);
        Assert.Equal(3, PageCount(Path.Combine(folder, "report.pdf")));
    }

    // Only the task of the asked format runs. The Print2Flash stand-in: one frame a page, landscape as the task measured the first page
    [Fact]
    public void Pdf_MadeIntoFlash()
    {
        string folder = null;
        string status = service.Run("Default", "slides.pdf", "flash", f =>
        {
            PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();
            for (int i = 0; i < 2; i++) document.AddPage().Orientation = PdfSharp.PageOrientation.Landscape;
            document.Save(f);
            folder = Path.GetDirectoryName(f);
        });
        Assert.Equal("completed", status);
        Assert.False(File.Exists(Path.Combine(folder, "slides.pdftk.pdf")));
        byte[] swf = File.ReadAllBytes(Path.Combine(folder, "slides.swf"));
        Assert.Equal("FWS", System.Text.Encoding.ASCII.GetString(swf, 0, 3));
        Assert.Equal(2, BitConverter.ToUInt16(swf, 19));
        string frame = string.Concat(swf.Skip(8).Take(9).Select(b => Convert.ToString(b, 2).PadLeft(8, '0')));
        Assert.True(Convert.ToInt32(frame.Substring(21, 16), 2) > Convert.ToInt32(frame.Substring(53, 16), 2));
    }

    // The CAD stand-in plots a DXF drawing in a temp subfolder; its PDF is copied beside the request
    [Fact]
    public void Drawing_PlottedToPdf()
    {
        string folder = null;
        string status = service.Run("Default", "plan.dxf", "pdf", f =>
        {
            File.WriteAllText(f, "0\nSECTION\n2\nENTITIES\n0\nTEXT\n8\n0\n1\nGround floor\n0\nENDSEC\n0\nEOF\n");
            folder = Path.GetDirectoryName(f);
        });
        Assert.Equal("completed", status);
        Assert.Equal(1, PageCount(Path.Combine(folder, "plan.pdf")));
    }

    [Fact]
    public void FailingTask_FailsTheRequest_AndUnmatchedRequestFails()
    {
        Assert.Equal("failed", service.Run("CompoundPdf", "compound.xml", "pdf",
            f => File.WriteAllText(f, "<CompoundPdf><Input><File Path='/nonexistent.pdf'/></Input></CompoundPdf>")));
        Assert.Equal("failed", service.Run("Default", "picture.bmp", "pdf", f => File.WriteAllText(f, "x")));
    }
}

// The engine's rules, on a conversion loaded by type name from configuration XML as the service loads it.
public class ConversionEngineTests
{
    /// <summary>A command-line task writing {name}.txt in the request folder, with a property "label" and sub-tasks.</summary>
    static string Task(string name, string formats, string timeout, string command, string subTasks = "")
    {
        return string.Format("<Task Name='{0}' Formats='{1}' Timeout='{2}' Type='DalleMex.Conversion.HNCommandLineTask, DalleMex.Conversion'><Properties>" +
            "<Property Name='executableFile' Value='/bin/sh'/><Property Name='parameters' Value='-c \"{3}\"'/><Property Name='label' Value='{0}-{{request.FileNameWithoutExtension}}'/>" +
            "<Property Name='outputFile' Value='{{request.FolderPath}}/{0}.txt'/></Properties><Tasks ProcessSequential='yes'>{4}</Tasks></Task>", name, formats, timeout, command, subTasks);
    }

    static HNConversionThreadStartInfo Convert(string onError, string tasks, out string folder)
    {
        XmlDocument cfg = new XmlDocument();
        cfg.LoadXml("<Conversion Name='c' Extensions='.txt' OnError='" + onError + "' Type='DalleMex.Conversion.HNConversion, DalleMex.Conversion'><Tasks ProcessSequential='yes'>" + tasks + "</Tasks></Conversion>");
        folder = Path.Combine(Path.GetTempPath(), "engine_" + Guid.NewGuid().ToString("n"));
        Directory.CreateDirectory(folder);
        HNRequest request = new HNRequest("r");
        request.FilePath = Path.Combine(folder, "in.txt");
        request.Formats.Add(new HNFormat("txt", "txt", ""));
        request.Formats.Add(new HNFormat("pdf", "pdf", "", 0, false, HNRevisionModes.Accept, HNTopicTypes.Binary, null, null));
        request.Serialize(folder);
        HNConversion conversion = HNConversion.LoadType(new CfgConversion(cfg.DocumentElement, new NameValueCollection()), null);
        HNConversionThreadStartInfo info = new HNConversionThreadStartInfo(folder);
        info.ConversionProcessWaitHandle = new AutoResetEvent(false);
        conversion.Convert(info);
        return info;
    }

    static HNConversionThreadStartInfo Convert(string onError, string taskTimeout, string command)
    {
        string folder;
        return Convert(onError, Task("out", "txt", taskTimeout, command), out folder);
    }

    // A task runs for an enabled format of the request; a sub-task reads its parent's expanded properties
    [Fact]
    public void Tasks_RunForEnabledFormats_WithExpandedProperties()
    {
        string folder;
        HNConversionThreadStartInfo info = Convert("stop", Task("a", "txt", "10000", "echo {request.FileName} > a.txt", Task("b", "pdf,txt", "10000", "echo {parent.Property.label} > b.txt"))
            + Task("c", "pdf", "10000", "touch c.txt"), out folder);
        Assert.Equal(HNProcessStatus.Success, info.ProcessStatus);
        Assert.Equal("in.txt", File.ReadAllText(Path.Combine(folder, "a.txt")).Trim());
        Assert.Equal("a-in", File.ReadAllText(Path.Combine(folder, "b.txt")).Trim());
        Assert.False(File.Exists(Path.Combine(folder, "c.txt")));
    }

    [Fact]
    public void TaskOutcome_MapsToProcessStatus()
    {
        Assert.Equal(HNProcessStatus.Success, Convert("stop", "10000", "echo x > out.txt").ProcessStatus);
        Assert.Equal(HNProcessStatus.Failed, Convert("stop", "10000", "exit 3").ProcessStatus);
        Assert.Equal(HNProcessStatus.Failed, Convert("stop", "300", "sleep 5").ProcessStatus);
        Assert.Equal(HNProcessStatus.Success, Convert("continue", "300", "sleep 5").ProcessStatus);
    }

    // A batch keeps polling a sub-request that the queue reports as retried, and takes in its folder once it completes
    [Fact]
    public void MultiRequest_WaitsForRetriedSubRequest()
    {
        string folder = Path.Combine(Path.GetTempPath(), "multi_" + Guid.NewGuid().ToString("n")), parent = Path.Combine(folder, "batch");
        HNQueue queue = new HNQueue(folder);
        Directory.CreateDirectory(Path.Combine(folder, "sub"));
        File.WriteAllText(Path.Combine(folder, "sub", "out.txt"), "x");
        queue.AddRequest("sub", "Default", HNRequestPriority.High);
        queue.ChangeRequestStatus("sub", "retry");
        Directory.CreateDirectory(parent);
        new HNRequest("batch").Serialize(parent);
        File.WriteAllText(Path.Combine(parent, "hnMultiRequests.xml"), "<Requests><Request Token='sub' Type='Default' Status='pending' Ticks=''/></Requests>");
        queue.AddRequest("batch", "MultiRequests", HNRequestPriority.Multi);
        XmlDocument cfg = new XmlDocument();
        cfg.LoadXml("<Conversion Name='m' Extensions='.xml' Type='DalleMex.Conversion.HNMultiRequestConversion, DalleMex.Conversion'><Properties><Property Name='sleepTimeout' Value='50'/></Properties><Tasks/></Conversion>");
        HNConversionThreadStartInfo info = new HNConversionThreadStartInfo(parent);
        info.ConversionProcessWaitHandle = new AutoResetEvent(false);
        Thread thread = new Thread(HNConversion.LoadType(new CfgConversion(cfg.DocumentElement, new NameValueCollection()), queue).Convert);
        thread.Start(info);
        Thread.Sleep(500);
        queue.ChangeRequestStatus("sub", "completed");
        Assert.True(thread.Join(10000));
        Assert.Equal(HNProcessStatus.Success, info.ProcessStatus);
        Assert.True(File.Exists(Path.Combine(parent, "sub", "out.txt")));
        Assert.Null(queue.GetRequestStatus("sub"));
    }
}
