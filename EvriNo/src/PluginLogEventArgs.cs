/*
 * Carries one plugin log entry, a message and its PluginLogCategory, as event data; the
 * constructor fixes both values, and they are exposed read-only, so handlers cannot change them.
 */
using System;

namespace EvriNo
{
    public class PluginLogEventArgs : EventArgs
    {
        #region Vars

        private string message;

        private PluginLogCategory category;
       
        #endregion

        public PluginLogEventArgs(string pMessage, PluginLogCategory pCategory)
        {
            message = pMessage;
            category = pCategory;
        }

        #region Props

        public string Message
        {
            get { return message; }
        }

        public PluginLogCategory Category
        {
            get { return category; }
        }

        #endregion
    }
}
