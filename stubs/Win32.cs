// Stand-in for the Windows kernel call: the thread locale is the current culture's LCID.
using System.Globalization;

namespace Win32
{
	public static class Kernel
	{
		public static int GetThreadLocale()
		{
			return CultureInfo.CurrentCulture.LCID;
		}
	}
}
