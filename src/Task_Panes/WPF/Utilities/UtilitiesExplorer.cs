/*
 * View model for one node of an explorer tree view, holding its display name, tag, icon, metadata
 * and child nodes. Only IsExpanded raises PropertyChanged, so bindings follow expansion changes,
 * while the other properties are not refreshed in the view if reassigned later.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace DrateTra.Task_Panes.WPF.Utilities
{
    // Class to represent each item in the TreeView
    public class ExplorerTreeViewItemViewModel : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string Tag { get; set; }
        public List<ExplorerTreeViewItemViewModel> Children { get; set; } = new List<ExplorerTreeViewItemViewModel>();
        public BitmapImage Icon { get; set; }
        public IMetadata Metadata { get; set; }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Raising only on a real change avoids redundant notifications.
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
