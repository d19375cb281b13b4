namespace BelvaDor.Forms
{
  partial class frmOnExpiring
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
      this.list = new System.Windows.Forms.ListBox();
      this.SuspendLayout();
      // 
      // message
      // 
      this.message.Dock = System.Windows.Forms.DockStyle.Top;
      this.message.Size = new System.Drawing.Size(360, 30);
      // 
      // list
      // 
      this.list.Dock = System.Windows.Forms.DockStyle.Fill;
      // 
      // frmOnExpiring
      // 
      this.ClientSize = new System.Drawing.Size(360, 220);
      this.Controls.Add(this.list);
      this.Controls.Add(this.message);
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.TopMost = true;
      this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.Label message;
    private System.Windows.Forms.ListBox list;
  }
}
