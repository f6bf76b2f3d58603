/*
 * Keeps the app's page history and moves between screens. Each navigation method stores an
 * optional parameter object for its target page in a per-page dictionary, then calls GoToPage.
 * GoToPage updates the page stack and hands the page to one of two abstract platform hooks.
 * Top-level screens such as the form list, templates, recents, settings and notifications clear
 * both the stack and the parameters first, so they become the new root for back navigation.
 * InitializeApplication chooses the first screen from the stored credentials and sets
 * HasInitializationCompleted when it is done.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Sync;
using Client.Core.ViewModels;
using Mobile.Common;

namespace Client.Core.BusinessLayer
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public abstract class NavigationManager
    {
        /// <summary>
        /// Key under which the last upgrade-screen version the user has seen is stored as a string
        /// in local storage.
        /// </summary>
        public const string LastUpgradeScreenVersionDatabaseKey = "LastUpgradeScreenVersion";
        /// <summary>
        /// Compared with the stored value by ShouldShowUpgradeScreen. Raising this number makes the
        /// upgrade screen appear once more for users who stored a lower version.
        /// </summary>
        public const int CurrentUpgradeScreenVersion = 1;

        /// <summary>
        /// Values serve both as page-stack entries and as keys for the per-page parameters.
        /// </summary>
        public enum Page
        {
            Unknown,
            Form_Obsolete, // Form Obsolete. Use FormEditor Instead.
            FormList,
            FormRename,
            CreateAccount,
            ForgotPassword,
            FormEditor,
            Login,
            Settings,
            FormAttachments,
            FormAttachmentInfo,
            FileAttachments,
            Splash,
            CoBranding,
            TemplateList,
            TemplateListInFolder,
            Tour,
            WebView,
            FormTransfer,
            FormTransferXF,
            Syncing,
            FullScreenAlert,
            Recents,
            Upgrade,
            FormDetails,
            FormHistory,
            FormTags,
            Share,
            FillForm,
            FormComplete,
            HowToBuildTemplate,
            Welcome,
            Search,
            TestPage,
            Notifications,
            TourGettingStarted,
            TourNewSignup,
            TourComplete,
            DeviceTest,
        }

        /// <summary>
        /// Set at the end of InitializeApplication and never reset here, so code on other threads
        /// can wait on it until the first screen has been chosen.
        /// </summary>
        public ManualResetEvent HasInitializationCompleted { get; private set; } = new(false);

        /// <summary>
        /// The top of pageStack without removing it, or Unknown when the stack is empty.
        /// </summary>
        public virtual Page CurrentPage => pageStack.Count > 0 ? pageStack.Peek() : Page.Unknown;

        /// <summary>
        /// Holds at most one parameter object per page, and the newest call replaces it. Navigating
        /// twice to FormEditor keeps only the second form's parameters.
        /// </summary>
        private Dictionary<Page, object> pageParams = new();
        public Stack<Page> pageStack = new();

        /// <summary>
        /// Decides which of the two abstract hooks GoToPage calls for a page.
        /// </summary>
        protected abstract bool IsContentPage(Page page);

        [SuppressMessage("ReSharper", "UnusedParameter.Global")]
        protected abstract void GoToContentPage(Page page, bool exitAnimation = false);

        [SuppressMessage("ReSharper", "UnusedParameter.Global")]
        protected abstract void GoToPageOnPlatform(Page page, bool exitAnimation = false);

        public abstract void NavigateToFormRename(object sender, FormViewModel form);

        public abstract void NavigateToFormSetPinCode(Func<Task> pincodeSet);

        public abstract void NavigateToUnlockForm();

        public abstract void NavigateToPreSignup();

        public abstract Task LaunchDeepLink(string url);

        /// <summary>
        /// False on Windows or MAUI. Otherwise true when nothing is stored, or when the stored
        /// number is below CurrentUpgradeScreenVersion. For example, a stored "0" gives true, and
        /// after MarkUpgradeAsShown stores "1" it gives false.
        /// </summary>
        public bool ShouldShowUpgradeScreen
        {
            [SuppressMessage("ReSharper", "ImpureMethodCallOnReadonlyValueField")]
            get
            {
                var dm = Services.Get<DeviceManager>();
                
                if (dm.Platform == Platform.Windows || dm.IsMAUI)
                {
                    return false;
                }

                var credStore = Services.Get<CredentialStore>();

                var lastUpgradeScreenVersionString = credStore.GetLocalStorageValue(LastUpgradeScreenVersionDatabaseKey);

                if(string.IsNullOrWhiteSpace(lastUpgradeScreenVersionString))
                    return true;

                // int.Parse throws FormatException if the stored text is not a whole number.
                var lastUpgradeScreenVersion = int.Parse(lastUpgradeScreenVersionString);

                return lastUpgradeScreenVersion < CurrentUpgradeScreenVersion;
            }
        }

        /// <summary>
        /// Inserts a new entry or overwrites an existing one, so calling it again for a page never
        /// throws a duplicate-key error.
        /// </summary>
        private void AddPageParameters(Page page, object paramsObject)
        {
            if (pageParams.ContainsKey(page))
            {
                pageParams[page] = paramsObject;
            }
            else
            {
                pageParams.Add(page, paramsObject);
            }
        }

        /// <summary>
        /// Returns null when the page has no stored parameters. Callers cast the result with "as",
        /// so a missing or wrong-typed entry also gives null.
        /// </summary>
        public object GetPageParameters(Page page)
        {
            return pageParams.ContainsKey(page) ? pageParams[page] : null;
        }

        /// <summary>
        /// Transient screens (login, account creation, splash, co-branding, syncing, full-screen
        /// alert) stay off the stack, so back navigation never returns to them. Tour goes on the
        /// stack only under MAUI.
        /// </summary>
        private bool PageBelongsOnStack(Page page)
        {
            switch (page)
            {
                case Page.Tour:
                    return Services.Get<DeviceManager>().IsMAUI;
                case Page.CreateAccount:
                case Page.Login:
                case Page.Splash:
                case Page.CoBranding:
                case Page.Syncing:
                case Page.FullScreenAlert:
                    return false;
            }

            return true;
        }

        public void GoToPage(Page page, bool exitAnimation = false)
        {
            // A page is pushed only when it is not already on top, so showing the current page
            // again adds no duplicate entry. GoToPreviousScreen depends on this when it re-shows
            // the page below.
            if (CurrentPage != page && PageBelongsOnStack(page))
            {
                pageStack.Push(page);
            }

            // The stack is updated before the platform is asked to show the page, so CurrentPage
            // already reports the new page while the hook runs.
            if (IsContentPage(page))
            {
                GoToContentPage(page, exitAnimation);
            }
            else
            {            
            GoToPageOnPlatform(page, exitAnimation);
            }
        }

        /// <summary>
        /// Outside MAUI the single Tour page is used. Under MAUI the first login after sign-up gets
        /// the new-signup tour and every other case gets the getting-started tour.
        /// </summary>
        public virtual void NavigateToTour()
        {
            if (!Services.Get<DeviceManager>().IsMAUI)
            {
                GoToPage(Page.Tour);
                return;
            }
            
            if (Services.Get<CredentialStore>().InitialLogin)
            {
                GoToPage(Page.TourNewSignup);
    }
            else
            {
                GoToPage(Page.TourGettingStarted);
            }

        }

        /// <summary>
        /// False while logged out or while the full-screen alert is showing.
        /// </summary>
        public bool IsCurrentScreenNavigable => Services.Get<CredentialStore>().IsLoggedIn &&
                                                !EncapsulatedSingleton<FullScreenAlert>.SingletonInstance.IsShowing;

        /// <summary>
        /// Stores the FormEditor parameters before calling GoToPage, so they are already in place
        /// when the editor page is shown.
        /// </summary>
        public virtual void NavigateToForm(string formId, string title = "", bool isShared = false, Dictionary<string, string> initialValues = null)
        {
            var formEditorParams = new FormEditorParams()
            {
                FormId = formId,
                Title = title,
                IsShared = isShared,
                InitialValues = initialValues
            };
            AddPageParameters(Page.FormEditor, formEditorParams);
            GoToPage(Page.FormEditor);
        }

        /// <summary>
        /// A new form is identified by IsNewForm and TemplateId and has no FormId yet.
        /// </summary>
        public virtual void NavigateToNewForm(string templateId, Dictionary<string, string> initialValues = null, bool isTour = false)
        {
            var formEditorParams = new FormEditorParams()
            {
                IsNewForm = true,
                TemplateId = templateId,
                InitialValues = initialValues,
                IsTour = isTour
            };
            AddPageParameters(Page.FormEditor, formEditorParams);
            GoToPage(Page.FormEditor);
        }

        /// <summary>
        /// Only changes the stored parameters: the stack is untouched and no page is shown. Nothing
        /// happens unless the current FormEditor parameters carry a TemplateId, that is, unless
        /// they came from a new form. The replacement keeps IsTour and clears the template and
        /// initial values.
        /// </summary>
        public void UpdateNavigationToExistingForm(string formId, string title = "")
        {
            var prevFormEditorParams = GetPageParameters(Page.FormEditor) as FormEditorParams;
            // Previously we were on the form editor for this new form, update that params.
            // This allows us to not create a new page with a new page but imply that this page is now an existing form.
            if (!string.IsNullOrEmpty(prevFormEditorParams?.TemplateId))
            {
                var formEditorParams = new FormEditorParams()
                {
                    FormId = formId,
                    Title = title,
                    IsShared = false,
                    InitialValues = null,
                    IsTour = prevFormEditorParams.IsTour
                };
                AddPageParameters(Page.FormEditor, formEditorParams);
            }
        }

        /// <summary>
        /// If the upgrade screen is due, it replaces the list. GoToUpgradeScreen records it as
        /// shown, so the next call reaches the list.
        /// </summary>
        public virtual void NavigateToFormList()
        {
            if (ShouldShowUpgradeScreen)
            {
                GoToUpgradeScreen();
            }
            else
            {
                // Clearing both the stack and the parameters makes the form list the only entry,
                // so CanGoBack is false there.
                pageStack.Clear();
                pageParams.Clear();
                GoToPage(Page.FormList);
            }
        }

        /// <summary>
        /// Unlike the other root screens, this skips the upgrade-screen check.
        /// </summary>
        public virtual void NavigateToTourNewSignup()
        {
            pageStack.Clear();
            pageParams.Clear();
            GoToPage(Page.TourNewSignup);
        }

        public virtual void NavigateToSelectTemplate()
        {
            if (ShouldShowUpgradeScreen)
            {
                GoToUpgradeScreen();
            }
            else
            {
                pageStack.Clear();
                pageParams.Clear();
                GoToPage(Page.TemplateList);
            }
        }

        /// <summary>
        /// Unlike NavigateToSelectTemplate, this keeps the stack, so back returns to the previous
        /// screen.
        /// </summary>
        public virtual void NavigateToSelectTemplateInFolder(FolderListViewModel folder)
        {
            var selectTemplateInFolderParams = new SelectTemplateInFolderParams
            {
                Folder = folder
            };
            AddPageParameters(Page.TemplateListInFolder, selectTemplateInFolderParams);
            GoToPage(Page.TemplateListInFolder);
        }

        public void NavigateToRecents()
        {
            if (ShouldShowUpgradeScreen)
            {
                GoToUpgradeScreen();
            }
            else
            {
                pageStack.Clear();
                pageParams.Clear();
                GoToPage(Page.Recents);
            }
        }

        public virtual void NavigateToFormTransfer(FormViewModel form)
        {
            var formTransferParams = new FormTransferParams
            {
                Form = form
            };
            AddPageParameters(Page.FormTransfer, formTransferParams);
            GoToPage(Page.FormTransfer);
        }

        /// <summary>
        /// Delegates to the overridable NavigateToFormTransfer, so the page pushed and the
        /// parameter key are both FormTransfer, not FormTransferXF.
        /// </summary>
        public void NavigateToFormTransferXF(FormViewModel form)
        {
            NavigateToFormTransfer(form);
        }

        public void NavigateToFileAttachments(FieldValueViewModel fieldValue)
        {
            var fileAttachmentsParams = new FileAttachmentsParams
            {
                FieldValue = fieldValue
            };
            AddPageParameters(Page.FileAttachments, fileAttachmentsParams);
            GoToPage(Page.FileAttachments);
        }

        public virtual void NavigateToFormHistory(object sender, FormViewModel form)
        {
            var formHistoryParams = new FormHistoryParams
            {
                Sender = sender,
                Form = form
            };
            AddPageParameters(Page.FormHistory, formHistoryParams);
            GoToPage(Page.FormHistory);
        }

        public virtual void NavigateToFormTags(object sender, FormViewModel form)
        {
            var formTagsParams = new FormTagsParams
            {
                Form = form
            };
            AddPageParameters(Page.FormTags, formTagsParams);
            GoToPage(Page.FormTags);
        }

        public virtual void NavigateToFormAttachments(string formId)
        {
            var formAttachmentsParams = new FormAttachmentsParams
            {
                FormId = formId
            };
            AddPageParameters(Page.FormAttachments, formAttachmentsParams);
            GoToPage(Page.FormAttachments);
        }
        
        public virtual void NavigateToFormAttachmentsInfo(string formId, string fileId, bool isNew = false)
        {
            var formAttachmentInfoParams = new FormAttachmentInfoParams
            {
                FormId = formId,
                AttachmentId = fileId,
                IsNew = isNew
            };
            AddPageParameters(Page.FormAttachmentInfo, formAttachmentInfoParams);
            GoToPage(Page.FormAttachmentInfo);
        }

        public virtual void NavigateToSettings()
        {
            pageStack.Clear();
            pageParams.Clear();
            GoToPage(Page.Settings);
        }

        public virtual void NavigateToNotifications()
        {
            pageStack.Clear();
            pageParams.Clear();
            GoToPage(Page.Notifications);
        }

        public virtual void NavigateToFormDetails(FormViewModel form)
        {
            var formDetailParams = new FormDetailParams
            {
                Form = form
            };
            AddPageParameters(Page.FormDetails, formDetailParams);
            GoToPage(Page.FormDetails);
        }

        public virtual void NavigateToSharePDF(FormViewModel form)
        {
            var shareFormParams = new ShareFormParams
            {
                Form = form
            };
            AddPageParameters(Page.Share, shareFormParams);
            GoToPage(Page.Share);
        }

        /// <summary>
        /// Calls the platform hook directly, so the co-branding screen bypasses the stack and the
        /// IsContentPage check.
        /// </summary>
        public virtual void NavigateToCobrandingSplashScreen(string imagePath)
        {
            GoToPageOnPlatform(Page.CoBranding);
        }

        public virtual void NavigateToCreateAccountScreen()
        {
            GoToPage(Page.CreateAccount);
        }

        public virtual void NavigateToForgotPassword()
        {
            GoToPage(Page.ForgotPassword);
        }

        public virtual void NavigateToSearch()
        {
            GoToPage(Page.Search);

        }

        /// <summary>
        /// Steps not listed, and Welcome itself, lead to the Welcome page.
        /// </summary>
        public virtual void NavigateToOnboardingView(Onboarding.OnboardingSteps step, string onboardingTemplateId = null)
        {
            switch (step)
            {
                case Onboarding.OnboardingSteps.Welcome:
                default:
                    GoToPage(Page.Welcome);
                    break;
                case Onboarding.OnboardingSteps.FillForm:
                    {
                        // The fill-form step keeps its parameters under the FormEditor key, not
                        // under FillForm.
                        var formEditorParams = new FormEditorParams()
                        {
                            IsNewForm = true,
                            TemplateId = onboardingTemplateId,
                        };
                        AddPageParameters(Page.FormEditor, formEditorParams);
                    }
                    GoToPage(Page.FillForm);
                    break;
                case Onboarding.OnboardingSteps.FormComplete:
                    GoToPage(Page.FormComplete);
                    break;
                case Onboarding.OnboardingSteps.HowToBuildTemplate:
                    GoToPage(Page.HowToBuildTemplate);
                    break;
                case Onboarding.OnboardingSteps.OnboardingComplete:
                    // NavigateToRecents clears again on its own path, or shows the upgrade screen
                    // instead if one is due.
                    pageStack.Clear();
                    pageParams.Clear();
                    NavigateToRecents();
                    break;
            }
        }

        public virtual void ShowLoginSyncScreen()
        {
            // Bypasses GoToPage, so the syncing screen never enters the stack.
            GoToPageOnPlatform(Page.Syncing);
        }

        /// <summary>
        /// Needs more than one entry because the bottom entry is the root screen and has nothing
        /// below it.
        /// </summary>
        public bool CanGoBack => pageStack.Count > 1;

        /// <summary>
        /// When logged out, this always goes to Login with the exit animation. Otherwise it pops
        /// the current page and re-shows the one below, and GoToPage does not push it again because
        /// it is already on top. For example, [FormList, FormEditor] becomes [FormList] and the
        /// list is shown.
        /// </summary>
        public virtual void GoToPreviousScreen(bool animate = false)
        {
            if (!Services.Get<CredentialStore>().IsLoggedIn)
            {
                //should not go back in any form unless we're in list
                GoToPage(Page.Login, true);
                return;
            }

            var attemptedLeavingPage = CurrentPage;

            if (pageStack.Count > 0)
            {
                pageStack.Pop();
            }

            var toPage = CurrentPage;
            // The stack emptied. Leaving any page other than the form list falls back to the list,
            // which GoToPage pushes onto the empty stack. Leaving the list itself just restores
            // its entry without navigating, so back on the root does nothing.
            if (toPage == Page.Unknown)
            {
                if (attemptedLeavingPage != Page.FormList)
                {
                    GoToPage(Page.FormList, true);
                }
                else
                {
                    pageStack.Push(Page.FormList);
                }
            }
            else
            {
                GoToPage(toPage, true);
            }
        }

        public virtual void GoToLoginScreen(bool animate = false)
        {
            GoToPage(Page.Login);
        }

        /// <summary>
        /// Checks run in order. First, while the new sync has not run far enough, the syncing
        /// screen is shown instead of a stale page. Next, Windows without MAUI goes straight to the
        /// list. Then an unfinished tour is shown. Every remaining case lands on the form list.
        /// </summary>
        [SuppressMessage("ReSharper", "ImpureMethodCallOnReadonlyValueField")]
        public virtual void OpenTourOrLandingPage()
        {
            var syncService = Services.Get<ISyncService>();
            if (syncService.UseNewSync() && !syncService.RanEnoughToDisplayUi())
            {
                //this is necessary so we don't flash the last page while using new sync (sync is processing)
                ShowLoginSyncScreen();
            }
            else if (Services.Get<DeviceManager>().Platform == Platform.Windows && !Services.Get<DeviceManager>().IsMAUI)
            {
                NavigateToFormList();
            }
            else if (!Services.Get<CredentialStore>().TourComplete)
            {
                NavigateToTour();
            }
            else
            {
                NavigateToFormList();
            }
        }

        [SuppressMessage("ReSharper", "ImpureMethodCallOnReadonlyValueField")]
        public async void InitializeApplication()
        {
            Threads.EnsureIsWorkerThread();
            var credentialStore = Services.Get<CredentialStore>();
            //Something has been corrupted if Client or CurrentUser is null, reset everything and take user at Login screen.
            if (credentialStore.Client == null || credentialStore.CurrentUser == null)
            {
                Services.Get<LoginManager>().ResetDatabaseAndSendToLogin();
                await credentialStore.ClearCredentialsAndCurrentUser();
            }
            else if (credentialStore.IsLoggedIn)
            {
                if (Services.Get<DeviceManager>().Platform != Platform.Windows || Services.Get<DeviceManager>().IsMAUI)
                {
                    // The co-branding screen, if any, is shown and held before the landing page is
                    // chosen.
                    await ShowCobrandedLaunchScreen();
                }

                // LogManager may be null, and the null-conditional call then skips attaching the
                // user, client and app version to logs.
                Logger.LogManager?.SetMetaInfo(credentialStore.CurrentUser.Id.ToString(), credentialStore.CurrentUser.Username, credentialStore.Client.Id.ToString(), Services.Get<DeviceManager>().GetAppVersion());
                OpenTourOrLandingPage();
                await Services.Get<SyncManager>().StartSyncAfterLoginAndPostDeviceInfo();
            }
            //For scenario where user left offline with updates but was killed before an API call was made to notify of their signing out.
            else if(Services.Get<LoginManager>().HasUserData)
            {
                Services.Get<LoginManager>().HandleRemoteLogout();
            }
            else if (Services.Get<DeviceManager>().Platform == Platform.Windows && !credentialStore.TourComplete && !Services.Get<DeviceManager>().IsMAUI)
            {
                // Windows doesn't have credentials so Tour is impossible to get to if it's not complete
                Services.Get<NavigationManager>().NavigateToPreSignup();
            }
            else
            {
                GoToLoginScreen();
            }

            // Runs for every branch, just before the completion event is set.
            Services.Get<DeviceManager>().CheckShouldUpgrade();

            HasInitializationCompleted.Set();
        }

        /// <summary>
        /// Records the current version before navigating, so ShouldShowUpgradeScreen is false from
        /// now on.
        /// </summary>
        public void GoToUpgradeScreen()
        {
            MarkUpgradeAsShown();

            GoToPage(Page.Upgrade);
        }

        /// <summary>
        /// Static, so the version can be recorded without a navigation manager instance.
        /// </summary>
        public static void MarkUpgradeAsShown()
        {
            Services
                .Get<CredentialStore>()
                .SetLocalStorageValue(LastUpgradeScreenVersionDatabaseKey, CurrentUpgradeScreenVersion.ToString());
        }

        /// <summary>
        /// Returns at once when no branding image path is set. Otherwise it shows the co-branding
        /// screen and waits 3000 ms, which keeps it visible before InitializeApplication moves on.
        /// </summary>
        private async Task ShowCobrandedLaunchScreen()
        {
            var brandingImageFilePath = Services.Get<FileManager>().BrandingImageFilePath;
            if (string.IsNullOrEmpty(brandingImageFilePath))
            {
                return;
            }

            NavigateToCobrandingSplashScreen(brandingImageFilePath);
            await Task.Delay(3000);
        }
    }
}
