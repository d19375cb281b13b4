using System.IO;
using System.Windows.Forms;
using Rhino;
using Rhino.Commands;

namespace BelvaDor
{
  public class NorvirenHelp : Command
  {
    public NorvirenHelp()
    {
      // Rhino only creates one instance of each command class defined in a
      // plug-in, so it is safe to store a refence in a static property.
      _instance = this;
    }

    #region Members
    private static NorvirenHelp _instance;
    #endregion // Members

    /// <summary>The only instance of the NorvirenHelp command.</summary>
    public static NorvirenHelp Instance => _instance;

    public override string EnglishName { get { return "NorvirenHelp"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      string _Path2Library = Norviren.net.Installer.Helpers.InstHelper.GetCurrentInstallPath();
      // Changes the process-wide working directory before starting the browser; nothing happens if
      // the executable is missing, and the command still reports success.
      Directory.SetCurrentDirectory(_Path2Library);
      string _appName = Path.Combine(_Path2Library,
            "NorvirenBrowser.exe");
      if (File.Exists(_appName))
        System.Diagnostics.Process.Start(_appName);

      return Result.Success;
    }
  }
}
