using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using Excel = Microsoft.Office.Interop.Excel;

namespace DrateTra
{
    /// <summary>
    /// The Add-in Express module Excel loads: the ELROBEX ribbon, the task panes and the Excel events.
    /// </summary>
    [ComVisible(true)]
    public class AddinModule : ADXAddinModule
    {
        public AddinModule()
        {
            InitializeComponent();
        }

        public static new AddinModule CurrentInstance => ADXAddinModule.CurrentInstance as AddinModule;

        public Excel._Application ExcelApp => (Excel._Application)HostApplication;

        public static bool LoggedInViaInstance { get; set; }

        public override IContainer GetContainer()
        {
            if (components == null)
                components = new Container();
            return components;
        }

        public void UpdateInstanceLabel(string instanceUrl)
        {
            labelInstance.Caption = instanceUrl;
        }

        #region Component Designer generated code

        private IContainer components = null;
        private ADXRibbonTab tabELROBEX;
        private ADXRibbonGroup groupConnection;
        private ADXRibbonGroup groupData;
        private ADXRibbonGroup groupTools;
        private ADXRibbonLabel labelInstance;
        private ADXRibbonButton buttonLogin;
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
            this.buttonLogin.Enabled = false;
            this.buttonLogin.Id = "adxRibbonButtonLogin";
            // 
            // buttonInstances
            // 
            this.buttonInstances.Caption = "Instances";
            this.buttonInstances.Enabled = false;
            this.buttonInstances.Id = "adxRibbonButtonInstances";
            // 
            // buttonExplore
            // 
            this.buttonExplore.Caption = "Explore";
            this.buttonExplore.Enabled = false;
            this.buttonExplore.Id = "adxRibbonButtonExplore";
            // 
            // buttonLogout
            // 
            this.buttonLogout.Caption = "Logout";
            this.buttonLogout.Enabled = false;
            this.buttonLogout.Id = "adxRibbonButtonLogout";
            // 
            // buttonRefreshWorkbook
            // 
            this.buttonRefreshWorkbook.Caption = "Refresh Workbook";
            this.buttonRefreshWorkbook.Enabled = false;
            this.buttonRefreshWorkbook.Id = "adxRibbonButtonRefreshWorkbook";
            // 
            // buttonRefreshSheet
            // 
            this.buttonRefreshSheet.Caption = "Refresh Sheet";
            this.buttonRefreshSheet.Enabled = false;
            this.buttonRefreshSheet.Id = "adxRibbonButtonRefreshSheet";
            // 
            // buttonSelect
            // 
            this.buttonSelect.Caption = "Select";
            this.buttonSelect.Enabled = false;
            this.buttonSelect.Id = "adxRibbonButtonSelect";
            // 
            // buttonTrace
            // 
            this.buttonTrace.Caption = "Trace";
            this.buttonTrace.Enabled = false;
            this.buttonTrace.Id = "adxRibbonButtonTrace";
            // 
            // buttonCellHistory
            // 
            this.buttonCellHistory.Caption = "Cell History";
            this.buttonCellHistory.Enabled = false;
            this.buttonCellHistory.Id = "adxRibbonButtonCellHistory";
            // 
            // buttonVariables
            // 
            this.buttonVariables.Caption = "Variables";
            this.buttonVariables.Enabled = false;
            this.buttonVariables.Id = "adxRibbonButtonVariables";
            // 
            // buttonStripWorkbook
            // 
            this.buttonStripWorkbook.Caption = "Strip Workbook";
            this.buttonStripWorkbook.Enabled = false;
            this.buttonStripWorkbook.Id = "adxRibbonButtonStripWorkbook";
            // 
            // buttonStripSheet
            // 
            this.buttonStripSheet.Caption = "Strip Sheet";
            this.buttonStripSheet.Enabled = false;
            this.buttonStripSheet.Id = "adxRibbonButtonStripSheet";
            // 
            // buttonStripSelection
            // 
            this.buttonStripSelection.Caption = "Strip Selection";
            this.buttonStripSelection.Enabled = false;
            this.buttonStripSelection.Id = "adxRibbonButtonStripSelection";
            // 
            // buttonSettings
            // 
            this.buttonSettings.Caption = "Settings";
            this.buttonSettings.Enabled = false;
            this.buttonSettings.Id = "adxRibbonButtonSettings";
            // 
            // AddinModule
            // 
            this.AddinName = "ELROBEX for Excel";
        }

        #endregion
    }
}
