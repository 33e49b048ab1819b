/*
 * Shows the elements of one dimension as a tree, with combo boxes to pick the hierarchy and the
 * alias used for element names. Initialize starts LoadHierarchies on a thread-pool task without
 * waiting. That method loads the dimension and its aliases, then the hierarchies, selects a
 * default hierarchy and finally calls LoadElements, which fetches a flat element list and builds
 * the tree. Awaits use ConfigureAwait(false), so later code may run off the UI thread, and every
 * WPF control access goes through InvokeOnDispatcher. Selection handlers are detached while the
 * combos are filled, so only user changes trigger a reload.
 */
using Elrobex.API.v1.Responses.DimensionRoutes;
using Element = Elrobex.API.v1.Responses.DimensionRoutes.Element;
using DrateTra.Utility;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DrateTra.Forms
{
    /// <summary>
    /// Interaction logic for DimensionControl.xaml
    /// </summary>
    public partial class DimensionControl : UserControl
    {
        private string _dimensionId;
        private string _modelId;
        private FormDimension _owner;

        private Hierarchy[] _hierarchies;
        private DimensionData _dimension;
        /// <summary>
        /// Ids sent with the element request; an empty alias Id stands for the No Alias entry.
        /// </summary>
        private string _selectedHierarchy = null;
        private string _selectedAlias = null;

        /// <summary>
        /// Items of the alias combo; after a load the first entry is the placeholder.
        /// </summary>
        private ObservableCollection<Alias> _aliasCollection = new ObservableCollection<Alias>();

        public DimensionControl()
        {
            InitializeComponent();
            aliasCombo.ItemsSource = _aliasCollection;
        }

        public void OnLoad()
        {

        }

        internal void Initialize(FormDimension formDimension, string modelId, string dimensionId)
        {
            _modelId = modelId;
            _dimensionId = dimensionId;
            _owner = formDimension;

            // Initialize returns at once, and failures are reported inside LoadHierarchies rather
            // than to the caller.
            Task.Run(async () => await LoadHierarchies(true)).ConfigureAwait(false);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            _owner.CloseClick();
        }

        private async Task LoadHierarchies(bool loadDimension = false)
        {
            try
            {
                DrateTra.Task_Panes.WPF.Utilities.Utilities.InvokeOnDispatcher(this, () => { this.IsEnabled = false; });

                if (loadDimension)
                {
                    // Detaching first keeps the list rebuild and default selection below from
                    // running AliasCombo_SelectionChanged and a duplicate element load.
                    DrateTra.Task_Panes.WPF.Utilities.Utilities.InvokeOnDispatcher(this, () => {
                        //Remove event before loading items.
                        aliasCombo.SelectionChanged -= AliasCombo_SelectionChanged;
                    });

                    _dimension = await Elrobex.API.v1.Requests.Models.DimensionRoutes.GetDimension(Instance.ElrobexApi, _modelId, _dimensionId, true).ConfigureAwait(false);

                    DrateTra.Task_Panes.WPF.Utilities.Utilities.InvokeOnDispatcher(this, () => {
                        _aliasCollection.Clear();
                        // Placeholder with an empty Id; LoadElements turns an empty Id into a null
                        // alias name, so no alias is requested.
                        _aliasCollection.Add(new Alias() { Id = "", Name = "No Alias" });
                        foreach (Alias alias in _dimension.Aliases)
                        {
                            _aliasCollection.Add(alias);
                        }
                        aliasCombo.DisplayMemberPath = "Name";

                        // The placeholder is first, so the initial alias Id is the empty string.
                        _selectedAlias = _aliasCollection.FirstOrDefault()?.Id;
                        aliasCombo.SelectedValue = _selectedAlias;

                        aliasCombo.SelectionChanged += AliasCombo_SelectionChanged;
                    });
                }
                // When loadDimension is false, this relies on an earlier call having loaded the
                // dimension.
                if (_dimension == null)
                    throw new Exception("Dimension could not be loaded");

                _hierarchies = await Elrobex.API.v1.Requests.Models.DimensionRoutes.GetHierarchies(Instance.ElrobexApi, _modelId, _dimensionId).ConfigureAwait(false);
                // Picks the first hierarchy named default in any letter case, or one with an empty
                // name; if none matches, the Id stays null.
                _selectedHierarchy = _hierarchies.FirstOrDefault(x => x.Name.ToLower() == "default" || string.IsNullOrEmpty(x.Name))?.Id;

                DrateTra.Task_Panes.WPF.Utilities.Utilities.InvokeOnDispatcher(this, () => {
                    // The handler is off while the source is swapped and the default applied, so
                    // LoadElements runs only once, explicitly, below.
                    hierarchyCombo.SelectionChanged -= HierarchyCombo_SelectionChanged;
                    hierarchyCombo.SelectedValue = null;
                    hierarchyCombo.ItemsSource = _hierarchies;
                    hierarchyCombo.SelectedValue = _selectedHierarchy;
                    hierarchyCombo.SelectionChanged += HierarchyCombo_SelectionChanged;
                });

                await LoadElements().ConfigureAwait(false);

                DrateTra.Task_Panes.WPF.Utilities.Utilities.InvokeOnDispatcher(this, () => { this.IsEnabled = true; });
            }
            catch (Exception ex)
            {
                // Logging and the dialog run on the owner form's thread, and the control is
                // re-enabled so a failure does not leave it disabled.
                _owner.InvokeWhenRequired(frm => {
                    Logging.GetDefaultInstance().Error("Dimension View", "LoadHierarchies", ex.Message);
                    MsgBox.Show("Failed to load dimension.", "MODLR For Excel", MessageBoxButton.OK, MessageBoxImage.Error);
                });
                DrateTra.Task_Panes.WPF.Utilities.Utilities.InvokeOnDispatcher(this, () => { this.IsEnabled = true; });
            }
        }

        private async void HierarchyCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 || hierarchyCombo.SelectedItem == null)
            {
                string newlySelectedHierarchyId = ((Hierarchy)e.AddedItems[0]).Id;

                // Reselecting the current hierarchy skips the server call.
                if (_selectedHierarchy != newlySelectedHierarchyId)
                {
                    _selectedHierarchy = newlySelectedHierarchyId;
                    // Set directly because the event arrives on the UI thread; after the
                    // ConfigureAwait(false) await the code may be elsewhere, hence the dispatcher
                    // call for re-enabling.
                    this.IsEnabled = false;
                    try
                    {
                        await LoadElements().ConfigureAwait(false);
                        DrateTra.Task_Panes.WPF.Utilities.Utilities.InvokeOnDispatcher(this, () => { this.IsEnabled = true; });
                    }
                    catch (Exception ex)
                    {
                        _owner.InvokeWhenRequired(frm => {
                            Logging.GetDefaultInstance().Error("Dimension View", "LoadElements", ex.Message);
                            MsgBox.Show("Failed to load elements.", "MODLR For Excel", MessageBoxButton.OK, MessageBoxImage.Error);
                        });
                        DrateTra.Task_Panes.WPF.Utilities.Utilities.InvokeOnDispatcher(this, () => { this.IsEnabled = true; });
                    }
                }
            }
        }

        private async void AliasCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 || aliasCombo.SelectedItem == null)
            {
                string newlySelectedAliasId = ((Alias)e.AddedItems[0]).Id;

                // Same flow as the hierarchy handler, applied to the alias.
                if (_selectedAlias != newlySelectedAliasId)
                {
                    _selectedAlias = newlySelectedAliasId;
                    this.IsEnabled = false;
                    try
                    {
                        await LoadElements().ConfigureAwait(false);
                        DrateTra.Task_Panes.WPF.Utilities.Utilities.InvokeOnDispatcher(this, () => { this.IsEnabled = true; });
                    }
                    catch (Exception ex)
                    {
                        _owner.InvokeWhenRequired(frm => {
                            Logging.GetDefaultInstance().Error("Dimension View", "LoadElements", ex.Message);
                            MsgBox.Show("Failed to load elements.", "MODLR For Excel", MessageBoxButton.OK, MessageBoxImage.Error);
                        });
                        DrateTra.Task_Panes.WPF.Utilities.Utilities.InvokeOnDispatcher(this, () => { this.IsEnabled = true; });
                    }
                }
            }
        }

        /// <summary>
        /// Called by the loader and both selection handlers; it has no catch, so request failures
        /// reach those callers' handlers.
        /// </summary>
        private async Task LoadElements()
        {
            Alias alias = _aliasCollection.FirstOrDefault(x => x.Id == _selectedAlias);
            // The alias is sent by Name, not Id; for example, No Alias has an empty Id and so
            // sends null.
            Element[] elements = await Elrobex.API.v1.Requests.Models.DimensionRoutes.GetElementsFlat(Instance.ElrobexApi, _modelId, _dimensionId, _selectedHierarchy, alias == null ? null : string.IsNullOrEmpty(alias.Id) ? null : alias.Name);

            // Only Depth, Name, Principal and Type are copied from each element, and every node
            // starts collapsed.
            var rawItems = elements.Select(x => new DrateTra.Forms.Set_Editor.ElementTree.RawDataItem()
            {
                Depth = x.Depth,
                Name = x.Name,
                Principal = x.Principal,
                Type = x.Type,
                IsExpanded = false
            }).ToList();

            DrateTra.Task_Panes.WPF.Utilities.Utilities.InvokeOnDispatcher(this, () => {
                // The whole tree is replaced on the UI thread each time elements load.
                elementTree.TreeData = DrateTra.Forms.Set_Editor.ElementTree.ElementTree.BuildTree(rawItems);
            });
        }
    }
}
