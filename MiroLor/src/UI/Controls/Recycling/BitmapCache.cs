using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;

namespace MiroLor.UI.Tools
{
    /// <summary>
    /// Decoded pictures (the form's page backgrounds) by file, size and sampling, decoded off the
    /// UI thread at no more than the size they are shown at.
    /// </summary>
    public class BitmapCache
    {
        private readonly Dictionary<string, RecyclingBitmapDrawable> drawables = new Dictionary<string, RecyclingBitmapDrawable>();
        private readonly Dictionary<string, CancellationTokenSource> decodes = new Dictionary<string, CancellationTokenSource>();

        private static string Key(string location, int minW, int minH, bool forceDownSample)
        {
            return location + "|" + minW + "|" + minH + "|" + forceDownSample;
        }

        /// <summary>
        /// The picture at location (a file location the FileManager resolves), sampled down to no
        /// less than minW x minH; null when it can't be read or the decode was cancelled.
        /// </summary>
        public async Task<Drawable> GetDrawable(string location, int minW, int minH, bool forceDownSample)
        {
            var key = Key(location, minW, minH, forceDownSample);
            CancellationTokenSource cts;
            lock (drawables)
            {
                if (drawables.TryGetValue(key, out var cached) && cached.Bitmap != null && !cached.Bitmap.IsRecycled)
                    return cached;
                cts = new CancellationTokenSource();
                decodes[key] = cts;
            }

            try
            {
                var path = await Services.Get<FileManager>().GetFullFilePath(location);
                if (cts.IsCancellationRequested || !System.IO.File.Exists(path))
                    return null;

                var options = new BitmapFactory.Options { InJustDecodeBounds = true };
                BitmapFactory.DecodeFile(path, options);
                options.InSampleSize = calculateInSampleSize(options, minW, minH, forceDownSample);
                options.InJustDecodeBounds = false;
                var bitmap = BitmapFactory.DecodeFile(path, options);
                if (bitmap == null || cts.IsCancellationRequested)
                {
                    bitmap?.Recycle();
                    return null;
                }

                var drawable = new RecyclingBitmapDrawable(Application.Context.Resources, bitmap);
                lock (drawables)
                {
                    if (drawables.TryGetValue(key, out var old))
                        old.SetIsCached(false);
                    drawables[key] = drawable;
                    drawable.SetIsCached(true);
                }
                return drawable;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return null;
            }
            finally
            {
                lock (drawables)
                {
                    if (decodes.TryGetValue(key, out var current) && current == cts)
                        decodes.Remove(key);
                }
            }
        }

        public void CancelDecode(string location, int minW, int minH, bool forceDownSample)
        {
            lock (drawables)
            {
                if (decodes.TryGetValue(Key(location, minW, minH, forceDownSample), out var cts))
                    cts.Cancel();
            }
        }

        public void Clear()
        {
            lock (drawables)
            {
                foreach (var cts in decodes.Values)
                    cts.Cancel();
                decodes.Clear();
                foreach (var drawable in drawables.Values)
                    drawable.SetIsCached(false);
                drawables.Clear();
            }
        }

        /// <summary>
        /// The largest power of two that keeps the picture at least reqWidth x reqHeight (a size
        /// of 0 or less asks for no limit); forceDownSample halves it once more, for a quick,
        /// blurry first picture.
        /// </summary>
        public static int calculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight, bool forceDownSample = false)
        {
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            if (reqWidth > 0 && reqHeight > 0 && (height > reqHeight || width > reqWidth))
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;
                while ((halfHeight / inSampleSize) >= reqHeight && (halfWidth / inSampleSize) >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            if (forceDownSample)
                inSampleSize *= 2;

            return inSampleSize;
        }
    }
}
