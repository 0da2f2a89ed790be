/*
 * Registers one meter in the main form's meter list. The Add handler takes one of two paths. When
 * MForm.MeterScanned is set, it uses values a scan already stored on Main. Otherwise it sends two
 * requests through MForm.SendandReceive and passes the reply to Main's EN-13757 or CJ/T-188
 * processing method. Either path adds a header row plus one row per data item to
 * MForm.datatable_Meter, giving each item consecutive register addresses from
 * MForm.CurrentModAddr. It then writes a byte record into MForm.MeterTemp and fills the next slot
 * of the Current* arrays before incrementing MForm.MeterQuantity. Load prefills or unlocks fields
 * from the constructor's scan flag, and closing the form clears MForm.MeterForm.
 */
using System;
using System.Drawing;

using System.Windows;
using System.Windows.Forms;

namespace MBus_Utility
{
    public partial class Form_Meter : Form
    {
        /// <summary>
        /// Main form whose tables, counters, arrays and buffers every handler here reads and
        /// writes; set once in the constructor and never replaced.
        /// </summary>
        private Main MForm;
        /// <summary>
        /// Chooses in Load between locking the fields to scanned values (true) and manual-entry
        /// defaults (false); the Add handler branches on MForm.MeterScanned instead of this flag.
        /// </summary>
        private bool FromScan;
        /// <summary>
        /// Indexed by the raw CJ/T-188 medium code, so the position equals the hex code written in
        /// the text: index 16 (0x10) holds "10H. Cold water" and index 32 (0x20) holds "20H. Heat".
        /// The empty strings pad unused codes so that C_MeterMedium[ScanCnType] lands on the right
        /// entry; the protocol handler skips them when filling the combo box.
        /// </summary>
        private string[] C_MeterMedium = new string[]{
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "10H. Cold water",
        "11H. Domestic hot water",
        "12H. Drinking water",
        "13H. Reclaimed water",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "20H. Heat",
        "21H. Cooling",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "30H. Gas",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "40H. Electricity",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "49H. Other",
        "",
        "",
        "",
        "",
        "",
        ""};

        /// <summary>
        /// Indexed by the EN-13757 medium number, and the entry at position n begins with "n.",
        /// e.g. index 22 is "22. Cold water". Empty strings fill unused numbers; Load and the Add
        /// handler index it with MForm.ScanEuType, which must stay within the array.
        /// </summary>
        private string[] E_MeterMedium = new string[]{
        "0. Other",
        "1. Oil",
        "2. Electricity",
        "3. Gas",
        "4. Heat (outlet)",
        "5. Steam",
        "6. Warm water",
        "7. Water",
        "8. Heat cost allocator",
        "9. Compressed air",
        "10. Cooling (outlet)",
        "11. Cooling (inlet)",
        "12. Heat (inlet)",
        "13. Combined heat / cooling",
        "14. Bus / System component",
        "15. Unknown medium",
        "",
        "",
        "",
        "",
        "20. Calorific value",
        "21. Hot water",
        "22. Cold water",
        "23. Dual register (hot/cold) water",
        "24. Pressure",
        "25. A/D Converter",
        "26. Smoke detector",
        "27. Room sensor",
        "28. Gas detector",
        "",
        "",
        "",
        "32. Breaker (electricity)",
        "33. Valve (gas or water)",
        "",
        "",
        "",
        "37. Customer unit",
        "",
        "",
        "40. Waste water",
        "41. Waste",
        "42. Carbon dioxide",
        "",
        "",
        "",
        "",
        "",
        "",
        "49. Communication controller",
        "50. Unidirectional repeater",
        "51. Bidirectional repeater",
        "",
        "",
        "54. Radio converter (system side)",
        "55. Radio converter (meter side)"};
        /// <summary>
        /// Only builds the controls and keeps the two arguments; nothing is read from the main form
        /// until Load runs.
        /// </summary>
        public Form_Meter(Main main_Form, bool MeterScan)
        {
            InitializeComponent();
            MForm = main_Form;
            this.FromScan = MeterScan;

        }

        /// <summary>
        /// Fills the address list, then either copies and locks the values of a scanned meter or
        /// sets defaults for manual entry.
        /// </summary>
        private void Form_Meter_Load(object sender, EventArgs e)
        {
            int i;
            // Fixed screen position in pixels, set before the form is shown.
            this.Location = new Point(500, 200);



            // "--" sits at index 0, so every numeric address below sits one index above its value.
            Addrcbx.Items.Add("--");

            if (FromScan)
            {
                // Adds the addresses 0 to 100 as text, giving items "--", "0", ..., "100".
                for (i = 0; i < 101; i++)
                {
                    string s = i.ToString();
                    Addrcbx.Items.Add(s);
                }
                // An EN-13757 scan result wins when both scan flags are set; with neither set, the
                // fields stay empty and editable.
                if (MForm.ScanEuMeter == true)
                {
                    this.Sntxt.Text = MForm.ScanEuID;
                    this.Sntxt.Enabled = false;
                    // Text is assigned rather than an item selected, so the medium shows even
                    // though Mediumcbx has no items yet.
                    this.Mediumcbx.Text = E_MeterMedium[MForm.ScanEuType];
                    this.Mediumcbx.Enabled = false;
                    this.Procbx.Text = "EN-13757";
                    this.Procbx.Enabled = false;
                    // The +1 skips "--": scanned address 5 selects index 6, whose text is "5".
                    this.Addrcbx.SelectedIndex = MForm.ScanEuAddr + 1;
                    this.Addrcbx.Enabled = false;
                }
                else if (MForm.ScanCnMeter == true)
                {
                    this.Sntxt.Text = MForm.ScanCnID;
                    this.Sntxt.Enabled = false;
                    // The raw medium code indexes the table directly, e.g. ScanCnType 0x20 shows
                    // "20H. Heat".
                    this.Mediumcbx.Text = C_MeterMedium[MForm.ScanCnType];
                    this.Mediumcbx.Enabled = false;
                    // The Add handler treats Procbx.SelectedIndex 0 as EN-13757 and every other
                    // index, including -1 when the text matches no item exactly, as CJ/T-188.
                    this.Procbx.Text = "CJ/T-188";
                    this.Procbx.Enabled = false;
                    // Index 0 is "--": this path gives CJ/T-188 meters no address.
                    this.Addrcbx.SelectedIndex = 0;
                    this.Addrcbx.Enabled = false;
                }
            }
            else
            {
                // Manual entry: the same address list, then defaults.
                for (i = 0; i < 101; i++)
                {
                    string s = i.ToString();
                    Addrcbx.Items.Add(s);
                }
                // Selecting index 0 raises Procbx_SelectedIndexChanged, which fills Mediumcbx. The
                // medium selection two lines below relies on that list. The handler also resets
                // the address to "--", which the next line overrides with index 1 ("0").
                Procbx.SelectedIndex = 0;
                Addrcbx.SelectedIndex = 1;
                Mediumcbx.SelectedIndex = 0;
                Mediumcbx.Enabled = false;
            }


        }

