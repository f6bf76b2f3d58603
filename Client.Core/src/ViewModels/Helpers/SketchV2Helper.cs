/*
 * Links a sketch editor that runs as JavaScript in a web view to a form field value. Outgoing
 * calls go through the ExecuteJavascript delegate on the UI thread. Replies arrive as JSON strings
 * in MessageFromWebView, which handles the ready, option-change and prompt messages itself and
 * passes any other message to a private event that executeAndWait listens on. On ready, Initialize
 * sends the size, alignment and stored value, then the background clipping and any saved sketch
 * image. Until the initialize call has returned or timed out, SetTool, SetColor and SetSize do
 * nothing, and Resize only records the size. GetValue reads the page's value, saves the drawing as
 * a PNG file and returns a SketchValue as JSON.
 */
using Client.Core.Helpers;
using static Client.Core.Helpers.Colors;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels.ControlFieldValues;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Client.Core.DataLayer;
using Client.Core.DataAccessLayer;

namespace Client.Core.ViewModels.Helpers
{
	public class SketchV2Helper
	{
		/// <summary>
		/// Takes a JavaScript method name and its string arguments. Every call here is marshalled
		/// to the UI thread.
		/// </summary>
		private Action<string, List<string>> ExecuteJavascript;
		/// <summary>
		/// Set once Initialize's initialize call completes, even if that call timed out.
		/// </summary>
		private bool loaded = false;
		public event EventHandler OnInitialized;
		public event EventHandler OnEditVisibleChanged;
		public event EventHandler OnUndoAvailableChanged;
		public event EventHandler OnRedoAvailableChanged;
		public event EventHandler OnObjectSelectedChanged;
		public bool EditVisible { get; set; } = false;
		public int SketchWidth { get; set; }
		public int SketchHeight { get; set; }
		public int FieldWidth { get { return fieldValue.Field.BackgroundCropDimensions.W.Value; } }
		public int FieldHeight { get { return fieldValue.Field.BackgroundCropDimensions.H.Value; } }
		public Rgba SelectedColor { get; set; } = new Rgba(0, 0, 0, 1);
		public int SelectedSize { get; set; } = 4;
		public SketchTool SelectedTool { get; set; } = SketchTool.FREEDRAW;
		/// <summary>
		/// Keeps the last tool other than NONE, so it still shows the previous tool after
		/// SetTool(NONE).
		/// </summary>
		public SketchTool PickerTool { get; private set; } = SketchTool.FREEDRAW;
		/// <summary>
		/// Uses float division, so an 800 by 600 crop gives about 1.33 instead of the integer 1.
		/// </summary>
		public float AspectRatio { get { return (float)FieldWidth / (float)FieldHeight; } }
		public bool HasSketchImage { get; private set; } = false;
		public bool UndoAvailable { get; private set; } = false;
		public bool RedoAvailable { get; private set; } = false;
		public bool ObjectSelected { get; private set; } = false;
		FieldValueViewModel fieldValue;
		/// <summary>
		/// Receives the prompt text and a callback taking (accepted, new text). It is used for the
		/// showPrompt message.
		/// </summary>
		Action<string, Action<bool, string>> showTextPrompt;
		public class ShouldStartLoadEventArgs
		{
			public string Method { get; set; }
			public Dictionary<string, string> Data { get; set; }
		}
		public delegate void ShouldStartLoadEventHandler(ShouldStartLoadEventArgs args);
		/// <summary>
		/// Raised for every message name that MessageFromWebView does not handle itself; each
		/// executeAndWait adds a handler only for its own call.
		/// </summary>
		private event ShouldStartLoadEventHandler shouldStartLoadEvent;

		public SketchV2Helper(Action<string, List<string>> executeJavascript, FieldValueViewModel fieldValue, Action<string, Action<bool, string>> showTextPrompt)
		{
			this.ExecuteJavascript = executeJavascript;
			this.fieldValue = fieldValue;
			this.showTextPrompt = showTextPrompt;
		}

