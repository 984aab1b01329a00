namespace SolroZo.Outlook.UI.Forms
{
    partial class AuthCodeDialog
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
            this.btnOk = new System.Windows.Forms.Button();
            this.lblLegend = new System.Windows.Forms.Label();
            this.lblCodeCaption = new System.Windows.Forms.Label();
            this.lnkRecovery = new System.Windows.Forms.LinkLabel();
            this.txtCode = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(152, 166);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "&OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // lblLegend
            // 
            this.lblLegend.AutoSize = true;
            this.lblLegend.Location = new System.Drawing.Point(23, 20);
            this.lblLegend.Name = "lblLegend";
            this.lblLegend.Size = new System.Drawing.Size(189, 39);
            this.lblLegend.TabIndex = 0;
            this.lblLegend.Text = "Two-Step Authentication is enabled.\r\nPlease supply the Authentication Code\r\nprovi" +
    "ded (via email, SMS, or app)";
            // 
            // lblCodeCaption
            // 
            this.lblCodeCaption.AutoSize = true;
            this.lblCodeCaption.Location = new System.Drawing.Point(23, 83);
            this.lblCodeCaption.Name = "lblCodeCaption";
            this.lblCodeCaption.Size = new System.Drawing.Size(106, 13);
            this.lblCodeCaption.TabIndex = 0;
            this.lblCodeCaption.Text = "Authentication Code:";
            // 
            // lnkRecovery
            // 
            this.lnkRecovery.AutoSize = true;
            this.lnkRecovery.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.lnkRecovery.Location = new System.Drawing.Point(23, 122);
            this.lnkRecovery.Name = "lnkRecovery";
            this.lnkRecovery.Size = new System.Drawing.Size(200, 13);
            this.lnkRecovery.TabIndex = 0;
            this.lnkRecovery.TabStop = true;
            this.lnkRecovery.Text = "Unable to access Authentication Codes?";
            this.lnkRecovery.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkRecovery_LinkClicked);
            // 
            // txtCode
            // 
            this.txtCode.Location = new System.Drawing.Point(23, 99);
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new System.Drawing.Size(200, 20);
            this.txtCode.TabIndex = 0;
            this.txtCode.MaxLength = 35535;
            // 
            // AuthCodeDialog
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(250, 202);
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.lnkRecovery);
            this.Controls.Add(this.lblCodeCaption);
            this.Controls.Add(this.lblLegend);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AuthCodeDialog";
            this.Padding = new System.Windows.Forms.Padding(20, 20, 20, 10);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "{0} Wizard";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Label lblLegend;
        private System.Windows.Forms.Label lblCodeCaption;
        private System.Windows.Forms.LinkLabel lnkRecovery;
        private System.Windows.Forms.TextBox txtCode;
    }
}
