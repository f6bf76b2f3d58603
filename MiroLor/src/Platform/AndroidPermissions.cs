using System.Linq;
using Android;
using Android.App;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Support.V4.Content;

namespace MiroLor.Common
{
    /// <summary>
    /// The runtime permissions each feature needs, asked for together as a group.
    /// </summary>
    public static class AndroidPermissions
    {
        public const int Request_FileManagement_Add = 5;

        public static readonly string[] Location_Group = { Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessCoarseLocation };
        public static readonly string[] GPSField_Group = Location_Group;
        public static readonly string[] BarcodeActivity_Group = { Manifest.Permission.Camera };
        public static readonly string[] Signature_Group = { Manifest.Permission.WriteExternalStorage };
        public static readonly string[] FileManagement_Add_Group = { Manifest.Permission.Camera, Manifest.Permission.ReadExternalStorage, Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessCoarseLocation };
        public static readonly string[] FormShare_Download_Group = { Manifest.Permission.WriteExternalStorage };
        public static readonly string[] FormShare_Share_Group = { Manifest.Permission.WriteExternalStorage };

        /// <summary>
        /// True when every permission of the group is granted. Otherwise, when request is set,
        /// the missing ones are asked for, and the answer reaches the activity's
        /// OnRequestPermissionsResult under requestCode.
        /// </summary>
        public static bool HasPermissions(Activity activity, string[] group, int requestCode = 0, bool request = true)
        {
            var missing = group.Where(p => ContextCompat.CheckSelfPermission(activity, p) != Permission.Granted).ToArray();
            if (missing.Length == 0)
                return true;
            if (request)
                ActivityCompat.RequestPermissions(activity, missing, requestCode);
            return false;
        }

        /// <summary>
        /// After a request: true when the group's permissions are all granted now; permissions
        /// that are also in one of the optional groups may stay refused.
        /// </summary>
        public static bool AcceptedPermissions(Activity activity, string[] group, Permission[] grantResults, params string[][] optionalGroups)
        {
            var optional = optionalGroups.SelectMany(g => g).ToList();
            return grantResults != null
                && group.Where(p => !optional.Contains(p))
                        .All(p => ContextCompat.CheckSelfPermission(activity, p) == Permission.Granted);
        }
    }
}
