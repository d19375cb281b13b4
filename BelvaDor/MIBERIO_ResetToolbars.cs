using System;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Norviren.net.Installer;
using System.Windows;

namespace BelvaDor
{
  [System.Runtime.InteropServices.Guid("3B4189AE-89B6-4E25-9ACD-7C2CEC639ED1")]
  public class MIBERIO_ResetToolbars : Command
  {
    public MIBERIO_ResetToolbars()
    {
      // Rhino only creates one instance of each command class defined in a
      // plug-in, so it is safe to store a refence in a static property.
      Instance = this;
    }

    ///<summary>The only instance of this command.</summary>
    public static MIBERIO_ResetToolbars Instance { get; private set; }

    ///<returns>The command name as it appears on the Rhino command line.</returns>
    public override string EnglishName { get { return @"MIBERIO_ResetToolbars"; } }

    /// <summary>
    /// Sets the plug-in's RemoveRuis flag, so the toolbar files are removed on the next exit.
    /// </summary>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      BelvaDorPlugIn.Instance.Settings.SetBool("RemoveRuis", true);

      // Changes take effect only once Rhino closes, so the user is asked to close every instance.
      MessageBox.Show("Please close all Rhinoceros instances to apply the changes.");

      return Result.Success;
    }
  }
}
