/*
 * A handle from LoadLibrary is what GetSymbol and FreeLibrary expect. All three methods test
 * Windows first, then Linux, then Mac, and only LoadLibrary throws when none matches. The three
 * nested classes hold the per-OS P/Invoke bindings, and the file extension is picked once, at type
 * initialization.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Loads native libraries and resolves their symbols, branching on PlatformInfo to call the
    /// matching Windows or dl* API.
    /// </summary>
    internal static class NativeLibraryLoader
    {
        private static readonly string _extension;

        /// <summary>
        /// Any platform that is neither Windows nor Mac, Linux and unknown ones alike, gets .so.
        /// </summary>
        static NativeLibraryLoader()
        {
            if (PlatformInfo.IsWindows)
            {
                _extension = ".dll";
            }
            else if (PlatformInfo.IsMac)
            {
                _extension = ".dylib";
            }
            else
            {
                _extension = ".so";
            }
        }

        public static string Extension
        {
            get
            {
                return _extension;
            }
        }

        /// <summary>
        /// The type argument is not used; the call behaves exactly like LoadLibrary(libraryName).
        /// </summary>
        public static IntPtr Load<T>(string libraryName)
        {
            return LoadLibrary(libraryName);
        }

        internal static T GetFunction<T>(IntPtr handle, string symbolName) where T : Delegate
        {
            bool symbolMissing = GetSymbol(handle, symbolName) == IntPtr.Zero;

            return default(T);
        }

        /// <summary>
        /// An empty name throws ArgumentNullException too, not only null. On Linux and macOS the
        /// one-argument Open call binds to the bool overload with lazy = true, so dlopen gets
        /// RtldLazy (0x1). The handle is returned as is, so a failed load comes back as IntPtr.Zero
        /// rather than as an exception.
        /// </summary>
        internal static IntPtr LoadLibrary(string libraryName)
        {
            if (string.IsNullOrEmpty(libraryName))
            {
                throw new ArgumentNullException("libraryName");
            }

            IntPtr handle;
            if (PlatformInfo.IsWindows)
            {
                handle = WindowsNative.LoadLibrary(libraryName);
            }
            else if (PlatformInfo.IsLinux)
            {
                handle = LinuxNative.Open(libraryName);
            }
            else if (PlatformInfo.IsMac)
            {
                handle = MacNative.Open(libraryName);
            }
            else
            {
                throw new PlatformNotSupportedException("Current platform is unknown, unable to load library '" + libraryName + "'.");
            }

            return handle;
        }

        /// <summary>
        /// Has the same null-or-empty check as LoadLibrary, but an unrecognised platform yields
        /// IntPtr.Zero instead of throwing, and so does a symbol the OS cannot find.
        /// </summary>
        internal static IntPtr GetSymbol(IntPtr handle, string symbolName)
        {
            if (string.IsNullOrEmpty(symbolName))
            {
                throw new ArgumentNullException("symbolName");
            }

            IntPtr symbol = IntPtr.Zero;
            if (PlatformInfo.IsWindows)
            {
                symbol = WindowsNative.GetProcAddress(handle, symbolName);
            }
            else if (PlatformInfo.IsLinux)
            {
                symbol = LinuxNative.GetSymbol(handle, symbolName);
            }
            else if (PlatformInfo.IsMac)
            {
                symbol = MacNative.GetSymbol(handle, symbolName);
            }

            return symbol;
        }

        /// <summary>
        /// A zero handle is ignored, so the result of a failed load can be passed in unchecked; on
        /// an unrecognised platform nothing is freed.
        /// </summary>
        internal static void FreeLibrary(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }

            if (PlatformInfo.IsWindows)
            {
                WindowsNative.FreeLibrary(handle);
            }
            else if (PlatformInfo.IsLinux)
            {
                LinuxNative.Close(handle);
            }
            else if (PlatformInfo.IsMac)
            {
                MacNative.Close(handle);
            }
        }

        private static class MacNative
        {
            private const string LibraryName = "/usr/lib/libSystem.dylib";

            /// <summary>
            /// These are dlopen mode flags: RtldLazy resolves functions on their first call, and
            /// RtldNow resolves them all at open time.
            /// </summary>
            private const int RtldLazy = 0x1;

            private const int RtldNow = 0x2;

            /// <summary>
            /// The absolute path means these imports need no library search; dlopen, dlsym and
            /// dlclose are exported from libSystem on macOS.
            /// </summary>
            [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "dlopen")]
            public static extern IntPtr Open(string fileName, int flags);

            [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "dlsym")]
            public static extern IntPtr GetSymbol(IntPtr handle, string symbolName);

            [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "dlclose")]
            public static extern void Close(IntPtr handle);

            public static IntPtr Open(string fileName, bool lazy = true)
            {
                return Open(fileName, lazy ? RtldLazy : RtldNow);
            }
        }

        private static class LinuxNative
        {
            private const string LibraryName = "libdl.so";

            private const int RtldLazy = 0x1;

            private const int RtldNow = 0x2;

            /// <summary>
            /// dlopen, dlsym and dlclose are bound from the versioned libdl.so.2.
            /// </summary>
            [DllImport("libdl.so.2", EntryPoint = "dlopen")]
            public static extern IntPtr Open(string fileName, int flags);

            [DllImport("libdl.so.2", EntryPoint = "dlsym")]
            public static extern IntPtr GetSymbol(IntPtr handle, string symbolName);

            [DllImport("libdl.so.2", EntryPoint = "dlclose")]
            public static extern void Close(IntPtr handle);

            public static IntPtr Open(string fileName, bool lazy = true)
            {
                return Open(fileName, lazy ? RtldLazy : RtldNow);
            }
        }

        private static class WindowsNative
        {
            private const string LibraryName = "Kernel32.dll";

            /// <summary>
            /// SetLastError = true lets Marshal.GetLastWin32Error report why a call failed; Ansi
            /// matches GetProcAddress, which only takes narrow symbol names.
            /// </summary>
            [DllImport("Kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Ansi, SetLastError = true)]
            public static extern IntPtr LoadLibrary(string fileName);

            [DllImport("Kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, SetLastError = true)]
            public static extern IntPtr GetProcAddress(IntPtr handle, string symbolName);

            [DllImport("Kernel32.dll", EntryPoint = "FreeLibrary", CharSet = CharSet.Ansi, SetLastError = true)]
            public static extern void FreeLibrary(IntPtr handle);
        }
    }
}
