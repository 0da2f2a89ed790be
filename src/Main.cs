namespace MBus_Utility
{
    using ADODB;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.OleDb;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.IO.Ports;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;

    public class Main : Form
    {
        private IContainer components = null;
        private TabControl Devicetab;
        private Label lab_Data;
        private Label lab_MBus;
        private Label lab_Serial;
        private DataGridView datagridview_ShowFormat;
        private Label lab_FwVer;
        private TextBox txt_FwVer;
        public IPEndPoint Host_IP;
        public TcpClient Modbus_Client;
        public bool Is_Ethernet_Connect;
        public bool Connect_Flag;
        public SerialPort COMPort;
        private Label lab_Modbus_NodeID;
        private TextBox txt_Modbus_NodeID;
        private Button btn_Modbus_NodeID;
        private Label[] lab_MBus_Switch;
        private TextBox[] txt_MBus_Baud;
        private Button[] btn_MBus_Set;
        private Label[] lab_Com_Switch;
        private TextBox[] txt_Com_Baud;
        private Button[] btn_Com_Set;
        private Label lab_ModbusTCP_IP;
        private Label lab_ModbusTCP_Mask;
        private Label lab_ModbusTCP_Gateway;
        private TextBox[] txt_ModbusTCP_IP;
        private TextBox[] txt_ModbusTCP_Mask;
        private TextBox[] txt_ModbusTCP_Gateway;
        private Button btn_IPConfig;
        public Setting Setting_Form;
        public Startup Startup_Form;
        public byte[] ModbusTCP_IP;
        public byte[] ModbusTCP_Mask;
        public byte[] ModbusTCP_Gateway;
        public byte[] Eu_ID;
        public byte[] Cn_ID;
        public string[] CurrentMeterIDs;
        public byte[] CurrentMeterProtocols;
        public byte[] CurrentMeterMediums;
        public byte SelectToDelete;
        public byte[] MeterTemp;
        private bool[] ModifyFlag;
        public byte CRCHi;
        public byte CRCLo;
        public byte FDR;
        public byte DLM;
        public byte DLL;
        public byte LCR;
        public int CurrentModAddr;
        public int EEPModAddr;
        public List<MeterEEP> MeterEEPData;
        public byte[,] MeterData;
        public byte MeterQuantity;
        public byte MeterProtocol;
        public ushort MeterPollingTime;

        public byte[] MeterTmpeData;
        public string ScanEuID;
        public int ScanEuType;
        public int ScanEuDataLen;
        public int ScanEuDataNum;
        public int ScanEuAddr;
        public string ScanCnID;
        public int ScanCnType;
        public int ScanCnDataLen;
        public int ScanCnDataNum;
        public byte[] ScanCnDataUnit;
        public bool ScanEuMeter;
        public bool ScanCnMeter;
        public bool MeterScanned;
        public DataTable datatable_Meter;
        public DataGridView datagridview_Meter;
        private Button[] MeterButton;
        public DataGridViewButtonColumn _DGVBtn;
        public bool FormMeterSetOK;
        public int currentEuDataNum;
        public int currentEuMeterNum;
        public int[] EuMeterfunc;
        public int[] EuMeterdecrip;
        public int[] EuMeterunit;
        public int[] EuMeterunitlen;
        public int[,] EuMeterDIF;
        public int[,] EuMeterVIF;
        public int[,] EuMeterStoreLen;
        public int[] EuMeterTotolVarible;
        public string txtFileName;
        public Form_Meter MeterForm;
        public Form_Delete DeleteForm;
        public bool IsEuFixed;
        public string[] CN_FixedDataValue = new string[] { 
            "", "J", "Wh", "", "", "kWh", "", "", "MWh", "", "MWh x 100", "kJ", "", "", "MJ", "", "", "GJ", "", "GJ x 100",
            "W", "", "", "kW", "", "", "MW",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "",
            "L", "", "", "m³", "", "", "", "", "", "L/h", "", "", "m³/h", "", "", "", "", "", "", "", "Time", "hr", 
            "0.01 ℃"
         };
        public string[] EU_FixedDataValue = new string[] { 
            "h,m,s", "D,M,Y", "Wh", "Wh * 10", "Wh * 100", "kWh", "kWh * 10", "kWh * 100", "MWh", "MWh * 10", "MWh * 100", "kJ", "kJ * 10", "kJ * 100", "MJ", "MJ * 10", "MJ * 100", "GJ", "GJ * 10", "GJ * 100", "W", "W * 10", 
            "W * 100", "kW", "kW * 10", "kW * 100", "MW", "MW * 10", "MW * 100", "kJ/h", "kJ/h * 10", "kJ/h * 100", "MJ/h", "MJ/h * 10", "MJ/h * 100", "GJ/h", "GJ/h * 10", "GJ/h * 100", "ml", "ml * 10", "ml * 100", "l", "l * 10", "l * 100", 
            "m³", "m³* 10", "m³* 100", "ml/h", "ml/h * 10", "ml/h * 100", "l/h", "l/h * 10", "l/h * 100", "m³/h", "m³/h* 10", "m³/h* 100", "℃* 10³", "units for HCA", "reserved", "reserved", "reserved", "reserved", "same but historic", "without units"
         };
        public string[] EU_FixedDataMedium = new string[] { "0.Other", "1.Oil", "2.Electricity", "3.Gas", "4.Heat", "5.Steam", "6.Hot Water", "7.Water", "8.H.C.A.", "9.Reserved", "10.Gas Mode 2", "11.Heat Mode 2", "12.Hot Water Mode 2", "13.Water Mode 2", "14.H.C.A. Mode 2", "15.Reserved" };
        public string[] EU_VariableDataValue = new string[] { 
            "10⁻³ Wh", "10⁻² Wh", "10⁻¹ Wh", "Wh", "10¹ Wh", "10² Wh", "10³ Wh", "10⁴ Wh", "J", "10 J", "10² J", "10³ J", "10⁴ J", "10⁵ J", "10⁶ J", "10⁷ J", "10⁻⁶ m³", "10⁻⁵ m³", "10⁻⁴ m³", "10⁻³ m³", 
            "10⁻² m³", "10⁻¹ m³", "m³", "10 m³", "10⁻³ Kg", "10⁻² Kg", "10⁻¹ Kg", "Kg", "10¹ Kg", "10² Kg", "10³ Kg", "10⁴ Kg", "seconds", "minutes", "hours", "days", "seconds", "minutes", "hours", "days", "10⁻³ W", "10⁻² W", 
            "10⁻¹ W", "W", "10¹ W", "10² W", "10³ W", "10⁴ W", "J/h", "10 J/h", "10² J/h", "10³ J/h", "10⁴ J/h", "10⁵ J/h", "10⁶ J/h", "10⁷ J/h", "10⁻⁶ m³/h", "10⁻⁵ m³/h", "10⁻⁴ m³/h", "10⁻³ m³/h", "10⁻² m³/h", "10⁻¹ m³/h", 
            "m³/h", "10 m³/h", "10⁻⁷ m³/min", "10⁻⁶ m³/min", "10⁻⁵ m³/min", "10⁻⁴ m³/min", "10⁻³ m³/min", "10⁻² m³/min", "10⁻¹ m³/min", "m³/min", "10⁻⁹ m³/s", "10⁻⁸ m³/s", "10⁻⁷ m³/s", "10⁻⁶ m³/s", "10⁻⁵ m³/s", "0⁻⁴ m³/s", 
            "0⁻³ m³/s", "0⁻² m³/s", "10⁻³ Kg/h", "10⁻² Kg/h", "10⁻¹ Kg/h", "Kg/h", "10¹ Kg/h", "10² Kg/h", "10³ Kg/h", "10⁴ Kg/h", "10⁻³ ℃", "10⁻² ℃", "10⁻¹ ℃", "℃", "10⁻³ ℃", "10⁻² ℃", "10⁻¹ ℃", "℃", 
            "10⁻³ K", "10⁻² K", "10⁻¹ K", "K", "10⁻³ ℃", "10⁻² ℃", "10⁻¹ ℃", "℃", "10⁻³ bar", "10⁻² bar", "10⁻¹ bar", "bar", "date", "time & date", "", "", "seconds", "minutes", "hours", "days", 
            "seconds", "minutes", "hours", "days", "", "", "", "", "", "", "", ""
         };
        public string[] EU_Unit = new string[] { "No data", "8 Bit Integer", "16 Bit Integer", "24 Bit Integer", "32 Bit Integer", "32 Bit Real", "48 Bit Integer", "64 Bit Integer", "Selection for Readout", "2 digit BCD", "4 digit BCD", "6 digit BCD", "8 digit BCD", "variable length", "12 digit BCD", "Special Functions" };
        public int[] EU_UnitLen = new int[] { 0, 1, 2, 3, 4, 4, 6, 8, 0, 1, 2, 3, 4, 0, 6, 0 };
        public string[] EU_Description = new string[] { 
            "Energy", "Energy", "Energy", "Energy", "Energy", "Energy", "Energy", "Energy", "Energy", "Energy", "Energy", "Energy", "Energy", "Energy", "Energy", "Energy", "Volume", "Volume", "Volume", "Volume", "Volume", "Volume", "Volume", "Volume", "Mass", "Mass", "Mass", "Mass", 
            "Mass", "Mass", "Mass", "Mass", "On Time", "On Time", "On Time", "On Time", "Operating Time", "Operating Time", "Operating Time", "Operating Time", "Power", "Power", "Power", "Power", "Power", "Power", "Power", "Power", "Power", "Power", "Power", "Power", 
            "Power", "Power", "Power", "Power", "Volume Flow", "Volume Flow", "Volume Flow", "Volume Flow", "Volume Flow", "Volume Flow", "Volume Flow", "Volume Flow", "Volume Flow ext.", "Volume Flow ext.", "Volume Flow ext.", "Volume Flow ext.", "Volume Flow ext.", "Volume Flow ext.", "Volume Flow ext.", "Volume Flow ext.", "Volume Flow ext.", "Volume Flow ext.", "Volume Flow ext.", "Volume Flow ext.", 
            "Volume Flow ext.", "Volume Flow ext.", "Volume Flow ext.", "Volume Flow ext.", "Mass flow", "Mass flow", "Mass flow", "Mass flow", "Mass flow", "Mass flow", "Mass flow", "Mass flow", "Flow Temperature", "Flow Temperature", "Flow Temperature", "Flow Temperature", "Return Temperature", "Return Temperature", "Return Temperature", "Return Temperature", "Temperature Difference", "Temperature Difference", "Temperature Difference", "Temperature Difference", 
            "External Temperature", "External Temperature", "External Temperature", "External Temperature", "Pressure", "Pressure", "Pressure", "Pressure", "Time Point", "Time Point", "Units for H.C.A.", "Reserved", "Averaging Duration", "Averaging Duration", "Averaging Duration", "Averaging Duration", "Actuality Duration", "Actuality Duration", "Actuality Duration", "Actuality Duration", 
            "Fabrication No", "(Enhanced)", "Bus Address", "Extension of VIF", "VIF in following string", "Extension of VIF", "Any VIF", "Manufacturer Specific"
         };
        public string[] EU_Function = new string[] { "Ins.", "Max.", "Min.", "Value during error state" };

        public _mbus_frame mbus_Frame = new _mbus_frame();
        public _mbus_data_fixed MFixed = new _mbus_data_fixed();
        public struct MeterEEP
        {
            public byte[] eepdata;
        }
        public struct _mbus_frame
        {
            public byte start1;
            public byte length1;
            public byte length2;
            public byte start2;
            public byte control;
            public byte address;
            public byte control_information;
            public byte checksum;
            public byte stop;
            public byte[] data;
            public int data_size;
            public int type;
        }
        public struct _mbus_data_variable_header
        {
            public byte[] id_bcd;
            public byte[] manufacturer;
            public byte version;
            public byte medium;
            public byte access_no;
            public byte status;
            public byte[] signature;
        }
        public struct _mbus_data_variable
        {
            public _mbus_data_variable_header header;
            public _mbus_data_record[] record;
            public int nrecords;
            public byte[] data;
            public int data_len;
            public byte more_records_follow;
        }

        private ushort[] Crc16_Table = new ushort[256];
        public LinkedList<_mbus_data_record> MBlock;

        public LinkedList<_mbus_data_record> MBlockLoad;

        public LinkedList<_mblock_data> MBusMeter;
        public Main(Startup s_form)
        {
            this.InitializeComponent();
            this.Startup_Form = s_form;
            this.Setting_Form = new Setting();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Devicetab = new TabControl();
            base.SuspendLayout();
            this.Devicetab.Font = new Font("PMingLiU", 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.Devicetab.Location = new Point(12, 34);
            this.Devicetab.Name = "Devicetab";
            this.Devicetab.SelectedIndex = 0;
            this.Devicetab.Size = new Size(646, 459);
            this.Devicetab.TabIndex = 0;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(669, 504);
            base.Controls.Add(this.Devicetab);
            base.Name = "Main";
            this.Text = "M-Bus Utility v1.20";
            base.Load += new EventHandler(this.Main_Load);
            base.FormClosed += new FormClosedEventHandler(this.Main_FormClosed);
            base.ResumeLayout(false);
        }

        private void Main_Load(object sender, EventArgs e)
        {
            int i;
            int rxLen = 0;
            int txLen = 0;
            byte[] txbuf = new byte[20];
            byte[] rxbuf = new byte[0x200];
            string[] display = new string[4];
            Font boldFont = new Font("新細明體", 9f, FontStyle.Bold);
            this.lab_MBus_Switch = new Label[16];
            this.txt_MBus_Baud = new TextBox[16];
            this.btn_MBus_Set = new Button[6];
            this.lab_Com_Switch = new Label[16];
            this.txt_Com_Baud = new TextBox[16];
            this.btn_Com_Set = new Button[6];
            this.lab_Data = new Label();
            this.lab_MBus = new Label();
            this.lab_Serial = new Label();
            this.lab_FwVer = new Label();
            this.txt_FwVer = new TextBox();
            this.lab_Modbus_NodeID = new Label();
            this.txt_Modbus_NodeID = new TextBox();
            this.btn_Modbus_NodeID = new Button();
            this.btn_IPConfig = new Button();
            this.ModifyFlag = new bool[12];
            this.MeterTemp = new byte[0x80];
            this.Eu_ID = new byte[4];
            this.Cn_ID = new byte[7];
            this.ModbusTCP_IP = new byte[4];
            this.ModbusTCP_Mask = new byte[4];
            this.ModbusTCP_Gateway = new byte[4];
            this.txt_ModbusTCP_IP = new TextBox[4];
            this.txt_ModbusTCP_Mask = new TextBox[4];
            this.txt_ModbusTCP_Gateway = new TextBox[4];
            this.lab_ModbusTCP_IP = new Label();
            this.lab_ModbusTCP_Mask = new Label();
            this.lab_ModbusTCP_Gateway = new Label();
            this.CurrentMeterIDs = new string[100];
            this.CurrentMeterProtocols = new byte[100];
            this.CurrentMeterMediums = new byte[100];
            this.MeterData = new byte[100, 0x80];
            this.SelectToDelete = 0xff;
            this.CurrentModAddr = 0;
            this.EEPModAddr = 0;
            this.MeterEEPData = new List<MeterEEP>();
            this.EuMeterfunc = new int[20];
            this.EuMeterdecrip = new int[20];
            this.EuMeterunit = new int[50];
            this.EuMeterunitlen = new int[50];
            this.EuMeterDIF = new int[100, 20];
            this.EuMeterVIF = new int[100, 20];
            this.EuMeterStoreLen = new int[100, 20];
            this.EuMeterTotolVarible = new int[100];
            this.currentEuMeterNum = 0;
            this.ScanEuMeter = false;
            this.ScanCnMeter = false;
            this.MeterScanned = false;
            this.IsEuFixed = false;
            this.currentEuDataNum = 0;
            this.MeterButton = new Button[7];
            this.MeterTmpeData = new byte[0x40];
            TabPage tabModule = new TabPage();
            TabPage tabMeter = new TabPage();
            GroupBox groupSwitch = new GroupBox();
            this.FormMeterSetOK = false;
            this._DGVBtn = new DataGridViewButtonColumn();
            this.mbus_Frame.data = new byte[0xfc];
            this.MBlock = new LinkedList<_mbus_data_record>();
            this.MBlockLoad = new LinkedList<_mbus_data_record>();
            this.MBusMeter = new LinkedList<_mblock_data>();
            this.FDR = this.DLM = this.DLL = this.LCR = 0;

            this.lab_Data.Text = "Support Data Format";
            this.lab_Data.Size = new Size(200, 24);
            this.lab_Data.Location = new Point(240, 2);
            tabModule.Controls.Add(this.lab_Data);
            this.datagridview_ShowFormat = new DataGridView();
            this.datagridview_ShowFormat.Name = "formatDataGridView";
            this.datagridview_ShowFormat.Location = new Point(180, 26);
            this.datagridview_ShowFormat.Size = new Size(300, 42);
            this.datagridview_ShowFormat.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.datagridview_ShowFormat.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            this.datagridview_ShowFormat.ColumnCount = 3;
            this.datagridview_ShowFormat.Columns[0].Name = "Data bit";
            this.datagridview_ShowFormat.Columns[1].Name = "Parity bit";
            this.datagridview_ShowFormat.Columns[2].Name = "Stop bit";
            this.datagridview_ShowFormat.Rows.Add(new object[] { "5,6,7,8", "n,e,o,1,0", "1 or 2" });
            this.datagridview_ShowFormat.ClearSelection();
            this.datagridview_ShowFormat.ScrollBars = ScrollBars.None;
            this.datagridview_ShowFormat.BorderStyle = BorderStyle.None;
            this.datagridview_ShowFormat.AllowUserToAddRows = false;
            this.datagridview_ShowFormat.RowHeadersVisible = false;
            this.datagridview_ShowFormat.DefaultCellStyle.BackColor = Color.LightGray;
            tabModule.Controls.Add(this.datagridview_ShowFormat);

            txLen = 0;
            txbuf[txLen++] = 1;
            txbuf[txLen++] = 0x18;
            txbuf[txLen++] = 0;
            txbuf[txLen++] = 0;
            txbuf[txLen++] = 0;
            txbuf[txLen++] = 3;
            rxLen = this.SendandReceive(txLen, txbuf, rxbuf);
            if (rxLen != 9)
            {
                MessageBox.Show("Read module name fail!", "Connect module", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Application.Exit();
                return;
            }
            tabMeter.Text = "Meter";
            int moduleId = ((rxbuf[3] << 8) & 0xff00) + rxbuf[4];
            bool isGW7838 = moduleId == 0x7838;
            switch (moduleId)
            {
                case 0x7590:
                    tabModule.Text = "I-7590";
                    break;

                case 0x7828:
                case 0x7838:
                    tabModule.Text = isGW7838 ? "GW-7838" : "GW-7828";
                    this.lab_Modbus_NodeID.Text = "Node ID (Hex)";
                    this.lab_Modbus_NodeID.Size = new Size(160, 16);
                    this.lab_Modbus_NodeID.Location = new Point(500, 6);
                    this.txt_Modbus_NodeID.Size = new Size(40, 16);
                    this.txt_Modbus_NodeID.Location = new Point(510, 25);
                    this.btn_Modbus_NodeID.Font = boldFont;
                    this.btn_Modbus_NodeID.Text = "Set";
                    this.btn_Modbus_NodeID.Size = new Size(40, 28);
                    this.btn_Modbus_NodeID.Location = new Point(570, 25);
                    this.btn_Modbus_NodeID.Click += new EventHandler(this.btn_Modbus_NodeID_Click);
                    tabModule.Controls.Add(this.lab_Modbus_NodeID);
                    tabModule.Controls.Add(this.txt_Modbus_NodeID);
                    tabModule.Controls.Add(this.btn_Modbus_NodeID);
                    if (isGW7838)
                    {
                        this.btn_IPConfig.Font = boldFont;
                        this.btn_IPConfig.Text = "Network Setting Modify";
                        this.btn_IPConfig.Size = new Size(160, 25);
                        this.btn_IPConfig.Location = new Point(400, 360);
                        this.btn_IPConfig.Click += new EventHandler(this.btn_IPConfig_Click);
                        tabModule.Controls.Add(this.btn_IPConfig);
                    }
                    break;
            }
            this.txt_FwVer.Text = rxbuf[7].ToString("X") + "." + rxbuf[8].ToString("X2");
            this.txt_FwVer.Size = new Size(140, 16);
            this.txt_FwVer.Location = new Point(10, 25);
            tabModule.Controls.Add(this.txt_FwVer);
            this.lab_FwVer.Text = "Firmware Version";
            this.lab_FwVer.Size = new Size(140, 16);
            this.lab_FwVer.Location = new Point(10, 6);
            tabModule.Controls.Add(this.lab_FwVer);
            this.lab_MBus.Text = isGW7838 ? "M-Bus/RS-232 Baud Rate" : "M-Bus Baud Rate";
            this.lab_MBus.Size = new Size(200, 16);
            this.lab_MBus.Location = new Point(90, 94);
            tabModule.Controls.Add(this.lab_MBus);
            this.lab_Serial.Text = "RS232/422/485 Baud Rate";
            this.lab_Serial.Size = new Size(200, 16);
            this.lab_Serial.Location = new Point(360, 94);
            tabModule.Controls.Add(this.lab_Serial);
            groupSwitch.Text = "Rotary switch mapping table";
            groupSwitch.Size = isGW7838 ? new Size(314, 353) : new Size(627, 353);
            groupSwitch.Location = new Point(8, 74);
            tabModule.Controls.Add(groupSwitch);
            for (i = 0; i < 7; i++)
            {
                this.MeterButton[i] = new Button();
                this.MeterButton[i].Font = boldFont;
                this.MeterButton[i].Size = new Size(75, 24);
            }
            for (i = 0; i < 16; i++)
            {
                int row = (i < 8) ? i : (i - 8);
                this.lab_MBus_Switch[i] = new Label();
                this.lab_MBus_Switch[i].Font = boldFont;
                this.lab_MBus_Switch[i].Size = new Size(30, 16);
                this.lab_MBus_Switch[i].Text = i.ToString("X") + " : ";
                this.lab_MBus_Switch[i].Location = new Point((i < 8) ? 10 : 145, 45 + (40 * row));
                groupSwitch.Controls.Add(this.lab_MBus_Switch[i]);
                this.txt_MBus_Baud[i] = new TextBox();
                this.txt_MBus_Baud[i].Font = boldFont;
                this.txt_MBus_Baud[i].Size = new Size(85, 16);
                this.txt_MBus_Baud[i].Location = new Point((i < 8) ? 40 : 175, 43 + (40 * row));
                groupSwitch.Controls.Add(this.txt_MBus_Baud[i]);
                this.lab_Com_Switch[i] = new Label();
                this.lab_Com_Switch[i].Font = boldFont;
                this.lab_Com_Switch[i].Size = new Size(30, 16);
                this.lab_Com_Switch[i].Text = i.ToString("X") + " : ";
                this.lab_Com_Switch[i].Location = new Point((i < 8) ? 325 : 460, 45 + (40 * row));
                groupSwitch.Controls.Add(this.lab_Com_Switch[i]);
                this.txt_Com_Baud[i] = new TextBox();
                this.txt_Com_Baud[i].Font = boldFont;
                this.txt_Com_Baud[i].Size = new Size(85, 16);
                this.txt_Com_Baud[i].Location = new Point((i < 8) ? 355 : 490, 43 + (40 * row));
                groupSwitch.Controls.Add(this.txt_Com_Baud[i]);
                if (i < 10)
                {
                    this.txt_MBus_Baud[i].Enabled = false;
                    this.txt_Com_Baud[i].Enabled = false;
                }
            }
            string[] baudRates = new string[] { "300", "600", "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" };
            for (i = 0; i < 10; i++)
            {
                this.txt_MBus_Baud[i].Text = baudRates[i] + ",8,e,1";
            }
            if (!isGW7838)
            {
                for (i = 0; i < 10; i++)
                {
                    this.txt_Com_Baud[i].Text = baudRates[i] + ",8,n,1";
                }
            }
            else
            {
                this.lab_Serial.Visible = false;
                for (i = 0; i < 16; i++)
                {
                    this.lab_Com_Switch[i].Visible = false;
                    this.txt_Com_Baud[i].Visible = false;
                }
            }
            for (i = 0; i < 6; i++)
            {
                this.btn_MBus_Set[i] = new Button();
                this.btn_MBus_Set[i].Font = boldFont;
                this.btn_MBus_Set[i].Size = new Size(40, 24);
                this.btn_MBus_Set[i].Location = new Point(265, 123 + (40 * i));
                this.btn_MBus_Set[i].TabIndex = i;
                this.btn_MBus_Set[i].Click += new EventHandler(this.btn_Uart_Set_Click);
                groupSwitch.Controls.Add(this.btn_MBus_Set[i]);
                if (!isGW7838)
                {
                    this.btn_Com_Set[i] = new Button();
                    this.btn_Com_Set[i].Font = boldFont;
                    this.btn_Com_Set[i].Size = new Size(40, 24);
                    this.btn_Com_Set[i].Location = new Point(580, 123 + (40 * i));
                    this.btn_Com_Set[i].TabIndex = i + 6;
                    this.btn_Com_Set[i].Click += new EventHandler(this.btn_Uart_Set_Click);
                    groupSwitch.Controls.Add(this.btn_Com_Set[i]);
                }
            }
            for (i = 10; i < 16; i++)
            {
                txLen = 0;
                txbuf[txLen++] = 1;
                txbuf[txLen++] = 0x18;
                txbuf[txLen++] = 0;
                txbuf[txLen++] = (byte) ((i * 2) - 4);
                txbuf[txLen++] = 0;
                txbuf[txLen++] = 2;
                rxLen = this.SendandReceive(txLen, txbuf, rxbuf);
                if (rxLen != 7)
                {
                    MessageBox.Show("Get M-Bus configuration fail!", "Connect module", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                if (((rxbuf[3] == 0xff) && (rxbuf[4] == 0xff) && (rxbuf[5] == 0xff) && (rxbuf[6] == 0xff)) || ((rxbuf[4] == 0) && (rxbuf[5] == 0)))
                {
                    this.txt_MBus_Baud[i].Text = "User Defined";
                    this.btn_MBus_Set[i - 10].Text = "Set";
                }
                else
                {
                    this.Setting_Form.GetDisplayValue(ref display, rxbuf[3], rxbuf[4], rxbuf[5], rxbuf[6]);
                    this.txt_MBus_Baud[i].Text = display[0] + "," + display[1] + "," + display[2] + "," + display[3];
                    this.btn_MBus_Set[i - 10].Text = "Clr";
                }
            }
            if (!isGW7838)
            {
                for (i = 10; i < 16; i++)
                {
                    txLen = 0;
                    txbuf[txLen++] = 1;
                    txbuf[txLen++] = 0x18;
                    txbuf[txLen++] = 0;
                    txbuf[txLen++] = (byte) ((i * 2) + 12);
                    txbuf[txLen++] = 0;
                    txbuf[txLen++] = 2;
                    rxLen = this.SendandReceive(txLen, txbuf, rxbuf);
                    if (rxLen != 7)
                    {
                        MessageBox.Show("Get COM configuration fail!", "Connect module", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                    if (((rxbuf[3] == 0xff) && (rxbuf[4] == 0xff) && (rxbuf[5] == 0xff) && (rxbuf[6] == 0xff)) || ((rxbuf[4] == 0) && (rxbuf[5] == 0)))
                    {
                        this.txt_Com_Baud[i].Text = "User Defined";
                        this.btn_Com_Set[i - 10].Text = "Set";
                    }
                    else
                    {
                        this.Setting_Form.GetDisplayValue(ref display, rxbuf[3], rxbuf[4], rxbuf[5], rxbuf[6]);
                        this.txt_Com_Baud[i].Text = display[0] + "," + display[1] + "," + display[2] + "," + display[3];
                        this.btn_Com_Set[i - 10].Text = "Clr";
                    }
                }
            }
            else
            {
                this.lab_ModbusTCP_IP.Text = "IP:";
                this.lab_ModbusTCP_IP.Size = new Size(90, 24);
                this.lab_ModbusTCP_IP.Location = new Point(330, 120);
                tabModule.Controls.Add(this.lab_ModbusTCP_IP);
                this.lab_ModbusTCP_Mask.Text = "Mask:";
                this.lab_ModbusTCP_Mask.Size = new Size(90, 24);
                this.lab_ModbusTCP_Mask.Location = new Point(330, 200);
                tabModule.Controls.Add(this.lab_ModbusTCP_Mask);
                this.lab_ModbusTCP_Gateway.Text = "Gateway:";
                this.lab_ModbusTCP_Gateway.Size = new Size(90, 24);
                this.lab_ModbusTCP_Gateway.Location = new Point(330, 280);
                tabModule.Controls.Add(this.lab_ModbusTCP_Gateway);
                for (i = 0; i < 4; i++)
                {
                    this.txt_ModbusTCP_IP[i] = new TextBox();
                    this.txt_ModbusTCP_Mask[i] = new TextBox();
                    this.txt_ModbusTCP_Gateway[i] = new TextBox();
                    this.txt_ModbusTCP_IP[i].Font = boldFont;
                    this.txt_ModbusTCP_Mask[i].Font = boldFont;
                    this.txt_ModbusTCP_Gateway[i].Font = boldFont;
                    this.txt_ModbusTCP_IP[i].Size = new Size(30, 24);
                    this.txt_ModbusTCP_Mask[i].Size = new Size(30, 24);
                    this.txt_ModbusTCP_Gateway[i].Size = new Size(30, 24);
                    this.txt_ModbusTCP_IP[i].Location = new Point(420 + (35 * i), 120);
                    this.txt_ModbusTCP_Mask[i].Location = new Point(420 + (35 * i), 200);
                    this.txt_ModbusTCP_Gateway[i].Location = new Point(420 + (35 * i), 280);
                    tabModule.Controls.Add(this.txt_ModbusTCP_IP[i]);
                    tabModule.Controls.Add(this.txt_ModbusTCP_Mask[i]);
                    tabModule.Controls.Add(this.txt_ModbusTCP_Gateway[i]);
                }
            }
            this.Devicetab.TabPages.Add(tabModule);
            if (tabModule.Text != "I-7590")
            {
                this.datatable_Meter = new DataTable();
                this.datatable_Meter.TableName = "meterDT";
                this.datagridview_Meter = new DataGridView();
                this.datagridview_Meter.Name = "meterDataGridView";
                this.datagridview_Meter.Location = new Point(10, 66);
                this.datagridview_Meter.Size = new Size(1000, 480);
                this.datagridview_Meter.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                this.datagridview_Meter.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
                this.datagridview_Meter.DefaultCellStyle.BackColor = Color.LightGray;
                this.datagridview_Meter.AllowUserToAddRows = false;
                this.datagridview_Meter.Font = boldFont;
                this.datagridview_Meter.ClearSelection();
                string[] columnNames = new string[] { "Folder", "Serial", "Protocol", "Address", "Medium", "Value", "Unit", "Cycle", "Description", "Register", "DIF_VIF" };
                for (i = 0; i < columnNames.Length; i++)
                {
                    this.datatable_Meter.Columns.Add(columnNames[i]);
                    this.datagridview_Meter.Columns.Add(columnNames[i], columnNames[i]);
                    this.datagridview_Meter.Columns[i].DataPropertyName = columnNames[i];
                    this.datagridview_Meter.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
                }
                this.datagridview_Meter.Columns[10].Visible = false;
                this.GetDataGridViewData();
                this.datagridview_Meter.DataSource = this.datatable_Meter;
                this.datagridview_Meter.ReadOnly = true;
                this.datagridview_Meter.AllowUserToOrderColumns = false;
                tabMeter.Controls.Add(this.datagridview_Meter);
                this.MeterButton[0].Click += new EventHandler(this.btn_Import_Click);
                this.MeterButton[0].Text = "Import";
                this.MeterButton[1].Click += new EventHandler(this.btn_Export_Click);
                this.MeterButton[1].Text = "Export";
                this.MeterButton[2].Click += new EventHandler(this.btn_Add_Click);
                this.MeterButton[2].Text = "Add";
                this.MeterButton[3].Click += new EventHandler(this.btn_Save_Click);
                this.MeterButton[3].Text = "Save";
                this.MeterButton[4].Click += new EventHandler(this.btn_Delete_Click);
                this.MeterButton[4].Text = "Delete";
                this.MeterButton[5].Click += new EventHandler(this.btn_DeleteAll_Click);
                this.MeterButton[5].Text = "Delete All";
                this.MeterButton[6].Click += new EventHandler(this.btn_Scan_Click);
                this.MeterButton[6].Text = "Scan";
                for (i = 0; i < 7; i++)
                {
                    this.MeterButton[i].Location = new Point(10 + (85 * i), 20);
                    tabMeter.Controls.Add(this.MeterButton[i]);
                }
                this.Devicetab.TabPages.Add(tabMeter);
            }
            this.Devicetab.SelectedIndexChanged += new EventHandler(this.Devicetab_SelectedIndexChanged);
            base.Controls.Add(this.Devicetab);
            this.datagridview_ShowFormat.ClearSelection();
        }

        private void Devicetab_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.Devicetab.SelectedTab.Text == "Meter")
            {
                base.Size = new Size(1070, 670);
                this.Devicetab.Size = new Size(1030, 590);
            }
            else
            {
                base.Size = new Size(685, 542);
                this.Devicetab.Size = new Size(649, 459);
            }
        }

        private void btn_Modbus_NodeID_Click(object sender, EventArgs e)
        {
            byte[] rawdata = new byte[0x200];
            byte[] buf = new byte[0x200];
            byte nodeId;
            if (!byte.TryParse(this.txt_Modbus_NodeID.Text, System.Globalization.NumberStyles.AllowHexSpecifier, null, out nodeId))
            {
                MessageBox.Show("Modbus ID error!", "Modbus ID", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            if (MessageBox.Show("Change the Modbus Node ID?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                int len = 0;
                buf[len++] = 1;
                buf[len++] = 0x27;
                buf[len++] = 0;
                buf[len++] = 200;
                buf[len++] = 0;
                buf[len++] = 2;
                buf[len++] = 4;
                buf[len++] = nodeId;
                buf[len++] = 0;
                buf[len++] = 0;
                buf[len++] = 0;
                int rxLen = this.SendandReceive(len, buf, rawdata);
                if ((rxLen != 6) || ((rawdata[0] != 1) || (rawdata[1] != 0x27)))
                {
                    MessageBox.Show("Change modbus ID fail!", "Modbus ID", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    MessageBox.Show("Change modbus ID OK", "Modbus ID", MessageBoxButtons.OK, MessageBoxIcon.None);
                }
            }
        }

        private void btn_IPConfig_Click(object sender, EventArgs e)
        {
            byte[] buf = new byte[0x200];
            byte[] rawdata = new byte[0x200];
            byte octet;
            for (int i = 0; i < 4; i++)
            {
                if (!byte.TryParse(this.txt_ModbusTCP_IP[i].Text, out octet) || !byte.TryParse(this.txt_ModbusTCP_Mask[i].Text, out octet) || !byte.TryParse(this.txt_ModbusTCP_Gateway[i].Text, out octet))
                {
                    MessageBox.Show("Network parameter error!", "IP configure", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
            }
            if (MessageBox.Show("Change Network Setting?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                int index = 0;
                buf[index++] = 1;
                buf[index++] = 0x27;
                buf[index++] = 0;
                buf[index++] = 0xca;
                buf[index++] = 0;
                buf[index++] = 8;
                buf[index++] = 0x10;
                buf[index++] = Convert.ToByte(this.txt_ModbusTCP_IP[0].Text);
                buf[index++] = Convert.ToByte(this.txt_ModbusTCP_IP[1].Text);
                buf[index++] = Convert.ToByte(this.txt_ModbusTCP_IP[2].Text);
                buf[index++] = Convert.ToByte(this.txt_ModbusTCP_IP[3].Text);
                buf[index++] = Convert.ToByte(this.txt_ModbusTCP_Mask[0].Text);
                buf[index++] = Convert.ToByte(this.txt_ModbusTCP_Mask[1].Text);
                buf[index++] = Convert.ToByte(this.txt_ModbusTCP_Mask[2].Text);
                buf[index++] = Convert.ToByte(this.txt_ModbusTCP_Mask[3].Text);
                buf[index++] = Convert.ToByte(this.txt_ModbusTCP_Gateway[0].Text);
                buf[index++] = Convert.ToByte(this.txt_ModbusTCP_Gateway[1].Text);
                buf[index++] = Convert.ToByte(this.txt_ModbusTCP_Gateway[2].Text);
                buf[index++] = Convert.ToByte(this.txt_ModbusTCP_Gateway[3].Text);
                buf[index++] = 0xff;
                buf[index++] = 0xff;
                buf[index++] = 0xff;
                buf[index++] = 0xff;
                int rxLen = this.SendandReceive(index, buf, rawdata);
                if ((rxLen != 6) || ((rawdata[0] != 1) || (rawdata[1] != 0x27)))
                {
                    MessageBox.Show("Change network parameter fail!", "IP configure", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    MessageBox.Show("Change network parameter OK", "IP configure", MessageBoxButtons.OK, MessageBoxIcon.None);
                }
            }
        }

        private void btn_Uart_Set_Click(object sender, EventArgs e)
        {
            int tabIndex = ((Button) sender).TabIndex;
            string text = ((Button) sender).Text;
            int rxLen = 0;
            int index = 0;
            byte[] buf = new byte[0x200];
            byte[] rawdata = new byte[0x200];
            buf[index++] = 1;
            buf[index++] = 0x24;
            buf[index++] = 0;
            if (tabIndex < 6)
            {
                buf[index++] = (byte) (0x10 + (tabIndex * 2));
            }
            else
            {
                buf[index++] = (byte) (0x20 + ((tabIndex - 6) * 2));
            }
            buf[index++] = 0;
            buf[index++] = 2;
            buf[index++] = 4;
            if (text == "Clr")
            {
                buf[index++] = 0xff;
                buf[index++] = 0xff;
                buf[index++] = 0xff;
                buf[index++] = 0xff;
                rxLen = this.SendandReceive(index, buf, rawdata);
                if (((rxLen != 6) || (rawdata[0] != 1)) || ((rawdata[1] != 0x24) || (rawdata[5] != 2)))
                {
                    MessageBox.Show("Clear configuration fail!", "Clear User-defined Setting", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    MessageBox.Show("Clear configuration success", "Clear User-defined Setting", MessageBoxButtons.OK, MessageBoxIcon.None);
                    if (tabIndex < 6)
                    {
                        this.txt_MBus_Baud[10 + tabIndex].Text = "User Defined";
                    }
                    else
                    {
                        this.txt_Com_Baud[((tabIndex - 6) + 10)].Text = "User Defined";
                    }
                    ((Button) sender).Enabled = true;
                    ((Button) sender).Text = "Set";
                }
            }
            else
            {
                string[] get_data;
                if (tabIndex < 6)
                {
                    get_data = this.txt_MBus_Baud[10 + tabIndex].Text.Split(new char[] { ',' });
                }
                else
                {
                    get_data = this.txt_Com_Baud[((tabIndex - 6) + 10)].Text.Split(new char[] { ',' });
                }
                if (!this.Setting_Form.GetUARTParameter(get_data, ref this.FDR, ref this.DLM, ref this.DLL, ref this.LCR))
                {
                    ((Button) sender).Enabled = true;
                }
                else
                {
                    buf[index++] = this.FDR;
                    buf[index++] = this.DLM;
                    buf[index++] = this.DLL;
                    buf[index++] = this.LCR;
                    rxLen = this.SendandReceive(index, buf, rawdata);
                    if (((rxLen != 6) || (rawdata[0] != 1)) || ((rawdata[1] != 0x24) || (rawdata[5] != 2)))
                    {
                        MessageBox.Show("Set configuration fail!", "Set User-defined Setting", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        MessageBox.Show("Set configuration success", "Set User-defined Setting", MessageBoxButtons.OK, MessageBoxIcon.None);
                        this.Setting_Form.GetDisplayValue(ref get_data, this.FDR, this.DLM, this.DLL, this.LCR);
                        if (tabIndex < 6)
                        {
                            this.txt_MBus_Baud[10 + tabIndex].Text = get_data[0] + "," + get_data[1] + "," + get_data[2] + "," + get_data[3];
                        }
                        else
                        {
                            this.txt_Com_Baud[((tabIndex - 6) + 10)].Text = get_data[0] + "," + get_data[1] + "," + get_data[2] + "," + get_data[3];
                        }
                        ((Button) sender).Enabled = true;
                        ((Button) sender).Text = "Clr";
                    }
                }
            }
        }
        public static DataTable GetDataTable(string strFileName)
        {
            Connection connection = new ConnectionClass();
            connection.Open(@"Provider=Microsoft.Jet.OleDb.4.0; Data Source = " + Path.GetDirectoryName(strFileName) + "; Extended Properties = \"Text;HDR=YES;FMT=Delimited\";", "", "", 0);
            string selectCommand = @"SELECT * FROM [" + Path.GetFileName(strFileName).Replace("]", "") + "]";
            Recordset recordset = new RecordsetClass();
            OleDbDataAdapter adapter = new OleDbDataAdapter();
            DataTable dataTable = new DataTable();
            recordset.Open(selectCommand, @"Provider=Microsoft.Jet.OleDb.4.0; Data Source = " + Path.GetDirectoryName(strFileName) + "; Extended Properties = \"Text;HDR=YES;FMT=Delimited\";", CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly, 1);
            adapter.Fill(dataTable, recordset);
            return dataTable;
        }

        public static DataTable CXmlFileToDataSet(string xmlFilePath)
        {
            DataTable table = new DataTable("meterDT");
            table.Columns.Add("Folder");
            table.Columns.Add("Serial");
            table.Columns.Add("Protocol");
            table.Columns.Add("Address");
            table.Columns.Add("Medium");
            table.Columns.Add("Value");
            table.Columns.Add("Unit");
            table.Columns.Add("Cycle");
            table.Columns.Add("Description");
            table.Columns.Add("Register");
            table.Columns.Add("DIF_VIF");
            object[] values = new object[11];
            Stream stream = new FileStream(xmlFilePath, FileMode.Open);
            XmlTextReader reader = new XmlTextReader(stream);
            try
            {
                reader.XmlResolver = null;
                reader.MoveToContent();
                while (reader.Read())
                {
                    if (reader.Name == "meterDT")
                    {
                        reader.MoveToAttribute("Folder");
                    }
                    if (reader.Name == "Folder")
                    {
                        reader.MoveToElement();
                        values[0] = reader.ReadString();
                        reader.MoveToAttribute("Serial");
                    }
                    if (reader.Name == "Serial")
                    {
                        reader.MoveToElement();
                        values[1] = reader.ReadString();
                        reader.MoveToAttribute("Protocol");
                    }
                    if (reader.Name == "Protocol")
                    {
                        reader.MoveToElement();
                        values[2] = reader.ReadString();
                        reader.MoveToAttribute("Address");
                    }
                    if (reader.Name == "Address")
                    {
                        reader.MoveToElement();
                        values[3] = reader.ReadString();
                        reader.MoveToAttribute("Medium");
                    }
                    if (reader.Name == "Medium")
                    {
                        reader.MoveToElement();
                        values[4] = reader.ReadString();
                        reader.MoveToAttribute("Value");
                    }
                    if (reader.Name == "Value")
                    {
                        reader.MoveToElement();
                        values[5] = reader.ReadString();
                        reader.MoveToAttribute("Unit");
                    }
                    if (reader.Name == "Unit")
                    {
                        reader.MoveToElement();
                        values[6] = reader.ReadString();
                        reader.MoveToAttribute("Cycle");
                    }
                    if (reader.Name == "Cycle")
                    {
                        reader.MoveToElement();
                        values[7] = reader.ReadString();
                        reader.MoveToAttribute("Description");
                    }
                    if (reader.Name == "Description")
                    {
                        reader.MoveToElement();
                        values[8] = reader.ReadString();
                        reader.MoveToAttribute("Register");
                    }
                    if (reader.Name == "Register")
                    {
                        reader.MoveToElement();
                        values[9] = reader.ReadString();
                        reader.MoveToAttribute("DIF_VIF");
                    }
                    if (reader.Name == "DIF_VIF")
                    {
                        reader.MoveToElement();
                        values[10] = reader.ReadString();
                        reader.MoveToAttribute("meterDT");
                        DataRow row = table.NewRow();
                        row.ItemArray = values;
                        table.Rows.Add(row);
                    }
                }
            }
            finally
            {
                reader.Close();
            }
            return table;
        }

        private void Import()
        {
            bool flag = false;
            if (this.txtFileName.Trim() != string.Empty)
            {
                try
                {
                    this.datatable_Meter = CXmlFileToDataSet(this.txtFileName);
                    string num = null;
                    int num2 = 1;
                    int num3 = 0;
                    MeterEEP[] eeppArray = new MeterEEP[100];
                    for (int i = 0; i < 100; i++)
                    {
                        eeppArray[i].eepdata = new byte[0x80];
                    }
                    this.MeterEEPData.Clear();
                    foreach (DataRow row in this.datatable_Meter.Rows)
                    {
                        num = (this.MeterQuantity + 1).ToString();
                        if (row[0].ToString() == num)
                        {
                            if (this.MeterQuantity != 0)
                            {
                                if (eeppArray[num2 - 1].eepdata[0] == 1)
                                {
                                    eeppArray[num2 - 1].eepdata[8] = (byte)num3;
                                }
                                this.MeterEEPData.Add(eeppArray[num2 - 1]);
                                num2++;
                                num3 = 0;
                            }
                            this.MeterQuantity = (byte)(this.MeterQuantity + 1);
                            if (row[2].ToString() == "CJ/T-188")
                            {
                                if (row[1].ToString().Length != 14)
                                {
                                    MessageBox.Show("Meter " + num + " serial number error!", "Import", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                                else
                                {
                                    eeppArray[num2 - 1].eepdata[0] = 2;
                                    eeppArray[num2 - 1].eepdata[2] = Convert.ToByte(row[4].ToString().Substring(0, 2), 0x10);
                                    int num5 = eeppArray[num2 - 1].eepdata[2];
                                    if (((num5 >= 0x10) && (num5 <= 0x19)) || ((num5 >= 0x30) && (num5 <= 0x49)))
                                    {
                                        eeppArray[num2 - 1].eepdata[1] = 9;
                                    }
                                    else
                                    {
                                        eeppArray[num2 - 1].eepdata[1] = 0x15;
                                    }
                                    for (int j = 0; j < 7; j++)
                                    {
                                        string str2 = row[1].ToString().Substring(j * 2, 2);
                                        eeppArray[num2 - 1].eepdata[3 + j] = Convert.ToByte(str2, 0x10);
                                    }
                                    this.MeterProtocol = (byte)(this.MeterProtocol | 2);
                                    if (this.MeterQuantity == 1)
                                    {
                                        this.MeterPollingTime = Convert.ToUInt16(row[7]);
                                    }
                                    flag = false;
                                }
                            }
                            else if (row[2].ToString() == "EN-13757")
                            {
                                if (row[1].ToString().Length != 8)
                                {
                                    MessageBox.Show("Meter " + num + " serial number error!", "Import", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                                else
                                {
                                    eeppArray[num2 - 1].eepdata[0] = 1;
                                    eeppArray[num2 - 1].eepdata[1] = Convert.ToByte(row[9]);
                                    eeppArray[num2 - 1].eepdata[2] = 0;
                                    for (int k = 0; k < 4; k++)
                                    {
                                        string str3 = row[1].ToString().Substring(k * 2, 2);
                                        eeppArray[num2 - 1].eepdata[3 + k] = Convert.ToByte(str3, 0x10);
                                    }
                                    if (row[4].ToString().IndexOf(".") == 2)
                                    {
                                        eeppArray[num2 - 1].eepdata[7] = Convert.ToByte(row[4].ToString().Substring(0, 2));
                                    }
                                    else if (row[4].ToString().IndexOf(".") == 1)
                                    {
                                        eeppArray[num2 - 1].eepdata[7] = Convert.ToByte(row[4].ToString().Substring(0, 1));
                                    }
                                    this.MeterProtocol = (byte)(this.MeterProtocol | 1);
                                    if (this.MeterQuantity == 1)
                                    {
                                        this.MeterPollingTime = Convert.ToUInt16(row[7]);
                                    }
                                    flag = true;
                                }
                            }
                        }
                        else if (flag)
                        {
                            string s = row[10].ToString();
                            for (int m = 0; m < s.Length; m += 2)
                            {
                                eeppArray[num2 - 1].eepdata[9 + num3] = Convert.ToByte(s.Substring(m, 2), 0x10);
                                num3++;
                            }
                        }
                    }
                    if (eeppArray[num2 - 1].eepdata[0] == 1)
                    {
                        eeppArray[num2 - 1].eepdata[8] = (byte)num3;
                    }
                    this.MeterEEPData.Add(eeppArray[num2 - 1]);
                    num2++;
                    this.datagridview_Meter.DataSource = this.datatable_Meter.DefaultView;
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, "Import", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        private void btn_Import_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog {
                Title = "Select file",
                Filter = "XML Files (*.xml)|*.xml",
                RestoreDirectory = true
            };
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.MeterQuantity = 0;
                this.txtFileName = dialog.FileName;
                this.Import();
                Application.DoEvents();
            }
            else
            {
                this.datagridview_Meter.DataSource = this.datatable_Meter.DefaultView;
            }
        }

        private void btn_Export_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog {
                Filter = "XML Files (*.xml)|*.xml"
            };
            if (dialog.ShowDialog(this) != DialogResult.Cancel)
            {
                string xmlFilePath = dialog.FileName;
                CDataToXml(this.datatable_Meter, xmlFilePath);
            }
        }

        public bool Process_Cn_MeterData(byte[] rawdata, int dlen)
        {
            int num2;
            string id = "";
            int start = 0;
            this.ScanCnMeter = true;
            this.ScanCnID = "";
            for (num2 = 0; num2 < dlen; num2++)
            {
                if (rawdata[num2] == 0x68)
                {
                    start = num2 + 1;
                    this.ScanCnType = rawdata[start];
                    break;
                }
            }
            if (this.ScanCnDataUnit != null)
            {
                this.ScanCnDataUnit.Initialize();
            }
            if (((this.ScanCnType >= 0x10) && (this.ScanCnType <= 0x19)) || ((this.ScanCnType >= 0x30) && (this.ScanCnType <= 0x49)))
            {
                this.ScanCnDataLen = 9;
                Array.Resize<byte>(ref this.ScanCnDataUnit, 4);
                this.ScanCnDataUnit[0] = rawdata[start + 0x11];
                this.ScanCnDataUnit[1] = rawdata[start + 0x16];
                this.ScanCnDataUnit[2] = 0x3d;
                this.ScanCnDataUnit[3] = 0;
            }
            else
            {
                this.ScanCnDataLen = 0x15;
                Array.Resize<byte>(ref this.ScanCnDataUnit, 10);
                this.ScanCnDataUnit[0] = rawdata[start + 0x11];
                this.ScanCnDataUnit[1] = rawdata[start + 0x16];
                this.ScanCnDataUnit[2] = rawdata[start + 0x1b];
                this.ScanCnDataUnit[3] = rawdata[start + 0x20];
                this.ScanCnDataUnit[4] = rawdata[start + 0x25];
                this.ScanCnDataUnit[5] = 0x3f;
                this.ScanCnDataUnit[6] = 0x3f;
                this.ScanCnDataUnit[7] = 0x3e;
                this.ScanCnDataUnit[8] = 0x3d;
                this.ScanCnDataUnit[9] = 0;
            }
            for (num2 = 7; num2 > 0; num2--)
            {
                this.Cn_ID[7 - num2] = rawdata[start + num2];
                id = id + this.Cn_ID[7 - num2].ToString("X2");
            }
            for (num2 = 0; num2 < this.MeterQuantity; num2++)
            {
                if (this.CurrentMeterIDs[num2] == id)
                {
                    MessageBox.Show("Repeated serial number!", "Scan Meter", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            this.ScanCnID = id;
            return true;
        }

        public byte mbus_dif_datalength_lookup(byte dif)
        {
            switch ((dif & 15))
            {
                case 0:
                    return 0;

                case 1:
                    return 1;

                case 2:
                    return 2;

                case 3:
                    return 3;

                case 4:
                case 5:
                    return 4;

                case 6:
                    return 6;

                case 7:
                    return 8;

                case 8:
                case 13:
                    return 0;

                case 9:
                    return 1;

                case 10:
                    return 2;

                case 11:
                    return 3;

                case 12:
                    return 4;

                case 14:
                    return 6;

                case 15:
                    return 8;
            }
            return 0;
        }

        public void mbus_data_str_decode(ref byte[] dst, ref byte[] src, int startbyte, int len)
        {
            int num = 0;
            dst[len] = 0;
            while (len-- > 0)
            {
                dst[num++] = src[startbyte + len];
            }
        }
        
        public bool Process_Eu_MeterData(byte[] rawdata, int dlen)
        {
            int index;
            byte ci;
            string id = "";
            int num5 = 0;
            int recordCount = 0;
            byte[] src = new byte[0x200];
            _mblock_data data = new _mblock_data();
            this.ScanEuMeter = true;
            Array.Copy(rawdata, 3, src, 0, dlen - 3);
            if (src[0] == 0x68)
            {
                for (index = 0; index < 4; index++)
                {
                    this.Eu_ID[index] = src[10 - index];
                    id = id + this.Eu_ID[index].ToString("X2");
                }
                for (index = 0; index < this.MeterQuantity; index++)
                {
                    if (this.CurrentMeterIDs[index] == id)
                    {
                        MessageBox.Show("Repeated serial number!", "Scan Meter", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                }
                this.ScanEuID = id;
                this.ScanEuDataLen = src[1];
                this.ScanEuAddr = src[5];
                ci = src[6];
                if ((ci == 0x72) || (ci == 0x76))
                {
                    num5 = 0x13;
                    while (num5 < (this.ScanEuDataLen + 4))
                    {
                        _mbus_data_record record = new _mbus_data_record();
                        record.data = new byte[0xea];
                        record.drh.dib.dif = src[num5];
                        if ((record.drh.dib.dif == 15) || (record.drh.dib.dif == 0x1f))
                        {
                            num5++;
                            int remaining = (this.ScanEuDataLen + 4) - num5;
                            record.data_len = Math.Min(remaining, record.data.Length);
                            Array.Copy(src, num5, record.data, 0, record.data_len);
                            num5 += remaining;
                            record.drh.dib.ndife = 0;
                            record.drh.vib.nvife = 0;
                            record.drh.vib.vif = 0;
                            this.MBlock.AddLast(record);
                            recordCount++;
                        }
                        else
                        {
                            record.data_len = this.mbus_dif_datalength_lookup(record.drh.dib.dif);
                            record.drh.dib.ndife = 0;
                            while (((src[num5] & 0x80) != 0) && (record.drh.dib.ndife < 10))
                            {
                                if (record.drh.dib.dife == null)
                                {
                                    record.drh.dib.dife = new byte[10];
                                }
                                record.drh.dib.dife[record.drh.dib.ndife] = src[num5 + 1];
                                record.drh.dib.ndife++;
                                num5++;
                            }
                            num5++;
                            record.drh.vib.vif = src[num5];
                            if (record.drh.vib.vif == 0x7c)
                            {
                                record.drh.vib.custom_vif = new byte[0x80];
                                num5++;
                                int strLen = src[num5++];
                                if ((strLen >= record.drh.vib.custom_vif.Length) || ((num5 + strLen) > src.Length))
                                {
                                    break;
                                }
                                this.mbus_data_str_decode(ref record.drh.vib.custom_vif, ref src, num5, strLen);
                                num5 += strLen;
                            }
                            else
                            {
                                record.drh.vib.nvife = 0;
                                while (((src[num5] & 0x80) != 0) && (record.drh.vib.nvife < 10))
                                {
                                    if (record.drh.vib.vife == null)
                                    {
                                        record.drh.vib.vife = new byte[10];
                                    }
                                    record.drh.vib.vife[record.drh.vib.nvife] = src[num5 + 1];
                                    record.drh.vib.nvife++;
                                    num5++;
                                }
                                num5++;
                            }
                            if ((record.drh.dib.dif & 15) == 13)
                            {
                                if (src[num5] <= 0xbf)
                                {
                                    record.data_len = src[num5++];
                                }
                                else if ((src[num5] >= 0xc0) && (src[num5] <= 0xcf))
                                {
                                    record.data_len = (src[num5++] - 0xc0) * 2;
                                }
                                else if ((src[num5] >= 0xd0) && (src[num5] <= 0xdf))
                                {
                                    record.data_len = (src[num5++] - 0xd0) * 2;
                                }
                                else if ((src[num5] >= 0xe0) && (src[num5] <= 0xef))
                                {
                                    record.data_len = src[num5++] - 0xe0;
                                }
                                else if ((src[num5] >= 0xf0) && (src[num5] <= 250))
                                {
                                    record.data_len = src[num5++] - 0xf0;
                                }
                            }
                            for (index = 0; index < record.data_len; index++)
                            {
                                record.data[index] = src[num5++];
                            }
                            this.MBlock.AddLast(record);
                            recordCount++;
                        }
                    }
                    this.currentEuDataNum = recordCount;
                    this.EuMeterTotolVarible[this.currentEuMeterNum] = this.currentEuDataNum;
                    this.ScanEuType = src[14];
                    data.mbus_data_record_LinkedList = this.MBlock;
                    this.MBusMeter.AddLast(data);
                    this.IsEuFixed = false;
                    return true;
                }
                if ((ci == 0x73) || (ci == 0x77))
                {
                    this.MFixed.id_bcd = new byte[4];
                    this.MFixed.cnt1_val = new byte[4];
                    this.MFixed.cnt2_val = new byte[4];
                    num5 = 7;
                    for (index = 0; index < 4; index++)
                    {
                        this.MFixed.id_bcd[index] = src[num5++];
                    }
                    this.MFixed.tx_cnt = src[num5++];
                    this.MFixed.status = src[num5++];
                    this.MFixed.cnt1_type = src[num5++];
                    this.MFixed.cnt2_type = src[num5++];
                    for (index = 0; index < 4; index++)
                    {
                        this.MFixed.cnt1_val[index] = src[num5++];
                    }
                    for (index = 0; index < 4; index++)
                    {
                        this.MFixed.cnt2_val[index] = src[num5++];
                    }
                    this.ScanEuType = 0;
                    this.MeterTemp[9] = src[13];
                    this.MeterTemp[10] = src[14];
                    this.IsEuFixed = true;
                    return true;
                }
                return true;
            }
            return false;
        }

        private void btn_Scan_Click(object sender, EventArgs e)
        {
            bool found = false;
            byte[] buf = new byte[0x200];
            byte[] rawdata = new byte[0x200];
            byte count = 0;
            int index = 0;
            buf[index++] = 1;
            buf[index++] = 0x2a;
            buf[index++] = 0;
            buf[index++] = 0;
            buf[index++] = 0;
            buf[index++] = 0;
            int rxLen = this.SendandReceive(index, buf, rawdata);
            if (((rxLen != 3) || (rawdata[0] != 1)) || (rawdata[1] != 0x2a))
            {
                MessageBox.Show("Boardcast scan fail!", "Scan Meter", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                count = rawdata[2];
                if (count != 0)
                {
                    found = true;
                    if ((count % 2) == 1)
                    {
                        rawdata[2] = (byte) (count + 1);
                    }
                    index = 0;
                    buf[index++] = 1;
                    buf[index++] = 0x2b;
                    buf[index++] = 0;
                    buf[index++] = 0;
                    buf[index++] = 0;
                    buf[index++] = (byte) (rawdata[2] / 2);
                    buf[index++] = rawdata[2];
                    rxLen = this.SendandReceive(index, buf, rawdata);
                    if (rxLen != (3 + count))
                    {
                        MessageBox.Show("Read meter data fail!", "Scan Meter", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                    found = this.Process_Eu_MeterData(rawdata, rxLen);
                    if (!found)
                    {
                        return;
                    }
                }
                index = 0;
                buf[index++] = 1;
                buf[index++] = 0x2a;
                buf[index++] = 0;
                buf[index++] = 1;
                buf[index++] = 0;
                buf[index++] = 1;
                rxLen = this.SendandReceive(index, buf, rawdata);
                if (((rxLen != 3) || (rawdata[0] != 1)) || (rawdata[1] != 0x2a))
                {
                    MessageBox.Show("Boardcast scan fail!", "Scan Meter", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    count = rawdata[2];
                    if (count != 0)
                    {
                        found = true;
                        if ((count % 2) == 1)
                        {
                            rawdata[2] = (byte) (count + 1);
                        }
                        index = 0;
                        buf[index++] = 1;
                        buf[index++] = 0x2b;
                        buf[index++] = 0;
                        buf[index++] = 0;
                        buf[index++] = 0;
                        buf[index++] = (byte) (rawdata[2] / 2);
                        buf[index++] = rawdata[2];
                        rxLen = this.SendandReceive(index, buf, rawdata);
                        if (rxLen != (3 + count))
                        {
                            MessageBox.Show("Read meter data fail!", "Scan Meter", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        }
                        found = this.Process_Cn_MeterData(rawdata, rxLen);
                        if (!found)
                        {
                            return;
                        }
                    }
                    if (found)
                    {
                        this.MeterScanned = true;
                        if (this.MeterForm == null)
                        {
                            this.MeterForm = new Form_Meter(this, true);
                            this.MeterForm.Disposed += new EventHandler(this.MeterForm_Disposed);
                            this.MeterForm.FormClosed += new FormClosedEventHandler(this.MeterForm_FormClosed);
                        }
                        this.MeterForm.Location = new Point(base.Location.X + 450, base.Location.Y + 170);
                        this.MeterForm.Show();
                        this.MeterForm.Select();
                        this.MeterForm.FormBorderStyle = FormBorderStyle.FixedSingle;
                    }
                }
            }
        }

        private void btn_Add_Click(object sender, EventArgs e)
        {
            if (this.MeterForm == null)
            {
                this.MeterForm = new Form_Meter(this, false);
                this.MeterForm.Disposed += new EventHandler(this.MeterForm_Disposed);
                this.MeterForm.FormClosed += new FormClosedEventHandler(this.MeterForm_FormClosed);
            }
            this.MeterForm.Location = new Point(base.Location.X + 450, base.Location.Y + 170);
            this.MeterForm.Show();
            this.MeterForm.Select();
            this.MeterForm.FormBorderStyle = FormBorderStyle.FixedSingle;
        }

        private void MeterForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            MeterEEP item = new MeterEEP {
                eepdata = new byte[0x80]
            };
            if (this.FormMeterSetOK)
            {
                this.FormMeterSetOK = false;
                if (this.MeterQuantity != 0)
                {
                    Array.Copy(this.MeterTemp, 0, item.eepdata, 0, 0x80);
                    this.MeterEEPData.Add(item);
                    int num = this.MeterQuantity - 1;
                    for (int i = 0; i < 0x80; i++)
                    {
                        this.MeterData[num, i] = this.MeterEEPData[num].eepdata[i];
                    }
                }
            }
            else if (this.MeterScanned && !this.IsEuFixed)
            {
                this.MBlock.Clear();
                if (this.MBusMeter.Count != 0)
                {
                    this.MBusMeter.RemoveLast();
                }
            }
        }

        private void MeterForm_Disposed(object sender, EventArgs e)
        {
            this.MeterScanned = false;
            this.MeterForm = null;
        }

        private void btn_Save_Click(object sender, EventArgs e)
        {
            byte[] buf = new byte[0x200];
            byte[] rawdata = new byte[0x200];
            if (MessageBox.Show("Save the meter configuration?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                int index = 0;
                buf[index++] = 1;
                buf[index++] = 0x27;
                buf[index++] = 0;
                buf[index++] = 0;
                buf[index++] = 0;
                buf[index++] = 2;
                buf[index++] = 4;
                if (this.MeterQuantity != 0)
                {
                    buf[index++] = this.MeterQuantity;
                    buf[index++] = this.MeterProtocol;
                    buf[index++] = (byte) ((this.MeterPollingTime >> 8) & 0xff);
                    buf[index++] = (byte) (this.MeterPollingTime & 0xff);
                }
                else
                {
                    buf[index++] = 0xff;
                    buf[index++] = 0xff;
                    buf[index++] = 0xff;
                    buf[index++] = 0xff;
                }
                int num2 = this.SendandReceive(index, buf, rawdata);
                if (((num2 != 6) || (rawdata[0] != 1)) || (rawdata[1] != 0x27))
                {
                    MessageBox.Show("Save parameter fail!", "Save", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    if (this.MeterQuantity != 0)
                    {
                        MeterEEP[] eeppArray = new MeterEEP[100];
                        for (int i = 0; i < 100; i++)
                        {
                            eeppArray[i].eepdata = new byte[0x80];
                        }
                        this.MeterEEPData.CopyTo(eeppArray, 0);
                        int num4 = this.MeterQuantity;
                        int num5 = 1;
                        do
                        {
                            index = 0;
                            buf[index++] = 1;
                            buf[index++] = 0x27;
                            buf[index++] = 0;
                            buf[index++] = (byte) num5;
                            buf[index++] = 0;
                            if ((eeppArray[num5 - 1].eepdata[0] & 0x7f) == 1)
                            {
                                num2 = ((eeppArray[num5 - 1].eepdata[8] + 9) + 1) / 2;
                            }
                            else
                            {
                                num2 = 10;
                            }
                            buf[index++] = (byte) num2;
                            buf[index++] = (byte) (num2 * 2);
                            if ((eeppArray[num5 - 1].eepdata[0] & 0x7f) == 1)
                            {
                                for (int j = 0; j < (eeppArray[num5 - 1].eepdata[8] + 9); j++)
                                {
                                    buf[index++] = eeppArray[num5 - 1].eepdata[j];
                                }
                                if (((eeppArray[num5 - 1].eepdata[8] + 9) % 2) == 1)
                                {
                                    buf[index++] = 0;
                                }
                            }
                            else
                            {
                                for (int k = 0; k < 20; k++)
                                {
                                    buf[index++] = eeppArray[num5 - 1].eepdata[k];
                                }
                            }
                            num2 = this.SendandReceive(index, buf, rawdata);
                            if (num2 != 6)
                            {
                                MessageBox.Show("Save meter data fail!", "Save", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                return;
                            }
                            num5++;
                            num4--;
                            Thread.Sleep(200);
                        }
                        while (num4 > 0);
                        MessageBox.Show("Save meter data OK", "Save", MessageBoxButtons.OK, MessageBoxIcon.None);
                    }
                    else
                    {
                        MessageBox.Show("No meter data be saved", "Save", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
            }
        }

        private void btn_Delete_Click(object sender, EventArgs e)
        {
            this.SelectToDelete = 0xff;
            if (this.DeleteForm == null)
            {
                this.DeleteForm = new Form_Delete(this);
                this.DeleteForm.Disposed += new EventHandler(this.DeleteForm_Disposed);
                this.DeleteForm.FormClosed += new FormClosedEventHandler(this.DeleteForm_FormClosed);
            }
            this.DeleteForm.Location = new Point(base.Location.X + 450, base.Location.Y + 170);
            this.DeleteForm.Show();
            this.DeleteForm.Select();
            this.DeleteForm.FormBorderStyle = FormBorderStyle.FixedSingle;
        }

        private void DeleteForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (this.SelectToDelete != 0xff)
            {
                this.MeterEEPData.RemoveAt(this.SelectToDelete);
                this.MeterQuantity = (byte) (this.MeterQuantity - 1);
            }
            this.datatable_Meter.Rows.Clear();
            this.CurrentModAddr = 0;
            if (this.MeterQuantity != 0)
            {
                for (int i = 0; i < this.MeterQuantity; i++)
                {
                    for (int j = 0; j < 0x80; j++)
                    {
                        this.MeterData[i, j] = this.MeterEEPData[i].eepdata[j];
                    }
                }
                foreach (_mbus_data_record record in this.MBlock)
                {
                    if ((record.data_len % 2) == 0)
                    {
                        this.CurrentModAddr += record.data_len / 2;
                    }
                    else
                    {
                        this.CurrentModAddr += (record.data_len + 1) / 2;
                    }
                }
            }
            this.DrawDataGridView();
            this.datagridview_Meter.DataSource = this.datatable_Meter;
        }

        private void DeleteForm_Disposed(object sender, EventArgs e)
        {
            this.DeleteForm = null;
        }

        private void btn_DeleteAll_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Delete All meter configuration?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                this.datatable_Meter.Rows.Clear();
                this.datagridview_Meter.DataSource = this.datatable_Meter;
                this.MeterEEPData.Clear();
                this.MeterQuantity = 0;
                this.MeterProtocol = 0;
                this.MeterPollingTime = 0;
                this.CurrentModAddr = 0;
            }
        }

        private void ExtractDataToCSV(DataGridView dgv)
        {
            if (dgv.Rows.Count != 0)
            {
                StringBuilder builder = new StringBuilder();
                string str = "";
                for (int i = 0; i < dgv.Columns.Count; i++)
                {
                    if (i == (dgv.Columns.Count - 1))
                    {
                        str = str + dgv.Columns[i].Name;
                    }
                    else
                    {
                        str = str + dgv.Columns[i].Name + ",";
                    }
                }
                builder.Append(str + Environment.NewLine);
                foreach (DataGridViewRow row in dgv.Rows)
                {
                    if (!row.IsNewRow)
                    {
                        for (int j = 0; j < row.Cells.Count; j++)
                        {
                            if (j == (row.Cells.Count - 1))
                            {
                                builder.Append(row.Cells[j].Value);
                            }
                            else
                            {
                                builder.Append(row.Cells[j].Value + ",");
                            }
                        }
                        builder.Append(Environment.NewLine);
                    }
                }
                SaveFileDialog dialog = new SaveFileDialog {
                    Filter = "CSV files (*.csv)|*.csv"
                };
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    using (StreamWriter writer = new StreamWriter(dialog.FileName, false, Encoding.GetEncoding("unicode")))
                    {
                        writer.WriteLine(builder.ToString());
                    }
                    MessageBox.Show("CSV file saved", "Export", MessageBoxButtons.OK, MessageBoxIcon.None);
                }
            }
        }

        private void Main_FormClosed(object sender, FormClosedEventArgs e)
        {
            Application.Exit();
        }

        private void GetMeterData()
        {
            int num3;
            int num = 0;
            byte[] header = new byte[8];
            byte[] buf = new byte[0x200];
            byte[] rawdata = new byte[0x200];
            buf[num++] = 1;
            buf[num++] = 0x25;
            buf[num++] = 0;
            buf[num++] = 0;
            buf[num++] = 0;
            buf[num++] = 2;
            int rxLen = this.SendandReceive(num, buf, rawdata);
            if (rxLen == 7)
            {
                Array.Copy(rawdata, 3, header, 0, 4);
            }
            else if (rxLen == 11)
            {
                Array.Copy(rawdata, 3, header, 0, 8);
                this.txt_Modbus_NodeID.Text = header[4].ToString("X");
            }
            else if (rxLen == 0x17)
            {
                Array.Copy(rawdata, 3, header, 0, 8);
                Array.Copy(rawdata, 11, this.ModbusTCP_IP, 0, 4);
                Array.Copy(rawdata, 15, this.ModbusTCP_Mask, 0, 4);
                Array.Copy(rawdata, 0x13, this.ModbusTCP_Gateway, 0, 4);
                this.txt_Modbus_NodeID.Text = header[4].ToString("X");
                for (num3 = 0; num3 < 4; num3++)
                {
                    this.txt_ModbusTCP_IP[num3].Text = this.ModbusTCP_IP[num3].ToString();
                    this.txt_ModbusTCP_Mask[num3].Text = this.ModbusTCP_Mask[num3].ToString();
                    this.txt_ModbusTCP_Gateway[num3].Text = this.ModbusTCP_Gateway[num3].ToString();
                }
            }
            if ((header[0] != 0) && (header[0] != 0xff))
            {
                this.MeterQuantity = header[0];
                this.MeterProtocol = header[1];
                this.MeterPollingTime = Convert.ToUInt16((header[2] << 8) + header[3]);
                for (int i = 0; i < this.MeterQuantity; i++)
                {
                    num = 0;
                    buf[num++] = 1;
                    buf[num++] = 0x26;
                    buf[num++] = 0;
                    buf[num++] = (byte) i;
                    buf[num++] = 0;
                    buf[num++] = 0x20;
                    rxLen = this.SendandReceive(num, buf, rawdata);
                    if (rxLen != 0x43)
                    {
                        this.MeterQuantity = 0;
                        MessageBox.Show("Read meter configuration fail!", "Get meter setting", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                    if (((rawdata[3] != 1) && (rawdata[3] != 2) && (rawdata[3] != 0x81)) || (rawdata[4] > 0x7d) || (rawdata[11] > 0x77))
                    {
                        this.MeterQuantity = 0;
                        MessageBox.Show("Read meter configuration fail!", "Get meter setting", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                    for (num3 = 0; num3 < 0x40; num3++)
                    {
                        this.MeterData[i, num3] = rawdata[3 + num3];
                    }
                    if ((rawdata[3] == 1) && (rawdata[11] > 0x37))
                    {
                        num = 0;
                        buf[num++] = 1;
                        buf[num++] = 0x26;
                        buf[num++] = 0;
                        buf[num++] = (byte) i;
                        buf[num++] = 0;
                        buf[num++] = (byte) (((rawdata[11] + 1) - 0x37) / 2);
                        rxLen = this.SendandReceive(num, buf, rawdata);
                        if (rxLen != ((buf[5] * 2) + 3))
                        {
                            this.MeterQuantity = 0;
                            MessageBox.Show("Read meter configuration fail!", "Get meter setting", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        }
                        for (num3 = 0; num3 < (buf[5] * 2); num3++)
                        {
                            this.MeterData[i, 0x40 + num3] = rawdata[3 + num3];
                        }
                    }
                }
                MeterEEP[] eeppArray = new MeterEEP[this.MeterQuantity];
                for (int j = 0; j < this.MeterQuantity; j++)
                {
                    eeppArray[j].eepdata = new byte[0x80];
                    for (num3 = 0; num3 < 0x80; num3++)
                    {
                        eeppArray[j].eepdata[num3] = this.MeterData[j, num3];
                    }
                    this.MeterEEPData.Add(eeppArray[j]);
                }
            }
        }

        private void DrawEuMeter(int index)
        {
            int num2;
            string[] mediums = new string[] { 
                "0. Other", "1. Oil", "2. Electricity", "3. Gas", "4. Heat (outlet)", "5. Steam", "6. Warm water", "7. Water", "8. Heat cost allocator", "9. Compressed air",
                "10. Cooling (outlet)", "11. Cooling (inlet)", "12. Heat (inlet)", "13. Combined heat / cooling", "14. Bus / System component", "15. Unknown medium", "", "", "", "",
                "20. Calorific value", "21. Hot water", "22. Cold water", "23. Dual register (hot/cold) water", "24. Pressure", "25. A/D Converter", "26. Smoke detector", "27. Room sensor", "28. Gas detector", "",
                "", "", "32. Breaker (electricity)", "33. Valve (gas or water)", "", "", "", "37. Customer unit", "", "",
                "40. Waste water", "41. Waste", "42. Carbon dioxide", "", "", "", "", "", "", "49. Communication controller",
                "50. Unidirectional repeater", "51. Bidirectional repeater", "", "", "54. Radio converter (system side)", "55. Radio converter (meter side)"
             };
            string serial = "";
            string folder = (index + 1).ToString();
            string registers = this.MeterData[index, 1].ToString();
            string cycle = (index == 0) ? this.MeterPollingTime.ToString() : "-";
            string address = (this.MeterData[index, 2] == 0xfd) ? "-" : this.MeterData[index, 2].ToString();
            for (num2 = 0; num2 < 4; num2++)
            {
                serial = serial + this.MeterData[index, 3 + num2].ToString("X2");
            }
            this.CurrentMeterIDs[index] = serial;
            this.CurrentMeterMediums[index] = this.MeterData[index, 7];
            if (this.MeterData[index, 0] == 0x81)
            {
                this.datatable_Meter.Rows.Add(new object[] { folder, serial, "EN-13757", address, this.EU_FixedDataMedium[this.MeterData[index, 7]], "", "", cycle, "", registers, "" });
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "", this.EU_FixedDataValue[this.MeterData[index, 9] & 0x3f], "", "Counter 1", this.CurrentModAddr.ToString("X4"), "" });
                this.CurrentModAddr += 2;
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "", this.EU_FixedDataValue[this.MeterData[index, 10] & 0x3f], "", "Counter 2", this.CurrentModAddr.ToString("X4"), "" });
                this.CurrentModAddr += 2;
            }
            else
            {
                this.datatable_Meter.Rows.Add(new object[] { folder, serial, "EN-13757", address, mediums[this.MeterData[index, 7]], "", "", cycle, "", registers, "" });
                int j = 9;
                while (j < (this.MeterData[index, 8] + 8))
                {
                    _mbus_data_record item = new _mbus_data_record();
                    item.data = new byte[0xea];
                    item.drh.dib.dif = this.MeterData[index, j];
                    if ((item.drh.dib.dif == 15) || (item.drh.dib.dif == 0x1f))
                    {
                        j++;
                        item.data_len = this.MeterData[index, j];
                        this.MBlockLoad.AddLast(item);
                    }
                    else
                    {
                        item.data_len = this.mbus_dif_datalength_lookup(item.drh.dib.dif);
                        item.drh.dib.ndife = 0;
                        while (((this.MeterData[index, j] & 0x80) != 0) && (item.drh.dib.ndife < 10))
                        {
                            if (item.drh.dib.dife == null)
                            {
                                item.drh.dib.dife = new byte[10];
                            }
                            item.drh.dib.dife[item.drh.dib.ndife] = this.MeterData[index, ++j];
                            item.drh.dib.ndife++;
                        }
                        j++;
                        if ((item.drh.dib.dif != 15) && (item.drh.dib.dif != 0x1f))
                        {
                            item.drh.vib.vif = this.MeterData[index, j];
                            if (item.drh.vib.vif == 0x7c)
                            {
                                j++;
                            }
                            else
                            {
                                item.drh.vib.nvife = 0;
                                while (((this.MeterData[index, j] & 0x80) != 0) && (item.drh.vib.nvife < 10))
                                {
                                    if (item.drh.vib.vife == null)
                                    {
                                        item.drh.vib.vife = new byte[10];
                                    }
                                    item.drh.vib.vife[item.drh.vib.nvife] = this.MeterData[index, ++j];
                                    item.drh.vib.nvife++;
                                }
                                j++;
                            }
                        }
                        if ((item.drh.dib.dif & 15) == 13)
                        {
                            j++;
                        }
                        this.MBlockLoad.AddLast(item);
                    }
                }
                foreach (_mbus_data_record record in this.MBlockLoad)
                {
                    if (record.data_len != 0)
                    {
                        string format = this.EU_Unit[record.drh.dib.dif & 15];
                        string unit;
                        string description;
                        if (record.drh.dib.dif != 15)
                        {
                            unit = this.EU_VariableDataValue[record.drh.vib.vif & 0x7f];
                            description = this.EU_Description[record.drh.vib.vif & 0x7f];
                        }
                        else
                        {
                            unit = "";
                            description = "";
                        }
                        string difVif = record.drh.dib.dif.ToString("X2");
                        if (record.drh.dib.ndife != 0)
                        {
                            for (int k = 0; k < record.drh.dib.ndife; k++)
                            {
                                difVif = difVif + record.drh.dib.dife[k].ToString("X2");
                            }
                        }
                        difVif = difVif + record.drh.vib.vif.ToString("X2");
                        if (record.drh.vib.nvife != 0)
                        {
                            for (int m = 0; m < record.drh.vib.nvife; m++)
                            {
                                difVif = difVif + record.drh.vib.vife[m].ToString("X2");
                            }
                        }
                        this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", format, unit, "", description, this.CurrentModAddr.ToString("X4"), difVif });
                        if ((record.data_len % 2) == 0)
                        {
                            this.CurrentModAddr += record.data_len / 2;
                        }
                        else
                        {
                            this.CurrentModAddr += (record.data_len + 1) / 2;
                        }
                    }
                }
                this.MBlockLoad.Clear();
            }
        }

        private void DrawCnMeter(int index)
        {
            int num;
            byte num2 = 10;
            int num3 = (index + 1);
            string str = null;
            string str2 = null;
            string str3 = "CJ/T-188";
            string str4 = null;
            string str5 = null;
            string[] strArray = new string[] { 
                "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
                "10H. Cold water", "11H. Domestic hot water", "12H. Drinking water", "13H. Reclaimed water",
                "", "", "", "", "", "", "", "", "", "", "", "",
                "20H. Heat", "21H. Cooling",
                "", "", "", "", "", "", "", "", "", "", "", "", "", "",
                "30H. Gas",
                "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
                "40H. Electricity",
                "", "", "", "", "", "", "", "",
                "49H. Other",
                "", "", "", "", "", ""
             };
            str2 = "";
            str = num3.ToString();
            str5 = "";
            str4 = "";
            str2 = "";
            str5 = strArray[this.MeterData[index, 2]];
            if (index == 0)
            {
                str4 = this.MeterPollingTime.ToString();
            }
            else
            {
                str4 = "-";
            }
            if (this.ScanCnDataUnit != null)
            {
                this.ScanCnDataUnit.Initialize();
            }
            this.EEPModAddr = this.CurrentModAddr;
            this.CurrentModAddr += this.MeterData[index, 1];
            string str6 = this.MeterData[index, 1].ToString();
            for (num = 0; num < 7; num++)
            {
                str2 = str2 + this.MeterData[index, 3 + num].ToString("X2");
            }
            this.CurrentMeterIDs[index] = str2;
            this.CurrentMeterMediums[index] = this.MeterData[index, 2];
            this.datatable_Meter.Rows.Add(new object[] { str, str2, str3, "", str5, "", "", str4, "", str6, "" });
            if (this.MeterData[index, 1] == 9)
            {
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "8 digit BCD", this.CN_FixedDataValue[this.MeterData[index, num2++]], "", "Volume", this.EEPModAddr.ToString("X4"), "" });
                this.EEPModAddr += 2;
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "8 digit BCD", this.CN_FixedDataValue[this.MeterData[index, num2++]], "", "Volume on the settlement date", this.EEPModAddr.ToString("X4"), "" });
                this.EEPModAddr += 2;
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "14 digit BCD", this.CN_FixedDataValue[this.MeterData[index, num2++]], "", "Time Point", this.EEPModAddr.ToString("X4"), "" });
                this.EEPModAddr += 4;
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "16 bit Binary", this.CN_FixedDataValue[this.MeterData[index, num2++]], "", "Status", this.EEPModAddr.ToString("X4"), "" });
                this.EEPModAddr++;
            }
            else
            {
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "8 digit BCD", this.CN_FixedDataValue[this.MeterData[index, num2++]], "", "Settlement day Energy", this.EEPModAddr.ToString("X4"), "" });
                this.EEPModAddr += 2;
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "8 digit BCD", this.CN_FixedDataValue[this.MeterData[index, num2++]], "", "Energy", this.EEPModAddr.ToString("X4"), "" });
                this.EEPModAddr += 2;
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "8 digit BCD", this.CN_FixedDataValue[this.MeterData[index, num2++]], "", "Power", this.EEPModAddr.ToString("X4"), "" });
                this.EEPModAddr += 2;
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "8 digit BCD", this.CN_FixedDataValue[this.MeterData[index, num2++]], "", "Volume Flow", this.EEPModAddr.ToString("X4"), "" });
                this.EEPModAddr += 2;
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "8 digit BCD", this.CN_FixedDataValue[this.MeterData[index, num2++]], "", "Volume", this.EEPModAddr.ToString("X4"), "" });
                this.EEPModAddr += 2;
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "6 digit BCD", this.CN_FixedDataValue[this.MeterData[index, num2++]], "", "Flow Temperature", this.EEPModAddr.ToString("X4"), "" });
                this.EEPModAddr += 2;
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "6 digit BCD", this.CN_FixedDataValue[this.MeterData[index, num2++]], "", "Return Temperature", this.EEPModAddr.ToString("X4"), "" });
                this.EEPModAddr += 2;
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "6 digit BCD", this.CN_FixedDataValue[this.MeterData[index, num2++]], "", "Operating Time", this.EEPModAddr.ToString("X4"), "" });
                this.EEPModAddr += 2;
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "14 digit BCD", this.CN_FixedDataValue[this.MeterData[index, num2++]], "", "Time Point", this.EEPModAddr.ToString("X4"), "" });
                this.EEPModAddr += 4;
                this.datatable_Meter.Rows.Add(new object[] { "", "", "", "", "", "16 bit Binary", this.CN_FixedDataValue[this.MeterData[index, num2++]], "", "Status", this.EEPModAddr.ToString("X4"), "" });
                this.EEPModAddr++;
            }
        }

        private void DrawDataGridView()
        {
            if (this.MeterEEPData.Count != 0)
            {
                for (int i = 0; i < this.MeterQuantity; i++)
                {
                    switch (this.MeterEEPData[i].eepdata[0])
                    {
                        case 0x81:
                        case 1:
                            this.DrawEuMeter(i);
                            this.CurrentMeterProtocols[i] = 1;
                            break;

                        case 2:
                            this.DrawCnMeter(i);
                            this.CurrentMeterProtocols[i] = 2;
                            break;
                    }
                }
            }
        }

        private void GetDataGridViewData()
        {
            this.GetMeterData();
            if (this.MeterQuantity != 0)
            {
                this.DrawDataGridView();
            }
        }

        public static string CDataToXml(DataTable dt, string fname)
        {
            if (dt != null)
            {
                MemoryStream w = null;
                XmlTextWriter writer2 = null;
                try
                {
                    w = new MemoryStream();
                    writer2 = new XmlTextWriter(w, Encoding.Unicode);
                    dt.WriteXml(writer2);
                    int count = (int) w.Length;
                    byte[] buffer = new byte[count];
                    w.Seek(0L, SeekOrigin.Begin);
                    w.Read(buffer, 0, count);
                    string str = new UnicodeEncoding().GetString(buffer).Trim();
                    FileStream stream2 = new FileStream(fname, FileMode.Create, FileAccess.Write);
                    w.WriteTo(stream2);
                    stream2.Close();
                    w.Close();
                    return str;
                }
                catch (Exception exception)
                {
                    throw exception;
                }
                finally
                {
                    if (writer2 != null)
                    {
                        writer2.Close();
                        w.Close();
                        w.Dispose();
                    }
                }
            }
            return "";
        }

        public void CrcInitialize()
        {
            for (ushort i = 0; i < 0x100; i++)
            {
                ushort crc = i;
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 1) == 1)
                    {
                        crc = (ushort) ((crc >> 1) ^ 0xa001);
                    }
                    else
                    {
                        crc = (ushort) (crc >> 1);
                    }
                }
                this.Crc16_Table[i] = crc;
            }
        }

        private ushort ClsCrc16(byte[] pData, byte dwLength)
        {
            if (dwLength == 0)
            {
                return 0;
            }
            ushort crc = 0xffff;
            for (int i = 0; i < dwLength; i++)
            {
                crc = (ushort) (this.Crc16_Table[(crc ^ pData[i]) & 0xff] ^ (crc >> 8));
            }
            return crc;
        }

        public int SendandReceive(int len, byte[] data, byte[] rxbuf)
        {
            bool waiting = false;
            int index = 0;
            if (this.Connect_Flag)
            {
                if (!this.Is_Ethernet_Connect)
                {
                    try
                    {
                        byte[] frame = new byte[len + 2];
                        Array.Copy(data, frame, len);
                        ushort crc = this.ClsCrc16(data, (byte) len);
                        frame[len + 1] = (byte) ((crc >> 8) & 0xff);
                        frame[len] = (byte) (crc & 0xff);
                        this.COMPort.Write(frame, 0, frame.Length);
                        waiting = true;
                        Stopwatch frameTimer = new Stopwatch();
                        Stopwatch replyTimer = Stopwatch.StartNew();
                        while (waiting)
                        {
                            if (this.COMPort.BytesToRead > 0)
                            {
                                frameTimer.Restart();
                                replyTimer.Reset();
                                index += this.COMPort.Read(rxbuf, index, rxbuf.Length - index);
                            }
                            else if (replyTimer.ElapsedMilliseconds > 1000L)
                            {
                                replyTimer.Reset();
                                waiting = false;
                            }
                            if (frameTimer.ElapsedMilliseconds > 300L)
                            {
                                if (index > 2)
                                {
                                    crc = this.ClsCrc16(rxbuf, (byte) (index - 2));
                                    if ((((crc >> 8) & 0xff) != rxbuf[index - 1]) || ((crc & 0xff) != rxbuf[index - 2]))
                                    {
                                        index = 0;
                                        frameTimer.Reset();
                                        return index;
                                    }
                                    index -= 2;
                                    frameTimer.Reset();
                                    return index;
                                }
                                waiting = false;
                            }
                            Thread.Sleep(10);
                        }
                    }
                    catch (Exception exception)
                    {
                        this.COMPort.Close();
                        this.COMPort.Dispose();
                        index = 0;
                        MessageBox.Show(exception.Message, "Send COM", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                else
                {
                    byte[] request = new byte[len + 6];
                    try
                    {
                        byte[] reply = new byte[0x100];
                        EndPoint remoteEP = this.Host_IP;
                        request[0] = 1;
                        request[1] = 2;
                        request[2] = 0;
                        request[3] = 0;
                        request[4] = (byte) (len >> 8);
                        request[5] = (byte) len;
                        Array.Copy(data, 0, request, 6, len);
                        this.Modbus_Client.Client.SendTo(request, this.Host_IP);
                        index = this.Modbus_Client.Client.ReceiveFrom(reply, ref remoteEP);
                        index -= 6;
                        Array.Copy(reply, 6, rxbuf, 0, index);
                        return index;
                    }
                    catch (Exception exception)
                    {
                        this.Modbus_Client.Close();
                        index = 0;
                        MessageBox.Show(exception.Message, "Send Ethernet", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
            return index;
        }

    }
}
