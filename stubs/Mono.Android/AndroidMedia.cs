// Stand-in for the Android.Media bindings of Mono.Android. The stand-in device has no speaker
// and no microphone: the player keeps time without sound, the recorder writes an empty file, and
// EXIF attributes live in memory per file path.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Android.Media
{
    public enum AudioUsageKind { Unknown = 0, Media = 1 }

    public enum AudioContentType { Unknown = 0, Speech = 1, Music = 2 }

    public enum Stream { Music = 3 }

    public enum AudioSource { Default = 0, Mic = 1, VoiceCommunication = 7 }

    public enum OutputFormat { Default = 0, ThreeGpp = 1, Mpeg4 = 2 }

    public enum AudioEncoder { Default = 0, AmrNb = 1, Aac = 3 }

    public class AudioAttributes : Java.Lang.Object
    {
        public AudioUsageKind Usage { get; private set; }

        public AudioContentType ContentType { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly AudioAttributes attributes = new AudioAttributes();

            public Builder SetUsage(AudioUsageKind usage) { attributes.Usage = usage; return this; }

            public Builder SetContentType(AudioContentType contentType) { attributes.ContentType = contentType; return this; }

            public AudioAttributes Build() => attributes;
        }
    }

    public class MediaPlayer : Java.Lang.Object
    {
        private readonly Stopwatch clock = new Stopwatch();
        private int startPosition;
        private string dataSource;
        private bool prepared;

        public bool IsPlaying => clock.IsRunning && CurrentPosition < Duration;

        public int CurrentPosition => Math.Min(Duration, startPosition + (int)clock.ElapsedMilliseconds);

        /// <summary>No decoder here, so a clip's length is not known and counts as zero.</summary>
        public int Duration => 0;

        public void SetDataSource(string path)
        {
            if (!File.Exists(path))
                throw new Java.Lang.Throwable("setDataSource failed: " + path);
            dataSource = path;
        }

        public void SetAudioAttributes(AudioAttributes attributes) { }

        public void SetAudioStreamType(Stream streamType) { }

        public void SetAuxEffectSendLevel(float level) { }

        /// <summary>
        /// Volume, like the attribute, stream and effect settings above, is ignored here; Android's
        /// applies it to playback.
        /// </summary>
        public void SetVolume(float leftVolume, float rightVolume) { }

        public void Prepare()
        {
            if (dataSource == null)
                throw new Java.Lang.Throwable("prepare called in state idle");
            prepared = true;
        }

        public void Start()
        {
            if (!prepared)
                throw new Java.Lang.Throwable("start called in state idle");
            clock.Start();
        }

        public void Pause() => clock.Stop();

        public void Stop()
        {
            clock.Reset();
            startPosition = 0;
        }

        public void SeekTo(int msec)
        {
            startPosition = Math.Max(0, msec);
            bool running = clock.IsRunning;
            clock.Reset();
            if (running)
                clock.Start();
        }

        public void Release()
        {
            clock.Reset();
            prepared = false;
        }
    }

    public class MediaRecorder : Java.Lang.Object
    {
        private string outputFile;

        public MediaRecorder() { }

        public MediaRecorder(Android.Content.Context context) { }

        public void SetAudioSamplingRate(int samplingRate) { }

        public void SetAudioEncodingBitRate(int bitRate) { }

        public void SetAudioChannels(int numChannels) { }

        public void SetAudioSource(AudioSource audioSource) { }

        public void SetOutputFormat(OutputFormat outputFormat) { }

        public void SetAudioEncoder(AudioEncoder audioEncoder) { }

        public void SetOutputFile(string path) => outputFile = path;

        /// <summary>Creates the output file; with no microphone nothing is written into it.</summary>
        public void Prepare()
        {
            if (outputFile == null)
                throw new Java.Lang.Throwable("No output file specified");
            File.Create(outputFile).Dispose();
        }

        public void Start() { }

        public void Stop() { }

        public void Release() { }
    }

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagDatetime = "DateTime";
        public const string TagOrientation = "Orientation";
        public const string TagGpsLatitude = "GPSLatitude";
        public const string TagGpsLatitudeRef = "GPSLatitudeRef";
        public const string TagGpsLongitude = "GPSLongitude";
        public const string TagGpsLongitudeRef = "GPSLongitudeRef";

        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> saved = new ConcurrentDictionary<string, Dictionary<string, string>>();

        private readonly string path;
        private readonly Dictionary<string, string> attributes;

        public ExifInterface(string filename)
        {
            path = Path.GetFullPath(filename);
            if (!File.Exists(path))
                throw new FileNotFoundException(filename);
            attributes = saved.TryGetValue(path, out var stored) ? new Dictionary<string, string>(stored) : new Dictionary<string, string>();
        }

        public string GetAttribute(string tag) => attributes.TryGetValue(tag, out var value) ? value : null;

        public int GetAttributeInt(string tag, int defaultValue) => int.TryParse(GetAttribute(tag), out int value) ? value : defaultValue;

        public void SetAttribute(string tag, string value)
        {
            if (value == null)
                attributes.Remove(tag);
            else
                attributes[tag] = value;
        }

        /// <summary>
        /// Keeps the tags in memory for later instances on the same full path and leaves the file
        /// unchanged, unlike Android's, which writes them into the image.
        /// </summary>
        public void SaveAttributes() => saved[path] = new Dictionary<string, string>(attributes);
    }
}