		/// <summary>
		/// The initialize call is awaited first, so the page has its size and value before the
		/// background and sketch image are sent.
		/// </summary>
		private async Task Initialize()
		{
			await executeAndWait("initialize", new List<string> { SketchWidth.ToString(), SketchHeight.ToString(), fieldValue.Field.Align, fieldValue.Value });
			loaded = true;

			FileManager fileManager = Services.Get<FileManager>();
			DeviceManager deviceManager = Services.Get<DeviceManager>();
			var backgroundImage = await fileManager.GetFieldBackgroundClipping(fieldValue.ParentForm.Template, fieldValue.Field);
			if (backgroundImage != null)
			{
				byte[] currentImage = await fileManager.GetFileBytes(backgroundImage.Location, GfDirectory.Files);
				string backgroundDataUrl = "data:image/png;base64," + Convert.ToBase64String(currentImage);
				// The clipping is drawn at the origin at its own size, sent as a base64 data URL.
				execute("setBackgroundImage", new List<string> { "0", "0", backgroundImage.Width.ToString(), backgroundImage.Height.ToString(), backgroundDataUrl });
			}
			var sketchValue = fieldValue.GetSketchValue();
			// Only a stored attachment file is drawn. Without one, the page keeps just the value
			// passed to initialize.
			if (sketchValue != null)
			{
				var sketchFilePaths = await FieldValueViewModel.GetSketchFilePaths(sketchValue);
				if (sketchFilePaths.AttachmentFile != null)
				{
					await SetSketchImage(sketchFilePaths.AttachmentFile);
				}
			}
			Threads.InvokeToUIThread(() => { OnInitialized?.Invoke(this, new EventArgs()); });
		}

		/// <summary>
		/// Fire and forget: no reply is awaited.
		/// </summary>
		private void execute(string method, List<string> parameters)
		{
			Threads.InvokeToUIThread(() => { ExecuteJavascript(method, parameters); });
		}

		/// <summary>
		/// The handler is added before the script runs, so a fast reply is not missed. It matches
		/// on method name and removes itself when a reply comes. Without a reply within 2000 ms it
		/// is removed and null is returned.
		/// </summary>
		private async Task<Dictionary<string,string>> executeAndWait(string method, List<string> parameters)
		{
			var tcs = new TaskCompletionSource<Dictionary<string, string>>();

			ShouldStartLoadEventHandler handler = null;
			handler = delegate (ShouldStartLoadEventArgs args)
			{
				if (args.Method == method)
				{
					shouldStartLoadEvent -= handler;
					tcs.TrySetResult(args.Data);
				}
			};
			shouldStartLoadEvent += handler;
			Threads.InvokeToUIThread(() => { ExecuteJavascript(method, parameters); });
			var timeoutTask = Task.Delay(2000);
			if (await Task.WhenAny(tcs.Task, timeoutTask) != tcs.Task)
			{
				shouldStartLoadEvent -= handler;
				tcs.TrySetCanceled();
				return null;
			}

			// The task has already completed here, so Result does not block.
			return tcs.Task.Result;
		}

