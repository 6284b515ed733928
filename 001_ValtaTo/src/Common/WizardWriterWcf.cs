/*
 * Builds a multi-tier solution from a packaged template. WriteProject creates the target folder
 * and extracts the template archive into it, then hands off to writeProjectMultiTier, which
 * renames and rewrites each layer project. In every layer, the template namespace becomes the
 * project name, the service token becomes the chosen service name, and the template port becomes a
 * random one. Layers the user did not pick are cut out of the solution text and deleted from disk.
 * PostProcess must run after WriteProject, because it edits files at the renamed paths to
 * uncomment sample start-up lines. Paths are built with backslash separators throughout.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace ValtaTo.Common
{
  /// <summary>
  /// Every member doing work is static and the constructor holds no state. ReplaceGuids,
  /// DowngradeProjectToVersion, UpdateSolutionNamespace and the other helpers called here without
  /// qualification are not defined in this class, so they come from WizardWriterBase or its
  /// ancestors.
  /// </summary>
  public sealed class WizardWriterWcf : WizardWriterBase
  {
    /// <summary>
    /// Template namespace text that appears in the extracted file contents and folder names. Every
    /// occurrence is replaced with the project name, and PostProcess uses it to rebuild the sample
    /// lines below.
    /// </summary>
    private const string csSourceNamespace = "CodeTriggerMultiWizard";
    /// <summary>
    /// Service-name token used in the template. It is not a substring of csSourceNamespace, because
    /// "Safe" sits in the middle, so the namespace pass leaves it intact and a separate pass
    /// replaces it with safeWcfName.
    /// </summary>
    private const string safeWcfsourceNamespace = "CodeTriggerSafeMultiWizard";
    /// <summary>
    /// PostProcess searches for this text with a leading "//". It first swaps the namespace for the
    /// project name, then replaces the commented copy with the live line so the window code creates
    /// and shows the sample frame.
    /// </summary>
    private const string wpfSampleFormLine = "CodeTriggerMultiWizard.Wpf.ClassicSample.MainFrame sampleForm = new CodeTriggerMultiWizard.Wpf.ClassicSample.MainFrame();";
    private const string wpfShowDialogLine = "sampleForm.ShowDialog();";
    /// <summary>
    /// This line holds no template namespace, so the Replace in PostProcess leaves it unchanged
    /// before searching for its commented copy.
    /// </summary>
    private const string webRedirectLine = "Response.Redirect(\"ClassicSample/MainFrame.aspx\");";
    /// <summary>
    /// These five are the template project identifiers. The same values appear as literals in
    /// createGuids and in the solution text the Remove methods cut out.
    /// </summary>
    private const string webProjectGuid = "AC7F04E6-9B77-4949-AC2B-A30CEB265919";
    private const string wpfProjectGuid = "363A456A-C9E8-432E-89FF-12FAF18F7292";
    private const string wcfProjectGuid = "2FF34337-8FE4-435D-8CC2-0185E0B33BD9";
    private const string secondProjectGuid = "C27CF111-7543-4116-97E0-952A58748C5C";
    private const string firstProjectGuid = "27EE7E3D-5C6B-4651-83DE-BCAAB1284BC5";
    /// <summary>
    /// Same value as the "65040" literal that the Update methods replace with the per-run port.
    /// </summary>
    private const string templatePortNumber = "65040";

    public WizardWriterWcf()
    {
    }

    /// <summary>
    /// Returns the solution file path, or an empty string when adding to an existing solution, and
    /// overwrites projectPaths with the "|"-joined project file paths. Exceptions from the folder
    /// check, extraction or renaming propagate to the caller.
    /// </summary>
    public static string WriteProject(WizardDataWcf wizardData, ref string projectPaths)
    {
      string projectName = wizardData.ProjectName;

      string projectFolder;

      Guid modelGuid = Guid.NewGuid();

      string modelGuidDashes = modelGuid.ToString().ToUpper();

      string projectGuidDashes = Guid.NewGuid().ToString();

      // Example: working folder C:\Work, name Shop and CreateSolutionFolder set gives
      // C:\Work\Shop. Without the flag, the template is extracted straight into C:\Work.
      projectFolder = wizardData.ProjectWorkingFolder + (wizardData.CreateSolutionFolder ? "\\" + projectName : "");

      var dr = new DirectoryInfo(projectFolder);

      // A new solution folder must not exist yet, and this check stops the run with a message
      // before anything is extracted. Without the flag, an existing working folder is reused.
      if (wizardData.CreateSolutionFolder)
      {
        if (dr.Exists)
        {
          throw new Exception("Error creating project. Folder already exists on disk. Please select a different project name or location");
        }
      }

      try
      {
        if (!dr.Exists)
        {
          dr.Create();
        }
      }
      catch (Exception innerException)
      {
        // Wraps any creation failure and keeps the original as InnerException. The path reaches
        // the message through DirectoryInfo.ToString.
        throw new Exception("Error creating multi-tier project. Error creating folder: " + dr + ". Possible invalid foldername", innerException);
      }
      // The archive tool and MultiWizard.zip locations come from base-class helpers. Extraction
      // must finish first, because writeProjectMultiTier expects the template folders and
      // CodeTriggerMultiWizardSolution.sln under projectFolder.
      var MultiWizardZipPath = GetZipExe();

      var MultiWizardZipFile = GetMultiWizardZipFile("\\MultiWizard.zip");

      CopyAndExtractMultiTierSample(MultiWizardZipPath, MultiWizardZipFile, projectFolder);

      return writeProjectMultiTier(projectFolder, projectName, wizardData.MultiWebProject, wizardData.MultiWpfProject,
        wizardData.MultiWcfProject,
        wizardData.CodeEnvironment, wizardData.IsNewSolution, ref projectPaths,
        wizardData.SafeWcfName);
    }

    /// <summary>
    /// The order matters here. Wcf, Web and Wpf removal run before UpdateSolutionNamespace, because
    /// they match the template solution name and the unrenamed project paths.
    /// </summary>
    private static string writeProjectMultiTier(string targetFilenameBase, string targetNamespace,
      bool multiWebProject, bool multiWpfProject, bool multiWcfProject, Enums.Environment environment,
      bool isNewSolution, ref string projectPaths,
      string safeWcfName)
    {
      // Passed down so each Update and Remove method can rebuild the original template folder,
      // file and solution entry names from it.
      const string sourceNamespace = "CodeTriggerMultiWizard";

      var random = new Random();
      var randomNumber = random.Next(10000, 60000); //We need to change this every run so their is no conflict between profiles
      // Random.Next excludes its upper bound, so the port is 10000 to 59999, written as text in
      // place of 65040.
      var portNumber = randomNumber.ToString();

      // Each entry pairs one template GUID with a fresh uppercase GUID, joined by "|". By constant
      // name they run first, second, Wcf, Wpf, Web. This one array is handed to every ReplaceGuids
      // call and to UpdateSolutionNamespace, so projects and solution get their replacements from
      // the same pairs.
      String[] createGuids =
      {
        "27EE7E3D-5C6B-4651-83DE-BCAAB1284BC5" + "|" + Guid.NewGuid().ToString().ToUpper(),
        "C27CF111-7543-4116-97E0-952A58748C5C" + "|" + Guid.NewGuid().ToString().ToUpper(),
        "2FF34337-8FE4-435D-8CC2-0185E0B33BD9" + "|" + Guid.NewGuid().ToString().ToUpper(),
        "363A456A-C9E8-432E-89FF-12FAF18F7292" + "|" + Guid.NewGuid().ToString().ToUpper(),
        "AC7F04E6-9B77-4949-AC2B-A30CEB265919" + "|" + Guid.NewGuid().ToString().ToUpper(),
      };

      Console.WriteLine(@"Updating wcf layer project file");
      // The first assignment replaces whatever projectPaths held. Later layers are appended with
      // "|", in the order Wcf (when chosen), data, business, Web, Wpf.
      projectPaths = "";
      // Example with Wcf and Web chosen and Wpf not: the result is wcf.csproj, then the data path
      // with no extra separator, then "|" business, then "|" web. Without Wcf the string starts
      // directly with the data path, so there is no leading "|".
      if (multiWcfProject)
        projectPaths = UpdateWcfNamespace(targetFilenameBase, sourceNamespace, targetNamespace, createGuids,
        environment,
        portNumber, safeWcfName) + "|";
      else
        RemoveProjectFromSolution(targetFilenameBase, sourceNamespace, "CodeTriggerMultiWizardSolution");
      Console.WriteLine(@"Updated wcf layer project file");

      Console.WriteLine(@"Updating data layer project file");
      projectPaths = projectPaths + UpdateDataLayerNamespace(targetFilenameBase, sourceNamespace, targetNamespace,
                       createGuids,
                       environment);
      Console.WriteLine(@"Updated data layer project file");

      Console.WriteLine(@"Updating business layer project file");
      projectPaths = projectPaths + "|" + UpdateBusinessLayerNamespace(targetFilenameBase, sourceNamespace,
                       targetNamespace, createGuids, environment);
      Console.WriteLine(@"Updated business layer project file");

      // Web and Wpf both receive multiWcfProject, which decides whether their Wcf-aware project
      // and config files replace the plain ones.
      if (multiWebProject)
      {
        Console.WriteLine(@"Updating web layer project file");
        projectPaths = projectPaths + "|" + UpdateWebNamespace(targetFilenameBase, sourceNamespace, targetNamespace,
                         createGuids, environment, portNumber, multiWcfProject, safeWcfName);
        Console.WriteLine(@"Updated web layer project file");
      }
      else
      {
        //Remove the web project from the solution
        RemoveWebProjectFromSolution(targetFilenameBase, sourceNamespace, "CodeTriggerMultiWizardSolution");
      }

      if (multiWpfProject)
      {
        Console.WriteLine(@"Updating wpf layer project file");
        projectPaths = projectPaths + "|" + UpdateWpfNamespace(targetFilenameBase, sourceNamespace, targetNamespace,
                         createGuids, environment, portNumber, multiWcfProject, safeWcfName);
        Console.WriteLine(@"Updated wpf layer project file");
      }
      else
      {
        //Remove the wpf project from the solution
        RemoveWpfProjectFromSolution(targetFilenameBase, sourceNamespace, "CodeTriggerMultiWizardSolution");
      }

      Console.WriteLine(@"Updating solution file");
      // Gets the same createGuids pairs given to the project files, and runs after every Remove
      // call.
      var solutionPath = UpdateSolutionNamespace(targetFilenameBase, sourceNamespace, targetNamespace, createGuids,
        environment);
      Console.WriteLine(@"Updated solution file");

      if (!isNewSolution) //If we addign to an existing solution, then remove the solution file
      {
        File.Delete(solutionPath);
        solutionPath = "";
      }

      // Empty when the solution file was deleted above.
      return solutionPath;
    }

    /// <summary>
    /// Renames the Wcf template folder, its project file and three service files to the target
    /// names, then rewrites the listed files. Returns the new .csproj path.
    /// </summary>
    private static string UpdateWcfNamespace(string targetFilenameBase, string sourceNamespace, string targetNamespace,
      string[] createGuids, Enums.Environment environment, string portNumber, string safeWcfName)
    {
      var WcfFolder = targetFilenameBase + "\\";

      var oldWcfFolderName = WcfFolder + sourceNamespace + ".Wcf";
      var newWcfFolderName = WcfFolder + targetNamespace + ".Wcf";

      // The template file is looked up with a .csProj extension and renamed to .csproj.
      var oldWcfCsProjPath = sourceNamespace + ".Wcf.csProj";
      var newWcfCsProjPath = targetNamespace + ".Wcf.csproj";

      //Rename the Wcf project folder
      Directory.Move(oldWcfFolderName, newWcfFolderName);

      //Rename the Wcf project file
      File.Move(newWcfFolderName + "\\" + oldWcfCsProjPath, newWcfFolderName + "\\" + newWcfCsProjPath);

      //Rename the IService.cs file
      File.Move(
        newWcfFolderName + "\\ServiceInterfaces\\ICodeTriggerSafeMultiWizardService.cs",
        newWcfFolderName + "\\ServiceInterfaces\\I" + safeWcfName + "Service.cs");

      File.Move(
        newWcfFolderName + "\\Services\\CodeTriggerSafeMultiWizardService.svc.cs",
        newWcfFolderName + "\\Services\\" + safeWcfName + "Service.svc.cs");

      File.Move(
        newWcfFolderName + "\\Services\\CodeTriggerSafeMultiWizardService.svc",
        newWcfFolderName + "\\Services\\" + safeWcfName + "Service.svc");

      // The list uses the names left by the renames above, so its paths include safeWcfName. Any
      // listed file missing after extraction makes ReadAllText throw and stops the run.
      string[] findInFiles = { newWcfCsProjPath,
        @"Properties\Assemblyinfo.cs",
        @"ServiceInterfaces\I" + safeWcfName + "Service.cs",
        @"Services\" + safeWcfName + "Service.svc.cs",
        @"Services\" + safeWcfName + "Service.svc",
        @"Web.config",
      };

      // Three passes per file, each reading and rewriting the whole file: namespace, then service
      // token, then port. Example with target Shop, service Orders and port 41234:
      // "CodeTriggerSafeMultiWizardService" survives pass one and becomes "OrdersService" in pass
      // two, and 65040 becomes 41234. A "$" in the replacement text is read by Regex.Replace as a
      // substitution.
      foreach (var findInFile in findInFiles)
      {
        File.WriteAllText(newWcfFolderName + "\\" + findInFile,
          Regex.Replace(File.ReadAllText(newWcfFolderName + "\\" + findInFile), sourceNamespace, targetNamespace));

        File.WriteAllText(newWcfFolderName + "\\" + findInFile,
          Regex.Replace(File.ReadAllText(newWcfFolderName + "\\" + findInFile), safeWcfsourceNamespace, safeWcfName));

        File.WriteAllText(newWcfFolderName + "\\" + findInFile,
          Regex.Replace(File.ReadAllText(newWcfFolderName + "\\" + findInFile), "65040", portNumber));
      }

      // GUIDs are swapped only in the project file. The file is then adjusted for the chosen
      // environment.
      ReplaceGuids(new[] { newWcfFolderName + "\\" + newWcfCsProjPath }, createGuids);
      DowngradeProjectToVersion(newWcfFolderName + "\\" + newWcfCsProjPath, environment);
      return newWcfFolderName + "\\" + newWcfCsProjPath;
    }

    /// <summary>
    /// Same rename-and-rewrite sequence as the Wcf layer, applied to the Wpf project, its _Wcf
    /// variant and four service-reference files. Returns the path of the project left under the
    /// .Wpf.csproj name.
    /// </summary>
    private static string UpdateWpfNamespace(string targetFilenameBase, string sourceNamespace, string targetNamespace,
      string[] createGuids,
      Enums.Environment environment, string portNumber, bool removeWcfProject,
      string safeWcfName)
    {
      var wcfFolder = targetFilenameBase + "\\";

      var oldWpfFolderName = wcfFolder + sourceNamespace + ".Wpf";
      var newWpfFolderName = wcfFolder + targetNamespace + ".Wpf";

      var origWcfCsProjPath = sourceNamespace + ".Wpf.csProj";
      var origWcfWithWcfCsProjPath = sourceNamespace + ".Wpf_Wcf.csProj";

      var newWcfCsProjPath = targetNamespace + ".Wpf.csproj";
      var newWcfWithWcfCsProjPath = targetNamespace + ".Wpf_Wcf.csproj";

      //Rename the Wpf project folder
      Directory.Move(oldWpfFolderName, newWpfFolderName);

      //Rename the Wpf project files
      File.Move(newWpfFolderName + "\\" + origWcfCsProjPath, newWpfFolderName + "\\" + newWcfCsProjPath);
      // Both the plain and the _Wcf project files are renamed now, because the choice between them
      // is made only after the rewrite.
      File.Move(newWpfFolderName + "\\" + origWcfWithWcfCsProjPath,
        newWpfFolderName + "\\" + newWcfWithWcfCsProjPath);

      //Rename the I service interface
      File.Move(
        newWpfFolderName +
        "\\Service References\\ServiceReference1\\CodeTriggerSafeMultiWizardService.disco",
        newWpfFolderName +
        "\\Service References\\ServiceReference1\\" + safeWcfName + "Service.disco");

      File.Move(newWpfFolderName +
                "\\Service References\\ServiceReference1\\CodeTriggerSafeMultiWizardService.wsdl",
        newWpfFolderName +
        "\\Service References\\ServiceReference1\\" + safeWcfName + "Service.wsdl");

      File.Move(newWpfFolderName +
                "\\Service References\\ServiceReference1\\CodeTriggerSafeMultiWizardService.xsd",
        newWpfFolderName +
        "\\Service References\\ServiceReference1\\" + safeWcfName + "Service.xsd");

      File.Move(newWpfFolderName +
                "\\Service References\\ServiceReference1\\CodeTriggerSafeMultiWizardService1.xsd",
        newWpfFolderName +
        "\\Service References\\ServiceReference1\\" + safeWcfName + "Service1.xsd");


      // Both project files, both App config files and all service-reference files are rewritten
      // whether or not the Wcf layer was chosen. That way either variant carries the new names
      // before one is discarded.
      var findInFiles = new[] { newWcfCsProjPath, newWcfWithWcfCsProjPath,
        @"Properties\Assemblyinfo.cs",
        @"Properties\Resources.Designer.cs",
        @"Properties\Settings.Designer.cs",
        @"MainWindow.xaml.cs",
        @"MainWindow.xaml",
        @"App.xaml.cs",
        @"App.xaml",
        @"Service References\ServiceReference1\" + safeWcfName + "Service.disco",
        @"Service References\ServiceReference1\" + safeWcfName + "Service.wsdl",
        @"Service References\ServiceReference1\" + safeWcfName + "Service.xsd",
        @"Service References\ServiceReference1\" + safeWcfName + "Service1.xsd",
        @"Service References\ServiceReference1\configuration.svcinfo",
        @"Service References\ServiceReference1\configuration91.svcinfo",
        @"Service References\ServiceReference1\Reference.cs",
        @"Service References\ServiceReference1\Reference.svcmap",
        @"App.config",
        @"App_Wcf.config",
      };

      foreach (var findInFile in findInFiles)
      {
        File.WriteAllText(newWpfFolderName + "\\" + findInFile,
          Regex.Replace(File.ReadAllText(newWpfFolderName + "\\" + findInFile), sourceNamespace, targetNamespace));

        File.WriteAllText(newWpfFolderName + "\\" + findInFile,
          Regex.Replace(File.ReadAllText(newWpfFolderName + "\\" + findInFile), safeWcfsourceNamespace, safeWcfName));

        File.WriteAllText(newWpfFolderName + "\\" + findInFile,
          Regex.Replace(File.ReadAllText(newWpfFolderName + "\\" + findInFile), "65040", portNumber));
      }

      // GUIDs are replaced in both project files before the swap, so whichever file survives
      // already has them.
      ReplaceGuids(new[] { newWpfFolderName + "\\" + newWcfCsProjPath, newWpfFolderName + "\\" + newWcfWithWcfCsProjPath }, createGuids);

      // True when the caller chose the Wcf layer. The plain project file and App.config are then
      // deleted, and the _Wcf versions take their names. When false, both _Wcf files stay on disk
      // beside the plain ones.
      if (removeWcfProject)
      {
        File.Delete(newWpfFolderName + "\\" + newWcfCsProjPath);
        File.Move(newWpfFolderName + "\\" + newWcfWithWcfCsProjPath, newWpfFolderName + "\\" + newWcfCsProjPath);

        //Now replace the App.config with the one orginally replaced
        File.Delete(newWpfFolderName + "\\App.config");
        File.Move(newWpfFolderName + "\\App_Wcf.config", newWpfFolderName + "\\App.config");
      }

      // The environment adjustment is applied only to the file kept under the plain name, after
      // any swap.
      DowngradeProjectToVersion(newWpfFolderName + "\\" + newWcfCsProjPath, environment);
      return newWpfFolderName + "\\" + newWcfCsProjPath;
    }

    /// <summary>
    /// Mirrors UpdateWpfNamespace for the Web layer, with Web.config and Web_Wcf.config in place of
    /// the App config pair.
    /// </summary>
    private static string UpdateWebNamespace(string targetFilenameBase, string sourceNamespace, string targetNamespace,
      string[] createGuids, Enums.Environment environment, string portNumber, bool removeWcfProject,
      string safeWcfName)
    {
      var wcfFolder = targetFilenameBase + "\\";

      var oldWcfFolderName = wcfFolder + sourceNamespace + ".Web";
      var newWcfFolderName = wcfFolder + targetNamespace + ".Web";

      var origWcfCsProjPath = sourceNamespace + ".Web.csProj";
      var origWcfWithWcfCsProjPath = sourceNamespace + ".Web_Wcf.csProj";

      var newWcfCsProjPath = targetNamespace + ".Web.csproj";
      var newWcfWithWcfCsProjPath = targetNamespace + ".Web_Wcf.csproj";

      //Rename the Web project folder
      Directory.Move(oldWcfFolderName, newWcfFolderName);

      //Rename the Web project files
      File.Move(newWcfFolderName + "\\" + origWcfCsProjPath, newWcfFolderName + "\\" + newWcfCsProjPath);
      File.Move(newWcfFolderName + "\\" + origWcfWithWcfCsProjPath,
        newWcfFolderName + "\\" + newWcfWithWcfCsProjPath);

      //Rename the I service interface
      File.Move(
        newWcfFolderName +
        "\\Service References\\ServiceReference1\\CodeTriggerSafeMultiWizardService.disco",
        newWcfFolderName +
        "\\Service References\\ServiceReference1\\" + safeWcfName + "Service.disco");

      File.Move(newWcfFolderName +
                "\\Service References\\ServiceReference1\\CodeTriggerSafeMultiWizardService.wsdl",
        newWcfFolderName +
        "\\Service References\\ServiceReference1\\" + safeWcfName + "Service.wsdl");

      File.Move(newWcfFolderName +
                "\\Service References\\ServiceReference1\\CodeTriggerSafeMultiWizardService.xsd",
        newWcfFolderName +
        "\\Service References\\ServiceReference1\\" + safeWcfName + "Service.xsd");

      File.Move(newWcfFolderName +
                "\\Service References\\ServiceReference1\\CodeTriggerSafeMultiWizardService1.xsd",
        newWcfFolderName +
        "\\Service References\\ServiceReference1\\" + safeWcfName + "Service1.xsd");


      // Every listed page, master, control and designer file gets all three passes. A template
      // file that is not listed keeps the old namespace, service token and port.
      string[] findInFiles = { newWcfCsProjPath, newWcfWithWcfCsProjPath,
        @"Properties\Assemblyinfo.cs",
        @"ViewSwitcher.ascx.designer.cs",
        @"ViewSwitcher.ascx.cs",
        @"ViewSwitcher.ascx",
        @"Site.Mobile.Master.designer.cs",
        @"Site.Mobile.Master.cs",
        @"Site.Mobile.Master",
        @"Site.Master.designer.cs",
        @"Site.Master.cs",
        @"Site.Master",
        @"Global.asax.cs",
        @"Global.asax",
        @"Default.aspx.designer.cs",
        @"Default.aspx.cs",
        @"Default.aspx",
        @"Contact.aspx.designer.cs",
        @"Contact.aspx.cs",
        @"Contact.aspx",
        @"About.aspx.designer.cs",
        @"About.aspx.cs",
        @"About.aspx",
        @"App_Start\RouteConfig.cs",
        @"App_Start\AuthConfig.cs",
        @"Account\RegisterExternalLogin.aspx.designer.cs",
        @"Account\RegisterExternalLogin.aspx.cs",
        @"Account\RegisterExternalLogin.aspx",
        @"Account\Register.aspx.designer.cs",
        @"Account\Register.aspx.cs",
        @"Account\Register.aspx",
        @"Account\OpenAuthProviders.ascx.designer.cs",
        @"Account\OpenAuthProviders.ascx.cs",
        @"Account\OpenAuthProviders.ascx",
        @"Account\Manage.aspx.designer.cs",
        @"Account\Manage.aspx.cs",
        @"Account\Manage.aspx",
        @"Account\Login.aspx.designer.cs",
        @"Account\Login.aspx.cs",
        @"Account\Login.aspx",
        @"Service References\ServiceReference1\" + safeWcfName + "Service.disco",
        @"Service References\ServiceReference1\" + safeWcfName + "Service.wsdl",
        @"Service References\ServiceReference1\" + safeWcfName + "Service.xsd",
        @"Service References\ServiceReference1\" + safeWcfName + "Service1.xsd",
        @"Service References\ServiceReference1\configuration.svcinfo",
        @"Service References\ServiceReference1\configuration91.svcinfo",
        @"Service References\ServiceReference1\Reference.cs",
        @"Service References\ServiceReference1\Reference.svcmap",
        @"Web.config",
        @"Web_Wcf.config",
      };

      foreach (var findInFile in findInFiles)
      {
        File.WriteAllText(newWcfFolderName + "\\" + findInFile,
          Regex.Replace(File.ReadAllText(newWcfFolderName + "\\" + findInFile), sourceNamespace, targetNamespace));

        File.WriteAllText(newWcfFolderName + "\\" + findInFile,
          Regex.Replace(File.ReadAllText(newWcfFolderName + "\\" + findInFile), safeWcfsourceNamespace, safeWcfName));

        File.WriteAllText(newWcfFolderName + "\\" + findInFile,
          Regex.Replace(File.ReadAllText(newWcfFolderName + "\\" + findInFile), "65040", portNumber));
      }
      ReplaceGuids(new[] { newWcfFolderName + "\\" + newWcfCsProjPath, newWcfFolderName + "\\" + newWcfWithWcfCsProjPath }, createGuids);

      // Same swap as in the Wpf layer: when the Wcf layer is chosen, Web_Wcf.csproj and
      // Web_Wcf.config replace the plain project and Web.config.
      if (removeWcfProject)
      {
        File.Delete(newWcfFolderName + "\\" + newWcfCsProjPath);
        File.Move(newWcfFolderName + "\\" + newWcfWithWcfCsProjPath, newWcfFolderName + "\\" + newWcfCsProjPath);

        //Now replace the Web.config with the one orginally replaced
        File.Delete(newWcfFolderName + "\\Web.config");
        File.Move(newWcfFolderName + "\\Web_Wcf.config", newWcfFolderName + "\\Web.config");
      }

      DowngradeProjectToVersion(newWcfFolderName + "\\" + newWcfCsProjPath, environment);
      return newWcfFolderName + "\\" + newWcfCsProjPath;
    }

    /// <summary>
    /// Strips the Wcf project from the template solution by exact text, then deletes its folder. It
    /// must run before the solution and folders are renamed, because the text is built from
    /// sourceNamespace.
    /// </summary>
    private static void RemoveProjectFromSolution(string targetFilenameBase, string sourceNamespace,
      string solutionFileName)
    {
      var solutionFileNamePath = solutionFileName + ".sln";

      // Rebuilds the Project-to-EndProject block using the C# project type GUID and the Wcf
      // template GUID. Line breaks here use Environment.NewLine, while the configuration lines
      // below end in a literal CRLF.
      var opening =
        @"Project(""{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"") = """ + sourceNamespace + @".Wcf"", """ + sourceNamespace +
        @".Wcf\" +
        sourceNamespace + @".Wcf" + @".csproj"", ""{2FF34337-8FE4-435D-8CC2-0185E0B33BD9}""" + System.Environment.NewLine +
        "EndProject" + System.Environment.NewLine;

      // Four configuration lines, for Debug and Release. String.Replace removes every exact
      // occurrence, and text that does not match is left in place without any error.
      var ending = @"{2FF34337-8FE4-435D-8CC2-0185E0B33BD9}.Debug|Any CPU.ActiveCfg = Debug|Any CPU" + "\r\n";
      var ending2 = @"{2FF34337-8FE4-435D-8CC2-0185E0B33BD9}.Debug|Any CPU.Build.0 = Debug|Any CPU" + "\r\n";
      var ending3 = @"{2FF34337-8FE4-435D-8CC2-0185E0B33BD9}.Release|Any CPU.ActiveCfg = Release|Any CPU" + "\r\n";
      var ending4 = @"{2FF34337-8FE4-435D-8CC2-0185E0B33BD9}.Release|Any CPU.Build.0 = Release|Any CPU" + "\r\n";

      var checkFileContents = File.ReadAllText(targetFilenameBase + "\\" + solutionFileNamePath);
      checkFileContents = checkFileContents.Replace(opening, "");
      checkFileContents = checkFileContents.Replace(ending, "");
      checkFileContents = checkFileContents.Replace(ending2, "");
      checkFileContents = checkFileContents.Replace(ending3, "");
      checkFileContents = checkFileContents.Replace(ending4, "");
      File.WriteAllText(targetFilenameBase + "\\" + solutionFileNamePath, checkFileContents);

      // Recursive delete of the template folder after the solution text is saved. A missing folder
      // makes Directory.Delete throw.
      Directory.Delete(targetFilenameBase + "\\" + sourceNamespace + ".Wcf", true);
    }

    /// <summary>
    /// Same steps as RemoveProjectFromSolution, using the Wpf template GUID and folder.
    /// </summary>
    private static void RemoveWpfProjectFromSolution(string targetFilenameBase, string sourceNamespace,
      string solutionFileName)
    {
      var solutionFileNamePath = solutionFileName + ".sln";

      var opening =
        @"Project(""{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"") = """ + sourceNamespace + @".Wpf"", """ + sourceNamespace +
        @".Wpf\" +
        sourceNamespace + @".Wpf" + @".csproj"", ""{363A456A-C9E8-432E-89FF-12FAF18F7292}""" + System.Environment.NewLine +
        "EndProject" + System.Environment.NewLine;

      var ending = @"{363A456A-C9E8-432E-89FF-12FAF18F7292}.Debug|Any CPU.ActiveCfg = Debug|Any CPU" + "\r\n";
      var ending2 = @"{363A456A-C9E8-432E-89FF-12FAF18F7292}.Debug|Any CPU.Build.0 = Debug|Any CPU" + "\r\n";
      var ending3 = @"{363A456A-C9E8-432E-89FF-12FAF18F7292}.Release|Any CPU.ActiveCfg = Release|Any CPU" + "\r\n";
      var ending4 = @"{363A456A-C9E8-432E-89FF-12FAF18F7292}.Release|Any CPU.Build.0 = Release|Any CPU" + "\r\n";

      var checkFileContents = File.ReadAllText(targetFilenameBase + "\\" + solutionFileNamePath);
      checkFileContents = checkFileContents.Replace(opening, "");
      checkFileContents = checkFileContents.Replace(ending, "");
      checkFileContents = checkFileContents.Replace(ending2, "");
      checkFileContents = checkFileContents.Replace(ending3, "");
      checkFileContents = checkFileContents.Replace(ending4, "");
      File.WriteAllText(targetFilenameBase + "\\" + solutionFileNamePath, checkFileContents);

      Directory.Delete(targetFilenameBase + "\\" + sourceNamespace + ".Wpf", true);
    }

    /// <summary>
    /// Same steps as RemoveProjectFromSolution, using the Web template GUID and folder.
    /// </summary>
    private static void RemoveWebProjectFromSolution(string targetFilenameBase, string sourceNamespace,
      string solutionFileName)
    {
      var solutionFileNamePath = solutionFileName + ".sln";

      var opening =
        @"Project(""{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"") = """ + sourceNamespace + @".Web"", """ + sourceNamespace +
        @".Web\" +
        sourceNamespace + @".Web" + @".csproj"", ""{AC7F04E6-9B77-4949-AC2B-A30CEB265919}""" + System.Environment.NewLine +
        "EndProject" + System.Environment.NewLine;

      var ending = @"{AC7F04E6-9B77-4949-AC2B-A30CEB265919}.Debug|Any CPU.ActiveCfg = Debug|Any CPU" + "\r\n";
      var ending2 = @"{AC7F04E6-9B77-4949-AC2B-A30CEB265919}.Debug|Any CPU.Build.0 = Debug|Any CPU" + "\r\n";
      var ending3 = @"{AC7F04E6-9B77-4949-AC2B-A30CEB265919}.Release|Any CPU.ActiveCfg = Release|Any CPU" + "\r\n";
      var ending4 = @"{AC7F04E6-9B77-4949-AC2B-A30CEB265919}.Release|Any CPU.Build.0 = Release|Any CPU" + "\r\n";

      var checkFileContents = File.ReadAllText(targetFilenameBase + "\\" + solutionFileNamePath);
      checkFileContents = checkFileContents.Replace(opening, "");
      checkFileContents = checkFileContents.Replace(ending, "");
      checkFileContents = checkFileContents.Replace(ending2, "");
      checkFileContents = checkFileContents.Replace(ending3, "");
      checkFileContents = checkFileContents.Replace(ending4, "");
      File.WriteAllText(targetFilenameBase + "\\" + solutionFileNamePath, checkFileContents);

      Directory.Delete(targetFilenameBase + "\\" + sourceNamespace + ".Web", true);
    }

    /// <summary>
    /// Returns null on success, or the exception message on any failure without rethrowing. It must
    /// run after WriteProject, since it expects folders named projectName.Wpf and projectName.Web.
    /// </summary>
    public static string PostProcess(WizardDataWcf wizardData)
    {
      try
      {
        var projectName = wizardData.ProjectName;
        // Built the same way as projectFolder in WriteProject, so ProjectWorkingFolder,
        // CreateSolutionFolder and ProjectName must be unchanged between the two calls.
        var projectWithFolder = wizardData.ProjectWorkingFolder + (wizardData.CreateSolutionFolder ? "\\" + projectName : "");

        if (wizardData.MultiWpfProject)
        {
          var projectFolder = projectWithFolder + "\\" + projectName + ".Wpf";

          var mainWindowPath = projectFolder + "\\MainWindow.xaml.cs";

          // Example with project Shop: the search text becomes "//Shop.Wpf.ClassicSample.MainFrame
          // sampleForm = new Shop.Wpf.ClassicSample.MainFrame();". The namespace pass in
          // UpdateWpfNamespace has already turned the template's commented line into that form.
          var uncommentOpen = wpfSampleFormLine.Replace(csSourceNamespace, projectName);
          var uncommentSave = wpfShowDialogLine.Replace(csSourceNamespace, projectName);

          // One read-write cycle per line. If the file has different spacing after "//", nothing
          // matches and the text is written back unchanged.
          File.WriteAllText(mainWindowPath,
            File.ReadAllText(mainWindowPath).Replace(@"//" + uncommentOpen, uncommentOpen));
          File.WriteAllText(mainWindowPath,
            File.ReadAllText(mainWindowPath).Replace(@"//" + uncommentSave, uncommentSave));
        }

        if (wizardData.MultiWebProject)
        {
          var projectFolder = projectWithFolder + "\\" + projectName + ".Web";

          var defaultCsPath = projectFolder + "\\Default.aspx.cs";

          // The redirect line has no namespace in it, so this Replace returns it unchanged.
          var redirector = webRedirectLine.Replace(csSourceNamespace, projectName);

          File.WriteAllText(defaultCsPath,
            File.ReadAllText(defaultCsPath).Replace(@"//" + redirector, redirector));
        }
      }
      catch (Exception caught)
      {
        // Only the message is returned, so the stack trace and any inner exception are dropped.
        var errorText = caught.Message;
        return errorText;
      }
      return null;
    }
  }
}
