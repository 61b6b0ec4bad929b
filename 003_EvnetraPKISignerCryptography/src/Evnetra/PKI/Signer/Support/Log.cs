/*
 * Appends timestamped entries to one shared buffer and shows the whole buffer in a WinForms
 * TextBox. Initialize must receive the TextBox first, because until then every write is dropped
 * rather than queued. InApp and InCrypto hand out a fresh writer on each access. Both writers feed
 * the same buffer, and crypto lines carry a crypto: prefix.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace Evnetra.PKI.Signer.Support
{
    public static class Log
    {
        #region AppLog Class
        public class AppLog : ILog
        {
            public void Write(string message)
            {
                if (Log._appLogControl == null) return;
                // {0} is the message, {1} is a newline used twice so entries are split by a blank
                // line, and {2} is the time. For example: [14:05:09] Certificate installed!
                Log._appLog.AppendFormat("[{2:HH:mm:ss}] {0}{1}{1}", message, Environment.NewLine, DateTime.Now);
                // Every write replaces the control's whole Text, so this must run on the thread
                // that owns the TextBox.
                Log._appLogControl.Text = Log._appLog.ToString();
            }

            // Each Write already shows the whole log, so nothing is held back to dump.
            public void Dump() { }
        }
        #endregion
    
        #region CryptoLog Class
        public class CryptoLog : ILog
        {
            public void Write(string message)
            {
                if (Log._appLogControl == null) return;
                Log._appLog.AppendFormat("[{2:HH:mm:ss}] crypto: {0}{1}{1}", message, Environment.NewLine, DateTime.Now);
                Log._appLogControl.Text = Log._appLog.ToString();
            }

            public void Dump() { }
        }
        #endregion
        private static readonly StringBuilder _appLog = new StringBuilder();
        private static TextBox _appLogControl;
        private const string InitializedString = "Log initialized [{0:dd/MM/yyy}]";
        private static bool _initialized;

        /// <summary>
        /// A later call may swap in another TextBox. The buffer keeps its earlier entries, and the
        /// new box shows them on its next write. Passing null stops the display.
        /// </summary>
        public static void Initialize(TextBox consoleControl)
        {
            _appLogControl = consoleControl;
            _initialized = (_appLogControl != null);
            if (! _initialized)
                return;
            InApp.Write(String.Format(InitializedString, DateTime.Now));
        }

        public static void NotInitialized()
        {
        }

        public static ILog InApp
        {
            get
            {
                // Without a control the writer is still returned, but its Write returns early.
                if (! _initialized)
                    NotInitialized();
                return new AppLog();
            }
        }

        public static ILog InCrypto
        {
            get
            {
                if (!_initialized)
                    NotInitialized();
                return new CryptoLog();
            }
        }
    }
}
