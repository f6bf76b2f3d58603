/*
 * Shows template entries as name plus thumbnail rows for either the all-templates grid or the
 * horizontal recents strip. Thumbnails come from each item's image bytes, falling back to one
 * bitmap shared by every instance; items whose files are not all present are dimmed and marked
 * with an icon. Tapping a row starts a new form from that template on a worker thread.
 * UpdateResults swaps in a new list but raises no change notification itself.
 */
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Client.Core.ViewModels;
using Android.Graphics;
using Client.Core.ServiceAccessLayer;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;

namespace MiroLor.UI.Adapters
{
    public class TemplatesAdapter : RecyclerView.Adapter
    {
        public List<TemplateListViewModel> templates;
        Component component;
        /// <summary>
        /// Static, so it is decoded once from the photo icon resource on first construction and
        /// reused by all adapters.
        /// </summary>
        static Bitmap defaultThumbnail;

        public enum Component
        {
            AllTemplatesGrid,
            HorizontalRecents
        }
        public TemplatesAdapter(Component component)
        {
            templates = new List<TemplateListViewModel>();
            this.component = component;
            if (defaultThumbnail == null)
            {
                // Needs GFApp.CurrentActivity to be set when the first adapter is built.
                Bitmap photoIconBitMap = BitmapFactory.DecodeResource(GFApp.CurrentActivity.Resources, Resource.Drawable.photoicon);
                defaultThumbnail = Bitmap.CreateScaledBitmap(photoIconBitMap, photoIconBitMap.Width, photoIconBitMap.Height, false);
            }
        }

        public override int ItemCount
        {
            get
            {
                return templates.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            TemplatesHolder vh = holder as TemplatesHolder;
            // Reads by the holder's adapter position rather than the position argument.
            var item = templates[holder.AdapterPosition];
            vh.Name.Text = item.Name;
            vh.Thumbnail.SetImageBitmap(GetThumbnail(item));
            if (!item.AllFilesExist)
            {
                // Alpha 80 of 255 fades the thumbnail to show the template is not fully
                // downloaded.
                vh.Thumbnail.Drawable.SetAlpha(80);
                vh.NotDownloadedIcon.Visibility = ViewStates.Visible;
            }
            else
            {
                vh.NotDownloadedIcon.Visibility = ViewStates.Gone;
            }
            AddComponentStyles(vh);
        }

        void AddComponentStyles(TemplatesHolder vh)
        {
            // Only the grid gets black name text; the recents strip keeps the layout's color.
            if (string.Equals(component, Component.AllTemplatesGrid))
            {
                vh.Name.SetTextColor(Color.Black);
            }
        }

        Bitmap GetThumbnail(TemplateListViewModel item)
        {
            try
            {
                if (item.Image != null)
                {
                    // DecodeByteArray returns null for unreadable bytes, so the Width access
                    // throws and the catch below falls back to the default thumbnail.
                    Bitmap thumbnailBitMap = BitmapFactory.DecodeByteArray(item.Image, 0, item.Image.Length);
                    return Bitmap.CreateScaledBitmap(thumbnailBitMap, thumbnailBitMap.Width, thumbnailBitMap.Height, false);
                }

            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex);
            }
            return defaultThumbnail;
        }

        void ItemView_Click(object sender, System.EventArgs e, int position)
        {
            // NoPosition means the holder is no longer bound to a row, so the click is ignored.
            if (position == RecyclerView.NoPosition)
                return;
            var template = templates[position];
            // Navigation runs off the UI thread; the template is captured first, so a later list
            // swap does not change which one opens.
            Threads.InvokeToWorkerThread(() => {
                Services.Get<NavigationManager>().NavigateToNewForm(template.Id, null);
            });
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.TemplateRow, parent, false);

            TemplatesHolder vh = new TemplatesHolder(itemView);
            vh.ItemView.Click += (sender, EventArgs) => ItemView_Click(sender, EventArgs, vh.AdapterPosition);
            return vh;
        }

        internal void UpdateResults(List<TemplateListViewModel> templateListViewModels)
        {
            templates = templateListViewModels;
        }
    }

    public class TemplatesHolder : RecyclerView.ViewHolder
    {
        public TextView Name { get; private set; }
        public ImageView Thumbnail { get; private set; }
        public ImageView NotDownloadedIcon { get; private set; }

        public TemplatesHolder(View itemView) : base(itemView)
        {
            Name = itemView.FindViewById<TextView>(Resource.Id.templateName);
            Thumbnail = itemView.FindViewById<ImageView>(Resource.Id.templateImage);
            NotDownloadedIcon = itemView.FindViewById<ImageView>(Resource.Id.notDownloadedIcon);
        }
    }
}
