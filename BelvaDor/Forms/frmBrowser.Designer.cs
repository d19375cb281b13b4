namespace BelvaDor.Forms
{
  partial class frmBrowser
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmBrowser));
      this.updates = new System.Windows.Forms.WebBrowser();
      this.SuspendLayout();
      // 
      // updates
      // 
      this.updates.AllowNavigation = false;
      this.updates.AllowWebBrowserDrop = false;
      this.updates.Dock = System.Windows.Forms.DockStyle.Fill;
      this.updates.IsWebBrowserContextMenuEnabled = false;
      this.updates.Location = new System.Drawing.Point(0, 0);
      this.updates.MinimumSize = new System.Drawing.Size(20, 20);
      this.updates.Name = "updates";
      this.updates.Size = new System.Drawing.Size(633, 503);
      this.updates.TabIndex = 0;
      this.updates.Url = new System.Uri("https://updates.example/docs/F{FID}/updates", System.UriKind.Absolute);
      // 
      // frmBrowser
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(633, 503);
      this.Controls.Add(this.updates);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "frmBrowser";
      this.Text = "What's New";
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.WebBrowser updates;
  }
}
