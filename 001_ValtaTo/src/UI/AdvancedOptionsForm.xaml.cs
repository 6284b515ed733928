/*
 * Code-behind for a WPF panel that edits a project's advanced settings. Initialize stores the
 * project, binds the panel to its general settings and shows one editor for each linked Wcf, Mvc
 * or Microservice project that exists. Initialize must run before any checkbox changes, since the
 * handlers read the stored project. Three checkboxes form a chain: clearing interface definitions
 * clears repository pattern, which in turn clears the mirror box, re-enables the Wcf editor and
 * leaves the linked Wcf project's Generate flag as it was. The Add and Remove buttons edit the
 * project's list of escaped filenames.
 */
using ValtaTo.Common;
using ValtaTo.Interfaces;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValtaTo.UI
{
    /// <summary>
    /// Interaction logic for AdvancedOptionsForm.xaml
    /// </summary>
    public sealed partial class AdvancedOptionsForm : UserControl
    {
        #region private member variables
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
        /// <summary>
        /// Set by Initialize and read by every handler and button below.
        /// </summary>
        private IProjectSettings _project;
        /// <summary>
        /// One dialog is reused by every Add click; AddBtn_Click changes its options for the picker
        /// and resets them afterwards.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog _fileDialog = new System.Windows.Forms.OpenFileDialog();
        #endregion private member variables

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedOptionsForm"/> class.
        /// </summary>
        public AdvancedOptionsForm()
        {
            InitializeComponent();
            // Checked and Unchecked share one handler, so each handler reads IsChecked to learn
            // the new state.
            GenerateInterfaceDefsCheckBox.Checked += GenerateInterfaceDefsChkBx_Checked;
            GenerateInterfaceDefsCheckBox.Unchecked += GenerateInterfaceDefsChkBx_Checked;
            GenerateRepositoryPatternCheckBox.Checked += GenerateRepositoryPatternChkBx_Checked;
            GenerateRepositoryPatternCheckBox.Unchecked += GenerateRepositoryPatternChkBx_Checked;
        }
        #endregion constructors

        #region private methods

        private void GenerateInterfaceDefsChkBx_Checked(object sender, RoutedEventArgs e)
        {
            // Interface definitions cannot be turned on while samples are generated.
            if (GenerateInterfaceDefsCheckBox.IsChecked == true && _project.GeneralSettings.GenerateSamples == true)
            {
                System.Windows.Forms.MessageBox.Show("Configuration not available. Please de-select the 'Generate samples' setting in the General Settings form before selecting this option. If you have any linked sample WPF/Win Forms/Asp.net projects, they may become incompatible and may no longer build.", "Configuration not available", System.Windows.Forms.MessageBoxButtons.OK);
                // Clearing the box raises Unchecked, so this handler runs again and takes the path
                // below with false, which also clears the repository pattern box.
                GenerateInterfaceDefsCheckBox.IsChecked = false;
                return;
            }

            // Turning this off clears the repository pattern box; turning it on keeps that box as
            // it was.
            SetOverWriteBoilerplateCode(GenerateInterfaceDefsCheckBox.IsChecked == true);
        }

        private void GenerateRepositoryPatternChkBx_Checked(object sender, RoutedEventArgs e)
        {
            SetGenerateData(GenerateRepositoryPatternCheckBox.IsChecked == true);
            // With the repository pattern on, the Wcf editor is disabled and the linked Wcf
            // project is set not to generate; turning it off re-enables the editor but does not
            // set Generate back to true.
            WcfProject.IsEnabled = (GenerateRepositoryPatternCheckBox.IsChecked != true);

            var projWcfIntf = _project.GeneralSettings.LinkedProject(LinkedProjectType.Wcf);
            if (projWcfIntf != null)
            {
                projWcfIntf.Generate = (projWcfIntf.Generate && GenerateRepositoryPatternCheckBox.IsChecked != true);
            }
        }

        /// <summary>
        /// Shows the editor for the given type and lifts its suspension; any other type does
        /// nothing.
        /// </summary>
        private void LinkedProjectType_OnChanged(LinkedProjectType projtype)
        {
            if (projtype == LinkedProjectType.Mvc)
            {
                LinkedProjectsPanel.Children.Add(MvcProject);
                MvcProject.Suspended = false;
            }
            else if (projtype == LinkedProjectType.Wcf)
            {
                LinkedProjectsPanel.Children.Add(WcfProject);
                WcfProject.Suspended = false;
            }
            else if (projtype == LinkedProjectType.Microservice)
            {
                LinkedProjectsPanel.Children.Add(MicroserviceProject);
                MicroserviceProject.Suspended = false;
            }
        }

        /// <summary>
        /// Suspends all three editors and empties the panel, so only the linked projects found by
        /// Initialize are shown again.
        /// </summary>
        private void ResetLinkedProjects()
        {
            WcfProject.Suspended = true;
            MvcProject.Suspended = true;
            MicroserviceProject.Suspended = true;
            LinkedProjectsPanel.Children.Clear();
        }
        #endregion private methods

        #region public methods

        /// <summary>
        /// Initializes the specified project.
        /// </summary>
        /// <param name="project">The project settings.</param>
        public void Initialize(IProjectSettings project)
        {
            _project = project;
            // Bindings in the XAML resolve against the general settings, not the project itself.
            DataContext = project.GeneralSettings;

            LicenseGatedGrid.IsEnabled = project.IsProfessionalLicense || project.IsTrialLicense;
            if (LicenseGatedGrid.IsEnabled)
            {
                TitleLabel.Content = "Project Settings: " + project.ProjectName + " - Advanced Options (Pro license only)";
            }
            else
            {
                TitleLabel.Content = "Project Settings: " + project.ProjectName + " - Advanced options (Pro license only)";
            }

            // Clearing first means a repeated Initialize does not add the same editor to the panel
            // twice.
            ResetLinkedProjects();

            // Editors are added in the order Wcf, Mvc, Microservice, which is their order in the
            // panel.
            var projWcf = _project.GeneralSettings.LinkedProject(LinkedProjectType.Wcf);
            if (projWcf != null)
            {
                WcfProject.Initialize("Wcf", _project.DefaultParentFolder, _project.GeneralSettings, projWcf);
                LinkedProjectType_OnChanged(LinkedProjectType.Wcf);
            }

            var projMvc = _project.GeneralSettings.LinkedProject(LinkedProjectType.Mvc);
            if (projMvc != null)
            {
                MvcProject.Initialize("RestApi/Mvc", _project.DefaultParentFolder, _project.GeneralSettings, projMvc);
                LinkedProjectType_OnChanged(LinkedProjectType.Mvc);
            }

            var microservice = _project.GeneralSettings.LinkedProject(LinkedProjectType.Microservice);
            if (microservice != null)
            {
                MicroserviceProject.Initialize("Microservice", _project.DefaultParentFolder, _project.GeneralSettings, microservice);
                LinkedProjectType_OnChanged(LinkedProjectType.Microservice);
            }
        }

        private void SetGenerateBasesOnOff(bool isOn)
        {
            GenerateInterfaceDefsCheckBox.IsEnabled = isOn;
            // When off, the box is disabled and cleared; when on, it is enabled and keeps its
            // state.
            GenerateInterfaceDefsCheckBox.IsChecked = (isOn && GenerateInterfaceDefsCheckBox.IsChecked == true);
        }

        private void SetGenerateData(bool isOn)
        {
            RepositoryPatternMirrorCheckBox.IsChecked = (isOn && RepositoryPatternMirrorCheckBox.IsChecked == true);
        }

        private void SetOverWriteBoilerplateCode(bool isOn)
        {
            GenerateRepositoryPatternCheckBox.IsChecked = (isOn && GenerateRepositoryPatternCheckBox.IsChecked == true);
        }


        #endregion public methods
        /// <summary>
        /// Lets the user pick files or a folder with a file dialog and adds each pick to the
        /// escaped filenames as a path relative to the project's parent folder.
        /// </summary>
        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            var folder = "";
            var emptyFolderName = "Folder Selection.";
            _fileDialog.Filter = "";
            _fileDialog.ValidateNames = false;
            _fileDialog.CheckFileExists = false;
            _fileDialog.CheckPathExists = true;
            _fileDialog.Multiselect = true;

            // Because name and existence checks are off, the user can open a folder and press OK
            // with this placeholder name; the returned path then ends with the placeholder.
            _fileDialog.FileName = emptyFolderName;
            var foundResult = false;

            try
            {
                // The dialog opens again until at least one returned path is an existing file or
                // folder, or the user cancels.
                while (!foundResult)
                {
                    if (_fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        foreach (string file in _fileDialog.FileNames)
                        {
                            // Folder pick: for example, "C:\Proj\Views\Folder Selection." becomes
                            // "C:\Proj\Views\", and that directory exists, so it is accepted.
                            if (file.Contains(emptyFolderName) && System.IO.Directory.Exists(file.Replace(emptyFolderName, "")))
                            {
                                folder = file.Replace(emptyFolderName, "");
                                foundResult = true;
                            }
                            else if (System.IO.File.Exists(file))
                            {
                                folder = file.Replace(emptyFolderName, "");
                                foundResult = true;
                            }

                            folder = FilePathUtilities.GetRootRelativePath(folder, _project.DefaultParentFolder);
                            // Only non-empty relative paths not already in the list, ignoring
                            // case, are added, and the project is saved after each one.
                            if (!string.IsNullOrEmpty(folder) && !_project.GeneralSettings.EscapedFilenames.Contains(folder, StringComparer.InvariantCultureIgnoreCase))
                            {
                                _project.GeneralSettings.EscapedFilenames.Add(folder);
                                _project.Save();
                            }
                            // Cleared so that a later path that matches neither test does not
                            // reuse this one.
                            folder = null;
                        }
                    }
                    else
                    {
                        foundResult = true;
                    }
                }
            }
            catch (Exception)
            { }

            // Sets the shared dialog back to the usual OpenFileDialog options.
            _fileDialog.ValidateNames = true;
            _fileDialog.CheckFileExists = true;
            _fileDialog.CheckPathExists = true;
            _fileDialog.Multiselect = false;
        }

        private void RemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only Yes removes anything; No and Cancel leave the list as it is.
            if (System.Windows.Forms.MessageBox.Show("Are you sure you want to remove the selected file(s) from the escaped file list?", "Confirmation", System.Windows.Forms.MessageBoxButtons.YesNoCancel) == System.Windows.Forms.DialogResult.Yes)
            {
                for (int i = 0; i < EscapedFilesListBox.SelectedItems.Count; i++)
                {
                    string item = (string)EscapedFilesListBox.SelectedItems[i];

                    for (int j = 0; j < _project.GeneralSettings.EscapedFilenames.Count; j++)
                    {
                        string curent = _project.GeneralSettings.EscapedFilenames[j];
                        // Names are compared in lower case, so the match ignores case.
                        if (item.ToLower() == curent.ToLower())
                        {
                            _project.GeneralSettings.EscapedFilenames.RemoveAt(j);
                            i--;
                        }
                    }
                }
            }
        }
    }
}
