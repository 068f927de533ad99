using EtsHost;
using Xunit;

namespace Tests.JaldeLor
{
    /// <summary>J17: the installer tool's uninstall runs InstallerPlugin.Uninstall.</summary>
    public class UninstallTests
    {
        [Fact]
        public void J17_UninstallRunsAndPassesOverTheMissingBaggageFolders()
        {
            // The host's Windows folders (C:\Program Files\...\Baggage) are not on this machine:
            // Uninstall must catch that for each of the two roots and end normally.
            System.IO.TextWriter console = System.Console.Out;
            System.IO.StringWriter output = new System.IO.StringWriter();
            System.Console.SetOut(output);
            try
            {
                Assert.Equal(0, InstallerHost.RunUninstall(new Ets.Project(), new string[0]));
            }
            finally
            {
                System.Console.SetOut(console);
            }
            Assert.Equal("Uninstall: JaldeLor.InstallerPlugin", output.ToString().Trim());
        }
    }
}
