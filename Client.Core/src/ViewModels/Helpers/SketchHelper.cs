/*
 * Drives a sketch canvas hosted in a web view by calling named JavaScript functions and reading
 * the page's replies, which come back as navigation requests passed to ShouldStartLoad.
 * executeAndWait pairs each call with the reply that carries the same method name through a
 * private event, and gives up after two seconds. Drawing commands are ignored until loaded is set,
 * either by Initialize(SketchSize) or by SetLoaded. SetValue can store a value early, and that
 * value is pushed to the page once initialization completes. GetValue turns the page's reply into
 * a serialized SketchValue, saving the drawn image as a PNG file with a database record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Client.Core.DataAccessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.SharedResources;
using Client.Core.ViewModels.ControlFieldValues;
using Newtonsoft.Json;
using Base64 = System.Convert;
using WebUtility = System.Net.WebUtility;

namespace Client.Core.ViewModels.Helpers
{
	public class SketchHelper
	{
		public enum SketchMode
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

		/// <summary>
		/// Takes a function name and its string arguments; every call into the page goes through
		/// this delegate.
		/// </summary>
		private Action<string, IEnumerable<string>> ExecuteJavascript;

		public string SelectedColor = "#000000";
		public int SelectedSize = 4;
		public SketchMode SelectedMode = SketchMode.FREEDRAW;
		public File fileAttachment;
		private SketchValue value;
		private bool loaded;
		private string formId;
		private string backgroundImageDataUri;
		private string align;
		private FileManager fileManager;
		private SketchSize size;
		private Action<string, Action<string>> TextPrompt;
		private Action<Action> Confirm;

		/// <summary>
		/// Maps a stored file location to the path handed to the page; Initialize replaces a null
		/// delegate with one that returns the path unchanged.
		/// </summary>
		private Func<string, Task<string>> AdjustFilePath;
		private bool isAndroid;
		private bool isIOS;

		public SketchHelper(Action<string, IEnumerable<string>> ExecuteJavascript, string formId, string backgroundImageUrl, string align, Action<string, Action<string>> TextPrompt, Action<Action> Confirm, FileManager FileManager, DeviceManager deviceManager, Func<string, Task<string>> AdjustFilePath = null)
		{
			this.Initialize(ExecuteJavascript, formId, backgroundImageUrl, align, TextPrompt, Confirm, FileManager, AdjustFilePath, deviceManager);
		}

		/// <summary>
		/// Adapter for hosts that can only evaluate a script string: each parameter is JSON-quoted
		/// with single quotes and the results are comma-joined, so ("setStrokeColor", ["#ff0000"])
		/// becomes setStrokeColor('#ff0000').
		/// </summary>
		public SketchHelper(Action<string> EvaluateJavascript, string formId, string backgroundImageUrl, string align, Action<string, Action<string>> TextPrompt, Action<Action> Confirm, FileManager FileManager, DeviceManager deviceManager, Func<string, Task<string>> AdjustFilePath = null)
		{
			Action<string, IEnumerable<string>> EJ = (methodName, parameters) => EvaluateJavascript(methodName + "(" + string.Join(",", parameters.Select(p => JsonConvert.ToString(p, '\''))) + ")");
			this.Initialize(EJ, formId, backgroundImageUrl, align, TextPrompt, Confirm, FileManager, AdjustFilePath, deviceManager);
		}

		private void Initialize(Action<string, IEnumerable<string>> ExecuteJavascript, string formId, string backgroundImageUrl, string align, Action<string, Action<string>> TextPrompt, Action<Action> Confirm, FileManager FileManager, Func<string, Task<string>> AdjustFilePath, DeviceManager deviceManager)
		{
			this.AdjustFilePath = AdjustFilePath;
			if (this.AdjustFilePath == null)
			{
				this.AdjustFilePath = p => Task.FromResult(p);
			}

			this.ExecuteJavascript = ExecuteJavascript;
			this.TextPrompt = TextPrompt;
			this.Confirm = Confirm;
			this.fileManager = FileManager;
			this.formId = formId;
			this.backgroundImageDataUri = backgroundImageUrl;
			if (align != null)
			{
				// A null align is kept as null.
				this.align = align.ToLower();
			}

			// isAndroid decides how text typed into a prompt is escaped before it is sent back to
			// the page.
			this.isAndroid = deviceManager.Platform == Platform.Android;
			this.isIOS = deviceManager.Platform == Platform.iOS;
		}

		public static string GetHtml()
		{
			return ResourceLoader.GetSketchHtml();
		}

		public void Clear()
		{
			// Fire-and-forget: unlike executeAndWait, no reply is awaited.
			Threads.InvokeToUIThread(() => ExecuteJavascript("clear", new List<string>()));
		}

		public async Task ClearEverything()
		{
			this.fileAttachment = null;
			// An empty path is the same value SetAttachment sends for a null file.
			await executeAndWait("setAttachment", new List<string>() { "" });
		}

		public async Task SetAttachment(File file)
		{
			try
			{
				// The attachment is recorded before the path is adjusted, so it stays set even if
				// a later step throws and the error is only logged.
				this.fileAttachment = file;
				var fullFilePath = "";
				if (file != null)
				{
					fullFilePath = await this.AdjustFilePath(file.Location);
				}

				await executeAndWait("setAttachment", new List<string>() { fullFilePath });
			}
			catch (Exception ex)
			{
				Logger.LogException("error in SketchHelper.SetAttachment", ex);
			}
		}

		public async Task SetValue(SketchValue value)
		{
			try
			{
				this.value = value;
				// Before loading, the value is only stored; Initialize calls SetValue again with
				// it. A null value sends nothing to the page.
				if (loaded && value != null)
				{
					// The attachment referenced by the value replaces the current fileAttachment,
					// so a later GetValue reports that attachment.
					var files = await FieldValueViewModel.GetSketchFilePaths(this.value);
					this.fileAttachment = files.AttachmentFile;
					var attachmentFullPath = this.fileAttachment != null ? await this.AdjustFilePath(this.fileAttachment.Location) : "";
					await executeAndWait("setValue", new List<string>() { value.Value, attachmentFullPath });
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("error in SketchHelper.SetValue", ex);
			}
		}

		/// <summary>
		/// The handler is subscribed before the script runs so that a fast reply is not missed. It
		/// removes itself on the first reply with the same method name and percent-decodes that
		/// reply. Replies for other methods are ignored, and null is returned if no reply arrives
		/// within 2000 ms.
		/// </summary>
		private async Task<string> executeAndWait(string method, List<string> parameters)
		{
			var tcs = new TaskCompletionSource<string>();
			ShouldStartLoadEventHandler handler = null;
			handler = (args) =>
			{
				if (args.Method == method)
				{
					this.shouldStartLoadEvent -= handler;
					tcs.TrySetResult(Uri.UnescapeDataString(args.Value));
				}
			};
			this.shouldStartLoadEvent += handler;
			Threads.InvokeToUIThread(() => ExecuteJavascript(method, parameters));
			Task timeoutTask = Task.Delay(2000);
			if (await Task.WhenAny(tcs.Task, timeoutTask) != tcs.Task)
			{
				// Unsubscribing here keeps a late reply from reaching an abandoned completion
				// source.
				this.shouldStartLoadEvent -= handler;
				tcs.TrySetCanceled();
				return null;
			}

			return tcs.Task.Result;
		}

		public async Task<string> GetValue()
		{
			string retval = "";
			try
			{
				// The reply is JSON with Value and DataImage fields; a timeout returns null, which
				// leaves the result as "".
				var str = await executeAndWait("getValue", new List<string>());
				if (!string.IsNullOrEmpty(str))
				{
					var anonymousObject = new { Value = "", DataImage = "" };
					var sketchData = JsonConvert.DeserializeAnonymousType(str, anonymousObject);
					File drawAttachment = null;
					if (!string.IsNullOrEmpty(sketchData.DataImage))
					{
						// The text after the first comma that follows "data:image/" is decoded as
						// base64, e.g. "data:image/png;base64,AAAA" yields the group "AAAA".
						var bytes = Base64.FromBase64String(Regex.Match(sketchData.DataImage, "data:image/(?<type>.+?),(?<data>.+)").Groups["data"].Value);
						// A fresh GUID name is used for each save, so every call writes a new PNG
						// under the Files directory and a new database record tied to formId.
						string filename = Guid.NewGuid().ToString() + ".png";
						await fileManager.SaveLocalFile(bytes, filename, GfDirectory.Files);
						if (filename == null)
						{
							Logger.Log(LogLevel.Error, "Trying to save a null file: Client.Core.ViewModels.Helpers.SketchHelper: GetValue()");
						}
						else
						{
							var metaData = new Dictionary<string, string> { { "ContentType", "png" } };
							drawAttachment = Services.Get<Database>().SaveFile(filename, formId: formId, metadata: metaData);
						}
					}

					// Returns "" when there is neither Value text nor an attachment, even if a
					// drawn image was just saved.
					if (string.IsNullOrWhiteSpace(sketchData.Value) && this.fileAttachment == null)
					{
						retval = "";
					}
					else
					{
						retval = JsonConvert.SerializeObject(new SketchValue { Value = sketchData.Value, DrawAttachmentId = drawAttachment?.AttachmentId, DrawFileId = drawAttachment?.Id, AttachmentId = this.fileAttachment?.AttachmentId, FileId = this.fileAttachment?.Id, Version = 2 });
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("error in SketchHelper.GetValue", ex);
			}

			return retval;
		}

		/// <summary>
		/// Like the other setters, this is ignored while not loaded, so SelectedMode keeps its old
		/// value. The mode is sent as its enum ordinal, e.g. TEXT becomes "8".
		/// </summary>
		public void SetCurrentMode(SketchMode mode)
		{
			if (loaded)
			{
				this.SelectedMode = mode;
				Threads.InvokeToUIThread(() => ExecuteJavascript("setCurrentMode", new List<string>() { ((int)mode).ToString() }));
			}
		}

		public void SetStrokeColor(string color)
		{
			if (loaded)
			{
				this.SelectedColor = color;
				Threads.InvokeToUIThread(() => ExecuteJavascript("setStrokeColor", new List<string>() { color }));
			}
		}

		public void SetObjectScale(int size)
		{
			if (loaded)
			{
				this.SelectedSize = size;
				Threads.InvokeToUIThread(() => ExecuteJavascript("setObjectScale", new List<string>() { size.ToString() }));
			}
		}

		public void SetLoaded(bool loaded)
		{
			this.loaded = loaded;
		}

		/// <summary>
		/// Sends the actual width and height, the background image (or "") and align, then waits
		/// for the reply or the timeout. It marks the helper loaded either way and replays any
		/// value stored earlier.
		/// </summary>
		public async Task Initialize(SketchSize size)
		{
			this.size = size;
			await executeAndWait("initialize", new List<string>() { size.ActualWidth.ToString(), size.ActualHeight.ToString(), string.IsNullOrEmpty(this.backgroundImageDataUri) ? "" : this.backgroundImageDataUri, align });
			loaded = true;
			await SetValue(this.value);
		}

		/// <summary>
		/// The current text is URL-decoded and every "null" substring is removed before it is
		/// shown. On Android the user's answer has backslashes, single quotes and newlines escaped,
		/// e.g. it's becomes it\'s and then it%5C%27s after encoding. Spaces encoded as '+' are
		/// turned back into literal spaces. The third argument is "true" only on Android.
		/// </summary>
		private void textPrompt(string id, string currentText)
		{
			if (!string.IsNullOrEmpty(currentText))
			{
				currentText = WebUtility.UrlDecode(currentText);
				currentText = currentText.Replace("null", "");
			}

			this.TextPrompt(currentText, (newText) =>
			{
				string val = isAndroid ? (!string.IsNullOrEmpty(newText) ? newText.Replace("\\", "\\\\").Replace("'", "\\'").Replace(Environment.NewLine, "\\n") : string.Empty) : newText;
				var encodedText = WebUtility.UrlEncode(val).Replace("+", " ");
				Threads.InvokeToUIThread(() => ExecuteJavascript("invokeCallback", new List<string>() { id, encodedText, isAndroid ? "true" : "false" }));
			});
		}

		private void confirm(string id)
		{
			// The page's callback is invoked with just its id, and only if the host's Confirm runs
			// the supplied action.
			this.Confirm(() => Threads.InvokeToUIThread(() => ExecuteJavascript("invokeCallback", new List<string>() { id })));
		}

		private event ShouldStartLoadEventHandler shouldStartLoadEvent;

		public class ShouldStartLoadEventArgs
		{
			public string Method { get; set; }
			public string Value { get; set; }
		}

		public delegate void ShouldStartLoadEventHandler(ShouldStartLoadEventArgs args);

		/// <summary>
		/// Returns false for URLs under the page's message prefix, which are handled here, and true
		/// for any other URL. The path before '?' is the method name.
		/// </summary>
		public bool ShouldStartLoad(string url)
		{
			if (url.StartsWith("https://app.example/") || url.StartsWith("https://www.app.example/"))
			{
				// 20 and 24 are the lengths of the two accepted prefixes.
				var prefixLength = url.StartsWith("https://www.app.example/") ? 24 : 20;
				var parts = url.Remove(0, prefixLength).Split(new string[] { "?" }, StringSplitOptions.RemoveEmptyEntries);
				var method = parts[0];
				if (method == "TextPrompt" || method == "Confirm")
				{
					// TextPrompt and Confirm carry a query string of key=value pairs split on '&'
					// and '='; their id and currentText keys are looked up directly.
					var qs = parts[1].Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries).ToDictionary(x => x.Split(new string[] { "=" }, StringSplitOptions.None)[0], x => x.Split(new string[] { "=" }, StringSplitOptions.None)[1]);
					switch (method)
					{
						case "TextPrompt":
							this.textPrompt(qs["id"], qs["currentText"]);
							break;
						case "Confirm":
							this.confirm(qs["id"]);
							break;
						default:
							break;
					}
				}
				else
				{
					// For other methods the value is everything after the first '&', e.g.
					// "getValue?x&abc" gives "abc". With no '&', IndexOf returns -1 and the whole
					// URL becomes the value.
					var value = url.Substring(url.IndexOf("&", StringComparison.Ordinal) + 1);
					this.shouldStartLoadEvent?.Invoke(new ShouldStartLoadEventArgs() { Method = method, Value = value });
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Pointer calls run on the caller's thread, without the UI-thread marshalling the setters
		/// use.
		/// </summary>
		public void PointerPressed(PointF point)
		{
			if (this.loaded)
			{
				ExecuteJavascript("pointerPressed", new List<string>() { point.X.ToString(), point.Y.ToString() });
			}
		}

		public void PointerReleased(PointF point)
		{
			if (this.loaded)
			{
				ExecuteJavascript("pointerReleased", new List<string>() { point.X.ToString(), point.Y.ToString() });
			}
		}

		public void PointerMoved(PointF point)
		{
			if (this.loaded)
			{
				ExecuteJavascript("pointerMoved", new List<string>() { point.X.ToString(), point.Y.ToString() });
			}
		}

		public void BringForward()
		{
			if (this.loaded)
			{
				ExecuteJavascript("bringForward", new List<string>() { });
			}
		}

		public void SendBackwards()
		{
			if (this.loaded)
			{
				ExecuteJavascript("sendBackwards", new List<string>() { });
			}
		}

		/// <summary>
		/// Only ActualWidth and ActualHeight are sent to the page by Initialize.
		/// </summary>
		public class SketchSize
		{
			[Obsolete]
			public int ViewWidth { get; set; }

			[Obsolete]
			public int ViewHeight { get; set; }

			public int ActualWidth { get; set; }
			public int ActualHeight { get; set; }
		}
	}
}
