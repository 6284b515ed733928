/*
 * Registers a menu command that opens the tool window, and gives the control hosted in that window
 * three delegates through which it reads and drives the Visual Studio session. The control sends
 * batches of text commands to SetEnvironmentState. That method matches tokens in each command and
 * calls helpers that walk the top-level Solution.Projects, select each project node in Solution
 * Explorer and then run an IDE command, start builds or copy config files. Many helpers depend on
 * that selection, because ExecuteCommand acts on whatever is selected when it runs. The only state
 * the helpers share is the ignore list, which strict relevance checks fill and nothing clears.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

using EnvDTE;
using EnvDTE80;
using System.ComponentModel.Design;
using System.IO;
using System.Collections;
using ValtaTo.UI;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Linq;
using Thread = System.Threading.Thread;

namespace CodeTriggerVSE
{

    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    ///
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the 
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell. These attributes tell the pkgdef creation
    /// utility what data to put into .pkgdef file.
    ///
    /// To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [ProvideToolWindow(typeof(CodeTriggerToolWindow))]
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)] // Info on this package for Help/About
    [Guid("19c039a1-7f19-4016-89a9-17ed0502b6e2")]
    public sealed class CodeTriggerVSEPackage : Package
    {
        /// <summary>
        /// Holds the UniqueName of every project that fails a strict IsProjectRelevant check.
        /// Nothing in this class clears it, so such a project is skipped by every later strict
        /// walk while the package stays loaded.
        /// </summary>
        protected ArrayList _listIgnoreProjects = new ArrayList();

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public CodeTriggerVSEPackage()
        {

        }



        /////////////////////////////////////////////////////////////////////////////
        // Overridden Package Implementation

        #region Package Members

        protected override void Initialize()
        {
            // The base call runs first so that GetService can return the shell services used
            // below.
            base.Initialize();

            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            // When the command service is unavailable, no menu command is registered, but the tool
            // window is still created below.
            if (null != mcs)
            {
                // Create the command for the menu item.
                CommandID menuCommandID = new CommandID(Guids.PackageGuid, 1);
                // Command id 1 under Guids.PackageGuid must match the button defined in the .vsct
                // file. The three delegates are the invoke, change and before-query-status
                // callbacks, in that order.
                OleMenuCommand menuItem = new OleMenuCommand(CodeTriggerBtnExecuteHandler, CodeTriggerBtnChangeHandler, CodeTriggerBtnQueryStatusHandler, menuCommandID);
                mcs.AddCommand(menuItem);
            }
            // Created at package load so the control's delegates are wired before the user opens
            // the window. The show handler wires them again, which is harmless because each step
            // only replaces what the first run set.
            ToolWindowPane window = this.FindToolWindow(typeof(CodeTriggerToolWindow), 0, true);
            if (null != window)
                SetupCodeTriggerCtrl(window);

        }
        #endregion

        #region CodeTrigger

        /// <summary>
        /// Clicking the menu item shows the tool window and wires it up again.
        /// </summary>
        protected void CodeTriggerBtnExecuteHandler(object sender, EventArgs e)
        {
            CodeTriggerBtnShowToolWindow(sender, e);
        }
        protected void CodeTriggerBtnChangeHandler(object sender, EventArgs e)
        {

        }
        protected void CodeTriggerBtnQueryStatusHandler(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// This function is the callback used to execute a command when the a menu item is clicked.
        /// See the Initialize method to see how the menu item is associated to this function using
        /// the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        private void CodeTriggerBtnShowToolWindow(object sender, EventArgs e)
        {

            // Get the instance number 0 of this tool window. This window is single instance so this instance
            // is actually the only one.
            // The last flag is set to true so that if the tool window does not exists it will be created.
            ToolWindowPane window = this.FindToolWindow(typeof(CodeTriggerToolWindow), 0, true);
            // FindToolWindow is called with create set to true, so a null pane or frame here means
            // creation failed, and a NotSupportedException reports it.
            if ((null == window) || (null == window.Frame))
            {
                throw new NotSupportedException(Resources.CanNotCreateWindow);
            }

            // Frame is typed as object on the pane, so it is cast to the shell frame interface to
            // call Show. ThrowOnFailure turns a failing HRESULT into an exception.
            IVsWindowFrame windowFrame = (IVsWindowFrame)window.Frame;
            ErrorHandler.ThrowOnFailure(windowFrame.Show());
            SetupCodeTriggerCtrl(window);
        }


        /// <summary>
        /// Reaches the WPF control through the pane's Content and its mainCtrl member, then points
        /// the control's three delegates at this package. Assigning the delegates replaces any
        /// earlier values, so running this again on the same pane leaves the same state.
        /// </summary>
        protected void SetupCodeTriggerCtrl(ToolWindowPane window)
        {
            var ctf = (CodeTriggerToolWindow)window;
            var ctrl = ((ToolWindowControl)ctf.Content).mainCtrl;

            ctrl.SetEnvironmentStateFunc = SetEnvironmentState;
            ctrl.GetEnvironmentStateFunc = GetEnvironmentState;
            ctrl.GetEnvironmentStringFunc = GetEnvironmentString;
            // The theme URI comes from a resource string and may be relative or absolute.
            ctrl.SetTheme(new Uri(Resources.ResourceFiles.application, UriKind.RelativeOrAbsolute));
        }

        protected string GetEnvironmentString()
        {
            // The DTE automation object fetched through SDTE is the entry point that every helper
            // below uses.
            var uiService = GetService(typeof(SDTE)) as DTE2;

            // Produces "VISUAL STUDIO - VERSION:" followed by the DTE Version string.
            return string.Concat("VISUAL STUDIO - VERSION:", uiService.Version);
        }
        /// <summary>
        /// Queries are compared exactly and case-sensitively, and an unknown query returns "".
        /// "IS SOLUTION OPEN" returns "SOLUTION OPEN" whenever a solution is open.
        /// "SOLUTION FILE NAME" returns the solution path, or "" when no solution is open.
        /// </summary>
        protected string GetEnvironmentState(string stateQuery)
        {
            // An unknown query matches neither branch, so the method returns this empty initial
            // value.
            var state = "";
            var uiService = GetService(typeof(SDTE)) as DTE2;

            // Both tests run, but the two query strings differ, so at most one of them sets the
            // result. When no solution is open, "IS SOLUTION OPEN" returns "saveable".
            if (String.Equals(stateQuery, "IS SOLUTION OPEN"))
            {
                if (uiService.Solution.IsOpen)
                    state = "SOLUTION OPEN";
                else
                    state = "saveable";
            }

            if (String.Equals(stateQuery, "SOLUTION FILE NAME"))
            {
                if (uiService.Solution.IsOpen)
                    state = uiService.Solution.FullName;
            }

            return state;
        }
        /// <summary>
        /// Items are handled in array order, and each item is tested against every token. Most
        /// tests use Contains and none are exclusive, so one item can run several blocks in the
        /// order written. For example, "rebuild-sn-prj|..." also matches "build-sn-prj". A null
        /// array does nothing and still returns true.
        /// </summary>
        protected bool SetEnvironmentState(object[] param)
        {
            // A null batch skips everything and still reports success.
            if (param != null)
            {
                // One DTE reference serves the whole batch, so an item that opens or closes a
                // solution changes what the IsOpen checks in later items see.
                var uiService = GetService(typeof(SDTE)) as DTE2;
                foreach (var item in param)
                {
                    try
                    {
                        // Only this token is compared exactly; the others match by Contains, so
                        // text around them does not stop a match.
                        if (String.Equals(item.ToString(), "CLOSE SOLUTION"))
                        {
                            if (uiService.Solution.IsOpen)
                                uiService.Solution.Close(true);
                        }
                        if (item.ToString().Contains("OPEN SOLUTION"))
                        {
                            // Expects "OPEN SOLUTION|path"; an item without '|' throws
                            // IndexOutOfRangeException, which is wrapped below.
                            var optype = item.ToString().Split('|')[1];
                            // The path after the first '|' is handed to Solution.Open. Any further
                            // '|' parts are ignored.
                            uiService.Solution.Open(optype);
                        }
                        if (item.ToString().Contains("ADD PROJECT"))
                        {
                            // Same "ADD PROJECT|path" format. A false Exclusive argument adds the
                            // project file to the current solution instead of replacing the
                            // solution.
                            var optype = item.ToString().Split('|')[1];
                            uiService.Solution.AddFromFile(optype, false);
                        }
                        if (item.ToString().Contains("BUILD SOLUTION"))
                        {
                            // Build(false) does not wait for the build to finish, so the next item
                            // in the batch starts while the build may still be running.
                            if (uiService.Solution.IsOpen)
                                uiService.Solution.SolutionBuild.Build(false);
                        }
                        // For "build-sn-prj|C:\s\Dal.csproj|C:\s\Bo.csproj", split[1] is the first
                        // path and Skip(1) passes both paths as the selection. The literal
                        // "CodeTrigger.VSE" in place of a path switches to a strict walk over
                        // every relevant project. The selected-projects walk waits 2000 ms after
                        // each relevant project, even when no path matched it.
                        if (item.ToString().Contains("build-sn-prj") && uiService.Solution.IsOpen)
                        {
                            var split = item.ToString().Split('|');
                            if (split != null && split.Length > 1 && !String.IsNullOrEmpty(split[1]))
                            {
                                if (String.Equals(split[1], "CodeTrigger.VSE"))
                                    this.ExecuteCommandOnAllProjectsInSolution("Build.BuildSelection", true);
                                else
                                    this.ExecuteCommandOnAllSelectedProjectsInSolution("Build.BuildSelection", true, split.Skip(1).ToList<string>(), 0, 2000, true);
                            }
                        }
                        // Rebuild uses the non-strict relevance check and no delays. Because the
                        // command is Build.RebuildSelection, the selected-projects walk does not
                        // reselect the last matched project afterwards.
                        if (item.ToString().Contains("rebuild-sn") && uiService.Solution.IsOpen)
                        {
                            var split = item.ToString().Split('|');
                            if (split != null && split.Length > 1 && !String.IsNullOrEmpty(split[1]))
                            {
                                if (String.Equals(split[1], "CodeTrigger.VSE"))
                                    this.ExecuteCommandOnAllProjectsInSolution("Build.RebuildSelection", false);
                                else
                                    this.ExecuteCommandOnAllSelectedProjectsInSolution("Build.RebuildSelection", false, split.Skip(1).ToList<string>(), 0, 0, true);
                            }
                        }

                        // Runs the command on every child of each project's "Service References"
                        // node.
                        if (item.ToString().Contains("UPDATE ALL SERVICE REFERENCES") && uiService.Solution.IsOpen)
                        {
                            this.ExecuteCommandOnAllServiceReferencesInSolution("VSProjects.RunCustomTool");
                        }

                        // Backup and restore are separate tokens, so a batch can bracket other
                        // steps, such as updating service references, between them.
                        if (item.ToString().Contains("BACKUP SERVICE REF CONFIGS") && uiService.Solution.IsOpen)
                        {
                            this.BackupServiceRefConfigs();
                        }

                        if (item.ToString().Contains("RESTORE SERVICE REF CONFIGS") && uiService.Solution.IsOpen)
                        {
                            this.RestoreServiceRefConfigs();
                        }

                        // Consumers are projects whose "Service References" node has children, and
                        // providers are all the others. One batch can hold both tokens to build
                        // consumers and providers as separate passes.
                        if (item.ToString().Contains("BUILD SERVICE CONSUMERS") && uiService.Solution.IsOpen)
                        {
                            this.BuildProjects(true, false);
                        }

                        if (item.ToString().Contains("BUILD SERVICE PROVIDERS") && uiService.Solution.IsOpen)
                        {
                            this.BuildProjects(false, true);
                        }

                        if (item.ToString().Contains("SAVE ALL PROJECTS") && uiService.Solution.IsOpen)
                        {
                            this.SaveAllProjects();
                        }

                        if (item.ToString().Contains("UNLOAD ALL PROJECTS") && uiService.Solution.IsOpen)
                        {
                            // Skip(1) drops the token, so "UNLOAD ALL PROJECTS|C:\s\Dal.csproj"
                            // passes just the path. A token with no paths passes an empty list,
                            // which matches no project.
                            this.LoadProjects(false, item.ToString().Split('|').Skip(1).ToList<string>());
                        }

                        if (item.ToString().Contains("RELOAD ALL PROJECTS") && uiService.Solution.IsOpen)
                        {
                            this.LoadProjects(true, item.ToString().Split('|').Skip(1).ToList<string>());
                        }
                    }
                    catch (Exception ex)
                    {
                        // The wrapped exception ends the foreach, so later items in the batch do
                        // not run. Its message holds the lower-cased item and the original message
                        // text.
                        throw new Exception("Error in mode setting: " + item.ToString().ToLower() + ": " + ex.Message);
                    }
                }
            }
            // The result is always true; failures come back as exceptions instead.
            return true;
        }

        protected void SaveAllProjects()
        {
            DTE2 uiService = GetService(typeof(SDTE)) as DTE2;
            if (uiService == null)
                return;
            if (uiService.Solution.IsOpen == false)
                return;
            string solutionName = uiService.Solution.Properties.Item("Name").Value.ToString();
            Window wSln = uiService.Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer);
            wSln.Activate();
            UIHierarchy uih = (UIHierarchy)wSln.Object;

            foreach (Project project in uiService.Solution.Projects)
            {
                // The strict check keeps only projects whose Kind equals "CodeTrigger.VSE" and
                // whose Object is not null. Every other project is saved by no call here and is
                // added to the ignore list.
                if (IsProjectRelevant(project, true) == false)
                    continue;
                // Each project is saved in place before the solution file is written.
                project.Save("");
            }
            // SaveAs with the solution's own FullName writes the solution file back to its current
            // path.
            uiService.Solution.SaveAs(uiService.Solution.FullName);
        }

        /// <summary>
        /// Unloads (load false) or reloads the top-level projects whose file name, ignoring case, is in
        /// the list, as in "UNLOAD ALL PROJECTS|C:\s\Dal.csproj|C:\s\Bo.csproj". Unloaded projects stay
        /// in Solution.Projects with their UniqueName, so the same list reloads them.
        /// </summary>
        protected void LoadProjects(bool load, IList<string> projectFileNames)
        {
            DTE2 uiService = GetService(typeof(SDTE)) as DTE2;
            IVsSolution solution = (IVsSolution)GetService(typeof(SVsSolution));
            // Only file names are compared, lower-cased, so "C:\s\Dal.csproj" matches a project
            // whose UniqueName is "Dal\Dal.csproj".
            var names = projectFileNames.Select(f => Path.GetFileName(f).ToLower()).ToList();

            // Copied first, because unloading or reloading replaces the entry in Solution.Projects.
            foreach (Project project in uiService.Solution.Projects.Cast<Project>().ToList())
            {
                string uniqueName;
                // A project whose UniqueName cannot be read is skipped rather than ending the
                // walk.
                try { uniqueName = project.UniqueName; }
                catch (Exception) { continue; }
                if (names.Contains(Path.GetFileName(uniqueName).ToLower()) == false)
                    continue;
                IVsHierarchy hierarchy;
                Guid projectGuid;
                // Unlike the reload or unload calls, a failure to map the name to a hierarchy or
                // GUID throws, and SetEnvironmentState wraps that exception.
                ErrorHandler.ThrowOnFailure(solution.GetProjectOfUniqueName(uniqueName, out hierarchy));
                ErrorHandler.ThrowOnFailure(solution.GetGuidOfProject(hierarchy, out projectGuid));
                // A project already in the asked state gives a failure code, which is ignored.
                if (load)
                    ((IVsSolution4)solution).ReloadProject(ref projectGuid);
                else
                    ((IVsSolution4)solution).UnloadProject(ref projectGuid, (uint)_VSProjectUnloadStatus.UNLOADSTATUS_UnloadedByUser);
            }
        }

        /// <summary>
        /// Copies each project's config files to ".bak" files beside them. Only projects whose
        /// Solution Explorer node has a "Service References" child are handled.
        /// </summary>
        protected void BackupServiceRefConfigs()
        {
            DTE2 uiService = GetService(typeof(SDTE)) as DTE2;
            if (uiService == null)
                return;
            if (uiService.Solution.IsOpen == false)
                return;
            string solutionName = uiService.Solution.Properties.Item("Name").Value.ToString();
            Window wSln = uiService.Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer);
            wSln.Activate();
            UIHierarchy uih = (UIHierarchy)wSln.Object;

            foreach (Project project in uiService.Solution.Projects)
            {
                if (IsProjectRelevant(project, false) == false)
                    continue;
                // The node path is the solution name, a backslash and the project name, which is
                // the form UIHierarchy.GetItem takes for a project directly under the solution.
                UIHierarchyItem projectItem = uih.GetItem(string.Concat(solutionName, @"\", project.Name));

                projectItem.Select(vsUISelectionType.vsUISelectionTypeSelect);
                foreach (var item2 in projectItem.UIHierarchyItems)
                {
                    var itemFile = ((UIHierarchyItem)item2);
                    if (String.Equals(itemFile.Name, "Service References") == false)
                        continue;
                    string projectFile = project.FullName;
                    string path = Path.GetDirectoryName(projectFile);
                    // Copy overwrites an existing .bak. A project that lacks one of the three
                    // files throws inside its own try, which skips just that file.
                    try { System.IO.File.Copy(string.Concat(path, @"\Web.config"), string.Concat(path, @"\Web.config.bak"), true); } catch { }
                    try { System.IO.File.Copy(string.Concat(path, @"\App.config"), string.Concat(path, @"\App.config.bak"), true); } catch { }
                    try { System.IO.File.Copy(string.Concat(path, @"\ServiceReferences.ClientConfig"), string.Concat(path, @"\ServiceReferences.ClientConfig.bak"), true); } catch { }
                }
            }
        }

        /// <summary>
        /// Reverses BackupServiceRefConfigs: each .bak is copied over its original and then
        /// deleted.
        /// </summary>
        protected void RestoreServiceRefConfigs()
        {
            DTE2 uiService = GetService(typeof(SDTE)) as DTE2;
            if (uiService == null)
                return;
            if (uiService.Solution.IsOpen == false)
                return;
            string solutionName = uiService.Solution.Properties.Item("Name").Value.ToString();
            Window wSln = uiService.Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer);
            wSln.Activate();
            UIHierarchy uih = (UIHierarchy)wSln.Object;

            foreach (Project project in uiService.Solution.Projects)
            {
                if (IsProjectRelevant(project, false) == false)
                    continue;
                UIHierarchyItem projectItem = uih.GetItem(string.Concat(solutionName, @"\", project.Name));

                projectItem.Select(vsUISelectionType.vsUISelectionTypeSelect);
                foreach (var item2 in projectItem.UIHierarchyItems)
                {
                    var itemFile = ((UIHierarchyItem)item2);
                    if (String.Equals(itemFile.Name, "Service References") == false)
                        continue;
                    string projectFile = project.FullName;
                    string path = Path.GetDirectoryName(projectFile);
                    // Delete follows Copy inside the same try, so a failed copy leaves the .bak in
                    // place.
                    try { System.IO.File.Copy(string.Concat(path, @"\Web.config.bak"), string.Concat(path, @"\Web.config"), true); System.IO.File.Delete(string.Concat(path, @"\Web.config.bak")); } catch { }
                    try { System.IO.File.Copy(string.Concat(path, @"\App.config.bak"), string.Concat(path, @"\App.config"), true); System.IO.File.Delete(string.Concat(path, @"\App.config.bak")); } catch { }
                    try { System.IO.File.Copy(string.Concat(path, @"\ServiceReferences.ClientConfig.bak"), string.Concat(path, @"\ServiceReferences.ClientConfig"), true); System.IO.File.Delete(string.Concat(path, @"\ServiceReferences.ClientConfig.bak")); } catch { }
                }
            }
        }

        /// <summary>
        /// The two flags choose which group to build. Passing both builds every relevant project,
        /// and passing neither only walks the tree.
        /// </summary>
        protected void BuildProjects(bool buildServiceConsumers, bool buildServiceProviders)
        {
            DTE2 uiService = GetService(typeof(SDTE)) as DTE2;
            if (uiService == null)
                return;
            if (uiService.Solution.IsOpen == false)
                return;
            string solutionName = uiService.Solution.Properties.Item("Name").Value.ToString();
            Window wSln = uiService.Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer);
            wSln.Activate();
            UIHierarchy uih = (UIHierarchy)wSln.Object;

            foreach (Project project in uiService.Solution.Projects)
            {
                if (IsProjectRelevant(project, false) == false)
                    continue;
                bool prjhasrefs = false;
                UIHierarchyItem projectItem = uih.GetItem(string.Concat(solutionName, @"\", project.Name));
                projectItem.Select(vsUISelectionType.vsUISelectionTypeSelect);
                UIHierarchyItem itemgrp = null;
                bool allowBuild = false;
                // Each child node is selected in turn until the "Service References" node is
                // found. A project without that node counts as having no references.
                foreach (var item2 in projectItem.UIHierarchyItems)
                {
                    UIHierarchyItem item = (UIHierarchyItem)item2;
                    item.Select(vsUISelectionType.vsUISelectionTypeSelect);
                    if (((UIHierarchyItem)item2).Name == "Service References")
                    {
                        // The node's expanded state is saved before expanding it, because its
                        // children are listed only when expanded; the saved state is put back at
                        // 479.
                        allowBuild = ((UIHierarchyItem)item2).UIHierarchyItems.Expanded;
                        ((UIHierarchyItem)item2).UIHierarchyItems.Expanded = true;
                        itemgrp = item;
                        if (((UIHierarchyItem)item2).UIHierarchyItems.Count > 0)
                            prjhasrefs = true;
                        break;
                    }
                }
                if (itemgrp != null)
                    itemgrp.UIHierarchyItems.Expanded = allowBuild;

                if (prjhasrefs && buildServiceConsumers)
                    uiService.Solution.SolutionBuild.BuildProject(uiService.Solution.SolutionBuild.ActiveConfiguration.Name, project.UniqueName, true);
                if (!prjhasrefs && buildServiceProviders)
                    uiService.Solution.SolutionBuild.BuildProject(uiService.Solution.SolutionBuild.ActiveConfiguration.Name, project.UniqueName, true);
            }
        }

        /// <summary>
        /// Selects each relevant project in turn and runs the command on that selection. An empty
        /// command only walks and selects.
        /// </summary>
        protected void ExecuteCommandOnAllProjectsInSolution(string command, bool strict)
        {
            DTE2 uiService = GetService(typeof(SDTE)) as DTE2;
            if (uiService == null)
                return;
            if (uiService.Solution.IsOpen == false)
                return;
            string solutionName = uiService.Solution.Properties.Item("Name").Value.ToString();
            Window wSln = uiService.Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer);
            wSln.Activate();
            UIHierarchy uih = (UIHierarchy)wSln.Object;

            foreach (Project project in uiService.Solution.Projects)
            {
                if (IsProjectRelevant(project, strict) == false)
                    continue;
                UIHierarchyItem projectItem = uih.GetItem(string.Concat(solutionName, @"\", project.Name));
                projectItem.Select(vsUISelectionType.vsUISelectionTypeSelect);

                if(String.IsNullOrEmpty(command) == false)
                    uiService.ExecuteCommand(command, "");
            }
        }

        /// <summary>
        /// Walks the relevant projects, selects each one and runs the command for each listed path
        /// whose file name matches the project's UniqueName file name. For example, the list
        /// ["C:\s\Dal.csproj"] and UniqueName "Dal\Dal.csproj" both give "dal.csproj", so the
        /// command runs for that project. A file name listed twice runs the command twice.
        /// </summary>
        protected void ExecuteCommandOnAllSelectedProjectsInSolution(string command, bool strict, IList<string> projectFileNames, int preTimeDelayMsecs, int postTimeDelayMsecs, bool swallowExceptions = false)
        {
            DTE2 uiService = GetService(typeof(SDTE)) as DTE2;
            if (uiService == null)
                return;
            if (uiService.Solution.IsOpen == false)
                return;
            string solutionName = uiService.Solution.Properties.Item("Name").Value.ToString();
            Window wSln = uiService.Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer);
            wSln.Activate();
            UIHierarchy uih = (UIHierarchy)wSln.Object;

            // Holds the node path of the last project the command ran on, and that project is
            // selected again at the end.
            string selector = "";

            foreach (Project project in uiService.Solution.Projects)
            {
                if (IsProjectRelevant(project, strict) == false)
                    continue;

                var itemUId = project.Name;
                UIHierarchyItem projectItem = uih.GetItem(string.Concat(solutionName, @"\", itemUId));
                projectItem.Select(vsUISelectionType.vsUISelectionTypeSelect);


                if (String.IsNullOrEmpty(command) == false)
                {
                    try
                    {
                        // Both delays block the calling thread. They run once per relevant
                        // project, whether or not any listed path matches it.
                        if(preTimeDelayMsecs > 0)
                            Thread.Sleep(TimeSpan.FromMilliseconds(preTimeDelayMsecs));
                        foreach (var item in projectFileNames)
                        {
                            var name = item;
                            // Splitting on the platform separator keeps the last path segment. A
                            // path written with '/' is not split and only matches when it is a
                            // bare file name.
                            string[] parts = name.Split(Path.DirectorySeparatorChar);
                            string srcItemName = parts[parts.Count() - 1];

                            string[] prjparts = project.UniqueName.Split(Path.DirectorySeparatorChar);
                            string tarItemName = prjparts[prjparts.Count() - 1];
                            if (String.Equals(srcItemName.ToLower(), tarItemName.ToLower()))
                            {
                                uiService.ExecuteCommand(command, "");
                                selector = string.Concat(solutionName, @"\", itemUId);
                            }
                        }
                        if (postTimeDelayMsecs > 0)
                            Thread.Sleep(TimeSpan.FromMilliseconds(postTimeDelayMsecs));
                    }
                    catch
                    {
                        // With swallowExceptions set, a failure skips the rest of this project's
                        // paths and its delay, and the walk goes on to the next project.
                        if (swallowExceptions == false)
                            throw;
                    }
                }
            }
            // No path matched, so nothing was run and the selection is left as the walk ended it.
            if (String.IsNullOrEmpty(selector))
                return;

            if (String.Equals(command, "Build.RebuildSelection"))
                return;

            var item2 = uih.GetItem((selector));
            item2.Select(vsUISelectionType.vsUISelectionTypeSelect);
        }
        /// <summary>
        /// For each relevant project, expands its "Service References" node and runs the command on
        /// each child with UI prompts suppressed. Each node is then put back to its earlier
        /// expanded state.
        /// </summary>
        protected void ExecuteCommandOnAllServiceReferencesInSolution(string command)
        {
            DTE2 uiService = GetService(typeof(SDTE)) as DTE2;
            if (uiService == null)
                return;
            if (uiService.Solution.IsOpen == false)
                return;
            string solutionName = uiService.Solution.Properties.Item("Name").Value.ToString();
            Window wSln = uiService.Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer);
            wSln.Activate();
            UIHierarchy uih = (UIHierarchy)wSln.Object;

            foreach (Project project in uiService.Solution.Projects)
            {
                if (IsProjectRelevant(project, false) == false)
                    continue;
                UIHierarchyItem projectItem = uih.GetItem(string.Concat(solutionName, @"\", project.Name));
                projectItem.Select(vsUISelectionType.vsUISelectionTypeSelect);
                UIHierarchyItem itemgrp = null;
                bool allowCodeGen = false;
                foreach (var item2 in projectItem.UIHierarchyItems)
                {
                    if (((UIHierarchyItem)item2).Name != "Service References")
                        continue;
                    ((UIHierarchyItem)item2).Select(vsUISelectionType.vsUISelectionTypeSelect);
                    allowCodeGen = ((UIHierarchyItem)item2).UIHierarchyItems.Expanded;
                    ((UIHierarchyItem)item2).UIHierarchyItems.Expanded = true;
                    itemgrp = (UIHierarchyItem)item2;
                    foreach (UIHierarchyItem item3 in ((UIHierarchyItem)item2).UIHierarchyItems)
                    {
                        item3.Select(vsUISelectionType.vsUISelectionTypeSelect);
                        // The finally resets SuppressUI even when the command throws, so the IDE
                        // does not stay silent after a failure.
                        uiService.SuppressUI = true;
                        try { uiService.ExecuteCommand(command, ""); }
                        finally { uiService.SuppressUI = false; }
                    }
                    // Only the first "Service References" node of a project is handled.
                    break;
                }
                if ((itemgrp != null) == true)
                {
                    itemgrp.UIHierarchyItems.Expanded = allowCodeGen;
                }
            }
        }
        /// <summary>
        /// Decides whether a project takes part in a walk. A strict check needs a non-null Object
        /// and the Kind "CodeTrigger.VSE", and a project that fails it is listed so that later
        /// strict checks return false at once. A non-strict check accepts any project with a
        /// non-null Object; one with a null Object passes only when its Kind is "CodeTrigger.VSE".
        /// Non-strict checks neither read nor change the list.
        /// </summary>
        private bool IsProjectRelevant(EnvDTE.Project project, bool strict)
        {
            // Reading UniqueName tests whether the project object can be used; any exception marks
            // the project as not relevant.
            try { var ignore = project.UniqueName; }
            catch (Exception) { return false; }
            // A listed project returns false before it can be added again, so the list holds each
            // name at most once.
            if (strict == true && _listIgnoreProjects.Contains(project.UniqueName) == true)
                return false;
            if (strict == true)
            {
                bool result = (project.Object != null && project.Kind == "CodeTrigger.VSE");
                if (result == false)
                    _listIgnoreProjects.Add(project.UniqueName);
                return result;
            }
            if (project.Object == null)
                return project.Kind == "CodeTrigger.VSE";
            return true;
        }

        /// <summary>
        /// Shows an OK message box titled with the application name. The message is a composite
        /// format string in which {0} becomes this package's ToString, so literal braces must be
        /// doubled or string.Format throws.
        /// </summary>
        protected void ShowMessage(string message)
        {
            IVsUIShell uiShell = (IVsUIShell)GetService(typeof(SVsUIShell));
            Guid id = Guid.Empty;
            int result;
            ErrorHandler.ThrowOnFailure(uiShell.ShowMessageBox(
                0,
                ref id,
                Resources.ResourceFiles.ApplicationName,
                string.Format(CultureInfo.CurrentCulture, message, this.ToString()),
                string.Empty,
                0,
                OLEMSGBUTTON.OLEMSGBUTTON_OK,
                OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST,
                OLEMSGICON.OLEMSGICON_INFO,
                0,        // false
                out result));
        }

        /// <summary>
        /// GetFullPath resolves relative parts against the current directory before the comparison,
        /// which ignores case. For example, "C:\s\..\s\A.sln" and "c:\S\a.sln" compare equal.
        /// </summary>
        protected bool PathIsEqual(string pathA, string pathB)
        {
            string text = Path.GetFullPath(pathA);
            string text2 = Path.GetFullPath(pathB);
            return String.Equals(text, text2, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
