/*
 * Event data carrying two counts, new templates and new forms, fixed when the object is built and
 * exposed read-only.
 */
using System;

namespace Client.Core.Helpers
{
    public class ObjectReceivedEventArgs : EventArgs
    {
        private int _templateCount;
        private int _formCount;

        /// <summary>
        /// No range check is made, so any int passes through unchanged.
        /// </summary>
        public ObjectReceivedEventArgs(int templateCount, int formCount)
        {
            this._templateCount = templateCount;
            this._formCount = formCount;
        }

        public int NewTemplateCount
        {
            get { return _templateCount; }
        }

        public int NewFormCount
        {
            get { return _formCount; }
        }
    }
}
