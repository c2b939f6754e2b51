namespace Mimera.Common.Installation.Forms
{
  partial class CredentialControl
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

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CredentialControl));
      this.txtPassword = new System.Windows.Forms.TextBox();
      this.lblPwd = new System.Windows.Forms.Label();
      this.txtEncryptedPwd = new System.Windows.Forms.TextBox();
      this.lblEncryptedPwd = new System.Windows.Forms.Label();
      this.lblEncryptedUserName = new System.Windows.Forms.Label();
      this.txtEncryptedUserName = new System.Windows.Forms.TextBox();
      this.lbluserName = new System.Windows.Forms.Label();
      this.txtUserName = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.pictureBoxSeeUserName = new System.Windows.Forms.PictureBox();
      this.imageList1 = new System.Windows.Forms.ImageList(this.components);
      this.pictureBoxSeePassword = new System.Windows.Forms.PictureBox();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSeeUserName)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSeePassword)).BeginInit();
      this.SuspendLayout();
      // 
      // txtPassword
      // 
      this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtPassword.Location = new System.Drawing.Point(93, 57);
      this.txtPassword.Name = "txtPassword";
      this.txtPassword.PasswordChar = '*';
      this.txtPassword.Size = new System.Drawing.Size(274, 20);
      this.txtPassword.TabIndex = 3;
      this.txtPassword.TextChanged += new System.EventHandler(this.txtPassword_TextChanged);
      // 
      // lblPwd
      // 
      this.lblPwd.AutoSize = true;
      this.lblPwd.Location = new System.Drawing.Point(17, 59);
      this.lblPwd.Name = "lblPwd";
      this.lblPwd.Size = new System.Drawing.Size(56, 13);
      this.lblPwd.TabIndex = 6;
      this.lblPwd.Text = "Password:";
      // 
      // txtEncryptedPwd
      // 
      this.txtEncryptedPwd.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtEncryptedPwd.Location = new System.Drawing.Point(93, 179);
      this.txtEncryptedPwd.Name = "txtEncryptedPwd";
      this.txtEncryptedPwd.Size = new System.Drawing.Size(274, 20);
      this.txtEncryptedPwd.TabIndex = 11;
      this.txtEncryptedPwd.TextChanged += new System.EventHandler(this.txtEncryptedPwdChanged);
      // 
      // lblEncryptedPwd
      // 
      this.lblEncryptedPwd.AutoSize = true;
      this.lblEncryptedPwd.Location = new System.Drawing.Point(17, 182);
      this.lblEncryptedPwd.Name = "lblEncryptedPwd";
      this.lblEncryptedPwd.Size = new System.Drawing.Size(56, 13);
      this.lblEncryptedPwd.TabIndex = 7;
      this.lblEncryptedPwd.Text = "Password:";
      // 
      // lblEncryptedUserName
      // 
      this.lblEncryptedUserName.AutoSize = true;
      this.lblEncryptedUserName.Location = new System.Drawing.Point(17, 142);
      this.lblEncryptedUserName.Name = "lblEncryptedUserName";
      this.lblEncryptedUserName.Size = new System.Drawing.Size(61, 13);
      this.lblEncryptedUserName.TabIndex = 12;
      this.lblEncryptedUserName.Text = "User name:";
      // 
      // txtEncryptedUserName
      // 
      this.txtEncryptedUserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtEncryptedUserName.Location = new System.Drawing.Point(93, 139);
      this.txtEncryptedUserName.Name = "txtEncryptedUserName";
      this.txtEncryptedUserName.Size = new System.Drawing.Size(274, 20);
      this.txtEncryptedUserName.TabIndex = 10;
      this.txtEncryptedUserName.TextChanged += new System.EventHandler(this.txtEncryptedUserName_TextChanged);
      // 
      // lbluserName
      // 
      this.lbluserName.AutoSize = true;
      this.lbluserName.Location = new System.Drawing.Point(17, 20);
      this.lbluserName.Name = "lbluserName";
      this.lbluserName.Size = new System.Drawing.Size(61, 13);
      this.lbluserName.TabIndex = 9;
      this.lbluserName.Text = "User name:";
      // 
      // txtUserName
      // 
      this.txtUserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtUserName.Location = new System.Drawing.Point(93, 17);
      this.txtUserName.Name = "txtUserName";
      this.txtUserName.PasswordChar = '*';
      this.txtUserName.Size = new System.Drawing.Size(274, 20);
      this.txtUserName.TabIndex = 2;
      this.txtUserName.TextChanged += new System.EventHandler(this.txtUserName_TextChanged);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label1.Location = new System.Drawing.Point(17, 102);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(134, 13);
      this.label1.TabIndex = 13;
      this.label1.Text = "Encrypted credentials:";
      // 
      // pictureBoxSeeUserName
      // 
      this.pictureBoxSeeUserName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.pictureBoxSeeUserName.BackColor = System.Drawing.Color.Transparent;
      this.pictureBoxSeeUserName.Location = new System.Drawing.Point(373, 12);
      this.pictureBoxSeeUserName.Name = "pictureBoxSeeUserName";
      this.pictureBoxSeeUserName.Size = new System.Drawing.Size(25, 25);
      this.pictureBoxSeeUserName.TabIndex = 14;
      this.pictureBoxSeeUserName.TabStop = false;
      this.pictureBoxSeeUserName.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBoxSeeUserName_MouseDown);
      this.pictureBoxSeeUserName.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBoxSeeUserName_MouseUp);
      // 
      // imageList1
      // 
      this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
      this.imageList1.TransparentColor = System.Drawing.Color.White;
      this.imageList1.Images.SetKeyName(0, "eye.jpg");
      // 
      // pictureBoxSeePassword
      // 
      this.pictureBoxSeePassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.pictureBoxSeePassword.BackColor = System.Drawing.Color.Transparent;
      this.pictureBoxSeePassword.Location = new System.Drawing.Point(373, 52);
      this.pictureBoxSeePassword.Name = "pictureBoxSeePassword";
      this.pictureBoxSeePassword.Size = new System.Drawing.Size(25, 25);
      this.pictureBoxSeePassword.TabIndex = 15;
      this.pictureBoxSeePassword.TabStop = false;
      this.pictureBoxSeePassword.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBoxSeePassword_MouseDown);
      this.pictureBoxSeePassword.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBoxSeePassword_MouseUp);
      // 
      // CredentialControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.pictureBoxSeePassword);
      this.Controls.Add(this.pictureBoxSeeUserName);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.lblEncryptedUserName);
      this.Controls.Add(this.txtEncryptedUserName);
      this.Controls.Add(this.lbluserName);
      this.Controls.Add(this.txtUserName);
      this.Controls.Add(this.lblEncryptedPwd);
      this.Controls.Add(this.txtEncryptedPwd);
      this.Controls.Add(this.lblPwd);
      this.Controls.Add(this.txtPassword);
      this.Name = "CredentialControl";
      this.Size = new System.Drawing.Size(418, 231);
      this.Load += new System.EventHandler(this.CredentialControl_Load);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSeeUserName)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSeePassword)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.TextBox txtPassword;
    private System.Windows.Forms.Label lblPwd;
    private System.Windows.Forms.TextBox txtEncryptedPwd;
    private System.Windows.Forms.Label lblEncryptedPwd;
    private System.Windows.Forms.Label lblEncryptedUserName;
    private System.Windows.Forms.TextBox txtEncryptedUserName;
    private System.Windows.Forms.Label lbluserName;
    private System.Windows.Forms.TextBox txtUserName;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.PictureBox pictureBoxSeeUserName;
    private System.Windows.Forms.ImageList imageList1;
    private System.Windows.Forms.PictureBox pictureBoxSeePassword;
  }
}
