using System.Collections.Generic;

namespace Norviren.net.Installer.Helpers
{
    /// <summary>
    /// The key's features, as names "F&lt;number&gt;".
    /// </summary>
    public class MIBERIOInstallFeatureCollection : List<string>
    {
    }
}
