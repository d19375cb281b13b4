/*
 * A fixed-size window whose list fills it: each Log call appends one line, and nothing here
 * removes lines, so it reads as the running record of an install.
 */
using System.Windows.Forms;

namespace Norviren.net.Installer
{
    /// <summary>
    /// The install window: one line a step.
    /// </summary>
    internal class InstallWindow : Form
    {
        private readonly ListBox _steps = new ListBox { Dock = DockStyle.Fill };

        public InstallWindow()
        {
            Text = "Norviren.net installer";
            Width = 480;
            Height = 300;
            Controls.Add(_steps);
        }

        public void Log(string text)
        {
            _steps.Items.Add(text);
        }
    }
}
