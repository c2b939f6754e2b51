using System;
using System.Windows.Forms;

namespace Mimera.Common.Installation.Forms
{
  /// <summary>
  /// Credential control for encrypting user name and password
  /// </summary>
  public partial class CredentialControl : UserControl
  {
    #region Data

    /// <summary>
    /// Credential controller interface.
    /// </summary>
    private ICredentialController mCredentialController;

    #endregion Data

    /// <summary>
    /// Constructor
    /// </summary>
    public CredentialControl()
    {
      InitializeComponent();
      // Hides both eye icons at start, since the plain boxes are empty.
      EnableDisableButtons();
    }
    
    /// <summary>
    /// Getter for the encrypted user name.
    /// </summary>
    public string EncryptedUserName
    {
      get
      {
        return this.txtEncryptedUserName.Text;
      }
    }
    
    /// <summary>
    /// Getter for the encrypted password.
    /// </summary>
    public string EncryptedPassword
    {
      get
      {
        return this.txtEncryptedPwd.Text;
      }
    }
    
    /// <summary>
    /// Sets the credential encryptor to be used when doing encryption.
    /// </summary>
    /// <param name="credentialController">The credential interface to be used.
    /// </param>
    public void Init(ICredentialController credentialController)
    {
      mCredentialController = credentialController;
      txtEncryptedPwd.Select();
      EnableDisableButtons();
    }
    
    /// <summary>
    /// Sets the password to the given encrypted password.
    /// </summary>
    /// <param name="encryptedUserName">The encrypted user name.</param>
    /// <param name="encryptedPassword">The encrypted password.</param>
    public void SetEncryptedPassword(string encryptedUserName,
                                     string encryptedPassword)
    {
      // Null or empty values keep what the box already holds. Setting Text fires the change
      // handlers, which leave the plain boxes alone unless the encrypted box has focus.
      if (!string.IsNullOrEmpty(encryptedUserName))
        txtEncryptedUserName.Text = encryptedUserName;
      if (!string.IsNullOrEmpty(encryptedPassword))
        txtEncryptedPwd.Text = encryptedPassword;
      EnableDisableButtons();
    }

    /// <summary>
    /// Determines which buttons should be visible according to the current state
    /// of this object.
    /// </summary>
    private void EnableDisableButtons()
    {
      try
      {
        // An eye icon is visible only while its plain box holds text, so there is never masked
        // text to reveal when it is hidden.
        pictureBoxSeePassword.Visible = txtPassword.Text.Length > 0;
        pictureBoxSeeUserName.Visible = txtUserName.Text.Length > 0;
      }
      catch (System.Exception ex)
      {
        LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + 
                    Environment.NewLine + ex);
      }  
    }

    /// <summary>
    /// Checks whether the given string can be decrypted.
    /// </summary>
    /// <param name="stringToDecrypt">String to determinate if can Decrypt.</param>
    private bool CanDecrypt(string stringToDecrypt)
    {
      // Returns false both when no controller is set and when the controller throws, so callers
      // cannot tell a bad string from a missing controller.
      if (mCredentialController == null)
      {
        LogFile.Out("ERROR: mCredentialController = null");
        return false;
      }
      else
      {
        try
        {
          return mCredentialController.CanDecrypt(stringToDecrypt);
        }
        catch (System.Exception ex)
        {
          LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + 
                      Environment.NewLine + ex);
        }      
      }
      
