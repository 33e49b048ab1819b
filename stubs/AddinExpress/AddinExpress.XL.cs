// Stand-in for Add-in Express (AddinExpress.XL), written for this project: an Excel task pane is a plain Form here, told by the
// Excel stand-in (stubs/Excel) when a cell enters and leaves edit mode.
using System;
using System.Windows.Forms;
using AddinExpress.MSO;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.XL
{
    public class ADXBeforeCellEditEventArgs : EventArgs { }
    public class ADXAfterCellEditEventArgs : EventArgs { }
    public delegate void ADXBeforeCellEditEventHandler(object sender, ADXBeforeCellEditEventArgs e);
    public delegate void ADXAfterCellEditEventHandler(object sender, ADXAfterCellEditEventArgs e);

    public class ADXExcelTaskPane : Form
    {
        public event ADXBeforeCellEditEventHandler ADXBeforeCellEdit;
        public event ADXAfterCellEditEventHandler ADXAfterCellEdit;

        public ADXExcelTaskPane()
        {
            if (ExcelAppObj is Excel.ApplicationClass excel)
            {
                excel.EditModeChanged += OnEditModeChanged;
                Disposed += (s, e) => excel.EditModeChanged -= OnEditModeChanged;
            }
        }

        public object ExcelAppObj => ADXAddinModule.CurrentInstance?.HostApplication;

        void OnEditModeChanged(bool editing)
        {
            if (editing) ADXBeforeCellEdit?.Invoke(this, new ADXBeforeCellEditEventArgs());
            else ADXAfterCellEdit?.Invoke(this, new ADXAfterCellEditEventArgs());
        }
    }
}
