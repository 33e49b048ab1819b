/*
 * Holds the add-in's process-wide session state: credentials, the server list, the active
 * Instance, the JWT and a writeback cache. Cloud Login posts credentials, handles two-factor
 * entry, then ProcessServers picks a server and SetActiveByCodename creates and activates its
 * Instance. LoginInstance connects straight to a URL instead. Recalculate drives a refresh inside
 * a wait form: clear the batch, recalculate so cells queue remote calls, confirm any CubeSends,
 * send via BatchProcessAsync, then recalculate to show results. The rest are Excel helpers for
 * sheet names, live-sheet detection, number formats and a version check.
 */
using DrateTra.Forms;
using DrateTra.Task_Panes;
using DrateTra.Utility;
using Elrobex.API;
using Elrobex.API.Http;
using Elrobex.API.Responses;
using static DrateTra.ELROBEXLib.XLLContainer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using Excel = Microsoft.Office.Interop.Excel;

namespace DrateTra
{
    /// <summary>
    /// Immutable link between a cell address, its formula and the remote call that produced it, as
    /// stored in the writeback cache.
    /// </summary>
    public class RemoteCallReference
    {
        private readonly string address;
        private readonly string formula;
        private readonly RemoteCall call;

        public RemoteCallReference(string address, string formula, RemoteCall call)
        {
            this.address = address;
            this.formula = formula;
            this.call = call;
        }

        public string GetAddress() => address;
        public string GetFormula() => formula;
        public RemoteCall GetRemoteCall() => call;
    }

    public class Manager
    {
        private static Instance _activeInstance;
        private static string username;
        private static string password;
        private static JArray servers;
        /// <summary>
        /// Keyed cache where the first entry pushed for a key wins. ActivateAsync and Activate
        /// clear it through CacheVoid.
        /// </summary>
        private static readonly Dictionary<string, RemoteCallReference> cacheForWriteback = new Dictionary<string, RemoteCallReference>();
        /// <summary>
        /// The enum names are used as written in service URLs, so GetURL turns collaborator into
        /// "collaborator.service".
        /// </summary>
        public enum Service
        {
            server,
            model,
            datasource,
            collaborator,
            api
        }
        /// <summary>
        /// Makes the update check run at most once per process, after the first successful cloud
        /// login.
        /// </summary>
        private static bool s_versionCheck;

        /// <summary>
        /// Read whenever an Instance builds its client. ActivateAsync replaces it with the
        /// server-specific token.
        /// </summary>
        public static Token JwtToken { get; set; }
        public static void CachePush(string key, RemoteCallReference call)
        {
            // A duplicate key is ignored, so the first reference stored for a key is kept.
            if (cacheForWriteback.ContainsKey(key)) return;
            cacheForWriteback.Add(key, call);
        }
        public static RemoteCallReference CacheGet(string key)
        {
            cacheForWriteback.TryGetValue(key, out RemoteCallReference call);
            return call;
        }

        public static void CacheVoid() => cacheForWriteback.Clear();

        public static Instance GetActiveInstance() => _activeInstance;

        /// <summary>
        /// The setting is a "|"-separated list of code names, compared exactly and
        /// case-sensitively. Example: "a|b" hides "b" but not "B".
        /// </summary>
        public static bool InstanceIsHidden(string instCode)
        {
            string hiddenInstances = Properties.Settings.Default.hiddenInstances;
            var split = hiddenInstances.Split('|');
            for (int x = 0; x < split.Length; x++)
            {
                if (split[x].Equals(instCode)) return true;
            }
            return false;
        }

        public static List<string> serverCodeNames()
        {
            var serverList = new List<string>();
            // Empty before login and after Logout, when the server list is null.
            if (servers == null) return serverList;
            for (int x = 0; x < servers.Count; x++)
            {
                var serveritem = (JObject)servers[x];
                string codeName = (string)serveritem["name"];
                serverList.Add(codeName);
            }
            return serverList;
        }

