using System.Windows.Forms;
using Norviren.net.HASP;

namespace BelvaDor.Forms
{
  /// <summary>
  /// Lists features with the end date of their licence: a warning at startup, information on request.
  /// </summary>
  public partial class frmOnExpiring : Form
  {
    public frmOnExpiring()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Fills the list and shows the form modally; info false reads as a warning.
    /// </summary>
    public void Init(MIBERIOFeature[] features, bool info)
    {
      Text = info ? "Norviren.net licence information" : "Norviren.net licences expiring";
      message.Text = info ? "Your Norviren.net licences:" : "Warning: the licences below are about to expire.";
      foreach (var f in features)
        list.Items.Add($"F{f.FeatureId}: expires on {f.ExpirationDate:d}");
      ShowDialog();
    }
  }
}
