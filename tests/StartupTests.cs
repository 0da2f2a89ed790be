/*
 * Checks that a start against a stopped module fails: Gui.Start returns null, one message
 * containing "refused" is shown, and the Startup form stays visible.
 */
namespace MBus_Utility.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    public class StartupTests
    {
        [Fact]
        public void ClosedPortLeavesStartupOpenWithTheMessage()
        {
            GatewayModule.Gateway module = Gui.Module(0x7828);
            // Stopping the module before the start makes the connection fail.
            module.Stop();
            Gui.Run(() =>
            {
                List<string> texts = new List<string>();
                Assert.Null(Gui.Start(module, texts));
                Assert.Single(texts);
                Assert.Contains("refused", texts[0].ToLower());
                Assert.True(Application.OpenForms.OfType<Startup>().Single().Visible);
            });
        }
    }
}
