/*
 * Provides static helpers for an audio-recording modal. They format elapsed seconds, forward
 * tracking events, open the modal for a field and end recording through a one-shot length timer.
 * They also save a finished recording on a worker thread behind a waiting overlay, then store the
 * resulting audio value on the field.
 */
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.DataAccessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Mobile.UI.Common;
using Mobile.UI.Common.Audio;
using Newtonsoft.Json;

namespace Mobile.UI.Pages.FormEditor.Editors.AudioModal;

internal class AudioModalUtility
{
	public static string ConvertSecondsToTime(double seconds)
	{
		// For 125.7 seconds the minutes are 2 and the seconds floor(5.7) = 5, giving "2:05". Only
		// seconds are zero-padded.
		double num = Math.Floor(seconds / 60.0);
		double num2 = Math.Floor(seconds % 60.0);
		return $"{num}:{num2:00}";
	}

	public static void TrackEvent(UserTrackingEvent formEvent, Dictionary<string, object> properties = null)
	{
		UserTrackingManager userTrackingManager = Services.Get<UserTrackingManager>();
		userTrackingManager.TrackEvent(formEvent, properties);
	}

	public static void SaveAudioRecording(FieldValueViewModel fieldValue, AudioValue audioValue, string filePath)
	{
		Threads.InvokeToWorkerThread(async () =>
		{
			Services.Get<DeviceManager>().ShowOverlayWaitingIndicator();
			// A null name clears the field's audio value instead of saving a file.
			if (audioValue.Name == null)
			{
				await fieldValue.SetAudioValue(null);
				Services.Get<DeviceManager>().HideOverlayWaitingIndicator();
				return;
			}
			try
			{
				Client.Core.DataAccessLayer.File file = await Services.Get<FileManager>().SaveAudioFileToDatabase(filePath, audioValue.FileId.Value, fieldValue, audioValue.Name);
				if (file != null)
				{
					// The stored size is read from the "size" entry of the saved file's JSON
					// metadata.
					Dictionary<string, string> dictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(file.Metadata);
					Client.Core.ViewModels.ControlFieldValues.AudioValue audioValue2 = new Client.Core.ViewModels.ControlFieldValues.AudioValue
					{
						Name = audioValue.Name,
						Type = "audio/mp3",
						Size = int.Parse(dictionary["size"]),
						Length = audioValue.Length.GetValueOrDefault(),
						TimeStamp = DateTime.UtcNow,
						FileId = audioValue.FileId.Value
					};
					await fieldValue.SetAudioValue(audioValue2);
				}
			}
			finally
			{
				// The overlay is hidden whether saving succeeds, returns null or throws.
				Services.Get<DeviceManager>().HideOverlayWaitingIndicator();
			}
		});
	}

	public static void Show(FieldView fieldView)
	{
		Services.Get<ModalService>().Show(typeof(AudioModal), new Dictionary<string, object> { { "FieldView", fieldView } });
	}

	public static Timer BuildMaxDurationTimer(IAudioRecorder audioRecorder, int maxDuration, Func<Task> callback)
	{
		// Due time maxDuration and period -1 make the timer fire once. The callback runs only if
		// the recorder has reached the limit by then.
		return new Timer(delegate
		{
			if (audioRecorder.RecordingLengthMilliseconds >= maxDuration)
			{
				callback();
			}
		}, null, maxDuration, -1);
	}
}
