using System;
using System.Runtime.InteropServices;

namespace ManagedSteam {
	/// <summary>
	/// Conversions of native memory handed over by the Steam API.
	/// </summary>
	internal static class NativeHelpers {
		/// <summary>
		/// Copies the native struct at data into a T; refuses a buffer smaller than T's native size.
		/// </summary>
		internal static T ConvertStruct<T>(IntPtr data, int dataSize) where T : struct {
			int size = Marshal.SizeOf<T>();
			if (dataSize < size)
				throw new ArgumentException(string.Format("Buffer of {0} bytes is smaller than {1} ({2} bytes).", dataSize, typeof(T).Name, size), "dataSize");
			return Marshal.PtrToStructure<T>(data);
		}
	}
}
