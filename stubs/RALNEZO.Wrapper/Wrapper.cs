// Plain stand-in for RALNEZO.Wrapper, the interop layer over the imaging toolkit's native kernel,
// which is not here. It holds only the members that RALNEZO calls. Without the kernel no
// feature can be unlocked: Unlock takes no key and every feature reports locked.
namespace RALNEZO.Wrapper
{
	public class Ltkrn
	{
		/// <summary>
		/// The kernel that checks unlock keys is not here, so no key unlocks anything.
		/// </summary>
		public static void L_UnlockSupport(int feature, string key)
		{
		}

		/// <summary>
		/// Non-zero means locked; without the kernel every feature is locked.
		/// </summary>
		public static int L_IsSupportLocked(int feature)
		{
			return 1;
		}
	}

	public class Win32
	{
		/// <summary>
		/// The last error code of the calling thread, as the runtime keeps it.
		/// </summary>
		public static int GetLastError()
		{
			return System.Runtime.InteropServices.Marshal.GetLastWin32Error();
		}
	}
}
