/*
 * Builds the ELROBEX ribbon tab in InitializeComponent and handles its buttons for the Excel
 * add-in. After startup it subscribes to sheet and workbook activation and, on each one, asks
 * Manager whether the active worksheet is live; that answer decides whether the pivot panel may
 * stay open. UpdateUserInterface also enables the connection and data buttons from the login
 * state. Task panes are created on first use and recreated once disposed. The Trace and Cell
 * History buttons parse the CubeGet call in the active cell and pass its resolved application,
 * cube and elements to their forms.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.XL;
using DrateTra.Forms;
using DrateTra.Formula;
using DrateTra.Task_Panes;
using DrateTra.Utility;
using Excel = Microsoft.Office.Interop.Excel;

namespace DrateTra
{
    /// <summary>
    /// The Add-in Express module Excel loads: the ELROBEX ribbon, the task panes and the Excel events.
    /// </summary>
    [ComVisible(true)]
    public class AddinModule : ADXAddinModule
    {
        // The panes are created when their button is first clicked.
        private ADXExcelTaskPane loginPane, instancePane, explorePane;
        /// <summary>
        /// Created by ShowPivotPanel; UpdateUserInterface hides it whenever the active sheet is not
        /// live.
        /// </summary>
        private adxExcelTaskPivotPanel pivotPanel;

        public AddinModule()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when the running module is not an AddinModule.
        /// </summary>
        public static new AddinModule CurrentInstance => ADXAddinModule.CurrentInstance as AddinModule;

        public Excel._Application ExcelApp => (Excel._Application)HostApplication;

        /// <summary>
        /// When set, UpdateUserInterface keeps the Instances button disabled; setting it alone does
        /// not refresh the ribbon.
        /// </summary>
        public static bool LoggedInViaInstance { get; set; }

        /// <summary>
        /// Creates the container on demand if the designer has not built it yet.
        /// </summary>
        public override IContainer GetContainer()
        {
            if (components == null)
                components = new Container();
            return components;
        }

        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            // The events are reached through Excel.Application, the interop interface that exposes
            // them, rather than _Application.
            var excelEvents = (Excel.Application)ExcelApp;
            excelEvents.SheetActivate += sheet => CheckForLive(sheet as Excel.Worksheet);
            // A workbook can open on a chart sheet; the cast then gives null and the interface is
            // updated as not live.
            excelEvents.WorkbookActivate += workbook => CheckForLive(ExcelApp.ActiveSheet as Excel.Worksheet);
            // No sheet is checked at startup; the first activation event sets the live state.
            UpdateUserInterface(false);
        }

        private void CheckForLive(Excel.Worksheet sheet)
        {
            // While FormulaRemoval is stripping, activation events leave the ribbon and panes
            // untouched.
            if (FormulaRemoval.IsStripping()) return;
            UpdateUserInterface(sheet != null && Manager.WorksheetCheckForLive(sheet));
        }

        public void UpdateInstanceLabel(string instanceUrl)
        {
            labelInstance.Caption = instanceUrl;
        }

        public void CloseAllPanes()
        {
            loginPane?.Hide();
            instancePane?.Hide();
            explorePane?.Hide();
        }

        public void UpdateUserInterface(bool isLive)
        {
            // A live sheet does not open the panel; only ShowPivotPanel does.
            if (!isLive) pivotPanel?.Hide();
            var authenticated = Manager.IsAuthenticated();
            if (!authenticated) labelInstance.Caption = "Not connected";
            // Login, the strip buttons and Settings are not in this list and keep the state the
            // designer gave them.
            foreach (var button in new[] { buttonExplore, buttonLogout, buttonRefreshWorkbook, buttonRefreshSheet,
                buttonSelect, buttonTrace, buttonCellHistory, buttonVariables })
                button.Enabled = authenticated;
            buttonInstances.Enabled = authenticated && !LoggedInViaInstance;
        }

        public void UpdateInterfaceForLive()
        {
            // Lets callers outside the Excel events recheck the active sheet the same way.
            CheckForLive(ExcelApp.ActiveSheet as Excel.Worksheet);
        }

        public void ShowPivotPanel(WorkviewSettings settings)
        {
            // Recreated if it was closed and disposed, then refilled from the settings each time
            // it is shown.
            if (pivotPanel == null || pivotPanel.IsDisposed) pivotPanel = new adxExcelTaskPivotPanel();
            pivotPanel.UpdateWithDefinition(settings);
            pivotPanel.Show();
        }

        public void HideExplore()
        {
            explorePane?.Hide();
        }

        public void HideInstance()
        {
            instancePane?.Hide();
        }

        /// <summary>
        /// The field is passed by reference so a newly created pane is stored for later Hide calls;
        /// Activate follows Show to bring the pane forward.
        /// </summary>
        private static void ShowPane(ref ADXExcelTaskPane pane, Func<ADXExcelTaskPane> create)
        {
            if (pane == null || pane.IsDisposed) pane = create();
            pane.Show();
            pane.Activate();
        }

        private void buttonLogin_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ShowPane(ref loginPane, () => new TaskPaneLogin());
        }

        private void buttonInstances_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ShowPane(ref instancePane, () => new TaskPaneInstance());
        }

        private void buttonExplore_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ShowPane(ref explorePane, () => new TaskPaneExplorer());
        }

        private void buttonLogout_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Manager.Logout();
        }

        private void buttonRefreshWorkbook_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Manager.Recalculate(true);
        }

        private void buttonRefreshSheet_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Manager.Recalculate(false);
        }

        private void buttonSelect_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            var cell = ExcelApp.ActiveCell;
            // The check is a case-insensitive substring test on the formula text; a formula that
            // is not a string counts as empty.
            if (cell == null || !((cell.Formula as string) ?? "").ToLower().Contains("selectionset("))
            {
                MessageBox.Show("The active cell holds no SelectionSet formula.", "ELROBEX", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Modal; the form is disposed when it closes.
            using (var form = new FormSelection(cell, ExcelApp)) form.ShowDialog();
        }

        /// <summary>
        /// The application, cube and elements of the CubeGet in the active cell, resolved through Excel; null when there is none.
        /// </summary>
        internal string[] ActiveCubeGetArguments()
        {
            var formula = (ExcelApp.ActiveCell?.Formula as string) ?? "";
            // Only a formula beginning with '=' is parsed, without that sign; the first CubeGet or
            // CubeGetFirst call found is used.
            var call = formula.StartsWith("=") ? new Expression(formula.Substring(1), null).FindFirstFunctionOfTypes(new[] { "CubeGet", "CubeGetFirst" }) : null;
            // Each argument is resolved to a string.
            var arguments = call?.GetArguments().Select(argument => argument.Resolve()).ToArray();
            // At least an application, a cube and one element are required.
            if (arguments == null || arguments.Length < 3)
            {
                MessageBox.Show("The active cell holds no CubeGet formula.", "ELROBEX", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            return arguments;
        }

        private void buttonTrace_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            var arguments = ActiveCubeGetArguments();
            // No instance is requested when the formula check failed, and a null instance also
            // ends the click.
            var instance = arguments == null ? null : Instance.GetElrobexInstance(true);
            if (instance == null) return;
            // Elements after the cube are joined with '|': resolved arguments App, Cube, Actual,
            // Revenue give "Actual|Revenue". The form is shown without blocking.
            new FormFormulaTracer(instance, arguments[0], arguments[1], string.Join("|", arguments.Skip(2))).Show();
        }

        private void buttonCellHistory_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            var arguments = ActiveCubeGetArguments();
            var instance = arguments == null ? null : Instance.GetElrobexInstance(true);
            if (instance == null) return;
            // Cell History receives the elements as an array instead of one joined string.
            new FormCellHistory(instance, arguments[0], arguments[1], arguments.Skip(2).ToArray()).Show();
        }

        private void buttonVariables_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            new FormVariables().Show();
        }

        private void buttonStripWorkbook_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Each strip command does nothing when there is no workbook, when the active sheet is
            // a chart, or when the selection is not a cell range.
            if (ExcelApp.ActiveWorkbook != null) FormulaRemoval.StripWorkbook(ExcelApp.ActiveWorkbook);
        }

        private void buttonStripSheet_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            if (ExcelApp.ActiveSheet is Excel.Worksheet sheet) FormulaRemoval.StripWorksheet(sheet);
        }

        private void buttonStripSelection_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            if (ExcelApp.ActiveSheet is Excel.Worksheet sheet && ExcelApp.Selection is Excel.Range range) FormulaRemoval.StripRange(sheet, range);
        }

        private void buttonSettings_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Settings is modal and is disposed on close.
            using (var form = new FormSettings()) form.ShowDialog();
        }

        #region Component Designer generated code

        private IContainer components = null;
        /// <summary>
        /// One tab with three groups: Connection, Data and Tools.
        /// </summary>
        private ADXRibbonTab tabELROBEX;
        private ADXRibbonGroup groupConnection;
        private ADXRibbonGroup groupData;
        private ADXRibbonGroup groupTools;
        private ADXRibbonLabel labelInstance;
        private ADXRibbonButton buttonLogin;
        /// <summary>
        /// Login, the strip buttons and Settings start enabled. The other buttons start disabled
        /// until UpdateUserInterface sees an authenticated session.
        /// </summary>
        private ADXRibbonButton buttonInstances;
        private ADXRibbonButton buttonExplore;
        private ADXRibbonButton buttonLogout;
        private ADXRibbonButton buttonRefreshWorkbook;
        private ADXRibbonButton buttonRefreshSheet;
        private ADXRibbonButton buttonSelect;
        private ADXRibbonButton buttonTrace;
        private ADXRibbonButton buttonCellHistory;
        private ADXRibbonButton buttonVariables;
        private ADXRibbonButton buttonStripWorkbook;
        private ADXRibbonButton buttonStripSheet;
        private ADXRibbonButton buttonStripSelection;
        private ADXRibbonButton buttonSettings;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabELROBEX = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.groupConnection = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.groupData = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.groupTools = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.labelInstance = new AddinExpress.MSO.ADXRibbonLabel(this.components);
            this.buttonLogin = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.buttonInstances = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.buttonExplore = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.buttonLogout = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.buttonRefreshWorkbook = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.buttonRefreshSheet = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.buttonSelect = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.buttonTrace = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.buttonCellHistory = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.buttonVariables = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.buttonStripWorkbook = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.buttonStripSheet = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.buttonStripSelection = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.buttonSettings = new AddinExpress.MSO.ADXRibbonButton(this.components);
            // 
            // tabELROBEX
            // 
            this.tabELROBEX.Caption = "ELROBEX";
            this.tabELROBEX.Controls.Add(this.groupConnection);
            this.tabELROBEX.Controls.Add(this.groupData);
            this.tabELROBEX.Controls.Add(this.groupTools);
            this.tabELROBEX.Id = "adxRibbonTabELROBEX";
            // 
            // groupConnection
            // 
            this.groupConnection.Caption = "Connection";
            this.groupConnection.Controls.Add(this.buttonLogin);
            this.groupConnection.Controls.Add(this.buttonInstances);
            this.groupConnection.Controls.Add(this.buttonExplore);
            this.groupConnection.Controls.Add(this.buttonLogout);
            this.groupConnection.Controls.Add(this.labelInstance);
            this.groupConnection.Id = "adxRibbonGroupConnection";
            // 
            // groupData
            // 
            this.groupData.Caption = "Data";
            this.groupData.Controls.Add(this.buttonRefreshWorkbook);
            this.groupData.Controls.Add(this.buttonRefreshSheet);
            this.groupData.Controls.Add(this.buttonSelect);
            this.groupData.Controls.Add(this.buttonTrace);
            this.groupData.Controls.Add(this.buttonCellHistory);
            this.groupData.Controls.Add(this.buttonVariables);
            this.groupData.Id = "adxRibbonGroupData";
            // 
            // groupTools
            // 
            this.groupTools.Caption = "Tools";
            this.groupTools.Controls.Add(this.buttonStripWorkbook);
            this.groupTools.Controls.Add(this.buttonStripSheet);
            this.groupTools.Controls.Add(this.buttonStripSelection);
            this.groupTools.Controls.Add(this.buttonSettings);
            this.groupTools.Id = "adxRibbonGroupTools";
            // 
            // labelInstance
            // 
            this.labelInstance.Caption = "Not connected";
            this.labelInstance.Id = "adxRibbonLabelInstance";
            // 
            // buttonLogin
            // 
            this.buttonLogin.Caption = "Login";
            this.buttonLogin.Id = "adxRibbonButtonLogin";
            this.buttonLogin.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.buttonLogin_OnClick);
            // 
            // buttonInstances
            // 
            this.buttonInstances.Caption = "Instances";
            this.buttonInstances.Enabled = false;
            this.buttonInstances.Id = "adxRibbonButtonInstances";
            this.buttonInstances.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.buttonInstances_OnClick);
            // 
            // buttonExplore
            // 
            this.buttonExplore.Caption = "Explore";
            this.buttonExplore.Enabled = false;
            this.buttonExplore.Id = "adxRibbonButtonExplore";
            this.buttonExplore.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.buttonExplore_OnClick);
            // 
            // buttonLogout
            // 
            this.buttonLogout.Caption = "Logout";
            this.buttonLogout.Enabled = false;
            this.buttonLogout.Id = "adxRibbonButtonLogout";
            this.buttonLogout.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.buttonLogout_OnClick);
            // 
            // buttonRefreshWorkbook
            // 
            this.buttonRefreshWorkbook.Caption = "Refresh Workbook";
            this.buttonRefreshWorkbook.Enabled = false;
            this.buttonRefreshWorkbook.Id = "adxRibbonButtonRefreshWorkbook";
            this.buttonRefreshWorkbook.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.buttonRefreshWorkbook_OnClick);
            // 
            // buttonRefreshSheet
            // 
            this.buttonRefreshSheet.Caption = "Refresh Sheet";
            this.buttonRefreshSheet.Enabled = false;
            this.buttonRefreshSheet.Id = "adxRibbonButtonRefreshSheet";
            this.buttonRefreshSheet.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.buttonRefreshSheet_OnClick);
            // 
            // buttonSelect
            // 
            this.buttonSelect.Caption = "Select";
            this.buttonSelect.Enabled = false;
            this.buttonSelect.Id = "adxRibbonButtonSelect";
            this.buttonSelect.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.buttonSelect_OnClick);
            // 
            // buttonTrace
            // 
            this.buttonTrace.Caption = "Trace";
            this.buttonTrace.Enabled = false;
            this.buttonTrace.Id = "adxRibbonButtonTrace";
            this.buttonTrace.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.buttonTrace_OnClick);
            // 
            // buttonCellHistory
            // 
            this.buttonCellHistory.Caption = "Cell History";
            this.buttonCellHistory.Enabled = false;
            this.buttonCellHistory.Id = "adxRibbonButtonCellHistory";
            this.buttonCellHistory.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.buttonCellHistory_OnClick);
            // 
            // buttonVariables
            // 
            this.buttonVariables.Caption = "Variables";
            this.buttonVariables.Enabled = false;
            this.buttonVariables.Id = "adxRibbonButtonVariables";
            this.buttonVariables.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.buttonVariables_OnClick);
            // 
            // buttonStripWorkbook
            // 
            this.buttonStripWorkbook.Caption = "Strip Workbook";
            this.buttonStripWorkbook.Id = "adxRibbonButtonStripWorkbook";
            this.buttonStripWorkbook.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.buttonStripWorkbook_OnClick);
            // 
            // buttonStripSheet
            // 
            this.buttonStripSheet.Caption = "Strip Sheet";
            this.buttonStripSheet.Id = "adxRibbonButtonStripSheet";
            this.buttonStripSheet.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.buttonStripSheet_OnClick);
            // 
            // buttonStripSelection
            // 
            this.buttonStripSelection.Caption = "Strip Selection";
            this.buttonStripSelection.Id = "adxRibbonButtonStripSelection";
            this.buttonStripSelection.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.buttonStripSelection_OnClick);
            // 
            // buttonSettings
            // 
            this.buttonSettings.Caption = "Settings";
            this.buttonSettings.Id = "adxRibbonButtonSettings";
            this.buttonSettings.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.buttonSettings_OnClick);
            // 
            // AddinModule
            // 
            this.AddinName = "ELROBEX for Excel";
            this.AddinStartupComplete += new System.EventHandler(this.AddinModule_AddinStartupComplete);
        }

        #endregion
    }
}
