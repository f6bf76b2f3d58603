/*
 * Holds the title, message, button labels and callbacks for an alert with one required button and
 * an optional second one; every field is public and can be changed after construction.
 */
using System;
namespace MiroLor
{
    public class AlertParameters
    {
        public string title;
        public string message;
        public string primaryButtonText;
        public Action primaryAction;
        public string secondaryButtonText;
        public Action secondaryAction;
        /// <summary>
        /// Defaults to true through the constructor; the code that reads it is not in this file.
        /// </summary>
        public bool hideOnButtonClick;

        public AlertParameters(string title,
                                 string message,
                                 string primaryButtonText,
                                 Action primaryAction,
                                 string secondaryButtonText = null,
                                 Action secondaryAction = null,
                                 bool hideOnButtonClick = true)
        {
            this.title = title;
            this.message = message;
            this.primaryButtonText = primaryButtonText;
            this.primaryAction = primaryAction;

            // Both stay null when only the primary button is given.
            this.secondaryButtonText = secondaryButtonText;
            this.secondaryAction = secondaryAction;

            this.hideOnButtonClick = hideOnButtonClick;
        }
    }
}