		/// <summary>
		/// The page receives the enum's integer, so TEXT is sent as "8". Reordering SketchTool
		/// changes what the page receives.
		/// </summary>
		public void SetTool(SketchTool mode)
		{
			if (loaded)
			{
				SelectedTool = mode;
				if (mode != SketchTool.NONE)
				{
					PickerTool = mode;
				}
				Threads.InvokeToUIThread(() => { ExecuteJavascript("setTool", new List<string> { ((int)mode).ToString() }); });
			}
		}
		public void SetColor(Rgba color)
		{
			if (loaded)
			{
				SelectedColor = color;
				Threads.InvokeToUIThread(() => {
					// Colour and opacity are sent as two calls in one UI dispatch because the
					// six-digit hex leaves out alpha.
					ExecuteJavascript("setColor", new List<string> { "#" + Colors.RGBATo6DigitHex(color) });
					ExecuteJavascript("setOpacity", new List<string> { Colors.GetOpacity(color).ToString() });
				});
			}
		}
		public void SetSize(int size)
		{
			if (loaded)
			{
				SelectedSize = size;
				Threads.InvokeToUIThread(() => { ExecuteJavascript("setSize", new List<string> { size.ToString() }); });
			}
		}
        /// <summary>
        /// A null file sends a null id and an empty image string. Errors are logged and not
        /// rethrown, so Initialize still goes on to raise OnInitialized.
        /// </summary>
        public async Task SetSketchImage(Client.Core.DataAccessLayer.File file)
        {
            try
            {
                string drawingImage = "";
                if (file != null)
                {
                    var bytes = await Client.Core.Helpers.Services.Get<FileManager>().GetFileBytes(
                        file.Location,
                        GfDirectory.Files);
                    drawingImage = "data:image/png;base64," + Convert.ToBase64String(bytes);
                }

                execute("setSketchImage",
                    new List<string>
                    {
                        file?.Id,
                        drawingImage
                    });
            }
            catch (Exception ex)
            {
                Client.Core.ServiceAccessLayer.Logger.LogException(ex);
            }
        }

		public void OpenTextPromptForCurrentSelection()
		{
			// These forwarding commands take no arguments and do not check loaded.
			Threads.InvokeToUIThread(() => { ExecuteJavascript("openTextPromptForCurrentSelection", new List<string>() ); }); 
		}
		public void DeleteSelectedObject()
		{
			Threads.InvokeToUIThread(() => { ExecuteJavascript("deleteSelectedObject", new List<string>()); });
		}
		public void DeleteAllObjects()
		{
			Threads.InvokeToUIThread(() => { ExecuteJavascript("deleteAllObjects", new List<string>()); });
		}
		public void BringForward()
		{
			Threads.InvokeToUIThread(() => { ExecuteJavascript("bringForward", new List<string>()); });
		}
		public void SendBackward()
		{
			Threads.InvokeToUIThread(() => { ExecuteJavascript("sendBackward", new List<string>()); });
		}
		public void Undo()
		{
			Threads.InvokeToUIThread(() => { ExecuteJavascript("undo", new List<string>()); });
		}
		public void Redo()
		{
			Threads.InvokeToUIThread(() => { ExecuteJavascript("redo", new List<string>()); });
		}
		/// <summary>
		/// The size is recorded even before loading, so the later initialize call uses the latest
		/// size.
		/// </summary>
		public void Resize(int width, int height)
		{
			SketchWidth = width;
			SketchHeight = height;
			if (loaded)
			{
				execute("resize", new List<string> { width.ToString(), height.ToString() });
			}
		}
	
