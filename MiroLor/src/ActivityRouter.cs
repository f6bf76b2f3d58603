/*
 * Builds an Android Intent from the calling context to the activity type mapped from an Activities
 * value, then starts it either plainly or for a result, playing a slide-up transition. A context
 * whose exact type is GFApp is treated as the application: the Intent gets ClearTop and NewTask,
 * and no transition or finish is applied. Nonzero request codes given to StartForResult are
 * swapped for generated ids from 1 to 0xFFFF, held in a static map, and GetMappedCode turns them
 * back. Callers construct the router, may change Intent, then call Start or StartForResult.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using System;
using System.Collections.Generic;
using Android.Content;
using Android.App;
using MiroLor.UI.Activities;
using Java.Util.Concurrent.Atomic;

namespace MiroLor
{
    [Obsolete("New navigation belongs in the NavigationManager")]
    public class ActivityRouter
    {
        /// <summary>
        /// Source of generated request codes; starts at 1, and GetNextInt wraps it back to 1 after
        /// 0xFFFF.
        /// </summary>
        static readonly AtomicInteger sNextGeneratedId = new AtomicInteger(1);
        /// <summary>
        /// Maps each generated code to the caller's own code; MapRequestCode adds entries and only
        /// GetMappedCode with shouldClear set removes them.
        /// </summary>
        static Dictionary<int, int> Codes = new Dictionary<int, int>();

        static Dictionary<string, Activities> _activityNames;
        /// <summary>
        /// Built on first use from activity class names to enum values, with four entries; any
        /// activity type not listed is unknown to both ToActivities overloads.
        /// </summary>
        static Dictionary<string, Activities> ActivityNames
        {
            get
            {
                if (_activityNames == null)
                {
                    _activityNames = new Dictionary<string, Activities>();
                    _activityNames.Add(typeof(FormEditorActivity).Name, Activities.FormEditor);
                    _activityNames.Add(typeof(ImageActivity).Name, Activities.Image);
                    _activityNames.Add(typeof(WebViewActivity).Name, Activities.WebView);
                    _activityNames.Add(typeof(BarcodeScanFragmentActivity).Name, Activities.BarcodeScan);
                }
                return _activityNames;
            }
        }

        /// <summary>
        /// Set once in the constructor; Start and StartForResult launch this same instance, so
        /// extras or flags added between construction and start are kept.
        /// </summary>
        public Intent Intent { get; private set; }

        Context _context;
        Type _nextActivityType;
        Activities _current;

        /// <summary>
        /// The context must be GFApp or an Activity listed in ActivityNames; any other Activity
        /// makes ToActivities throw KeyNotFoundException, and a non-Activity context fails the
        /// cast.
        /// </summary>
        public ActivityRouter(Context context, Activities next)
        {
            _context = context;

            if (context.GetType() == typeof(GFApp))
            {
                _current = Activities.GFApp;
            }
            else
            {
                _current = ToActivities((Activity)context);
            }

            // Only FormEditor, Image, WebView and BarcodeScan give a type; any other value gives
            // null.
            _nextActivityType = ToActivityType(next);

            Intent = new Intent(context, _nextActivityType);
        }

        public void StartForResult(int requestCode = 0)
        {
            // From the application context no result can come back, so the activity is started as
            // a plain new task and requestCode is ignored.
            if (_current == Activities.GFApp)
            {
                Intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                _context.StartActivity(Intent);
                return;
            }

            // Zero is passed through unchanged; any other code is replaced, e.g.
            // StartForResult(42) may start with id 1 and store Codes[1] = 42, so the result
            // handler calls GetMappedCode(1, ...) to get 42 back.
            if (requestCode == 0) 
            {
                ((Activity)_context).StartActivityForResult(Intent, requestCode);
            }
            else
            { 
                ((Activity)_context).StartActivityForResult(Intent, MapRequestCode(requestCode));
            }

            // The image viewer opens without the slide-up transition.
            if (_context.GetType() != typeof(GFApp) && _nextActivityType != typeof(ImageActivity))
            {
                ((Activity)_context).OverridePendingTransition(Resource.Animation.slide_up_in,
                                                               Resource.Animation.hold);
            }
        }

        /// <summary>
        /// Compare-and-set loop returns the current value and stores the next, retrying if another
        /// thread changed it in between; at 65535 it returns 65535 and stores 1, keeping ids in
        /// 1..65535 and never 0.
        /// </summary>
        static int GetNextInt()
        {
            int result, newValue;
            do
            {
                result = sNextGeneratedId.Get();
                newValue = result + 1;
                if (newValue > 0xFFFF) newValue = 1; // Roll over to 1, not 0.
            } while (!sNextGeneratedId.CompareAndSet(result, newValue));
            return result;
        }

        /// <summary>
        /// After the counter wraps, an id can be issued again and overwrites any entry still stored
        /// under it.
        /// </summary>
        public static int MapRequestCode(int unsafeCode)
        {
            var safeCode = GetNextInt();
            Codes[safeCode] = unsafeCode;
            return safeCode;
        }

        /// <summary>
        /// Returns -1 and logs a warning when the code is unknown; with shouldClear false the entry
        /// stays for later lookups.
        /// </summary>
        public static int GetMappedCode(int safeCode, bool shouldClear)
        {
            int unsafeCode = -1;
            if (!Codes.TryGetValue(safeCode, out unsafeCode))
            {
                Logger.Log(LogLevel.Warning, "Couldn't find unsafe code for " + safeCode);
            }
            else
            {
                if(shouldClear)
                    Codes.Remove(safeCode);
            }
            return unsafeCode;
        }

        public void Start()
        {
            if (_current == Activities.GFApp)
            {
                Intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
            }

            // Unlike StartForResult, this path also plays the transition for ImageActivity.
            _context.StartActivity(Intent);

            if (_context.GetType() != typeof(GFApp))
            { 
                ((Activity)_context).OverridePendingTransition(Resource.Animation.slide_up_in,
                                                           Resource.Animation.hold);
                // The calling activity is finished unless the next one is TransferActivity or
                // FormEditorActivity, which leaves it on the back stack beneath those two.
                if(!MovingToTransfer() && !MovingToEditor())
                    ((Activity)_context).Finish();
            }
        }

        bool MovingToTransfer()
        {
            return _nextActivityType == typeof(TransferActivity);
        }
        bool MovingToEditor()
        {
            return _nextActivityType == typeof(FormEditorActivity);
        }

        /// <summary>
        /// Plays the same slide-up transition as Start, for an activity that is being shown; the
        /// application context is skipped.
        /// </summary>
        public static void OnCreateTransition(Context context)
        {
            if (context.GetType() != typeof(GFApp))
            { 
                ((Activity)context).OverridePendingTransition(Resource.Animation.slide_up_in,
                                                          Resource.Animation.hold);
            }
        }

        /// <summary>
        /// Finish comes first so the following OverridePendingTransition applies to that finish,
        /// giving the slide-down exit.
        /// </summary>
        public static void OnBackTransition(Context context, bool finish = false)
        {
            if (finish)
            {
                ((Activity)context).Finish();
            }

            if (context.GetType() != typeof(GFApp))
            { 
                ((Activity)context).OverridePendingTransition(Resource.Animation.hold,
                                                              Resource.Animation.slide_down_out);
            }
        }

        /// <summary>
        /// Returns null for an unlisted type instead of throwing, unlike the overload that takes an
        /// Activity.
        /// </summary>
        public static Activities? ToActivities(Type activityType)
        {
            string name = activityType.Name;
            if (!ActivityNames.ContainsKey(name))
            {
                return null; // Activity not found
            }
            return ActivityNames[name];
        }

        /// <summary>
        /// Indexes the map directly, so an activity type not in ActivityNames throws
        /// KeyNotFoundException.
        /// </summary>
        public Activities ToActivities(Activity activity)
        {
            var name = activity.GetType().Name;
            return ActivityNames[name];
        }

        Type ToActivityType(Activities activity)
        {
            switch (activity)
            {
                case Activities.FormEditor: return typeof(FormEditorActivity);
                case Activities.Image: return typeof(ImageActivity);
                case Activities.WebView: return typeof(WebViewActivity);
                case Activities.BarcodeScan: return typeof(BarcodeScanFragmentActivity);
                default: return null; // Enum not found
            }
        }
    }
}
