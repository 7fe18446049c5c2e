// Plain stand-in for the process of an Office program (winword, excel, powerpnt, visio, infopath),
// which the conversion plug-in (DalleMex.Conversion.MsOffice12) finds by name and watches. It does nothing but run until its
// standard input is closed (the interop stand-in's Quit) or its starter ends; the stand-in interop
// assemblies do the document work themselves.
class OfficeApplication
{
	static void Main()
	{
		System.Console.In.ReadToEnd();
	}
}
