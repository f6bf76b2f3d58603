/*
 * Maps three shared page identifiers to Xamarin.Forms content pages. IsContentPage reports which
 * pages qualify, and GoToContentPage builds the matching page from its stored parameters. It then
 * hands the page to GoToContentPageOnPlatform, which each platform-specific subclass implements.
 */
using Xamarin.Forms;
using Client.Core.BusinessLayer;
using QuaviZa.SharedUI.Views;

namespace QuaviZa.SharedUI.Common
{
    public abstract class SharedNavigationManager : NavigationManager
    {
        /// <summary>
        /// Returns true for exactly the pages GoToContentPage constructs, so a page added to one
        /// switch must also be added to the other.
        /// </summary>
        protected override bool IsContentPage(Page page)
        {
            switch (page)
            {
                case Page.FileAttachments:
                case Page.FormTransferXF:
                case Page.TestPage:
                    return true;
            }

            return false;
        }

        protected abstract void GoToContentPageOnPlatform(ContentPage contentPage, bool exitAnimation = false);

        protected override void GoToContentPage(Page page, bool exitAnimation = false)
        {
            switch (page)
            {
                case Page.FileAttachments:
                    // The stored parameters must be a FileAttachmentsParams, since the as-cast
                    // otherwise yields null before FieldValue is read; FormTransferParams below
                    // follows the same rule.
                    var parms = GetPageParameters(page) as FileAttachmentsParams;
                    
                    GoToContentPageOnPlatform(new FileAttachmentsPage(parms.FieldValue), exitAnimation);

                    break;
                case Page.FormTransferXF:
                    var formTransferParams = GetPageParameters(page) as FormTransferParams;

                    GoToContentPageOnPlatform(new TransferPage(formTransferParams.Form), exitAnimation);

                    break;
                case Page.TestPage:
                    GoToContentPageOnPlatform(new TestPage(), exitAnimation);
                    break;
            }
        }
    }
}
