/*
 * Passes a parameter object of type T to a newly started activity through a numeric id placed in
 * its Intent, instead of putting the object itself into the Intent. A caller registers the
 * parameters with AssignParametersToIntent before starting the activity. OnCreate records the
 * instance under the same id, and each resume reads the parameters back and hands them to
 * ApplyParameters. The registries and counter are static per closed generic type, so each T has
 * its own ids and maps.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Client.Core.ServiceAccessLayer;

namespace MiroLor.UI.Activities
{
    public abstract class ActivityWithParameters<T> : BaseActivity
    where T : class
    {
        private const string INTENT_ACTIVITY_INDEX = "intent_activity_index";

        private static Dictionary<int, T> parametersRegistry = new Dictionary<int, T>();

        private static Dictionary<int, ActivityWithParameters<T>> activityRegistry = new Dictionary<int, ActivityWithParameters<T>>();

        protected View view;

        public abstract void ApplyParameters(T parameters);

        /// <summary>
        /// Reads the id from the Intent extra. An Intent without the extra yields 0, which
        /// AssignParametersToIntent never hands out because it increments the counter before using
        /// it.
        /// </summary>
        public int activityId
        {
            get
            {
                return this.Intent.GetIntExtra(ActivityWithParameters<T>.INTENT_ACTIVITY_INDEX, 0);
            }
        }

        private static int incrementingIdValue = 0;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // A later instance carrying the same id replaces the earlier entry instead of throwing
            // on a duplicate key.
            if (!ActivityWithParameters<T>.activityRegistry.ContainsKey(this.activityId))
            {
                ActivityWithParameters<T>.activityRegistry.Add(this.activityId, this);
            }
            else
            {
                ActivityWithParameters<T>.activityRegistry[this.activityId] = this;
            }
        }

        protected override void ActivityOnResume()
        {
            this.ApplyParameters(this.GetParameters());
        }

        protected override void ActivityOnPause()
        {
        }

        /// <summary>
        /// Example: the first call raises the counter to 1, stores the parameters under key 1 and
        /// writes 1 into the Intent; the next call uses 2.
        /// </summary>
        public static int AssignParametersToIntent(Intent intent, T parameters)
        {
            ActivityWithParameters<T>.incrementingIdValue++;

            ActivityWithParameters<T>.parametersRegistry.Add(ActivityWithParameters<T>.incrementingIdValue, parameters);

            intent.PutExtra(INTENT_ACTIVITY_INDEX, ActivityWithParameters<T>.incrementingIdValue);

            return ActivityWithParameters<T>.incrementingIdValue;
        }

        /// <summary>
        /// When no parameters were registered for this id, it logs an error and returns null, so
        /// ApplyParameters can receive null.
        /// </summary>
        protected T GetParameters()
        {
            if (!ActivityWithParameters<T>.parametersRegistry.ContainsKey(this.activityId))
            {
                Logger.Log(LogLevel.Error, $"FullScreenAlert parameters were not found for index {this.activityId}");
                return null;
            }
            else
            {
                return ActivityWithParameters<T>.parametersRegistry[this.activityId];
            }
        }

        public static ActivityWithParameters<T> GetActivityFromId(int index)
        {
            if (ActivityWithParameters<T>.activityRegistry.ContainsKey(index))
            {
                return ActivityWithParameters<T>.activityRegistry[index];
            }
            return null;
        }

    }
}
