/*
 * Keeps the user's default workview action in application settings and shows it as three radio
 * buttons: as workview, with formulas, or values only. Load maps the stored string to a checked
 * button. Save maps the checked button back to a string and persists the settings.
 */
using System;
using System.Windows.Controls;
using DrateTra.Properties;

namespace DrateTra.Forms.Settings
{
    public partial class WorkviewSettings
    {
        public WorkviewSettings()
        {
            InitializeComponent();
            // Load needs the radio buttons, which exist only after InitializeComponent has run.
            Load();
        }

        public void Load()
        {
            Dispatcher.Invoke(new System.Action(delegate
            {
                switch (Properties.Settings.Default.DefaultWorkviewAction)
                {
                    case "workview":
                        RbAsWorkview.IsChecked = true;
                        break;

                    case "formulas":
                        RbWithFormulas.IsChecked = true;
                        break;

                    case "values":
                        RbValuesOnly.IsChecked = true;
                        break;
                     
                     //Make it default to movable data.
                    default:
                        // An empty or unrecognised stored value falls through to here.
                        RbWithFormulas.IsChecked = true;
                        break;
                }
            }));
        }

        public void Save()
        {
            Dispatcher.Invoke(new System.Action(delegate
            {
                // IsChecked is a nullable bool, hence the comparison with true. If no button is
                // checked, the stored value stays as it was, but Save still runs.
                if (RbAsWorkview.IsChecked == true)
                    Properties.Settings.Default.DefaultWorkviewAction = "workview";

                else if (RbWithFormulas.IsChecked == true)
                    Properties.Settings.Default.DefaultWorkviewAction = "formulas";

                else if (RbValuesOnly.IsChecked == true)
                    Properties.Settings.Default.DefaultWorkviewAction = "values";

                Properties.Settings.Default.Save();
            }));
        }
    }
}
