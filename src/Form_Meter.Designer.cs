namespace MBus_Utility
{
    partial class Form_Meter
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btn_AddMeter = new System.Windows.Forms.Button();
            this.Procbx = new System.Windows.Forms.ComboBox();
            this.Mediumcbx = new System.Windows.Forms.ComboBox();
            this.Sntxt = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.Addrcbx = new System.Windows.Forms.ComboBox();
            this.btn_AddMeter_Cel = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.Cycletxt = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // btn_AddMeter
            // 
            this.btn_AddMeter.Font = new System.Drawing.Font("PMingLiU", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.btn_AddMeter.Location = new System.Drawing.Point(33, 254);
            this.btn_AddMeter.Name = "btn_AddMeter";
            this.btn_AddMeter.Size = new System.Drawing.Size(75, 23);
            this.btn_AddMeter.TabIndex = 0;
            this.btn_AddMeter.Text = "OK";
            this.btn_AddMeter.UseVisualStyleBackColor = true;
            this.btn_AddMeter.Click += new System.EventHandler(this.btn_AddMeter_Click);
            // 
            // Procbx
            // 
            this.Procbx.FormattingEnabled = true;
            this.Procbx.Items.AddRange(new object[] {
            "EN-13757",
            "CJ/T-188 "});
            this.Procbx.Location = new System.Drawing.Point(110, 12);
            this.Procbx.Name = "Procbx";
            this.Procbx.Size = new System.Drawing.Size(88, 20);
            this.Procbx.TabIndex = 1;
            this.Procbx.SelectedIndexChanged += new System.EventHandler(this.Procbx_SelectedIndexChanged);
            // 
            // Mediumcbx
            // 
            this.Mediumcbx.FormattingEnabled = true;
            this.Mediumcbx.Location = new System.Drawing.Point(110, 157);
            this.Mediumcbx.Name = "Mediumcbx";
            this.Mediumcbx.Size = new System.Drawing.Size(132, 20);
            this.Mediumcbx.TabIndex = 2;
            // 
            // Sntxt
            // 
            this.Sntxt.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Sntxt.Location = new System.Drawing.Point(110, 108);
            this.Sntxt.Name = "Sntxt";
            this.Sntxt.Size = new System.Drawing.Size(134, 22);
            this.Sntxt.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("PMingLiU", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label1.Location = new System.Drawing.Point(12, 114);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(93, 16);
            this.label1.TabIndex = 5;
            this.label1.Text = "Serial Num:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("PMingLiU", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label2.Location = new System.Drawing.Point(12, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(73, 16);
            this.label2.TabIndex = 6;
            this.label2.Text = "Protocol:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("PMingLiU", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label4.Location = new System.Drawing.Point(12, 161);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(71, 16);
            this.label4.TabIndex = 8;
            this.label4.Text = "Medium:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("PMingLiU", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label5.Location = new System.Drawing.Point(12, 64);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(71, 16);
            this.label5.TabIndex = 9;
            this.label5.Text = "Address:";
            // 
            // Addrcbx
            // 
            this.Addrcbx.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Addrcbx.FormattingEnabled = true;
            this.Addrcbx.Location = new System.Drawing.Point(110, 60);
            this.Addrcbx.Name = "Addrcbx";
            this.Addrcbx.Size = new System.Drawing.Size(63, 20);
            this.Addrcbx.TabIndex = 10;
            // 
            // btn_AddMeter_Cel
            // 
            this.btn_AddMeter_Cel.Font = new System.Drawing.Font("PMingLiU", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.btn_AddMeter_Cel.Location = new System.Drawing.Point(136, 254);
            this.btn_AddMeter_Cel.Name = "btn_AddMeter_Cel";
            this.btn_AddMeter_Cel.Size = new System.Drawing.Size(75, 23);
            this.btn_AddMeter_Cel.TabIndex = 11;
            this.btn_AddMeter_Cel.Text = "Cancel";
            this.btn_AddMeter_Cel.UseVisualStyleBackColor = true;
            this.btn_AddMeter_Cel.Click += new System.EventHandler(this.btn_AddMeter_Cel_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("PMingLiU", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label6.Location = new System.Drawing.Point(12, 212);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(80, 16);
            this.label6.TabIndex = 12;
            this.label6.Text = "Cycle (S):";
            // 
            // Cycletxt
            // 
            this.Cycletxt.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Cycletxt.Location = new System.Drawing.Point(110, 206);
            this.Cycletxt.MaxLength = 5;
            this.Cycletxt.Name = "Cycletxt";
            this.Cycletxt.Size = new System.Drawing.Size(53, 22);
            this.Cycletxt.TabIndex = 13;
            this.Cycletxt.Text = "60";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("PMingLiU", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label3.Location = new System.Drawing.Point(169, 212);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(97, 16);
            this.label3.TabIndex = 12;
            this.label3.Text = "for all meter";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(206, 53);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(50, 27);
            this.button1.TabIndex = 14;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 5000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // Form_Meter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(268, 289);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.Cycletxt);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.btn_AddMeter_Cel);
            this.Controls.Add(this.Addrcbx);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.Sntxt);
            this.Controls.Add(this.Mediumcbx);
            this.Controls.Add(this.Procbx);
            this.Controls.Add(this.btn_AddMeter);
            this.Name = "Form_Meter";
            this.Text = "Add Meter";
            this.Load += new System.EventHandler(this.Form_Meter_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_Meter_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button btn_AddMeter;
        private System.Windows.Forms.ComboBox Procbx;
        private System.Windows.Forms.ComboBox Mediumcbx;
        private System.Windows.Forms.TextBox Sntxt;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox Addrcbx;
        private System.Windows.Forms.Button btn_AddMeter_Cel;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox Cycletxt;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Timer timer1;
    }
}
