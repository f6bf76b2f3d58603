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

        internal static NativeDelegates.MemsetDelegate valuesPosition;

        /// <summary>
        /// The handle is lazy, but resolving "memset" here forces the library to load when the type
        /// is initialised.
        /// </summary>
        static CRuntimeLibrary()
        {
            _handle = new Lazy<IntPtr>(() => NativeLibraryLoader.UpdateRegistry<CRuntimeLibrary>(SearchPlugin));

            valuesPosition = BuildBuilder<NativeDelegates.MemsetDelegate>("memset");
        }

        public CRuntimeLibrary()
        {
        }

        static T BuildBuilder<T>(string symbolName) where T : Delegate
        {
            return NativeLibraryLoader.BuildBuilder<T>(_handle.Value, symbolName);
        }

        private static string SearchPlugin
        {
            get { return "msvcrt"; }
        }

        /// <summary>
        /// Arguments are passed as-is to the cdecl function bound at type initialisation.
        /// </summary>
        internal static IntPtr SearchPartition(IntPtr dest, int c, int byteCount)
        {
            return valuesPosition(dest, c, byteCount);
        }

        internal class NativeDelegates
        {
            public NativeDelegates()
            {
            }

            /// <summary>
            /// Cdecl matches the C calling convention of the resolved native export.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate IntPtr MemsetDelegate(IntPtr dest, int c, int byteCount);
        }
    }
}
