/*
 * Edits the lists of set instructions stored on a workview dimension, one set at a time, and lets
 * the user look at the dimension's hierarchy while doing so. Update must be called first: it
 * resolves the model and dimension, fills the hierarchy and alias combos and the function library
 * menu, and shows set 0. When the form is shown it fetches the selected hierarchy from the API and
 * builds the tree. Tree elements reach the instruction listing by double-click, drag-drop or the
 * context menu, and library functions are added from the menu. Edits to each set are kept in
 * _unsavedSets until Save writes them all back to the dimension and raises OnSave.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Windows.Forms;
using DrateTra.Utility;
using DrateTra.Properties;
using ELROBEXControlLibrary.Treeview;
using Elrobex.API.Data.Model;
using Elrobex.API.Responses.Workview;
using DrateTra.Forms;
using Elrobex.API.Responses.Functions.List;
using Elrobex.API.Utility;
using System.Globalization;
using Elrobex.API.Responses.Dimension;
using System.Text.RegularExpressions;

namespace DrateTra
{
	public partial class FormSetEditor : Form
	{
		/// <summary>
		/// Alias choices for comboAlias; Update puts the "No Alias" entry first, before the
		/// dimension's own aliases.
		/// </summary>
		private List<ComponentReference> _aliases = new List<ComponentReference>();
		/// <summary>
		/// Hierarchy choices, matched to the combo by Name; ReloadHierarchy also stores each
		/// fetched hierarchy response on the matching entry.
		/// </summary>
		private List<ComponentReference> _hierarchies = new List<ComponentReference>();
		// Values
		private WorkviewSettings settings = null;
		private Model _model;
		private Elrobex.API.Data.Model.Dimension _modelDimension;
		private Elrobex.API.Responses.Workview.Dimension _dimension;
		private string _dimensionID;
		private string _dimensionName;
		private Elrobex.API.Responses.Functions.List.Set _instructions;
		private readonly string NoAliasDefaultText = "No Alias";
		/// <summary>
		/// Zero-based index into _dimension.Set of the set currently shown in the listing.
		/// </summary>
		private int setIndex = 0;
		/// <summary>
		/// Edited instruction arrays keyed by set index, so switching sets keeps changes until Save
		/// writes them back.
		/// </summary>
		private Dictionary<int, SetInstruction[]> _unsavedSets = new Dictionary<int, SetInstruction[]>();
		/// <summary>
		/// Cap on the number of elements passed to the hierarchy fetch and search calls.
		/// </summary>
		private const int MAX_ELEMENTS = 15000;
		/// <summary>
		/// Maps a function code to its library function; InstructionAdd uses it to find the title
		/// and type of an action.
		/// </summary>
		private Dictionary<string, Elrobex.API.Responses.Functions.List.Function> _functionMapping = new Dictionary<string, Elrobex.API.Responses.Functions.List.Function>();
		private TextInfo textInfo;
		/// <summary>
		/// Reentrancy guard for ReloadHierarchy; Update also holds it so the combo changes it makes
		/// do not start a fetch.
		/// </summary>
		private volatile bool _requesting = false;
		// Actions
		public Action OnSave;
		/// <summary>
		/// Invoked on the UI thread when the form is first shown, after it has been disabled.
		/// </summary>
		public Action OnShow;
		public FormSetEditor()
		{
			InitializeComponent();

			// A fixed en-US TextInfo makes title-casing of instruction names independent of the
			// user's culture.
			textInfo = new CultureInfo("en-US", false).TextInfo;

			Shown += FormSetEditor_Shown;
			// Closing disposes the form, so an instance cannot be shown again once it has closed.
			FormClosing += (s, e) =>
			{
				((Form)s).Dispose();
			};

			_treeview.OnDoubleClick += Treeview_DoubleClick;
			_treeview.OnRightClick += Treeview_RightClick;
			_treeview.GiveFeedback += _treeview_GiveFeedback;

			sortableListing.AllowDrop = true;
			sortableListing.DragDrop += SortableListing_DragDrop;
			sortableListing.DragOver += SortableListing_DragOver;
		}

		/// <summary>
		/// Accepts only a dragged list of tree nodes, and only as a move; anything else gets no
		/// drop effect.
		/// </summary>
		private void SortableListing_DragOver(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(typeof(List<ElrobexTreeview.ElrobexTreeNode>)))
			{
				e.Effect = DragDropEffects.None;
				return;
			}

			if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move) e.Effect = DragDropEffects.Move;
		}

		/// <summary>
		/// Shows the "No" cursor over targets that do not take a move, such as anywhere outside the
		/// listing.
		/// </summary>
		private void _treeview_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			if ((e.Effect & DragDropEffects.Move) != DragDropEffects.Move) Cursor.Current = Cursors.No;
		}

		/// <summary>
		/// The dropped nodes' JSON values are joined into one "set" instruction, which is appended
		/// to the listing; an empty list adds nothing.
		/// </summary>
		private void SortableListing_DragDrop(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(typeof(List<ElrobexTreeview.ElrobexTreeNode>))) return;
			List<ElrobexTreeview.ElrobexTreeNode> nodes = (List<ElrobexTreeview.ElrobexTreeNode>)e.Data.GetData(typeof(List<ElrobexTreeview.ElrobexTreeNode>));
			if (nodes.Count > 0) InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"set\",\"set\":" + ElementsFromNodeList(nodes) + "}"));
		}

		/// <summary>
		/// The menu appears only when at least one node is selected, with its first entry worded
		/// for one element or several.
		/// </summary>
		private void Treeview_RightClick(Point position)
		{
			if (_treeview.SelectedNodes.Count > 0)
			{
				if (_treeview.SelectedNodes.Count > 1)
				{
					addElementToolStripMenuItem.Text = "Add Elements";
				}
				else
				{
					addElementToolStripMenuItem.Text = "Add Element";
				}
				contextElementClick.Show(_treeview, position);
			}
		}

		/// <summary>
		/// Each selected node's stored JSON object goes into the "set" array; deserializing that
		/// string gives the instruction that is appended.
		/// </summary>
		private void Treeview_DoubleClick()
		{
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"set\",\"set\":" + elementsFromSelection() + "}"));
		}

		/// <summary>
		/// The form stays disabled while the first hierarchy fetch runs, and is enabled again
		/// afterwards whatever the result.
		/// </summary>
		private async void FormSetEditor_Shown(object sender, EventArgs e)
		{
			this.InvokeWhenRequired((form) =>
			{
				Enabled = false;
				Loading(true);
				if (OnShow != null) OnShow();
			});
			await ReloadHierarchy();
			this.InvokeWhenRequired((form) =>
			{
				Enabled = true;
			});
		}

		/// <summary>
		/// ReloadHierarchy reads settings and _dimensionID, so this must run before the form is
		/// shown. On a missing instance, model or model dimension it closes the form, showing a
		/// message for the last two.
		/// </summary>
		public void Update(WorkviewSettings settings, string dimensionID, string dimensionName, string modelID, Elrobex.API.Responses.Workview.Dimension dimension)
		{
			_requesting = true;
			this.settings = settings;
			_dimension = dimension;
			_dimensionID = dimensionID;
			_dimensionName = dimensionName;
			// The function library comes from the active manager instance, not from the dimension.
			_instructions = Manager.GetActiveInstance().SetInstructions;

			var instance = Instance.GetElrobexInstance(true);
			if (instance == null)
			{
				Close();
				return;
			}

			_model = null;
			// Models are shared on the instance, so the lookup takes its ModelLock.
			lock (instance.ModelLock)
			{
				instance.Models.TryGetValue(modelID, out _model);
			}
			if (_model == null)
			{
				this.InvokeWhenRequired((form) =>
				{
					MsgBox.Show("Can not find requested model.", "ELROBEX", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
				});
				Close();
				return;
			}

			_modelDimension = _model.Dimensions.Where(x => x.ID == dimensionID).FirstOrDefault();
			if (_modelDimension == null)
			{
				this.InvokeWhenRequired((form) =>
				{
					MsgBox.Show("Can not find requested model.", "ELROBEX", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
				});
				Close();
				return;
			}

			Text = $"Set: {_dimensionName}";

			// Init Hierarchies
			_hierarchies.Clear();
			for (int i = 0; i < _modelDimension.Hierarchies.Length; i++)
			{
				var hierarchy = _modelDimension.Hierarchies[i];
				_hierarchies.Add(new ComponentReference() { ID = hierarchy.ID, Name = hierarchy.Name });
			}

			// Init Aliases
			_aliases.Clear();
			// Sentinel entry whose ID and Name are both the no-alias text; ReloadHierarchy and the
			// search turn it into a null alias.
			_aliases.Add(new ComponentReference() { ID = NoAliasDefaultText, Name = NoAliasDefaultText });
			for (int i = 0; i < _modelDimension.Aliases.Length; i++)
			{
				var alias = _modelDimension.Aliases[i];
				_aliases.Add(new ComponentReference() { ID = alias.ID, Name = alias.Name });
			}

			UpdateLibrary();
			UpdateHierarchies();
			UpdateAlias();
			// Shows the first set; UpdateInstructions throws if the dimension has no sets.
			UpdateInstructions(0);

			// Cleared only here, so the combo selection changes made by the Update calls above do
			// not each start a fetch.
			_requesting = false;
		}

		/// <summary>
		/// Rebuilds the Library menu, one submenu per function group, and records each function in
		/// _functionMapping by code.
		/// </summary>
		private void UpdateLibrary()
		{
			libraryToolStripMenuItem.DropDownItems.Clear();
			if ((_instructions != null && _instructions.Groups != null) && _instructions.Groups.Length > 0)
			{
				ToolStripMenuItem[] library = new ToolStripMenuItem[_instructions.Groups.Length];
				for (int i = 0; i < _instructions.Groups.Length; ++i)
				{
					var group = _instructions.Groups[i];
					var groupMenuItem = new ToolStripMenuItem() { Text = @group.GetTitleName, Name = $"group{i}" };
					// A group is disabled when it has no functions; "Time Functions" is disabled
					// too unless the dimension type is "time", compared case-insensitively.
					if (group.Functions.Length > 0 && (group.GetTitleName != "Time Functions" || _modelDimension.Type.ToLowerInvariant() == "time"))
					{
						ToolStripMenuItem[] menuItems = new ToolStripMenuItem[group.Functions.Length];
						for (int j = 0; j < group.Functions.Length; ++j)
						{
							var function = group.Functions[j];
							var functionMenuItem = new ToolStripMenuItem() { Text = function.GetTitleName, Tag = function, ToolTipText = function.Description };
							functionMenuItem.Click += MenuItemClickHandler;
							menuItems[j] = functionMenuItem;
							_functionMapping.Add(function.Code, function);
						}
						groupMenuItem.DropDownItems.AddRange(menuItems);
					}
					else
					{
						groupMenuItem.Enabled = false;
					}
					library[i] = groupMenuItem;
				}
				libraryToolStripMenuItem.DropDownItems.AddRange(library);
			}
		}

		/// <summary>
		/// Adds the clicked library function. Dimension, alias and style functions first ask for a
		/// name and store "code:name" as the action, so "style" with "Bold" chosen becomes
		/// "style:Bold". Cancelling the prompt or having no choices adds nothing.
		/// </summary>
		private void MenuItemClickHandler(object sender, EventArgs e)
		{
			var toolStripMenuItem = (ToolStripMenuItem)sender;
			Elrobex.API.Responses.Functions.List.Function function = (Elrobex.API.Responses.Functions.List.Function)toolStripMenuItem.Tag;
			if (function != null)
			{
				switch (function.Type)
				{
					case "dimension":
						if ((_model.Dimensions == null || _model.Dimensions.Length == 0)) return;
						var selectDimension = FormSelect.ShowSelect(function.GetTitleName, _model.Dimensions.Select(x => x.Name).ToArray(), _model.Dimensions.Select(x => x.Name).ToArray());
						if (selectDimension == null) return;
						InstructionAdd(new SetInstruction() { Action = $"{function.Code}:{selectDimension.Value}" });
						break;
					case "alias":
						if ((_modelDimension.Aliases == null || _modelDimension.Aliases.Length == 0)) return;
						var selectAlias = FormSelect.ShowSelect(function.GetTitleName, _modelDimension.Aliases.Select(x => x.Name).ToArray(), _modelDimension.Aliases.Select(x => x.Name).ToArray());
						if (selectAlias == null) return;
						InstructionAdd(new SetInstruction() { Action = $"{function.Code}:{selectAlias.Value}" });
						break;
					case "style":
						if ((_model.Styles == null || _model.Styles.Length == 0)) return;
						var selectStyle = FormSelect.ShowSelect(function.GetTitleName, _model.Styles.Select(x => x.Name).ToArray(), _model.Styles.Select(x => x.Name).ToArray());
						if (selectStyle == null) return;
						InstructionAdd(new SetInstruction() { Action = $"{function.Code}:{selectStyle.Value}" });
						break;
					default:
						InstructionAdd(new SetInstruction() { Action = function.Code });
						break;
				}
			}
		}

		/// <summary>
		/// Shows set index in the listing, using its unsaved edits if there are any, otherwise the
		/// dimension's stored instructions; an out-of-range index throws.
		/// </summary>
		private void UpdateInstructions(int index)
		{
			if (!_dimension.Set.InBounds(index)) throw new Exception("Index out of range. Set does not exist.");
			setIndex = index;
			if (!_unsavedSets.TryGetValue(index, out var instructions)) instructions = _dimension.Set[index].Instructions;
			// Batching the clear and re-add around the loop.
			sortableListing.BatchStart();
			sortableListing.ItemsClear();
			for (int i = 0; i < instructions.Length; i++)
			{
				InstructionAdd(instructions[i]);
			}
			sortableListing.BatchStop();
			// The label shows the zero-based index against the last index, so with three sets the
			// first reads "Set 0 of 2".
			lblSetIndex.Text = $"Set {setIndex} of {_dimension.Set.Length - 1}";
			SetTitle();
		}

		/// <summary>
		/// Appends one listing item for an instruction and chooses its text, colour and buttons
		/// from the instruction's function type. The item's Tag holds the same instruction object,
		/// which Save, Preview and Copy read back.
		/// </summary>
		private void InstructionAdd(SetInstruction instruction)
		{
			var blue = Color.FromArgb(255, 208, 236, 249);
			var blueHover = Color.FromArgb(255, 188, 216, 229);
			var grey = Color.FromArgb(255, 243, 243, 243);
			var action = instruction.Action;
			var value = string.Empty;
			Elrobex.API.Responses.Functions.List.Function function = null;
			// An action is matched whole first; if that fails and it contains ':', the part before
			// the first ':' is the code and the part after is the value. "style:Bold" gives code
			// "style" and value "Bold".
			if (!_functionMapping.TryGetValue(action, out function))
			{
				var actions = action.Split(':');
				if (actions.Length > 1)
				{
					action = actions[0];
					_functionMapping.TryGetValue(actions[0], out function);
					value = actions[1];
				}
			}
			string type = "default";
			string title = action;
			if (function != null)
			{
				title = function.Name;
				type = function.Type;
			}
			// Titles are lower-cased and then title-cased, so an unmatched action "drill-down"
			// displays as "Drill-Down".
			if (string.IsNullOrEmpty(title)) title = action;
			else title = textInfo.ToTitleCase(title.ToLower());
			// The "set" action is always shown as a set summary, whatever the mapping holds.
			if (action == "set")
			{
				type = "set";
				title = "set";
			}
			switch (type)
			{
				// Formula items get a second, pencil button, which ItemButtonClick uses to open
				// the formula editor.
				case "formula":
					var item = sortableListing.ItemAdd(action, title, blue, true, new Image[] { Resources.close, Resources.pencil }, instruction);
					item.SetButtonColors(0, Color.Transparent, blueHover);
					item.SetButtonColors(1, Color.Transparent, blueHover);
					break;
				case "set":
					var elements = instruction.Set;
					StringBuilder sb = new StringBuilder();
					sb.Append("Set - ");
					// Only the first three elements are listed; with five elements the text ends
					// with the third element followed by "(x5)".
					for (int i = 0; i < System.Math.Min(3, elements.Length); i++)
					{
						if (i > 0)
						{
							sb.Append(", ");
						}
						var element = elements[i];
						var hierarchy = element.Hierarchy;
						var name = element.Name;
						sb.Append("[");
						sb.Append(hierarchy);
						sb.Append(Workviews.Workview.ARROWS_DELIMITER);
						sb.Append(name);
						sb.Append("]");
					}
					if (elements.Length > 3)
					{
						sb.Append("(x");
						sb.Append(elements.Length);
						sb.Append(")");
					}
					var itemSet = sortableListing.ItemAdd(action, sb.ToString(), grey, true, new Image[] { Resources.close }, instruction);
					itemSet.SetButtonColors(0, Color.Transparent, Color.FromArgb(255, 230, 230, 230));
					break;
				case "style":
					var itemStyle = sortableListing.ItemAdd(action, $"{title}: {value}", blue, true, new Image[] { Resources.close }, instruction);
					itemStyle.SetButtonColors(0, Color.Transparent, blueHover);
					break;
				default:
					var itemDefault = sortableListing.ItemAdd(action, title, blue, true, new Image[] { Resources.close }, instruction);
					itemDefault.SetButtonColors(0, Color.Transparent, blueHover);
					break;
			}
		}

		/// <summary>
		/// Refills the hierarchy combo and keeps the previous choice if it still exists; with no
		/// previous choice it tries "Default". Setting Text fires SelectedIndexChanged, which
		/// reaches ReloadHierarchy.
		/// </summary>
		private void UpdateHierarchies()
		{
			string current = comboHierarchy.Text;
			if (current == "")
			{
				current = "Default";
			}
			bool found = false;
			comboHierarchy.Items.Clear();
			for (int i = 0; i < _hierarchies.Count; i++)
			{
				comboHierarchy.Items.Add(_hierarchies[i].Name);
				if (current == _hierarchies[i].Name)
				{
					found = true;
				}
			}
			if (found)
			{
				comboHierarchy.Text = current;
			}
		}

		/// <summary>
		/// Refills the alias combo, keeping the previous choice if it still exists or selecting the
		/// no-alias entry.
		/// </summary>
		private void UpdateAlias()
		{
			string current = comboAlias.Text;
			if (current == "")
			{
				current = NoAliasDefaultText;
			}
			bool found = false;
			comboAlias.Items.Clear();
			for (int i = 0; i < _aliases.Count; i++)
			{
				comboAlias.Items.Add(_aliases[i].Name);
				if (current == _aliases[i].Name)
				{
					found = true;
				}
			}
			if (found)
			{
				comboAlias.Text = current;
			}
		}

		/// <summary>
		/// Fetches the hierarchy selected in the combo, with the chosen alias, and rebuilds the
		/// tree. It returns at once while another request holds the flag, or when no hierarchy name
		/// matches.
		/// </summary>
		private async Task ReloadHierarchy()
		{
			if (_requesting)
				return;
			_requesting = true;

			string selected = null, alias = null;
			ComponentReference reference = null;
			// Combo values are read on the UI thread, since this may run after an await that left
			// it.
			this.InvokeWhenRequired((form) =>
			{
				selected = comboHierarchy.Text;
				alias = comboAlias.Text;
				if (alias == NoAliasDefaultText || alias == "") alias = null;
				reference = _hierarchies.FirstOrDefault(x => x.Name == selected);
			});
			if (reference == null)
			{
				_requesting = false;
				return;
			}

			try
			{
				this.InvokeWhenRequired((form) =>
				{
					Loading(true);
				});

				// ConfigureAwait(false) lets the rest run off the UI thread, which is why every UI
				// step below goes through InvokeWhenRequired.
				var response = await Instance.ElrobexApi.Model.DimensionHierarchyGetAsync(settings.ModelID, reference.ID, _dimensionID, alias, MAX_ELEMENTS).ConfigureAwait(false);
				if (!response.Success) throw new Exception("Could not get Dimension Hierarchy");
				reference.Response = response;
			}
			catch (Exception ex)
			{
				// A failed fetch logs the message and closes the form instead of leaving an empty
				// tree.
				this.InvokeWhenRequired((form) =>
				{
					MsgBox.Show("Failed to get hierarchy data.", "ELROBEX For Excel", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
				});
				this.InvokeWhenRequired((form) =>
				{
					Logging.GetDefaultInstance().Error("Set Editor", "ReloadHierarchy", ex.Message);
					Close();
				});
				return;
			}
			this.InvokeWhenRequired((form) =>
			{
				Loading(false);
				ReloadTreeView(reference);
			});
			_requesting = false;
		}

		/// <summary>
		/// Rebuilds the tree from the stored response's root array, inside BeginUpdate/EndUpdate,
		/// then expands every node.
		/// </summary>
		private void ReloadTreeView(ComponentReference reference)
		{
			_treeview.BeginUpdate();
			_treeview.Clear();
			var root = reference.Response.Root;
			for (int i = 0; i < root.Count; i++)
			{
				ReloadTreeNode(_treeview, null, (Newtonsoft.Json.Linq.JObject)root[i]);
			}
			_treeview.EndUpdate();
			_treeview.SetExpand(true);
		}

		/// <summary>
		/// Builds one node and its subtree, then attaches it to its parent or to the tree root. The
		/// element JSON gets the current hierarchy name added and is kept as the node value, so a
		/// set instruction built from the node carries it.
		/// </summary>
		private void ReloadTreeNode(ElrobexTreeview treeview, ElrobexTreeview.ElrobexTreeNode parent, Newtonsoft.Json.Linq.JObject element)
		{
			string name = (string)element["name"];
			element.Add("hierarchy", comboHierarchy.Text);
			int imageIndex = -1;
			// Type "s" uses image 0 and "n" image 2; anything else, and any node with children,
			// uses image 1.
			switch (((string)element["type"]).ToLower())
			{
				case "s":
					imageIndex = 0;
					break;
				case "n":
					imageIndex = 2;
					break;
				default:
					imageIndex = 1;
					break;
			}
			var children = (Newtonsoft.Json.Linq.JArray)element["children"];
			var node = new ElrobexTreeview.ElrobexTreeNode()
			{
				Text = name,
				Value = element,
				ImageIndex = children.Count > 0 ? 1 : imageIndex
			};
			for (int i = 0; i < children.Count; i++)
			{
				ReloadTreeNode(_treeview, node, (Newtonsoft.Json.Linq.JObject)children[i]);
			}
			if (parent == null)
			{
				_treeview.Add(node);
			}
			else
			{
				parent.Add(node);
			}
		}

		/// <summary>
		/// Shows search results as a tree in the same shape as ReloadTreeView; null results leave
		/// the tree empty.
		/// </summary>
		private void ReloadTreeViewFromSearch(Elrobex.API.Responses.Dimension.Hierarchy.Element[] elements)
		{
			_treeview.BeginUpdate();
			_treeview.Clear();
			if (elements != null)
			{
				for (int i = 0; i < elements.Length; i++)
				{
					ReloadTreeNodeFromSearch(_treeview, null, elements[i]);
				}
			}
			_treeview.EndUpdate();
			_treeview.SetExpand(true);
		}

		private void ReloadTreeNodeFromSearch(ElrobexTreeview treeview, ElrobexTreeview.ElrobexTreeNode parent, Elrobex.API.Responses.Dimension.Hierarchy.Element element)
		{
			// Builds the same JSON shape the fetched hierarchy gives, so search nodes can be added
			// to sets like any other node.
			var jObject = new Newtonsoft.Json.Linq.JObject()
				{
					{ "name", element.Name },
					{ "type", element.Type },
					{ "childrenCount", element.ChildCount },
					{ "hierarchy", comboHierarchy.Text },
					{ "children", element.Children == null ? new Newtonsoft.Json.Linq.JArray() : Newtonsoft.Json.Linq.JArray.FromObject(element.Children) }
				};
			var node = new ElrobexTreeview.ElrobexTreeNode()
			{
				Text = element.Name,
				Value = jObject
			};
			if (element.Children != null)
			{
				for (int i = 0; i < element.Children.Length; i++)
				{
					ReloadTreeNodeFromSearch(_treeview, node, element.Children[i]);
				}
			}
			if (parent == null)
			{
				_treeview.Add(node);
			}
			else
			{
				parent.Add(node);
			}
		}

		/// <summary>
		/// Loading disables the whole form, and the title gains a loading suffix.
		/// </summary>
		private void Loading(bool loading)
		{
			Enabled = !loading;
			SetTitle();
		}

		private void SetTitle()
		{
			// Replaces the title set in Update with one showing the set index and, while the form
			// is disabled, the loading note.
			Text = $"Set ({setIndex}) - {_dimensionName} {(Enabled ? "" : " - Loading Hierarchy")}";
		}

		private async void comboHierarchy_SelectedIndexChanged(object sender, EventArgs e)
		{
			await ReloadHierarchy();
		}

		private async void comboAlias_SelectedIndexChanged(object sender, EventArgs e)
		{
			await ReloadHierarchy();
		}

		/// <summary>
		/// The node values are JSON objects from ReloadTreeNode or ReloadTreeNodeFromSearch; they
		/// are added in selection order.
		/// </summary>
		private Newtonsoft.Json.Linq.JArray elementsFromSelection()
		{
			var json = new Newtonsoft.Json.Linq.JArray();
			for (int i = 0; i < _treeview.SelectedNodes.Count; i++)
			{
				var node = _treeview.SelectedNodes[i];
				var obj = (Newtonsoft.Json.Linq.JObject)node.Value;
				json.Add(obj);
			}
			return json;
		}

		private Newtonsoft.Json.Linq.JArray ElementsFromNodeList(List<ElrobexTreeview.ElrobexTreeNode> nodes)
		{
			var json = new Newtonsoft.Json.Linq.JArray();
			for (int i = 0; i < nodes.Count; i++)
			{
				var node = nodes[i];
				var obj = (Newtonsoft.Json.Linq.JObject)node.Value;
				json.Add(obj);
			}
			return json;
		}

		/// <summary>
		/// Each context-menu action replaces the whole listing with a fixed instruction sequence
		/// that starts from the selected elements.
		/// </summary>
		private void addElementToolStripMenuItem_Click(object sender, EventArgs e)
		{
			sortableListing.BatchStart();
			sortableListing.ItemsClear();
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"set\",\"set\":" + elementsFromSelection() + "}"));
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"drill-down\"}"));
			sortableListing.BatchStop();
		}

		private void addExpandToolStripMenuItem_Click(object sender, EventArgs e)
		{
			sortableListing.BatchStart();
			sortableListing.ItemsClear();
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"set\",\"set\":" + elementsFromSelection() + "}"));
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"expand\"}"));
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"drill-down\"}"));
			sortableListing.BatchStop();
		}

		private void addAndExpandAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			sortableListing.BatchStart();
			sortableListing.ItemsClear();
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"set\",\"set\":" + elementsFromSelection() + "}"));
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"expand-all\"}"));
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"drill-down\"}"));
			sortableListing.BatchStop();
		}

		/// <summary>
		/// The selection is set twice: after expand, remove and set again, the sequence ends with
		/// reset-indents.
		/// </summary>
		private void addChildrenOnlyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			sortableListing.BatchStart();
			sortableListing.ItemsClear();
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"set\",\"set\":" + elementsFromSelection() + "}"));
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"expand\"}"));
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"remove\"}"));
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"set\",\"set\":" + elementsFromSelection() + "}"));
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"reset-indents\"}"));
			sortableListing.BatchStop();
		}

		private void addDescendantsOnlyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			sortableListing.BatchStart();
			sortableListing.ItemsClear();
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"set\",\"set\":" + elementsFromSelection() + "}"));
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"expand-all\"}"));
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"remove-all-consolidations\"}"));
			InstructionAdd(JsonConvert.DeserializeObject<SetInstruction>("{\"action\":\"reset-indents\"}"));
			sortableListing.BatchStop();
		}

		/// <summary>
		/// Stores the current listing under setIndex, writes every edited set back to the
		/// dimension, closes, and only then invokes OnSave.
		/// </summary>
		private void buttonSave_Click(object sender, EventArgs e)
		{
			var instructionList = new SetInstruction[sortableListing.ItemCount()];
			for (int i = 0; i < sortableListing.ItemCount(); i++)
			{
				instructionList[i] = (SetInstruction)sortableListing.Items[i].Tag;
			}
			_unsavedSets[setIndex] = instructionList;
			foreach (var set in _unsavedSets) _dimension.Set[set.Key].Instructions = set.Value;
			Close();
			if (OnSave != null) OnSave();
		}

		/// <summary>
		/// Evaluates the listing's instructions on the server without saving them and shows the
		/// returned elements, indented by level.
		/// </summary>
		private async void buttonPreview_Click(object sender, EventArgs e)
		{
			string text = string.Empty;

			using (var frmWaiting = FormAwait.Create("Requesting Set Preview", "Please Wait...", null))
			{
				frmWaiting.ShowAndAwaitTask(async () =>
				{

					try
					{
						var instance = Instance.GetElrobexInstance(false);
						if (instance == null) throw new Exception("Instance Null");

						var instructions = new Elrobex.API.Responses.Workview.SetInstruction[sortableListing.ItemCount()];
						for (int i = 0; i < sortableListing.ItemCount(); i++)
						{
							instructions[i] = (SetInstruction)sortableListing.Items[i].Tag;
						}

						var response = await Instance.ElrobexApi.Model.DimensionSetEvaluateAsync(_model.ID, _dimensionID, instructions).ConfigureAwait(false);
						if (!response.Success) throw new Exception("Could not search Dimension Hierarchy");

						if (response.Elements != null)
						{
							for (int i = 0; i < response.Elements.Length; i++)
							{
								// Each level adds three spaces, so a level-2 element named "Q1"
								// becomes six spaces, "Q1" and a newline.
								text += Indent(response.Elements[i].Level) + response.Elements[i].Name + "\n";
							}
						}

					}
					catch (Exception ex)
					{
						Logging.GetDefaultInstance().Error("Set Editor", "Set Editor Preview", ex.Message);
						// A "not authenticated" message, in any case, gets the login message; any
						// other failure gets a general one.
						if (ex.Message.ToLower() == "not authenticated")
						{
							this.InvokeWhenRequired((form) => { MsgBox.Show("Failed to authenticate with instance.", "ELROBEX Login Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation); });
						}
						else
						{
							this.InvokeWhenRequired((form) => { MsgBox.Show("There was an issue trying to get preview.", "ELROBEX", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand); });
						}
					}
				});
			}

			// The preview opens only when evaluation returned at least one element.
			if (!string.IsNullOrEmpty(text))
			{
				this.InvokeWhenRequired((form) =>
				{
					var formPreview = new FormPreview();
					formPreview.SetText(text);
					formPreview.ShowDialog();
				});
			}
		}

		/// <summary>
		/// Button index 1 removes the item; index 2 opens the formula editor on the argument after
		/// the first ':'.
		/// </summary>
		private void sortableListing_ItemButtonClick(object sender, EventArgs e)
		{
			ELROBEXControlLibrary.Utility.SortableListingButtonEventArgs ea = (ELROBEXControlLibrary.Utility.SortableListingButtonEventArgs)e;
			if (ea.ButtonIndex == 1)
			{
				sortableListing.ItemRemove(ea.Item);
			}
			else if (ea.ButtonIndex == 2)
			{
				var instruction = (SetInstruction)ea.Item.Tag;
				var index = instruction.Action.IndexOf(":");
				// Pluses are turned into %2B before UrlDecode, which would otherwise read them as
				// spaces. The decoded action is written back before the editor opens.
				instruction.Action = System.Net.WebUtility.UrlDecode(instruction.Action.Replace("+", "%2B"));
				var originalAction = index >= 0 ? instruction.Action.Substring(0, index) : instruction.Action;
				var argument = index >= 0 ? instruction.Action.Substring(index + 1) : "";
				FormFormulaEditor.Open(true, argument, (formula) =>
				{
					// Encoding then swapping '+' for %20 keeps spaces as %20: "a + b" encodes to
					// "a+%2B+b" and is stored as "a%20%2B%20b". The callback changes the
					// instruction held in the item's Tag.
					instruction.Action = originalAction + ":" + System.Net.WebUtility.UrlEncode(formula).Replace("+", "%20");
				});
			}
		}

		private void configureNextSetToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ChangeSet(1);
		}

		private void priorSetToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ChangeSet(-1);
		}

		private void btnSetBack_Click(object sender, EventArgs e)
		{
			ChangeSet(-1);
		}

		private void btnSetForward_Click(object sender, EventArgs e)
		{
			ChangeSet(1);
		}

		/// <summary>
		/// Stores the current listing under the old index before moving, so returning to a set
		/// restores its edits; a move past either end does nothing.
		/// </summary>
		private void ChangeSet(int direction)
		{
			if (!_dimension.Set.InBounds(setIndex + direction)) return;
			_unsavedSets[setIndex] = sortableListing.Items.Select(item => (SetInstruction)item.Tag).ToArray();
			UpdateInstructions(setIndex + direction);
		}

		private void FormSetEditor_Load(object sender, EventArgs e)
		{

		}

		private void clearToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			sortableListing.ItemsClear();
		}

		/// <summary>
		/// Copies the listing as indented JSON of cloned instructions, the format
		/// pasteToolStripMenuItem reads back.
		/// </summary>
		private void copyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var list = new List<SetInstruction>();
			foreach (ELROBEXControlLibrary.SortableListingItem item in sortableListing.Items)
			{
				list.Add(((SetInstruction)item.Tag).Clone());
			}
			var text = JsonConvert.SerializeObject(list, Newtonsoft.Json.Formatting.Indented);
			Clipboard.SetText(text);
		}

		/// <summary>
		/// Appends pasted instructions to the listing; empty or unparsable clipboard text shows one
		/// format message.
		/// </summary>
		private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				var list = JsonConvert.DeserializeObject<List<SetInstruction>>(Clipboard.GetText());
				if (list == null) throw new Exception("Clipboard is empty");
				sortableListing.BatchStart();
				foreach (SetInstruction instruction in list)
				{
					InstructionAdd(instruction);
				}
				sortableListing.BatchStop();
				sortableListing.Invalidate();
			}
			catch
			{
				this.InvokeWhenRequired((form) => { MsgBox.Show("Unable to paste clipboard, incorrect instruction format.", "ELROBEX", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand); });
			}
		}

		/// <summary>
		/// Searches the selected hierarchy with the user's wildcard pattern and replaces the tree
		/// with the matches; cancelling the prompt does nothing.
		/// </summary>
		private void btnHierarchySearch_Click(object sender, EventArgs e)
		{
			string pattern = string.Empty;
			using (var input = new InputBox("Search accepts single wildcard character (question mark \"?\") and multiple wildcard (asterisk \"*\").", "Search Dimension Hierarchy"))
			{
				if (input.Result == null)
				{
					return;
				}
				pattern = input.Result;
			}

			using (var frmWaiting = FormAwait.Create("Searching Dimension Hierarchy", "Please Wait...", null))
			{
				frmWaiting.ShowAndAwaitTask(async () =>
				{
					try
					{
						string hierarchyID = string.Empty;
						string alias = string.Empty;
						this.InvokeWhenRequired((form) =>
						{
							Loading(true);
							alias = comboAlias.Text;
							if (alias == NoAliasDefaultText || alias == "") alias = null;
							// Throws if the combo text matches no hierarchy; the catch below shows
							// the search error message.
							hierarchyID = _hierarchies.FirstOrDefault(x => x.Name == comboHierarchy.Text).ID;
						});

						var instance = Instance.GetElrobexInstance(false);
						if (instance == null) throw new Exception("Instance Null");
						frmWaiting.InvokeWhenRequired((form) =>
						{
							// Login runs on the waiting form's thread; its "Not Authenticated"
							// exception is the one the catch matches.
							if (!instance.LoginIfRequired(false)) throw new Exception("Not Authenticated");
						});

						var response = await Instance.ElrobexApi.Model.DimensionHierarchySearchAsync(_model.ID, hierarchyID, _dimensionID, alias, pattern, MAX_ELEMENTS).ConfigureAwait(false);
						if (!response.Success) throw new Exception("Could not search Dimension Hierarchy");
						this.InvokeWhenRequired((form) =>
						{
							ReloadTreeViewFromSearch(response.Elements);

						});

					}
					catch (Exception ex)
					{
						Logging.GetDefaultInstance().Error("Set Editor", "Dimension Hierarchy Search", ex.Message);
						if (ex.Message.ToLower() == "not authenticated")
						{
							this.InvokeWhenRequired((form) => { MsgBox.Show("Failed to authenticate with instance.", "ELROBEX Login Failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation); });
						}
						else
						{
							this.InvokeWhenRequired((form) => { MsgBox.Show("There was an issue trying to search.", "ELROBEX", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand); });
						}
					}
					finally
					{
						// The form is enabled again whether the search succeeded or not.
						this.InvokeWhenRequired((form) =>
						{
							Loading(false);
						});
					}
				});
			}
		}

		private async void btnHierarchyRefresh_Click(object sender, EventArgs e)
		{
			await ReloadHierarchy();
		}

		/// <summary>
		/// Turns pasted spreadsheet cells into one "set" instruction, each cell an element of the
		/// "Default" hierarchy.
		/// </summary>
		private void pasteTextToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var data = Clipboard.GetText();
			try
			{
				// Text longer than 10240 characters is rejected with the format message.
				if (data.Length > 10240)
				{
					throw new Exception("invalid format");
				}
				// Any character other than letters, digits, space, underscore, period, comma,
				// hyphen, parentheses, brackets, CR, LF or tab rejects the paste; a match running
				// past 500 ms throws and is rejected too.
				var regex = new Regex(@"[^(a-zA-Z0-9 _.,\-\(\)\[\]\r\n\t)]", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(500));
				if (regex.IsMatch(data))
				{
					throw new Exception("invalid format");
				}

				// Tabs and newlines split cells; leftover CR characters are removed by Trim, and
				// cells that are empty after trimming are dropped.
				var splitData = data.Split(new string[] { "\t", "\n" }, StringSplitOptions.RemoveEmptyEntries);
				var elements = new List<string>();
				for (int i = 0; i < splitData.Length; i++)
				{
					var x = splitData[i].Trim();
					if (!string.IsNullOrEmpty(x))
					{
						elements.Add(x);
					}
				}
				if (elements.Count > 0)
				{
					var set = new SetData[elements.Count];
					for (int i = 0; i < set.Length; i++)
					{
						set[i] = new SetData()
						{
							Hierarchy = "Default",
							Name = elements[i]
						};
					}
					var instruction = new SetInstruction()
					{
						Set = set,
						Action = "set"
					};
					InstructionAdd(instruction);
				}
			}
			catch
			{
				this.InvokeWhenRequired((form) => { MsgBox.Show("Unable to paste clipboard, incorrect instruction format.", "ELROBEX", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand); });
			}
		}

		private void documentationToolStripMenuItem_Click(object sender, EventArgs e)
		{
			System.Diagnostics.Process.Start("https://docs.product.example/set-instructions/");
		}

		private void closeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}
		
		/// <summary>
		/// Three spaces per level; zero or a negative level gives an empty string.
		/// </summary>
		internal static string Indent(int indentation)
		{
			string s = "";
			for (int i = 0; i < indentation; i++)
			{
				s += "   ";
			}
			return s;
		}
	}
}
