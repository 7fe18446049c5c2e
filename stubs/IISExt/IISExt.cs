// Plain stand-in for the IIS administration COM interop (IISExt, the ADSI extension of IIS 6), which only
// Windows with IIS has. It holds the interfaces the setup casts DirectoryEntry.NativeObject to; nothing
// here implements them, as there is no IIS metabase on this machine to bind to.
namespace IISExt
{
	public interface IISExtServer
	{
		int Status { get; }
		void Put(string name, object value);
	}

	public interface IISApplicationPool
	{
		void Put(string name, object value);
	}

	public interface IISApp
	{
		void Put(string name, object value);
		void AppCreate(bool inProcFlag);
		void AppDelete();
		void AppUnLoad();
	}
}