        /// <summary>
        /// Adds one meter and closes the form on success. Each failed check shows a message box or
        /// returns before any row is added. Register addresses come from MForm.CurrentModAddr, and
        /// the per-meter arrays use MForm.MeterQuantity as the slot index before it is incremented.
        /// </summary>
        private void btn_AddMeter_Click(object sender, EventArgs e)
        {
            int i;
            // Request and reply buffers for the manual path; 512 bytes each, filled from index 0
            // on every request.
            byte[] Send = new byte[512];
            byte[] Redata = new byte[512];
            string Folder="";
            // Only Description gets an initial value; the others are assigned on each path before
            // use.
            string Sn, Proc, Mod, Med, Cycle, Format, Unit, Unit1, DifVif, Unit2, Description = "";
            int Rlen = 0;
            Byte db = 0;
            int MyDataLen = 0;
            int m = 0;
            // Surrounding blanks are dropped so the length checks below count only the typed
            // characters.
            Sn = Sntxt.Text.Trim();
            Med = Mediumcbx.Text;
            if (Convert.ToUInt16(Cycletxt.Text,10) > 65535)
            {
                Cycletxt.Text = "65535";
            }
            // The polling cycle is shown only on the first meter's header row. Later adds put "-"
            // in their own row and rewrite column 7 of row 0 in both the table and the grid. The
            // 100-meter limit is checked only when at least one meter exists.
            if (MForm.MeterQuantity == 0)
                {

                    
                    Cycle = Cycletxt.Text;
                }
                else
                {
                    if (MForm.MeterQuantity >= 100)
                    {
                        System.Windows.Forms.MessageBox.Show("Meter maximum number is 100!", "Add Meter",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                        return;
                    }
                    Cycle = "-";
                    // Row 0 is the first meter's header row, because that row is added first while
                    // MeterQuantity is 0.
                    MForm.datatable_Meter.Rows[0][7] = Cycletxt.Text;
                    MForm.datagridview_Meter.Rows[0].Cells[7].Value = Cycletxt.Text;
                }
            
            // Set before the branches below, so it stays true even when a later check returns
            // early; only Cancel sets it false.
            MForm.FormMeterSetOK = true;
            // Scanned path: all meter data comes from values Main stored during a scan, and no
            // request is sent here.
            if(MForm.MeterScanned == true)
            {
                
                // Index 0 is "EN-13757" in Procbx.
                if(this.Procbx.SelectedIndex == 0)
                {
                    Proc="EN-13757";
                    // Decimal address text chosen in Load; it is stored as a byte in MeterTemp[2]
                    // below.
                    Mod=Addrcbx.Text;
                    //generate meter temp.
                    if(MForm.IsEuFixed==true)
                    {
                        //fixable data
                        MyDataLen += 4;
                        // Bits 6-7 of MeterTemp[9] become bits 0-1 and bits 6-7 of MeterTemp[10]
                        // become bits 2-3. Example: 0x85 gives 2 and 0x41 gives 4, so medium0 is
                        // 6, which indexes EU_FixedDataMedium.
                        Byte medium0 = (Byte)(((MForm.MeterTemp[9] & 0xc0) >> 6) | ((MForm.MeterTemp[10] & 0xc0) >> 4));
                        
                        // One-based position of the new meter, used as the folder number in the
                        // header row.
                        db=(Byte)(MForm.MeterQuantity+1);
                        Folder=db.ToString();
                        Sn=MForm.ScanEuID;
                        Med=MForm.EU_FixedDataMedium[medium0];

                        // Header row columns in order: folder, serial, protocol, address, medium,
                        // format, unit, cycle, description, length, and DIF/VIF text. The length
                        // is in registers: 4 here, for two counters of two registers each.
                        MForm.datatable_Meter.Rows.Add(Folder,Sn, Proc, Mod, Med, "", "", Cycle, "", MyDataLen.ToString(), "");
                        // MeterTemp record: [0] layout marker, [1] data length, [2] address,
                        // [3..6] ID bytes, [7] medium and [8] the count of header bytes from [9].
                        // The markers seen in this method are 0x81 for this fixed layout, 0x01 for
                        // the variable layout and 0x02 for CJ/T-188. Bytes [9] and [10] keep the
                        // scanned values.
                        MForm.MeterTemp[0]=0x81;
                        MForm.MeterTemp[1]=(byte)MyDataLen;
                        MForm.MeterTemp[2]=(byte)Convert.ToInt32(Mod);
                        for (i = 0; i < 4; i++)
                        {
                            MForm.MeterTemp[3 + i] = MForm.Eu_ID[i];
                        }
                        MForm.MeterTemp[7] = medium0;
                        MForm.MeterTemp[8] = 2;

                        // The parallel arrays take slot MeterQuantity before the increment, so
                        // slot n describes the (n+1)th meter; moving the increment earlier would
                        // shift every entry.
                        MForm.CurrentMeterIDs[MForm.MeterQuantity]=Sn;
                        MForm.CurrentMeterProtocols[MForm.MeterQuantity] = 0x01;
                        MForm.CurrentMeterMediums[MForm.MeterQuantity]=medium0;
                        MForm.MeterQuantity++;
                        // Protocol bitmask: bit 0 is set once any EN-13757 meter exists, and bit 1
                        // for CJ/T-188.
                        MForm.MeterProtocol |= 0x01;
                        // Overwritten by every add, so the last value entered applies to all
                        // meters.
                        MForm.MeterPollingTime = Convert.ToUInt16(Cycletxt.Text);
                        // The low six bits of MeterTemp[9] select the unit text; the top two bits
                        // already went into medium0.
                        Unit1 = MForm.EU_FixedDataValue[MForm.MeterTemp[9] & 0x3f];
                        
                        // Each counter takes two registers: with CurrentModAddr 0x0010, Counter 1
                        // shows "0010", Counter 2 shows "0012", and the next meter starts at
                        // 0x0014.
                        Rlen = MForm.CurrentModAddr;
                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "", Unit1, "", "Counter 1", Rlen.ToString("X4"), "");
                        Unit2 = MForm.EU_FixedDataValue[MForm.MeterTemp[10] & 0x3f];
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;
                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "", Unit2, "", "Counter 2", Rlen.ToString("X4"), "");
                        MForm.CurrentModAddr += 2;
                        
                        // Separate count of EN-13757 meters; MeterQuantity counts both protocols.
                        MForm.currentEuMeterNum++;
                    }
                    else //varible data
                    {
                        // Variable-format branch: rows come from the data records Main holds in
                        // MBlock.
                        db=(Byte)(MForm.MeterQuantity+1);
                       Folder=db.ToString();
                       Sn=MForm.ScanEuID;
                       // First pass sums register counts, each record taking data_len/2 rounded
                       // up. For lengths 4, 6 and 3 that is 2 + 3 + 2 = 7. The header row needs
                       // this total, so the sum must come before the row is added.
                       foreach (_mbus_data_record datarecord in MForm.MBlock)
                       {
                           int datalen = datarecord.data_len;
                           if (datalen % 2 == 0)
                           {
                               MyDataLen += datalen / 2;
                           }
                           else
                           {
                               MyDataLen += (datalen + 1) / 2;
                           }

                           
                       }
                       
                       
                       // The medium text comes from the scanned type number, not from the combo
                       // box.
                       Med=E_MeterMedium[(byte)MForm.ScanEuType];
                       MForm.datatable_Meter.Rows.Add(Folder,Sn, Proc, Mod, Med, "", "", Cycle, "", MyDataLen.ToString(), "");
                      
                       // Second pass adds one data row per record and writes each record's header
                       // bytes into MeterTemp from index 9, with m counting the bytes written.
                       foreach (_mbus_data_record datarecord in MForm.MBlock)
                       {
                           // A record with no data gets no row and no register, but its header
                           // bytes are still written to MeterTemp below.
                           if (datarecord.data_len != 0)
                           {
                               Unit = "";
                               // The low nibble of the DIF selects the format text.
                               Format = MForm.EU_Unit[datarecord.drh.dib.dif & 0x0F];
                               // For DIF 0x0F no VIF lookup is done and unit and description stay
                               // empty; the manual path below uses "Manufacturer define" instead.
                               if (datarecord.drh.dib.dif != 0x0F)
                               {
                                   // Bit 7 of the VIF only signals that an extension byte follows,
                                   // so the low seven bits index the unit and description tables.
                                   Unit = MForm.EU_VariableDataValue[(datarecord.drh.vib.vif & 0x7f)];
                                   Description = MForm.EU_Description[(datarecord.drh.vib.vif & 0x7f)];
                               }
                               else
                               {
                                   Unit = "";
                                   Description = "";
                               }
                               db = (byte)(datarecord.drh.dib.dif);
                               // DifVif is the record header written as hex: the DIF, then each
                               // DIFE, then the VIF, then each VIFE. For example, DIF 04 followed
                               // by VIF 13 gives "0413".
                               DifVif = db.ToString("X2");
                               if (datarecord.drh.dib.ndife != 0)
                               {
                                   for (int kl = 0; kl < datarecord.drh.dib.ndife; kl++)
                                   {
                                       DifVif += datarecord.drh.dib.dife[kl].ToString("X2");
                                   }
                               }

                               db = (byte)(datarecord.drh.vib.vif);
                               DifVif += db.ToString("X2");
                               if (datarecord.drh.vib.nvife != 0)
                               {
                                   for (int kl = 0; kl < datarecord.drh.vib.nvife; kl++)
                                   {
                                       DifVif += datarecord.drh.vib.vife[kl].ToString("X2");
                                   }
                               }

                               // The record starts at the current register address; the address
                               // then advances by the same rounded size as the first pass, so the
                               // sum of the steps matches the header row's length.
                               Rlen = MForm.CurrentModAddr;



                               MForm.datatable_Meter.Rows.Add("", "", "", "", "", Format, Unit, "", Description, Rlen.ToString("X4"), DifVif);
                               if (datarecord.data_len%2==0)
                               {
                                   MForm.CurrentModAddr += datarecord.data_len / 2;
                               }
                               else
                               {
                                   MForm.CurrentModAddr += (datarecord.data_len + 1) / 2;
                               }
                           }
                           // Per record: the DIF, then the data length when the DIF is 0x0F or
                           // 0x1F, then the DIFEs, then the VIF except after 0x0F/0x1F, then the
                           // VIFEs. DIF 04 with VIF 13 writes two bytes; DIF 0F with data_len 10
                           // writes 0F 0A.
                           MForm.MeterTemp[9 + (m++)] = datarecord.drh.dib.dif;
                           if (datarecord.drh.dib.dif == 0x0f || datarecord.drh.dib.dif == 0x1f)
                           {
                                   MForm.MeterTemp[9 + (m++)] = (byte)(datarecord.data_len);
                           }

                           // Extension arrays may be null; ndife gives how many entries to copy.
                           if (datarecord.drh.dib.dife != null)
                           {
                               for (int kl = 0; kl < datarecord.drh.dib.ndife; kl++)
                               {
                                   MForm.MeterTemp[9 + (m++)] = datarecord.drh.dib.dife[kl];
                               }
                           }

                           if (datarecord.drh.dib.dif != 0x0f && datarecord.drh.dib.dif !=0x1f)
                           {
                               MForm.MeterTemp[9 + (m++)] = datarecord.drh.vib.vif;
                           }
                            
                                // VIFEs are copied whenever the array exists, including after a
                                // 0x0F or 0x1F DIF where the VIF itself was skipped.
                                if (datarecord.drh.vib.vife != null)
                                {
                                    for (int kl = 0; kl < datarecord.drh.vib.nvife; kl++)
                                    {
                                        MForm.MeterTemp[9 + (m++)] = datarecord.drh.vib.vife[kl];
                                    }
                                }
                       }




                       // Header of the variable-layout record; [8] receives m, the number of
                       // header bytes written from index 9.
                       MForm.MeterTemp[0]=0x01;
                       MForm.MeterTemp[1]=(byte)MyDataLen;
                       MForm.MeterTemp[2]=(byte)Convert.ToInt32(Mod);
                       for(i=0;i<4;i++)
                       {
                           MForm.MeterTemp[3+i]=MForm.Eu_ID[i];
                       }
                       MForm.MeterTemp[7]=(byte)MForm.ScanEuType;
                       MForm.MeterTemp[8]=(byte)m;
                       
                       MForm.CurrentMeterIDs[MForm.MeterQuantity]=Sn;
                       MForm.CurrentMeterProtocols[MForm.MeterQuantity] =0x01;
                       MForm.CurrentMeterMediums[MForm.MeterQuantity] =(byte)MForm.ScanEuType;
                       MForm.MeterQuantity++;
                       MForm.MeterProtocol |= 0x01;
                       MForm.MeterPollingTime = Convert.ToUInt16(Cycletxt.Text);
                       MForm.currentEuMeterNum++;
                       // Emptied after both passes so the next meter starts with no leftover
                       // records.
                       MForm.MBlock.Clear();
                    }


                }
                else
                {
                    // CJ/T-188 scanned path: serial and medium come from the fields Load filled
                    // from ScanCnID and C_MeterMedium.
                    Proc = "CJ/T-188";
                    Mod = "-";

                    db=(Byte)(MForm.MeterQuantity+1);
                    Folder = db.ToString();
                    // The scanned data length picks the layout: 9 selects four items taking 2 + 2
                    // + 4 + 1 = 9 registers; any other value selects ten items taking 21
                    // registers.
                    MyDataLen = MForm.ScanCnDataLen;
                    MForm.datatable_Meter.Rows.Add(Folder, Sn, Proc, Mod, Med, "", "", Cycle, "", MyDataLen.ToString(), "");
                    if(MForm.ScanCnDataLen == 9)
                    {
                        // With CurrentModAddr 0x0020 the items land at 0020, 0022, 0024 and 0028,
                        // and the next meter starts at 0x0029.
                        Rlen = MForm.CurrentModAddr;

                        // Each item's unit text is indexed by the matching unit code in
                        // ScanCnDataUnit.
                        MForm.datatable_Meter.Rows.Add("", "", "", "", "","8 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[0]], "", "Volume", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;
                        
                        MForm.datatable_Meter.Rows.Add("", "", "", "", "","8 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[1]], "", "Volume on the settlement date", Rlen.ToString("X4"), "");
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "14 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[2]], "", "Time Point", Rlen.ToString("X4"), "");
                        MForm.CurrentModAddr += 4;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "16 bit Binary", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[3]], "", "Status", Rlen.ToString("X4"), "");
                        MForm.CurrentModAddr += 1;


                        // CJ/T-188 record: [0] marker 0x02, [1] data length, [2] medium type,
                        // [3..9] seven ID bytes, then the unit codes from [10].
                        MForm.MeterTemp[0] = 0x02;
                        MForm.MeterTemp[1] = (byte)MForm.ScanCnDataLen;
                        MForm.MeterTemp[2] = (byte)MForm.ScanCnType;
                        for (i = 0; i < 7; i++)
                        {
                            MForm.MeterTemp[3 + i] = MForm.Cn_ID[i];
                        }
                        Array.Copy(MForm.ScanCnDataUnit, 0, MForm.MeterTemp, 10, 4);

                        // Clears indexes 14 to 63 so bytes left by an earlier, longer record do
                        // not remain after the four unit codes.
                        Array.Clear(MForm.MeterTemp, 14, 50);
                    }
                    else
                    {
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "8 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[0]], "", "Settlement day Energy", Rlen.ToString("X4"), "");

                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;
                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "8 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[1]], "", "Energy", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;
                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "8 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[2]], "", "Power", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "8 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[3]], "", "Volume Flow", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "8 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[4]], "", "Volume", Rlen.ToString("X4"), "");
                       
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "6 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[5]], "", "Flow Temperature", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "6 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[6]], "", "Return Temperature", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "6 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[7]], "", "Operating Time", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;
                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "14 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[8]], "", "Time Point", Rlen.ToString("X4"), "");
                       
                        MForm.CurrentModAddr+=4;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "16 bit Binary", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[9]], "", "Status", Rlen.ToString("X4"), "");
                        MForm.CurrentModAddr += 1;


