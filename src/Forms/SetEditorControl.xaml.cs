/*
 * Editor panel for a set on one model dimension. It has a vertical list of 15 SetItem rows that
 * can be reordered by drag and drop, plus a library menu of set instructions. Initialize resolves
 * the model and its dimension from the current instance and shows a warning and stops when either
 * is missing; otherwise it builds the library from the active Manager's cached instructions.
 * During a drag, DragOver draws an insertion line above or below the row under the pointer. Drop
 * then moves the dragged row to that slot, and ResetInstructionsLines clears every line.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using DrateTra.Forms.Set_Editor;
using System;
using System.Windows.Media.Imaging;
using DrateTra.Task_Panes.WPF.Utilities;
using Elrobex.API.Data.Model;
using Elrobex.API.Responses.Functions.List;

namespace DrateTra.Forms
{
    /// <summary>
    /// Interaction logic for SetEditorControl.xaml
    /// </summary>
    public partial class SetEditorControl : UserControl
    {
        private readonly BitmapImage _sumImage;
        private WorkviewSettings _workviewSettings;
       
        private Model _model;
        private Dimension _modelDimension;
        private Elrobex.API.Responses.Workview.Dimension _dimension;
        private string _dimensionId;
        private string _dimensionName;
        /// <summary>
        /// Maps the Code of each instruction added to the library menu to its Function. Codes must
        /// be unique across all groups, because Dictionary.Add throws on a repeated key.
        /// </summary>
        private readonly Dictionary<string, Function> _functionMapping = new();

        public SetEditorControl()
        {
            InitializeComponent();
            DataContext = this;

            // The list always starts with 15 rows, and each row receives a reference to this
            // control.
            for (var i = 1; i <= 15; i++)
            {
                var setItem = new SetItem(this);
                InstructionsStackPanel.Children.Add(setItem);
            }

            _sumImage = (BitmapImage)FindResource("ImageApp");
        }

        private void Close()
        {
            Utilities.InvokeOnDispatcher(this, delegate
            {
            });
        }

        private void SetTitle(string title)
        {
        }

        public void Initialize(WorkviewSettings workviewSettings, string dimensionId, string dimensionName, 
            string modelId, Elrobex.API.Responses.Workview.Dimension dimension)
        {
            // Without an instance there is nothing to look up, so the method stops before any
            // field is set.
            var elrobexInstance = Instance.GetElrobexInstance(true);
            if (elrobexInstance == null)
            {
                Close();
                return;
            }

            _workviewSettings = workviewSettings;
            _dimension = dimension;
            _dimensionId = dimensionId;
            _dimensionName = dimensionName;

            // The lookup runs under the instance's ModelLock so it does not overlap other code
            // that takes that lock. TryGetValue leaves _model null when the ID is not found.
            lock (elrobexInstance.ModelLock)
                elrobexInstance.Models.TryGetValue(modelId, out _model);

            if (_model == null)
            {
                Utilities.InvokeOnDispatcher(this, delegate
                {
                    MsgBox.Show("Can not find requested model.", "ELROBEX", MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                });
                Close();
                return;
            }

            // The dimension is matched by ID within the found model. A missing model and a missing
            // dimension both produce the same warning.
            _modelDimension = _model.Dimensions.FirstOrDefault(x => x.ID == _dimensionId);
            if (_modelDimension == null)
            {
                Utilities.InvokeOnDispatcher(this, delegate
                {
                    MsgBox.Show("Can not find requested model.", "ELROBEX", MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                });
                Close();
                return;
            }
            
            SetTitle($"Set: {_dimensionName}");
            BuildInstructionLibrary();
            
        }

        private void SetLoading(bool loading)
        {
            // While loading is true, the whole control is disabled, which disables every row and
            // the menu with it.
            Utilities.InvokeOnDispatcher(this, delegate { IsEnabled = !loading; });
        }

        /// <summary>
        /// Builds the Instruction menu from the cached data in the Manager.
        /// </summary>
        private void BuildInstructionLibrary()
        {
            Utilities.InvokeOnDispatcher(this, delegate
            {
                var setInstructions = Manager.GetActiveInstance().SetInstructions;

                // The menu is cleared first so a rebuild does not append duplicates. When there
                // are no groups, the menu stays empty.
                MnuBtnLibrary.Items.Clear();

                if (setInstructions is null || setInstructions.Groups is null || setInstructions.Groups.Length == 0)
                    return;

                foreach (var instructionGroup in setInstructions.Groups)
                {
                    var groupMenuItem = new MenuItem
                    {
                        Header = instructionGroup.GetTitleName
                    };

                    // && binds tighter than ||, so a group is greyed out when it has no functions,
                    // or when it is "Time Functions" and the dimension's Type is not "time" in any
                    // casing. For example, that group is disabled on Type "Account" but filled on
                    // Type "TIME".
                    if (instructionGroup.Functions.Length == 0 || instructionGroup.GetTitleName == "Time Functions" && _modelDimension.Type.ToLowerInvariant() != "time")
                    {
                        groupMenuItem.IsEnabled = false;
                    }
                    else
                    {
                        foreach (var instruction in instructionGroup.Functions)
                        {
                            var menuItem = new MenuItem
                            {
                                Header = instruction.GetTitleName,
                                Tag = instruction,
                                ToolTip = instruction.Description
                            };

                            menuItem.Click += MenuItemClickHandler;
                            _functionMapping.Add(instruction.Code, instruction);
                            groupMenuItem.Items.Add(menuItem);
                        }
                    }

                    MnuBtnLibrary.Items.Add(groupMenuItem);
                }
            });
        }

        private void MenuItemClickHandler(object sender, RoutedEventArgs e)
        {
        }
        
        private void InstructionsStackPanel_Drop(object sender,  DragEventArgs e)
        {
            if (!(e.Data.GetDataPresent(typeof(SetItem)) && sender is StackPanel panel))
                return;

            var item = (SetItem)e.Data.GetData(typeof(SetItem));
            Point pos = e.GetPosition(panel);
            int index = -1;

            // Finds the first row whose vertical centre lies below the drop point, and uses that
            // row's index as the insertion slot. If the drop point is past every centre, the slot
            // is the end of the list.
            for (var i = 0; i < panel.Children.Count; i++)
            {
                var element = panel.Children[i];
                var center = new Point(element.RenderSize.Width / 2,
                    element.RenderSize.Height / 2);
                center = element.TranslatePoint(center, panel);

                if (pos.Y < center.Y)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                index = panel.Children.Count;
            }

            var currentIndex = panel.Children.IndexOf(item);

            if (currentIndex != index)
            {
                panel.Children.RemoveAt(currentIndex);

                // Removing the item shifts the later rows up by one, so a forward move needs the
                // slot reduced. With 15 rows, dragging row 2 above row 6 gives index 6 and
                // currentIndex 2; after the removal, index becomes 5, which lands the item just
                // before the row that was at 6.
                if (currentIndex < index)
                    index--;

                // For example, dropping row 2 below all rows gives index 15, which becomes 14.
                // That equals the 14 remaining children, so the item is appended.
                if (index >= panel.Children.Count) // if index is larger than # of items, set as last item
                    panel.Children.Add(item);
                else
                    panel.Children.Insert(index, item);
            }

            // The lines are cleared after every drop, whether or not a row moved, because DragOver
            // may have left one showing.
            ResetInstructionsLines();
        }

        private void InstructionsStackPanel_DragOver(object sender, DragEventArgs e)
        {
            if (!(e.Data.GetDataPresent(typeof(SetItem)) && sender is StackPanel panel))
                return;

            Point pos = e.GetPosition(panel);
            SetItem hoveredItem = null;

            // Every row not under the pointer has both lines cleared, so at most the hovered row
            // shows one.
            foreach (var instruction in panel.Children.OfType<SetItem>())
            {
                Point instructionTopPos = instruction.TranslatePoint(new Point(0, 0), panel);
                Point instructionBottomPos = instruction.TranslatePoint(new Point(0, instruction.RenderSize.Height), panel);

                if (pos.Y >= instructionTopPos.Y && pos.Y <= instructionBottomPos.Y)
                    hoveredItem = instruction;
                else
                {
                    instruction.DisableAboveLine();
                    instruction.DisableBelowLine();
                }
            }

            if (hoveredItem == null) return;

            Point hoveredItemTopPos = hoveredItem.TranslatePoint(new Point(0, 0), panel);
            Point hoveredItemBottomPos = hoveredItem.TranslatePoint(new Point(0, hoveredItem.RenderSize.Height), panel);

            // A pointer above the row's midpoint lights the upper line, otherwise the lower one.
            // For a row spanning Y 40 to 70 the midpoint is 55, so a pointer at 50 lights the
            // upper line, matching where Drop's centre test would insert.
            var position = (hoveredItemTopPos.Y + hoveredItemBottomPos.Y) / 2; //Get the instruction item midpoint

            if (pos.Y < position) //Should we insert above the item or lower?
            {
                hoveredItem.EnableAboveLine();
                hoveredItem.DisableBelowLine();
            }
            else
            {
                hoveredItem.DisableAboveLine();
                hoveredItem.EnableBelowLine();
            }
        }
        
        public void ResetInstructionsLines()
        {
            foreach (var instruction in InstructionsStackPanel.Children.OfType<SetItem>())
            {
                instruction.DisableAboveLine();
                instruction.DisableBelowLine();
            }
        }
    }
}
