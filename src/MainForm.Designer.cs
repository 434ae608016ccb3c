namespace LogFromUDPtoWriteLog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.comboBoxContestSelection = new System.Windows.Forms.ComboBox();
            this.textBoxReceived = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // comboBoxContestSelection
            // 
            this.comboBoxContestSelection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxContestSelection.FormattingEnabled = true;
            this.comboBoxContestSelection.Items.AddRange(new object[] {
            "ARRL Rtty RoundUp"});
            this.comboBoxContestSelection.Location = new System.Drawing.Point(112, 120);
            this.comboBoxContestSelection.Name = "comboBoxContestSelection";
            this.comboBoxContestSelection.Size = new System.Drawing.Size(302, 21);
            this.comboBoxContestSelection.TabIndex = 0;
            // 
            // textBoxReceived
            // 
            this.textBoxReceived.Location = new System.Drawing.Point(-1, -1);
            this.textBoxReceived.Multiline = true;
            this.textBoxReceived.Name = "textBoxReceived";
            this.textBoxReceived.ReadOnly = true;
            this.textBoxReceived.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxReceived.Size = new System.Drawing.Size(415, 115);
            this.textBoxReceived.TabIndex = 1;
            this.textBoxReceived.WordWrap = false;
            this.textBoxReceived.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.textBoxReceived_MouseDoubleClick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(412, 142);
            this.Controls.Add(this.textBoxReceived);
            this.Controls.Add(this.comboBoxContestSelection);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "WriteLog UDP Listener";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox comboBoxContestSelection;
        private System.Windows.Forms.TextBox textBoxReceived;
    }
}
