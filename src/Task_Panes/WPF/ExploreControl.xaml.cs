/*
 * Builds a tree of applications and models from the active instance's home collaborator JSON and
 * binds it to the tree view. The tree is rebuilt on each activation. Right-click and double-click
 * on nodes open workviews in one of three modes, or open a dimension form. TreeItems is the list
 * the tree displays; LoadInstance detaches it from ItemsSource, refills it, then reattaches it.
 * Opening a workview creates it, runs it as a server job and polls that job every second until it
 * finishes. It then processes the response into a worksheet. The pane's IsEnabled is switched off
 * during cell edits and workview requests and back on afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DrateTra.Forms;
using DrateTra.Task_Panes.WPF.Utilities;
using DrateTra.Utility;
using DrateTra.Workviews;
using Newtonsoft.Json.Linq;

namespace DrateTra.Task_Panes.WPF
{
    /// <summary>
    /// Interaction logic for ExploreControl.xaml
    /// </summary>
    public partial class ExploreControl
    {
        /// <summary>
        /// A plain List gives the tree view no change notifications, so LoadInstance refreshes the
        /// display by setting ItemsSource to null and then back to this same instance.
        /// </summary>
        public List<ExplorerTreeViewItemViewModel> TreeItems { get; set; } = new List<ExplorerTreeViewItemViewModel>();
        public ExploreControl()
        {
            InitializeComponent();
            // Using the control itself as DataContext lets XAML bindings resolve against its own
            // properties.
            DataContext = this;
            // The tree keeps this exact list instance; LoadInstance clears and refills it in place
            // rather than replacing it.
            ExploreTreeView.ItemsSource = TreeItems;
        }

        /// <summary>
        /// Re-enables the pane through the dispatcher, so callers on any thread can use it; it
        /// pairs with BeforeCellEdit.
        /// </summary>
        internal void AfterCellEdit()
        {
            Utilities.Utilities.InvokeOnDispatcher(this, () => { IsEnabled = true; });
        }

        /// <summary>
        /// Disables the whole pane so no tree node can be opened while a cell edit is in progress.
        /// </summary>
        internal void BeforeCellEdit()
        {
            Utilities.Utilities.InvokeOnDispatcher(this, () => { IsEnabled = false; });
        }

        /// <summary>
        /// Every activation rebuilds the tree from scratch; nothing from an earlier load is kept.
        /// </summary>
        internal void OnActivated()
        {
            LoadInstance();
        }

        internal void OnLoad()
        {
        }

        /// <summary>
        /// The whole rebuild runs on the dispatcher thread. It ends with an empty tree when there
        /// is no authenticated instance or no home collaborator. A "Models" folder is added only
        /// for modellers or analysts, and an "Applications" folder is added for every user who gets
        /// past those checks.
        /// </summary>
        private void LoadInstance()
        {
            Utilities.Utilities.InvokeOnDispatcher(this, () =>
            {
                // disconnect from ItemsSource to make sure we don't crash
                ExploreTreeView.ItemsSource = null;
                // wipe our cache also
                TreeItems.Clear();
                // Both early exits reattach ItemsSource, so the tree shows the now-empty list
                // instead of staying disconnected.
                var instance = Manager.GetActiveInstance();
                if (instance == null || !instance.IsAuthed)
                {
                    //no need to waste cycles
                    ExploreTreeView.ItemsSource = TreeItems;
                    return;
                }

                var role = instance.Role;
                var collabHome = instance.GetHomeCollaborator();

                if (collabHome == null)
                {
                    ExploreTreeView.ItemsSource = TreeItems;
                    return;
                }

                // Maps a workview id to the id of the first application that lists it. For
                // example, if workview "w1" appears under applications "a1" and then "a2", it maps
                // to "a1".
                var workviewToAppMap = new Dictionary<string, string>();

                JArray propApps;

                // A missing or non-array "activities" value becomes an empty array, so the loops
                // over applications below simply run zero times.
                if (collabHome.TryGetValue("activities", out var appsToken) && appsToken is JArray arr)
                    propApps = arr;
                else
                    propApps = new JArray();


                // This branch only fills workviewToAppMap and builds the "Models" folder. The
                // "Applications" folder below is built whatever the role.
                if (instance.IsModellerOrAnalyst)
                {
                    foreach (var token in propApps)
                    {
                        if (!(token is JObject obj))
                            continue; // Skip non-object tokens
                        if (!obj.TryGetValue("name", out var nameToken))
                            continue; // Skip if "name" property doesn't exist
                        // appId is null when the application object has no "id"; that null is then
                        // stored as the mapped value.
                        var appId = obj["id"]?.ToString();

                        if (obj.TryGetValue("workviews", out var workviewsToken) &&
                            workviewsToken is JArray workviewsArray)
                        {
                            foreach (var workviewToken in workviewsArray)
                            {
                                if (!(workviewToken is JObject workviewObj)) continue;
                                if (!workviewObj.TryGetValue("name", out var wvNameToken)) continue;

                                var wvId = workviewObj["id"]?.ToString();

                                // The ContainsKey check keeps the first application seen for a
                                // workview; later applications listing the same id are ignored.
                                if (!workviewToAppMap.ContainsKey(wvId))
                                    workviewToAppMap[wvId] = appId;
                            }
                        }
                    }

                    // The top-level folder starts expanded, so each model folder is visible
                    // straight away.
                    var folderModels = new ExplorerTreeViewItemViewModel()
                    {
                        Name = "Models",
                        Icon = (BitmapImage)FindResource("ImageApp"),
                        IsExpanded = true
                    };

                    // Get the "models" array from the collaborator object
                    var modelsArray = (JArray)collabHome["models"];
                    // When "models" is absent the indexer yields null, and an empty "Models"
                    // folder is still added below.
                    if (modelsArray != null)
                    {
                        // Maps a model id to the name of the model's first activity that has a
                        // "name". Unlike workviewToAppMap, which stores application ids, this map
                        // stores names.
                        var modelToAppMap = new Dictionary<string, string>();
                        foreach (var model in modelsArray)
                        {
                            // Make sure "model" is a JObject.
                            if (!(model is JObject modelObj)) return;
                            // Extract the model's id and name.
                            var modelId = modelObj["id"].ToString();

                            // Skipping ids already mapped keeps the first entry and prevents
                            // Dictionary.Add below from throwing on a duplicate model id.
                            if (modelToAppMap.ContainsKey(modelId))
                                continue;

                            if (modelObj.TryGetValue("activities", out var modelAppsToken) &&
                                modelAppsToken is JArray modelAppsJArray)
                                foreach (var modelAppItem in modelAppsJArray)
                                {
                                    if (!(modelAppItem is JObject modelAppObj)) continue;
                                    if (!modelAppObj.TryGetValue("name", out var modelAppNameToken)) continue;

                                    var appName = (string)modelAppNameToken;

                                    modelToAppMap.Add(modelId, appName);
                                    // Only the first named activity counts, so the inner loop
                                    // stops once a model has its entry.
                                    break;
                                }
                        }

                        // This second pass builds the folders, and by now modelToAppMap is
                        // complete for every model. Each sub-folder is created only when its array
                        // exists; an existing but empty array still produces an empty sub-folder.
                        foreach (var model in modelsArray)
                        {
                            // Make sure "model" is a JObject.
                            if (!(model is JObject modelObj)) return;
                            // Extract the model's id and name.
                            var modelId = modelObj["id"].ToString();
                            var modelName = modelObj["name"].ToString();

                            var folder = new ExplorerTreeViewItemViewModel()
                            {
                                Name = modelName,
                                Icon = (BitmapImage)FindResource("ImageApp")
                            };

                            if (modelObj.TryGetValue("workviews", out var workviewsToken) &&
                                workviewsToken is JArray workviewsArray)
                            {
                                var subFolder = new ExplorerTreeViewItemViewModel()
                                {
                                    Name = "Workviews",
                                    Icon = (BitmapImage)FindResource("ImageTable")
                                };
                                foreach (var workviewToken in workviewsArray)
                                {
                                    if (!(workviewToken is JObject workviewObj)) continue;
                                    if (!workviewObj.TryGetValue("id", out var idToken)) continue;

                                    var id = (string)idToken;
                                    // An empty id is skipped because the id is both the lookup key
                                    // here and the WorkviewId the node passes on when opened.
                                    if (string.IsNullOrEmpty(id))
                                    {
                                        //not sure how that would happen but lets be sure:
                                        continue;
                                    }

                                    // The application is resolved in two steps: first by workview
                                    // id from the application list, then by the model's first
                                    // activity name. For example, workview "w7" listed under no
                                    // application, in model "m1" whose first activity is named
                                    // "Sales", gets AppName "Sales".
                                    var appName = workviewToAppMap.TryGetValue(id, out var foundAppName)
                                        ? foundAppName
                                        : "";
                                    // A missed TryGetValue sets appName to null through the out
                                    // parameter, so the assignment restores an empty string. Live
                                    // and formula opens later reject that empty string.
                                    if (string.IsNullOrEmpty(appName) &&
                                        !modelToAppMap.TryGetValue(modelId, out appName))
                                        appName = "";

                                    // Attaching WorkviewMetadata is what makes the node openable
                                    // by the right-click menu and by double-click; nodes without
                                    // metadata get no menu entries.
                                    subFolder.Children.Add(new ExplorerTreeViewItemViewModel()
                                    {
                                        Name = workviewObj["name"]?.ToString(),
                                        Icon = (BitmapImage)FindResource("ImageTable"),
                                        Metadata = new WorkviewMetadata()
                                        {
                                            WorkviewName = workviewObj["name"]?.ToString(),
                                            WorkviewId = id,
                                            ModelId = modelObj["id"]?.ToString(),
                                            AppName = appName,
                                            CubeId = workviewObj["cube"]?.ToString(),
                                            Id = id
                                        }
                                    });
                                }

                                folder.Children.Add(subFolder);
                            }

                            // Each cube becomes a node with its dimensions as children. Those
                            // dimension nodes carry DimensionMetadata, so they offer "Explore
                            // Dimension".
                            if (modelObj.TryGetValue("cubes", out var modelCubesToken) &&
                                modelCubesToken is JArray cubesArray)
                            {
                                var subFolder = new ExplorerTreeViewItemViewModel()
                                {
                                    Name = "Cubes",
                                    Icon = (BitmapImage)FindResource("ImageCubes")
                                };
                                foreach (var cubeToken in cubesArray)
                                {
                                    if (!(cubeToken is JObject cubeObj)) continue;
                                    if (!cubeObj.TryGetValue("name", out var nameToken)) continue;
                                    var cubeName = (string)nameToken;

                                    var cubeItem = new ExplorerTreeViewItemViewModel()
                                    {
                                        Name = cubeName,
                                        Icon = (BitmapImage)FindResource("ImageCube")
                                    };

                                    // A cube without a "dimensions" array still appears, just with
                                    // no children.
                                    if (cubeObj.TryGetValue("dimensions", out var dimToken) &&
                                        dimToken is JArray dimArray)
                                        foreach (var dimItem in dimArray)
                                        {
                                            if (!(dimItem is JObject dimObj)) continue;
                                            if (!dimObj.TryGetValue("name", out var dimNameToken)) continue;
                                            var dimName = (string)dimNameToken;
                                            var dimID = (string)dimObj.GetValue("id");

                                            var dimItemVM = new ExplorerTreeViewItemViewModel()
                                            {
                                                Name = dimName,
                                                Icon = (BitmapImage)FindResource("ImageDimension"),
                                                Metadata = new DimensionMetadata()
                                                {
                                                    DimensionName = dimName,
                                                    DimensionId = dimID,
                                                    ModelId = modelId
                                                }
                                            };
                                            cubeItem.Children.Add(dimItemVM);
                                        }

                                    subFolder.Children.Add(cubeItem);
                                }

                                folder.Children.Add(subFolder);
                            }

                            // Model-level dimensions get the same DimensionMetadata shape as cube
                            // dimensions, so both open the same dimension form.
                            if (modelObj.TryGetValue("dimensions", out var modelDimsToken) &&
                                modelDimsToken is JArray modelDimsArray)
                            {
                                var subFolder = new ExplorerTreeViewItemViewModel()
                                {
                                    Name = "Dimensions",
                                    Icon = (BitmapImage)FindResource("ImageDimension")
                                };

                                foreach (var dimToken in modelDimsArray)
                                {
                                    if (!(dimToken is JObject dimObj)) continue;
                                    if (!dimObj.TryGetValue("name", out var dimNameToken)) continue;
                                    var dimName = (string)dimNameToken;
                                    var dimID = (string)dimObj.GetValue("id");

                                    subFolder.Children.Add(new ExplorerTreeViewItemViewModel()
                                    {
                                        Name = dimName,
                                        Icon = (BitmapImage)FindResource("ImageDimension"),
                                        Metadata = new DimensionMetadata()
                                        {
                                            DimensionName = dimName,
                                            DimensionId = dimID,
                                            ModelId = modelId
                                        }
                                    });
                                }

                                folder.Children.Add(subFolder);
                            }

                            // Variable nodes carry no Metadata, so they are display-only and show
                            // no context menu.
                            if (modelObj.TryGetValue("variables", out var modelVarsToken) &&
                                modelVarsToken is JArray modelVarsArray)
                            {
                                var subFolder = new ExplorerTreeViewItemViewModel()
                                {
                                    Name = "Variables",
                                    Icon = (BitmapImage)FindResource("ImageFormula")
                                };

                                foreach (var varToken in modelVarsArray)
                                {
                                    if (!(varToken is JObject varObj)) continue;
                                    // Entries need both "key" and "value"; an entry with either
                                    // one missing is skipped.
                                    if (!varObj.TryGetValue("key", out var keyToken) ||
                                        !varObj.TryGetValue("value", out var valueToken)) continue;
                                    var varKey = (string)keyToken;
                                    var varVal = (string)valueToken;

                                    subFolder.Children.Add(new ExplorerTreeViewItemViewModel()
                                    {
                                        Name = varKey + ": " + (varVal.Length > 64 ? "<to large to display>" : varVal),
                                        Icon = (BitmapImage)FindResource("ImageFormula")
                                    });
                                }

                                folder.Children.Add(subFolder);
                            }

                            // A model folder is added even when it ends up with no sub-folders.
                            folderModels.Children.Add(folder);
                        }
                    }

                    TreeItems.Add(folderModels);
                }

                // Built for every user who passed the instance and collaborator checks, from the
                // same propApps array used for workviewToAppMap.
                var folderApps = new ExplorerTreeViewItemViewModel()
                {
                    Name = "Applications",
                    Icon = (BitmapImage)FindResource("ImageApp"),
                    IsExpanded = true
                };

                foreach (var token in propApps)
                {
                    if (!(token is JObject obj)) continue;
                    if (!obj.TryGetValue("name", out var nameToken)) continue;

                    var folder = new ExplorerTreeViewItemViewModel()
                    {
                        Name = (string)nameToken,
                        Icon = (BitmapImage)FindResource("ImageApp2"),
                        Children = new List<ExplorerTreeViewItemViewModel>()
                    };

                    // The model id comes from the application object, not from the workview, so
                    // every workview under one application shares it.
                    var modelId = (string)obj["modelid"];
                    var id = (string)obj["id"];

                    if (obj.TryGetValue("workviews", out var workviewsToken) && workviewsToken is JArray workviewsArray)
                    {
                        foreach (var item in workviewsArray)
                        {
                            if (!(item is JObject workviewObj)) continue;
                            if (!workviewObj.TryGetValue("name", out var wvNameToken)) continue;

                            var workviewId = (string)workviewObj["id"];
                            // This branch rejects whitespace-only ids as well, which the models
                            // branch, using IsNullOrEmpty, does not.
                            if (string.IsNullOrWhiteSpace(workviewId))
                            {
                                //not sure how that would happen but lets be sure:
                                continue;
                            }

                            // Here AppName is set to the application's id rather than to a name,
                            // and the open logic checks it only for being empty or "null".
                            folder.Children.Add(new ExplorerTreeViewItemViewModel()
                            {
                                Name = (string)wvNameToken,
                                Icon = (BitmapImage)FindResource("ImageTable"),
                                Metadata = new WorkviewMetadata()
                                {
                                    WorkviewName = (string)wvNameToken,
                                    WorkviewId = workviewId,
                                    ModelId = modelId,
                                    AppName = id,
                                    CubeId = workviewObj["cube"]?.ToString(),
                                    Id = workviewId
                                }
                            });
                        }
                    }

                    folderApps.Children.Add(folder);
                }

                TreeItems.Add(folderApps);

                // reconnect us!
                ExploreTreeView.ItemsSource = TreeItems;
            });
        }

        /// <summary>
        /// Finds the TreeViewItem under the pointer and selects it, so the right-clicked node
        /// becomes the selection. It then builds a fresh context menu from the node's metadata
        /// type. A view model with neither metadata type leaves the item's existing ContextMenu
        /// untouched; only a DataContext that is not an ExplorerTreeViewItemViewModel clears it.
        /// </summary>
        private void ExploreTreeView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (treeViewItem == null) return;
            treeViewItem.IsSelected = true;

            if (treeViewItem.DataContext is ExplorerTreeViewItemViewModel explorerItem)
            {
                // Check for Workview metadata:
                if (explorerItem.Metadata is WorkviewMetadata workviewMeta)
                {
                    ContextMenu menu = new ContextMenu();

                    MenuItem menuItemLive = new MenuItem { Header = "Open as Workview" };
                    menuItemLive.Click += OpenMenuItem_Click;
                    // The Tag carries both the open mode and the metadata, and OpenMenuItem_Click
                    // unpacks them by type. The three items differ only in the mode.
                    menuItemLive.Tag = new Tuple<Workview.OpenMode, WorkviewMetadata>(Workview.OpenMode.Live, workviewMeta);
                    menu.Items.Add(menuItemLive);
                    
                    MenuItem menuItemFormula = new MenuItem { Header = "Open with Formulas" };
                    menuItemFormula.Click += OpenMenuItem_Click;
                    menuItemFormula.Tag = new Tuple<Workview.OpenMode, WorkviewMetadata>(Workview.OpenMode.Formulas, workviewMeta);
                    menu.Items.Add(menuItemFormula);

                    MenuItem menuItemStatic = new MenuItem { Header = "Open with Values only" };
                    menuItemStatic.Click += OpenMenuItem_Click;
                    menuItemStatic.Tag = new Tuple<Workview.OpenMode, WorkviewMetadata>(Workview.OpenMode.Values, workviewMeta);
                    menu.Items.Add(menuItemStatic);

                    treeViewItem.ContextMenu = menu;
                }
                else if (explorerItem.Metadata is DimensionMetadata dimensionMeta)
                {
                    ContextMenu menu = new ContextMenu();

                    MenuItem menuItemLive = new MenuItem { Header = "Explore Dimension" };
                    menuItemLive.Click += OpenMenuItem_Click;
                    // A dimension item's Tag holds the bare DimensionMetadata, which is how
                    // OpenMenuItem_Click tells it apart from the workview tuples.
                    menuItemLive.Tag = dimensionMeta;
                    menu.Items.Add(menuItemLive);

                    treeViewItem.ContextMenu = menu;
                }
            }
            else
            {
                treeViewItem.ContextMenu = null;
            }

            // Marks the right-button press handled for every hit TreeViewItem, whichever branch
            // ran.
            e.Handled = true;
        }

        /// <summary>
        /// Dispatches on the Tag type. A workview tuple goes to OpenWorkview with its mode, and a
        /// DimensionMetadata opens a dimension form. Tags of any other type do nothing.
        /// </summary>
        private void OpenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem menuItem)
            {
                //Check if the tag is a workview metadata
                if (menuItem.Tag is Tuple<Workview.OpenMode, WorkviewMetadata> tuple)
                {
                    OpenWorkview(tuple.Item2, tuple.Item1);
                }
                else if (menuItem.Tag is DimensionMetadata dimensionData)
                {
                    var instance = Instance.GetElrobexInstance(false);
                    if (instance == null)
                        throw new Exception("Instance Null");

                    FormDimension frmDim =
                        new FormDimension(instance, dimensionData.ModelId, dimensionData.DimensionId,
                            dimensionData.DimensionName);
                    // The dimension form is shown modelessly, so the pane stays usable and several
                    // dimension forms can be open at once.
                    frmDim.Show();
                }
            }
        }
        /// <summary>
        /// Opening has these steps: check edit mode, check that live and formula modes have an
        /// application, then run the request behind a waiting form. That request logs in if needed,
        /// creates the workview, starts a job and polls it. On success it hides the explore pane
        /// and refreshes the add-in UI. The pane is disabled for the whole request and re-enabled
        /// in finally.
        /// </summary>
        private void OpenWorkview(WorkviewMetadata metadata, Workview.OpenMode mode)
        {
            {
                // When the edit-mode check returns true, nothing is opened.
                if (DrateTra.Utility.Utilities.CheckAndAlertEditMode()) return;

                // Only Values mode may open without an application. An empty AppName or the
                // literal text "null" blocks Live and Formulas with a warning.
                if (mode != Workview.OpenMode.Values && (string.IsNullOrEmpty(metadata.AppName) ||
                                                         metadata.AppName == "null"))
                {
                    TaskPaneExplorer.s_Form?.InvokeWhenRequired(form =>
                    {
                        MsgBox.Show("Unable to open live or formula workviews without an Application.",
                            "Requesting Workview", MessageBoxButton.OK, MessageBoxImage.Warning);
                    });
                    return;
                }


                // This source is shared with the waiting form and the polling loop; cancelling it
                // ends the loop with a TaskCanceledException.
                var cancelSource = new CancellationTokenSource();
                using (var frmWaiting =
                       FormAwait.Create("Requesting Workview (" + metadata.WorkviewName + ")", "Please Wait...",
                           cancelSource))
                {
                    frmWaiting.ShowAndAwaitTask(async () =>
                    {
                        // Declared outside the try so the cancellation handler can see whether a
                        // job had already been started.
                        string jobID = String.Empty;
                        try
                        {
                            Utilities.Utilities.InvokeOnDispatcher(this, () => IsEnabled = false);
                            var instance = Instance.GetElrobexInstance(false);
                            if (instance == null)
                                throw new Exception("Instance Null");
                            // The login check runs on the form's thread. Its exception message is
                            // what the general catch compares against to choose the login-failure
                            // message.
                            frmWaiting.InvokeWhenRequired(control =>
                            {
                                if (!instance.LoginIfRequired(false)) throw new Exception("Not Authenticated");
                            });
                            // ConfigureAwait(false) means the code after this await may not be on
                            // the UI thread. That is why every later UI update goes through
                            // InvokeWhenRequired or InvokeOnDispatcher.
                            var workview = await DrateTra.Workviews.Workview.Create(
                                metadata.ModelId,
                                metadata.WorkviewId,
                                metadata.WorkviewName,
                                metadata.AppName,
                                metadata.CubeId,
                                Guid.Empty,
                                frmWaiting,
                                mode).ConfigureAwait(false);

                            // A null workview skips execution entirely; only the finally block
                            // runs, re-enabling the pane without any message.
                            if (workview != null)
                            {
                                frmWaiting.SetText("Requesting Workview (" + metadata.WorkviewName + ")",
                                    "Executing Workview...");
                                // Starting the execution yields a job id. An empty id throws,
                                // which lands in the general catch and shows the retrieval error.
                                jobID = await workview.ExecuteExAsync(instance.WorkviewService).ConfigureAwait(false);
                                if (string.IsNullOrEmpty(jobID)) throw new Exception("JobID is null");
                                frmWaiting.SetText("Requesting Workview (" + metadata.WorkviewName + ")",
                                    "Waiting for Response...");
                                // Polls the job once per second with the flag set to false.
                                // "aborted" throws; "finished" processes the response on the form
                                // thread and returns; "started" shows progress. Any other status
                                // just waits for the next poll. Leaving the loop through
                                // cancellation throws TaskCanceledException, which the cancel
                                // handler below catches.
                                await Task.Run(async () =>
                                {
                                    while (!cancelSource.IsCancellationRequested)
                                    {
                                        var response =
                                            await Instance.ElrobexApi.Model.WorkviewExecuteReturnAsync(jobID, false,
                                                instance.WorkviewService).ConfigureAwait(false);
                                        // An unsuccessful response means the job id is no longer
                                        // known, and the request fails into the general catch.
                                        if (!response.Success) throw new Exception("Job does not exist");
                                        switch (response.Job.Status)
                                        {
                                            case "aborted":
                                                frmWaiting.SetText(
                                                    "Requesting Workview (" + workview.Name + ")", "Error Aborted...");
                                                throw new Exception("Aborted");
                                            case "finished":
                                            {
                                                frmWaiting.SetText(
                                                    "Requesting Workview (" + metadata.WorkviewName + ")",
                                                    "Creating Worksheet...");
                                                frmWaiting.InvokeWhenRequired(control =>
                                                {
                                                    // DoEvents pumps pending Windows Forms messages so
                                                    // the "Creating Worksheet..." text can paint before
                                                    // the response is processed.
                                                    System.Windows.Forms.Application.DoEvents();
                                                    workview.ProcessResponse(response);
                                                });

                                                return;
                                            }
                                            case "started":
                                            {
                                                // Progress is shown as processed cells over columns
                                                // times rows. For example, 20 columns by 50 rows
                                                // with 250 processed shows "250 / 1000 Loaded...".
                                                var totalCells =
                                                    response.Job.Columns * response.Job.Rows;
                                                frmWaiting.SetText(
                                                    "Requesting Workview (" + metadata.WorkviewName + ")",
                                                    $"{response.Job.Processed} / {totalCells} Loaded...");
                                                break;
                                            }
                                        }

                                        // The delay takes no token, so a cancellation is noticed
                                        // at the next loop check, up to about a second later.
                                        await Task.Delay(1000);
                                    }
                                    throw new TaskCanceledException();
                                }, cancelSource.Token).ConfigureAwait(false);

                                // Runs only after the polling task returned normally, that is on
                                // "finished". It hides the explore pane and refreshes the add-in
                                // UI according to whether the new worksheet is live.
                                frmWaiting.InvokeWhenRequired(form =>
                                {
                                    AddinModule.CurrentInstance.HideExplore();
                                    var isLive = Manager.WorksheetCheckForLive(workview.Worksheet);
                                    AddinModule.CurrentInstance.UpdateUserInterface(isLive);
                                });
                            }
                        }
                        catch (TaskCanceledException)
                        {
                            frmWaiting.SetText("Requesting Workview (" + metadata.WorkviewName + ")",
                                "Cancelling...");
                            // Only a started job is followed up: the same return call is repeated
                            // with the flag set to true. Before a job id exists, cancelling only
                            // changes the form text.
                            if (!string.IsNullOrEmpty(jobID))
                            {
                                var instance = Instance.GetElrobexInstance(false);
                                var response =
                                    await Instance.ElrobexApi.Model.WorkviewExecuteReturnAsync(jobID, true,
                                        instance.WorkviewService).ConfigureAwait(false);
                            }
                        }
                        catch (Exception ex)
                        {
                            frmWaiting.InvokeWhenRequired(form =>
                            {
                                // The case-insensitive match picks the login-failure message for
                                // the "Not Authenticated" exception; every other failure gets the
                                // generic retrieval error.
                                if (ex.Message.ToLower() == "not authenticated"
                                   )
                                {
                                    MsgBox.Show("Failed to authenticate with instance.",
                                        "ELROBEX Login Failed", MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
                                }
                                else
                                {
                                    MsgBox.Show("There was an issue trying to retrieve this workview.",
                                        "ELROBEX", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            });
                        }
                        finally
                        {
                            // Runs on success, cancellation and failure alike, so the pane does
                            // not stay disabled after a request.
                            Utilities.Utilities.InvokeOnDispatcher(this, () => IsEnabled = true);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Searches upward in the visual tree to find the nearest TreeViewItem.
        /// </summary>
        private TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            // Returns null when no ancestor is a TreeViewItem, for example a click on empty space
            // in the tree. Both mouse handlers cope with that null.
            while (source != null && !(source is TreeViewItem))
            {
                source = VisualTreeHelper.GetParent(source);
            }
            return source as TreeViewItem;
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Hides the explore pane on the form's thread; when s_Form or the add-in instance is
            // null, nothing happens.
            TaskPaneExplorer.s_Form?.InvokeWhenRequired(form =>
            {
                AddinModule.CurrentInstance?.HideExplore();
                //Close explore taskpane
            });
        }

        private void ExploreTreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            // Maps the saved default action to an open mode. For example, "values" gives Values,
            // while an empty or unknown setting falls back to Formulas.
            var openType = Properties.Settings.Default.DefaultWorkviewAction switch
            {
                "workview" => Workview.OpenMode.Live,
                "formulas" => Workview.OpenMode.Formulas,
                "values" => Workview.OpenMode.Values,
                _ => Workview.OpenMode.Formulas
            };

            // Search up the visual tree to find the ExplorerTreeViewItemViewModel attached to the TreeViewItem.
            if (treeViewItem?.DataContext is ExplorerTreeViewItemViewModel explorerItem &&
                explorerItem.Metadata is WorkviewMetadata workviewMeta)
            {
                // Only workview nodes react to a double-click; dimension, folder and variable
                // nodes are ignored, and the same edit-mode and application checks apply here as
                // for the menu.
                OpenWorkview(workviewMeta, openType);
            }

            // The double-click is marked handled whether or not a workview was opened.
            e.Handled = true;
        }
    }
}