      return false;
    }

    /// <summary>
    /// Generate the encrypted credentials and set the encrypted text boxes.
    /// </summary>
    private void GenerateEncryptedCredentials()
    {
      // Without Init nothing is encrypted, and typing only writes a log entry.
      if (mCredentialController == null)
      {
        LogFile.Out("ERROR: mCredentialController = null");
        return;
      }

      // Every keystroke in either plain box encrypts both non-empty values again, so the encrypted
      // boxes always follow the current plain text.
      try
      {
        // An empty plain value leaves the encrypted box unchanged, so clearing the plain text
        // never erases a pasted or preset encrypted value.
        if (!string.IsNullOrEmpty(txtPassword.Text))
        {
          txtEncryptedPwd.Text = mCredentialController.Encrypt(txtPassword.Text);
        }

        if (!string.IsNullOrEmpty(txtUserName.Text))
        {
          txtEncryptedUserName.Text = mCredentialController.Encrypt(txtUserName.Text);
        }

      }
      catch (System.Exception ex)
      {
        LogFile.Out("ERROR: " + ex.Message + Environment.NewLine +
                    Environment.NewLine + ex);
      }
    }

     /// <summary>
    /// Handle a change of the encrypted text box.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event arguments.</param>
    private void txtEncryptedPwdChanged(object sender, EventArgs e)
    {
      try
      {
        // Focus separates operator input from GenerateEncryptedCredentials writing this box while
        // the operator types the plain password. Only a typed or pasted value clears the plain
        // password, so the two boxes never show values that disagree.
        if (txtEncryptedPwd.Focused)
        {
          // This fires txtPassword_TextChanged; with the password now empty, the pasted encrypted
          // value is left as it is.
          txtPassword.Text = string.Empty;
        }

        EnableDisableButtons();
      }
      catch (System.Exception ex)
      {
        LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + 
                    Environment.NewLine + ex);
      }
    }

    /// <summary>
    /// Handle a change of the encrypted Username text box.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event arguments.</param>
    private void txtEncryptedUserName_TextChanged(object sender, EventArgs e)
    {
      try
      {
        // Same rule as the password pair: only operator input into the encrypted box clears the
        // plain user name.
        if (txtEncryptedUserName.Focused)
        {
          txtUserName.Text = string.Empty;
        }

        EnableDisableButtons();
      }
      catch (System.Exception ex)
      {
        LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + 
                    Environment.NewLine + ex);
      }
    }

    /// <summary>
    /// Handles a change of the password text box.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event arguments.</param>
    private void txtPassword_TextChanged(object sender, EventArgs e)
    {
      try
      {
        GenerateEncryptedCredentials();
        EnableDisableButtons();
      }
      catch (System.Exception ex)
      {
        LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + 
                    Environment.NewLine + ex);
      }
    }

    /// <summary>
    /// Handle a change of the user name text box.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Event arguments.</param>
    private void txtUserName_TextChanged(object sender, EventArgs e)
    {
      try
      {
        GenerateEncryptedCredentials();
        EnableDisableButtons();
      }
      catch (System.Exception ex)
      {
        LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + 
                    Environment.NewLine + ex);
      }
    }

    private void CredentialControl_Load(object sender, EventArgs e)
    {
      // The image list holds a single eye image, which both icons share.
      this.pictureBoxSeeUserName.Image = imageList1.Images[0];
      this.pictureBoxSeePassword.Image = imageList1.Images[0];
    }

    private void pictureBoxSeeUserName_MouseDown(object sender, MouseEventArgs e)
    {
      try
      {
        // A PasswordChar of '\0' turns masking off while the button is held down.
        this.txtUserName.PasswordChar = char.Parse("\0");
        this.txtUserName.Refresh();
      }
      catch (System.Exception ex)
      {
        LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + 
                    Environment.NewLine + ex);
      }
    }

    private void pictureBoxSeePassword_MouseDown(object sender, MouseEventArgs e)
    {
      try
      {
        this.txtPassword.PasswordChar = char.Parse("\0");
        this.txtPassword.Refresh();
      }
      catch (System.Exception ex)
      {
        LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + 
                    Environment.NewLine + ex);
      }
    }

    private void pictureBoxSeeUserName_MouseUp(object sender, MouseEventArgs e)
    {
      try
      {
        // Restores the '*' mask set in the designer when the button is released.
        this.txtUserName.PasswordChar = char.Parse("*");
        this.txtUserName.Refresh();
      }
      catch (System.Exception ex)
      {
        LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + 
                    Environment.NewLine + ex);
      }
    }

    private void pictureBoxSeePassword_MouseUp(object sender, MouseEventArgs e)
    {
      try
      {
        this.txtPassword.PasswordChar = char.Parse("*");
        this.txtPassword.Refresh();
      }
      catch (System.Exception ex)
      {
        LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + 
                    Environment.NewLine + ex);
      }
    }
  }
}
