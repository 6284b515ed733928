/*
 * Lists the project's data sources in a WPF control and shows only those that have at least one
 * selected schema object. Initialize must run before RefreshDisplay, because it builds the
 * filtered view that both the list box and RefreshDisplay read. A check box on each source sets or
 * clears the selection of all its business objects and their operations. Expanders act as an
 * accordion, so opening one collapses the one opened before it.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;

using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.UI
{
    public sealed partial class DataOperationsForm2 : UserControl
    {
        private IProjectSettings projectSettings;
        private ICollectionView dataSourceView;
        Expander currentExpand = null;
        private string caption;

        public DataOperationsForm2()
        {
            this.InitializeComponent();
        }

        public void Initialize(IProjectSettings projectSettings)
        {
            this.projectSettings = projectSettings;

            // The view sits over the project's own list, and the filter below decides which of its
            // items appear.
            this.dataSourceView = new CollectionViewSource {Source = this.projectSettings.ListDataSources}.View;

            // Hides any item that is not an IDataSource and any source with no selected schema
            // object.
            this.dataSourceView.Filter = (item) =>
            {
                IDataSource dataSource = item as IDataSource;
                if (dataSource == null)
                {
                    return false;
                }
                foreach (SchemaObject dataSourceObject in dataSource.SchemaObjectCollection)
                {
                    if (dataSourceObject.Selected)
                    {
                        return true;
                    }
                }
                return false;
            };
            this.Caption = "Data Operations: " + projectSettings.ProjectName;
            this.DataSourcesListBox.DataContext = this;
            this.DataSourcesListBox.ItemsSource = this.dataSourceView;
        }

        public void RefreshDisplay()
        {
            // Walks the filtered view, so sources that are hidden start no generation.
            foreach (IDataSource dataSource in this.dataSourceView)
            {
                dataSource.GenerateBusinessObjectsAsync();
            }
        }

        private void SelectAllCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox) sender;
            // Relies on the check box Tag holding the data source for its row.
            IDataSource dataSource = (IDataSource) checkBox.Tag;
            bool isChecked = checkBox.IsChecked.Value;

            this.SelectXOAll(dataSource, isChecked);
        }

        /// <summary>
        /// Gives each business object's data object and every one of its operations the same flag.
        /// </summary>
        private void SelectXOAll(IDataSource dataSource, bool isChecked)
        {
            foreach (IBusinessObject bo in dataSource.BusinessObjectCollection)
            {
                bo.DataObject.Selected = isChecked;
                foreach (IDataObjectOperation dataObjectOperation in bo.DataObject.Operations)
                {
                    dataObjectOperation.Selected = isChecked;
                }
            }
        }

        public string Caption
        {
            get
            { 
                return this.caption;
            }
            set
            {
                this.caption = value;
            }
        }

        private void Expander_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
            // OriginalSource names the expander that actually raised the routed event.
            Expander cExp = (Expander)e.OriginalSource;

            // If A is open and B expands, A collapses and B becomes current.
            if (this.currentExpand != null && this.currentExpand.IsExpanded && this.currentExpand != cExp)
            {
                this.currentExpand.IsExpanded = false;
            }

            if (cExp.IsExpanded)
            {
                this.currentExpand = cExp;
            }
        }
    }
}
