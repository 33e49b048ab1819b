// Stand-in for Add-in Express (AddinExpress.MSO), written for this project: the add-in module Excel loads, its ribbon shown as
// a plain window of buttons, and the XLL module whose worksheet functions it registers with the Excel stand-in (stubs/Excel).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.MSO
{
    public class ADXAddinModule : Component
    {
        public static ADXAddinModule CurrentInstance { get; private set; }
        public object HostApplication { get; private set; }
        public string AddinName { get; set; }
        public event EventHandler AddinStartupComplete;

        public ADXAddinModule() { CurrentInstance = this; }

        public virtual IContainer GetContainer() => null;

        // What Excel does when it loads a COM add-in (OnConnection, then OnStartupComplete).
        public void OnConnection(object application)
        {
            HostApplication = application;
            AddinStartupComplete?.Invoke(this, EventArgs.Empty);
        }

        public Form CreateRibbonWindow()
        {
            var form = new Form { Text = "Excel", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            var panel = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false };
            foreach (var tab in GetContainer().Components.OfType<ADXRibbonTab>())
            {
                panel.Controls.Add(new Label { Text = tab.Caption, AutoSize = true, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) });
                foreach (var group in tab.Controls.OfType<ADXRibbonGroup>())
                {
                    var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
                    row.Controls.Add(new Label { Text = group.Caption + ":", AutoSize = true, Margin = new Padding(3, 8, 3, 3) });
                    foreach (var item in group.Controls)
                        row.Controls.Add(item.CreateControl());
                    panel.Controls.Add(row);
                }
            }
            form.Controls.Add(panel);
            return form;
        }
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public abstract class ADXRibbonItem : Component, IRibbonControl
    {
        protected Control control;
        private string caption;
        private bool enabled = true;

        protected ADXRibbonItem(IContainer container) { container?.Add(this); }

        public string Id { get; set; }
        public string Caption { get => caption; set { caption = value; if (control != null) control.Text = value; } }
        public bool Enabled { get => enabled; set { enabled = value; if (control != null) control.Enabled = value; } }
        public ControlCollection Controls { get; } = new ControlCollection();

        internal abstract Control CreateControl();

        public class ControlCollection : System.Collections.ObjectModel.Collection<ADXRibbonItem> { }
    }

    public class ADXRibbonTab : ADXRibbonItem
    {
        public ADXRibbonTab(IContainer container) : base(container) { }
        internal override Control CreateControl() => null;
    }

    public class ADXRibbonGroup : ADXRibbonItem
    {
        public ADXRibbonGroup(IContainer container) : base(container) { }
        internal override Control CreateControl() => null;
    }

    public class ADXRibbonLabel : ADXRibbonItem
    {
        public ADXRibbonLabel(IContainer container) : base(container) { }
        internal override Control CreateControl() => control = new Label { Text = Caption, AutoSize = true, Margin = new Padding(3, 8, 3, 3) };
    }

    public class ADXRibbonButton : ADXRibbonItem
    {
        public ADXRibbonButton(IContainer container) : base(container) { }
        public event ADXRibbonOnAction_EventHandler OnClick;

        internal override Control CreateControl()
        {
            var button = new Button { Text = Caption, Enabled = Enabled, AutoSize = true };
            button.Click += (s, e) =>
            {
                // Add-in Express reports an error out of the add-in's handler, and Excel goes on.
                try { OnClick?.Invoke(this, this, false); }
                catch (Exception ex) { MessageBox.Show(ex.GetType().Name + ": " + ex.Message, Caption, MessageBoxButtons.OK, MessageBoxIcon.Error); }
            };
            return control = button;
        }
    }

    public enum ADXExcelWorksheetFunction
    {
        xlfCaller = 89
    }

    public class ADXExcelRef
    {
        public int RowFirst { get; set; }
        public int RowLast { get; set; }
        public int ColumnFirst { get; set; }
        public int ColumnLast { get; set; }
    }

    public class ADXExcelFunctionCategory : Component
    {
        public ADXExcelFunctionCategory(IContainer container) { container?.Add(this); }
        public string CategoryName { get; set; }
        public System.Collections.Generic.List<ADXExcelFunctionDescriptor> FunctionDescriptors { get; } = new System.Collections.Generic.List<ADXExcelFunctionDescriptor>();
    }

    public class ADXExcelFunctionDescriptor : Component
    {
        public ADXExcelFunctionDescriptor(IContainer container) { container?.Add(this); }
        public string Description { get; set; }
        public string FunctionName { get; set; }
        public string UnicodeName { get; set; }
        public bool IsMacro { get; set; }
        public bool IsVolatile { get; set; }
    }

    public class ADXXLLModule : Component
    {
        const int xlSheetNm = 0x4005;

        public static ADXXLLModule CurrentInstance { get; private set; }
        private Excel.ApplicationClass excel;

        public ADXXLLModule() { CurrentInstance = this; }

        public string AddinName { get; set; }
        public event EventHandler OnEntry;

        public virtual IContainer GetContainer() => null;

        // COM registration of the XLL: nothing to register with the stand-in.
        public static void RegisterXLLInternal(Type t) { }
        public static void UnregisterXLLInternal(Type t) { }

        // What Excel does when it opens the XLL (xlAutoOpen): the module's XLLContainer methods named by its
        // function descriptors become worksheet functions.
        public void AutoOpen(object application)
        {
            excel = (Excel.ApplicationClass)application;
            var container = GetType().GetNestedType("XLLContainer");
            foreach (var category in GetContainer().Components.OfType<ADXExcelFunctionCategory>())
                foreach (var descriptor in category.FunctionDescriptors.Where(d => !string.IsNullOrEmpty(d.FunctionName)))
                {
                    var method = container.GetMethod(descriptor.FunctionName, BindingFlags.Public | BindingFlags.Static);
                    excel.RegisterFunction(descriptor.FunctionName, args => Call(method, args));
                }
            OnEntry?.Invoke(this, EventArgs.Empty);
        }

        static object Call(MethodInfo method, object[] args)
        {
            var parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                if (i >= args.Length) { values[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null; continue; }
                var arg = args[i] is Excel.Range range ? range.Value : args[i];
                var type = parameters[i].ParameterType;
                if (type == typeof(string))
                    values[i] = arg is bool b ? (b ? "TRUE" : "FALSE") : Convert.ToString(arg, CultureInfo.InvariantCulture) ?? "";
                else
                    values[i] = Convert.ChangeType(arg ?? 0, type, CultureInfo.InvariantCulture);
            }
            // The Excel stand-in turns a throw into #VALUE! and a number into a double.
            return method.Invoke(null, values);
        }

        public object CallWorksheetFunction(ADXExcelWorksheetFunction function, params object[] args)
        {
            var caller = excel?.Caller;
            if (caller == null) return null;
            if (function == ADXExcelWorksheetFunction.xlfCaller)
                return new ADXExcelRef
                {
                    RowFirst = caller.Row - 1,
                    ColumnFirst = caller.Column - 1,
                    RowLast = caller.Row + caller.Rows.Count - 2,
                    ColumnLast = caller.Column + caller.Columns.Count - 2
                };
            if ((int)function == xlSheetNm)
                return "[" + ((Excel.Workbook)caller.Worksheet.Parent).Name + "]" + caller.Worksheet.Name;
            // Outside a formula calculation (no Caller), and for any function other than the two
            // handled above, this stub returns null. Add-in Express instead passes the call to
            // Excel through its C API and returns Excel's result.
            return null;
        }
    }
}
