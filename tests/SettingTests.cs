/*
 * Checks the conversion between a row's "baud,data bits,parity,stop bits" text and the four UART
 * register bytes fdr, dlm, dll and lcr, in both directions, and the message shown for each kind of
 * bad row.
 */
namespace MBus_Utility.Tests
{
    using System.Collections.Generic;
    using Xunit;

    public class SettingTests
    {
        /// <summary>
        /// Each row must go from text to registers and back to the same text. Parity given as "1"
        /// or "0" comes back in that same form, and fdr is 0x10 for every accepted row here.
        /// </summary>
        [Theory]
        [InlineData("2400,8,e,1", 0x01, 0xe0, 0x1b)]
        [InlineData("9600,7,o,2", 0x00, 0x78, 0x0e)]
        [InlineData("115200,8,n,1", 0x00, 0x0a, 0x03)]
        [InlineData("300,5,1,1", 0x0f, 0x00, 0x28)]
        [InlineData("19200,6,0,2", 0x00, 0x3c, 0x3d)]
        public void RowTextToRegistersAndBack(string text, byte dlm, byte dll, byte lcr)
        {
            Setting setting = new Setting();
            byte fdr = 0, gotDlm = 0, gotDll = 0, gotLcr = 0;
            Assert.True(setting.GetUARTParameter(text.Split(','), ref fdr, ref gotDlm, ref gotDll, ref gotLcr));
            Assert.Equal(new byte[] { 0x10, dlm, dll, lcr }, new[] { fdr, gotDlm, gotDll, gotLcr });
            string[] display = new string[4];
            setting.GetDisplayValue(ref display, fdr, dlm, dll, lcr);
            Assert.Equal(text, string.Join(",", display));
        }

        [Fact]
        public void DisplayUsesTheFractionalDivider()
        {
            string[] display = new string[4];
            // With fdr 0x21, a dll of 80 reads back as 9600, instead of the 0x78 that 9600 uses
            // under fdr 0x10, so the display depends on fdr.
            new Setting().GetDisplayValue(ref display, 0x21, 0x00, 80, 0x03);
            Assert.Equal("9600,8,n,1", string.Join(",", display));
        }

        [Theory]
        [InlineData("9600,8,e", "Format error! (baud,data bits,parity,stop bits)")]
        [InlineData("10,8,e,1", "Baud rate error!")]
        [InlineData("5000000,8,e,1", "Baud rate error!")]
        [InlineData("9600,4,e,1", "Data bit error!")]
        [InlineData("9600,8,x,1", "Parity bit error!")]
        [InlineData("9600,8,e,3", "Stop bit error!")]
        public void WrongFieldIsRefusedAndNamed(string text, string message)
        {
            Gui.Run(() =>
            {
                // The ref bytes start at 1,2,3,4, so the last assert proves that a refused row
                // leaves all four untouched.
                byte fdr = 1, dlm = 2, dll = 3, lcr = 4;
                bool accepted = true;
                // This runs inside Gui.Run because a refusal shows a message box, whose text
                // Gui.Answer collects. Baud 10 and 5000000 fall outside the accepted range, while
                // 300 and 115200 pass above.
                List<string> texts = Gui.Answer(() => accepted = new Setting().GetUARTParameter(text.Split(','), ref fdr, ref dlm, ref dll, ref lcr));
                Assert.False(accepted);
                Assert.Equal(new[] { message }, texts);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, new[] { fdr, dlm, dll, lcr });
            });
        }
    }
}
