/*
 * Shows how one cube intersection's value was computed: the constructor posts a trace request and
 * a formula listing together, and Present fills a grid with descendant intersections and their
 * values. Choosing a row calls SelectTraceKey, which gathers the formulas behind that location
 * into a combo, and picking a combo entry runs PresentFormula, which draws the formula text and a
 * tree of its parts through RecurseTreeMap and FindTrace. The values, subtrace and formulaInUse
 * dictionaries and selectedKey carry state between these steps, so Present must run before a row
 * is selected and a row must be selected before a formula is drawn. Drill buttons and linked tree
 * nodes open new tracer windows for other intersections.
 */
using FastColoredTextBoxNS;
using DrateTra.Utility;
using Elrobex.API.Tasks;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DrateTra
{
    public partial class FormFormulaTracer : Form, CallbackInterface
    {
        /// <summary>
        /// The connection, activity, cube and pipe-separated element list are kept so that drill
        /// actions can open further tracers against the same instance and activity.
        /// </summary>
        private Instance instance;
        private String app;
        private String cube;
        private String elements;

        /// <summary>
        /// Set by Present from the second result of the request; SelectTraceKey searches it by
        /// formula id and by name.
        /// </summary>
        private JArray formulas = null;
        /// <summary>
        /// Kept after the first load so a change of number format can rebuild the grid by calling
        /// Present again without a new request.
        /// </summary>
        private JObject response = null;

        /// <summary>
        /// Builds the window, then posts the request while the waiting form is shown; on any
        /// failure it logs, shows a message and closes this window.
        /// </summary>
        public FormFormulaTracer(Instance instance, String app, String cube, String elements)
        {
            this.instance = instance;
            this.app = app;
            this.cube = cube;
            this.elements = elements;

            InitializeComponent();
            Utilities.SetupFormulaEditor(_textFormula);
            _textFormula.ReadOnly = true;
            // Index 2 picks the two-decimal format; response is still null here, so the format
            // handler does not render anything yet.
            comboNumberFormat.SelectedIndex = 2;

            // The pipe-separated element list is shown as a comma list, so cube "Sales" with "A|B"
            // reads "Sales: A, B".
            textAddress.Text = cube + ": " + elements.Replace("|", ", ");

            Forms.FormAwait frmWaiting = Forms.FormAwait.Create("Tracing Formula", "Please Wait...");
            try
            {
                frmWaiting.ShowAndAwaitTask(async delegate
                {
                    try
                    {
                        // The message thrown here is matched, lower-cased, in the catch block to
                        // choose the login warning instead of the general error.
                        if (!await instance.LoginIfRequiredAsync(frmWaiting)) throw new Exception("Not Authenticated");
                        // The order of these two tasks matters: Present reads the trace from
                        // results[0] and the formula list from results[1].
                        IElrobexTask[] tasks = new IElrobexTask[] {
                            new Elrobex.API.Tasks.Cube.Value.Trace()
                            {
                                ModelID = null,
                                ActivityID = app,
                                CubeID = cube,
                                Elements = elements
                            },
                            new Elrobex.API.Tasks.Cube.Formula.Get()
                            {
                                ModelID = null,
                                ActivityID = app,
                                CubeID = cube
                            }
                        };
                        ElrobexRequest req = ElrobexRequest.Create(tasks);

                        // ConfigureAwait(false) lets the continuation run off the UI thread, which
                        // is why every control access below goes through InvokeWhenRequired.
                        response = await req.PostAndGetJsonObjectAsync("collaborator.service", Instance.ElrobexApi.Request).ConfigureAwait(false);
                        this.InvokeWhenRequired(delegate (FormFormulaTracer form)
                        {
                            form.Present(response);
                        });
                    }
                    catch (Exception ex)
                    {
                        Logging.GetDefaultInstance().Error("Formula Tracer", "Initialization", ex.Message);
                        if (ex.Message.ToLower() == "not authenticated")
                        {
                            this.InvokeWhenRequired(delegate (FormFormulaTracer form)
                            {
                                Forms.MsgBox.Show("Failed to authenticate with instance.", "ELROBEX Login Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                            });
                        }
                        else
                        {
                            this.InvokeWhenRequired(delegate (FormFormulaTracer form)
                            {
                                Forms.MsgBox.Show("There was an issue trying to get formula trace.", "ELROBEX", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                            });
                        }
                        this.InvokeWhenRequired(delegate (FormFormulaTracer form)
                        {
                            form.Close();
                        });
                    }
                });
            }
            finally
            {
                // Runs once ShowAndAwaitTask returns, whether it succeeded or threw.
                if (frmWaiting != null) frmWaiting.Dispose();
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch on each call, reading the trace result, the formula list
        /// and the trace events; a trace with no event array instead shows the server's message, or
        /// a default one.
        /// </summary>
        public void Present(JObject response)
        {
            JArray results = (JArray)response["results"];
            JObject trace = (JObject)results[0];
            JObject formulaResp = (JObject)results[1];
            formulas = (JArray)formulaResp["formula"];
            
            JArray subtrace = (JArray)trace["trace"];
            if (subtrace == null)
            {
                String message = (String)trace["message"];
                if (message == null) message = "An error occured while tracing the intersection.";
                Logging.GetDefaultInstance().Info("FormFormulaTracer", "Present", message);
                this.InvokeWhenRequired(delegate (FormFormulaTracer form)
                {
                    Forms.MsgBox.Show(message, "ELROBEX Explain Value Result", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                });
            } else
            {
                toolStripStatus.Text = "Status: Complete";
                // A numeric result is shown when present, otherwise the string result.
                if (trace["number"] != null)
                {
                    toolStripStatusResult.Text = "Result: " + trace["number"];
                }
                else
                {
                    toolStripStatusResult.Text = "Result: " + trace["string"];
                }

                // A fresh dictionary replaces the old rows, so calling Present again after a
                // format change does not keep stale entries.
                values = new Dictionary<String, String[]>();
                
                // First pass: every "Value" event becomes a grid row of location, value, formula
                // name (filled later) and a Drill button label.
                for (int i = 0; i < subtrace.Count; i++)
                {
                    JObject point = (JObject)subtrace[i];
                    String evt = (String)point["event"];
                    if (evt == "Value")
                    {
                        // Parse Values
                        Object tmpValObj = point["result"];
                        String valString = "";
                        if (tmpValObj is float || tmpValObj is double)
                        {
                            double tmpVal = (Double)tmpValObj;
                            valString = tmpVal + "";
                            if (checkBox1.Checked && tmpVal == 0) continue;
                        }
                        else
                        {
                            // The result token is turned into text; with the hide-zero box ticked,
                            // empty and "0" results are skipped and get no row.
                            valString = tmpValObj + "";
                            if (checkBox1.Checked && (valString == null || "".Equals(valString) || "0".Equals(valString))) continue;
                        }
                        String loc = (String)point["location"];
                        valString = CustomFormatNumber(valString);
                        loc = loc.Replace("|", ", ");
                        String[] values = new string[] { loc, valString, "", "Drill" };
                        // Rows are keyed by the comma-joined location, so a later Value event for
                        // the same location replaces the earlier row.
                        this.values[loc] = values;
                    }
                }

                // The field is named with this. because the local JArray shadows it; the second
                // pass needs the rows from the first pass to attach formula names.
                this.subtrace.Clear();
                // Get the first level for formulas
                for (int i = 0; i < subtrace.Count; i++)
                {
                    JObject point = (JObject)subtrace[i];
                    String evt = (String)point["event"];
                    if (evt == "Formula")
                    {
                        String loc = (String)point["location"];
                        String formulaName = (String)point["formulaName"];
                        if (formulaName == null) formulaName = "";
                        loc = loc.Replace("|", ", ");
                        String[] values = null;
                        this.values.TryGetValue(loc, out values);
                        if (values != null)
                        {
                            values[2] = formulaName;
                        }
                        // The subtrace is stored even when the location has no row (for example a
                        // hidden zero), so it can still be reached by key.
                        this.subtrace[loc] = (JArray)point["subtrace"];
                    }
                }

                dataGridView.Rows.Clear();
                // Rows are added in the dictionary's key order; the arrays are the same objects
                // the passes above filled, including the formula name in slot 2.
                List<String> keys = new List<string>(this.values.Keys);
                for (int i = 0; i < keys.Count; i++)
                {
                    String[] values = null;
                    this.values.TryGetValue(keys[i], out values);
                    dataGridView.Rows.Add(values);
                }

                // Automatically Select the first row
                if (keys.Count == 1)
                {
                    // Only a single-row result is selected automatically; with several rows the
                    // user must click one.
                    SelectTraceKey(keys[0]);
                }
            }
        }

        /// <summary>
        /// Returns the text unchanged when it does not parse as a double; otherwise applies the
        /// chosen pattern, whose second section puts negatives in parentheses without a minus sign,
        /// so -1234.5 with "#,###.00" becomes "(1,234.50)" and 1234.567 with "#,###" becomes
        /// "1,235".
        /// </summary>
        private String CustomFormatNumber(String valString)
        {
            bool isFloat = double.TryParse(valString, out Double val);
            if (!isFloat) return valString;
            String format = (String)comboNumberFormat.SelectedItem;
            switch (format)
            {
                case "#,###":
                    return String.Format("{0:#,##0;(#,##0)}", val);
                case "#,###.0":
                    return String.Format("{0:#,##0.0;(#,##0.0)}", val);
                case "#,###.00":
                    return String.Format("{0:#,##0.00;(#,##0.00)}", val);
                case "#,###.000":
                    return String.Format("{0:#,##0.000;(#,##0.000)}", val);
                case "#,###.0000":
                    return String.Format("{0:#,##0.0000;(#,##0.0000)}", val);
                case "#,###.00000":
                    return String.Format("{0:#,##0.00000;(#,##0.00000)}", val);
                case "#,###.000000":
                    return String.Format("{0:#,##0.000000;(#,##0.000000)}", val);
                case "Unformatted":
                    return valString;
                default:
                    return valString;
            }
        }

        /// <summary>
        /// subtrace maps a grid location to its formula sub-events; formulaInUse maps formula id to
        /// formula object for the selected location, in the same order as the combo items;
        /// selectedKey is the location being drawn.
        /// </summary>
        private Dictionary<String, JArray> subtrace = new Dictionary<string, JArray>();
        private Dictionary<String, JObject> formulaInUse = new Dictionary<string, JObject>();
        private Dictionary<String, String[]> values = new Dictionary<string, string[]>();
        private String selectedKey = "";

        public void SelectTraceKey(String key)
        {
            // selectedKey is updated even when the location has no formula subtrace, in which case
            // the combo and tree keep what they showed before.
            selectedKey = key;
            if (!subtrace.ContainsKey(selectedKey)) return;
            formulaInUse.Clear();
            splitContainer1.Panel2Collapsed = false;
            JArray points = subtrace[selectedKey];
            // Each sub-event naming a formula id is matched against the full formula list; a
            // repeated id just overwrites the same entry.
            for (int j = 0; j < points.Count; j++)
            {
                JObject point = (JObject)points[j];
                String formulaId = (String)point["formula"];
                if (formulaId != null)
                {
                    // Get Formula
                    for (int k = 0; k < formulas.Count; k++)
                    {
                        JObject tmp = (JObject)formulas[k];
                        String id = (String)tmp["id"];
                        if (formulaId.Equals(id))
                        {
                            formulaInUse[formulaId] = tmp;
                        }
                    }
                }
            }
            // Find Formulas that we maybe missed
            if (formulaInUse.Count == 0)
            {
                String[] dataRow = null;
                values.TryGetValue(selectedKey, out dataRow);
                if (dataRow != null)
                {
                    for (int k = 0; k < formulas.Count; k++)
                    {
                        JObject tmp = (JObject)formulas[k];
                        String id = (String)tmp["id"];
                        String name = (String)tmp["name"];
                        if (name.Equals(dataRow[2]))
                        {
                            formulaInUse[id] = tmp;
                        }
                    }
                }
            }

            // Combo items are added in formulaInUse key order, so a combo index maps straight to a
            // key index in PresentFormula.
            comboFormula.Items.Clear();
            List<String> formulaKeys = new List<string>(formulaInUse.Keys);
            for (int j = 0; j < formulaKeys.Count; j++)
            {
                String key2 = formulaKeys[j];
                JObject tmp = formulaInUse[key2];
                String name = (String)tmp["name"];
                comboFormula.Items.Add(name);
            }

            if (formulaKeys.Count > 0)
            {
                // Items were just cleared, so this selection raises
                // comboFormula_SelectedValueChanged, which draws the first formula.
                comboFormula.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Draws the selected formula's text and rebuilds the component tree from its parsed "tree"
        /// object, taking values for each part from the selected location's subtrace.
        /// </summary>
        public void PresentFormula()
        {
            String formulaName = (String)comboFormula.SelectedItem;
            if (formulaName == null) return;
            List<String> formulaIds = new List<string>(formulaInUse.Keys);
            int index = comboFormula.SelectedIndex;
            // Relies on the combo and formulaInUse keys sharing the order built in SelectTraceKey.
            String id = formulaIds[index];
            JObject formula = formulaInUse[id];
            Utilities.SetEditorText(_textFormula, (String)formula["formula"]);
            JObject pronumeralsJson = (JObject)formula["tree"];
            String pro = (String)pronumeralsJson["expression"];
            JArray children = (JArray)pronumeralsJson["children"];

            // Conduct Search
            componentTree.Nodes.Clear();
            JArray trace = subtrace[selectedKey];
            // Trace events whose pronumeral is the empty string describe the whole formula, so
            // they give the root node's value.
            List<JObject> trace2 = FindTrace(trace, "");
            String value = "";
            bool found = false;
            int initStatus = 0;
            JObject foundPoint = null;
            if (trace2.Count > 0)
            {
                value = (String)trace2[0]["result"];
                value = CustomFormatNumber(value);
                for (int j = 0; j < trace2.Count; j++)
                {
                    JObject point = trace2[j];
                    String desc = (String)point["description"];
                    String evt = (String)point["event"];
                    // A relative reference or a link()/linkby() event with a location marks a
                    // value fetched from elsewhere; the last such event is kept for the root.
                    if (evt == "Relative Reference"
                        || desc == "linkby()"
                        || desc == "link()")
                    {
                        String loc = (String)point["location"];
                        if (loc != null)
                        {
                            initStatus = 3;
                            found = true;
                            foundPoint = point;
                        }
                    }
                }
            } else
            {
                value = "Not Evaluated";
            }

            // Image index 0 is the normal state; 3 is set when the root is a link, and such a root
            // carries the event in Tag and gets no children.
            TreeNode root = componentTree.Nodes.Add("root", value + " - " + pro, initStatus, initStatus);
            if (found)
            {
                root.Tag = foundPoint;
            }
            else
            {
                for (int i = 0; i < children.Count; i++)
                {
                    RecurseTreeMap((JObject)children[i], root, trace);
                }
            }

            root.ExpandAll();
        }

        /// <summary>
        /// Adds one node per pronumeral, valued from the first matching trace event; image 2 marks
        /// a part with no events, and image 3 plus a Tag marks a link, whose children are then not
        /// expanded.
        /// </summary>
        private void RecurseTreeMap(JObject pronumeral, TreeNode parent, JArray subtrace)
        {
            String expression = (String)pronumeral["expression"];
            String component = (String)pronumeral["pronumeral"];

            JArray children = (JArray)pronumeral["children"];

            // Conduct Search
            List<JObject> trace2 = FindTrace(subtrace, component);
            int initStatus = trace2.Count == 0 ? 2 : 0;
            String value = "";
            if (trace2.Count > 0)
            {
                value = (String)trace2[0]["result"];
                value = CustomFormatNumber(value);
            } else
            {
                value = "Not Evaluated";
            }

            TreeNode node = parent.Nodes.Add(component, value + " - " + expression, initStatus, initStatus);

            bool found = false;
            // Determine if we need to stop
            if (initStatus == 0)
            {
                for (int j = 0; j < trace2.Count; j++)
                {
                    JObject point = trace2[j];
                    String desc = (String)point["description"];
                    String evt = (String)point["event"];
                    if (evt == "Relative Reference"
                        || desc == "linkby()"
                        || desc == "link()")
                    {
                        String loc = (String)point["location"];
                        if (loc != null)
                        {
                            node.StateImageIndex = 3;
                            node.ImageIndex = 3;
                            node.SelectedImageIndex = 3;
                            node.Tag = point;
                            found = true;
                        }
                    }
                }
            }

            if (!found)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    RecurseTreeMap((JObject)children[i], node, subtrace);
                }
            }
        }

        /// <summary>
        /// Collects, in trace order, every event whose pronumeral equals proFind exactly; an event
        /// with no pronumeral never matches, even when proFind is empty.
        /// </summary>
        private List<JObject> FindTrace(JArray subtrace, String proFind)
        {
            List<JObject> subtrace2 = new List<JObject>();
            for (int j = 0; j < subtrace.Count; j++)
            {
                JObject point = (JObject)subtrace[j];
                String key = (String)point["pronumeral"];
                if (proFind.Equals(key))
                {
                    subtrace2.Add(point);
                }
            }
            return subtrace2;
        }

        /// <summary>
        /// Callback entry point: the result is stored and rendered on the UI thread so later format
        /// changes can redraw it.
        /// </summary>
        public void Response(string tag, JObject results)
        {
            this.InvokeWhenRequired(delegate (FormFormulaTracer form)
            {
                response = results;
                Present(results);
            });
        }

        private void dataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // The drill column is found by header text; its cell turns the row's comma location
            // back into a pipe list and opens a new tracer on the same cube.
            if (dataGridView.Columns[e.ColumnIndex].HeaderText == "Drill")
            {
                if (e.RowIndex < 0) return;
                DataGridViewRow row = dataGridView.Rows[e.RowIndex];
                String tag = (String)row.Cells[0].Value;
                String elements = tag.Replace(", ", "|");
                FormFormulaTracer form = new FormFormulaTracer(this.instance, this.app, this.cube, elements);
                form.Show();
            }
            else
            {
                // Any other cell, including the row's location cell, selects that location's
                // formulas; header clicks have a negative row index and are ignored.
                if (e.RowIndex < 0) return;
                DataGridViewRow row = dataGridView.Rows[e.RowIndex];
                String tag = (String)row.Cells[0].Value;
                this.SelectTraceKey(tag);
            }
        }
        private void comboFormula_SelectedValueChanged(object sender, EventArgs e)
        {
            PresentFormula();
        }

        private void comboNumberFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored until a response has arrived, such as the initial index set in the
            // constructor.
            if (response != null)
            {
                Present(response);
            }
        }

        /// <summary>
        /// Only link nodes carry an event in Tag; double-clicking one opens a tracer on the event's
        /// own cube and raw location.
        /// </summary>
        private void componentTree_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeNode node = e.Node;
            if (node == null) return;
            if (node.Tag == null) return;
            JObject trace = (JObject)node.Tag;
            String loc = (String)trace["location"];
            String cube = (String)trace["cubeName"];
            FormFormulaTracer form = new FormFormulaTracer(this.instance, this.app, cube, loc);
            form.Show();
        }

        /// <summary>
        /// Wired in the designer but empty; drawing is driven by comboFormula_SelectedValueChanged
        /// instead.
        /// </summary>
        private void comboFormula_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void splitContainer1_Panel2_Paint(object sender, PaintEventArgs e)
        {

        }
    }
}
