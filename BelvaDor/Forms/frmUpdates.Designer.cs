namespace BelvaDor.Forms
{
  partial class frmUpdates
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

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.message = new System.Windows.Forms.Label();
      this.yes = new System.Windows.Forms.Button();
      this.no = new System.Windows.Forms.Button();
      this.disable = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // message
      // 
      this.message.Location = new System.Drawing.Point(12, 12);
      this.message.Size = new System.Drawing.Size(400, 40);
      this.message.Text = "New versions of your Norviren.net features are available.\r\nDo you wish to install them now?";
      // 
      // yes
      // 
      this.yes.DialogResult = System.Windows.Forms.DialogResult.Yes;
      this.yes.Location = new System.Drawing.Point(12, 60);
      this.yes.Size = new System.Drawing.Size(80, 25);
      this.yes.Text = "Yes";
      // 
      // no
      // 
      this.no.DialogResult = System.Windows.Forms.DialogResult.No;
      this.no.Location = new System.Drawing.Point(98, 60);
      this.no.Size = new System.Drawing.Size(80, 25);
      this.no.Text = "No";
      // 
      // disable
      // 
      this.disable.DialogResult = System.Windows.Forms.DialogResult.Abort;
      this.disable.Location = new System.Drawing.Point(232, 60);
      this.disable.Size = new System.Drawing.Size(180, 25);
      this.disable.Text = "Disable automatic updates";
      // 
      // frmUpdates
      // 
      this.AcceptButton = this.yes;
      this.CancelButton = this.no;
      this.ClientSize = new System.Drawing.Size(424, 97);
      this.Controls.Add(this.message);
      this.Controls.Add(this.yes);
      this.Controls.Add(this.no);
      this.Controls.Add(this.disable);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Norviren.net updates";
      this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.Label message;
    private System.Windows.Forms.Button yes;
    private System.Windows.Forms.Button no;
    private System.Windows.Forms.Button disable;
  }
}
