namespace Mobile.UI.Common.Audio;

/// <summary>
/// Describes a type that can record audio.
/// </summary>
public interface IAudioRecorder : IDisposable
{
	/// <summary>
	/// Determines whether the recorder is able to record audio.
	/// </summary>
	bool CanRecordAudio { get; }
	/// <summary>
	///  Gets the length of the current recording in milliseconds.
	/// </summary>
	double RecordingLengthMilliseconds { get; }
	/// <summary>
	/// Determines whether the recorder is currently recording.
	/// </summary>

	bool IsRecording { get; }
	/// <summary>
	/// Starts recording audio.
	/// </summary>

	Task StartRecording(string filePath);
	/// <summary>
	/// Stops recording audio
	/// </summary>
	Task StopRecording();
}
