using System;

namespace Norviren.net.Installer.Helpers
{
    /// <summary>
    /// One feature as the download server lists it, read from its file name F&lt;id&gt;_&lt;version&gt;.zip.
    /// </summary>
    public class MIBERIOExtFeature
    {
        public int Id { get; set; }
        public int FeatureId { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        internal string FileName { get; set; }

        /// <summary>
        /// Version a is newer than b; any version is newer than a missing b.
        /// </summary>
        public static bool IsGreater(string a, string b)
        {
            if (string.IsNullOrEmpty(b))
                return true;
            return new Version(a) > new Version(b);
        }
    }
}
