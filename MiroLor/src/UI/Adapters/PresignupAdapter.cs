/*
 * Builds the pages of a pre-signup carousel in a ViewPager, inflating one view per page from a
 * list of steps, each with a heading, a subheading and an image. The page count is fixed at four
 * regardless of the list's length, so the list needs at least four steps for every page to find
 * its step. Each page view is itself the key object returned to the pager, which is why
 * IsViewFromObject compares the view with that object and DestroyItem removes it directly.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Debug = System.Diagnostics.Debug;

namespace MiroLor.UI.Adapters
{
    public class PresignupAdapter : PagerAdapter
    {
        private Context context;
        private LayoutInflater layoutInflater;

        public class PresignupStep
        {
            public string Heading { get; set; }
            public string SubHeading { get; set; }
            public int ImageId { get; set; }
        }

        private List<PresignupStep> steps;

        private const int carouselPageCount = 4;

        public PresignupAdapter(List<PresignupStep> steps, Context context)
        {
            this.steps = steps;
            this.context = context;

            layoutInflater = LayoutInflater.From(context);
        }

        public override int Count => carouselPageCount;
        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return view.Equals(@object);
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var view = layoutInflater.Inflate(Resource.Layout.part_PresignupCarouselView, container, false);

            var text = view.FindViewById<TextView>(Resource.Id.carouselText);
            text.Text = steps[position].Heading;

            var subText = view.FindViewById<TextView>(Resource.Id.carouselSubText);
            subText.Text = steps[position].SubHeading;

            var imageView = view.FindViewById<ImageView>(Resource.Id.carouselImage);
            imageView.SetImageResource(steps[position].ImageId);

            // Only the first page's image gets new layout parameters: weight 1 with bottom gravity
            // lets it take the remaining height and sit at the bottom, while its width wraps the
            // image.
            if (position == 0)
            {
                var imageLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
                imageLayoutParams.Weight = 1;
                imageLayoutParams.Gravity = GravityFlags.Bottom;
                imageView.LayoutParameters = imageLayoutParams;
            }
               

            // The pager expects InstantiateItem to attach the page itself; DestroyItem undoes this
            // by removing the same view.
            container.AddView(view);

            return view;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            container.RemoveView((View)@object);
        }
    }
}
