namespace MBus_Utility
{
    using System;
    using System.Windows.Forms;

    public class Setting
    {
        // Peripheral clock of the module's UART, in Hz.
        private const double PCLK = 18432000.0;
        /// <summary>
        /// The index is the parity code put in LCR bits 4–5. "n" is absent from the array and means
        /// parity is off.
        /// </summary>
        private string[] ParityLetters = new string[] { "o", "e", "1", "0" };

        /// <summary>
        /// Parses "baud,data bits,parity,stop bits" into UART register bytes. On the first bad
        /// field it shows a message box and returns false, and the ref values stay untouched.
        /// </summary>
        public bool GetUARTParameter(string[] get_data, ref byte FDR, ref byte DLM, ref byte DLL, ref byte LCR)
        {
            int baud;
            int dataBits;
            int stopBits;
            if (get_data.Length != 4)
            {
                return this.ShowError("Format error! (baud,data bits,parity,stop bits)");
            }
            int.TryParse(get_data[0], out baud);
            // Example: 9600 baud gives 18432000 / (16 × 9600) = 120. A baud that fails to parse
            // stays 0 and is refused here.
            double divisor = (baud > 0) ? Math.Round(PCLK / (16.0 * baud)) : 0;
            if ((divisor < 1) || (divisor > 0xffff))
            {
                return this.ShowError("Baud rate error!");
            }
            if (!int.TryParse(get_data[1], out dataBits) || (dataBits < 5) || (dataBits > 8))
            {
                return this.ShowError("Data bit error!");
            }
            int parity = Array.IndexOf(this.ParityLetters, get_data[2]);
            if ((parity < 0) && (get_data[2] != "n"))
            {
                return this.ShowError("Parity bit error!");
            }
            if (!int.TryParse(get_data[3], out stopBits) || ((stopBits != 1) && (stopBits != 2)))
            {
                return this.ShowError("Stop bit error!");
            }
            // 0x10 sets DivAddVal 0 and MulVal 1, so GetDisplayValue applies no fractional factor.
            FDR = 0x10;
            DLM = (byte) (((int) divisor >> 8) & 0xff);
            DLL = (byte) ((int) divisor & 0xff);
            // Example: "9600,7,o,2" gives (7−5) | 4 | (8 | 0<<4) = 0x0E, with DLM 0x00 and DLL
            // 0x78.
            LCR = (byte) ((dataBits - 5) | ((stopBits == 2) ? 4 : 0) | ((parity < 0) ? 0 : (8 | (parity << 4))));
            return true;
        }

        public void GetDisplayValue(ref string[] display, byte FDR, byte DLM, byte DLL, byte LCR)
        {
            int divAddVal = FDR & 0x0f;
            int mulVal = (FDR >> 4) & 0x0f;
            // DivAddVal 0 means the fractional divider is off. Otherwise the rate is divided by 1
            // + DivAddVal/MulVal.
            double fraction = (divAddVal == 0) ? 1.0 : (1.0 + ((double) divAddVal / mulVal));
            // Example: DLM:DLL 0x01E0 = 480 gives 18432000 / (16 × 480) = 2400, and LCR 0x1B shows
            // as 8 data bits, "e", 1 stop bit.
            double baud = PCLK / (16.0 * ((DLM << 8) + DLL) * fraction);
            display = new string[] {
                Math.Round(baud).ToString(),
                ((LCR & 3) + 5).ToString(),
                ((LCR & 8) == 0) ? "n" : this.ParityLetters[(LCR >> 4) & 3],
                ((LCR & 4) == 0) ? "1" : "2"
            };
        }

        private bool ShowError(string text)
        {
            MessageBox.Show(text, "Set User-defined Setting", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }
    }
}
