namespace MBus_Utility
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Lists the meters of the Main form passed in. OK writes the zero-based index of the chosen
    /// row to SelectToDelete; Cancel closes without writing anything.
    /// </summary>
    public class Form_Delete : Form
    {
        private IContainer components = null;
        private Main MForm;
        private Label lab_Meter;
        private ListBox lst_Meter;
        private Button btn_Delete_OK;
        private Button btn_Delete_Cel;

        public Form_Delete(Main main_Form)
        {
            this.InitializeComponent();
            this.MForm = main_Form;
            // Entries are numbered from 1, e.g. "1. 12345678". CurrentMeterIDs must hold at least
            // MeterQuantity entries.
            for (int i = 0; i < this.MForm.MeterQuantity; i++)
            {
                this.lst_Meter.Items.Add((i + 1).ToString() + ". " + this.MForm.CurrentMeterIDs[i]);
            }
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
            Font boldFont = new Font("PMingLiU", 12f, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.lab_Meter = new Label();
            this.lst_Meter = new ListBox();
            this.btn_Delete_OK = new Button();
            this.btn_Delete_Cel = new Button();
            base.SuspendLayout();
            this.lab_Meter.Font = boldFont;
            this.lab_Meter.Text = "Meter:";
            this.lab_Meter.Size = new Size(200, 20);
            this.lab_Meter.Location = new Point(12, 12);
            this.lst_Meter.Size = new Size(220, 160);
            this.lst_Meter.Location = new Point(12, 36);
            this.btn_Delete_OK.Font = boldFont;
            this.btn_Delete_OK.Text = "OK";
            this.btn_Delete_OK.Size = new Size(75, 23);
            this.btn_Delete_OK.Location = new Point(33, 210);
            this.btn_Delete_OK.Click += new EventHandler(this.btn_Delete_OK_Click);
            this.btn_Delete_Cel.Font = boldFont;
            this.btn_Delete_Cel.Text = "Cancel";
            this.btn_Delete_Cel.Size = new Size(75, 23);
            this.btn_Delete_Cel.Location = new Point(136, 210);
            this.btn_Delete_Cel.Click += new EventHandler(this.btn_Delete_Cel_Click);
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(244, 245);
            base.Controls.AddRange(new Control[] { this.lab_Meter, this.lst_Meter, this.btn_Delete_OK, this.btn_Delete_Cel });
            base.Name = "Form_Delete";
            this.Text = "Delete Meter";
            base.ResumeLayout(false);
        }

        private void btn_Delete_OK_Click(object sender, EventArgs e)
        {
            if (this.lst_Meter.SelectedIndex >= 0)
            {
                // Only written when a row is selected, so OK with no selection leaves
                // SelectToDelete as it was.
                this.MForm.SelectToDelete = (byte) this.lst_Meter.SelectedIndex;
            }
            base.Close();
        }

        private void btn_Delete_Cel_Click(object sender, EventArgs e)
        {
            base.Close();
        }
    }
}
