namespace BBFlasher
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonGP = new System.Windows.Forms.Button();
            this.textBoxgp = new System.Windows.Forms.TextBox();
            this.buttonGPA = new System.Windows.Forms.Button();
            this.buttonClearEEprom = new System.Windows.Forms.Button();
            this.textBoxgpa = new System.Windows.Forms.TextBox();
            this.buttonDetect = new System.Windows.Forms.Button();
            this.labelDetect = new System.Windows.Forms.Label();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // buttonGP
            // 
            this.buttonGP.Location = new System.Drawing.Point(12, 12);
            this.buttonGP.Name = "buttonGP";
            this.buttonGP.Size = new System.Drawing.Size(140, 23);
            this.buttonGP.Text = "Update GP...";
            this.buttonGP.Click += new System.EventHandler(this.buttonGP_Click);
            // 
            // textBoxgp
            // 
            this.textBoxgp.Location = new System.Drawing.Point(160, 12);
            this.textBoxgp.Multiline = true;
            this.textBoxgp.Name = "textBoxgp";
            this.textBoxgp.ReadOnly = true;
            this.textBoxgp.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxgp.Size = new System.Drawing.Size(300, 60);
            // 
            // buttonGPA
            // 
            this.buttonGPA.Location = new System.Drawing.Point(12, 84);
            this.buttonGPA.Name = "buttonGPA";
            this.buttonGPA.Size = new System.Drawing.Size(140, 23);
            this.buttonGPA.Text = "Update GPA...";
            this.buttonGPA.Click += new System.EventHandler(this.buttonGPA_Click);
            // 
            // buttonClearEEprom
            // 
            this.buttonClearEEprom.Location = new System.Drawing.Point(12, 113);
            this.buttonClearEEprom.Name = "buttonClearEEprom";
            this.buttonClearEEprom.Size = new System.Drawing.Size(140, 23);
            this.buttonClearEEprom.Text = "Clear GPA EEPROM";
            this.buttonClearEEprom.Click += new System.EventHandler(this.buttonClearEEprom_Click);
            // 
            // textBoxgpa
            // 
            this.textBoxgpa.Location = new System.Drawing.Point(160, 84);
            this.textBoxgpa.Multiline = true;
            this.textBoxgpa.Name = "textBoxgpa";
            this.textBoxgpa.ReadOnly = true;
            this.textBoxgpa.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxgpa.Size = new System.Drawing.Size(300, 60);
            // 
            // buttonDetect
            // 
            this.buttonDetect.Location = new System.Drawing.Point(12, 156);
            this.buttonDetect.Name = "buttonDetect";
            this.buttonDetect.Size = new System.Drawing.Size(140, 23);
            this.buttonDetect.Text = "Detect Bridge / AIR";
            this.buttonDetect.Click += new System.EventHandler(this.buttonDetect_Click);
            // 
            // labelDetect
            // 
            this.labelDetect.AutoSize = true;
            this.labelDetect.Location = new System.Drawing.Point(160, 161);
            this.labelDetect.Name = "labelDetect";
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Intel HEX files (*.hex)|*.hex";
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(472, 191);
            this.Controls.Add(this.buttonGP);
            this.Controls.Add(this.textBoxgp);
            this.Controls.Add(this.buttonGPA);
            this.Controls.Add(this.buttonClearEEprom);
            this.Controls.Add(this.textBoxgpa);
            this.Controls.Add(this.buttonDetect);
            this.Controls.Add(this.labelDetect);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "BBFlasher";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button buttonGP;
        private System.Windows.Forms.TextBox textBoxgp;
        private System.Windows.Forms.Button buttonGPA;
        private System.Windows.Forms.Button buttonClearEEprom;
        private System.Windows.Forms.TextBox textBoxgpa;
        private System.Windows.Forms.Button buttonDetect;
        private System.Windows.Forms.Label labelDetect;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
    }
}