                        MForm.MeterTemp[0] = 0x02;
                        MForm.MeterTemp[1] = (byte)MForm.ScanCnDataLen;
                        MForm.MeterTemp[2] = (byte)MForm.ScanCnType;
                        for (i = 0; i < 7; i++)
                        {
                            MForm.MeterTemp[3 + i] = MForm.Cn_ID[i];
                        }
                        // Ten unit codes go to indexes 10-19, and indexes 20-63 are cleared.
                        Array.Copy(MForm.ScanCnDataUnit, 0, MForm.MeterTemp, 10, 10);

                        Array.Clear(MForm.MeterTemp, 20, 44);
                    }
                    // Same slot rule as the EN-13757 branch; protocol code 0x02 and bit 1 of the
                    // mask mark CJ/T-188.
                    MForm.CurrentMeterIDs[MForm.MeterQuantity] = Sn;
                    MForm.CurrentMeterProtocols[MForm.MeterQuantity] = 0x02;
                    MForm.CurrentMeterMediums[MForm.MeterQuantity] = (byte)MForm.ScanCnType;
                    MForm.MeterQuantity++;
                    MForm.MeterProtocol |= 0x02;
                    MForm.MeterPollingTime = Convert.ToUInt16(Cycletxt.Text);
                }
               // Reset only after a successful scanned add, so the next Add runs the manual path
               // unless another scan sets it again.
               MForm.MeterScanned = false;
               // Closing raises FormClosing, which clears the main form's reference to this
               // window.
               Close();
            }
            else// Auto Scan Meter
            {

                // Manual path: the meter is found and read over the bus using the typed serial
                // number.
                if (this.Procbx.SelectedIndex == 0)
                {
                    Proc = "EN-13757";
                    // Mod stays "-" throughout this branch, so MeterTemp[2] receives 0xFD below.
                    Mod = "-";
                    // The first eight characters are read as four hex byte pairs. Shorter or
                    // non-hex text is refused here, before Substring and Convert.ToByte use it.
                    if ((Sn.Length < 8) || !ulong.TryParse(Sn.Substring(0, 8), System.Globalization.NumberStyles.AllowHexSpecifier, null, out ulong serial))
                    {
                        System.Windows.Forms.MessageBox.Show("Meter serial number is error!", "Add Meter",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                        return;
                    }
                    // First request: 0x01, command 0x2C, three zero bytes, then the four serial
                    // bytes in reverse pair order. Serial "12345678" is sent as 78 56 34 12, since
                    // m=4 takes Substring(6,2).
                    i=0;
                    Send[i++]=0x01;
                    Send[i++]=0x2C;
                    Send[i++]=0x00;//no address
                    Send[i++] = 0x00;
                    Send[i++] = 0x00;
                    for (m = 4; m > 0; m--)
                    {
                        Send[i++] = Convert.ToByte(Sn.Substring((m-1) *2,2),16);
                    }

                    // Zeroing the first two reply bytes keeps an earlier reply from passing the
                    // echo check if nothing new is written.
                    Redata[0]=0x00;
                    Redata[1]=0x00;
                    // The return value is the reply length, which must be exactly 3 and echo 0x01
                    // 0x2C.
                    Rlen=MForm.SendandReceive(i,Send,Redata);
                    if ((Redata[0]== 0x01) && (Redata[1]==0x2C) && (Rlen==3))
                    {
                        // Zero in the third reply byte means no meter answered. An odd value is
                        // rounded up, so 7 becomes 8.
                        db = Redata[2];
                        if (db == 0)//no meter
                        {
                            System.Windows.Forms.MessageBox.Show("Scan no meter!", "Add Meter",
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Error);
                            return;
                        }
                        else
                        {
                            if (db % 2 != 0)
                            {
                                db++;

                            }
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Scan meter fail!", "Add Meter",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                        return;
                    }




                    
                    // Second request: 0x01, command 0x2B, three zero bytes, then half the rounded
                    // value and the value itself. A value of 14 sends 7 and 14.
                    i = 0;
                    Send[i++] = 0x01;
                    Send[i++] = 0x2B;
                    Send[i++] = 0x00;//no address
                    Send[i++] = 0x00;
                    Send[i++] = 0x00;
                    Send[i++] = (byte)(db / 2);
                    Send[i++] = db;
                    Redata[0] = 0x00;
                    Redata[1] = 0x00;
                    
                    Rlen = MForm.SendandReceive(i, Send, Redata);
                    // The reply must echo 0x01 0x2B. A false result from Process_Eu_MeterData
                    // returns with no message and no rows added. The code below reads IsEuFixed,
                    // ScanEuID, Eu_ID, ScanEuType, MBlock and MeterTemp[9..10] as the description
                    // of this meter.
                    if ((Redata[0] == 0x01) && (Redata[1] == 0x2B))
                    {
                        if (MForm.Process_Eu_MeterData(Redata, Rlen)==false)
                        {
                            return;
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Read meter data fail!", "Add Meter",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                        return;
                    }

                    
                    
                    // The fixed and variable branches below repeat the scanned path's rows,
                    // addresses and MeterTemp layout, with 0xFD as the address byte.
                    if (MForm.IsEuFixed == true)
                    {
                        MyDataLen += 4;
                        Byte medium0 = (Byte)(((MForm.MeterTemp[9] & 0xc0) >> 6) | ((MForm.MeterTemp[10] & 0xc0) >> 4));
                        
                        db=(Byte)(MForm.MeterQuantity+1);
                        Folder = db.ToString();
                        Sn = MForm.ScanEuID;
                        Med = MForm.EU_FixedDataMedium[medium0];

                        MForm.datatable_Meter.Rows.Add(Folder, Sn, Proc, Mod, Med, "", "", Cycle, "", MyDataLen.ToString(), "");
                        MForm.MeterTemp[0] = 0x81;
                        MForm.MeterTemp[1] = (byte)MyDataLen;
                        // Mod is "-" on this path, so the address byte is 0xFD.
                        if (Mod == "-")
                        {
                            MForm.MeterTemp[2] = 0xFD;
                        }
                        else
                        {
                            MForm.MeterTemp[2] = (byte)Convert.ToInt32(Mod);
                        }
                        for (i = 0; i < 4; i++)
                        {
                            MForm.MeterTemp[3 + i] = MForm.Eu_ID[i];
                        }
                        MForm.MeterTemp[7] = medium0;
                        MForm.MeterTemp[8] = 2;

                        MForm.CurrentMeterIDs[MForm.MeterQuantity] = Sn;
                        MForm.CurrentMeterProtocols[MForm.MeterQuantity] = 0x01;
                        MForm.CurrentMeterMediums[MForm.MeterQuantity] = medium0;
                        MForm.MeterQuantity++;
                        MForm.MeterProtocol |= 0x01;
                        MForm.MeterPollingTime = Convert.ToUInt16(Cycletxt.Text);
                        Unit1 = MForm.EU_FixedDataValue[MForm.MeterTemp[9] & 0x3f];
                        
                        Rlen = MForm.CurrentModAddr;
                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "", Unit1, "", "Counter 1", Rlen.ToString("X4"), "");
                        Unit2 = MForm.EU_FixedDataValue[MForm.MeterTemp[10] & 0x3f];
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;
                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "", Unit2, "", "Counter 2", Rlen.ToString("X4"), "");
                        MForm.CurrentModAddr += 2;
                        MForm.currentEuMeterNum++;
                    }
                    else
                    {
                        db=(Byte)(MForm.MeterQuantity+1);
                       Folder=db.ToString();
                       Sn=MForm.ScanEuID;
                       foreach (_mbus_data_record datarecord in MForm.MBlock)
                       {
                           int datalen = datarecord.data_len;

                           if (datalen % 2 == 0)
                           {
                               MyDataLen += datalen / 2;
                           }
                           else
                           {
                               MyDataLen += (datalen + 1) / 2;
                           }

                       }
                       Med=E_MeterMedium[(byte)MForm.ScanEuType];
                       MForm.datatable_Meter.Rows.Add(Folder, Sn, Proc, Mod, Med, "", "", Cycle, "", MyDataLen.ToString(),"");

                       foreach (_mbus_data_record datarecord in MForm.MBlock)
                       {
                           if (datarecord.data_len != 0)
                           {
                               Unit = "";
                               Format = MForm.EU_Unit[datarecord.drh.dib.dif & 0x0F];
                               if (datarecord.drh.dib.dif != 0x0F)
                               {
                                   Unit = MForm.EU_VariableDataValue[(datarecord.drh.vib.vif & 0x7f)];
                                   Description = MForm.EU_Description[(datarecord.drh.vib.vif & 0x7f)];
                               }
                               else
                               {
                                   Unit = "";
                                   // Unlike the scanned path, a 0x0F record is labelled
                                   // "Manufacturer define" here.
                                   Description = "Manufacturer define";
                               }
                               db = (byte)(datarecord.drh.dib.dif);
                               DifVif = db.ToString("X2");
                               if (datarecord.drh.dib.ndife != 0)
                               {
                                   for (int kl = 0; kl < datarecord.drh.dib.ndife; kl++)
                                   {
                                       DifVif += datarecord.drh.dib.dife[kl].ToString("X2");
                                   }
                               }

                               db = (byte)(datarecord.drh.vib.vif);
                               DifVif += db.ToString("X2");
                               if (datarecord.drh.vib.nvife != 0)
                               {
                                   for (int kl = 0; kl < datarecord.drh.vib.nvife; kl++)
                                   {
                                       DifVif += datarecord.drh.vib.vife[kl].ToString("X2");
                                   }
                               }

                               


                               Rlen = MForm.CurrentModAddr;

                        

                               MForm.datatable_Meter.Rows.Add("", "", "", "", "", Format, Unit, "", Description, Rlen.ToString("X4"), DifVif);
                               if (datarecord.data_len % 2 == 0)
                               {
                                   MForm.CurrentModAddr += datarecord.data_len / 2;
                               }
                               else
                               {
                                   MForm.CurrentModAddr += (datarecord.data_len + 1) / 2;
                               }
                           }

                           MForm.MeterTemp[9 + (m++)] = datarecord.drh.dib.dif;
                           if (datarecord.drh.dib.dif == 0x0f || datarecord.drh.dib.dif == 0x1f)
                           {
                               MForm.MeterTemp[9 + (m++)] = (byte)(datarecord.data_len);
                           }

                           if (datarecord.drh.dib.dife != null)
                           {
                               for (int kl = 0; kl < datarecord.drh.dib.ndife; kl++)
                               {
                                   MForm.MeterTemp[9 + (m++)] = datarecord.drh.dib.dife[kl];
                               }
                           }

                           if (datarecord.drh.dib.dif != 0x0f && datarecord.drh.dib.dif != 0x1f)
                           {
                               MForm.MeterTemp[9 + (m++)] = datarecord.drh.vib.vif;
                           }
                            if (datarecord.drh.vib.vife != null)
                                {
                                    for (int kl = 0; kl < datarecord.drh.vib.nvife; kl++)
                                    {
                                        MForm.MeterTemp[9 + (m++)] = datarecord.drh.vib.vife[kl];
                                    }
                                }
                           
                       }




                       MForm.MeterTemp[0]=0x01;
                       MForm.MeterTemp[1]=(byte)MyDataLen;
                       // As above, this path stores 0xFD as the address byte.
                       if (Mod == "-")
                       {
                           MForm.MeterTemp[2] = 0xFD;
                       }
                       else
                       {
                           MForm.MeterTemp[2] = (byte)Convert.ToInt32(Mod);
                       }

                       for(i=0;i<4;i++)
                       {
                           MForm.MeterTemp[3+i]=MForm.Eu_ID[i];
                       }
                       MForm.MeterTemp[7]=(byte)MForm.ScanEuType;
                       MForm.MeterTemp[8]=(byte)m;
                       
                       MForm.CurrentMeterIDs[MForm.MeterQuantity]=Sn;
                       MForm.CurrentMeterProtocols[MForm.MeterQuantity] = 0x01;
                       MForm.CurrentMeterMediums[MForm.MeterQuantity] =(byte)MForm.ScanEuType;
                       MForm.MeterQuantity++;
                       MForm.MeterProtocol |= 0x01;
                       MForm.MeterPollingTime = Convert.ToUInt16(Cycletxt.Text);
                       MForm.currentEuMeterNum++;
                       MForm.MBlock.Clear();
                    }

                }
                else
                {
                    // Manual CJ/T-188 path: the medium chosen in the combo box is sent with the
                    // serial.
                    Proc = "CJ/T-188";
                    Mod = "-";

                    db=(Byte)(MForm.MeterQuantity+1);
                    Folder = db.ToString();
                    
                    // Same check as the EN-13757 branch, but for 14 hex characters, which become
                    // seven ID bytes.
                    if ((Sn.Length < 14) || !ulong.TryParse(Sn.Substring(0, 14), System.Globalization.NumberStyles.AllowHexSpecifier, null, out ulong serial))
                    {
                        System.Windows.Forms.MessageBox.Show("Meter serial number is error!", "Add Meter",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                        return;
                    }
                    // The medium code is read from the first two characters of the item text as
                    // hex: "10H. Cold water" gives 0x10. Only the C_MeterMedium entries have that
                    // form, and they are the ones listed when CJ/T-188 is chosen.
                    Byte MedType = (Byte)Convert.ToInt16(Mediumcbx.Text.Substring(0, 2), 16);
                    // Scan request: 0x01, command 0x2D, three zero bytes, the medium code, then
                    // seven serial bytes in reverse pair order. "11223344556677" is sent as 77 66
                    // 55 44 33 22 11.
                    i = 0;
                    Send[i++] = 0x01;
                    Send[i++] = 0x2D;
                    Send[i++] = 0x00;//no address
                    Send[i++] = 0x00;
                    Send[i++] = 0x00;
                    Send[i++] = MedType;
                    for (m = 7; m > 0; m--)
                    {
                        Send[i++] = Convert.ToByte(Sn.Substring((m - 1) * 2, 2), 16);
                    }

                    Redata[0] = 0x00;
                    Redata[1] = 0x00;
                    Rlen = MForm.SendandReceive(i, Send, Redata);
                    // Same three-byte reply rule as the EN-13757 scan: zero means no meter, and an
                    // odd value is rounded up to even.
                    if ((Redata[0] == 0x01) && (Redata[1] == 0x2D) && (Rlen==3))
                    {

                        db = Redata[2];
                        if (db == 0x00)
                        {

                            System.Windows.Forms.MessageBox.Show("Scan no meter!", "Add Meter",
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Error);
                            return;
                        }
                        else
                        {
                            if (db % 2 != 0)
                            {
                                db++;

                            }
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Scan meter fail!", "Add Meter",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                        return;
                    }


                    // The data request has the same form as in the EN-13757 path.
                    i = 0;
                    Send[i++] = 0x01;
                    Send[i++] = 0x2B;
                    Send[i++] = 0x00;//no address
                    Send[i++] = 0x00;
                    Send[i++] = 0x00;
                    Send[i++] = (byte)(db / 2);
                    Send[i++] = db;
                    Redata[0] = 0x00;
                    Redata[1] = 0x00;
                    
                    Rlen = MForm.SendandReceive(i, Send, Redata);
                    if ((Redata[0] == 0x01) && (Redata[1] == 0x2B))
                    {
                        // On false, returns with no message. The code after this reads
                        // ScanCnDataLen, ScanCnType, Cn_ID and ScanCnDataUnit.
                        if (MForm.Process_Cn_MeterData(Redata, Rlen)==false)
                        {
                            return;
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Read meter data fail!", "Add Meter",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                        return;
                    }

                    // Here the record header is written before the rows are added; the unit codes
                    // and the clearing follow inside each layout branch.
                    MForm.MeterTemp[0] = 0x02;
                    MForm.MeterTemp[1] = (byte)MForm.ScanCnDataLen;
                    MForm.MeterTemp[2] = (byte)MForm.ScanCnType;
                    for (i = 0; i < 7; i++)
                    {
                        MForm.MeterTemp[3 + i] = MForm.Cn_ID[i];
                    }

                    MyDataLen = MForm.ScanCnDataLen;
                    // The header row uses the typed serial and the selected medium text, not
                    // values from the reply.
                    MForm.datatable_Meter.Rows.Add(Folder, Sn, Proc, Mod, Med, "", "", Cycle, "", MyDataLen.ToString(),"");
                    // Same two layouts and register sizes as the scanned CJ/T-188 path.
                    if (MForm.ScanCnDataLen == 9)
                    {
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "8 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[0]], "", "Volume", Rlen.ToString("X4"), "");
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;
                        
                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "8 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[1]], "", "Volume on the settlement date", Rlen.ToString("X4"), "");
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "14 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[2]], "", "Time Point", Rlen.ToString("X4"), "");
                        MForm.CurrentModAddr += 4;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "16 bit Binary", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[3]], "", "Status", Rlen.ToString("X4"), "");
                        MForm.CurrentModAddr += 1;

                        Array.Copy(MForm.ScanCnDataUnit, 0, MForm.MeterTemp, 10, 4);

                        Array.Clear(MForm.MeterTemp, 14, 50);
                    }
                    else
                    {
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "8 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[0]], "", "Settlement day Energy", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;
                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "8 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[1]], "", "Energy", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;
                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "8 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[2]], "", "Power", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "8 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[3]], "", "Volume Flow", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "8 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[4]], "", "Volume", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "6 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[5]], "", "Flow Temperature", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "6 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[6]], "", "Return Temperature", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "6 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[7]], "", "Operating Time", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 2;
                        Rlen = MForm.CurrentModAddr;
                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "14 digit BCD", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[8]], "", "Time Point", Rlen.ToString("X4"), "");
                        
                        MForm.CurrentModAddr += 4;
                        Rlen = MForm.CurrentModAddr;

                        MForm.datatable_Meter.Rows.Add("", "", "", "", "", "16 bit Binary", MForm.CN_FixedDataValue[MForm.ScanCnDataUnit[9]], "", "Status", Rlen.ToString("X4"), "");
                        MForm.CurrentModAddr += 1;


                        Array.Copy(MForm.ScanCnDataUnit, 0, MForm.MeterTemp, 10, 10);

                        Array.Clear(MForm.MeterTemp, 20, 44);
                    }
                    MForm.CurrentMeterIDs[MForm.MeterQuantity] = Sn;
                    MForm.CurrentMeterProtocols[MForm.MeterQuantity] = 0x02;
                    MForm.CurrentMeterMediums[MForm.MeterQuantity] =(byte)MForm.ScanCnType;
                    MForm.MeterQuantity++;
                    MForm.MeterProtocol |= 0x02;
                    MForm.MeterPollingTime = Convert.ToUInt16(Cycletxt.Text);
                }
                // Reached only when every request and parse above succeeded.
                Close();
            }
        }

        /// <summary>
        /// Marks the dialog as not completed; no meter data is changed here.
        /// </summary>
        private void btn_AddMeter_Cel_Click(object sender, EventArgs e)
        {
            MForm.FormMeterSetOK = false;
            this.Close();
        }

        /// <summary>
        /// Does nothing while a scan result is pending, so the values locked by Load stay.
        /// Otherwise it rebuilds the medium list for the chosen protocol. The EN-13757 list is
        /// disabled because that medium comes from the meter's reply; the CJ/T-188 list is enabled
        /// because its code goes into the scan request.
        /// </summary>
        private void Procbx_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (MForm.MeterScanned == true)
            {
                return;
            }
            Mediumcbx.Items.Clear();
            if (this.Procbx.SelectedIndex == 0)
            {
                // Empty padding entries are skipped, so list positions no longer equal medium
                // codes; the request reads the code from the text instead.
                foreach (string s in E_MeterMedium)
                {
                    if (s != "")
                    {
                        Mediumcbx.Items.Add(s);
                    }
                }
                Mediumcbx.Enabled = false;
            }
            else
            {
                foreach (string s in C_MeterMedium)
                {
                    if (s != "")
                    {
                        Mediumcbx.Items.Add(s);
                    }
                }
                Mediumcbx.Enabled = true;
            }
            // Resets the address to "--" and locks it; in Load's manual path the caller then
            // selects index 1.
            Addrcbx.SelectedIndex = 0;
            Mediumcbx.SelectedIndex = 0;
            Addrcbx.Enabled = false;
            Sntxt.Enabled = true;
        }

        /// <summary>
        /// Runs on every close, whether through OK, Cancel or the window's close button.
        /// </summary>
        private void Form_Meter_FormClosing(object sender, FormClosingEventArgs e)
        {
            MForm.MeterForm= null;
        }

        /// <summary>
        /// On each timer tick (5000 ms per the designer), sets serial "020431" plus a two-digit
        /// counter and runs the OK handler. The serials run 02043100, 02043101 and so on, and the
        /// timer stops after counter 99.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            Sntxt.Text = "020431" + t_meter_i.ToString("00");
            this.btn_AddMeter_Click(sender, e);
            t_meter_i++;
            if (t_meter_i >= 100)
                timer1.Enabled = false;
            
        }
        /// <summary>
        /// Tick counter starting at 0 (field default); it is never reset, so re-enabling the timer
        /// after it stops does not restart the sequence.
        /// </summary>
        private int t_meter_i;
        /// <summary>
        /// button1 is hidden in the designer; a click only starts the timer.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            timer1.Enabled = true;
            
        }
    }
}
