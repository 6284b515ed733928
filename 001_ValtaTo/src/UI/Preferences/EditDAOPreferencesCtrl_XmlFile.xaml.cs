using ValtaTo;
using ValtaTo.Common;
using ValtaTo.DataSources;
using ValtaTo.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace ValtaTo.UI.Preferences
{
    /// <summary>
    /// Interaction logic for EditDAOPreferencesCtrl_XmlFile.xaml
    /// </summary>
    public sealed partial class EditDAOPreferencesCtrl_XmlFile : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The dialog is kept as a field so its last folder is kept between clicks.
        /// </summary>
        FolderBrowserDialog folderDialog = new FolderBrowserDialog();
        private string _solutionLocation = "";

        public EditDAOPreferencesCtrl_XmlFile()
        {
            InitializeComponent();


            ClassOutputBrowseButton.Click += new System.Windows.RoutedEventHandler(classOutputFilePathTxtBx_DefaultButtonClick);
           
         }


        public void Initialize(IDataSource dataSourceController, string solutionLocation)
        {
            _solutionLocation = solutionLocation;
            if (string.IsNullOrEmpty(folderDialog.SelectedPath))
            {
                folderDialog.SelectedPath = solutionLocation;
            }
            // The cast throws InvalidCastException unless the controller is an
            // XmlFile_DataSourceController. This panel's bindings assume that type.
            DataContext = (XmlFile_DataSourceController)dataSourceController;
        }

        #region View Behavior

        //***************** Event Handling Code
  
        private void classOutputFilePathTxtBx_DefaultButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Starts from the text box's folder when it exists on disk, else from the last one.
            string directoryPath = Utilities.GetDirectory(OutputPathTextBox.Text);
            if (!string.IsNullOrEmpty(directoryPath))
            {
                folderDialog.SelectedPath = directoryPath;
            }

            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The text box is bound with UpdateSourceTrigger=PropertyChanged, so this also
                // sets DAOPreferences.ClassOutputFilePath. A cancelled dialog changes nothing.
                OutputPathTextBox.Text = FilePathUtilities.GetRootRelativePath(folderDialog.SelectedPath, _solutionLocation);
            }
        }

        #endregion
    }
}
