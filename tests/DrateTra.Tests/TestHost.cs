using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Function = DrateTra.ELROBEXLib.XLLContainer.RemoteCall.Function;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrateTra.Tests
{
    // Joins the program as stubs/ExcelHost does: the Excel stand-in with a workbook, the worksheet-function module and the
    // add-in module loaded into it.
    static class TestHost
    {
        /// <summary>
        /// One Excel is shared by every test, so tests in this assembly must not run in parallel.
        /// </summary>
        public static Excel.ApplicationClass Excel { get; } = new Excel.ApplicationClass();

        // The form that stands for the task pane a job runs from: calls from other threads are invoked on it.
        public static Form Invoker { get; } = new Form();

        static TestHost()
        {
            Excel.Workbooks.Add();
            new ELROBEXLib().AutoOpen(Excel);
            new AddinModule().OnConnection(Excel);
            // CreateControl gives the form a handle without showing it; Invoke from other threads
            // needs that handle.
            Invoker.CreateControl();
            // Mono has no WPF: the first method compiled that calls FormAwait throws TypeLoadException; later ones compile, and
            // run as long as they don't reach it (Manager.RecalculateWorkbook without a FormAwait).
            try { Manager.RecalculateWorkbook(Excel); } catch (TypeLoadException) { }
        }

        // A new workbook, active, with its first sheet.
        public static Excel.Worksheet NewSheet()
        {
            var book = Excel.Workbooks.Add();
            return (Excel.Worksheet)book.Worksheets[1];
        }

        public static Excel.Range Cell(this Excel.Worksheet sheet, int row, int column) => (Excel.Range)sheet.Cells[row, column];

        // A server stand-in and an instance logged in to its URL, made the active one and activated as Manager.LoginInstance does.
        public static ElrobexServer.Server Connect(out Instance instance)
        {
            var server = ElrobexServer.Server.Start();
            instance = NewInstance(server, (string)server.Data["user"]["password"]);
            Assert.True(instance.LoginIfRequired());
            // The private static field is set by reflection; if it is renamed, GetField returns
            // null and SetValue throws.
            typeof(Manager).GetField("_activeInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, instance);
            // Marks the login as an instance login, which keeps Instances disabled on the ribbon.
            AddinModule.LoggedInViaInstance = true;
            // Pumped rather than waited on: work invoked on Invoker runs only while this thread
            // pumps messages, so a blocking wait could hang.
            Pump(instance.ActivateAsync(Invoker));
            return server;
        }

        // What Refresh Workbook runs (Manager.Recalculate(true)) without its FormAwait, which is WPF: the workbook's calls are
        // gathered and sent one function type after another in Instance.BatchProcessAsync's order, each time recalculating.
        public static void RefreshWorkbook(Instance instance)
        {
            // Private methods are called by reflection; if a name changes, GetMethod returns null
            // and the call throws.
            object Call(string name, params object[] args) =>
                typeof(Instance).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(instance, args);
            // Cleared first, so only calls queued by the recalculation below are gathered.
            ELROBEXLib.CurrentInstance.BatchClearWorkbook(Excel.ActiveWorkbook.Name);
            Manager.RecalculateWorkbook(Excel);
            // Each type is sent and the workbook recalculated before the next type, so formulas
            // that depend on earlier answers can queue their calls in time.
            foreach (var function in new[] { Function.VariableGet, Function.ParentCount, Function.ParentGet, Function.ChildCount,
                Function.ChildGet, Function.AliasGet, Function.CubeGetFirst, Function.CubeSet, Function.CubeGet })
            {
                var calls = (List<ELROBEXLib.XLLContainer.RemoteCall>)Call("gatherRemoteCallsOfType", function, null);
                // A type with no queued calls sends nothing and causes no recalculation.
                if (calls.Count == 0) continue;
                Pump((Task<List<string>>)Call("BatchSetRequestAsync", calls, function));
                Manager.RecalculateWorkbook(Excel);
            }
        }

        public static Instance NewInstance(ElrobexServer.Server server, string password) =>
            new Instance(new JObject { { "url", server.Url }, { "name", "Local" } }, (string)server.Data["user"]["name"], password, server.Url);

        // Runs the message loop, as Excel's UI thread does, until the task is done.
        public static T Pump<T>(Task<T> task)
        {
            Pump((Task)task);
            // The task is complete here, and any failure has already been rethrown by Pump.
            return task.Result;
        }

        /// <summary>
        /// GetResult rethrows the task's own exception, not one wrapped in an AggregateException.
        /// </summary>
        public static void Pump(Task task) => PumpUntil(() => task.IsCompleted, () => task.GetAwaiter().GetResult());

        public static void PumpUntil(Func<bool> done, Action then = null)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                // After 20 seconds the wait gives up, so a condition that never comes true fails
                // the test instead of hanging the run.
                if (clock.Elapsed.TotalSeconds > 20) throw new TimeoutException();
                Application.DoEvents();
                Thread.Sleep(5);
            }
            then?.Invoke();
        }
    }
}
