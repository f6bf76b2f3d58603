/*
 * Tracks whether the Android soft keyboard is up and sets how the window reacts to it.
 * Constructing the service stores it as the static Instance and registers a global layout listener
 * on the activity's decor view. On every layout pass the listener asks the InputMethodManager
 * whether it is accepting text, then updates KeyboardShowing and KeyboardFrame and raises
 * KeyboardIsShown or KeyboardIsHidden. SetKeyboardBehavior stores the chosen option and applies it
 * as the window's soft input mode.
 */
using System;
using Android.Views;
using Android.Views.InputMethods;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Mobile.UI.Common;
using Microsoft.Maui.Graphics;

using Client.Core.ServiceAccessLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Platform = Client.Core.ServiceAccessLayer.Platform;
using DeviceType = Client.Core.ServiceAccessLayer.DeviceType;

namespace Mobile.UI.Common
{
    public class KeyboardService
    {
        /// <summary>
        /// Points at the most recently constructed service.
        /// </summary>
        public static KeyboardService Instance { get; private set; }

        public event EventHandler KeyboardIsShown;
        public event EventHandler KeyboardIsHidden;

        /// <summary>
        /// Not a measured keyboard size: it is a fixed Rect of height 300 while the keyboard is
        /// shown and an empty Rect while it is hidden.
        /// </summary>
        public Rect KeyboardFrame { get; set; }

        public bool KeyboardShowing { get; set; }

        public KeyboardBehaviorOptions KeyboardBehavior { get; private set; }

        public KeyboardService()
        {
            Instance = this;
            SubscribeEvents();
        }

        public void SetKeyboardBehavior(KeyboardBehaviorOptions keyboardBehavior)
        {
            this.KeyboardBehavior = keyboardBehavior;

            ApplyKeyboardBehavior();
        }

        /// <summary>
        /// Maps a keyboard type to an HTML inputmode value, reading the DeviceManager on each call.
        /// Numeric on an iOS phone gives "text", Numeric anywhere else gives "numeric", and every
        /// other type gives "text".
        /// </summary>
        public static string GetHtmlInputMode(KeyboardType keyboardType)
        {
            DeviceManager deviceManager = Services.Get<DeviceManager>();
            if(keyboardType == KeyboardType.Numeric && deviceManager.Platform == Platform.iOS && deviceManager.GetDeviceType() == DeviceType.Phone)
                return "text";
            else if(keyboardType == KeyboardType.Numeric)
                return "numeric";
            else
                return "text";
        }

        /// <summary>
        /// Each call registers another listener. Calling it again after the constructor makes every
        /// layout pass raise the events once per listener.
        /// </summary>
        public void SubscribeEvents()
        {
            var listener = new GlobalLayoutListener(this);
            MainApplication.CurrentActivity.Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(listener);            
        }

        /// <summary>
        /// Only AdjustNothing leaves the layout alone. Default, and any other value, resizes the
        /// window for the keyboard.
        /// </summary>
        public void ApplyKeyboardBehavior()
        {
            if (this.KeyboardBehavior == KeyboardBehaviorOptions.AdjustNothing)
                MainApplication.CurrentActivity.Window.SetSoftInputMode(SoftInput.AdjustNothing);
            else
                MainApplication.CurrentActivity.Window.SetSoftInputMode(SoftInput.AdjustResize);
        }

        public enum KeyboardBehaviorOptions
        {
            Default, AdjustNothing
        }

        public class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            /// <summary>
            /// Static, so it is shared by every listener instance and fetched again whenever its
            /// handle becomes zero.
            /// </summary>
            private static InputMethodManager _inputManager;
            private readonly KeyboardService _keyboardService;

            static void ObtainInputManager()
            {
                _inputManager = (InputMethodManager)MainApplication.CurrentActivity.GetSystemService(Android.Content.Context.InputMethodService);
            }

            public GlobalLayoutListener(KeyboardService keyboardService)
            {
                _keyboardService = keyboardService;

                ObtainInputManager();
            }

            /// <summary>
            /// Runs on every global layout pass. The events therefore fire repeatedly, not only
            /// when the keyboard state changes.
            /// </summary>
            public void OnGlobalLayout()
            {
                // A zero handle means the Java peer is gone, so a fresh manager is fetched before
                // IsAcceptingText is read.
                if (_inputManager.Handle == IntPtr.Zero)
                {
                    ObtainInputManager();
                }

                if (_inputManager.IsAcceptingText)
                {
                    _keyboardService.KeyboardFrame = new Rect() { Height = 300 };
                    _keyboardService.KeyboardShowing = true;
                    _keyboardService.KeyboardIsShown?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    _keyboardService.KeyboardFrame = new Rect();
                    _keyboardService.KeyboardShowing = false;
                    _keyboardService.KeyboardIsHidden?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
