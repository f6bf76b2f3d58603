/*
 * Builds one PageView per template page, in page-number order. It tracks the stacked height and
 * widest width of the visible pages and decides which pages are rendered from the scroll position
 * and the chosen render method. The constructor only validates and stores its input. Initialize
 * must be awaited before the pages exist: it builds and initializes the pages, computes the
 * totals, subscribes to each page's visibility changes and selects a render window of one page
 * either side. Scroll, zoom, viewport and visibility changes then share one path into
 * UpdatePageRendering, which sets CurrentPageIndex and each page's rendered flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using Client.Core.ServiceAccessLayer;

namespace Client.Core.BusinessLayer.FormLayer.ViewModels
{
    public class DocumentView : IDisposable
    {
        public enum RenderMethod { RelativeToCurrentPage, VisibleInScreenViewport, EntireDocument }

        IEnumerable<PageViewModel> sourcePages;
        FormViewModel formViewModel;

        /// <summary>
        /// Raised after TotalHeight and TotalWidth are recomputed, once during Initialize and again
        /// each time a page's Visible property changes.
        /// </summary>
        public Action OnVisiblePagesChanged;

        public int PagesToRenderBeforeAndAfterCurrentPage { get; private set; }
        public List<PageView> Pages { get; private set; } = new List<PageView>();
        public int CurrentPageIndex { get; private set; }

        public float TotalHeight { get; private set; }
        public float TotalWidth { get; private set; }
        public virtual int PageSpacing => 20;
        public virtual float FillZoomWidth { get; private set; }
        public PointF ViewportSize { get; private set; }

        public int NumberOfVisiblePages
        {
            // Counts positions in the render window, not pages that are actually shown: a value of
            // 1 gives 3.
            get { return 1 + PagesToRenderBeforeAndAfterCurrentPage * 2; }
        }

        public PointF ScrollPosition { get; private set; } = new PointF(0, 0);
        public float ZoomLevel { get; private set; } = 1;
        /// <summary>
        /// Defaults to RelativeToCurrentPage, the first enum member, until SetRenderMethod runs.
        /// </summary>
        public RenderMethod renderMethod;


        public DocumentView(FormViewModel formViewModel)
        {
            if (formViewModel == null)
            {
                throw new ArgumentNullException("A null formViewModel was passed in.");
            }
            else if (formViewModel.Template == null)
            {
                throw new ArgumentNullException("A null formViewModel.Template was passed in.");
            }
            else if (formViewModel.Template.Pages == null)
            {
                throw new ArgumentNullException("A null formViewModel.Template.Pages was passed in.");
            }
            else if (formViewModel.ValuesMap == null)
            {
                throw new ArgumentNullException("A null formViewModel.ValuesMap was passed in.");
            }

            // Cast is lazy, so it never yields null; an element that is not a PageViewModel only
            // throws when Initialize enumerates it.
            this.sourcePages = formViewModel.Template.Pages.Cast<PageViewModel>();
            if (sourcePages == null)
            {
                throw new ArgumentNullException("An invalid formViewModel.Template.Pages was passed in.   It must contain 1 or more PageViewModel instances.");
            }

            this.formViewModel = formViewModel;
        }

        public async Task Initialize()
        {
            // Each page view is awaited in turn, so Pages ends up in the order of page Number, not
            // source order.
            foreach (var page in this.sourcePages.OrderBy(x => x.Number))
            {
                var pageView = new PageView(page, formViewModel.ValuesMap);
                await pageView.Initialize();

                this.Pages.Add(pageView);
            }

            // Replaces Pages with a new list instance; the lock in UpdatePageRendering is taken on
            // whatever instance Pages holds at that moment.
            this.Pages = this.Pages.ToList();

            UpdateVisiblePages();

            // The page views must exist before subscribing, because each change handler recomputes
            // totals across all of Pages.
            foreach (var pageView in this.Pages)
                pageView.Page.PropertyChanged += Page_PropertyChanged;

            // Forces a first render pass with the current page plus one page on each side.
            SetRenderMethod(RenderMethod.RelativeToCurrentPage, 1);
        }

        void Page_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsVisible cannot raise its own notification, so this handler recomputes the totals
            // and forces a render pass. Both are needed because hidden pages take no space and
            // must be unrendered.
            if (e.PropertyName == nameof(PageViewModel.Visible))
            {
                // The local IsVisible property does not notify on change (since it is readonly),
                // so we have to check it when underlying page's visibility changes.

                UpdateVisiblePages();
                UpdatePageRendering(true);
            }
        }

        private void UpdateVisiblePages()
        {
            var visiblePages = this.Pages
                .Where(x => x.IsVisible)
                .ToList();

            var totalHeight = 0f;
            // Spacing goes only between visible pages. For three visible pages each 1000 high with
            // 20 spacing, the total is 1000 + 20 + 1000 + 20 + 1000 = 3040.
            foreach (var page in visiblePages)
            {
                if (totalHeight > 0)
                    totalHeight += PageSpacing;

                totalHeight += page.Dimensions.Y;
            }

            this.TotalHeight = totalHeight;
            // With no visible pages the width is 0 rather than an exception from Max on an empty
            // sequence.
            this.TotalWidth = visiblePages.Count() > 0
                ? visiblePages.Max(p => p.Dimensions.X)
                : 0;

            OnVisiblePagesChanged?.Invoke();
        }

        public void SetScrollPosition(PointF scrollPosition)
        {
            this.ScrollPosition = scrollPosition;

            this.PositionChanged();
        }

        public void SetZoomLevel(float zoomLevel)
        {
            this.ZoomLevel = zoomLevel;

            this.PositionChanged();
        }

        public void SetViewportSize(PointF viewportSize, float? fillZoomWidth = null)
        {
            this.ViewportSize = viewportSize;
            // Without an explicit fill width, the viewport width is used for GetFillZoomLevel.
            this.FillZoomWidth = fillZoomWidth ?? viewportSize.X;

            this.PositionChanged();
        }

        public float GetFillZoomLevel()
        {
            // Ratio of the fill width to the current page's width: a fill width of 800 and a page
            // 1000 wide give 0.8.
            return FillZoomWidth / Pages[CurrentPageIndex].Dimensions.X;
        }

        private void PositionChanged()
        {
            // Passes false so the rendered set is only rebuilt when the scroll moves the current
            // page to a different index.
            this.UpdatePageRendering(false);
        }

        public void SetRenderMethod(RenderMethod newRenderMethod, int pagesToRenderBeforeAndAfterCurrentPage = 0)
        {
            this.renderMethod = newRenderMethod;
            this.PagesToRenderBeforeAndAfterCurrentPage = pagesToRenderBeforeAndAfterCurrentPage;

            this.UpdatePageRendering(true);
        }

        private void UpdatePageRendering(bool forceUpdate)
        {
            // Serializes render passes so that overlapping scroll, zoom and visibility updates do
            // not interleave their SetRendered calls.
            lock (Pages)
            {
                switch (renderMethod)
                {
                    case RenderMethod.RelativeToCurrentPage:
                        this.UpdateRenderingRelativeToCurrentPage(forceUpdate);
                        break;

                    case RenderMethod.EntireDocument:
                        // Marks every page rendered, including hidden ones, and leaves
                        // CurrentPageIndex unchanged.
                        this.EnableRenderingForEntireDocument();
                        break;

                    case RenderMethod.VisibleInScreenViewport:
                        this.UpdateRenderingForScreenViewport(forceUpdate);
                        break;
                }
            }
        }

        private void UpdateRenderingRelativeToCurrentPage(bool forceUpdate)
        {
            float yOffset = 0;
            int page = 0;

            // ScrollPosition.Y is treated as a fraction of TotalHeight. With TotalHeight 3040 and
            // Y 0.5, the target offset is 1520.
            float scrollPosition = (int)Math.Round(ScrollPosition.Y * TotalHeight, 0);
            for (page = 0; page < Pages.Count; page++)
            {
                if (Pages[page].IsVisible)
                {
                    // Spacing is added before each visible page. With 1000-high pages and a target
                    // of 1520, page 0 ends at 1020, which is below the target. Page 1 ends at
                    // 2040, which reaches it, so page 1 becomes current.
                    yOffset += PageSpacing;
                    if (yOffset + Pages[page].Dimensions.Y >= scrollPosition)
                        break;

                    yOffset += Pages[page].Dimensions.Y;
                }
            }

            page = Math.Max(0, page);
            // A target beyond the last page leaves the loop at Pages.Count, and the index is
            // clamped to the last page.
            page = Math.Min(page, Pages.Count - 1);

            if (page != CurrentPageIndex || forceUpdate)
            {
                this.CurrentPageIndex = page;

                for (int i = 0; i < Pages.Count; i++)
                {
                    if (!Pages[i].IsVisible)
                    {
                        Pages[i].SetRendered(false);
                    }
                    else if (i <= CurrentPageIndex + PagesToRenderBeforeAndAfterCurrentPage &&
                        i >= CurrentPageIndex - PagesToRenderBeforeAndAfterCurrentPage)
                    {
                        Pages[i].SetRendered(true);
                    }
                    else
                    {
                        Pages[i].SetRendered(false);
                    }
                }
            }
        }

        void EnableRenderingForEntireDocument()
        {
            foreach (var pageView in Pages)
                pageView.SetRendered(true);
        }

        void UpdateRenderingForScreenViewport(bool forceUpdate = false)
        {
            throw new NotImplementedException("Screen viewport page detection is not yet implemented");
        }


        /// <summary>
        /// Returns -1 for a hidden page. Otherwise it sums the height plus spacing of every visible
        /// page before it: two visible 1000-high pages before index 2 give 2040.
        /// </summary>
        public float GetPagePositionY(int pageIndex)
        {
            if (!Pages[pageIndex].IsVisible)
                return -1;

            float yOffset = 0;

            for (int page = 0; page < Pages.Count && page < pageIndex; page++)
            {
                if (Pages[page].IsVisible)
                    yOffset += Pages[page].Dimensions.Y + PageSpacing;
            }

            return yOffset;
        }


        /// <summary>
        /// Removes the visibility subscriptions added in Initialize before disposing each page
        /// view, so a disposed view receives no further page events.
        /// </summary>
        public void Dispose()
        {
            if (Pages != null)
            {
                foreach (var pageView in Pages)
                {
                    pageView.Page.PropertyChanged -= Page_PropertyChanged;

                    pageView.Dispose();
                }
            }
        }
    }
}
