/*
 * Adds a folder to the machine-wide PATH or removes it, runs Windows Installer packages listed in
 * Prereq.xml, and records and later runs an IDE setup executable. Prereq.xml and log.txt are found
 * in the directory of the executing assembly, so they must sit beside the program. SaveIde writes
 * a devenvsetup element that RunDevEnvSetup reads back when it is given LOG, so the save must come
 * first, either earlier in the same argument or in an earlier run. Failures are reported through
 * the ref output string and a false result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Linq;
using System.Diagnostics;
using Microsoft.Win32;

namespace CodeTriggerPreq
{
    public class PreqInstaller

    {
        /// <summary>
        /// Appends ';' plus folder to the raw machine PATH when the folder text is not already a
        /// substring of it. Returns true on every path and does not write output.
        /// </summary>
        public static bool SetEnvironmentVariables(ref String output, String folder)
        {
            string path = folder;
            string registryPath = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment\";
            // DoNotExpandEnvironmentNames keeps entries such as %SystemRoot% unexpanded, so
            // writing the string back keeps those references instead of their current values. A
            // missing PATH value reads as an empty string.
            string myET = (string)Registry.LocalMachine.OpenSubKey(registryPath).GetValue("PATH", "", RegistryValueOptions.DoNotExpandEnvironmentNames);
            {
                // We have to also add the Ralvaren folder in the Common Files folder to the environment path
                if (!myET.Contains(path))
                {
                    Console.Write("Adding " + path + " to the path environmental variable..");
                    // Target Machine writes the machine-wide PATH in the registry, not just this
                    // process's copy. Example: "C:\A;C:\B" with folder "D:\F" becomes
                    // "C:\A;C:\B;D:\F".
                    System.Environment.SetEnvironmentVariable("PATH", myET + ";" + path, EnvironmentVariableTarget.Machine);
                    Console.Write("..done");
                }

                else
                {
                    Console.WriteLine(path + " already exists as an environment variable.");
                }
            }
            return true;
        }

        /// <summary>
        /// Removal only happens when folder contains "ralvaren" in any case. Any other folder
        /// returns at once and PATH is left as it is.
        /// </summary>
        public static bool ClearEnvironmentVariables(ref String output, String folder)
        {
            String path = folder;
            string registryPath = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment\";
            string myET = (string)Registry.LocalMachine.OpenSubKey(registryPath).GetValue("PATH", "", RegistryValueOptions.DoNotExpandEnvironmentNames);

            // We have to also remove the Ralvaren folder in the Common Files folder to the environment path
            if (!path.ToLower().Contains("ralvaren"))
            {
                Console.Write("No enviroment variables found or removed..");
                return true;
            }
            // Forms followed by ';' are removed first so their separator goes with them; removing
            // the bare path first would leave an empty ";;" slot. Example: "C:\A;F;C:\B" becomes
            // "C:\A;C:\B".
            if (myET.ContainsCaseInsensitive(path + ";"))
            {
                Console.Write("Found " + path + "; in environment variables, clearing..");
                myET = myET.ReplaceCaseInsensitive(path + ";", "");
            }
            // A second spelling of the folder, with a doubled backslash before Extensions\Ralvaren,
            // is removed as well.
            String ssPath = path.ReplaceCaseInsensitive("\\Extensions\\Ralvaren", "\\\\Extensions\\Ralvaren");
            // When folder has no such segment, ssPath equals path, so this check and the one below
            // find nothing left to remove.
            if (myET.ContainsCaseInsensitive(ssPath + ";"))
            {
                Console.Write("Found " + ssPath + "; in environment variables, clearing..");
                myET = myET.ReplaceCaseInsensitive(ssPath + ";", "");
            }

            // Catches the last entry, which has no trailing ';'. Example: "C:\A;F" becomes "C:\A;"
            // here, and the step below strips the ';' to give "C:\A".
            if (myET.ContainsCaseInsensitive(path))
            {
                Console.Write("Found " + path + " in environment variables, clearing..");
                myET = myET.ReplaceCaseInsensitive(path, "");
            }
            if (myET.ContainsCaseInsensitive(ssPath))
            {
                Console.Write("Found " + ssPath + " in environment variables, clearing..");
                myET = myET.ReplaceCaseInsensitive(ssPath, "");
            }
            myET = myET.Trim();
            // At most one trailing ';' is removed, and the result is written back even when
            // nothing matched.
            if (myET.EndsWith(";"))
            {
                myET = myET.Substring(0, myET.Length - 1);
            }
            System.Environment.SetEnvironmentVariable("PATH", myET, EnvironmentVariableTarget.Machine);
            Console.Write("..done");
            return true;
        }

        /// <summary>
        /// Runs msiexec for each Prerequisite whose Installed text is NO in any case, one at a
        /// time. Returns false at the first package that fails to start, or when the file cannot be
        /// read or an entry lacks one of its four children. Packages after a failure are not
        /// attempted.
        /// </summary>
        public static Boolean InstallPrerequisites(ref String output)
        {
            // this method will read from the Prereq.xml file, run through and execute msi's if the installed state is no
            string loc = GetCodeBaseLocation();
            if (loc == null)
            {
                output = "CodeTrigger Initialization: Error reading installation directory.";
                return false;
            }
            string prereqFile = loc + "\\Prereq.xml";
            string contactMsg = "\nSome CodeTrigger features might be unavailable. Installation logfiles are available at " + loc + "\\log.txt";
            string logPath = loc + @"\log.txt";
            string logPathArgs = "\"" + logPath + "\"";

            XDocument prereqXml = null;
            XElement root = null;
            try
            {
                prereqXml = XDocument.Load(prereqFile);
                root = prereqXml.Root;
                IEnumerable<XElement> prereqs = root.Descendants("Prerequisite");
                foreach (XElement prereq in prereqs)
                {
                    // ElementAt(0) throws when a child is missing, and the outer catch turns that
                    // into the reading-state error.
                    XElement msi = prereq.Descendants("Msi").ElementAt(0);
                    XElement version = prereq.Descendants("Version").ElementAt(0);
                    XElement installed = prereq.Descendants("Installed").ElementAt(0);
                    XElement flags = prereq.Descendants("Flags").ElementAt(0);

                    if (installed.Value.ToUpper() == "NO")
                    {
                        string msiPath = loc + "\\" + msi.Value;
                        string msiPathArgs = "\"" + msiPath + "\"";
                        string msiFlags = flags.Value;
                        //Install if the installed state is NO
                        try
                        {
                            Console.Write("Installing..." + msi.Value);
                            // Example: Msi "a.msi" with Flags "/qn" runs msiexec /i "loc\a.msi"
                            // /L*v "loc\log.txt" /qn. The quotes keep paths that contain spaces as
                            // single arguments.
                            System.Diagnostics.Process process = System.Diagnostics.Process.Start("msiexec", @"/i " + msiPathArgs + " " + "/L*v " + logPathArgs + " " + msiFlags);
                            process.WaitForExit();
                            installed.Value = "YES"; //Update the flag
                            Console.Write(" ..complete");
                            Console.WriteLine("");
                        }
                        catch (Exception e)
                        {
                            // Returning here bypasses the outer catch, so the caller gets this
                            // message naming the package instead of the generic one.
                            output = "CodeTrigger Initialization: Error installing pre-requisites: " + msiPath + " :" + Environment.NewLine + Environment.NewLine + e.Message + " " + Environment.NewLine + Environment.NewLine + contactMsg;
                            return false;
                        }
                    }

                }
            }
            catch (Exception)
            {
                output = "CodeTrigger Initialization: Error reading installation state (prereq.xml) " + contactMsg;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates or replaces the devenvsetup child of the root so that a later DEVENV|LOG can
        /// find it. Load and Save are outside any try, so a missing or unwritable file throws to
        /// the caller instead of returning false.
        /// </summary>
        public static Boolean SaveIde(string devEnvPath, ref String output)
        {
            string loc = GetCodeBaseLocation();
            if (loc == null)
            {
                output = "CodeTrigger Initialization: Error reading installation directory.";
                return false;
            }
            string prereqFile = loc + "\\Prereq.xml";

            XDocument prereqXml = null;
            XElement root = null;
            prereqXml = XDocument.Load(prereqFile);
            root = prereqXml.Root;

            root.SetElementValue("devenvsetup", devEnvPath);
            prereqXml.Save(prereqFile);

            return true;
        }
        /// <summary>
        /// Starts the given executable with /setup and waits for it to exit. An empty path returns
        /// true without running anything. LOG in any case swaps in the first saved devenvsetup
        /// value. Any exception, including a failed load of Prereq.xml, gives false.
        /// </summary>
        public static bool RunDevEnvSetup(string devenvPath, ref String output)
        {
            try
            {
                if (string.IsNullOrEmpty(devenvPath)) { return true; }

                if (devenvPath.ToUpper() == "LOG")
                {
                    // Cleared first so that a file with no devenvsetup element ends at the empty
                    // check below instead of trying to start "LOG".
                    devenvPath = null;
                    string loc = GetCodeBaseLocation();
                    if (loc == null)
                    {
                        output = "CodeTrigger Initialization: Error reading installation directory.";
                        return false;
                    }
                    string prereqFile = loc + "\\Prereq.xml";

                    XDocument prereqXml = null;
                    XElement root = null;
                    prereqXml = XDocument.Load(prereqFile);
                    root = prereqXml.Root;
                    // Descendants searches at any depth, while SaveIde writes a direct child of
                    // the root.
                    var devenvElements = root.Descendants("devenvsetup");
                    if (devenvElements != null && devenvElements.Count() > 0)
                    {
                        devenvPath = devenvElements.ElementAt(0).Value;
                    }
                }

                if (string.IsNullOrEmpty(devenvPath)) { return true; }

                Console.WriteLine("To refresh the tools menu options in VS2012+, required to run devenv /setup");
                Console.Write("Running devenv /setup. This could take a few minutes, please wait..");
                Console.WriteLine("");
                Console.WriteLine("setup program found at " + devenvPath);
                Console.WriteLine("running " + devenvPath + "/setup...");
                System.Diagnostics.Process process = System.Diagnostics.Process.Start(devenvPath, "/setup");
                process.WaitForExit();
                Console.Write(" ..complete");
                Console.WriteLine("");

                return true;
            }
            catch (Exception e)
            {
                output = "CodeTrigger Setup: Error refreshing DEVENV /SETUP " + devenvPath + " " + e.Message;
                return false;
            }

        }


        /// <summary>
        /// Callers treat a null directory as an unreadable installation directory.
        /// </summary>
        private static string GetCodeBaseLocation()
        {
            var assemblyLoc = Assembly.GetExecutingAssembly().Location;
            string loc = Path.GetDirectoryName(assemblyLoc);
            return loc;
        }
    }
}