        /// <summary>
        /// Activates the first server whose "name" equals codename. The Instance is built on the
        /// invoker's thread and activated with the code name, so the token is reauthorized for that
        /// server, and the choice is then saved as the last instance. When nothing matches it
        /// throws "No servers", which Login recognises by that message.
        /// </summary>
        internal static async Task SetActiveByCodename(string codename, Control invoker)
        {
            for (int x = 0; x < servers.Count; x++)
            {
                var server = (JObject)servers[x];
                var name = (string)server["name"];
                if (name.Equals(codename))
                {
                    invoker.InvokeWhenRequired(form => _activeInstance = new Instance((JObject)servers[x], username, password, null));
                    await _activeInstance.ActivateAsync(invoker, codename);
                    invoker.InvokeWhenRequired(form =>
                    {
                        UpdateAddinButtons();
                        Properties.Settings.Default.lastInstance = codename;
                        Properties.Settings.Default.Save();
                    });
                    return;
                }
            }
            throw new Exception("No servers");
        }

        /// <summary>
        /// Only checks that an active instance exists, not whether its login succeeded;
        /// GetElrobexInstance also checks IsAuthed.
        /// </summary>
        public static bool IsAuthenticated() => _activeInstance != null;

        internal static void Logout()
        {
            // Clears the session state used by both login paths. The add-in then closes its panes
            // and switches its interface to logged out.
            _activeInstance = null;
            username = null;
            password = null;
            servers = null;
            if (AddinModule.CurrentInstance != null)
            {
                AddinModule.CurrentInstance.CloseAllPanes();
                AddinModule.CurrentInstance.UpdateUserInterface(false);
            }
        }

        public static string BuildNumber()
        {
            // The add-in's version is the version of the assembly that contains FormSettings,
            // compared below with the published version.
            Version version = typeof(FormSettings).Assembly.GetName().Version;
            return version.ToString();
        }

        /// <summary>
        /// Compares numeric parts left to right; when all shared parts are equal, the longer string
        /// is newer. Example: current "1.2.9" and new "1.2.10" give true, and "1.2" against "1.2.0"
        /// also gives true. A part that is not numeric throws FormatException, which CheckVersion
        /// logs.
        /// </summary>
        public static bool IsNewerVersion(string currentVersion, string newVersion)
        {
            var currentParts = currentVersion.Split('.').Select(int.Parse).ToArray();
            var newParts = newVersion.Split('.').Select(int.Parse).ToArray();

            for(var i = 0; i < currentParts.Length && i < newParts.Length; i++)
            {
                if (newParts[i] > currentParts[i]) return true;
                if (newParts[i] < currentParts[i]) return false;
            }

            return newParts.Length > currentParts.Length;
        }

        public static async Task LoginInstance(string url, string u, string p, TaskPaneLogin pane, string serverName = null, string token = null)
        {
            // Ensures a trailing slash before the URL is stored and passed to the client.
            if (!url.EndsWith("/")) url += "/";

            AddinModule.LoggedInViaInstance = true;
            
            // No "codename" key is set, so GetURL builds service URLs from "url", and the name
            // defaults to "Local".
            var serverDetail = new JObject
            {
                { "url", url },
                { "name", serverName??"Local" }
            };
            Instance inst = null;
            pane.InvokeWhenRequired(form =>
            {
                inst = new Instance(serverDetail, u, p, url);
            });

            // rethrow is true, so network and HTTP errors propagate to the caller while a plain
            // failure reports LoginFail. Activation below passes no code name, so the token is not
            // reauthorized.
            if (!await inst.LoginIfRequiredAsync(pane,true)) 
            {
                pane.InvokeWhenRequired(form =>
                {
                    pane.LoginFail();
                });
                return;
            }

            pane.InvokeWhenRequired(form =>
            {
                _activeInstance = inst;
            });
            await _activeInstance.ActivateAsync(pane, null);
            pane.InvokeWhenRequired(form =>
            {
                UpdateAddinButtons();
                pane.LoginSuccess();
            });
        }

        public static async Task Login(string u, string p, TaskPaneLogin pane)
        {
            AddinModule.LoggedInViaInstance = false;
            bool success = false;

            // The first request always sends a null tfa value; the server's "tfa" field says
            // whether a code is required.
            var content = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("email", u),
                new KeyValuePair<string, string>("password", p),
                new KeyValuePair<string, string>("tfa", null)
            });

