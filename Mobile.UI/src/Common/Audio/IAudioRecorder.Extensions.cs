namespace Mobile.UI.Common.Audio;

/// <summary>
/// Offers supplementary logic related to the <see cref="IAudioRecorder"/> interface.
/// </summary>
public static class IAudioRecorederExtensions
{
	/// <summary>
	/// Runs before any file or recorder is touched, so a failed check leaves the existing file and
	/// the current recording as they are.
	/// </summary>
	public static void ThrowIfUnableToStartRecording(this IAudioRecorder audioRecorder)
	{
		if (!audioRecorder.CanRecordAudio)
		{
			throw new InvalidOperationException("The device is unable to record audio.");
		}

		// Relies on IsRecording. In AudioRecorder that value comes from its stopwatch.
		if (audioRecorder.IsRecording)
		{
			throw new InvalidOperationException("The recorder is already recording.");
		}
	}
}
