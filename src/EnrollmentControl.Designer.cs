namespace ZenveNia
{
    partial class EnrollmentControl
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.lblIntroduction = new System.Windows.Forms.Label();
            this.pbSmallHands = new System.Windows.Forms.PictureBox();
            this.pbNumbering = new System.Windows.Forms.PictureBox();
            this.pbHands = new System.Windows.Forms.PictureBox();
            this.pbFingerEvents = new System.Windows.Forms.PictureBox();
            this.lblTitle2 = new System.Windows.Forms.Label();
            this.lblSubTitle2 = new System.Windows.Forms.Label();
            this.lblEnrollment2 = new System.Windows.Forms.Label();
            this.lblFloating2 = new System.Windows.Forms.Label();
            this.lblIntroduction22 = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            this.pbBackground = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // lblIntroduction
            // 
            this.lblIntroduction.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.lblIntroduction.Location = new System.Drawing.Point(36, 67);
            this.lblIntroduction.Name = "lblIntroduction";
            this.lblIntroduction.Size = new System.Drawing.Size(443, 65);
            // 
            // pbSmallHands
            // 
            this.pbSmallHands.Location = new System.Drawing.Point(28, 265);
            this.pbSmallHands.Name = "pbSmallHands";
            this.pbSmallHands.Size = new System.Drawing.Size(134, 68);
            this.pbSmallHands.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbSmallHands.Visible = false;
            // 
            // pbNumbering
            // 
            this.pbNumbering.BackColor = System.Drawing.Color.White;
            this.pbNumbering.Location = new System.Drawing.Point(214, 182);
            this.pbNumbering.Name = "pbNumbering";
            this.pbNumbering.Size = new System.Drawing.Size(201, 54);
            this.pbNumbering.Visible = false;
            // 
            // pbHands
            // 
            this.pbHands.Location = new System.Drawing.Point(111, 134);
            this.pbHands.Name = "pbHands";
            this.pbHands.Size = new System.Drawing.Size(267, 136);
            this.pbHands.Click += new System.EventHandler(this.pbHands_Click);
            // 
            // pbFingerEvents
            // 
            this.pbFingerEvents.BackColor = System.Drawing.Color.White;
            this.pbFingerEvents.Location = new System.Drawing.Point(41, 135);
            this.pbFingerEvents.Name = "pbFingerEvents";
            this.pbFingerEvents.Size = new System.Drawing.Size(103, 124);
            this.pbFingerEvents.Visible = false;
            // 
            // lblTitle2
            // 
            this.lblTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.lblTitle2.Location = new System.Drawing.Point(5, 2);
            this.lblTitle2.Name = "lblTitle2";
            this.lblTitle2.Size = new System.Drawing.Size(328, 24);
            // 
            // lblSubTitle2
            // 
            this.lblSubTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.lblSubTitle2.Location = new System.Drawing.Point(33, 26);
            this.lblSubTitle2.Name = "lblSubTitle2";
            this.lblSubTitle2.Size = new System.Drawing.Size(211, 13);
            // 
            // lblEnrollment2
            // 
            this.lblEnrollment2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.lblEnrollment2.Location = new System.Drawing.Point(214, 269);
            this.lblEnrollment2.Name = "lblEnrollment2";
            this.lblEnrollment2.Size = new System.Drawing.Size(253, 76);
            this.lblEnrollment2.Visible = false;
            // 
            // lblFloating2
            // 
            this.lblFloating2.Location = new System.Drawing.Point(375, 129);
            this.lblFloating2.Name = "lblFloating2";
            this.lblFloating2.Size = new System.Drawing.Size(1, 1);
            this.lblFloating2.Text = "_";
            // 
            // lblIntroduction22
            // 
            this.lblIntroduction22.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.lblIntroduction22.Location = new System.Drawing.Point(38, 67);
            this.lblIntroduction22.Name = "lblIntroduction22";
            this.lblIntroduction22.Size = new System.Drawing.Size(429, 50);
            this.lblIntroduction22.Text = "_";
            this.lblIntroduction22.Visible = false;
            // 
            // lblMessage
            // 
            this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.lblMessage.Location = new System.Drawing.Point(214, 270);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(253, 75);
            this.lblMessage.Visible = false;
            // 
            // pbBackground
            // 
            this.pbBackground.Location = new System.Drawing.Point(0, 0);
            this.pbBackground.Name = "pbBackground";
            this.pbBackground.Size = new System.Drawing.Size(482, 346);
            // 
            // EnrollmentControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.lblFloating2);
            this.Controls.Add(this.lblEnrollment2);
            this.Controls.Add(this.lblSubTitle2);
            this.Controls.Add(this.lblTitle2);
            this.Controls.Add(this.pbSmallHands);
            this.Controls.Add(this.lblIntroduction);
            this.Controls.Add(this.pbNumbering);
            this.Controls.Add(this.pbHands);
            this.Controls.Add(this.pbFingerEvents);
            this.Controls.Add(this.lblIntroduction22);
            this.Controls.Add(this.pbBackground);
            this.Name = "EnrollmentControl";
            this.Size = new System.Drawing.Size(482, 346);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.PictureBox pbFingerEvents;
        private System.Windows.Forms.PictureBox pbHands;
        private System.Windows.Forms.PictureBox pbNumbering;
        private System.Windows.Forms.Label lblIntroduction;
        private System.Windows.Forms.PictureBox pbSmallHands;
        private System.Windows.Forms.Label lblTitle2;
        private System.Windows.Forms.Label lblSubTitle2;
        private System.Windows.Forms.Label lblEnrollment2;
        private System.Windows.Forms.Label lblFloating2;
        private System.Windows.Forms.Label lblIntroduction22;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.PictureBox pbBackground;
    }
}
