namespace BelvaDor.Forms
{
  partial class frmNotice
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
      this.text = new System.Windows.Forms.TextBox();
      this.hide = new System.Windows.Forms.CheckBox();
      this.ok = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // text
      // 
      this.text.Location = new System.Drawing.Point(12, 12);
      this.text.Multiline = true;
      this.text.ReadOnly = true;
      this.text.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.text.Size = new System.Drawing.Size(400, 200);
      // 
      // hide
      // 
      this.hide.Location = new System.Drawing.Point(12, 222);
      this.hide.Size = new System.Drawing.Size(200, 24);
      this.hide.Text = "Do not show again";
      this.hide.CheckedChanged += new System.EventHandler(this.hide_CheckedChanged);
      // 
      // ok
      // 
      this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.ok.Location = new System.Drawing.Point(332, 222);
      this.ok.Size = new System.Drawing.Size(80, 25);
      this.ok.Text = "OK";
      // 
      // frmNotice
      // 
      this.AcceptButton = this.ok;
      this.ClientSize = new System.Drawing.Size(424, 258);
      this.Controls.Add(this.text);
      this.Controls.Add(this.hide);
      this.Controls.Add(this.ok);
      this.Text = "Norviren.net notice";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.TextBox text;
    private System.Windows.Forms.CheckBox hide;
    private System.Windows.Forms.Button ok;
  }
}
