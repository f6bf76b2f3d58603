/*
 * Holds platform facts as static readonly fields, fixed at type initialization and read through
 * properties; NativeLibraryLoader branches on these flags.
 */
using System;


namespace Mivoza.Pdf.Render.NetStandard
{
    static class PlatformInfo
    {
        private static readonly bool _isUnix;

        private static readonly bool _isWindows;

        private static readonly bool _isMac;

        private static readonly bool _isLinux;

        private static readonly bool _isArm;

        private static readonly bool _is64Bit;

        static PlatformInfo()
        {
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so this reflects the
            // running process, not the OS: a 32-bit process on a 64-bit OS reports false.
            _is64Bit = IntPtr.Size == 8;
        }

        internal static bool IsUnix
        {
            get
            {
                return _isUnix;
            }
        }

        internal static bool IsWindows
        {
            get
            {
                return _isWindows;
            }
        }

        internal static bool IsMac
        {
            get
            {
                return _isMac;
            }
        }

        internal static bool IsLinux
        {
            get
            {
                return _isLinux;
            }
        }

        internal static bool IsArm
        {
            get
            {
                return _isArm;
            }
        }

        internal static bool Is64Bit
        {
            get
            {
                return _is64Bit;
            }
        }
    }
}
