/*
 * Binds the C runtime's memset from a natively loaded library. The static constructor creates a
 * lazy library handle, then looks memset up by name through NativeLibraryLoader, and Memset
 * forwards calls to that delegate.
 */
using System;
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using Mivoza.Pdf.Rendering.Core;
using System.Runtime.CompilerServices;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class CRuntimeLibrary
    {
        private static readonly Lazy<IntPtr> _handle;

        internal static NativeDelegates.MemsetDelegate memset;

        /// <summary>
        /// _handle must be assigned first because GetFunction reads _handle.Value, so the library
        /// load happens here, on first use of the type, not later.
        /// </summary>
        static CRuntimeLibrary()
        {
            _handle = new Lazy<IntPtr>(() => NativeLibraryLoader.Load<CRuntimeLibrary>(LibraryName));

            memset = GetFunction<NativeDelegates.MemsetDelegate>("memset");
        }

        public CRuntimeLibrary()
        {
        }

        static T GetFunction<T>(string symbolName) where T : Delegate
        {
            return NativeLibraryLoader.GetFunction<T>(_handle.Value, symbolName);
        }

        private static string LibraryName
        {
            get { return "msvcrt"; }
        }

        internal static IntPtr Memset(IntPtr dest, int c, int byteCount)
        {
            return memset(dest, c, byteCount);
        }

        internal class NativeDelegates
        {
            public NativeDelegates()
            {
            }

            /// <summary>
            /// Cdecl matches the C calling convention that memset uses.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate IntPtr MemsetDelegate(IntPtr dest, int c, int byteCount);
        }
    }
}
