namespace BelvaDor.Forms
{
  partial class frmInstall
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
      this.list = new System.Windows.Forms.ListBox();
      this.SuspendLayout();
      // 
      // list
      // 
      this.list.Dock = System.Windows.Forms.DockStyle.Fill;
      // 
      // frmInstall
      // 
      this.ClientSize = new System.Drawing.Size(420, 240);
      this.Controls.Add(this.list);
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Norviren.net manual install";
      this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.ListBox list;
  }
}
