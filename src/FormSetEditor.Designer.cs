namespace DrateTra
{
	partial class FormSetEditor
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSetEditor));
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this._treeview = new ELROBEXControlLibrary.Treeview.ElrobexTreeview();
			this.treeImageList = new System.Windows.Forms.ImageList(this.components);
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
			this.comboHierarchy = new System.Windows.Forms.ToolStripComboBox();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.btnHierarchyRefresh = new System.Windows.Forms.ToolStripButton();
			this.btnHierarchySearch = new System.Windows.Forms.ToolStripButton();
			this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
			this.comboAlias = new System.Windows.Forms.ToolStripComboBox();
			this.toolStrip2 = new System.Windows.Forms.ToolStrip();
			this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
			this.sortableListing = new ELROBEXControlLibrary.SortableListing();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.dimensionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.setToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.configureNextSetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.priorSetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.instructionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clearToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pasteTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.libraryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.documentationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonPreview = new System.Windows.Forms.Button();
			this.contextElementClick = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.addElementToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addExpandToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addAndExpandAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addChildrenOnlyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addDescendantsOnlyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.btnSetBack = new System.Windows.Forms.Button();
			this.btnSetForward = new System.Windows.Forms.Button();
			this.lblSetIndex = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.toolStrip2.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.contextElementClick.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitContainer1.Location = new System.Drawing.Point(0, 23);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this._treeview);
			this.splitContainer1.Panel1.Controls.Add(this.toolStrip1);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.toolStrip2);
			this.splitContainer1.Panel2.Controls.Add(this.sortableListing);
			this.splitContainer1.Size = new System.Drawing.Size(861, 464);
			this.splitContainer1.SplitterDistance = 403;
			this.splitContainer1.TabIndex = 0;
			// 
			// _treeview
			// 
			this._treeview.DepthIndent = 16;
			this._treeview.Dock = System.Windows.Forms.DockStyle.Fill;
			this._treeview.DragColor = System.Drawing.Color.FromArgb(100, 0, 120, 215);
			this._treeview.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
			this._treeview.FontSize = 16;
			this._treeview.ImageList = this.treeImageList;
			this._treeview.Location = new System.Drawing.Point(0, 25);
			this._treeview.Name = "_treeview";
			this._treeview.NodeHeight = 16;
			this._treeview.SelectedColor = System.Drawing.Color.FromArgb(0, 120, 215);
			this._treeview.SelectedTextColor = System.Drawing.Color.White;
			this._treeview.Size = new System.Drawing.Size(401, 437);
			this._treeview.TabIndex = 5;
			// 
			// treeImageList
			// 
			this.treeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeImageList.ImageStream")));
			this.treeImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.treeImageList.Images.SetKeyName(0, "String.png");
			this.treeImageList.Images.SetKeyName(1, "Sigma.png");
			this.treeImageList.Images.SetKeyName(2, "Number.png");
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.comboHierarchy,
            this.toolStripSeparator1,
            this.btnHierarchyRefresh,
            this.btnHierarchySearch,
            this.toolStripLabel3,
            this.comboAlias});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(401, 25);
			this.toolStrip1.TabIndex = 4;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// toolStripLabel1
			// 
			this.toolStripLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.toolStripLabel1.Name = "toolStripLabel1";
			this.toolStripLabel1.Size = new System.Drawing.Size(52, 22);
			this.toolStripLabel1.Text = "Hierarchy";
			// 
			// comboHierarchy
			// 
			this.comboHierarchy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboHierarchy.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.comboHierarchy.Name = "comboHierarchy";
			this.comboHierarchy.Size = new System.Drawing.Size(106, 25);
			this.comboHierarchy.SelectedIndexChanged += new System.EventHandler(this.comboHierarchy_SelectedIndexChanged);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// btnHierarchyRefresh
			// 
			this.btnHierarchyRefresh.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.btnHierarchyRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnHierarchyRefresh.Image = global::DrateTra.Properties.Resources.refresh;
			this.btnHierarchyRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnHierarchyRefresh.Name = "btnHierarchyRefresh";
			this.btnHierarchyRefresh.Size = new System.Drawing.Size(23, 22);
			this.btnHierarchyRefresh.Text = "Refresh";
			this.btnHierarchyRefresh.Click += new System.EventHandler(this.btnHierarchyRefresh_Click);
			// 
			// btnHierarchySearch
			// 
			this.btnHierarchySearch.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.btnHierarchySearch.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnHierarchySearch.Image = global::DrateTra.Properties.Resources.search;
			this.btnHierarchySearch.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnHierarchySearch.Name = "btnHierarchySearch";
			this.btnHierarchySearch.Size = new System.Drawing.Size(23, 22);
			this.btnHierarchySearch.Text = "Search";
			this.btnHierarchySearch.ToolTipText = "Search Dimension Hierarchy";
			this.btnHierarchySearch.Click += new System.EventHandler(this.btnHierarchySearch_Click);
			// 
			// toolStripLabel3
			// 
			this.toolStripLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.toolStripLabel3.Name = "toolStripLabel3";
			this.toolStripLabel3.Size = new System.Drawing.Size(29, 22);
			this.toolStripLabel3.Text = "Alias";
			// 
			// comboAlias
			// 
			this.comboAlias.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboAlias.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.comboAlias.Name = "comboAlias";
			this.comboAlias.Size = new System.Drawing.Size(76, 25);
			this.comboAlias.SelectedIndexChanged += new System.EventHandler(this.comboAlias_SelectedIndexChanged);
			// 
			// toolStrip2
			// 
			this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel2});
			this.toolStrip2.Location = new System.Drawing.Point(0, 0);
			this.toolStrip2.Name = "toolStrip2";
			this.toolStrip2.Size = new System.Drawing.Size(452, 25);
			this.toolStrip2.TabIndex = 5;
			this.toolStrip2.Text = "toolStrip2";
			// 
			// toolStripLabel2
			// 
			this.toolStripLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.toolStripLabel2.Name = "toolStripLabel2";
			this.toolStripLabel2.Size = new System.Drawing.Size(125, 22);
			this.toolStripLabel2.Text = "Selected Set Instructions";
			// 
			// sortableListing
			// 
			this.sortableListing.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.sortableListing.BackColor = System.Drawing.Color.White;
			this.sortableListing.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.sortableListing.Location = new System.Drawing.Point(0, 24);
			this.sortableListing.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.sortableListing.Name = "sortableListing";
			this.sortableListing.Size = new System.Drawing.Size(452, 436);
			this.sortableListing.TabIndex = 3;
			this.sortableListing.ItemButtonClick += new System.EventHandler(this.sortableListing_ItemButtonClick);
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dimensionToolStripMenuItem,
            this.setToolStripMenuItem,
            this.instructionsToolStripMenuItem,
            this.libraryToolStripMenuItem,
            this.helpToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Padding = new System.Windows.Forms.Padding(4, 2, 0, 2);
			this.menuStrip1.Size = new System.Drawing.Size(861, 24);
			this.menuStrip1.TabIndex = 1;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// dimensionToolStripMenuItem
			// 
			this.dimensionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.closeToolStripMenuItem});
			this.dimensionToolStripMenuItem.Name = "dimensionToolStripMenuItem";
			this.dimensionToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
			this.dimensionToolStripMenuItem.Text = "File";
			// 
			// closeToolStripMenuItem
			// 
			this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
			this.closeToolStripMenuItem.Size = new System.Drawing.Size(103, 22);
			this.closeToolStripMenuItem.Text = "Close";
			this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
			// 
			// setToolStripMenuItem
			// 
			this.setToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.configureNextSetToolStripMenuItem,
            this.priorSetToolStripMenuItem});
			this.setToolStripMenuItem.Name = "setToolStripMenuItem";
			this.setToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
			this.setToolStripMenuItem.Text = "Set";
			// 
			// configureNextSetToolStripMenuItem
			// 
			this.configureNextSetToolStripMenuItem.Name = "configureNextSetToolStripMenuItem";
			this.configureNextSetToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
			this.configureNextSetToolStripMenuItem.Text = "Next Set";
			this.configureNextSetToolStripMenuItem.Click += new System.EventHandler(this.configureNextSetToolStripMenuItem_Click);
			// 
			// priorSetToolStripMenuItem
			// 
			this.priorSetToolStripMenuItem.Name = "priorSetToolStripMenuItem";
			this.priorSetToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
			this.priorSetToolStripMenuItem.Text = "Prior Set";
			this.priorSetToolStripMenuItem.Click += new System.EventHandler(this.priorSetToolStripMenuItem_Click);
			// 
			// instructionsToolStripMenuItem
			// 
			this.instructionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.clearToolStripMenuItem1,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.pasteTextToolStripMenuItem});
			this.instructionsToolStripMenuItem.Name = "instructionsToolStripMenuItem";
			this.instructionsToolStripMenuItem.Size = new System.Drawing.Size(81, 20);
			this.instructionsToolStripMenuItem.Text = "Instructions";
			// 
			// clearToolStripMenuItem1
			// 
			this.clearToolStripMenuItem1.Name = "clearToolStripMenuItem1";
			this.clearToolStripMenuItem1.Size = new System.Drawing.Size(212, 22);
			this.clearToolStripMenuItem1.Text = "Clear";
			this.clearToolStripMenuItem1.Click += new System.EventHandler(this.clearToolStripMenuItem1_Click);
			// 
			// copyToolStripMenuItem
			// 
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this.copyToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
			this.copyToolStripMenuItem.Text = "Copy";
			this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
			// 
			// pasteToolStripMenuItem
			// 
			this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
			this.pasteToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
			this.pasteToolStripMenuItem.Text = "Paste (Instructions)";
			this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
			// 
			// pasteTextToolStripMenuItem
			// 
			this.pasteTextToolStripMenuItem.Name = "pasteTextToolStripMenuItem";
			this.pasteTextToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
			this.pasteTextToolStripMenuItem.Text = "Paste Elements from Excel";
			this.pasteTextToolStripMenuItem.Click += new System.EventHandler(this.pasteTextToolStripMenuItem_Click);
			// 
			// libraryToolStripMenuItem
			// 
			this.libraryToolStripMenuItem.Name = "libraryToolStripMenuItem";
			this.libraryToolStripMenuItem.Size = new System.Drawing.Size(55, 20);
			this.libraryToolStripMenuItem.Text = "Library";
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.documentationToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
			this.helpToolStripMenuItem.Text = "Help";
			// 
			// documentationToolStripMenuItem
			// 
			this.documentationToolStripMenuItem.Name = "documentationToolStripMenuItem";
			this.documentationToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
			this.documentationToolStripMenuItem.Text = "Documentation";
			this.documentationToolStripMenuItem.Click += new System.EventHandler(this.documentationToolStripMenuItem_Click);
			// 
			// buttonSave
			// 
			this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSave.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.buttonSave.Location = new System.Drawing.Point(738, 492);
			this.buttonSave.Margin = new System.Windows.Forms.Padding(2);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(120, 25);
			this.buttonSave.TabIndex = 2;
			this.buttonSave.Text = "Save Set && Close";
			this.buttonSave.UseVisualStyleBackColor = true;
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// buttonPreview
			// 
			this.buttonPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonPreview.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.buttonPreview.Location = new System.Drawing.Point(633, 492);
			this.buttonPreview.Margin = new System.Windows.Forms.Padding(2);
			this.buttonPreview.Name = "buttonPreview";
			this.buttonPreview.Size = new System.Drawing.Size(101, 25);
			this.buttonPreview.TabIndex = 3;
			this.buttonPreview.Text = "Preview";
			this.buttonPreview.UseVisualStyleBackColor = true;
			this.buttonPreview.Click += new System.EventHandler(this.buttonPreview_Click);
			// 
			// contextElementClick
			// 
			this.contextElementClick.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addElementToolStripMenuItem,
            this.addExpandToolStripMenuItem,
            this.addAndExpandAllToolStripMenuItem,
            this.addChildrenOnlyToolStripMenuItem,
            this.addDescendantsOnlyToolStripMenuItem});
			this.contextElementClick.Name = "contextElementClick";
			this.contextElementClick.Size = new System.Drawing.Size(195, 114);
			// 
			// addElementToolStripMenuItem
			// 
			this.addElementToolStripMenuItem.Name = "addElementToolStripMenuItem";
			this.addElementToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
			this.addElementToolStripMenuItem.Text = "Add Element";
			this.addElementToolStripMenuItem.Click += new System.EventHandler(this.addElementToolStripMenuItem_Click);
			// 
			// addExpandToolStripMenuItem
			// 
			this.addExpandToolStripMenuItem.Name = "addExpandToolStripMenuItem";
			this.addExpandToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
			this.addExpandToolStripMenuItem.Text = "Add and Expand";
			this.addExpandToolStripMenuItem.Click += new System.EventHandler(this.addExpandToolStripMenuItem_Click);
			// 
			// addAndExpandAllToolStripMenuItem
			// 
			this.addAndExpandAllToolStripMenuItem.Name = "addAndExpandAllToolStripMenuItem";
			this.addAndExpandAllToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
			this.addAndExpandAllToolStripMenuItem.Text = "Add and Expand-All";
			this.addAndExpandAllToolStripMenuItem.Click += new System.EventHandler(this.addAndExpandAllToolStripMenuItem_Click);
			// 
			// addChildrenOnlyToolStripMenuItem
			// 
			this.addChildrenOnlyToolStripMenuItem.Name = "addChildrenOnlyToolStripMenuItem";
			this.addChildrenOnlyToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
			this.addChildrenOnlyToolStripMenuItem.Text = "Add Children Only";
			this.addChildrenOnlyToolStripMenuItem.Click += new System.EventHandler(this.addChildrenOnlyToolStripMenuItem_Click);
			// 
			// addDescendantsOnlyToolStripMenuItem
			// 
			this.addDescendantsOnlyToolStripMenuItem.Name = "addDescendantsOnlyToolStripMenuItem";
			this.addDescendantsOnlyToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
			this.addDescendantsOnlyToolStripMenuItem.Text = "Add Descendants Only";
			this.addDescendantsOnlyToolStripMenuItem.Click += new System.EventHandler(this.addDescendantsOnlyToolStripMenuItem_Click);
			// 
			// btnSetBack
			// 
			this.btnSetBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnSetBack.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.btnSetBack.Location = new System.Drawing.Point(4, 492);
			this.btnSetBack.Margin = new System.Windows.Forms.Padding(2);
			this.btnSetBack.Name = "btnSetBack";
			this.btnSetBack.Size = new System.Drawing.Size(22, 25);
			this.btnSetBack.TabIndex = 4;
			this.btnSetBack.Text = "<";
			this.btnSetBack.UseVisualStyleBackColor = true;
			this.btnSetBack.Click += new System.EventHandler(this.btnSetBack_Click);
			// 
			// btnSetForward
			// 
			this.btnSetForward.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnSetForward.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.btnSetForward.Location = new System.Drawing.Point(125, 492);
			this.btnSetForward.Margin = new System.Windows.Forms.Padding(2);
			this.btnSetForward.Name = "btnSetForward";
			this.btnSetForward.Size = new System.Drawing.Size(22, 25);
			this.btnSetForward.TabIndex = 5;
			this.btnSetForward.Text = ">";
			this.btnSetForward.UseVisualStyleBackColor = true;
			this.btnSetForward.Click += new System.EventHandler(this.btnSetForward_Click);
			// 
			// lblSetIndex
			// 
			this.lblSetIndex.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblSetIndex.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.lblSetIndex.Location = new System.Drawing.Point(31, 495);
			this.lblSetIndex.Name = "lblSetIndex";
			this.lblSetIndex.Size = new System.Drawing.Size(89, 19);
			this.lblSetIndex.TabIndex = 6;
			this.lblSetIndex.Text = "Set 0 of 3";
			this.lblSetIndex.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// FormSetEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(861, 521);
			this.Controls.Add(this.lblSetIndex);
			this.Controls.Add(this.btnSetForward);
			this.Controls.Add(this.btnSetBack);
			this.Controls.Add(this.buttonPreview);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.menuStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormSetEditor";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Set Editor";
			this.Load += new System.EventHandler(this.FormSetEditor_Load);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.toolStrip2.ResumeLayout(false);
			this.toolStrip2.PerformLayout();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.contextElementClick.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem dimensionToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem instructionsToolStripMenuItem;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Button buttonPreview;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem setToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem configureNextSetToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem priorSetToolStripMenuItem;
		private System.Windows.Forms.ContextMenuStrip contextElementClick;
		private System.Windows.Forms.ToolStripMenuItem clearToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem pasteTextToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem libraryToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addElementToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addExpandToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addAndExpandAllToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addChildrenOnlyToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addDescendantsOnlyToolStripMenuItem;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripLabel toolStripLabel1;
		private System.Windows.Forms.ToolStripComboBox comboHierarchy;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton btnHierarchyRefresh;
		private System.Windows.Forms.ToolStripButton btnHierarchySearch;
		private System.Windows.Forms.ToolStripLabel toolStripLabel3;
		private System.Windows.Forms.ToolStripComboBox comboAlias;
		private System.Windows.Forms.ToolStrip toolStrip2;
		private System.Windows.Forms.ToolStripLabel toolStripLabel2;
		private ELROBEXControlLibrary.SortableListing sortableListing;
		private System.Windows.Forms.Button btnSetBack;
		private System.Windows.Forms.Button btnSetForward;
		private System.Windows.Forms.Label lblSetIndex;
		private ELROBEXControlLibrary.Treeview.ElrobexTreeview _treeview;
		private System.Windows.Forms.ImageList treeImageList;
		private System.Windows.Forms.ToolStripMenuItem documentationToolStripMenuItem;
	}
}