            try
            {
                string body = await Instance.ElrobexApi.Request.PostURLEncodedAsync("https://app.example/api/auth", content);
                var loginTask = JsonConvert.DeserializeObject<ElrobexTaskResponse>(body);
                if (loginTask.Success)
                {
                    success = true;
                    username = u;
                    password = p;

                    // Credentials are stored as soon as the first step succeeds, so instances
                    // created later can log in with them.
                    bool tfa = false;
                    if (loginTask.Fields.ContainsKey("tfa")) tfa = (bool)loginTask.Fields["tfa"];
                    if (tfa)
                    {
                        string code = "";
                        pane.InvokeWhenRequired(form =>
                        {
                            using (InputBox ib = new InputBox("Enter Two Factor Authentication Code", "ELROBEX Authentication", "", 6, "lock"))
                            {
                                code = ib.Result;
                            }
                        });
                        // Only a six-character code is sent. A cancelled or shorter entry logs out
                        // and returns without reporting to the pane.
                        if (code != null && code.Length == 6)
                        {
                            content = new FormUrlEncodedContent(new[] {
                                new KeyValuePair<string, string>("email", u),
                                new KeyValuePair<string, string>("password", p),
                                new KeyValuePair<string, string>("tfa", code)
                            });
                            body = await Instance.ElrobexApi.Request.PostURLEncodedAsync("https://app.example/api/auth", content);
                            loginTask = JsonConvert.DeserializeObject<ElrobexTaskResponse>(body);

                            if (!string.IsNullOrEmpty(loginTask.Error))
                            {
                                pane.InvokeWhenRequired(form =>
                                {
                                    MsgBox.Show(loginTask.Error, "ELROBEX Authentication", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    Logout();
                                });
                                return;
                            }
                        }
                        else
                        {
                            pane.InvokeWhenRequired(form => Logout());
                            return;
                        }
                    }

                    // body is the latest response, which is the one after two-factor entry when
                    // that step ran, so its server list is used.
                    var jsonObject = JObject.Parse(body);
                    await ProcessServers((JArray)jsonObject["servers"], pane);
                }

                pane.InvokeWhenRequired(form =>
                {
                    if (!success) pane.LoginFail();
                    else pane.LoginSuccess();
                });

                // Runs the update check only once per process, and only after a successful login.
                if (success && !s_versionCheck)
                {
                    s_versionCheck = true;
                    await CheckVersion();
                }
            }
            catch (HttpError)
            {
                pane.InvokeWhenRequired(form => pane.LoginFail());
            }
            catch (HttpRequestException)
            {
                pane.InvokeWhenRequired(form => {
                    MsgBox.Show("Unable to connect to server.", "ELROBEX Authentication", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                });
            }
            catch (Exception ex)
            {
                pane.InvokeWhenRequired(form =>
                {
                    // "No servers" is recognised by its message text; every other exception is
                    // logged with details.
                    if (ex.Message == "No servers")
                    {
                        MsgBox.Show("You can not login due to having no servers accessable.", "ELROBEX Authentication", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        Logging.GetDefaultInstance().LogException("Login Cloud", "Login", "Failed to login", ex);
                        MsgBox.Show("An error occurred whilst trying to login.", "ELROBEX Authentication", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                });
            }
        }

        /// <summary>
        /// Downloads the published version text and compares it with this build. When it is newer,
        /// it offers to open the download page through the shell. Any failure is logged and
        /// otherwise ignored.
        /// </summary>
        internal static async Task CheckVersion()
        {
            try
            {
                var version = await Instance.ElrobexApi.Request.GetRawAsync("https://downloads.example/addin/downloads/version.txt");
                if (IsNewerVersion(BuildNumber(), version))
                {
                    if(MsgBox.Show("Your ELROBEX for Excel version " + BuildNumber() + " is out of date. Would you like to download the new update?", "Update Available", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == DialogResult.Yes)
                    {
                        string url = "https://downloads.example/addin/latest";
                        var startInfo = new ProcessStartInfo(url)
                        {
                            UseShellExecute = true,
                            Verb = "open"
                        };
                        Process.Start(startInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.GetDefaultInstance().LogException("Version Check", "Login", "Failed to check for newer version", ex);
            }
        }

        #region Calculation Methods

        internal static void Recalculate(bool refreshWorkbook)
        {
            Excel._Application applic = null;
            try
            {
                while (applic == null) applic = AddinModule.CurrentInstance.ExcelApp;
            }catch(Exception ex)
            {
                Logging.GetDefaultInstance().LogException("AddinModule", "Recalculate", "Getting Application", ex);
                return;
            }
            // Stops before gathering anything when no call registry exists.
            if (ELROBEXLib.CurrentInstance == null) return;
            string worksheetKey = null;
            if (!refreshWorkbook)
            {
                if (!(applic.ActiveSheet is Excel.Worksheet)) return;
                // The key has the form "[Book1.xlsx]Sheet1", so only that sheet's queued calls are
                // cleared and later sent. A chart sheet that is active ends the refresh here.
                worksheetKey = $"[{applic.ActiveWorkbook.Name}]{((Excel.Worksheet)applic.ActiveSheet).Name}";
                ELROBEXLib.CurrentInstance.BatchClear(worksheetKey);
            }
            else
            {
                ELROBEXLib.CurrentInstance.BatchClearWorkbook(applic.ActiveWorkbook.Name);
            }
            int batchSize = 0;
            using (FormAwait frmWaiting = FormAwait.Create("Refreshing Remote Datapoints (1/2)", "Gathering Datapoints..."))
                frmWaiting.ShowAndAwaitTask(
                    async () => {
                        try
                        {
                            frmWaiting.InvokeWhenRequired(form =>
                            {
                                try
                                {
                                    Application.DoEvents();
                                    // batchSize is still 0 at this point, so this first
                                    // recalculation, which queues the remote calls, runs on every
                                    // refresh.
                                    if (applic.Calculation == Excel.XlCalculation.xlCalculationManual || batchSize == 0)
                                    {
                                        if (refreshWorkbook) RecalculateWorkbook(applic, frmWaiting);
                                        else RecalculateWorksheet(applic);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logging.GetDefaultInstance().LogException("AddinModule", "Recalculate", "Performing Initial Recalculation", ex);
                                }
                            });
                            // A null key covers the whole workbook. Sheets with CubeSets are
                            // listed, up to five by name plus a count of the rest, and answering
                            // No drops the set phase.
                            HashSet<string> sends = _activeInstance.hasCubeSetsInBatch(worksheetKey);
                            bool removeSends = false;
                            if (sends.Count > 0)
                            {
                                StringBuilder messageBuilder = new StringBuilder("The following worksheets contain CubeSend functions:\n");
                                int amountOfLines = 5;
                                List<string> lines = sends.Take(amountOfLines).ToList();
                                foreach (var worksheetName in lines)
                                    messageBuilder.AppendLine("- " + worksheetName);
                                if (sends.Count > amountOfLines)
                                {
                                    int additionalCount = sends.Count - amountOfLines;
                                    messageBuilder.AppendLine($"...and {additionalCount} more.");
                                }
                                messageBuilder.Append("\nAre you sure you want to execute these CubeSend functions?");
                                frmWaiting.InvokeWhenRequired(form =>
                                {
                                    DialogResult result = MsgBox.Show(messageBuilder.ToString(), "Confirm Refresh", MessageBoxButton.YesNo, MessageBoxImage.Question);
                                    if (result == DialogResult.No)
                                        removeSends = true;
                                });
                            }
                            // The count shown is the number of calls queued for this key after the
                            // first recalculation.
                            batchSize = ELROBEXLib.CurrentInstance.BatchSize(worksheetKey);
                            frmWaiting.SetText("Refreshing Remote Datapoints (2/3)", String.Format("Requesting Datapoints ({0} Datapoints)", batchSize));
                            await _activeInstance.BatchProcessAsync(applic, refreshWorkbook, worksheetKey, frmWaiting, removeSends);
                            frmWaiting.SetText("Refreshing Remote Datapoints (3/3)", String.Format("Presenting Datapoints ({0} Datapoints)", batchSize));
                            frmWaiting.InvokeWhenRequired(form =>
                            {
                                try
                                {
                                    if (refreshWorkbook) RecalculateWorkbook(applic);
                                    else RecalculateWorksheet(applic);
                                }
                                catch (Exception ex)
                                {
                                    Logging.GetDefaultInstance().LogException("AddinModule", "Recalculate", "Performing Final Recalculation", ex);
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            frmWaiting.InvokeWhenRequired(form =>
                            {
                                // The "Not Authenticated" exception from BatchSetRequestAsync is
                                // matched case-insensitively and shown to the user; any other
                                // exception is only logged.
                                if (ex.Message.ToLower() == "not authenticated")
                                {
                                    MsgBox.Show("Failed to authenticate with instance.", "ELROBEX Login Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }
                                else
                                {
                                    Logging.GetDefaultInstance().LogException("AddinModule", "Recalculate", "General Failure", ex);
                                }
                            });
                        }
                    });
        }

        /// <summary>
        /// Worksheets are counted first so progress can show n of total. Sheets is 1-based, hence x
        /// + 1, and chart sheets are skipped. DoEvents lets the wait form repaint between sheets.
        /// </summary>
        public static void RecalculateWorkbook(Excel._Application applic, FormAwait frmWaiting = null)
        {
            int worksheetCount = 0;
            foreach (var sheet in applic.ActiveWorkbook.Sheets)
            {
                if (sheet is Excel.Worksheet) worksheetCount++;
            }

            int eventcount = 0;
            for (int x = 0; x < applic.ActiveWorkbook.Sheets.Count; x++)
            {
                if (applic.ActiveWorkbook.Sheets[x + 1] is Excel.Worksheet)
                {
                    eventcount++;

                    ((Excel.Worksheet)applic.ActiveWorkbook.Sheets[x + 1]).Calculate();

                    if (frmWaiting != null)
                    {
                        frmWaiting.SetText("Refreshing Remote Datapoints (1/2)", String.Format("Gathering Datapoints... ({0}/{1})", eventcount, worksheetCount));

                        Application.DoEvents();
                    }
                }
            }
        }

        public static void RecalculateWorksheet(Excel._Application applic)
        {
            // Does nothing when the active sheet is not a worksheet.
            if (applic.ActiveSheet is Excel.Worksheet) ((Excel.Worksheet)applic.ActiveSheet).Calculate();
        }

        #endregion

        #region UI

        private static void UpdateAddinButtons()
        {
            AddinModule.CurrentInstance.UpdateInterfaceForLive();
        }

        #endregion

        #region Login/Logout Processing

        /// <summary>
        /// Stores the list and picks a server. Because &amp;&amp; binds tighter than ||, a server
        /// is taken when it is not hidden and no last instance is saved, or when it equals the
        /// saved one. Example: with none saved and servers [a (hidden), b], b is chosen. When
        /// nothing matches, the last server in the list is used. An empty list throws "No servers".
        /// </summary>
        public static async Task ProcessServers(JArray result, TaskPaneLogin invoker)
        {
            servers = result;

            string lastInstance = Properties.Settings.Default.lastInstance; // Last used instance...
            if (lastInstance == null) lastInstance = "";

            string codeName = "";

            if (servers.Count > 0)
            {
                bool isSet = false;
                for (int x = 0; x < servers.Count; x++)
                {
                    var serverCode = (string)servers[x]["name"];
                    codeName = serverCode;
                    if (!InstanceIsHidden(serverCode) && lastInstance.Equals("") || lastInstance.Equals(serverCode))
                    {
                        await SetActiveByCodename(serverCode, invoker);
                        isSet = true;
                        break;
                    }
                }
                if (!isSet) await SetActiveByCodename(codeName, invoker);
            }else
            {
                servers = null;
                throw new Exception("No servers");
            }
        }

        #endregion

        internal static bool WorksheetExists(Microsoft.Office.Interop.Excel.Sheets wkss, string name)
        {
            foreach (Microsoft.Office.Interop.Excel.Worksheet wks in wkss)
            {
                // Exact, case-sensitive match of the sheet name.
                if (wks.Name.Equals(name)) return true;
            }
            return false;
        }

        /// <summary>
        /// Appends 1, 2 and so on until the name is free. Example: with "Sales" and "Sales1"
        /// present, the result is "Sales2".
        /// </summary>
        internal static string FindUnusedName(Microsoft.Office.Interop.Excel.Sheets wkss, string safeWorkviewName)
        {
            string testName = safeWorkviewName;
            int iteration = 1;

            while (WorksheetExists(wkss, testName))
            {
                testName = safeWorkviewName + iteration.ToString();
                iteration++;
            }
            return testName;
        }

        /// <summary>
        /// Removes the characters listed below. A name longer than 30 characters is then cut to its
        /// first 29. Example: a 35-character name becomes 29 characters.
        /// </summary>
        internal static string MakeWorksheetNameSafe(string workviewName)
        {
            char[] charsNotAllowed = {
                ':',
                '/',
                '\\',
                '?',
                '*',
                '[',
                ']'
            };
            string name = workviewName;
            for (int x = 0; x < charsNotAllowed.Length; x++)
            {
                name = name.Replace(charsNotAllowed[x] + "", "");
            }
            if (name.Length > 30) name = name.Substring(0, 29);
            return name;
        }

        /// <summary>
        /// Maps a short number format to a full one: positive values padded, negatives in red
        /// parentheses, zero as a dash. Any format not listed, including null, falls to the
        /// two-decimal pattern, because default shares the first case.
        /// </summary>
        public static string ConvertNumberFormat(string format)
        {
            switch (format)
            {
                default:
                case "#,##0.00": return "#,##0.00_);[Red]\"(\"#,##0.00\")\";\"-\"_)";
                case "#,##0.0": return "#,##0.0_);[Red]\"(\"#,##0.0\")\";\"-\"_)";
                case "#,##0": return "#,##0_);[Red]\"(\"#,##0\")\";\"-\"_)";
                case "0.00%": return "#,##0.00%_);[Red]\"(\"#,##0.00%\")\";\" - \"_)";
                case "0.0%": return "#,##0.0%_);[Red]\"(\"#,##0.0%\")\";\" - \"_)";
                case "0%": return "#,##0%_);[Red]\"(\"#,##0%\")\";\" - \"_)";
            }
        }

        /// <summary>
        /// Cell B1 (row 1, column 2) holds the id of a settings entry stored with the workbook. Any
        /// failure, such as a non-text cell, returns null.
        /// </summary>
        public static WorkviewSettings GetLiveWorksheet(Excel.Worksheet worksheet)
        {
            try
            {
                var idCell = (Excel.Range)worksheet.Cells[1, 2];
                string guid = (string)idCell.Value;
                var workbook = (Excel.Workbook)worksheet.Parent;
                var manager = new SettingsManager(workbook);
                return manager.EntryGet(guid);
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Stricter than GetLiveWorksheet. B1 must be a 36-character string that parses to a
        /// non-empty GUID, and a matching settings entry must exist. As a side effect it shows the
        /// pivot panel for that entry.
        /// </summary>
        internal static bool WorksheetCheckForLive(Excel.Worksheet sheet)
        {
            Excel.Range idCell;
            try
            {
                idCell = (Excel.Range)sheet.Cells[1, 2];
            }
            catch
            {
                return false;
            }

            var idCellValue = idCell.Value;
            if (!(idCellValue is string)) return false;
            var guid = (string)idCellValue;
            // 36 is the length of a GUID in its standard hyphenated form.
            if (guid != null && guid.Trim().Length == 36)
            {
                Guid validateId = Guid.Empty;
                Guid.TryParse(guid, out validateId);
                if (validateId == Guid.Empty) return false;
            }
            else return false;
            var workbook = (Excel.Workbook)sheet.Parent;
            var manager = new SettingsManager(workbook);
            var settings = manager.EntryGet(guid);
            if (settings == null) return false;
            if (AddinModule.CurrentInstance != null) AddinModule.CurrentInstance.ShowPivotPanel(settings);
            return true;
        }
    }

    /// <summary>
    /// One dimension selection for a workview. WorkviewExecute sends only the dimension id and the
    /// selection; the item list is stored but never read here.
    /// </summary>
    class WorkviewTitle
    {
        private string dimId;
        private string dimName;
        private string[] items;
        private string selection;

        public WorkviewTitle(string dimId, string dimName, string[] items, string selection)
        {
            this.dimId = dimId;
            this.dimName = dimName;
            this.items = items;
            this.selection = selection;
        }

        internal string GetSelection() => selection;
        internal string GetDimensionId() => dimId;
        internal string GetDimensionName() => dimName;
    }
}
