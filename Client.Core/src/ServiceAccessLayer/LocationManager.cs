using Client.Core.BusinessLayer;
using Client.Core.DataAccessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.WebServices;
using Mobile.Common;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Client.Core.ServiceAccessLayer
{
	/// <summary>
	/// Platform subclasses supply the location fix; this class builds the static map image and the
	/// JSON for GPS fields.
	/// </summary>
	public abstract class LocationManager
	{
		#region PublicMethods
		public enum GPSMapType
        {
			none = 0,
			roadmap = 1,
			hybrid = 2,
			terrain = 3
        }

		public abstract Task<Location> GetCurrentLocation(bool forceNew = false);

		public WebService WebService => Services.Get<WebService>();

		public Client.Core.DataLayer.Database Database => Services.Get<DataLayer.Database>();

		public async Task<File> GPSLoadMapImage(int w, int h, double latitude, double longitude, bool addDateStamp, string fontName, string color, int? fontSize, string formId, GPSMapType maptype = GPSMapType.roadmap, int zoomLevel = 16)
		{
			File ret = null;

			try
			{
				var apikey = "YOUR_GOOGLE_MAPS_API_KEY";

				var requestw = w;
				var requesth = h;

				var scale = 1;

				// Each side of the Static Maps size may be at most 640, so bigger requests use
				// scale 2 at half size. For example, 1600x900 becomes 800x450, then 640x450.
				if (w > 640 || h > 640)
				{
					scale = 2;

					w = w / 2;
					h = h / 2;

					if (w > 640 && w >= h)
					{
						w = 640;
					}

					else if (h > 640)
					{
						h = 640;
					}
				}


				//both x and y ban not be greater than 640 so they should scale based on ratio

				if (w == 640 && requestw >= requesth)
				{
					//scale h
					h = requesth * w / requestw;
				}
				else if (h == 640 && requesth > requestw)
				{
					w = requestw * h / requesth;
				}

				// Coordinates are formatted with the invariant culture so the decimal separator is
				// always a dot, whatever the device locale.
				var url = "https://maps.googleapis.com/maps/api/staticmap?zoom=" + zoomLevel + "&scale=" + scale + "&size=" + w + "x" + h +
				  "&maptype=" + maptype.ToString() + "&sensor=true&key=" + apikey +
				  "&markers=color:blue%7C" +
				  latitude.ToString(CultureInfo.InvariantCulture) + "," + longitude.ToString(CultureInfo.InvariantCulture);


				// The original requested size is passed here, not the clamped size.
				var waImageRet = await WebService.GetImageWithDateStamp(url, requestw, requesth, (addDateStamp ? DateTime.Now.ToString() : null), fontName, color, fontSize);

				if (waImageRet.ReturnStatus == WSResult.Success)
				{
					var path = await Services.Get<FileManager>()
											.SaveLocalFile(waImageRet.ExtraInformation, "gps_" + Guid.NewGuid() + ".jpg", GfDirectory.Files);

					// Returns null when the save gives no path; any exception also ends with null,
					// so callers must handle a missing image.
					if (path == null)
                    {
						Logger.Log(LogLevel.Error, "Trying to save a null file: Client.Core.ServiceAccessLayer.ILocationManager: GPSLoadMapImage()");
						return null;
					}

					ret = Database.SaveFile(path, formId);

				}

			}
			catch (Exception exp)
			{
				Logger.LogException(exp);
			}

			return ret;
		}

		// When we have an error, we provide a different format for the JSON string (including GPS message instead of the System error messages)
		public static string GetGPSFieldValue(Location loc, bool wasImageRequired = false, string attachmentId = null, string fileId = null)
		{
			// A null location produces an object with only a Value message, a different shape from
			// the coordinate objects.
			if (loc != null)
			{
				if (wasImageRequired)
				{
					if (attachmentId != null)
					{

						// Useless info here but needed if the user deletes the image
						// We keep the attachment in case the user deletes the image and needs to go back to its previous state
						return JsonConvert.SerializeObject(new
						{
							AttachmentId = attachmentId,
							FileId = fileId,
							Latitude = loc.Latitude,
							Longitude = loc.Longitude,
							Accuracy = loc.Accuracy
						});
					}
					else
                    {
						return JsonConvert.SerializeObject(new
						{
							// Useless here but needed if the user deletes the image
							// We keep the attachment in case the user deletes the image and needs to go back to its previous state
							AttachmentId = attachmentId,
							FileId = fileId,
							Latitude = loc.Latitude,
							Longitude = loc.Longitude,
							Accuracy = loc.Accuracy,

							// Include a message to display to the user.
							NoGPSImageMessage = JargonManager.GPS_VALUENOIMAGE
						});
					}
				}
				else
				{
					return JsonConvert.SerializeObject(new
					{
						Latitude = loc.Latitude,
						Longitude = loc.Longitude,
						Accuracy = loc.Accuracy
					});
				}
			}
			else
			{
				return JsonConvert.SerializeObject(new {Value = JargonManager.GPS_VALUENOGPS});
			}
		}

		public int GPSGetDefaultZoom(int? accuracy)
		{
			//http://stackoverflow.com/questions/2740969/what-is-the-actual-accuracy-of-the-android-gps-location-listener
			//we can use this extra info to try to guess the zoom level

			int zoomlevel = 15; //default
			// Thresholds are in the units of Location.Accuracy and go from coarse to fine zoom:
			// 500 or less gives 16, and anything above 45000 keeps the default of 15, the same
			// value as the 501 to 1200 band.
			if (accuracy != null && accuracy.HasValue)
			{
				if (accuracy <= 500)
					zoomlevel = 16;
				else if (accuracy <= 1200)
					zoomlevel = 15;
				else if (accuracy <= 2500)
					zoomlevel = 14;
				else if (accuracy <= 6000)
					zoomlevel = 13;
				else if (accuracy <= 16000)
					zoomlevel = 12;
				else if (accuracy <= 30000)
					zoomlevel = 11;
				else if (accuracy <= 45000)
					zoomlevel = 10;

			}

			return zoomlevel;
		}

		#endregion
	}
}
