using System.Collections.Generic;
using Rhino;
using Rhino.Commands;

namespace BelvaDor
{
  public class MIBERIO_CheckUpdates : Command
  {
    public override string EnglishName => "MIBERIO_CheckUpdates";

    /// <summary>
    /// Checks online even when automatic updates are disabled, and installs when a feature needs
    /// updating.
    /// </summary>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if (BelvaDorPlugIn.Instance.CheckUpdates(out List<int> features, true))
        BelvaDorPlugIn.Instance.RunInstall(true);
      return Result.Success;
    }
  }
}
