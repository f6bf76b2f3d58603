namespace Mobile.UI.Common.Audio;

/// <summary>
/// Describes a type that can play audio.
/// </summary>
public interface IAudioPlayer : IDisposable
{
	/// <summary>
	/// Gets the current position in milliseconds.
	/// </summary>
	double CurrentPositionMilliseconds { get; }

	/// <summary>
	/// Determines whether the audio player is playing.
	/// </summary>
	bool IsPlaying { get; }

	/// <summary>
	/// Pauses the audio player.
	/// </summary>
	/// <returns>An awaitable task.</returns>
	Task Pause();

	/// <summary>
	/// Plays audio from the specified source.
	/// </summary>
	/// <param name="filePath">The audio file path.</param>
	/// <returns>An awaitable task.</returns>
	Task Play(string filePath);

	/// <summary>
	/// Stops the audio player.
	/// </summary>
	/// <returns>An awaitable task.</returns>
	Task Stop();

	/// <summary>
	/// The file path is used only when no player exists yet. The seek stops at zero.
	/// </summary>
	void SkipBack(string filePath, int milliseconds);

	/// <summary>
	/// The file path is used only when no player exists yet. The seek stops at the track duration.
	/// </summary>
	void SkipForward(string filePath, int milliseconds);

	/// <summary>
	/// Releases the player, so the next Play starts from the beginning.
	/// </summary>
	Task Reset();
}
