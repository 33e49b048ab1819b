namespace DrateTra
{
    partial class FormFormulaTracer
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
            components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormFormulaTracer));
            splitContainer1 = new System.Windows.Forms.SplitContainer();
            checkBox1 = new System.Windows.Forms.CheckBox();
            dataGridView = new System.Windows.Forms.DataGridView();
            RelativeLocation = new System.Windows.Forms.DataGridViewTextBoxColumn();
            Value = new System.Windows.Forms.DataGridViewTextBoxColumn();
            Formula = new System.Windows.Forms.DataGridViewTextBoxColumn();
            Drill = new System.Windows.Forms.DataGridViewButtonColumn();
            label2 = new System.Windows.Forms.Label();
            splitContainer2 = new System.Windows.Forms.SplitContainer();
            componentTree = new System.Windows.Forms.TreeView();
            imageListTree = new System.Windows.Forms.ImageList(components);
            _textFormula = new FastColoredTextBoxNS.FastColoredTextBox();
            panel1 = new System.Windows.Forms.Panel();
            comboFormula = new System.Windows.Forms.ComboBox();
            label1 = new System.Windows.Forms.Label();
            statusStrip1 = new System.Windows.Forms.StatusStrip();
            toolStripStatus = new System.Windows.Forms.ToolStripStatusLabel();
            toolStripStatusResult = new System.Windows.Forms.ToolStripStatusLabel();
            comboNumberFormat = new System.Windows.Forms.ComboBox();
            label3 = new System.Windows.Forms.Label();
            panel2 = new System.Windows.Forms.Panel();
            textAddress = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dataGridView).BeginInit();
            ((System.ComponentModel.ISupportInitialize)splitContainer2).BeginInit();
            splitContainer2.Panel1.SuspendLayout();
            splitContainer2.Panel2.SuspendLayout();
            splitContainer2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)_textFormula).BeginInit();
            panel1.SuspendLayout();
            statusStrip1.SuspendLayout();
            panel2.SuspendLayout();
            SuspendLayout();
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            splitContainer1.Location = new System.Drawing.Point(0, 34);
            splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.Controls.Add(checkBox1);
            splitContainer1.Panel1.Controls.Add(dataGridView);
            splitContainer1.Panel1.Controls.Add(label2);
            splitContainer1.Panel1.Padding = new System.Windows.Forms.Padding(5, 5, 2, 5);
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.Controls.Add(splitContainer2);
            splitContainer1.Panel2.Controls.Add(panel1);
            splitContainer1.Panel2.Padding = new System.Windows.Forms.Padding(2, 5, 5, 5);
            splitContainer1.Panel2.Paint += splitContainer1_Panel2_Paint;
            splitContainer1.Size = new System.Drawing.Size(1328, 613);
            splitContainer1.SplitterDistance = 819;
            splitContainer1.TabIndex = 0;
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Checked = true;
            checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            checkBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
            checkBox1.Location = new System.Drawing.Point(5, 586);
            checkBox1.Name = "checkBox1";
            checkBox1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            checkBox1.Size = new System.Drawing.Size(812, 22);
            checkBox1.TabIndex = 3;
            checkBox1.Text = "Hide Intersections which evaluate to Zero";
            checkBox1.UseVisualStyleBackColor = true;
            // 
            // dataGridView
            // 
            dataGridView.AllowUserToAddRows = false;
            dataGridView.AllowUserToDeleteRows = false;
            dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { RelativeLocation, Value, Formula, Drill });
            dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            dataGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            dataGridView.Location = new System.Drawing.Point(5, 23);
            dataGridView.Name = "dataGridView";
            dataGridView.ReadOnly = true;
            dataGridView.Size = new System.Drawing.Size(812, 585);
            dataGridView.TabIndex = 2;
            dataGridView.CellContentClick += dataGridView_CellContentClick;
            // 
            // RelativeLocation
            // 
            RelativeLocation.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            RelativeLocation.HeaderText = "Relative Location";
            RelativeLocation.MinimumWidth = 100;
            RelativeLocation.Name = "RelativeLocation";
            RelativeLocation.ReadOnly = true;
            // 
            // Value
            // 
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            Value.DefaultCellStyle = dataGridViewCellStyle1;
            Value.HeaderText = "Value";
            Value.Name = "Value";
            Value.ReadOnly = true;
            // 
            // Formula
            // 
            Formula.HeaderText = "Formula";
            Formula.Name = "Formula";
            Formula.ReadOnly = true;
            // 
            // Drill
            // 
            Drill.HeaderText = "Drill";
            Drill.Name = "Drill";
            Drill.ReadOnly = true;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Dock = System.Windows.Forms.DockStyle.Top;
            label2.Location = new System.Drawing.Point(5, 5);
            label2.Name = "label2";
            label2.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
            label2.Size = new System.Drawing.Size(128, 18);
            label2.TabIndex = 1;
            label2.Text = "Descendant Intersections";
            // 
            // splitContainer2
            // 
            splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            splitContainer2.Location = new System.Drawing.Point(2, 48);
            splitContainer2.Name = "splitContainer2";
            splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            splitContainer2.Panel1.Controls.Add(componentTree);
            // 
            // splitContainer2.Panel2
            // 
            splitContainer2.Panel2.Controls.Add(_textFormula);
            splitContainer2.Size = new System.Drawing.Size(498, 560);
            splitContainer2.SplitterDistance = 277;
            splitContainer2.TabIndex = 3;
            // 
            // componentTree
            // 
            componentTree.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            componentTree.Dock = System.Windows.Forms.DockStyle.Fill;
            componentTree.FullRowSelect = true;
            componentTree.ImageIndex = 0;
            componentTree.ImageList = imageListTree;
            componentTree.Location = new System.Drawing.Point(0, 0);
            componentTree.Name = "componentTree";
            componentTree.SelectedImageIndex = 0;
            componentTree.Size = new System.Drawing.Size(498, 277);
            componentTree.TabIndex = 2;
            componentTree.NodeMouseDoubleClick += componentTree_NodeMouseDoubleClick;
            // 
            // imageListTree
            // 
            imageListTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)resources.GetObject("imageListTree.ImageStream"));
            imageListTree.TransparentColor = System.Drawing.Color.Transparent;
            imageListTree.Images.SetKeyName(0, "status.png");
            imageListTree.Images.SetKeyName(1, "status-away.png");
            imageListTree.Images.SetKeyName(2, "status-busy.png");
            imageListTree.Images.SetKeyName(3, "magnifier-medium.png");
            // 
            // _textFormula
            // 
            _textFormula.AutoCompleteBracketsList = new char[] { '(', ')', '{', '}', '[', ']', '\"', '\"', '\'', '\'' };
            _textFormula.AutoIndentCharsPatterns = "^\\s*[\\w\\.]+(\\s\\w+)?\\s*(?<range>=)\\s*(?<range>[^;=]+);\n^\\s*(case|default)\\s*[^:]*(?<range>:)\\s*(?<range>[^;]+);";
            _textFormula.AutoScrollMinSize = new System.Drawing.Size(33, 27);
            _textFormula.BackBrush = null;
            _textFormula.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            _textFormula.CharHeight = 15;
            _textFormula.CharWidth = 7;
            _textFormula.Cursor = System.Windows.Forms.Cursors.IBeam;
            _textFormula.DefaultMarkerSize = 8;
            _textFormula.DisabledColor = System.Drawing.Color.FromArgb(100, 180, 180, 180);
            _textFormula.Dock = System.Windows.Forms.DockStyle.Fill;
            _textFormula.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Bold);
            _textFormula.Hotkeys = resources.GetString("_textFormula.Hotkeys");
            _textFormula.IsReplaceMode = false;
            _textFormula.Location = new System.Drawing.Point(0, 0);
            _textFormula.Name = "_textFormula";
            _textFormula.Paddings = new System.Windows.Forms.Padding(4, 6, 4, 6);
            _textFormula.SelectionColor = System.Drawing.Color.FromArgb(60, 0, 0, 255);
            _textFormula.ServiceColors = (FastColoredTextBoxNS.ServiceColors)resources.GetObject("_textFormula.ServiceColors");
            _textFormula.Size = new System.Drawing.Size(498, 279);
            _textFormula.TabIndex = 7;
            _textFormula.Zoom = 100;
            // 
            // panel1
            // 
            panel1.Controls.Add(comboFormula);
            panel1.Controls.Add(label1);
            panel1.Dock = System.Windows.Forms.DockStyle.Top;
            panel1.Location = new System.Drawing.Point(2, 5);
            panel1.Name = "panel1";
            panel1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
            panel1.Size = new System.Drawing.Size(498, 43);
            panel1.TabIndex = 6;
            // 
            // comboFormula
            // 
            comboFormula.Dock = System.Windows.Forms.DockStyle.Bottom;
            comboFormula.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboFormula.FormattingEnabled = true;
            comboFormula.Location = new System.Drawing.Point(0, 17);
            comboFormula.Name = "comboFormula";
            comboFormula.Size = new System.Drawing.Size(498, 21);
            comboFormula.TabIndex = 1;
            comboFormula.SelectedIndexChanged += comboFormula_SelectedIndexChanged;
            comboFormula.SelectedValueChanged += comboFormula_SelectedValueChanged;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Dock = System.Windows.Forms.DockStyle.Top;
            label1.Location = new System.Drawing.Point(0, 0);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(128, 13);
            label1.TabIndex = 0;
            label1.Text = "Formula Evaluation Trace";
            // 
            // statusStrip1
            // 
            statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { toolStripStatus, toolStripStatusResult });
            statusStrip1.Location = new System.Drawing.Point(0, 647);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Size = new System.Drawing.Size(1328, 22);
            statusStrip1.TabIndex = 1;
            statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatus
            // 
            toolStripStatus.Name = "toolStripStatus";
            toolStripStatus.Size = new System.Drawing.Size(88, 17);
            toolStripStatus.Text = "Status: Loading";
            // 
            // toolStripStatusResult
            // 
            toolStripStatusResult.Name = "toolStripStatusResult";
            toolStripStatusResult.Size = new System.Drawing.Size(1225, 17);
            toolStripStatusResult.Spring = true;
            toolStripStatusResult.Text = "Result: N/A";
            toolStripStatusResult.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // comboNumberFormat
            // 
            comboNumberFormat.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            comboNumberFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboNumberFormat.FormattingEnabled = true;
            comboNumberFormat.Items.AddRange(new object[] { "#,###", "#,###.0", "#,###.00", "#,###.000", "#,###.0000", "#,###.00000", "#,###.000000", "Unformatted" });
            comboNumberFormat.Location = new System.Drawing.Point(1210, 6);
            comboNumberFormat.Name = "comboNumberFormat";
            comboNumberFormat.Size = new System.Drawing.Size(112, 21);
            comboNumberFormat.TabIndex = 3;
            comboNumberFormat.SelectedIndexChanged += comboNumberFormat_SelectedIndexChanged;
            // 
            // label3
            // 
            label3.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(1164, 10);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(39, 13);
            label3.TabIndex = 4;
            label3.Text = "Format";
            // 
            // panel2
            // 
            panel2.Controls.Add(textAddress);
            panel2.Controls.Add(label3);
            panel2.Controls.Add(comboNumberFormat);
            panel2.Dock = System.Windows.Forms.DockStyle.Top;
            panel2.Location = new System.Drawing.Point(0, 0);
            panel2.Name = "panel2";
            panel2.Padding = new System.Windows.Forms.Padding(5);
            panel2.Size = new System.Drawing.Size(1328, 34);
            panel2.TabIndex = 5;
            // 
            // textAddress
            // 
            textAddress.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            textAddress.BackColor = System.Drawing.SystemColors.Menu;
            textAddress.Location = new System.Drawing.Point(5, 7);
            textAddress.Multiline = true;
            textAddress.Name = "textAddress";
            textAddress.ReadOnly = true;
            textAddress.Size = new System.Drawing.Size(1153, 21);
            textAddress.TabIndex = 2;
            textAddress.Text = "test";
            // 
            // FormFormulaTracer
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1328, 669);
            Controls.Add(splitContainer1);
            Controls.Add(panel2);
            Controls.Add(statusStrip1);
            Icon = ((System.Drawing.Icon)resources.GetObject("$this.Icon"));
            Name = "FormFormulaTracer";
            Text = "Formula Tracer";
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel1.PerformLayout();
            splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)dataGridView).EndInit();
            splitContainer2.Panel1.ResumeLayout(false);
            splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainer2).EndInit();
            splitContainer2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)_textFormula).EndInit();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridView dataGridView;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.ComboBox comboFormula;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatus;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusResult;
        private System.Windows.Forms.DataGridViewTextBoxColumn RelativeLocation;
        private System.Windows.Forms.DataGridViewTextBoxColumn Value;
        private System.Windows.Forms.DataGridViewTextBoxColumn Formula;
        private System.Windows.Forms.DataGridViewButtonColumn Drill;
        private System.Windows.Forms.TreeView componentTree;
        private System.Windows.Forms.ImageList imageListTree;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private FastColoredTextBoxNS.FastColoredTextBox _textFormula;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ComboBox comboNumberFormat;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TextBox textAddress;
    }
}
