// Stand-in for small parts of Mono.Android: the Bluetooth adapter (the stand-in device has none),
// default preferences, the scroller a fling runs on, IP address formatting, and namespaces that
// 003 imports without using anything from them (Accounts, Speech, Support.V4.Content.PM), each
// with the class an import of it is for.
using System;
using Android.Content;

namespace Android.Bluetooth
{
    public class BluetoothAdapter : Java.Lang.Object
    {
        /// <summary>The stand-in device has no Bluetooth.</summary>
        public static BluetoothAdapter DefaultAdapter => null;

        public string Name => null;
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
        }
    }
}

namespace Android.Text.Format
{
    public static class Formatter
    {
        /// <summary>An address as Android stores it (little-endian int) in dotted form.</summary>
        public static string FormatIpAddress(int ipv4Address)
        {
            return $"{ipv4Address & 0xFF}.{(ipv4Address >> 8) & 0xFF}.{(ipv4Address >> 16) & 0xFF}.{(ipv4Address >> 24) & 0xFF}";
        }
    }
}

namespace Android.Widget
{
    /// <summary>A fling's position over time, slowing down at a constant rate until it stops at the bounds.</summary>
    public class OverScroller : Java.Lang.Object
    {
        private const float Deceleration = 2000f;
        private DateTime start;
        private float startX, startY, velocityX, velocityY, duration;
        private int minX, maxX, minY, maxY;

        public OverScroller(Context context)
        {
            IsFinished = true;
        }

        public bool IsFinished { get; private set; }

        public int CurrX { get; private set; }

        public int CurrY { get; private set; }

        public void Fling(int startX, int startY, int velocityX, int velocityY, int minX, int maxX, int minY, int maxY, int overX, int overY)
        {
            start = DateTime.UtcNow;
            this.startX = CurrX = startX;
            this.startY = CurrY = startY;
            this.velocityX = velocityX;
            this.velocityY = velocityY;
            this.minX = minX;
            this.maxX = maxX;
            this.minY = minY;
            this.maxY = maxY;
            duration = (float)Math.Sqrt(velocityX * (double)velocityX + velocityY * (double)velocityY) / Deceleration;
            IsFinished = duration <= 0;
        }

        /// <summary>Moves to where the fling is now; false once it has finished.</summary>
        public bool ComputeScrollOffset()
        {
            if (IsFinished)
                return false;
            float t = Math.Min((float)(DateTime.UtcNow - start).TotalSeconds, duration);
            float travelled = t - t * t / (2 * duration);
            CurrX = (int)Math.Clamp(startX + velocityX * travelled, minX, maxX);
            CurrY = (int)Math.Clamp(startY + velocityY * travelled, minY, maxY);
            if (t >= duration)
                IsFinished = true;
            return true;
        }

        public void ForceFinished(bool finished) => IsFinished = finished;
    }
}

namespace Android.Accounts
{
    public class AccountManager : Java.Lang.Object
    {
    }
}

namespace Android.Speech
{
    public static class RecognizerIntent
    {
    }
}

namespace Android.Support.V4.Content.PM
{
    public static class ShortcutManagerCompat
    {
    }
}
