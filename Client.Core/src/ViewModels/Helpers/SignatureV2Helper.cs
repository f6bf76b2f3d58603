/*
 * Hosts a signature pad that runs as JavaScript in a web view, and reads the finished signature
 * back as a stored PNG file. Setup chooses the starting signing mode, text and value from the
 * field's saved JSON, the user's saved signature or initials, or the current user's name. The page
 * starts the exchange by navigating to a "ready" URL, which ShouldStartLoad turns into a call to
 * Initialize. After that, each request goes through executeAndWait, which runs a script and then
 * waits for the page to navigate back with a URL naming the same method. The loaded flag, set only
 * after initialization, gates every public Set method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels.ControlFieldValues;
using DrabeRia.Common.Contracts.Shared.Types;
using Mobile.Common.Services;
using Newtonsoft.Json;
using File = Client.Core.DataAccessLayer.File;
using FieldType = DrabeRia.Common.Contracts.Shared.Types.FieldType;
using StringMap = System.Collections.Generic.Dictionary<string, string>;

namespace Client.Core.ViewModels.Helpers
{
    public class SignatureV2Helper
    {
        public SigningMethod SigningMethod { get; set; }
        public event EventHandler SelectFontModeChanged;
        public event EventHandler OnInitialized;
        public bool SelectFontMode { get; private set; }
        public string Text { get; private set; }
        public SignatureJson InitialValue { get; private set; }
        public bool ReadOnly { get; private set; }
        /// <summary>
        /// Signature and initials fields use fixed canvas sizes; any other field type takes its
        /// size from the width and height of the field's background crop rectangle, truncated to
        /// whole numbers.
        /// </summary>
        public int Width => fieldValue.Field.Type is FieldType.Signature ? 800 :
                                fieldValue.Field.Type is FieldType.eSignatureInitials ? 300 :
                                (int)fieldValue.Field.BackgroundCropDimensions.W;
        public int Height => fieldValue.Field.Type is FieldType.Signature ? 220 :
                                fieldValue.Field.Type is FieldType.eSignatureInitials ? 250 :
                                (int)fieldValue.Field.BackgroundCropDimensions.H;
        /// <summary>
        /// For a signature field this is 800 / 220 ≈ 3.64, and for an initials field it is 300 /
        /// 250 = 1.2.
        /// </summary>
        public float AspectRatio => (float)Width / (float)Height;
        /// <summary>
        /// Receives a method name and its raw string arguments; the Action&lt;string&gt;
        /// constructor turns these into script text through CreateMethodScript.
        /// </summary>
        private Action<string, List<string>> ExecuteJavascript;
        /// <summary>
        /// Stays false until Initialize has sent the page its initialize call, so Set calls made
        /// before that are silently dropped.
        /// </summary>
        private bool loaded;
        private FieldValueViewModel fieldValue;

        public class ShouldStartLoadEventArgs
        {
            public string Method { get; set; }
            public string Value { get; set; }
        }

        public delegate void ShouldStartLoadEventHandler(ShouldStartLoadEventArgs args);
        /// <summary>
        /// Only executeAndWait subscribes to this event; it is raised from the default branch of
        /// ShouldStartLoad with the method name and the value the page sent back.
        /// </summary>
        private event ShouldStartLoadEventHandler shouldStartLoadEvent;

        public SignatureV2Helper(Action<string, List<string>> executeJavascript, FieldValueViewModel fieldValue)
        {
            Setup(executeJavascript, fieldValue);
        }

        /// <summary>
        /// Adapts a host that can only evaluate a whole script string, so every call becomes text
        /// such as clearDrawing() or setText("abc").
        /// </summary>
        public SignatureV2Helper(Action<string> evaluateJavascript, FieldValueViewModel fieldValue)
        {
            Setup((methodName, parameters) => evaluateJavascript(CreateMethodScript(methodName, parameters)), fieldValue);
        }

        private void Setup(Action<string, List<string>> executeJavascript, FieldValueViewModel fieldValue)
        {
            ExecuteJavascript = executeJavascript;
            this.fieldValue = fieldValue;
            if (fieldValue.Field.Type == FieldType.eSignature)
            {
                // The stored value is parsed only when it looks like a JSON object; an empty value
                // or any other text leaves initialValue null, so no text is prefilled.
                var initialValue = !string.IsNullOrEmpty(fieldValue.Value) && fieldValue.Value.StartsWith("{") 
                    ? JsonConvert.DeserializeObject<SignatureJson>(fieldValue.Value) 
                    : null;
                // A field signing method of 2 follows the stored value: Type when it has text,
                // otherwise Draw. A value of 1 forces Type, and any other value gives Draw.
                if (fieldValue.Field.SigningMethod == 2)
                    SigningMethod = initialValue != null && !string.IsNullOrEmpty(initialValue.Text) 
                        ? SigningMethod.Type 
                        : SigningMethod.Draw;
                else SigningMethod = fieldValue.Field.SigningMethod == 1 ? SigningMethod.Type : SigningMethod.Draw;

                Text = initialValue?.Text;
                InitialValue = initialValue;
            }
            else if (fieldValue.Field.Type is FieldType.Signature)
            {
                // A signature field reuses the user's saved signature and locks the pad through
                // ReadOnly; the saved stroke data is itself a JSON string of pad lines.
                var user = Services.Get<IUserSettingsService>().GetUserSettings();
                if (user?.SavedSignatures?.Signature != null)
                {
                    SigningMethod = (SigningMethod)user.SavedSignatures.Signature.SigningMethod;
                    Text = user.SavedSignatures.Signature.Text;
                    InitialValue = new SignatureJson
                    {
                        Data = !string.IsNullOrEmpty(user.SavedSignatures.Signature.Data) ? JsonConvert.DeserializeObject<SignaturePadLine[]>(user.SavedSignatures.Signature.Data) : null,
                        Font = user.SavedSignatures.Signature.Font,
                        Text = user.SavedSignatures.Signature.Text,
                        FileId = user.SavedSignatures.Signature.Files.First().FileId
                    };
                    ReadOnly = true;
                }
                else
                {
                    // With nothing saved, the pad starts in Type mode showing the user's full
                    // name; if there is no current user, Text becomes a single space.
                    SigningMethod = SigningMethod.Type;
                    var currentUser = Services.Get<CredentialStore>().CurrentUser;
                    Text = currentUser?.FirstName + " " + currentUser?.LastName;
                    InitialValue = new SignatureJson { Text = Text };
                }
            }
            else if (fieldValue.Field.Type is FieldType.eSignatureInitials)
            {
                var user = Services.Get<IUserSettingsService>().GetUserSettings();
                if (user?.SavedSignatures?.Initials != null)
                {
                    SigningMethod = (SigningMethod)user.SavedSignatures.Initials.SigningMethod;
                    Text = user.SavedSignatures.Initials.Text;
                    InitialValue = new SignatureJson
                    {
                        Data = !string.IsNullOrEmpty(user.SavedSignatures.Initials.Data) ? JsonConvert.DeserializeObject<SignaturePadLine[]>(user.SavedSignatures.Initials.Data) : null,
                        Font = user.SavedSignatures.Initials.Font,
                        Text = user.SavedSignatures.Initials.Text,
                        FileId = user.SavedSignatures.Initials.Files.First().FileId
                    };
                    ReadOnly = true;
                }
                else
                {
                    SigningMethod = SigningMethod.Type;
                    var currentUser = Services.Get<CredentialStore>().CurrentUser;
                    // Builds initials from the first character of each name, so a first name
                    // starting with J and a last name starting with D give "JD".
                    Text = currentUser?.FirstName?.FirstOrDefault().ToString() + string.Empty + currentUser?.LastName?.FirstOrDefault().ToString();
                    InitialValue = new SignatureJson { Text = Text };
                }
            }
        }

        /// <summary>
        /// Builds a call such as setText("a \"b\""). Each parameter is written as a double-quoted
        /// JSON string literal; with no parameters the call is methodName().
        /// </summary>
        private string CreateMethodScript(string methodName, List<string> parameters)
        {
            var parametersString = "";
            if (parameters.Count > 0)
                for (var i = 0; i < parameters.Count; i++)
                {
                    if (i > 0)
                        parametersString += ", ";
                    parametersString += JsonConvert.SerializeObject(parameters[i]);
                }
            var retval = $"{methodName}({parametersString})";

            return retval;
        }

        /// <summary>
        /// Sends the page its setup in a single initialize call and then marks the helper as
        /// loaded, so it must run only after the page reports "ready".
        /// </summary>
        private async Task Initialize()
        {
            string base64Clipping = null;
            string color;
            bool showLine;
            // Signature and initials fields always draw in black with a baseline shown; other
            // fields use the field's color, or black if none is set, and a background clipping.
            if (fieldValue.Field.Type == FieldType.Signature || fieldValue.Field.Type == FieldType.eSignatureInitials)
            {
                color = "#000000";
                showLine = true;
            }
            else
            {
                color = string.IsNullOrEmpty(fieldValue.Field.Color) ? "#000000" : fieldValue.Field.Color;
                showLine = false;
                var filemanager = Services.Get<FileManager>();
                var deviceManager = Services.Get<DeviceManager>();
                base64Clipping = await filemanager.getSignatureClipping(fieldValue.ParentForm, fieldValue.Field);
                if (!string.IsNullOrEmpty(base64Clipping))
                {
                    // On Android or under MAUI the clipping string is read as a file name and
                    // inlined as a PNG data URI; on other platforms it is passed on unchanged.
                    if (deviceManager.Platform == Platform.Android || deviceManager.IsMAUI)
                        base64Clipping = $"data:image/png;base64,{Convert.ToBase64String(await filemanager.GetFileBytes(base64Clipping, GfDirectory.Files))}";
                }
            }
            // The page reads these eight strings by position, so their order must match its
            // initialize function; missing values are sent as empty strings.
            await executeAndWait("initialize", new List<string>
            {
                Width.ToString(),
                Height.ToString(),
                color,
                string.IsNullOrEmpty(base64Clipping) ? "" : base64Clipping,
                InitialValue == null ? "" : JsonConvert.SerializeObject(InitialValue),
                ((int)SigningMethod).ToString(),
                showLine ? "true" : "false",
                ReadOnly ? "true" : "false"
            });
            // This is set even if the initialize call timed out, because executeAndWait returns
            // null then instead of throwing.
            loaded = true;
            Threads.InvokeToUIThread(() =>
            {
                OnInitialized?.Invoke(this, new EventArgs());
            });
        }

        public static string GetHtml()
        {
            return SharedResources.ResourceLoader.GetSignatureHtml();
        }

        /// <summary>
        /// Runs a page method and returns the value the page sends back, URL-unescaped, or null if
        /// nothing arrives within two seconds.
        /// </summary>
        private async Task<string> executeAndWait(string method, List<string> parameters)
        {
            var tcs = new TaskCompletionSource<string>();
            ShouldStartLoadEventHandler handler = null;
            // The handler removes itself after the first callback whose method name matches, so
            // later callbacks for that name cannot complete a task that has already finished.
            handler = args =>
            {
                if (args.Method == method)
                {
                    shouldStartLoadEvent -= handler;
                    tcs.TrySetResult(Uri.UnescapeDataString(args.Value));
                }
            };
            shouldStartLoadEvent += handler;
            // Script calls must run on the UI thread, while the wait below stays on the caller's
            // thread.
            Threads.InvokeToUIThread(() =>
            {
                ExecuteJavascript(method, parameters);
            });

            // On timeout the handler is removed so a late reply is ignored, and the task is
            // cancelled before null is returned.
            if (await Task.WhenAny(tcs.Task, Task.Delay(2000)) != tcs.Task)
            {
                shouldStartLoadEvent -= handler;
                tcs.TrySetCanceled();
                return null;
            }
            return tcs.Task.Result;
        }
        private async Task<bool> HasChanged()
        {
            // The page is expected to answer "true" or "false".
            return bool.Parse(await executeAndWait("hasChanged", new List<string>()));
        }
        private async Task<SignatureJson> GetSignatureValue()
        {
            SignatureJson retval = null;
            try
            {
                // The reply is a JSON object with a data URI for the rendered image plus the text,
                // stroke data and font that made it.
                var giggy = await executeAndWait("getValue", new List<string>());
                if (!string.IsNullOrEmpty(giggy))
                {
                    var value = JsonConvert.DeserializeAnonymousType(giggy, new {
                        DataUri = "",
                        Text = "",
                        Data = new SignaturePadLine[] { },
                        Font = "" });
                    File file = null;
                    if (!string.IsNullOrEmpty(value.DataUri))
                    {
                        // For a data URI such as data:image/png;base64,AAAA the data group
                        // captures AAAA, everything after the first comma, which is then decoded
                        // to the image bytes.
                        var data = Convert.FromBase64String(Regex.Match(value.DataUri, @"data:image/(?<type>.+?),(?<data>.+)").Groups["data"].Value);

                        // Each call writes a new file under a fresh GUID name and records it in
                        // the database against the parent form with a png content type.
                        var fileName = $"{Guid.NewGuid()}.png";
                        await Services.Get<FileManager>().SaveLocalFile(data, fileName, GfDirectory.Files);

                        if (fileName == null)
                        {
                            Logger.Log(LogLevel.Error, $"Trying to save a null file: Client.Core.ViewModels.Helpers.SignatureV2Helper: GetValue()");
                        }
                        else
                        {
                            file = Services.Get<DataLayer.Database>().SaveFile(fileName, fieldValue.ParentForm.Id.ToString(),
                                null, new StringMap() { { "ContentType", "png" } }, null);
                        }
                    }
                    // A result is built only when an image file was stored, so an empty reply, a
                    // reply with no data URI or any exception all lead to null.
                    if (file != null)
                    {
                        retval = new SignatureJson
                        {
                            Text = value.Text,
                            Font = value.Font,
                            Data = value.Data,
                            FileId = Guid.Parse(file.Id)
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("error in SignatureV2Helper.GetValue", ex);
            }
            return retval;
        }

        /// <summary>
        /// Commits the pad's result to the field; the method returns once the signature is known,
        /// before the worker-thread work below finishes.
        /// </summary>
        public async Task FinishESign()
        {
            var hasChanged = await HasChanged();
            // If the page reports no change, the initial value is reused as it is, so its existing
            // FileId is kept and no new file is stored.
            var signature = hasChanged ? await GetSignatureValue() : InitialValue;
            // The field update, tracking and saving of a new signature all run on a worker thread,
            // in that order.
            Threads.InvokeToWorkerThread(async () => 
            {
                await fieldValue.SetESignValue(signature == null 
                    ? null 
                    : new ESignJson 
                    { 
                        FileId = signature.FileId, 
                        SignedBy = Services.Get<CredentialStore>().CurrentUser.Id 
                    });

                // The filled event is logged for signature and initials fields even when the
                // signature is null or unchanged.
                if (fieldValue.Field.Type is FieldType.Signature or FieldType.eSignatureInitials)
                {
                    TrackEvent(UserTrackingEvent.ESignFieldFilled, new Dictionary<string, object>
                    {
                        { "type", fieldValue.Field.Type is FieldType.Signature ? "Signature" : "Initials" },
                        { "modalShown", true },
                        { "view", Services.Get<FormManager>().CurrentForm.CurrentView == FormManager.FormViewType.ListView ? "List View" : "Form View" },
                        { "templateId", fieldValue.ParentForm.TemplateId },
                        { "templateName", fieldValue.ParentForm.Template.Name },
                        { "formId", fieldValue.ParentForm.Id },
                        { "formName", fieldValue.ParentForm.Name },
                        { "fieldId", fieldValue.FieldId },
                        { "fieldName", fieldValue.Name },
                        { "isPublicForm", false },
                        { "isMobile", true }
                    });
                }

                // Only a changed and successfully stored signature becomes the user's saved
                // signature or initials, recorded with the current signing mode and canvas width.
                if (hasChanged && signature != null)
                {
                    var savedSignature = new SavedSignature
                    {
                        Data = signature.Data != null ? JsonConvert.SerializeObject(signature.Data) : null,
                        SigningMethod = (int)SigningMethod,
                        Font = signature.Font,
                        Text = signature.Text,
                        Files = new List<SavedSignatureFile>
                        {
                            new SavedSignatureFile
                            {
                                FileId = signature.FileId,
                                Width = Width
                            }
                        }
                    };
                    if (fieldValue.Field.Type is FieldType.Signature)
                        Services.Get<IUserSettingsService>().SaveNewSignature(savedSignature);
                    else if (fieldValue.Field.Type is FieldType.eSignatureInitials)
                        Services.Get<IUserSettingsService>().SaveNewInitials(savedSignature);

                    // to avoid duplication, the legacy E-Sign signature/initial field doesn't have tracking here
                    if (fieldValue.Field.Type is FieldType.Signature or FieldType.eSignatureInitials)
                    {
                        var trackingEvent = fieldValue.Field.Type is FieldType.Signature ? UserTrackingEvent.ESignSignatureSaved : UserTrackingEvent.ESignInitialsSaved;
                        TrackEvent(trackingEvent, new Dictionary<string, object>
                        {
                            { "saveLocation", "Form Editor" },
                            { "signatureType", Enum.GetName(typeof(SigningMethod), SigningMethod) },
                            { "firstSavedSignature", !ReadOnly },
                            { "isMobile", true }
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Returns JSON representation of the value.
        /// </summary>
        public async Task<string> GetValue()
        {
            // Calling this renders and stores a new PNG each time; when no image comes back the
            // result is an empty string.
            var value = await GetSignatureValue();
            if (value != null)
                return JsonConvert.SerializeObject(value);
            return "";
        }

        public void SetSigningMethod(SigningMethod signingMethod)
        {
            // Before the page is initialized the requested mode is ignored and the SigningMethod
            // property keeps its old value.
            if (loaded)
            {
                SigningMethod = signingMethod;
                Threads.InvokeToUIThread(() =>
                {
                    ExecuteJavascript("setSigningMethod", new List<string>
                    {
                        ((int)signingMethod).ToString()
                    });
                });
            }
        }

        public void SetText(string text)
        {
            if (loaded)
            {
                Threads.InvokeToUIThread(() =>
                {
                    ExecuteJavascript("setText", new List<string> { text});
                });
                // Text is updated right away, before the posted script has necessarily run on the
                // UI thread.
                Text = text;
            }
        }

        public void ClearDrawing()
        {
            if (loaded)
            {
                Threads.InvokeToUIThread(() =>
                {
                    ExecuteJavascript("clearDrawing", new List<string> {});
                });
            }
        }

        public void SetSelectFontMode(bool selectFontMode)
        {
            if (loaded)
            {
                Threads.InvokeToUIThread(() =>
                {
                    ExecuteJavascript("setSelectFontMode", new List<string>
                    {
                        selectFontMode.ToString().ToLower()
                    });
                });
                // The property is updated first and the change event is posted to the UI thread
                // after the script call is queued.
                SelectFontMode = selectFontMode;
                Threads.InvokeToUIThread(() =>
                {
                    SelectFontModeChanged?.Invoke(this, new EventArgs());
                });
            }
        }

        /// <summary>
        /// Returns false to cancel page navigations that carry messages from the pad, and true to
        /// let any other URL load.
        /// </summary>
        public bool ShouldStartLoad(string url)
        {
            if (url.StartsWith("https://app.example/") || url.StartsWith("https://www.app.example/"))
            {
                // The skipped lengths match the two prefixes, 24 characters with www and 20
                // without, so the method name is what follows the prefix, up to any question mark.
                var prefixLength = url.StartsWith("https://www.app.example/") ? 24 : 20;
                var parameters = url.Remove(0, prefixLength).Split(new string[] { "?" }, StringSplitOptions.RemoveEmptyEntries);
                var method = parameters[0];
                switch (method)
                {
                    case "onSelectFontModeChanged":
                        // A query such as selectFontMode=true&x=1 becomes a dictionary of names to
                        // values, and only selectFontMode is read from it.
                        var dictionary = parameters[1].Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries)
                            .ToDictionary(x => x.Split(new string[] { "=" }, StringSplitOptions.None)[0], x => x.Split(new string[] { "=" }, StringSplitOptions.None)[1]);
                        SelectFontMode = bool.Parse(dictionary["selectFontMode"]);
                        // Unlike SetSelectFontMode, this raises the event on whichever thread
                        // called ShouldStartLoad.
                        SelectFontModeChanged?.Invoke(this, new EventArgs());
                        break;
                    case "ready":
                        // Initialization is moved to a worker thread because it waits for the
                        // page's replies, which arrive through later calls to this same method.
                        Threads.InvokeToWorkerThread(async () => 
                        {
                            await Initialize();
                        });
                        break;
                    default:
                        // The value is everything after the first ampersand in the whole URL; if
                        // the URL has none, IndexOf gives -1 and the whole URL is passed on.
                        var value = url.Substring(url.IndexOf("&", StringComparison.Ordinal) + 1);
                        shouldStartLoadEvent?.Invoke(new ShouldStartLoadEventArgs { Method = method, Value = value });
                        break;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Virtual so that a subclass can send tracking somewhere other than the registered
        /// UserTrackingManager.
        /// </summary>
        public virtual void TrackEvent(UserTrackingEvent signatureEvent, Dictionary<string, object> properties = null)
        {
            Services.Get<UserTrackingManager>().TrackEvent(signatureEvent, properties);
        }
    }
}
