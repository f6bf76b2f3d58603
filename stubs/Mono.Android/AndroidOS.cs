// Stand-in for the Android.OS bindings of Mono.Android: bundles and parcels that keep their values,
// the device's build facts, and the main thread's message queue (Looper/Handler). Posted work is
// queued, as on Android, and runs when the main thread runs it (RunPending, from the host's main
// loop); work posted from that thread runs after the current work, never inside it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// Bundles keep each value as the object given, parcels keep an ordered list indexed by
    /// position, and a Handler's posts, delayed ones through a one-shot Timer, meet in its Looper's
    /// locked queue.
    /// </summary>
    public enum BuildVersionCodes { Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static string Model { get; set; } = "Stand-in device";

        public static string Serial { get; set; } = "unknown";

        public static class VERSION
        {
            /// <summary>The API level the stand-in device answers as.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.UpsideDownCake;

            public static string Release { get; set; } = "14";
        }
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }

        public Bundle(Bundle source)
        {
            PutAll(source);
        }

        public ICollection<string> KeySet() => values.Keys;

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;

        /// <summary>Stores any value under a key, as the typed Put methods do.</summary>
        internal void Put(string key, object value) => values[key] = value;

        private T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;

        public void PutAll(Bundle bundle)
        {
            foreach (var pair in bundle.values)
                values[pair.Key] = pair.Value;
        }

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => Get<string>(key, null);

        public string GetString(string key, string defaultValue) => Get(key, defaultValue);

        public void PutInt(string key, int value) => values[key] = value;

        public int GetInt(string key) => Get(key, 0);

        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);

        public void PutLong(string key, long value) => values[key] = value;

        public long GetLong(string key) => Get(key, 0L);

        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);

        public void PutBoolean(string key, bool value) => values[key] = value;

        public bool GetBoolean(string key) => Get(key, false);

        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);

        public void PutDouble(string key, double value) => values[key] = value;

        public double GetDouble(string key) => Get(key, 0d);

        public void PutFloat(string key, float value) => values[key] = value;

        public float GetFloat(string key) => Get(key, 0f);

        public void PutParcelable(string key, IParcelable value) => values[key] = value;

        public IParcelable GetParcelable(string key) => Get<IParcelable>(key, null);

        public void PutBundle(string key, Bundle value) => values[key] = value;

        public Bundle GetBundle(string key) => Get<Bundle>(key, null);
    }

    [Flags]
    public enum ParcelableWriteFlags { None = 0, ReturnValue = 1 }

    public interface IParcelable
    {
        void WriteToParcel(Parcel dest, ParcelableWriteFlags flags);
    }

    public interface IParcelableCreator
    {
        Java.Lang.Object CreateFromParcel(Parcel source);
    }

    /// <summary>Values written in order and read back in the same order.</summary>
    public sealed class Parcel : Java.Lang.Object
    {
        private readonly List<object> values = new List<object>();
        private int position;

        public static Parcel Obtain() => new Parcel();

        public int DataPosition() => position;

        public void SetDataPosition(int pos) => position = pos;

        /// <summary>
        /// Positions count values, not bytes as on Android, and reading past the end throws, where
        /// Android gives zero or null.
        /// </summary>
        private T Read<T>() => (T)values[position++];

        /// <summary>
        /// Unlike Android, a write always appends and leaves the position alone, so reading can
        /// start without resetting it.
        /// </summary>
        public void WriteInt(int value) => values.Add(value);

        public int ReadInt() => Read<int>();

        public void WriteFloat(float value) => values.Add(value);

        public float ReadFloat() => Read<float>();

        public void WriteString(string value) => values.Add(value);

        public string ReadString() => Read<string>();

        public void WriteBooleanArray(bool[] value) => values.Add(value == null ? null : (bool[])value.Clone());

        public void ReadBooleanArray(bool[] value)
        {
            var stored = Read<bool[]>();
            // Android throws when the lengths differ; this stub copies as many as both arrays
            // hold.
            Array.Copy(stored, value, Math.Min(stored.Length, value.Length));
        }

        /// <summary>
        /// Flags are ignored and WriteToParcel is never called, so reading gives back the same
        /// object, where Android builds a new one.
        /// </summary>
        public void WriteParcelable(IParcelable value, ParcelableWriteFlags flags) => values.Add(value);

        public IParcelable ReadParcelable(Java.Lang.ClassLoader loader) => Read<IParcelable>();

        public void Recycle()
        {
            values.Clear();
            position = 0;
        }
    }

    /// <summary>A thread's message queue.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic]
        private static Looper current;

        private static Looper main;

        private readonly Queue<Action> queue = new Queue<Action>();

        private Looper(Thread thread)
        {
            Thread = thread;
        }

        public Thread Thread { get; private set; }

        /// <summary>The main thread's looper; until a thread prepares it, one that no thread runs.</summary>
        public static Looper MainLooper
        {
            get
            {
                if (main == null)
                    Interlocked.CompareExchange(ref main, new Looper(null), null);
                return main;
            }
        }

        public static Looper MyLooper() => current;

        /// <summary>Makes the calling thread the main (UI) thread; work posted before stays queued.</summary>
        public static void PrepareMainLooper()
        {
            var looper = MainLooper;
            lock (looper.queue)
            {
                // On Android a second call throws even from the same thread; here only a different
                // thread is refused.
                if (looper.Thread != null && looper.Thread != Thread.CurrentThread)
                    throw new InvalidOperationException("The main Looper has already been prepared.");
                looper.Thread = Thread.CurrentThread;
            }
            current = looper;
        }

        internal void Enqueue(Action action)
        {
            lock (queue)
                queue.Enqueue(action);
        }

        /// <summary>Runs the queued work (and what it queues) on the calling thread; answers how much ran.</summary>
        internal int RunPending()
        {
            int ran = 0;
            while (true)
            {
                Action next;
                lock (queue)
                {
                    if (queue.Count == 0)
                        return ran;
                    next = queue.Dequeue();
                }
                next();
                ran++;
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper looper;

        public Handler(Looper looper)
        {
            this.looper = looper;
        }

        public Looper Looper => looper;

        public bool Post(Action action)
        {
            looper.Enqueue(action);
            return true;
        }

        public bool Post(Java.Lang.IRunnable runnable) => Post(runnable.Run);

        public bool PostDelayed(Action action, long delayMillis)
        {
            if (delayMillis <= 0)
                return Post(action);
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                looper.Enqueue(action);
            }, null, delayMillis, Timeout.Infinite);
            return true;
        }

        public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis) => PostDelayed(runnable.Run, delayMillis);
    }

    /// <summary>A message for a handler; a dialog's dismiss message is one that nothing sends here.</summary>
    public class Message : Java.Lang.Object
    {
        public int What { get; set; }

        public Java.Lang.Object Obj { get; set; }
    }

    public class Vibrator : Java.Lang.Object
    {
        /// <summary>The stand-in device has no vibration motor.</summary>
        public bool HasVibrator => false;

        public void Vibrate(long milliseconds) { }
    }
}

namespace Java.Lang
{
    public class ClassLoader : Object
    {
    }
}
