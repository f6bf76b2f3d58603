/*
 * Runs a modal dialog that records, plays back, shares and saves one audio value for a form field.
 * The component renders its markup by hand and keeps a working copy of the field's audio value
 * plus a file id that names the local recording file. Initialization must run before anything
 * else: it resolves the files directory that FilePath depends on, loads the field's current value
 * and starts a 100 ms timer whose only job is to re-render so the progress bar and clock advance.
 * Recording, playback and download state all come from the injected player, recorder and file
 * manager. Done saves a new recording back to the field, Cancel only stops activity, and Dispose
 * releases the timers and the view-model subscription.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;
using MudBlazor;
using Mobile.UI.Common;
using Mobile.UI.Common.Audio;
using Mobile.UI.Components.Modal;
using Mobile.UI.Pages.FormEditor.Editors.AudioModal.Components;
using Mobile.UI.Platforms.Android.Common;
using StandardStorage;
using System.ComponentModel;
using System.Globalization;
using ModalComponent = Mobile.UI.Components.Modal.Modal;
using File = System.IO.File;

namespace Mobile.UI.Pages.FormEditor.Editors.AudioModal
{
    /// <summary>
    /// Blazor component shown inside a ModalComponent; it is also IDisposable because it owns two
    /// timers and subscribes to the field view model's PropertyChanged event.
    /// </summary>
    public class AudioModal : ComponentBase, IDisposable
    {
        #region Parameters

        [Inject] private NotificationManager notificationManager { get; set; }
        [Inject] private IAudioPlayer audioPlayer { get; set; }
        [Inject] private IAudioRecorder audioRecorder { get; set; }
        [Inject] private FileManager fileManager { get; set; }
        [Inject] private IDispatcher dispatcher { get; set; }
        [Inject] private ModalService modalService { get; set; }
        [Inject] private FormManager formManager { get; set; }
        [Inject] private UserTrackingManager userTrackingManager { get; set; }

        [Parameter] public ModalInstance Instance { get; set; }
        [Parameter] public FieldView FieldView { get; set; }
        [Parameter] public Action OnClose { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Scope attribute added to every rendered element so that the component's scoped CSS
        /// selectors match this hand-built markup.
        /// </summary>
        private const string CssScope = "b-walga356cw";

        /// <summary>
        /// Local path of the field's stored file once it has been fetched by
        /// DownloadAudioValueFile; it stays empty until then, so the File.Exists checks in the skip
        /// methods fail for it.
        /// </summary>
        private string ExternalFilePath = string.Empty;
        /// <summary>
        /// Fires every 100 ms from OnInitializedAsync only to force a re-render while audio is
        /// playing or recording.
        /// </summary>
        private Timer intervalUIUpdateTimer;
        /// <summary>
        /// Timer built when recording starts that calls StopRecording when the maximum duration is
        /// reached; StopRecording halts it and Dispose releases it.
        /// </summary>
        private Timer recordingTimer;
        /// <summary>
        /// Files directory resolved in OnInitializedAsync; FilePath cannot be built before this is
        /// set.
        /// </summary>
        private string fileDirectory;

        #endregion

        #region Declarations

        /// <summary>
        /// Working copy of the value being edited; it differs from FieldView.Value after a clear or
        /// a new recording, until Done saves it.
        /// </summary>
        private AudioValue audioValue;
        /// <summary>
        /// Id that names the local recording file; UpdateValue and ClearRecording always assign it,
        /// taking the stored FileId when there is one or else a fresh Guid.
        /// </summary>
        private Guid? fileId = null;
        /// <summary>
        /// Three states: null means not yet checked, true is cached once granted, and false (after
        /// a denial) shows the permission message in RenderMessages.
        /// </summary>
        private bool? hasMicAccess = null;

        /// <summary>
        /// Width of the progress bar in percent, based on the recorder's length while recording and
        /// on the player's position otherwise.
        /// </summary>
        private double ProgressPercentage
        {
            get
            {
                var currentPosition = IsRecording ? audioRecorder.RecordingLengthMilliseconds/1000.0 : audioPlayer.CurrentPositionMilliseconds/1000.0;
                // Stored lengths are seconds; with no value, the fallback is the maximum duration
                // in whole seconds, for example 600 when MaxLength is 10.
                var totalAudioDuration = audioValue?.Length ?? MaxDurationMilliseconds/1000;

                // Builds a composite figure of whole minutes plus 0.6 times the whole seconds, for
                // example 90 s gives 1 + 30*60/100 = 19.
                var currentPositionTime = Math.Floor(currentPosition/60)+ Math.Floor(currentPosition%60)*60/100;
                var totalAudioTime = Math.Floor(totalAudioDuration/60)+Math.Floor(totalAudioDuration%60)*60/100;
                
                // The composite ratio is used only to detect an exact 100 percent; for 60 of 120 s
                // it gives 10/2*100 = 500, so the linear branch returns 60/120*100 = 50.
                var progressPercent = totalAudioTime == 0 ? 0 : (currentPositionTime / totalAudioTime) * 100;
                if (progressPercent == 100)
                {
                    return 100;
                }
                else if (totalAudioDuration != 0)
                {
                    return currentPosition / totalAudioDuration * 100;
                }
                return 0;
            }
        }

        /// <summary>
        /// Text such as current/total, built by AudioModalUtility from the same seconds values used
        /// by ProgressPercentage.
        /// </summary>
        private string ProgressTimeDisplay
        {
            get
            {
                var progress = IsRecording ? audioRecorder.RecordingLengthMilliseconds / 1000.0 : audioPlayer.CurrentPositionMilliseconds / 1000.0;
                var duration = audioValue?.Length ?? MaxDurationMilliseconds / 1000;
                
                return AudioModalUtility.ConvertSecondsToTime(progress) + "/" + AudioModalUtility.ConvertSecondsToTime(duration);
            }
        }

        /// <summary>
        /// MaxLength counts minutes and defaults to 10 when the field or view model is missing, so
        /// the default limit is 10*60*1000 = 600000 ms.
        /// </summary>
        private int MaxDurationMilliseconds => (FieldView?.FieldValueViewModel?.Field?.MaxLength ?? 10) * 60 * 1000;

        /// <summary>
        /// A value that has a name means a recording exists, and this switches the header, file row
        /// and controls into playback mode.
        /// </summary>
        private bool AudioValueHasName => !String.IsNullOrWhiteSpace(audioValue?.Name);

        public double CurrentPosition => audioPlayer?.CurrentPositionMilliseconds / 1000 ?? 0;
        private bool IsPlaying => audioPlayer?.IsPlaying ?? false;

        private bool IsRecording => audioRecorder?.IsRecording ?? false;
        
        private bool CanRecordAudio => audioRecorder?.CanRecordAudio ?? false;

        /// <summary>
        /// Local recording path: fileDirectory joined with the fileId text. It relies on
        /// OnInitializedAsync having set fileDirectory.
        /// </summary>
        private string FilePath
        {
            get
            {
                var fileName = fileId.ToString();
                return Path.Combine(fileDirectory, fileName);
            }
        }

        /// <summary>
        /// True when the working fileId does not match the FileId stored on the field. That holds
        /// when the field has no audio value (a fresh Guid was generated), after ClearRecording,
        /// and while a new recording is in progress. When it is false, audio comes from the stored
        /// file rather than from FilePath.
        /// </summary>
        private bool IsNewRecording => (FieldView?.Value as AudioValue)?.FileId != fileId;
        private bool loading;

        #endregion

        #region Rendering

        /// <summary>
        /// Each render helper opens its own region, so the small sequence numbers inside it never
        /// collide with those of other helpers, and Blazor's diff can match each element by its
        /// fixed position in the source.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ModalComponent>(0);
            builder.AddComponentParameter(1, "Instance", Instance);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(modalBuilder =>
            {
                RenderHeader(modalBuilder);
                RenderContent(modalBuilder);
                RenderFooter(modalBuilder);
            }));
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenRegion(10);
            builder.OpenComponent<ModalHeaderWithContent>(0);
            builder.AddComponentParameter(1, "Title", FieldView.Name);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(headerBuilder =>
            {
                // The clear button appears only when the field is editable and a recording exists.
                if (FieldView.FieldValueViewModel.FieldState == FieldStates.Enabled && AudioValueHasName)
                {
                    RenderMudButton(headerBuilder, 0, ClearRecording, MudBlazor.Color.Primary, Variant.Text, JargonManager.AUDIO_FIELD_CLEAR_RECORDING);
                }
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenRegion(20);
            builder.OpenComponent<ModalContent>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenElement(0, "div");
                contentBuilder.AddAttribute(1, "class", "audio-modal");
                contentBuilder.AddAttribute(2, CssScope);

                contentBuilder.OpenElement(3, "div");
                contentBuilder.AddAttribute(4, "class", "recorder-body");
                contentBuilder.AddAttribute(5, CssScope);
                RenderFileRow(contentBuilder, 6);
                RenderProgressBar(contentBuilder, 7);
                RenderTimeDisplay(contentBuilder, 8);
                RenderControls(contentBuilder, 9);
                RenderMessages(contentBuilder, 10);
                contentBuilder.CloseElement();

                // The overlay sits inside the audio-modal div so that, with Absolute set, it
                // covers only the recorder area.
                RenderLoadingOverlay(contentBuilder, 11);
                contentBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void RenderFileRow(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "file-row");
            builder.AddAttribute(2, CssScope);
            // The name and download button appear only once a recording exists, and the download
            // button is hidden while audio is playing or recording.
            if (AudioValueHasName)
            {
                builder.OpenElement(3, "span");
                builder.AddAttribute(4, CssScope);
                builder.AddContent(5, audioValue.Name);
                builder.CloseElement();

                if (!IsPlaying && !IsRecording)
                {
                    RenderControl<DownloadFileButton>(builder, 6, null, EventCallback.Factory.Create<MouseEventArgs>(this, DownloadFile));
                }
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderProgressBar(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "progress-bar-container");
            builder.AddAttribute(2, CssScope);
            // The bar is drawn only when something is active or there is progress left over, so an
            // idle, unplayed recording shows an empty container.
            if (IsRecording || IsPlaying || ProgressPercentage > 0)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "progress-bar-background");
                builder.AddAttribute(5, CssScope);
                builder.CloseElement();

                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "progress-bar" + (IsRecording ? " recording" : " playback"));
                // Invariant culture keeps a dot as the decimal separator, because a comma would
                // make the CSS width invalid in some locales.
                builder.AddAttribute(8, "style", "width:" + ProgressPercentage.ToString(CultureInfo.InvariantCulture) + "%");
                builder.AddAttribute(9, CssScope);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderTimeDisplay(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "time-display" + (IsRecording ? " recording" : " playback"));
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, CssScope);
            builder.AddContent(5, ProgressTimeDisplay);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderControls(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "controls");
            builder.AddAttribute(2, CssScope);
            // Three exclusive modes: playback controls when a recording exists, a stop button
            // while recording, and a record button otherwise. Pause replaces Play only while
            // IsPlaying is true.
            if (AudioValueHasName)
            {
                RenderControl<RewindButton>(builder, 3, "rewind-button", EventCallback.Factory.Create<MouseEventArgs>(this, SkipBack));
                if (IsPlaying)
                {
                    RenderControl<PausePlayButton>(builder, 4, "primary-button", EventCallback.Factory.Create<MouseEventArgs>(this, PausePlay));
                }
                else
                {
                    RenderControl<PlayButton>(builder, 5, "primary-button", EventCallback.Factory.Create<MouseEventArgs>(this, PlayAudio));
                }
                RenderControl<FastForwardButton>(builder, 6, "fast-forward-button", EventCallback.Factory.Create<MouseEventArgs>(this, SkipForward));
            }
            else if (IsRecording)
            {
                RenderControl<StopRecordingButton>(builder, 7, "primary-button", EventCallback.Factory.Create<MouseEventArgs>(this, StopRecording));
            }
            else
            {
                RenderControl<RecordButton>(builder, 8, "primary-button", EventCallback.Factory.Create<MouseEventArgs>(this, StartRecording));
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderMessages(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "message");
            builder.AddAttribute(2, CssScope);
            if (IsRecording)
            {
                builder.OpenElement(3, "span");
                builder.AddAttribute(4, "class", "recording-message");
                builder.AddAttribute(5, CssScope);
                builder.AddContent(6, JargonManager.AUDIO_FIELD_STOP_RECORDING);
                builder.CloseElement();
            }
            // These checks are independent, so the unsupported-device and denied-permission
            // messages can both appear, alongside the recording message.
            if (!CanRecordAudio)
            {
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "mic-permission-error");
                builder.AddAttribute(9, CssScope);
                builder.AddContent(10, JargonManager.AUDIO_FIELD_DEVICE_NOT_SUPPORTED);
                builder.CloseElement();
            }
            if (hasMicAccess == false)
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "mic-permission-error");
                builder.AddAttribute(13, CssScope);
                builder.AddContent(14, JargonManager.AUDIO_FIELD_DENIED_MICROPHONE_PERMISSION);
                builder.AddMarkupContent(15, "<br " + CssScope + ">");
                builder.AddContent(16, JargonManager.AUDIO_FIELD_REQUEST_ALLOW_MICROPHONE_PERMISSION);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderLoadingOverlay(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudOverlay>(0);
            builder.AddComponentParameter(1, "LightBackground", true);
            builder.AddComponentParameter(2, "Absolute", true);
            builder.AddComponentParameter(3, "Visible", loading);
            // Writes the overlay's visibility back into loading when MudOverlay changes it, for
            // example when the overlay is clicked.
            builder.AddComponentParameter(4, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => loading = value));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(overlayBuilder =>
            {
                overlayBuilder.OpenComponent<MudProgressCircular>(0);
                overlayBuilder.AddComponentParameter(1, "Color", MudBlazor.Color.Primary);
                overlayBuilder.AddComponentParameter(2, "Indeterminate", true);
                overlayBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenRegion(30);
            builder.OpenComponent<ModalFooter>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(footerBuilder =>
            {
                RenderMudButton(footerBuilder, 0, CancelClicked, MudBlazor.Color.Secondary, Variant.Filled, JargonManager.BUTTON_CANCEL);
                RenderMudButton(footerBuilder, 1, DoneClicked, MudBlazor.Color.Primary, Variant.Filled, JargonManager.BUTTON_DONE);
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps a parameterless button component in a div that receives the click, so the button
        /// components themselves need no callback parameter.
        /// </summary>
        private void RenderControl<TButton>(RenderTreeBuilder builder, int sequence, string? cssClass, EventCallback<MouseEventArgs> onClick) where TButton : Microsoft.AspNetCore.Components.IComponent
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            if (cssClass != null)
            {
                builder.AddAttribute(1, "class", cssClass);
            }
            builder.AddAttribute(2, "onclick", onClick);
            builder.AddAttribute(3, CssScope);
            builder.OpenComponent<TButton>(4);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shared helper for the header and footer buttons; the text is rendered as the button's
        /// child content.
        /// </summary>
        private void RenderMudButton(RenderTreeBuilder builder, int sequence, Func<Task> onClick, MudBlazor.Color color, Variant variant, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddComponentParameter(2, "Color", color);
            builder.AddComponentParameter(3, "Variant", variant);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The directory must be resolved before UpdateValue, because later calls build FilePath
        /// from it. The subscription keeps the modal in step with outside changes to the field
        /// value, and Dispose removes it again.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            fileDirectory = await fileManager.GetDirectoryPath(GfDirectory.Files);
            FieldView.FieldValueViewModel.PropertyChanged += FieldValueViewModel_PropertyChanged;
            UpdateValue();

            // Starts after 100 ms and repeats every 100 ms; the callback runs on a thread-pool
            // thread, so IntervalUIUpdate marshals the render to the UI thread.
            intervalUIUpdateTimer = new Timer(IntervalUIUpdate, null, 100, 100);

            // Each field reference uses null-propagation, so missing form or template data is sent
            // as null entries rather than throwing.
            userTrackingManager.TrackEvent(UserTrackingEvent.AudioFieldOpened, new Dictionary<string, object>
            {
                { "view", formManager.CurrentForm?.CurrentView == FormManager.FormViewType.ListView ? "List View" : "Form View"},
                { "templateId", FieldView?.FieldValueViewModel?.ParentForm?.TemplateId },
                { "templateName", FieldView?.FieldValueViewModel?.ParentForm?.Template?.Name },
                { "formId", FieldView?.FieldValueViewModel?.ParentForm?.Id },
                { "formName", FieldView?.FieldValueViewModel?.ParentForm?.Name },
                { "fieldId", FieldView?.FieldValueViewModel?.FieldId },
                { "fieldName", FieldView?.FieldValueViewModel?.Name },
                { "maxLength", FieldView?.FieldValueViewModel?.Field?.MaxLength }
            });
        }

        private void FieldValueViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only changes to Value matter here; the handler can run off the UI thread, so the
            // reload is marshalled.
            if (e.PropertyName == nameof(FieldView.FieldValueViewModel.Value))
            {
                Threads.InvokeToUIThread(() =>
                {
                    UpdateValue();
                });
            }
        }

        /// <summary>
        /// Reloads the working copy from the field. It discards any unsaved recording state,
        /// because fileId is reset to the stored FileId or to a new Guid when there is none.
        /// </summary>
        private void UpdateValue()
        {
            audioValue = FieldView.Value as AudioValue;
            fileId = audioValue?.FileId ?? Guid.NewGuid();

            Threads.InvokeToUIThread(StateHasChanged);
        }

        /// <summary>
        /// Only a granted result is cached. After a denial, each new attempt checks and asks again,
        /// and hasMicAccess flips back to true if the user now allows it.
        /// </summary>
        private async Task<bool> CheckMicrophonePermissionIsGranted()
        {
            if (hasMicAccess == true)
            {
                return hasMicAccess.Value;
            }

            if (await Permissions.CheckStatusAsync<Permissions.Microphone>() == PermissionStatus.Granted)
            {
                hasMicAccess = true;
                return true;
            }

            // Reached only when the status is not already granted, so the system prompt is shown
            // only when needed.
            if (await Permissions.RequestAsync<Permissions.Microphone>() == PermissionStatus.Granted)
            {
                hasMicAccess = true;
                return true;
            }

            hasMicAccess = false;
            return false;
        }

        /// <summary>
        /// Stopping first makes sure the recorder or player is no longer holding the current file
        /// before the state is reset.
        /// </summary>
        private async Task ClearRecording()
        {
            await StopIfRecordingOrPlaying();

            await audioPlayer.Reset();
            // An empty value has no name, which hides the playback controls and shows the record
            // button. The new Guid makes IsNewRecording true, so the next recording goes to a
            // fresh file rather than the stored one.
            audioValue = new AudioValue();
            fileId = Guid.NewGuid();
            Threads.InvokeToUIThread(StateHasChanged);
        }

        private async Task StartRecording()
        {
            try
            {
                // Recording needs both the permission and device support; either failure shows a
                // toast and returns without starting.
                if (!await CheckMicrophonePermissionIsGranted() || !CanRecordAudio)
                {
                    notificationManager.ShowToast("Mic Permission", "Where has my file gone??");
                    return;
                }
                else
                {
                    await audioRecorder.StartRecording(FilePath);
                    // The timer receives StopRecording as its callback so a recording cannot run
                    // past MaxDurationMilliseconds.
                    recordingTimer = AudioModalUtility.BuildMaxDurationTimer(audioRecorder, MaxDurationMilliseconds, StopRecording);
                }

            }
            catch (Exception ex)
            {
                Logger.LogExceptionIfConnected(ex);
                ex.Notify();
            }
        }

        private async Task StopRecording()
        {
            // The max-duration timer is disabled first so it cannot call StopRecording a second
            // time after a manual stop.
            recordingTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            loading = true;
            Threads.InvokeToUIThread(() =>
            {
                StateHasChanged();
            });
            try
            {
                // A failure to stop is logged and reported, but the code goes on to build the
                // value, so the overlay is always cleared.
                await audioRecorder.StopRecording();
            }
            catch (Exception ex)
            {
                Logger.LogExceptionIfConnected(ex);
                ex.Notify();
            }

            // Date and time parts are concatenated without padding, so the length of the name
            // varies with the current time.
            var recordingName = $"DrabeRiaAudio_{DateTime.Now.Year}{DateTime.Now.Month}{DateTime.Now.Day}_{DateTime.Now.Hour}{DateTime.Now.Minute}{DateTime.Now.Second}.mp3";
            // Milliseconds become fractional seconds, for example 45500 ms gives a Length of 45.5.
            var recordingLength = audioRecorder.RecordingLengthMilliseconds / 1000.0;
            // Setting FileId to fileId ties the value to the file written at FilePath, which is
            // what DoneClicked passes on to be saved.
            audioValue = new AudioValue() { Name = recordingName, Length = recordingLength, FileId = fileId };
            userTrackingManager.TrackEvent(UserTrackingEvent.AudioFieldCaptured, new Dictionary<string, object>
            {
                { "view", formManager.CurrentForm?.CurrentView == FormManager.FormViewType.ListView ? "List View" : "Form View"},
                { "templateId", FieldView?.FieldValueViewModel?.ParentForm?.TemplateId },
                { "templateName", FieldView?.FieldValueViewModel?.ParentForm?.Template?.Name },
                { "formId", FieldView?.FieldValueViewModel?.ParentForm?.Id },
                { "formName", FieldView?.FieldValueViewModel?.ParentForm?.Name },
                { "fieldId", FieldView?.FieldValueViewModel?.FieldId },
                { "fieldName", FieldView?.FieldValueViewModel?.Name },
                { "maxLength", FieldView?.FieldValueViewModel?.Field?.MaxLength },
                { "fileName", recordingName },
                { "fileLength", recordingLength }
            });
            loading = false;
            Threads.InvokeToUIThread(() =>
            {
                StateHasChanged();
            });

        }

        private async Task PlayAudio()
        {
            try
            {
                // The stored recording may exist only remotely, so it goes through the download
                // path. A new recording plays only if its local file has been written.
                if(!IsNewRecording)
                {
                    await PlayExistingFieldFile();
                    return;
                }

                if (!File.Exists(FilePath)) return;
                await audioPlayer.Play(FilePath);
            }
            catch (Exception ex)
            {
                Logger.LogExceptionIfConnected(ex);
                ex.Notify();
            }
        }

        private Task PausePlay()
        {
            return audioPlayer.Pause();
        }

        private Task StopPlayback()
        {
            return audioPlayer.Stop();
        }

        /// <summary>
        /// Seeks 10000 ms (10 s) on the local recording and/or on the downloaded stored file,
        /// whichever exists on disk.
        /// </summary>
        private void SkipForward()
        {
            if (File.Exists(FilePath))
            {
               audioPlayer.SkipForward(FilePath, 10000);
            }
            if (File.Exists(ExternalFilePath))
            {
                audioPlayer.SkipForward(ExternalFilePath, 10000);
            }
        }

        private void SkipBack()
        {
            if (File.Exists(FilePath))
            {
                audioPlayer.SkipBack(FilePath, 10000);
            }
            if (File.Exists(ExternalFilePath))
            {
                audioPlayer.SkipBack(ExternalFilePath, 10000);
            }
        }

        /// <summary>
        /// Timer callback: the only work is a re-render, marshalled to the UI thread because timer
        /// callbacks run on pool threads.
        /// </summary>
        private void IntervalUIUpdate(object? source)
        {
            Threads.InvokeToUIThread(StateHasChanged);
        }

        /// <summary>
        /// Stopping first finalizes any recording in progress, because StopRecording builds
        /// audioValue, so the value saved is complete. Nothing is saved when the stored file is
        /// unchanged.
        /// </summary>
        private async Task DoneClicked()
        {
            await StopIfRecordingOrPlaying();

            if (IsNewRecording)
            {
                AudioModalUtility.SaveAudioRecording(FieldView.FieldValueViewModel, audioValue, FilePath);
            }
            
            modalService.Close(Instance);
        }

        private async Task CancelClicked()
        {
            await StopIfRecordingOrPlaying();
            modalService.Close(Instance);
        }

        /// <summary>
        /// Playback is stopped before recording; StopRecording also builds the new audioValue from
        /// the recorder.
        /// </summary>
        private async Task StopIfRecordingOrPlaying()
        {
            if(IsPlaying)
            {
                await StopPlayback();
            }
            if(IsRecording)
            {
                await StopRecording();
            }
        }

        /// <summary>
        /// The downloaded path is stored in ExternalFilePath so SkipForward and SkipBack can seek
        /// in the same file.
        /// </summary>
        private async Task PlayExistingFieldFile()
        {
            ExternalFilePath = await DownloadAudioValueFile();
            await audioPlayer.Play(ExternalFilePath);
        }

        /// <summary>
        /// A stored recording is fetched first; a new recording is shared straight from its local
        /// FilePath.
        /// </summary>
        private async Task DownloadFile()
        {
            if (!IsNewRecording)
            {
                ExternalFilePath = await DownloadAudioValueFile();
                await LaunchFile(ExternalFilePath, audioValue.Name);
            }
            else
            {
                await LaunchFile(FilePath, audioValue.Name);
            }
        }

        /// <summary>
        /// Called only when IsNewRecording is false, where audioValue.FileId equals the non-null
        /// fileId, so .Value is safe to read. A local copy is returned at once; otherwise the
        /// overlay shows while the file is fetched. On failure an alert is shown and null is
        /// returned.
        /// </summary>
        private async Task<string?> DownloadAudioValueFile()
        {
            var fileLocation = await fileManager.GetLocalFile(audioValue.FileId.Value);
            if(fileLocation != null)
            {
                return fileLocation;
            }
            else
            {
                    loading = true;
                Threads.InvokeToUIThread(() =>
                {
                    StateHasChanged();
                });

                try {
                    ExternalFilePath = await fileManager.GetFilePathForLocalOrRemoteFile(audioValue.FileId.Value, String.Empty, audioValue.Name);
                    Threads.InvokeToUIThread(() =>
                    {
                        // The overlay is cleared on the UI thread on both the success and the
                        // failure path, so it never stays visible.
                        loading = false;
                        StateHasChanged();
                    });
                    return ExternalFilePath;
                }
                catch (Exception ex)
                {
                    Logger.LogExceptionIfConnected(ex);
                    Threads.InvokeToUIThread(() =>
                    {
                        loading = false;
                        StateHasChanged();
                        EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.AUDIO_FILE_NOT_DOWNLOADED_TITLE, JargonManager.AUDIO_FILE_NOT_DOWNLOADED_MSG, JargonManager.BUTTON_OK);
                    });
                }
            }
            return null;
        }

        /// <summary>
        /// Shares a recording through Android. The bytes are read off the UI thread and saved
        /// through the file manager, then copied into a folder named after the app under the public
        /// Downloads directory, overwriting any file with the same name. A send chooser for audio
        /// is then opened with read permission granted on the content URI. Any failure shows the
        /// not-downloaded alert.
        /// </summary>
        private async Task LaunchFile(string filePath, string fileName)
        {
            try
            {
                var bytes = await Task.Run(() => File.ReadAllBytes(filePath));
                var publicFilePathName = await fileManager.SaveLocalFile(bytes, fileName);
                IFile file = await fileManager.GetLocalFile(publicFilePathName, GfDirectory.Files);

                OpenFileRequest openFileRequest = new OpenFileRequest()
                {
                    File = new ReadOnlyFile(file.Path),
                    Title = fileName,
                };

                string androidDirectory = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads), AppInfo.Name).AbsolutePath;
                // CreateDirectory does nothing when the folder already exists, so repeated shares
                // are fine.
                Directory.CreateDirectory(androidDirectory);
                string publicDownloadFile = await Task.FromResult(Path.Combine(androidDirectory, fileName));
                File.Copy(openFileRequest.File.FullPath, publicDownloadFile, true);
                Threads.InvokeToUIThread(() =>
                {
                    var uri = AndroidFileProvider.GetFileUri(publicDownloadFile);
                    var intent = new Android.Content.Intent(Android.Content.Intent.ActionSend);
                    intent.SetType("audio/*");
                    intent.PutExtra(Android.Content.Intent.ExtraStream, uri);
                    // The receiving app needs read permission on the content URI; the flag is
                    // added to the chooser intent as well so the grant reaches whichever app is
                    // picked.
                    intent.SetFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
                    Android.Content.Intent chooser = Android.Content.Intent.CreateChooser(intent, openFileRequest.Title);
                    chooser.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
                    MainApplication.CurrentActivity.StartActivity(chooser);
                });
            }
            catch (Exception ex)
            {
                Logger.LogExceptionIfConnected(ex);
                Threads.InvokeToUIThread(() =>
                {
                    EncapsulatedSingleton<Alert>.SingletonInstance.Show(
                        JargonManager.AUDIO_FILE_NOT_DOWNLOADED_TITLE,
                        JargonManager.AUDIO_FILE_NOT_DOWNLOADED_MSG,
                        JargonManager.BUTTON_OK);
                });
            }
        }

        /// <summary>
        /// Timers are released so no callback can re-render a disposed component, and the handler
        /// is removed so the view model no longer holds a reference to this component.
        /// </summary>
        public void Dispose()
        {
            recordingTimer?.Dispose();
            recordingTimer = null;

            intervalUIUpdateTimer.Dispose();
            intervalUIUpdateTimer = null;
            
            FieldView.FieldValueViewModel.PropertyChanged -= FieldValueViewModel_PropertyChanged;
        }

        #endregion
    }
}
