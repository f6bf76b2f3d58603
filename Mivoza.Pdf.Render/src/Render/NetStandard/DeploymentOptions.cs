using System;
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using Mivoza.Pdf.Rendering.Core;
using System.Runtime.CompilerServices;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class DeploymentOptions
    {
        private static readonly Lazy<IntPtr> _handle;

        internal static GroupInvoker.ContextStack valuesPosition;

        /// <summary>
        /// The handle is lazy, but resolving "memset" here forces the library to load when the type
        /// is initialised.
        /// </summary>
        static DeploymentOptions()
        {
            _handle = new Lazy<IntPtr>(() => DialogToken.UpdateRegistry<DeploymentOptions>(SearchPlugin));

            valuesPosition = BuildBuilder<GroupInvoker.ContextStack>("memset");
        }

        public DeploymentOptions()
        {
        }

        static T BuildBuilder<T>(string symbolName) where T : Delegate
        {
            return DialogToken.BuildBuilder<T>(_handle.Value, symbolName);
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

        internal class GroupInvoker
        {
            public GroupInvoker()
            {
            }

            /// <summary>
            /// Cdecl matches the C calling convention of the resolved native export.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate IntPtr ContextStack(IntPtr dest, int c, int byteCount);
        }
    }
}
