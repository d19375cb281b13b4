using System.Windows.Forms;

namespace BelvaDor.Forms
{
  /// <summary>
  /// Asks whether to install the updates now: Yes, No, or Abort to disable automatic updates.
  /// </summary>
  public partial class frmUpdates : Form
  {
    public frmUpdates()
    {
      InitializeComponent();
    }
  }
}
