/*
 * Code-behind for a WPF sub-form that edits a project's general settings and the configuration of
 * up to three linked projects (Wpf, Winf, Webf), each shown on its own tab. The constructor wires
 * every handler and hides the linked-project UI through Reset. Initialize must run before any
 * handler, because those handlers read _projectSettings and _solutionSettings; it binds the form,
 * fills empty defaults and shows the tab for each linked project. Check-box handlers recompute
 * which controls are enabled, and browse buttons reuse two shared WinForms dialogs, storing the
 * chosen path relative to the solution location.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;
using ValtaTo.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.UI
{
/// <summary>
/// Interaction logic for GeneralSettingsSubForm.xaml
/// </summary>
public sealed partial class GeneralSettingsSubForm
{
  #region fields

  private ISolutionSettings        _solutionSettings;
  private IProjectSettings         _projectSettings;
  /// <summary>
  /// One folder dialog is shared by the three output-folder buttons; each use saves and restores
  /// SelectedPath so one button's choice does not become another's starting point.
  /// </summary>
  private FolderBrowserDialog      _folderDiag     = new FolderBrowserDialog();
  /// <summary>
  /// One open-file dialog is shared by the six project-file and config-file buttons; each use
  /// clears FileName, sets its own Filter and restores InitialDirectory.
  /// </summary>
  private FileDialog               _fileDiag       = new OpenFileDialog();

  #endregion

  #region ctor

  public GeneralSettingsSubForm()
  {
    // Controls only exist after InitializeComponent, so the event wiring below has to follow it.
    InitializeComponent();

    wpfOutputFileButton.Click                                += GenerateWPFOutputFileTxtBx_DefaultButtonClick;
    winfOutputFileButton.Click                               += GenerateWINFOutputFileTxtBx_DefaultButtonClick;
    webfOutputFileButton.Click                               += GenerateWEBFOutputFileTxtBx_DefaultButtonClick;
    
    // Both Checked and Unchecked go to the same handler, so the enabled state follows the box in
    // both directions.
    wpfCheckBox.Checked                                      += GenerateWPFChkBx_CheckChanged;
    wpfCheckBox.Unchecked                                    += GenerateWPFChkBx_CheckChanged;
    wpfProjectFolderButton.Click                             += GenerateWPFProjectFolderTxtBx_DefaultButtonClick;
    wpfConfigFilePathButton.Click                            += GenerateWPFConfigFilePathTxtBx_DefaultButtonClick;

    winfCheckBox.Checked                                     += GenerateWINFChkBx_CheckChanged;
    winfCheckBox.Unchecked                                   += GenerateWINFChkBx_CheckChanged;
    winfProjectFolderButton.Click                            += GenerateWINFProjectFolderTxtBx_DefaultButtonClick;
    winfConfigFilePathButton.Click                           += GenerateWINFConfigFilePathTxtBx_DefaultButtonClick;

    webfCheckBox.Checked                                     += GenerateWEBFChkBx_CheckChanged;
    webfCheckBox.Unchecked                                   += GenerateWEBFChkBx_CheckChanged;
    webfProjectFolderButton.Click                            += GenerateWEBFProjectFolderTxtBx_DefaultButtonClick;
    webfConfigFilePathButton.Click                           += GenerateWEBFConfigFilePathTxtBx_DefaultButtonClick;
    
    generateSamplesCheckBox.Checked                          += GenerateSamplesChkBx_Checked;
    generateSamplesCheckBox.Unchecked                        += GenerateSamplesChkBx_Checked;
    
    modifyProjectCheckBox.Checked                            += ModifyProjectChkBx_Checked;
    modifyProjectCheckBox.Unchecked                          += ModifyProjectChkBx_Checked;

    modifyProjectConfigCheckBox.Checked                      += ModifyProjectConfigChkBx_Checked;
    modifyProjectConfigCheckBox.Unchecked                    += ModifyProjectConfigChkBx_Checked;

    // Everything stays hidden until Initialize reveals the tabs for the linked projects that
    // actually exist.
    Reset();

  }

  /// <summary>
  /// Re-evaluates all three tabs. SetXModifyState reads AutomaticallyModifyProjectConfigFiles from
  /// the settings, not this box, so the path controls change only once that setting holds the new
  /// value. Reading .Value assumes no linked check box is indeterminate, because .Value on a null
  /// bool? throws.
  /// </summary>
  private void ModifyProjectConfigChkBx_Checked(object sender, RoutedEventArgs e)
  {
    SetWebModifyState(webfCheckBox.IsChecked.Value);
    SetWinModifyState(winfCheckBox.IsChecked.Value);
    SetWpfModifyState(wpfCheckBox.IsChecked.Value);
  }

  /// <summary>
  /// Same re-evaluation as above, driven by the project-file option; the folder controls follow
  /// AutomaticallyModifyProjectFiles as read from the settings.
  /// </summary>
  private void ModifyProjectChkBx_Checked(object sender, RoutedEventArgs e)
  {
    SetWebModifyState(webfCheckBox.IsChecked.Value);
    SetWinModifyState(winfCheckBox.IsChecked.Value);
    SetWpfModifyState(wpfCheckBox.IsChecked.Value);
  }

  private void GenerateSamplesChkBx_Checked(object sender, RoutedEventArgs e)
  {
    var ovr = generateSamplesCheckBox.IsChecked;
    // A null (indeterminate) value counts as unchecked: GetValueOrDefault gives false, so nothing
    // happens.
    if (ovr.GetValueOrDefault() && ovr.HasValue)
    {
      // Samples cannot be combined with interface generation. Unchecking the box raises Unchecked,
      // which re-enters this handler with false and returns without action.
      if (_projectSettings.GeneralSettings.GenerateInterfaceDefinitions)
      {
        System.Windows.Forms.MessageBox.Show(@"Please de-select the 'Generate interface definitions' setting in the Advanced Options form before selecting this option", @"Configuration not available", MessageBoxButtons.OK);
        generateSamplesCheckBox.IsChecked = false;
      }
    }
  }

  private void GenerateWEBFChkBx_CheckChanged(object sender, RoutedEventArgs e)
  {
    var ovr = webfCheckBox.IsChecked;
    // A null IsChecked counts as false, which disables the tab's editable controls.
    SetWebModifyState(ovr.GetValueOrDefault() && ovr.HasValue);
  }

  private void GenerateWINFChkBx_CheckChanged(object sender, RoutedEventArgs e)
  {
    var ovr = winfCheckBox.IsChecked;
    SetWinModifyState(ovr.GetValueOrDefault() && ovr.HasValue);
  }

  private void GenerateWPFChkBx_CheckChanged(object sender, RoutedEventArgs e)
  {
    var ovr = wpfCheckBox.IsChecked;
    SetWpfModifyState(ovr.GetValueOrDefault() && ovr.HasValue);
  }

  /// <summary>
  /// The tab control is Collapsed, so it takes no layout space, while the sample box and tab items
  /// are Hidden; Initialize turns back on only the parts that apply.
  /// </summary>
  private void Reset()
  {
    generateSamplesCheckBox.Visibility  = Visibility.Hidden;
    configurationTabControl.Visibility  = Visibility.Collapsed;
    wpfTabItem.Visibility               = Visibility.Hidden;
    winfTabItem.Visibility              = Visibility.Hidden;
    webfTabItem.Visibility              = Visibility.Hidden;
  }

  /// <summary>
  /// The three blocks run in the order Wpf, Winf, Webf, and each one sets SelectedItem, so the last
  /// linked type present wins. For example, with Wpf and Webf linked, the Webf tab ends up
  /// selected.
  /// </summary>
  public void Initialize(ISolutionSettings solutionSettings, IProjectSettings projectSettings)
  {
    _solutionSettings  = solutionSettings;
    // The fields are assigned before DataContext, so any Checked or Unchecked handler raised by
    // the new bindings can already read _projectSettings.
    _projectSettings   = projectSettings;

    this.DataContext = _projectSettings;

    projectSettingsLabel.Content = @"Project Settings [" + _projectSettings.ProjectName + @"]";

    // Resetting first hides tabs left visible by an earlier Initialize call for a different
    // project.
    Reset();

    if (_projectSettings.GeneralSettings.HasLinkedProjectOfType(LinkedProjectType.Wpf))
    {
      generateSamplesCheckBox.Visibility = Visibility.Visible;
      configurationTabControl.Visibility = Visibility.Visible;
      wpfTabItem.Visibility              = Visibility.Visible;
      configurationTabControl .SelectedItem = wpfTabItem;

      // The Wpf entry is cast to LinkedProjectSettingsWpf, so it must be of that type or the cast
      // throws; the Winf and Webf blocks use the returned object directly.
      var proj = (LinkedProjectSettingsWpf)_projectSettings.GeneralSettings.LinkedProject(LinkedProjectType.Wpf);
      // Defaults are written into the settings object itself and only fill empty strings. The
      // config and project file paths derive from ProjectFolder after it is filled: with
      // SolutionLocation "C:\Sol", the folder becomes "C:\Sol\WpfApplication1" and the config
      // "C:\Sol\WpfApplication1\App.config".
      if (string.IsNullOrEmpty(proj.ProjectNamespace))
        proj.ProjectNamespace = @"WpfApplication1";
      if (string.IsNullOrEmpty(proj.ProjectFolder))
        proj.ProjectFolder    = _solutionSettings.SolutionLocation + @"\WpfApplication1";
      if (string.IsNullOrEmpty(proj.ProjectConfigFileName))
        proj.ProjectConfigFileName = proj.ProjectFolder + @"\App.config";
      if (string.IsNullOrEmpty(proj.ProjectFileName))
        proj.ProjectFileName = proj.ProjectFolder + @"\WpfApplication1.csproj";

      // The tab binds to the linked project's settings rather than to the form-wide
      // _projectSettings.
      wpfTabItem.DataContext = proj;

      // The initial enabled state comes from the stored Generate flag; later changes come from the
      // check-box handlers.
      SetWpfModifyState(proj.Generate);
    }
    if (_projectSettings.GeneralSettings.HasLinkedProjectOfType(LinkedProjectType.Winf))
    {
      generateSamplesCheckBox.Visibility = Visibility.Visible;
      configurationTabControl.Visibility = Visibility.Visible;
      winfTabItem.Visibility             = Visibility.Visible;
      configurationTabControl .SelectedItem = winfTabItem;
      // Same default-filling as the Wpf block, with WindowsFormsApplication1 names and an
      // App.config path.
      var proj = _projectSettings.GeneralSettings.LinkedProject(LinkedProjectType.Winf);
      if (string.IsNullOrEmpty(proj.ProjectNamespace))
        proj.ProjectNamespace = @"WindowsFormsApplication1";
      if (string.IsNullOrEmpty(proj.ProjectFolder))
        proj.ProjectFolder    = _solutionSettings.SolutionLocation + @"\WindowsFormsApplication1";
      if (string.IsNullOrEmpty(proj.ProjectConfigFileName))
        proj.ProjectConfigFileName = proj.ProjectFolder + @"\App.config";
      if (string.IsNullOrEmpty(proj.ProjectFileName))
        proj.ProjectFileName = proj.ProjectFolder + @"\WindowsFormsApplication1.csproj";

      winfTabItem.DataContext = proj;

      SetWinModifyState(proj.Generate);
    }
    if (_projectSettings.GeneralSettings.HasLinkedProjectOfType(LinkedProjectType.Webf))
    {
      generateSamplesCheckBox.Visibility = Visibility.Visible;
      configurationTabControl.Visibility = Visibility.Visible;
      webfTabItem.Visibility             = Visibility.Visible;
      configurationTabControl .SelectedItem = webfTabItem;
      // Same default-filling as the Wpf block, except the config defaults to Web.config instead of
      // App.config.
      var proj = _projectSettings.GeneralSettings.LinkedProject(LinkedProjectType.Webf);
      if (string.IsNullOrEmpty(proj.ProjectNamespace))
        proj.ProjectNamespace = @"WebApplication1";
      if (string.IsNullOrEmpty(proj.ProjectFolder))
        proj.ProjectFolder    = _solutionSettings.SolutionLocation + @"\WebApplication1";
      if (string.IsNullOrEmpty(proj.ProjectConfigFileName))
        proj.ProjectConfigFileName        = proj.ProjectFolder + @"\Web.config";
      if (string.IsNullOrEmpty(proj.ProjectFileName))
        proj.ProjectFileName              = proj.ProjectFolder     + @"\WebApplication1.csproj";

      webfTabItem.DataContext = proj;

      SetWebModifyState(proj.Generate);
    }
  }
  #endregion

  /// <summary>
  /// The modify flag alone gates the option, namespace and output controls. The project-folder
  /// controls also need AutomaticallyModifyProjectFiles, and the config-path controls need
  /// AutomaticallyModifyProjectConfigFiles. For example, modify true, files true, config false
  /// leaves the folder box and button enabled and the config box and button disabled.
  /// </summary>
  private void SetWpfModifyState(bool modify)
  {
    wpfOptionCheckBox                           .IsEnabled = modify;
    wpfNamespaceTextBox                         .IsEnabled = modify;
    wpfOutputFileTextBox                        .IsEnabled = modify;
    wpfOutputFileButton                         .IsEnabled = modify;
    wpfProjectFolderTextBox                     .IsEnabled = modify && _projectSettings.GeneralSettings.AutomaticallyModifyProjectFiles;
    wpfConfigFilePathTextBox                    .IsEnabled = modify && _projectSettings.GeneralSettings.AutomaticallyModifyProjectConfigFiles;
    wpfProjectFolderButton                      .IsEnabled = modify && _projectSettings.GeneralSettings.AutomaticallyModifyProjectFiles;
    wpfConfigFilePathButton                     .IsEnabled = modify && _projectSettings.GeneralSettings.AutomaticallyModifyProjectConfigFiles;
  }

  /// <summary>
  /// Same gating as the Wpf version, except there is no option check box on this tab.
  /// </summary>
  private void SetWinModifyState(bool modify)
  {
    winfNamespaceTextBox                        .IsEnabled = modify;
    winfOutputFileTextBox                       .IsEnabled = modify;
    winfOutputFileButton                        .IsEnabled = modify;
    winfProjectFolderTextBox                    .IsEnabled = modify && _projectSettings.GeneralSettings.AutomaticallyModifyProjectFiles;
    winfConfigFilePathTextBox                   .IsEnabled = modify && _projectSettings.GeneralSettings.AutomaticallyModifyProjectConfigFiles;
    winfProjectFolderButton                     .IsEnabled = modify && _projectSettings.GeneralSettings.AutomaticallyModifyProjectFiles;
    winfConfigFilePathButton                    .IsEnabled = modify && _projectSettings.GeneralSettings.AutomaticallyModifyProjectConfigFiles;
  }

  /// <summary>
  /// Same gating as the Wpf version, applied to the Webf tab's controls.
  /// </summary>
  private void SetWebModifyState(bool modify)
  {
    webfNamespaceTextBox                        .IsEnabled = modify;
    webfOutputFileTextBox                       .IsEnabled = modify;
    webfOutputFileButton                        .IsEnabled = modify;
    webfProjectFolderTextBox                    .IsEnabled = modify && _projectSettings.GeneralSettings.AutomaticallyModifyProjectFiles;
    webfConfigFilePathTextBox                   .IsEnabled = modify && _projectSettings.GeneralSettings.AutomaticallyModifyProjectConfigFiles;
    webfProjectFolderButton                     .IsEnabled = modify && _projectSettings.GeneralSettings.AutomaticallyModifyProjectFiles;
    webfConfigFilePathButton                    .IsEnabled = modify && _projectSettings.GeneralSettings.AutomaticallyModifyProjectConfigFiles;
  }

  /// <summary>
  /// Starts the folder dialog at the directory Utilities.GetDirectory derives from the current
  /// text, if that is non-empty. On OK it stores the chosen folder relative to the solution
  /// location. SelectedPath is restored whether or not the user cancels.
  /// </summary>
  private void GenerateWEBFOutputFileTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
  {
    var oldName = _folderDiag.SelectedPath;
    var folder  = Utilities.GetDirectory(webfOutputFileTextBox.Text);
    if (!string.IsNullOrEmpty(folder))
      _folderDiag.SelectedPath = folder;

    if (_folderDiag.ShowDialog() == DialogResult.OK)
    {
      webfOutputFileTextBox.Text = Common.FilePathUtilities.GetRootRelativePath(_folderDiag.SelectedPath, _solutionSettings.SolutionLocation);
    }
    _folderDiag.SelectedPath = oldName;
  }

  /// <summary>
  /// Clearing FileName stops a file picked through another button from being preselected. The
  /// filter is set each time because the shared dialog keeps the last one used. The selected
  /// .csproj path, made relative to the solution location, goes into the project-folder box.
  /// </summary>
  private void GenerateWEBFProjectFolderTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
  {
    _fileDiag.FileName = @"";
    var oldName        = _fileDiag.InitialDirectory;
    var folder         = Utilities.GetDirectory(webfProjectFolderTextBox.Text);
    if (!string.IsNullOrEmpty(folder))
      _fileDiag.InitialDirectory = folder;
    _fileDiag.Filter = @"Visual Studio Project File (.csproj)|*.csproj";
    if (_fileDiag.ShowDialog() == DialogResult.OK)
    {
      webfProjectFolderTextBox.Text = Common.FilePathUtilities.GetRootRelativePath(_fileDiag.FileName, _solutionSettings.SolutionLocation);
    }
    _fileDiag.InitialDirectory = oldName;
  }

  /// <summary>
  /// Same pattern as the project-file browse, filtered to .config files and writing the relative
  /// path into the config box.
  /// </summary>
  private void GenerateWEBFConfigFilePathTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
  {
    _fileDiag.FileName = @"";
    var oldName        = _fileDiag.InitialDirectory;
    var folder         = Utilities.GetDirectory(webfConfigFilePathTextBox.Text);
    if (!string.IsNullOrEmpty(folder))
      _fileDiag.InitialDirectory = folder;
    _fileDiag.Filter = @"Project Config File (.config)|*.config";
    if (_fileDiag.ShowDialog() == DialogResult.OK)
    {
      webfConfigFilePathTextBox.Text = Common.FilePathUtilities.GetRootRelativePath(_fileDiag.FileName, _solutionSettings.SolutionLocation);
    }
    _fileDiag.InitialDirectory = oldName;
  }

  /// <summary>
  /// Same folder-browse pattern as the Webf output button, for the Winf output box.
  /// </summary>
  private void GenerateWINFOutputFileTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
  {
    var oldName = _folderDiag.SelectedPath;
    var folder  = Utilities.GetDirectory(winfOutputFileTextBox.Text);
    if (!string.IsNullOrEmpty(folder))
      _folderDiag.SelectedPath = folder;

    if (_folderDiag.ShowDialog() == DialogResult.OK)
    {
      winfOutputFileTextBox.Text = Common.FilePathUtilities.GetRootRelativePath(_folderDiag.SelectedPath, _solutionSettings.SolutionLocation);
    }
    _folderDiag.SelectedPath = oldName;
  }

  /// <summary>
  /// Same .csproj browse pattern, writing into the Winf project-folder box.
  /// </summary>
  private void GenerateWINFProjectFolderTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
  {
    _fileDiag.FileName = @"";
    var oldName        = _fileDiag.InitialDirectory;
    var folder         = Utilities.GetDirectory(winfProjectFolderTextBox.Text);
    if (!string.IsNullOrEmpty(folder))
      _fileDiag.InitialDirectory = folder;
    _fileDiag.Filter = @"Visual Studio Project File (.csproj)|*.csproj";
    if (_fileDiag.ShowDialog() == DialogResult.OK)
    {
      winfProjectFolderTextBox.Text = Common.FilePathUtilities.GetRootRelativePath(_fileDiag.FileName, _solutionSettings.SolutionLocation);
    }
    _fileDiag.InitialDirectory = oldName;
  }

  /// <summary>
  /// Same .config browse pattern, writing into the Winf config box.
  /// </summary>
  private void GenerateWINFConfigFilePathTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
  {
    _fileDiag.FileName = @"";
    var oldName        = _fileDiag.InitialDirectory;
    var folder         = Utilities.GetDirectory(winfConfigFilePathTextBox.Text);
    if (!string.IsNullOrEmpty(folder))
      _fileDiag.InitialDirectory = folder;
    _fileDiag.Filter = @"Project Config File (.config)|*.config";
    if (_fileDiag.ShowDialog() == DialogResult.OK)
    {
      winfConfigFilePathTextBox.Text = Common.FilePathUtilities.GetRootRelativePath(_fileDiag.FileName, _solutionSettings.SolutionLocation);
    }
    _fileDiag.InitialDirectory = oldName;
  }

  /// <summary>
  /// Same folder-browse pattern, for the Wpf output box.
  /// </summary>
  private void GenerateWPFOutputFileTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
  {
    var oldName = _folderDiag.SelectedPath;
    var folder  = Utilities.GetDirectory(wpfOutputFileTextBox.Text);
    if (!string.IsNullOrEmpty(folder))
      _folderDiag.SelectedPath = folder;

    if (_folderDiag.ShowDialog() == DialogResult.OK)
    {
      wpfOutputFileTextBox.Text = Common.FilePathUtilities.GetRootRelativePath(_folderDiag.SelectedPath, _solutionSettings.SolutionLocation);
    }
    _folderDiag.SelectedPath = oldName;
  }

  /// <summary>
  /// Same .csproj browse pattern, writing into the Wpf project-folder box.
  /// </summary>
  private void GenerateWPFProjectFolderTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
  {
    _fileDiag.FileName = @"";
    var oldName        = _fileDiag.InitialDirectory;
    var folder         = Utilities.GetDirectory(wpfProjectFolderTextBox.Text);
    if (!string.IsNullOrEmpty(folder))
      _fileDiag.InitialDirectory = folder;
    _fileDiag.Filter = @"Visual Studio Project File (.csproj)|*.csproj";
    if (_fileDiag.ShowDialog() == DialogResult.OK)
    {
      wpfProjectFolderTextBox.Text = Common.FilePathUtilities.GetRootRelativePath(_fileDiag.FileName, _solutionSettings.SolutionLocation);
    }
    _fileDiag.InitialDirectory = oldName;
  }

  /// <summary>
  /// Same .config browse pattern, writing into the Wpf config box; InitialDirectory is restored
  /// afterwards for the next shared use.
  /// </summary>
  private void GenerateWPFConfigFilePathTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
  {
    _fileDiag.FileName = @"";
    var oldName        = _fileDiag.InitialDirectory;
    var folder         = Utilities.GetDirectory(wpfConfigFilePathTextBox.Text);
    if (!string.IsNullOrEmpty(folder))
      _fileDiag.InitialDirectory = folder;
    _fileDiag.Filter = @"Project Config File (.config)|*.config";
    if (_fileDiag.ShowDialog() == DialogResult.OK)
    {
      wpfConfigFilePathTextBox.Text = Common.FilePathUtilities.GetRootRelativePath(_fileDiag.FileName, _solutionSettings.SolutionLocation);
    }
    _fileDiag.InitialDirectory = oldName;
  }
}
}
