/*
 * Shows the variables of the models held by the Elrobex instance in a list and lets the user add,
 * edit, delete and refresh them. A combo box lists the models, and choosing one fills the list,
 * sorted by name, through SelectModel, which records the model ID in _selectedModel. Each add,
 * edit or delete sends one API call, then RefreshModel reloads that model's variables and redraws
 * the list. The handlers that call the API fetch the instance first and close the form if there is
 * none. They read instance.Models only under instance.ModelLock and keep the whole form disabled
 * until their finally block runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DrateTra.Forms;
using DrateTra.Utility;
using Elrobex.API.Data;
using Elrobex.API.Data.Model;
using Elrobex.API.Responses;
using Elrobex.API.Tasks;
using Newtonsoft.Json.Linq;

namespace DrateTra
{
    public class FormVariables : Form
    {
        /// <summary>
        /// ID of the model whose variables are shown. Both SelectModel overloads set it, even when
        /// the ID is not found, and refresh, add and the reload after edit or delete use it to find
        /// the model again.
        /// </summary>
        private string _selectedModel;
        /// <summary>
        /// The context menu from the last right-click, kept so it can be disposed before the next
        /// one replaces it.
        /// </summary>
        private ContextMenu _menu;

        public FormVariables()
        {
            InitializeComponent();
            // Disposes the form as soon as it starts closing, so a closed instance cannot be shown
            // again and a new FormVariables is needed each time.
            FormClosing += (s, e) => ((Form)s).Dispose();

            comboModels.SelectedIndexChanged += new System.EventHandler(ComboModels_SelectedIndexChanged);
            listVariables.MouseClick += new MouseEventHandler(ListVariables_MouseClick);

            //First entry
            UpdateUI();
        }
        
        /// <summary>
        /// Locking and unlocking both go through InvokeWhenRequired, which hands this form to the
        /// callback. Callers pass true at the start of a request and false in finally, so the form
        /// is not left disabled after a failure.
        /// </summary>
        private void SetControlLock(bool locked)
        {
            this.InvokeWhenRequired((form) => form.UpdateLock(locked));
        }

        private void UpdateLock(bool locked)
        {
            // Disabling the whole form, not single controls, blocks the combo box, toolbar and
            // list together, so no second request can be started from the UI while one runs.
            if (locked)
            {
                this.Enabled = false;
            }
            else
                this.Enabled = true;
        }

        /// <summary>
        /// Deletes one variable from the model whose ID came from the list row's Tag, then reloads
        /// the model named by _selectedModel. A missing model, an unsuccessful response and any
        /// exception from the reload all end in the same error box, and the form is re-enabled in
        /// finally either way.
        /// </summary>
        private async void ClickDeleteVariable(object sender, EventArgs e, string variableName, string modelID)
        {
            //Get Instance
            var instance = Instance.GetElrobexInstance(true);

            // With no instance there is nothing to act on, so the form closes instead of showing
            // an error.
            if (instance == null)
            {
                Close();
                return;
            }
            try
            {
                SetControlLock(true);
                Model model = null;

                // ModelLock guards Models, which refresh also reads and writes. The lock is
                // released before the await below, since C# does not allow an await inside a lock
                // block.
                lock (instance.ModelLock)
                {
                    instance.Models.TryGetValue(modelID, out model);
                }

                // Thrown only to reach the shared catch, which shows one message for every kind of
                // failure.
                if (model == null) throw new Exception("Model doesn't exist.");

                //Delete
                var taskResponse = await Instance.ElrobexApi.Model.VariableDeleteAsync(model.ID, variableName);
                if (!taskResponse.Success)
                {
                    throw new Exception("Not Successful.");
                }

                //Reload Model
                await RefreshModel(this._selectedModel);
            }
            catch
            {
                this.InvokeWhenRequired((form) =>
                {
                    MsgBox.Show("Variable could not be deleted.", "ELROBEX Variables", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                });

            }
            finally
            {
                SetControlLock(false);
            }
        }

        /// <summary>
        /// Asks for a new value and sets it on the variable. A null Result from the input box is
        /// treated as cancel, so nothing is locked or sent. After a successful set, the model in
        /// _selectedModel is reloaded the same way delete does it.
        /// </summary>
        private async void ClickEditVariable(object sender, EventArgs e, string variableName, string modelID)
        {
            //Get Instance
            var instance = Instance.GetElrobexInstance(true);

            if (instance == null)
            {
                Close();
                return;
            }

            // The await sits inside this using block, so the input box is disposed only after the
            // request and reload have finished.
            using (var input = new InputBox("Enter new value for Variable", "ELROBEX Variables"))
            {

                if (input.Result != null)
                {
                    try
                    {
                        SetControlLock(true);
                        Model model = null;

                        lock (instance.ModelLock)
                        {
                            instance.Models.TryGetValue(modelID, out model);
                        }

                        if (model == null) throw new Exception("Model doesn't exist.");

                        //Update
                        var taskResponse = await Instance.ElrobexApi.Model.VariableSetAsync(model.ID, variableName, input.Result);
                        if (!taskResponse.Success)
                        {
                            throw new Exception("Not Successful.");
                        }

                        //Reload Model
                        await RefreshModel(this._selectedModel);
                    }
                    catch (Exception)
                    {
                        this.InvokeWhenRequired((form) =>
                        {
                            MsgBox.Show("Variable could not be updated.", "ELROBEX Variables", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        });
                    }
                    finally
                    {
                        SetControlLock(false);
                    }
                }
            }
        }

        /// <summary>
        /// Opens an Edit/Delete menu only for a right-click whose point lies inside the focused
        /// item's bounds. A right-click anywhere else in the list does nothing.
        /// </summary>
        private void ListVariables_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                //Add Context Menu
                ListViewItem focus = listVariables.FocusedItem;
                if (focus != null && focus.Bounds.Contains(e.Location))
                {
                    //Add the option to show options
                    _menu?.Dispose();
                    // The previous menu is disposed just above and the new one is stored in _menu,
                    // so only one menu built here stays alive at a time.
                    ContextMenu menu = _menu = new System.Windows.Forms.ContextMenu();
                    MenuItem item = new MenuItem("Edit");
                    // Both handlers capture focus, so the variable name (Text) and model ID (Tag)
                    // come from that row when the item is clicked. The outer sender and mouse args
                    // are passed on, not the menu item's own.
                    item.Click += (sender2, e2) =>
                    {
                        ClickEditVariable(sender, e, focus.Text, (string)focus.Tag);
                    };
                    menu.MenuItems.Add(item);

                    item = new MenuItem("Delete");
                    item.Click += (sender2, e2) =>
                    {
                        ClickDeleteVariable(sender, e, focus.Text, (string)focus.Tag);
                    };
                    menu.MenuItems.Add(item);

                    menu.Show(listVariables, e.Location);
                }
            }
        }

        /// <summary>
        /// The list is cleared for a null selection, for the '-' placeholder (a plain string, so
        /// the as-cast gives null) and for an item with an empty Tag. Any other item loads the
        /// model whose ID is in its Tag.
        /// </summary>
        private void ComboModels_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (comboModels.SelectedItem == null)
            {
                listVariables.Items.Clear();
            }
            else
            {
                var c = comboModels.SelectedItem as ComboBoxItem;
                if (c == null || string.IsNullOrEmpty(c.Tag))
                {
                    listVariables.Items.Clear();
                }
                else
                {
                    SelectModel(c.Tag);
                }
            }
        }

        /// <summary>
        /// Refresh the model list and the variables of each model
        /// </summary>
        private async void toolStripRefresh_Click(object sender, EventArgs e)
        {
            //Get Instance
            var instance = Instance.GetElrobexInstance(true);

            if (instance == null)
            {
                Close();
                return;
            }

            try
            {
                SetControlLock(true);
                // Variables are reloaded only when FetchModelList returns true. Otherwise the
                // finally block just rebuilds the combo box from the models already held.
                if (await instance.FetchModelList())
                {
                    //Model list changed, load variables
                    List<IElrobexTask> tasks = new List<IElrobexTask>();
                    // One ModelVariableList task is built per model while the lock is held, each
                    // with OmmitLarge set. Variables that come back with Omitted set are shown as
                    // a placeholder by SelectModel.
                    lock (instance.ModelLock)
                    {
                        foreach (var model in instance.Models.Values)
                        {
                            tasks.Add(new ModelVariableList() { ModelID = model.ID, OmmitLarge = true });
                        }
                    }

                    if (tasks.Count > 0)
                    {
                        //Request the variables of all models in one batch
                        ElrobexRequest batchedRequest = ElrobexRequest.Create(tasks);
                        // All tasks go out in one request to model.service. The loop below reads
                        // response.Results by index, taking result i to belong to tasks[i].
                        ElrobexResponse response = await batchedRequest.PostAndGetElrobexResponseAsync("model.service", Instance.ElrobexApi.Request, true);
                        lock (instance.ModelLock)
                        {
                            // A model removed from Models between building the tasks and receiving
                            // the answer is skipped by ContainsKey rather than re-added. Example:
                            // with tasks for models A and B and B removed meanwhile, only A's
                            // Variables is replaced.
                            for (int i = 0; i < response.Results.Count; i++)
                            {
                                var modelId = ((ModelVariableList)tasks[i]).ModelID;
                                if (instance.Models.ContainsKey(modelId)) instance.Models[modelId].Variables = ((VariableListResponse)response.Results[i]).Variables;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

                this.InvokeWhenRequired((form) =>
                {
                    MsgBox.Show("Variables could not be refreshed.", "ELROBEX Variables", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                });
            }
            finally
            {
                SetControlLock(false);
                // UpdateUI(false) runs whether or not the refresh succeeded. It rebuilds the combo
                // box and keeps the model in _selectedModel selected if that model still exists.
                this.InvokeWhenRequired((form) =>
                {
                    form.UpdateUI(false);
                });
            }
        }

        /// <summary>
        /// Rebuilds the combo box from instance.Models. Setting SelectedIndex fires
        /// ComboModels_SelectedIndexChanged, which fills the variable list, so this method does not
        /// fill the list itself.
        /// </summary>
        private void UpdateUI(bool resetSelection = true)
        {
            //Get Instance
            var instance = Instance.GetElrobexInstance(true);

            if (instance == null)
            {
                Close();
                return;
            }

            //Clear existing list
            comboModels.Items.Clear();
            comboModels.BeginUpdate();
            lock (instance.ModelLock)
            {
                if (instance.Models.Count > 0)
                {
                    //Add Models
                    foreach (var model in instance.Models)
                    {
                        // Text shows the model name and Tag carries its ID, which the selection
                        // handler and the search below read back.
                        ComboBoxItem cbi = new ComboBoxItem() { Text = model.Value.Name, Tag = model.Value.ID };
                        comboModels.Items.Add(cbi);
                    }

                    //Select Model 1 OR Retain Selected Model
                    if (resetSelection)
                    {
                        comboModels.SelectedIndex = 0;
                    }
                    else
                    {
                        //Parse previous selection
                        bool selectionSelected = false;
                        // Matches by ID rather than keeping the old index, since a refresh can
                        // change the model list. Example: if _selectedModel equals the third
                        // item's Tag, index 2 is selected. If no Tag matches, the first model is
                        // shown.
                        for (int i = 0; i < comboModels.Items.Count; i++)
                        {
                            if (((ComboBoxItem)comboModels.Items[i]).Tag == _selectedModel)
                            {
                                selectionSelected = true;
                                comboModels.SelectedIndex = i;// I = index thats selected
                                break;
                            }
                        }

                        if (!selectionSelected)
                        {
                            comboModels.SelectedIndex = 0;
                        }
                    }
                }
                else
                {
                    // With no models, a '-' placeholder string is shown and the selection is
                    // cleared. The selection handler treats that as empty and clears the list.
                    comboModels.Items.Add("-");
                    comboModels.SelectedItem = null;
                }
            }
            comboModels.EndUpdate();

        }
        /// <summary>
        /// Fills the list from a model object already in hand, sorted by variable name ascending.
        /// Each row keeps the model ID in Tag for the Edit and Delete menu.
        /// </summary>
        private void SelectModel(Elrobex.API.Data.Model.Model model)
        {
            _selectedModel = model.ID;

            listVariables.BeginUpdate();
            listVariables.Items.Clear();
            var variablesSorted = from item in model.Variables orderby item.Key ascending select item;
            foreach (var item in variablesSorted)
            {
                ListViewItem lvi = new ListViewItem() { Text = item.Key, Tag = model.ID };

                // Values flagged Omitted, and values of 200 characters or more, get a placeholder
                // instead. Example: a 199-character value is shown, a 200-character one is not.
                if (item.Omitted || item.Value.Length >= 200)
                {
                    lvi.SubItems.Add("<variable to long to display>");
                }
                else
                {
                    lvi.SubItems.Add(item.Value);
                }

                listVariables.Items.Add(lvi);
            }
            listVariables.EndUpdate();
        }
        /// <summary>
        /// Looks the model up by ID and fills the list through the other overload. If the ID is
        /// unknown, the list stays empty but _selectedModel still holds the ID.
        /// </summary>
        private void SelectModel(string modelID)
        {
            _selectedModel = modelID;

            //Get Instance
            var instance = Instance.GetElrobexInstance(true);

            if (instance == null)
            {
                Close();
                return;
            }

            //Clear
            listVariables.Items.Clear();

            //Get Model
            Elrobex.API.Data.Model.Model model = null;

            lock (instance.ModelLock)
            {
                instance.Models.TryGetValue(modelID, out model);
            }

            //Populate
            if (model != null)
            {
                SelectModel(model);
            }
        }

        /// <summary>
        /// Prompts for a name, then for a value. A null Result from either box cancels before
        /// anything is locked or sent. The new variable goes through the same VariableSetAsync call
        /// as an edit, to the model in _selectedModel, and the list is then reloaded.
        /// </summary>
        private async void toolStripButtonAdd_Click(object sender, EventArgs e)
        {

            //Get Instance
            var instance = Instance.GetElrobexInstance(true);

            if (instance == null)
            {
                Close();
                return;
            }

            //Get Variable Name
            string variableName = null;
            using (var input = new InputBox("Enter name for new Variable", "ELROBEX Variables", string.Empty, 100))
            {
                variableName = input.Result;
            }

            //Check for cancel
            if (variableName == null)
                return;

            //Get Variable Value
            string variableValue = null;
            using (var input = new InputBox($"Enter value for new Variable ({variableName})", "ELROBEX Variables"))
            {
                variableValue = input.Result;
            }

            //Check for cancel
            if (variableValue == null)
                return;

            try
            {
                SetControlLock(true);
                Model model = null;

                lock (instance.ModelLock)
                {
                    instance.Models.TryGetValue(this._selectedModel, out model);
                }

                if (model == null) throw new Exception("Model doesn't exist.");

                //Update
                var taskResponse = await Instance.ElrobexApi.Model.VariableSetAsync(model.ID, variableName, variableValue);
                if (!taskResponse.Success)
                {
                    throw new Exception("Not Successful.");
                }

                //Reload Model
                await RefreshModel(this._selectedModel);
            }
            catch
            {
                this.InvokeWhenRequired((form) =>
                {
                    MsgBox.Show("Variable could not be updated.", "ELROBEX Variables", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                });
            }
            finally
            {
                SetControlLock(false);
            }
        }

        /// <summary>
        /// Fetches the variables of one model, stores them on the model object and redraws the list
        /// from it. It throws when the model is missing or the call fails, leaving the report to
        /// the caller's catch. With no instance, it closes the form and returns without an error.
        /// </summary>
        private async System.Threading.Tasks.Task RefreshModel(string modelID)
        {
            //Get Instance
            var instance = Instance.GetElrobexInstance(true);

            if (instance == null)
            {
                Close();
                return;
            }

            Model model = null;

            lock (instance.ModelLock)
            {
                instance.Models.TryGetValue(modelID, out model);
            }

            if (model == null) throw new Exception("Model doesn't exist.");

            var taskResponse = await Instance.ElrobexApi.Model.VariableListAsync(model.ID, true, false);
            if (!taskResponse.Success)
            {
                throw new Exception("Not Successful.");
            }

            // Variables is replaced on the model object held in Models, so later lookups of this
            // model see the new values. The redraw then runs through InvokeWhenRequired with the
            // form passed in.
            model.Variables = taskResponse.Variables;
            this.InvokeWhenRequired((form) => form.SelectModel(model));
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormVariables));
            this.listVariables = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.comboModels = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonAdd = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listVariables
            // 
            this.listVariables.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listVariables.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listVariables.FullRowSelect = true;
            this.listVariables.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listVariables.HideSelection = false;
            this.listVariables.Location = new System.Drawing.Point(0, 25);
            this.listVariables.MultiSelect = false;
            this.listVariables.Name = "listVariables";
            this.listVariables.Size = new System.Drawing.Size(481, 412);
            this.listVariables.TabIndex = 10;
            this.listVariables.UseCompatibleStateImageBehavior = false;
            this.listVariables.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 229;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Value";
            this.columnHeader2.Width = 248;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.comboModels,
            this.toolStripRefresh,
            this.toolStripButtonAdd});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(481, 25);
            this.toolStrip1.TabIndex = 11;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(36, 22);
            this.toolStripLabel1.Text = "Model";
            // 
            // comboModels
            // 
            this.comboModels.AutoSize = false;
            this.comboModels.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboModels.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.comboModels.Name = "comboModels";
            this.comboModels.Size = new System.Drawing.Size(350, 21);
            // 
            // toolStripRefresh
            // 
            this.toolStripRefresh.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripRefresh.Image = global::DrateTra.Properties.Resources.refresh;
            this.toolStripRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripRefresh.Name = "toolStripRefresh";
            this.toolStripRefresh.Size = new System.Drawing.Size(23, 22);
            this.toolStripRefresh.Text = "Refresh";
            this.toolStripRefresh.ToolTipText = "Refresh";
            this.toolStripRefresh.Click += new System.EventHandler(this.toolStripRefresh_Click);
            // 
            // toolStripButtonAdd
            // 
            this.toolStripButtonAdd.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripButtonAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonAdd.Image = global::DrateTra.Properties.Resources.plus1;
            this.toolStripButtonAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonAdd.Name = "toolStripButtonAdd";
            this.toolStripButtonAdd.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonAdd.Text = "+";
            this.toolStripButtonAdd.Click += new System.EventHandler(this.toolStripButtonAdd_Click);
            // 
            // FormVariables
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(481, 437);
            this.Controls.Add(this.listVariables);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormVariables";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Variables";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Each row holds the variable name as Text, the value or placeholder as its sub-item, and
        /// the owning model ID as Tag.
        /// </summary>
        private System.Windows.Forms.ListView listVariables;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private ToolStripLabel toolStripLabel1;
        /// <summary>
        /// Items are ComboBoxItem entries with a model name and ID, or the single '-' string when
        /// there are no models.
        /// </summary>
        private ToolStripComboBox comboModels;
        private ToolStripButton toolStripRefresh;
        private ToolStripButton toolStripButtonAdd;
        private System.ComponentModel.IContainer components = null;
    }
}
