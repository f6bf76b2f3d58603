/*
 * Records microphone audio to an MPEG-4 AAC file through an Android MediaRecorder, with a
 * Stopwatch supplying the recording state and length. StartRecording checks the shared extension
 * guard, replaces any existing file, then builds and prepares a new recorder. It starts the
 * stopwatch before the recorder. StopRecording stops both and always releases the recorder,
 * leaving the elapsed time readable afterwards.
 */
using Android.App;
using Android.Media;
using Android.Content.PM;
using Java.Lang;
using MR = Android.Media.MediaRecorder;
using System.Threading.Tasks;
using System;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Mobile.UI.Common.Audio
{
	public class AudioRecorder : IAudioRecorder, IDisposable
	{
		private MediaRecorder? _recorder;
        private Stopwatch? _recordingStopwatch;

        public AudioRecorder()
		{
			var packageManager = Android.App.Application.Context.PackageManager;
			// Microphone support is read once, at construction; a missing package manager counts
			// as unable.
			CanRecordAudio = packageManager?.HasSystemFeature(PackageManager.FeatureMicrophone) ?? false;
		}

		public bool CanRecordAudio { get; private set; }

		/// <summary>
		/// Follows the stopwatch rather than the recorder, so it turns false as soon as a stop or a
		/// failed start stops the stopwatch.
		/// </summary>
		public bool IsRecording => _recordingStopwatch?.IsRunning == true;

		public double RecordingLengthMilliseconds => _recordingStopwatch?.ElapsedMilliseconds ?? 0;

		public Task StartRecording(string filePath)
		{
			this.ThrowIfUnableToStartRecording();

			if (System.IO.File.Exists(filePath))
			{
				System.IO.File.Delete(filePath);
			}

			_recorder?.Dispose();
			_recorder = BuildMediaRecorder(filePath);
			_recorder.Prepare();

			_recordingStopwatch = new Stopwatch();
			_recordingStopwatch.Start();
			try
			{
				_recorder.Start();
			}
			catch
			{
				// Stopping the stopwatch keeps IsRecording false after a failed start, so the
				// guard lets a retry through.
				_recordingStopwatch.Stop();
				DisposeRecorder();
				throw;
			}

			return Task.CompletedTask;
		}

		public Task StopRecording()
		{
			_recordingStopwatch?.Stop();
			try
			{
				_recorder?.Stop();
			}
			finally
			{
				DisposeRecorder();
			}
			return Task.CompletedTask;
		}

		public void Dispose()
		{
			DisposeRecorder();
		}

		private void DisposeRecorder()
		{
			_recorder?.Release();
			_recorder?.Dispose();
			_recorder = null;
		}

		private static MR BuildMediaRecorder(string filePath)
		{
			var recorder = OperatingSystem.IsAndroidVersionAtLeast(31)
				? new MR(Microsoft.Maui.MauiApplication.Current.ApplicationContext!)
				: new MR();

			recorder.SetAudioSamplingRate((int)AudioConstants.SampleRate);
			recorder.SetAudioEncodingBitRate(AudioConstants.BitRate);
			recorder.SetAudioChannels(AudioConstants.Channels);
			// The source must be set before the output format, and the encoder after it, or
			// MediaRecorder rejects the call.
			recorder.SetAudioSource(AudioSource.VoiceCommunication);
			recorder.SetOutputFormat(OutputFormat.Mpeg4);
			recorder.SetAudioEncoder(AudioEncoder.Aac);
			recorder.SetOutputFile(filePath);

			return recorder;
		}
	}
}
