namespace BelvaDor.Forms
{
  partial class SmartForm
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
      this.install = new System.Windows.Forms.Button();
      this.whatsNew = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // list
      // 
      this.list.Location = new System.Drawing.Point(12, 12);
      this.list.Size = new System.Drawing.Size(460, 200);
      // 
      // install
      // 
      this.install.Location = new System.Drawing.Point(12, 222);
      this.install.Size = new System.Drawing.Size(100, 25);
      this.install.Text = "Install";
      this.install.Click += new System.EventHandler(this.install_Click);
      // 
      // whatsNew
      // 
      this.whatsNew.Location = new System.Drawing.Point(118, 222);
      this.whatsNew.Size = new System.Drawing.Size(100, 25);
      this.whatsNew.Text = "What's new";
      this.whatsNew.Click += new System.EventHandler(this.whatsNew_Click);
      // 
      // SmartForm
      // 
      this.ClientSize = new System.Drawing.Size(484, 259);
      this.Controls.Add(this.list);
      this.Controls.Add(this.install);
      this.Controls.Add(this.whatsNew);
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Norviren.net updates";
      this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.ListBox list;
    private System.Windows.Forms.Button install;
    private System.Windows.Forms.Button whatsNew;
  }
}
