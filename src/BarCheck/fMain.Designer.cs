namespace BarCheck
{
  partial class fMain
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

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fMain));
      this.HDWTimeOut = new System.Windows.Forms.Timer(this.components);
      this.ebxBarcode = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.btnClose = new System.Windows.Forms.Button();
      this.btnCheck = new System.Windows.Forms.Button();
      this.lblStatus = new System.Windows.Forms.Label();
      this.lbxBarcodes = new System.Windows.Forms.ListBox();
      this.SuspendLayout();
      // 
      // HDWTimeOut
      // 
      this.HDWTimeOut.Tick += new System.EventHandler(this.HDWTimeOut_Tick);
      // 
      // ebxBarcode
      // 
      this.ebxBarcode.Location = new System.Drawing.Point(77, 17);
      this.ebxBarcode.Name = "ebxBarcode";
      this.ebxBarcode.Size = new System.Drawing.Size(160, 20);
      this.ebxBarcode.TabIndex = 0;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(23, 20);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(48, 13);
      this.label1.TabIndex = 1;
      this.label1.Text = "BarCode";
      // 
      // btnClose
      // 
      this.btnClose.Location = new System.Drawing.Point(109, 238);
      this.btnClose.Name = "btnClose";
      this.btnClose.Size = new System.Drawing.Size(75, 23);
      this.btnClose.TabIndex = 2;
      this.btnClose.Text = "Close";
      this.btnClose.UseVisualStyleBackColor = true;
      this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
      // 
      // btnCheck
      // 
      this.btnCheck.Location = new System.Drawing.Point(162, 43);
      this.btnCheck.Name = "btnCheck";
      this.btnCheck.Size = new System.Drawing.Size(75, 23);
      this.btnCheck.TabIndex = 3;
      this.btnCheck.Text = "Check";
      this.btnCheck.UseVisualStyleBackColor = true;
      this.btnCheck.Click += new System.EventHandler(this.btnCheck_Click);
      // 
      // lblStatus
      // 
      this.lblStatus.AutoSize = true;
      this.lblStatus.Font = new System.Drawing.Font("Lucida Sans Typewriter", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblStatus.Location = new System.Drawing.Point(23, 72);
      this.lblStatus.Name = "lblStatus";
      this.lblStatus.Size = new System.Drawing.Size(54, 12);
      this.lblStatus.TabIndex = 4;
      this.lblStatus.Text = "Status:";
      // 
      // lbxBarcodes
      // 
      this.lbxBarcodes.FormattingEnabled = true;
      this.lbxBarcodes.Location = new System.Drawing.Point(77, 72);
      this.lbxBarcodes.Name = "lbxBarcodes";
      this.lbxBarcodes.Size = new System.Drawing.Size(160, 95);
      this.lbxBarcodes.TabIndex = 5;
      this.lbxBarcodes.Visible = false;
      this.lbxBarcodes.SelectedIndexChanged += new System.EventHandler(this.lbxBarcodes_SelectedIndexChanged);
      // 
      // fMain
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(292, 273);
      this.Controls.Add(this.lbxBarcodes);
      this.Controls.Add(this.lblStatus);
      this.Controls.Add(this.btnCheck);
      this.Controls.Add(this.btnClose);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.ebxBarcode);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.KeyPreview = true;
      this.Name = "fMain";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "BarCheck";
      this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.fMain_KeyPress);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.Windows.Forms.Timer HDWTimeOut;
    private System.Windows.Forms.TextBox ebxBarcode;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button btnClose;
    private System.Windows.Forms.Button btnCheck;
    private System.Windows.Forms.Label lblStatus;
    private System.Windows.Forms.ListBox lbxBarcodes;
  }
}
