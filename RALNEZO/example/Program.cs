using System;

namespace RALNEZO.Example
{
	/// <summary>
	/// Usage: RALNEZO.Example.exe [feature] [code], e.g. Ocr -20044.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			Support.FeatureConstants feature = (Support.FeatureConstants)Enum.Parse(typeof(Support.FeatureConstants), args.Length > 0 ? args[0] : "Ocr", true);
			RALNEZO.Exception.CodeConstants code = (RALNEZO.Exception.CodeConstants)int.Parse(args.Length > 1 ? args[1] : "-20044");

			Console.WriteLine("Feature {0} is {1}.", feature, Support.IsLocked(feature) ? "locked" : "unlocked");
			Console.WriteLine("Code {0} ({1}): {2}", (int)code, code, new RALNEZO.Exception(code).Message);
		}
	}
}
