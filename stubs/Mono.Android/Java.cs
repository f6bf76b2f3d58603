// Stand-in for the Java.Lang and Java.IO bindings of Mono.Android (no Android reference pack is
// installed here): a managed base object and a file path on System.IO.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        // A live managed object stands for a live Java peer, so the handle is never zero here.
        public IntPtr Handle => disposed ? IntPtr.Zero : new IntPtr(1);

        private bool disposed;

        public virtual void Dispose()
        {
            disposed = true;
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }

        public Throwable(string message) : base(message) { }
    }

    public class OutOfMemoryError : Throwable
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child))
        {
        }

        public File(File parent, string child) : this(parent.AbsolutePath, child)
        {
        }

        public string AbsolutePath { get; }

        public string Path => AbsolutePath;

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            System.IO.Directory.CreateDirectory(AbsolutePath);
            return true;
        }
    }
}
