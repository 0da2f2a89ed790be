namespace MBus_Utility.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    public class MeterTabTests
    {
        // The module's records of the four shipped meters, as Add by serial and Save store them.
        private static readonly string[] Records =
        {
            "01 0B FD 12 34 56 78 07 0D 04 06 84 10 13 02 5B 04 3B 0C 78 04 6D",
            "81 04 FD 87 65 43 21 07 02 EC 75",
            "02 09 10 11 22 33 44 55 66 77 2C 2C 3D 00",
            "02 15 20 31 41 59 26 53 58 97 05 05 17 35 2C 3F 3F 3E 3D 00"
        };

        // The table that those records give when it is read from the module.
        private static readonly string[] Table =
        {
            "1|12345678|EN-13757|-|7. Water|||60||11|",
            "|||||32 Bit Integer|10³ Wh||Energy|0000|0406",
            "|||||32 Bit Integer|10⁻³ m³||Volume|0002|841013",
            "|||||16 Bit Integer|℃||Flow Temperature|0004|025B",
            "|||||32 Bit Integer|10⁻³ m³/h||Volume Flow|0005|043B",
            "|||||8 digit BCD|||Fabrication No|0007|0C78",
            "|||||32 Bit Integer|time & date||Time Point|0009|046D",
            "2|87654321|EN-13757|-|7.Water|||-||4|",
            "||||||m³||Counter 1|000B|",
            "||||||m³/h||Counter 2|000D|",
            "3|11223344556677|CJ/T-188||10H. Cold water|||-||9|",
            "|||||8 digit BCD|m³||Volume|000F|",
            "|||||8 digit BCD|m³||Volume on the settlement date|0011|",
            "|||||14 digit BCD|Time||Time Point|0013|",
            "|||||16 bit Binary|||Status|0017|",
            "4|31415926535897|CJ/T-188||20H. Heat|||-||21|",
            "|||||8 digit BCD|kWh||Settlement day Energy|0018|",
            "|||||8 digit BCD|kWh||Energy|001A|",
            "|||||8 digit BCD|kW||Power|001C|",
            "|||||8 digit BCD|m³/h||Volume Flow|001E|",
            "|||||8 digit BCD|m³||Volume|0020|",
            "|||||6 digit BCD|0.01 ℃||Flow Temperature|0022|",
            "|||||6 digit BCD|0.01 ℃||Return Temperature|0024|",
            "|||||6 digit BCD|hr||Operating Time|0026|",
            "|||||14 digit BCD|Time||Time Point|0028|",
            "|||||16 bit Binary|||Status|002C|"
        };

        private static GatewayModule.Gateway Module(int meters, params string[] bus)
        {
            GatewayModule.Gateway module = Gui.Module(0x7838, bus);
            if (meters != 0)
            {
                module.MeterHeader = new byte[] { (byte) meters, 3, 0, 60 };
            }
            for (int i = 0; i < meters; i++)
            {
                // Each module.Meters[i] must be at least as long as its record.
                Records[i].Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray().CopyTo(module.Meters[i], 0);
            }
            return module;
        }

        private static Main StartOnMeterTab(GatewayModule.Gateway module, List<string> texts = null)
        {
            Main main = Gui.Start(module, texts);
            // The Meter tab is the second tab, as ModuleTabTests checks.
            Gui.Field<TabControl>(main, "Devicetab").SelectedIndex = 1;
            return main;
        }

        private static Main Restart(Main main, GatewayModule.Gateway module, List<string> texts = null)
        {
            main.Modbus_Client.Close();
            main.Dispose();
            return StartOnMeterTab(module, texts);
        }

        private static List<string> Rows(Main main)
        {
            // Joins a row's cells with "|" to match the form of Table.
            return main.datatable_Meter.Rows.Cast<DataRow>().Select(row => string.Join("|", row.ItemArray)).ToList();
        }

        private static List<string> Click(Main main, string button, params string[] answers)
        {
            // Finds the button by its text; answers go to the message boxes in the order they
            // appear.
            return Gui.Answer(Gui.Field<Button[]>(main, "MeterButton").First(b => b.Text == button).PerformClick, answers);
        }

        private static List<string> Click(Form form, string button)
        {
            return Gui.Answer(Gui.Field<Button>(form, button).PerformClick);
        }

        private static List<string> AddBySerial(Main main, int protocol, string serial, string medium = null)
        {
            Click(main, "Add");
            // Index 0 gives EN-13757 rows and index 1 gives CJ/T-188 rows, as Table shows.
            Gui.Field<ComboBox>(main.MeterForm, "Procbx").SelectedIndex = protocol;
            if (medium != null)
            {
                Gui.Field<ComboBox>(main.MeterForm, "Mediumcbx").SelectedItem = medium;
            }
            Gui.Field<TextBox>(main.MeterForm, "Sntxt").Text = serial;
            return Click(main.MeterForm, "btn_AddMeter");
        }

        private static void AddShippedMeters(Main main)
        {
            // Added in Table's order, because folders and addresses follow the order of adding.
            Assert.Empty(AddBySerial(main, 0, "12345678"));
            Assert.Empty(AddBySerial(main, 0, "87654321"));
            Assert.Empty(AddBySerial(main, 1, "11223344556677", "10H. Cold water"));
            Assert.Empty(AddBySerial(main, 1, "31415926535897", "20H. Heat"));
        }

        [Fact]
        public void TableIsReadFromTheModule()
        {
            GatewayModule.Gateway module = Module(4);
            Gui.Run(() => Assert.Equal(Table, Rows(StartOnMeterTab(module))));
            module.Stop();
        }

        [Fact]
        public void LongRecordIsReadInTwoPartsKeptOnDeleteAndABadOneIsRefused()
        {
            GatewayModule.Gateway module = Module(2);
            // Meter 2 gets 9 header bytes, then 28 volume fields of 2 bytes, then 63 zero bytes:
            // 128 bytes in all.
            module.Meters[1] = new byte[] { 1, 56, 0xfd, 0x12, 0x34, 0x56, 0x78, 7, 56 }.Concat(Enumerable.Repeat(new byte[] { 0x04, 0x13 }, 28).SelectMany(b => b)).Concat(new byte[63]).ToArray();
            Gui.Run(() =>
            {
                Main main = StartOnMeterTab(module);
                List<string> rows = Rows(main);
                // 7 rows for meter 1, plus 1 + 28 for meter 2.
                Assert.Equal(36, rows.Count);
                // Meter 2 starts at 0x000B, so its last field is at 0x000B + 27 × 2 = 0x0041.
                Assert.Equal("|||||32 Bit Integer|10⁻³ m³||Volume|0041|0413", rows[35]);
                Click(main, "Delete");
                Gui.Field<ListBox>(main.DeleteForm, "lst_Meter").SelectedIndex = 0;
                Click(main.DeleteForm, "btn_Delete_OK");
                rows = Rows(main);
                Assert.Equal(29, rows.Count);
                // With meter 1 gone, meter 2 starts at 0, so its last field moves to 27 × 2 =
                // 0x0036.
                Assert.Equal("|||||32 Bit Integer|10⁻³ m³||Volume|0036|0413", rows[28]);
                // Zeroing meter 1's first byte makes the stored configuration unreadable. The next
                // start then reports a failure and shows an empty table.
                module.Meters[0][0] = 0;
                List<string> texts = new List<string>();
                main = Restart(main, module, texts);
                Assert.Equal(new[] { "Read meter configuration fail!" }, texts);
                Assert.Empty(Rows(main));
            });
            module.Stop();
        }

        [Fact]
        public void AddBySerialAddsTheMeterFoundAndRefusesWrongSerials()
        {
            GatewayModule.Gateway module = Module(0);
            Gui.Run(() =>
            {
                Main main = StartOnMeterTab(module);
                AddShippedMeters(main);
                // A CJ/T-188 meter added here shows "-" in the column that reads back empty from
                // the module.
                List<string> added = Table.Select(row => row.Replace("CJ/T-188||", "CJ/T-188|-|")).ToList();
                Assert.Equal(added, Rows(main));
                // One digit short of the 8 an EN-13757 serial has in Table.
                Assert.Equal(new[] { "Meter serial number is error!" }, AddBySerial(main, 0, "1234567"));
                Assert.Equal(new[] { "Repeated serial number!" }, AddBySerial(main, 0, "12345678"));
                Click(main.MeterForm, "btn_AddMeter_Cel");
                Assert.Null(main.MeterForm);
                Assert.Equal(added, Rows(main));
                Assert.Equal(4, main.MeterQuantity);
            });
            module.Stop();
        }

        [Fact]
        public void SaveThenNewStartReadsTheRowsBack()
        {
            GatewayModule.Gateway module = Module(0);
            Gui.Run(() =>
            {
                Main main = StartOnMeterTab(module);
                AddShippedMeters(main);
                Assert.Equal(new[] { "Save the meter configuration?", "Save meter data OK" }, Click(main, "Save", "Yes"));
                Assert.Equal(Table, Rows(Restart(main, module)));
            });
            module.Stop();
        }

        [Fact]
        public void ScanThenOkAddsTheMeterFound()
        {
            GatewayModule.Gateway module = Module(0);
            Gui.Run(() =>
            {
                Main main = StartOnMeterTab(module);
                Assert.Empty(Click(main, "Scan"));
                Assert.Equal("12345678", Gui.Field<TextBox>(main.MeterForm, "Sntxt").Text);
                Gui.Field<TextBox>(main.MeterForm, "Cycletxt").Text = "40000";
                Assert.Empty(Click(main.MeterForm, "btn_AddMeter"));
                // Scan finds the first EN-13757 meter, and its 7 rows appear with "5" in place of
                // "-" and the typed cycle in place of 60.
                List<string> added = Table.Take(7).Select(row => row.Replace("EN-13757|-|", "EN-13757|5|").Replace("|60|", "|40000|")).ToList();
                Assert.Equal(added, Rows(main));
                Assert.Equal(new[] { "Save the meter configuration?", "Save meter data OK" }, Click(main, "Save", "Yes"));
                Assert.Equal(added, Rows(Restart(main, module)));
            });
            module.Stop();
        }

        [Fact]
        public void ScanThenCancelLeavesTheTable()
        {
            GatewayModule.Gateway module = Module(2, "CJT");
            Gui.Run(() =>
            {
                Main main = StartOnMeterTab(module);
                Assert.Empty(Click(main, "Scan"));
                Assert.Equal("11223344556677", Gui.Field<TextBox>(main.MeterForm, "Sntxt").Text);
                Assert.Empty(Click(main.MeterForm, "btn_AddMeter_Cel"));
                Assert.Null(main.MeterForm);
                Assert.Equal(Table.Take(10), Rows(main));
                Assert.Equal(2, main.MeterQuantity);
            });
            module.Stop();
        }

        [Fact]
        public void ExportThenImportGivesTheSameRowsAndSavedSerials()
        {
            GatewayModule.Gateway module = Module(4);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            Gui.Run(() =>
            {
                Main main = StartOnMeterTab(module);
                // The second MeterButton exports to file, and the first then imports the same file
                // back.
                Assert.Empty(Gui.Answer(file, Gui.Field<Button[]>(main, "MeterButton")[1].PerformClick));
                Assert.Empty(Gui.Answer(file, Gui.Field<Button[]>(main, "MeterButton")[0].PerformClick));
                Assert.Equal(Table, Rows(main));
                Assert.Equal(new[] { "Save the meter configuration?", "Save meter data OK" }, Click(main, "Save", "Yes"));
                main = Restart(main, module);
                // Only the first four IDs are compared; the array can hold more entries than there
                // are meters.
                Assert.Equal(new[] { "12345678", "87654321", "11223344556677", "31415926535897" }, main.CurrentMeterIDs.Take(4));
            });
            File.Delete(file);
            module.Stop();
        }

        [Fact]
        public void DeleteRemovesTheChosenMeterAndCancelNone()
        {
            GatewayModule.Gateway module = Module(4);
            Gui.Run(() =>
            {
                Main main = StartOnMeterTab(module);
                Click(main, "Delete");
                Assert.Equal(new[] { "1. 12345678", "2. 87654321", "3. 11223344556677", "4. 31415926535897" }, Gui.Field<ListBox>(main.DeleteForm, "lst_Meter").Items.Cast<string>());
                Click(main.DeleteForm, "btn_Delete_Cel");
                Assert.Equal(Table, Rows(main));
                Click(main, "Delete");
                Gui.Field<ListBox>(main.DeleteForm, "lst_Meter").SelectedIndex = 1;
                Click(main.DeleteForm, "btn_Delete_OK");
                List<string> rows = Rows(main);
                // Deleting meter 2 removes its three rows (Table 7–9) and keeps the other serials
                // in order.
                Assert.Equal(Table.Take(7).Concat(Table.Skip(10)).Select(row => row.Split('|')[1]), rows.Select(row => row.Split('|')[1]));
                // Folders are renumbered 1 to 3 with no gap.
                Assert.Equal(new[] { "1", "2", "3" }, rows.Select(row => row.Split('|')[0]).Where(folder => folder != ""));
                // Meter 2 held 4 registers, so later addresses drop by 4: 0x002C becomes 0x0028.
                Assert.Equal("|||||16 bit Binary|||Status|0028|", rows.Last());
            });
            module.Stop();
        }

        [Fact]
        public void DeleteAllThenSaveEmptiesTheModule()
        {
            GatewayModule.Gateway module = Module(4);
            Gui.Run(() =>
            {
                Main main = StartOnMeterTab(module);
                Assert.Equal(new[] { "Delete All meter configuration?" }, Click(main, "Delete All", "Yes"));
                Assert.Empty(Rows(main));
                Assert.Equal(new[] { "Save the meter configuration?", "No meter data be saved" }, Click(main, "Save", "Yes"));
                // Saving with no meters leaves the header at 0xFF.
                Assert.Equal(new byte[] { 0xff, 0xff, 0xff, 0xff }, module.MeterHeader);
                Assert.Empty(Rows(Restart(main, module)));
            });
            module.Stop();
        }
    }
}
