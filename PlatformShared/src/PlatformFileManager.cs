/*
 * Lets the user pick a file or a photo with the Xamarin.Essentials pickers and returns its name
 * and full contents as a FileFromPicker. The pick runs in a delegate on the UI thread. That
 * delegate hands its result out by assigning the captured local fileFromPicker, which the method
 * returns after Threads.WaitOnUIThread.
 */
using System;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using Client.Core.BusinessLayer;
using Xamarin.Essentials;
using System.IO;

namespace PlatformShared
{
    public abstract class PlatformFileManager : FileManager
    {
        public override async System.Threading.Tasks.Task<FileFromPicker> GetFileFromPlatformFilePicker(FilePickerType filePickerType)
        {
            FileFromPicker fileFromPicker = null;
            Threads.WaitOnUIThread(async () =>
            {
                try
                {
                   // Any picker type other than File falls back to the photo picker.
                   var result = filePickerType switch
                    {
                        FilePickerType.File => await FilePicker.PickAsync(),
                        _ => await MediaPicker.PickPhotoAsync()
                    };

                    // A cancelled pick gives a null result. That, and any exception caught below,
                    // leaves fileFromPicker null.
                    if (result != null)
                    {
                        // Blocks on the Result of OpenReadAsync, then copies the whole stream into
                        // memory, so the entire file is held as one byte array.
                        using (var stream = result.OpenReadAsync().Result)
                        {
                            using (var memoryStream = new MemoryStream())
                            {
                                stream.CopyTo(memoryStream);
                                var buffer = memoryStream.ToArray();

                                fileFromPicker = new FileFromPicker(result.FileName, buffer);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }, int.MaxValue);

            return fileFromPicker;
        }
    }
}
