/*
 * Reports the licensed features on demand. RunCommand starts Info on a thread-pool thread and
 * returns Success at once, so its try block only covers starting the task. Info sets that thread's
 * culture to Rhino's language, then shows the expiry form for the active features or a message
 * when none are found. Errors inside Info are caught there and shown in a message box, because an
 * exception in the background task would not reach RunCommand.
 */
using System;
using System.Threading.Tasks;
using Rhino;
using Rhino.Commands;
using Norviren.net.Installer.Helpers;
using Norviren.net.HASP;
using System.Windows;

namespace BelvaDor
{
  [System.Runtime.InteropServices.Guid("550962C4-62B2-4A05-B67A-8CB900AFFBBE")]
  public class NorvirenLicenseInfo : Command
  {
    public override string EnglishName => "NorvirenLicenseInfo";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      try
      {
        RhinoApp.WriteLine("Retrieving info, please wait..");
        Task.Run(Info);
      }
      catch (Exception ex) { MessageBox.Show(ex.Message); }
      return Result.Success;
    }

    internal static void Info()
    {
      try
      {
        var cul = new System.Globalization.CultureInfo(Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier);
        System.Threading.Thread.CurrentThread.CurrentUICulture = cul;
        System.Threading.Thread.CurrentThread.CurrentCulture = cul;

        InstHelper.GetActiveFeatures(out string[] _nearExpiring, out string[] _expired);
        var active = MIBERIOFeature.GetActiveFeatures(false);
        if (active != null && active.Length > 0)
        {
          var f = new Forms.frmOnExpiring();
          f.Init(active, true);
        }
        else
          MessageBox.Show("No Norviren.net active feature found.");
      }
      catch (Exception ex) { MessageBox.Show(ex.Message); }
    }
  }
}
