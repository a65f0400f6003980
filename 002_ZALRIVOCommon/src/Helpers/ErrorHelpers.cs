/*
 * Returns true when the HRESULT severity bit is clear, splitting out an 11-bit facility and a
 * 16-bit code.
 */
namespace ZALRIVO.Common.Helpers
{
	public static class ErrorHelpers
	{
		public static bool CheckHResult(int hResult, out ushort facility, out ushort code)
		{
			bool result = (hResult & 0x80000000) == 0;
			facility = (ushort)((hResult >> 16) & 2047);
			code = (ushort)(hResult & 65535);
			return result;
		}
	}
}
