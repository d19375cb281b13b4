/*
 * Shows the What's New page for one feature: when the form is first shown, the browser navigates
 * to the updates page for the F-prefixed id given to the constructor.
 */
using System;
using System.Windows.Forms;

namespace BelvaDor.Forms
{
  public partial class frmBrowser : Form
  {
    private int _fID;
    public frmBrowser(int fId)
    {
      InitializeComponent();
      _fID = fId;
    }

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      updates.Navigate($@"https://updates.example/docs/F{_fID}/updates");
    }
  }
}
