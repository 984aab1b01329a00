namespace SolroZo.Outlook.UI.Forms
{
    partial class AttachmentNoticeDialog
    {
        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label lblDesc;
        private System.Windows.Forms.CheckBox chDontShow;
        private System.Windows.Forms.Button btnNo;
        private System.Windows.Forms.Label lblDescQuestion;
        private System.Windows.Forms.Button btnYes;

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///     Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblDesc = new System.Windows.Forms.Label();
            this.chDontShow = new System.Windows.Forms.CheckBox();
            this.btnNo = new System.Windows.Forms.Button();
            this.lblDescQuestion = new System.Windows.Forms.Label();
            this.btnYes = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblDesc
            // 
            this.lblDesc.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblDesc.Location = new System.Drawing.Point(12, 22);
            this.lblDesc.Name = "lblDesc";
            this.lblDesc.Size = new System.Drawing.Size(345, 60);
            this.lblDesc.TabIndex = 0;
            this.lblDesc.Text = "You selected to attach a file through Outlook, however there is a {0} Add-in available that provides more robust and secure functionality.";
            // 
            // chDontShow
            // 
            this.chDontShow.AutoSize = true;
            this.chDontShow.Location = new System.Drawing.Point(15, 140);
            this.chDontShow.Name = "chDontShow";
            this.chDontShow.Size = new System.Drawing.Size(127, 17);
            this.chDontShow.TabIndex = 1;
            this.chDontShow.Text = "Don't show this again";
            this.chDontShow.UseVisualStyleBackColor = true;
            // 
            // btnNo
            // 
            this.btnNo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnNo.Location = new System.Drawing.Point(24, 179);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(75, 23);
            this.btnNo.TabIndex = 2;
            this.btnNo.Text = "No";
            this.btnNo.UseVisualStyleBackColor = true;
            // 
            // lblDescQuestion
            // 
            this.lblDescQuestion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblDescQuestion.Location = new System.Drawing.Point(12, 90);
            this.lblDescQuestion.Name = "lblDescQuestion";
            this.lblDescQuestion.Size = new System.Drawing.Size(345, 44);
            this.lblDescQuestion.TabIndex = 3;
            this.lblDescQuestion.Text = "Would you like to set {0} to send the attachment ?";
            // 
            // btnYes
            // 
            this.btnYes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnYes.Location = new System.Drawing.Point(270, 179);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(75, 23);
            this.btnYes.TabIndex = 4;
            this.btnYes.Text = "Yes";
            this.btnYes.UseVisualStyleBackColor = true;
            // 
            // AttachmentNoticeDialog
            // 
            this.AcceptButton = this.btnYes;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnNo;
            this.ClientSize = new System.Drawing.Size(369, 222);
            this.ControlBox = false;
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.lblDescQuestion);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.chDontShow);
            this.Controls.Add(this.lblDesc);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "AttachmentNoticeDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AttachmentNoticeDialog";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
