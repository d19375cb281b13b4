using System.Linq;
using Norviren.net.HASP;
using Norviren.net.Installer;
using Norviren.net.Installer.Helpers;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        [Fact]
        public void TheKeyRefusesEveryFeature()
        {
            string message = null;
            Assert.False(InstHelper.CheckIsValidFeature(0, ref message));
            Assert.Equal("KeyNotFound", message);
            Assert.Empty(InstHelper.GetKeyFeatures());
            Assert.Empty(MIBERIOFeature.GetActiveFeatures(false));
            InstHelper.GetActiveFeatures(out string[] nearExpiring, out string[] expired);
            Assert.Empty(nearExpiring);
            Assert.Empty(expired);
        }

        [Fact]
        public void IsGreaterComparesVersionsNumerically()
        {
            Assert.True(MIBERIOExtFeature.IsGreater("2.1.0", "2.0.9"));
            // Parts are compared as numbers: 10 beats 9 even though "1.10.0" sorts below "1.9.0"
            // as text.
            Assert.True(MIBERIOExtFeature.IsGreater("1.10.0", "1.9.0"));
            Assert.False(MIBERIOExtFeature.IsGreater("2.1.0", "2.1.0"));
            Assert.False(MIBERIOExtFeature.IsGreater("1.0.0", "1.0.1"));
            // A missing or empty installed version counts as older than any offered one.
            Assert.True(MIBERIOExtFeature.IsGreater("1.0.0", null));
            Assert.True(MIBERIOExtFeature.IsGreater("1.0.0", ""));
        }

        [Fact]
        public void CheckNameFollowsTheFeatureZipRule()
        {
            // The leading path is ignored, and FeatureFile returns the part before the underscore.
            Assert.True(MIBERIOInstallHelper.CheckName("/updates/F12_2.1.0.zip"));
            Assert.Equal("F12", MIBERIOInstallHelper.FeatureFile("/updates/F12_2.1.0.zip"));
            Assert.False(MIBERIOInstallHelper.CheckName("F12.zip"));
            Assert.False(MIBERIOInstallHelper.CheckName("F12_2.1.0.txt"));
            // A name with no version, a non-zip extension or no leading F and number is refused.
            Assert.False(MIBERIOInstallHelper.CheckName("Setup_2.1.0.zip"));
        }

        [Fact]
        public void GetFeaturesListsTheServersFolderForThatRhinoVersion()
        {
            // Only the server's folder 6 is listed, so F99 under 7 is left out.
            var features = MIBERIOInstallHelper.GetFeatures(Host.Url, 6);
            Assert.Equal(new[] { "F12 2.1.0", "F15 1.0.0" }, features.Select(f => $"F{f.Id} {f.Version}"));
            Assert.True(MIBERIOInstallHelper.HasConnection(Host.Url));
            // A freshly freed port has no listener, so the connection check fails.
            Assert.False(MIBERIOInstallHelper.HasConnection($"http://127.0.0.1:{Host.FreePort()}/download"));
        }
    }
}
