/*
 * Shows a project's data sources, limited to those whose connection succeeded. A header checkbox
 * per data source sets Selected on every schema object of that source. Initialize must be called
 * after construction to store the settings, set the caption and bind the list.
 */
using ValtaTo.DataSources;
using ValtaTo.Interfaces;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ValtaTo.UI
{
    /// <summary>
    /// Interaction logic for SchemaObjectsForm2.xaml
    /// </summary>
    public sealed partial class SchemaObjectsForm2
    {
        private IProjectSettings _projectSettings;
        private string _caption;

        public SchemaObjectsForm2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Empty handler; changing the selection has no effect here.
        /// </summary>
        private void dataSourceListGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        public void Initialize(IProjectSettings projectSettings)
        {
            this._projectSettings = projectSettings;
            
            // Create a filtered view of item sources that are connected
            var dataSources = new CollectionViewSource {Source = projectSettings.ListDataSources}.View;
            // Items that are not IDataSource are hidden, as are sources whose status is anything
            // other than Successful.
            dataSources.Filter = o =>
            {
                var src = o as IDataSource;
                return src != null && src.ConnectionStatus == Enums.ConnectionStatus.Successful;
            };

            this.Caption = "Schema Objects: " + projectSettings.ProjectName;
            // Binding expressions under the list box resolve against this window, for example to
            // reach Caption.
            this.DataSourceListBox.DataContext = this;
               
            this.DataSourceListBox.ItemsSource = dataSources;
        }

        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
            }
        }
        /// <summary>
        /// The checkbox's Tag must hold the IDataSource it controls. IsChecked.Value throws if the
        /// box is in the indeterminate (null) state.
        /// </summary>
        private void SelectAllCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Get the header checkbox
            CheckBox headerCheckbox = (CheckBox)sender;

            SelectAllSchemaObjects((IDataSource)headerCheckbox.Tag, headerCheckbox.IsChecked.Value);
        }

        /// <summary>
        /// Sets the same Selected value on every object in the source's SchemaObjectCollection.
        /// </summary>
        private void SelectAllSchemaObjects(IDataSource dataSource, bool isSelected)
        {
            foreach (ISchemaObject schemaObject in dataSource.SchemaObjectCollection)
            {
                schemaObject.Selected = isSelected;
            }
        }
    }
}
