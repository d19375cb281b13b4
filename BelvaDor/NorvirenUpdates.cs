/*
 * Opens the SmartForm modally and disposes it on close, keeping it in a field so that a run while
 * a previous form is still visible shows an error instead of opening a second one.
 */
using Rhino; using Rhino.Commands;
using Rhino.UI;

namespace BelvaDor
{
  public class NorvirenUpdates : Command
  {
    public NorvirenUpdates()
    {
      Instance = this;
    }

    ///<summary>The only instance of the NorvirenUpdates command.</summary>
    public static NorvirenUpdates Instance { get; private set; }

    public override string EnglishName => "NorvirenUpdates";

    private Forms.SmartForm _Install;
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if (_Install != null && _Install.Visible && !_Install.IsDisposed)
      {
        Dialogs.ShowMessage("Another instance of this command is already running.", 
          "Norviren.net", ShowMessageButton.OK, ShowMessageIcon.Error);
        return Result.Success;
      }
      _Install = new Forms.SmartForm();
      _Install.ShowDialog();
      _Install.Dispose();
      // Clearing the field lets the next run pass the guard.
      _Install = null;
      return Result.Success;
    }
  }
}
