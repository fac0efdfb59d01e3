namespace ZenveNia
{
    partial class IdentificationControl
    {
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.lblIntroduction = new System.Windows.Forms.Label();
            this.pbPrint = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // lblIntroduction
            // 
            this.lblIntroduction.BackColor = System.Drawing.Color.Transparent;
            this.lblIntroduction.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.lblIntroduction.Location = new System.Drawing.Point(93, 23);
            this.lblIntroduction.Name = "lblIntroduction";
            this.lblIntroduction.Size = new System.Drawing.Size(283, 61);
            this.lblIntroduction.Text = "To verify your identity, touch fingerprint reader with any enrolled finger.";
            // 
            // pbPrint
            // 
            this.pbPrint.Location = new System.Drawing.Point(23, 23);
            this.pbPrint.Name = "pbPrint";
            this.pbPrint.Size = new System.Drawing.Size(44, 61);
            // 
            // IdentificationControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblIntroduction);
            this.Controls.Add(this.pbPrint);
            this.Name = "IdentificationControl";
            this.Size = new System.Drawing.Size(397, 128);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.PictureBox pbPrint;
        private System.Windows.Forms.Label lblIntroduction;
    }
}
