/*
 * Drives the main form against simulated gateway modules and checks what its tabs show and what
 * their buttons write back. Each test builds a module with Gui.Module, opens the form inside
 * Gui.Run through Gui.Start, reads private controls by field name with Gui.Field, clicks buttons
 * through Gui.Answer to collect the message texts shown, and calls module.Stop at the end. The
 * UART arrays hold one 4-byte register group per row. Row index 10+k and button k map to bytes 4k
 * to 4k+3, so row 11 reads bytes 4 to 7, and row 15 with button 5 writes bytes 20 to 23.
 */
namespace MBus_Utility.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    public class ModuleTabTests
    {
        [Theory]
        [InlineData(0x7590, "I-7590")]
        [InlineData(0x7828, "GW-7828")]
        [InlineData(0x7838, "GW-7838")]
        public void StartShowsTheModule(int moduleId, string tabText)
        {
            GatewayModule.Gateway module = Gui.Module(moduleId);
            module.NodeId = 0x2a;
            // These four bytes are the register form of "2400,8,e,1" shown in SettingTests. At
            // offset 4 they fill row 11 of the MBus table, so that row should show this text while
            // rows 10 and 12 stay "User Defined".
            new byte[] { 0x10, 0x01, 0xe0, 0x1b }.CopyTo(module.MBusUart, 4);
            Gui.Run(() =>
            {
                List<string> texts = new List<string>();
                Main main = Gui.Start(module, texts);
                Assert.Empty(texts);
                // Module 0x7590 gets only its own tab, and the two gateways add a Meter tab, hence
                // Take(1) or Take(2).
                Assert.Equal(new[] { tabText, "Meter" }.Take((moduleId == 0x7590) ? 1 : 2), Gui.Field<TabControl>(main, "Devicetab").TabPages.Cast<TabPage>().Select(p => p.Text));
                Assert.Equal("1.20", Gui.Field<TextBox>(main, "txt_FwVer").Text);
                Assert.Equal(new[] { "User Defined", "2400,8,e,1", "User Defined" }, Gui.Field<TextBox[]>(main, "txt_MBus_Baud").Skip(10).Take(3).Select(t => t.Text));
                Assert.Equal(new[] { "Set", "Clr", "Set" }, Gui.Field<Button[]>(main, "btn_MBus_Set").Take(3).Select(b => b.Text));
                // The node ID 0x2a is shown in hex as "2A", and the 0x7590 leaves this box empty.
                Assert.Equal((moduleId == 0x7590) ? "" : "2A", Gui.Field<TextBox>(main, "txt_Modbus_NodeID").Text);
                if (moduleId == 0x7838)
                {
                    // The twelve boxes are joined in IP, mask, gateway order, four octets each,
                    // matching the order of module.Network.
                    TextBox[] network = Gui.Field<TextBox[]>(main, "txt_ModbusTCP_IP").Concat(Gui.Field<TextBox[]>(main, "txt_ModbusTCP_Mask")).Concat(Gui.Field<TextBox[]>(main, "txt_ModbusTCP_Gateway")).ToArray();
                    Assert.Equal(module.Network.Select(b => b.ToString()), network.Select(t => t.Text));
                }
            });
            module.Stop();
        }

        [Theory]
        [InlineData("txt_MBus_Baud", "btn_MBus_Set", false)]
        [InlineData("txt_Com_Baud", "btn_Com_Set", true)]
        public void SetThenClrAUserDefinedSetting(string rowName, string buttonName, bool comSide)
        {
            GatewayModule.Gateway module = Gui.Module(0x7828);
            // The test keeps the module's own array, and the asserts after each click expect the
            // click to have written into it.
            byte[] stored = comSide ? module.ComUart : module.MBusUart;
            Gui.Run(() =>
            {
                Main main = Gui.Start(module);
                TextBox row = Gui.Field<TextBox[]>(main, rowName)[15];
                Button button = Gui.Field<Button[]>(main, buttonName)[5];
                row.Text = "9600,7,o,2";
                Assert.Equal(new[] { "Set configuration success" }, Gui.Answer(button.PerformClick));
                // Comparing Skip(20) with four bytes also pins the array at 24 bytes, and
                // 0x10,0x00,0x78,0x0e is the register form of "9600,7,o,2".
                Assert.Equal(new byte[] { 0x10, 0x00, 0x78, 0x0e }, stored.Skip(20));
                Assert.Equal("9600,7,o,2", row.Text);
                Assert.Equal("Clr", button.Text);
                Assert.Equal(new[] { "Clear configuration success" }, Gui.Answer(button.PerformClick));
                // Clearing writes 0xff to all four bytes, which the form shows as "User Defined",
                // and the button flips back to "Set".
                Assert.Equal(new byte[] { 0xff, 0xff, 0xff, 0xff }, stored.Skip(20));
                Assert.Equal("User Defined", row.Text);
                Assert.Equal("Set", button.Text);
            });
            module.Stop();
        }

        [Fact]
        public void RefusedRowSendsNothing()
        {
            GatewayModule.Gateway module = Gui.Module(0x7828);
            Gui.Run(() =>
            {
                Main main = Gui.Start(module);
                // Nine data bits is out of range, so the click must stop at validation.
                Gui.Field<TextBox[]>(main, "txt_MBus_Baud")[10].Text = "9600,9,e,1";
                Assert.Equal(new[] { "Data bit error!" }, Gui.Answer(Gui.Field<Button[]>(main, "btn_MBus_Set")[0].PerformClick));
                // A fresh module's MBusUart is all 0xff, so any byte written by the refused click
                // would fail this check.
                Assert.All(module.MBusUart, b => Assert.Equal(0xff, b));
                Assert.Equal("Set", Gui.Field<Button[]>(main, "btn_MBus_Set")[0].Text);
            });
            module.Stop();
        }

        [Fact]
        public void NodeIdAndNetworkSetChangeTheModule()
        {
            GatewayModule.Gateway module = Gui.Module(0x7838);
            Gui.Run(() =>
            {
                Main main = Gui.Start(module);
                Gui.Field<TextBox>(main, "txt_Modbus_NodeID").Text = "2B";
                // The "Yes" answers the confirmation box, so the first text is that question and
                // the second is the result.
                Assert.Equal(new[] { "Change the Modbus Node ID?", "Change modbus ID OK" }, Gui.Answer(Gui.Field<Button>(main, "btn_Modbus_NodeID").PerformClick, "Yes"));
                Assert.Equal(0x2b, module.NodeId);
                string[] network = { "127", "0", "0", "5", "255", "0", "0", "0", "127", "0", "0", "1" };
                TextBox[] fields = Gui.Field<TextBox[]>(main, "txt_ModbusTCP_IP").Concat(Gui.Field<TextBox[]>(main, "txt_ModbusTCP_Mask")).Concat(Gui.Field<TextBox[]>(main, "txt_ModbusTCP_Gateway")).ToArray();
                for (int i = 0; i < 12; i++)
                {
                    fields[i].Text = network[i];
                }
                Assert.Equal(new[] { "Change Network Setting?", "Change network parameter OK" }, Gui.Answer(Gui.Field<Button>(main, "btn_IPConfig").PerformClick, "Yes"));
                Assert.Equal(network, module.Network.Select(b => b.ToString()));
            });
            module.Stop();
        }
    }
}
