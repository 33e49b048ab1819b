/*
 * Shows a picker that rewrites a worksheet cell's SelectionSet formula with a newly chosen
 * element. On load it splits the cell's formula into argument texts and has Excel evaluate each
 * one. The results give a model, activity, workview and dimension name, which are used to fetch
 * element names into the list box. Those names come either from the dimension set of a live
 * worksheet or from a workview definition requested from the service. The parsed arguments and the
 * cell's sheet-qualified address are kept in fields so Save can rebuild the formula, write it back
 * and recalculate.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

using DrateTra.Forms;
using Elrobex.API.Responses;
using Elrobex.API.Responses.Workview;
using Elrobex.API.Tasks.Workview;
using DrateTra.Utility;
using Elrobex.API.Tasks;
using Elrobex.API.Responses.Dimension.Set;

namespace DrateTra
{
    public class FormSelection : Form
    {       
        /// <summary>
        /// Sheet-qualified relative address of the edited cell, such as 'Sheet1'!B3. Load sets it,
        /// and Save evaluates it again to find the cell to write.
        /// </summary>
        private string address;
        private string _dimensionName;
        private string _dimensionID;

        /// <summary>
        /// Raw argument texts of the cell's formula, quotes included, as returned by parseFunction.
        /// Save copies all but the last one verbatim.
        /// </summary>
        private string[] parsed;

        private ListBox listSeletion;
        private Button buttonCancel;
        private Button buttonSave;
        private Panel panel1;
        private FlowLayoutPanel flowLayoutPanel1;

        public Excel._Application ExcelApp { get; set; }
        public Excel.Range SelectedRange { get; set; }
        
        /// <summary>
        /// Instance captured at construction; it resolves the dimension ID and performs the login
        /// check.
        /// </summary>
        private Instance instance = null;

        private System.ComponentModel.IContainer components = null;

        public FormSelection(Excel.Range range, Excel._Application excelApp)
        {
            ExcelApp = excelApp;
            SelectedRange = range;
            instance = Manager.GetActiveInstance();
            InitializeComponent();
            Load += FormSelection_Load;
        }

        private void FormSelection_Load(object sender, EventArgs e)
        {            
            // Indexes 0 to 3 are read below as model ID, activity ID, workview ID and dimension
            // name, so the formula must yield at least four arguments.
            string[] argumentValues = null;
            this.InvokeWhenRequired(form =>
            {
                // get_Address(false, false) gives the address without dollar signs. The quoted
                // sheet name lets Excel resolve the address in Save even when the sheet name
                // contains spaces.
                address = "'" + SelectedRange.Worksheet.Name + "'!" + SelectedRange.get_Address(false, false);
                string formula = (string)SelectedRange.Formula;
                parsed = parseFunction("selectionset", formula);
                argumentValues = evaluateFunction(parsed);
            });

            string modelID = argumentValues[0];
            string activityId = argumentValues[1];
            string workviewId = argumentValues[2];

            _dimensionName = argumentValues[3];
            // The name is turned into an ID because live worksheet definitions key their
            // dimensions by ID.
            _dimensionID = instance.DimensionIDFromName(modelID, _dimensionName);

            using (FormAwait frmWaiting = FormAwait.Create("Requesting Selection", "Please Wait...", null))
            {
                frmWaiting.ShowAndAwaitTask(async () =>
                {
                    try
                    {
                        // The thrown messages here and below also act as routing codes. The catch
                        // block lower-cases ex.Message and matches "not authenticated" and "no
                        // elements", so editing this text changes which dialog the user sees.
                        bool authenticated = await instance.LoginIfRequiredAsync(frmWaiting);
                        if (!authenticated) throw new Exception("Not Authenticated");

                        WorkviewSettings workviewSettings = null;
                        // After ConfigureAwait(false) the task may continue off the form's thread,
                        // so Excel objects and the list box are touched only through
                        // InvokeWhenRequired.
                        this.InvokeWhenRequired(form =>
                        {
                            workviewSettings = Manager.GetLiveWorksheet((Excel.Worksheet)ExcelApp.ActiveSheet);
                        });
                        if (workviewSettings != null)
                        {
                            if (workviewSettings.Definition == null) throw new Exception("Could not get Dimension Hierarchy");
                            if (workviewSettings.Definition.Dimensions.TryGetValue(_dimensionID, out Dimension dimension))
                            {
                                if (dimension.Set == null || dimension.Set.Length == 0) throw new Exception("Could not get Dimension Hierarchy");
                                // Only the first set's instructions are sent; the service
                                // evaluates them into the element list for this dimension.
                                var instructions = dimension.Set[0].Instructions;
                                Evaluate response = await Instance.ElrobexApi.Model.DimensionSetEvaluateAsync(modelID, _dimensionID, instructions).ConfigureAwait(false);

                                if (!response.Success) throw new Exception("Could not get Dimension Hierarchy");
                                if (response.Elements == null || response.Elements.Length == 0) throw new Exception("no elements");

                                this.InvokeWhenRequired(form =>
                                {
                                    for (int i = 0; i < response.Elements.Length; i++)
                                    {
                                        listSeletion.Items.Add(response.Elements[i].Name);
                                    }
                                });
                            }
                            else
                            {
                                throw new Exception("Could not get Dimension Hierarchy");
                            }
                        }
                        else
                        {                            
                            // With no live settings for the active sheet, the code instead
                            // requests the workview definition and reads elements from the title
                            // whose dimension name matches.
                            Get definitionTask = new Get
                            {
                                ModelID = modelID,
                                WorkviewID = workviewId,
                                ActivityID = activityId
                            };

                            ElrobexRequest request = Elrobex.API.Tasks.ElrobexRequest.Create(definitionTask);
                            ElrobexResponse elrobexResponse = await request.PostAndGetElrobexResponseAsync("collaborator.service", Instance.ElrobexApi.Request, true).ConfigureAwait(false);
                            // Only the first result is read, and it is cast to Definition.
                            Definition definition = (Definition)elrobexResponse.Results[0];

                            if (!definition.Success) throw new Exception("Failed to get definition: " + definition?.Message);
                            if (definition.Titles != null)
                            {
                                for (int i = 0; i < definition.Titles.Count; i++)
                                {
                                    // Both sides are trimmed and lower-cased, so " Region" matches
                                    // "region". If no title matches, nothing is thrown and the
                                    // form stays open with an empty list.
                                    string title = definition.Titles[i].Dimension.ToLower().Trim();
                                    if (title == _dimensionName.ToLower().Trim())
                                    {
                                        if (definition.Titles[i].Elements == null || definition.Titles[i].Elements.Count == 0) throw new Exception("no elements");

                                        this.InvokeWhenRequired(form =>
                                        {
                                            for (int j = 0; j < definition.Titles[i].Elements.Count; j++)
                                            {
                                                listSeletion.Items.Add(definition.Titles[i].Elements[j].Name);
                                            }
                                        });

                                        // Stops at the first matching title.
                                        break;
                                    }
                                }
                            }                           
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the two known messages get specific dialogs; anything else is
                        // logged and reported generically.
                        string message = ex.Message.ToLower();
                        switch (message)
                        {
                            case "not authenticated":
                                this.InvokeWhenRequired(form =>
                                    {
                                        MsgBox.Show("Failed to authenticate with instance.", "ELROBEX Login Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                                    });
                                break;
                            case "no elements":
                                this.InvokeWhenRequired(form =>
                                {
                                    MsgBox.Show("You have no access to any of the elements in one of the title dimensions.", "ELROBEX For Excel", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                                });
                                break;
                            default:
                                Logging.GetDefaultInstance().Error("Form Selection", "Request", ex.Message);
                                this.InvokeWhenRequired(form =>
                                {
                                    MsgBox.Show("There was an issue trying to get selection.", "ELROBEX", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                                });
                                break;
                        }
                        // The form closes after whichever dialog the catch block showed.
                        this.InvokeWhenRequired(form => Close());
                    }
                });

            }


        }

        /// <summary>
        /// Returns one string per argument, in the same order. Excel evaluates each argument as a
        /// formula: a range gives its cell value, text is kept as is and a double is converted with
        /// ToString. Any other result type, or an exception, leaves "". For example, "\"M1\""
        /// becomes M1, and A2 holding 42 becomes "42".
        /// </summary>
        private string[] evaluateFunction(string[] parsed)
        {
            string[] values = new string[parsed.Length];
            for (int i = 0; i < parsed.Length; i++)
            {
                values[i] = "";
                try
                {
                    object result = ExcelApp.Evaluate("=" + parsed[i]);
                    if (result is Excel.Range)
                    {
                        Excel.Range cell = (Excel.Range)result;

                        values[i] = Convert.ToString(cell.Value);
                    }
                    else if (result is string)
                    {
                        values[i] = (string)result;
                    }
                    else if (result is double)
                    {
                        values[i] = ((double)result).ToString();
                    }
                }
                catch (Exception)
                {
                    values[i] = "";
                }

            }
            return values;
        }

        /// <summary>
        /// Walks the formula one character at a time, tracking parenthesis depth and whether it is
        /// inside quotes, and returns the outer call's arguments. For
        /// =SelectionSet("M1",A2,IF(B1,"x","y")) the result is "M1" with its quotes, A2 and
        /// IF(B1,"x","y"). Quotes, spaces and nested calls are kept intact.
        /// </summary>
        private string[] parseFunction(string functionName, string formula)
        {
            List<string> parsed = new List<string>();
            string parse = "";
            for (int i = 0, depth = 0, quote = 0; i < formula.Length; i++)
            {
                string character = formula.Substring(i, 1);

                switch (character)
                {
                    case "\"":
                        // Every quote toggles the flag, so a doubled "" inside text toggles twice
                        // and leaves the parser still inside the text.
                        quote = quote == 0 ? 1 : 0;
                        break;
                    case "(":
                        if (quote == 0) depth++;
                        break;
                    case ")":
                        if (quote == 0) depth--;
                        break;
                    case ",":
                        // Only commas directly inside the outer call end an argument; commas in
                        // nested calls or in text stay part of it.
                        if (quote == 0 && depth == 1)
                        {
                            parsed.Add(parse);
                            parse = "";
                        }
                        break;
                }

                // Drops everything before the outer "(", such as =SelectionSet. It also drops the
                // final ")", because that character has already lowered depth to 0 by this check.
                if (depth < 1)
                {
                    continue;
                }
                else if (depth == 1 && quote == 0 && (character.Equals("(") || character.Equals(",")))
                {
                    continue;
                }

                parse += character;
            }

            // A trailing empty argument is dropped, while an empty argument between two commas is
            // kept as "".
            if (!parse.Equals(""))
            {
                parsed.Add(parse);
            }

            return parsed.ToArray();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {            
            // Nothing is written unless an element is selected.
            string selection = (string)listSeletion.SelectedItem;
            if (selection == null)
            {
                this.InvokeWhenRequired(form =>
                {
                    MsgBox.Show("Select an item before proceeding.", "Selection Empty", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                });
                return;
            }

            string formula = "=SelectionSet(";
            // Every argument except the last is copied unchanged. The chosen element then becomes
            // the last argument as a quoted string with embedded quotes doubled. Choosing East
            // gives =SelectionSet(<earlier arguments>,"East").
            for (int i = 0; i < parsed.Length - 1; i++)
            {
                formula += parsed[i] + ",";
            }
            formula += "\"" + selection.Replace("\"", "\"\"") + "\")";
            try
            {
                // The cell is found again by evaluating the stored address rather than through
                // SelectedRange.
                Excel.Range range = (Excel.Range)ExcelApp.Evaluate("=" + address);
                range.Formula = formula;
            } catch (Exception)
            {
                // On failure the form stays open, so the user can retry or cancel.
                this.InvokeWhenRequired(form =>
                {
                    MsgBox.Show("The selection could not be saved.", "ELROBEX", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                });
                return;
            }

            Close();

            // Recalculation runs after the form closes, so cells using the new formula refresh.
            Manager.Recalculate(false);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes designer components only on explicit disposal, then lets the base form
            // release its own resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the list fills a padded panel above a 35-pixel button strip docked at
        /// the bottom. The strip flows right to left, so Save, added first, sits rightmost with
        /// Cancel to its left.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSelection));
            this.listSeletion = new System.Windows.Forms.ListBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.panel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listSeletion
            // 
            this.listSeletion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listSeletion.FormattingEnabled = true;
            this.listSeletion.Location = new System.Drawing.Point(5, 5);
            this.listSeletion.Name = "listSeletion";
            this.listSeletion.Size = new System.Drawing.Size(302, 307);
            this.listSeletion.TabIndex = 0;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonCancel.Location = new System.Drawing.Point(91, 5);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(105, 25);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonSave.Location = new System.Drawing.Point(202, 5);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(105, 25);
            this.buttonSave.TabIndex = 2;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.listSeletion);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(5, 5, 5, 0);
            this.panel1.Size = new System.Drawing.Size(312, 312);
            this.panel1.TabIndex = 8;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.buttonSave);
            this.flowLayoutPanel1.Controls.Add(this.buttonCancel);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 312);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(1, 2, 1, 2);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(312, 35);
            this.flowLayoutPanel1.TabIndex = 9;
            this.flowLayoutPanel1.WrapContents = false;
            // 
            // FormSelection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(312, 347);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Name = "FormSelection";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ELROBEX Workview Selection";
            this.panel1.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
