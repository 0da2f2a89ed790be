namespace MBus_Utility
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO.Ports;
    using System.Net;
    using System.Net.Sockets;
    using System.Windows.Forms;

    /// <summary>
    /// First window. It opens either a serial or a TCP link and hands it to a new Main.
    /// </summary>
    public class Startup : Form
    {
        private IContainer components = null;
        private RadioButton rdo_COM;
        private RadioButton rdo_Ethernet;
        private Label lab_COMPort;
        private ComboBox cbx_COMPort;
        private Label lab_Baud;
        private ComboBox cbx_Baud;
        private Label lab_IP;
        private TextBox txt_IP;
        private Label lab_TCPPort;
        private TextBox txt_TCPPort;
        private Button btn_Connect;

        public Startup()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Defaults are 9600 baud and TCP port 502. The COM list is empty when the machine has no
        /// serial port, and then nothing is selected.
        /// </summary>
        private void InitializeComponent()
        {
            Font boldFont = new Font("PMingLiU", 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.rdo_COM = new RadioButton();
            this.rdo_Ethernet = new RadioButton();
            this.lab_COMPort = new Label();
            this.cbx_COMPort = new ComboBox();
            this.lab_Baud = new Label();
            this.cbx_Baud = new ComboBox();
            this.lab_IP = new Label();
            this.txt_IP = new TextBox();
            this.lab_TCPPort = new Label();
            this.txt_TCPPort = new TextBox();
            this.btn_Connect = new Button();
            base.SuspendLayout();
            this.rdo_COM.Font = boldFont;
            this.rdo_COM.Text = "COM Port";
            this.rdo_COM.Size = new Size(120, 24);
            this.rdo_COM.Location = new Point(12, 12);
            this.rdo_COM.Checked = true;
            this.lab_COMPort.Text = "Port:";
            this.lab_COMPort.Size = new Size(70, 20);
            this.lab_COMPort.Location = new Point(30, 44);
            this.cbx_COMPort.Items.AddRange(SerialPort.GetPortNames());
            this.cbx_COMPort.Size = new Size(120, 20);
            this.cbx_COMPort.Location = new Point(110, 40);
            if (this.cbx_COMPort.Items.Count != 0)
            {
                this.cbx_COMPort.SelectedIndex = 0;
            }
            this.lab_Baud.Text = "Baud Rate:";
            this.lab_Baud.Size = new Size(70, 20);
            this.lab_Baud.Location = new Point(30, 74);
            this.cbx_Baud.Items.AddRange(new object[] { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" });
            this.cbx_Baud.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbx_Baud.Size = new Size(120, 20);
            this.cbx_Baud.Location = new Point(110, 70);
            this.cbx_Baud.SelectedIndex = 3;
            this.rdo_Ethernet.Font = boldFont;
            this.rdo_Ethernet.Text = "Ethernet";
            this.rdo_Ethernet.Size = new Size(120, 24);
            this.rdo_Ethernet.Location = new Point(12, 106);
            this.lab_IP.Text = "IP:";
            this.lab_IP.Size = new Size(70, 20);
            this.lab_IP.Location = new Point(30, 138);
            this.txt_IP.Size = new Size(120, 20);
            this.txt_IP.Location = new Point(110, 134);
            this.lab_TCPPort.Text = "TCP Port:";
            this.lab_TCPPort.Size = new Size(70, 20);
            this.lab_TCPPort.Location = new Point(30, 168);
            this.txt_TCPPort.Text = "502";
            this.txt_TCPPort.Size = new Size(60, 20);
            this.txt_TCPPort.Location = new Point(110, 164);
            this.btn_Connect.Font = boldFont;
            this.btn_Connect.Text = "Connect";
            this.btn_Connect.Size = new Size(100, 28);
            this.btn_Connect.Location = new Point(80, 204);
            this.btn_Connect.Click += new EventHandler(this.btn_Connect_Click);
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(260, 248);
            base.Controls.AddRange(new Control[] { this.rdo_COM, this.lab_COMPort, this.cbx_COMPort, this.lab_Baud, this.cbx_Baud, this.rdo_Ethernet, this.lab_IP, this.txt_IP, this.lab_TCPPort, this.txt_TCPPort, this.btn_Connect });
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.MaximizeBox = false;
            base.Name = "Startup";
            this.Text = "Connect module";
            base.ResumeLayout(false);
        }

        private void btn_Connect_Click(object sender, EventArgs e)
        {
            // Main is created first so the link can be stored on it. It is disposed again if
            // connecting throws.
            Main main = new Main(this);
            try
            {
                if (this.rdo_Ethernet.Checked)
                {
                    // Bad address or port text throws here, and so does a refused connection. All
                    // of these land in the catch below.
                    main.Host_IP = new IPEndPoint(IPAddress.Parse(this.txt_IP.Text.Trim()), Convert.ToInt32(this.txt_TCPPort.Text));
                    main.Modbus_Client = new TcpClient();
                    main.Modbus_Client.Connect(main.Host_IP);
                    main.Is_Ethernet_Connect = true;
                }
                else
                {
                    // Only the port and baud are chosen; the frame is always 8 data bits, no
                    // parity, 1 stop bit.
                    main.COMPort = new SerialPort(this.cbx_COMPort.Text, Convert.ToInt32(this.cbx_Baud.Text), Parity.None, 8, StopBits.One);
                    main.COMPort.Open();
                    main.Is_Ethernet_Connect = false;
                }
            }
            catch (Exception exception)
            {
                main.Dispose();
                MessageBox.Show(exception.Message, "Connect module", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            main.Connect_Flag = true;
            main.CrcInitialize();
            // Hidden rather than closed, because closing the form given to Application.Run ends
            // the application.
            base.Hide();
            main.Show();
        }
    }
}