		public async Task<string> GetValue()
		{
			string retval = "";

			try
			{
				// On a timeout data is null, so the indexing below throws and reaches the catch. A
				// reply without DrawingImage or Value also throws, while FileId is optional.
				var data = await executeAndWait("retrieveValue", new List<string>());
				File drawAttachment = null;
				// The drawing is saved only when the page returns both an image and a non-blank
				// value.
				if (!string.IsNullOrEmpty(data["DrawingImage"]) && !string.IsNullOrWhiteSpace(data["Value"]))
				{
					// Keeps the text after the first comma that follows the media type, so
					// "data:image/png;base64,AAAA" gives "AAAA".
					string convertedValue = Regex.Match(data["DrawingImage"], @"data:image/(?<type>.+?),(?<data>.+)").Groups["data"].Value;
					byte[] file = Convert.FromBase64String(convertedValue);

					// Each call writes a new file under a fresh GUID name. Earlier drawings are
					// left in place.
					string filename = Guid.NewGuid().ToString() + ".png";
					await Services.Get<FileManager>().SaveLocalFile(file, filename, GfDirectory.Files);

					if (filename == null)
					{
						Logger.Log(LogLevel.Error, "Trying to save a null file: Client.Core.ViewModels.Helpers.SketchV2Helper: GetValue()");
					}
					else
					{
						Dictionary<string, string> extraData = new Dictionary<string, string> { { "ContentType", "png" } };
						// Links the file to the parent form. The returned File supplies the
						// AttachmentId and Id written into the result.
						drawAttachment = Services.Get<Database>().SaveFile(filename, fieldValue.ParentForm.Id.ToString(), null, extraData, null, "");
					}
				}

				File attachment = null;
				string fileId = data.ContainsKey("FileId") ? data["FileId"] : null;
				if (!string.IsNullOrEmpty(fileId))
				{
					attachment = Services.Get<Database>().GetFileById(fileId);
				}

				// The result is empty only when there is no value and no attachment. A blank value
				// with a known FileId still produces JSON, with a null drawing id.
				if (string.IsNullOrWhiteSpace(data["Value"]) && attachment == null)
				{
					retval = "";
				}
				else
				{
					retval = JsonConvert.SerializeObject(new SketchValue { Value = data["Value"], DrawAttachmentId = drawAttachment?.AttachmentId, DrawFileId = drawAttachment?.Id, AttachmentId = attachment?.AttachmentId, FileId = attachment?.Id, Version = 2 });
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("error in SketchV2Helper.GetValue", ex);
				// An error (such as no reply within the wait) is rethrown, so it is not taken for an
				// empty sketch and stored over the field's value.
				throw;
			}

			return retval;
		}

		public enum SketchTool
		{
			NONE,
			FREEDRAW,
			HIGHLIGHT,
			FILL,
			RECTANGLE,
			CIRCLE,
			LINE,
			ARROW,
			TEXT,
			TRIANGLE,
			MOVEBEHIND,
			MOVEFRONT
		}

		private class WebViewMessage
		{
			public string MethodName { get; set; }
			public Dictionary<string,string> Data { get; set; }
		}

		/// <summary>
		/// Expects JSON holding a MethodName and a Data dictionary, and always returns true.
		/// Initialize runs on a worker thread and is not awaited, so ready returns at once.
		/// </summary>
		public bool MessageFromWebView(string data)
		{
			WebViewMessage json = JsonConvert.DeserializeObject<WebViewMessage>(data);
			if (json.MethodName == "ready")
			{
				Threads.InvokeToWorkerThread(async () =>
				{
					await Initialize();
				});
			}
			else if (json.MethodName == "availableOptionsChanged")
			{
				string name = json.Data["name"];
				// Data must hold name and value. bool.Parse throws on anything other than true or
				// false. These events are raised on the calling thread.
				bool value = bool.Parse(json.Data["value"]);
				// Only textSelected is raised just on a change. The other flags raise their events
				// on every message, and containsImage raises none.
				if (name == "textSelected" && EditVisible != value) //avoid duplicate calls to OnEditVisibleChanged
				{
					EditVisible = value;
					OnEditVisibleChanged?.Invoke(this, new EventArgs());
				}
				else if (name == "undoAvailable")
				{
					UndoAvailable = value;
					OnUndoAvailableChanged?.Invoke(this, new EventArgs());
				}
				else if (name == "redoAvailable")
				{
					RedoAvailable = value;
					OnRedoAvailableChanged?.Invoke(this, new EventArgs());
				}
				else if (name == "containsImage")
				{
					HasSketchImage = value;
				}
				else if (name == "objectSelected")
				{
					ObjectSelected = value;
					OnObjectSelectedChanged?.Invoke(this, new EventArgs());
				}
		}
			else if (json.MethodName == "showPrompt")
		{
				string promptText = json.Data["text"];
				showTextPrompt(promptText, (bool result, string newText) =>
				{
					// The page gets "True" or "False" from bool.ToString, along with the edited
					// text.
					execute("showPromptDone", new List<string> { result.ToString(), newText });
				});
			}
			else
			{
				// Any other message is treated as a reply for executeAndWait, and a reply that
				// matches no pending call is dropped.
				shouldStartLoadEvent?.Invoke(new ShouldStartLoadEventArgs() { Method = json.MethodName, Data = json.Data });
			}

			return true;
		}
	}
}
