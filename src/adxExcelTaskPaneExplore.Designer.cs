namespace DrateTra
{
    partial class adxExcelTaskPaneExplore
    {
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(adxExcelTaskPaneExplore));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.chkSlice = new System.Windows.Forms.CheckBox();
            this.treeView = new System.Windows.Forms.TreeView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.buttonCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(255, 40);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // chkSlice
            // 
            this.chkSlice.AutoSize = true;
            this.chkSlice.ForeColor = System.Drawing.Color.White;
            this.chkSlice.Location = new System.Drawing.Point(12, 60);
            this.chkSlice.Name = "chkSlice";
            this.chkSlice.Size = new System.Drawing.Size(84, 17);
            this.chkSlice.TabIndex = 1;
            this.chkSlice.Text = "Values only";
            this.chkSlice.UseVisualStyleBackColor = true;
            // 
            // treeView
            // 
            this.treeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeView.ImageList = this.imageList;
            this.treeView.Location = new System.Drawing.Point(12, 84);
            this.treeView.Name = "treeView";
            this.treeView.Size = new System.Drawing.Size(255, 472);
            this.treeView.TabIndex = 2;
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            this.treeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView_NodeMouseDoubleClick);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Location = new System.Drawing.Point(192, 564);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 24);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Close";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // adxExcelTaskPaneExplore
            // 
            this.ClientSize = new System.Drawing.Size(279, 600);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.chkSlice);
            this.Controls.Add(this.treeView);
            this.Controls.Add(this.buttonCancel);
            this.Name = "adxExcelTaskPaneExplore";
            this.Text = "ELROBEX Explorer";
            this.Activated += new System.EventHandler(this.adxExcelTaskPaneExplore_Activated);
            this.Load += new System.EventHandler(this.adxExcelTaskPaneExplore_Load);
            this.Shown += new System.EventHandler(this.adxExcelTaskPaneExplore_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
