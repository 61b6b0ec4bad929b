using System.Windows.Forms;
using Evnetra.PKI.Signer.Support;

namespace CryptoSignerV1
{
    /// <summary>
    /// The start window: one read-only text box that shows the log.
    /// </summary>
    public class MainWindow : Form
    {
        public MainWindow()
        {
            var logBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            Controls.Add(logBox);
            Text = "CryptoSigner";
            Log.Initialize(logBox);
            Log.InApp.Write(Network.GetIP());
        }
    }
}
