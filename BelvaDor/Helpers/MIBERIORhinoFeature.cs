/*
 * Feature type with a settable FeatureName whose constructor passes the id to the base and then
 * calls Init with it.
 */
using Rhino.Runtime;
using Norviren.net.HASP;

namespace BelvaDor.Helpers
{
  public class MIBERIORhinoFeature : MIBERIOFeature
  {
    public string FeatureName { get; set; }
    public MIBERIORhinoFeature(int featureId) : base(featureId)
    {
      Init(featureId);
    }
  }
}
