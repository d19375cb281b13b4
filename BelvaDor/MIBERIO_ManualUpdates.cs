using Rhino;
using Rhino.Commands;

namespace BelvaDor
{
  public class MIBERIO_ManualUpdates : Command
  {
    public override string EnglishName => "MIBERIO_ManualUpdates";

    /// <summary>
    /// Installs all the features for this Rhino version, current or not.
    /// </summary>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      BelvaDorPlugIn.Instance.RunInstall(true, false);
      return Result.Success;
    }
  }
}
