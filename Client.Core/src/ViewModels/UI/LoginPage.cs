/*
 * Login screen model with a hidden version label, a login button and a logo button. Attaching
 * listeners wires clicks to LoginManager.LoginFromButton(false) and makes a logo long press reveal
 * the version label. It also refreshes the label now and whenever EnvironmentInfoManager raises
 * OnEnvironmentInfoReceived. Subclasses may override how the environment text and the development
 * flag are obtained.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;

namespace Client.Core.ViewModels.UI
{
    public abstract class LoginPage : BasicPage
    {
        protected Label versionInfo;
        protected Button loginButton;
        protected Button logoButton;

        public LoginPage()
        {
            this.versionInfo = new Label();
            this.versionInfo.IsVisible = false;
            this.loginButton = new Button();
            this.loginButton.Text = JargonManager.LOGIN_TITLE;
            this.logoButton = new Button();
        }

        protected override void SetControlDefaultValues()
        {
        }
        
        protected override void AttachUIListeners()
        {
            this.loginButton.OnClicked += this.OnLoginButtonClicked;
            this.logoButton.OnLongPress += this.OnLogoButtonLongPress;
            // Fills the label immediately rather than waiting for the next environment event.
            UpdateVersionLabel();
            
            EnvironmentInfoManager.OnEnvironmentInfoReceived += UpdateVersionLabel;
        }

        protected override void DetachUIListeners()
        {
            this.loginButton.OnClicked -= this.OnLoginButtonClicked;
            this.logoButton.OnLongPress -= this.OnLogoButtonLongPress;
            // The event is static, so the page stays referenced until it unsubscribes here.
            EnvironmentInfoManager.OnEnvironmentInfoReceived -= UpdateVersionLabel;
        }

        public void OnLogoButtonLongPress(BasicControl source)
        {
            this.versionInfo.IsVisible = true;
        }

        public void OnLoginButtonClicked(BasicControl source)
        {
            var loginManager = Services.Get<LoginManager>();
            loginManager.LoginFromButton(false);
        }
        
        private void UpdateVersionLabel()
        {
            // This only ever turns visibility on: in development the label shows without the long
            // press, and nothing in this class hides it again.
            if (IsDevelopment) { versionInfo.IsVisible = true; }
            versionInfo.Text = EnvironmentAndVersion;
        }

        public virtual string EnvironmentAndVersion
        {
            get
            {
                var deviceManager = Services.Get<DeviceManager>();
                return deviceManager.GetEnvironmentAndVersion();
            }
        }

        public virtual bool IsDevelopment
        {
            get
            {
                return EnvironmentInfoManager.IsDevelopment;
            }
        }
    }
}
