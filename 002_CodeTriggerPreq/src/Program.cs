/*
 * Console entry point that takes one argument of '+'-separated commands and runs them left to
 * right, handing PATH, package and IDE setup work to PreqInstaller. The other commands check for
 * running processes or print notices. NAME|value commands are matched by a case-sensitive
 * substring test in the fixed order PREQ, CLEARVAR, SAVEIDE, DEVENV, so the first name found wins.
 * The remaining commands must match the whole token in any case, and unrecognised tokens are
 * skipped. Several branches block on Console.ReadLine, so an unattended run waits for Enter at
 * those points.
 */
using System;
using System.Linq;

namespace CodeTriggerPreq
{
    class Program
    {

        /// <summary>
        /// PREQ|installation path|
        /// DEVENV|pathtodevenv|
        /// </summary>
        /// <param name="args"></param>

        static void Main(string[] args)
        {

            // Requires at least one argument. Example: "PREQ|C:\X+DEVENV|LOG+README" gives three
            // tokens: set PATH and install packages for C:\X, run the saved setup executable, then
            // show the notice.
            string argsSplit = args[0];

            String[] sArgs = argsSplit.Split('+');

            Console.WriteLine("Installing CodeTrigger 6.1.0.7..");
            foreach (String s in sArgs)
            {
                // Because this is a substring test, a token such as "xPREQ|F" also matches. Each
                // NAME|value token needs a '|' so that index [1] exists.
                if (s.Contains("PREQ"))
                {
                    String[] sPreq = s.Split('|');
                    Console.WriteLine("Installing CodeTrigger Prerequisites..");
                    String folder = sPreq[1];
                    Console.WriteLine("Installation folder: " + folder);
                    String output = "";

                    // Runs before the package installs. Its result is ignored, and output stays
                    // empty, so the next line prints a blank line.
                    CodeTriggerPreq.PreqInstaller.SetEnvironmentVariables(ref output, folder);

                    Console.WriteLine(output);
                    output = "";
                    // On failure the message is shown and ReadLine holds the console until Enter,
                    // so the text can be read before the window closes.
                    if (!CodeTriggerPreq.PreqInstaller.InstallPrerequisites(ref output))
                    {
                        Console.WriteLine(output);
                        Console.WriteLine("Press any key to continue..");
                        Console.ReadLine();
                    }
                    else
                    { Console.WriteLine(output); }
                    Console.WriteLine("Installing CodeTrigger Prerequisites..complete");
                }
                else

                    if (s.Contains("CLEARVAR"))
                {
                    var sPreq = s.Split('|');
                    String folder = sPreq[1];
                    Console.WriteLine("Installation folder: " + folder);
                    String output = "";
                    // Nothing is removed unless folder contains "ralvaren".
                    CodeTriggerPreq.PreqInstaller.ClearEnvironmentVariables(ref output, folder);

                    Console.WriteLine(output);
                    output = "";
                }

                else

                    if (s.Contains("SAVEIDE"))
                {
                    var output = "";
                    var sPreq = s.Split('|');
                    // Stores the value for a DEVENV|LOG token, which may come later in this
                    // argument or in another run.
                    if (!CodeTriggerPreq.PreqInstaller.SaveIde(sPreq[1], ref output))
                    {
                        Console.WriteLine(output);
                    }
                }
                else

                    if (s.Contains("DEVENV"))
                {
                    String[] ss = s.Split('|');
                    String output = "";
                    // ss[1] is either an executable path or LOG. An empty value makes
                    // RunDevEnvSetup return true without starting anything.
                    if (!CodeTriggerPreq.PreqInstaller.RunDevEnvSetup(ss[1], ref output))
                    {
                        Console.WriteLine(output);
                        Console.WriteLine("Press any key to continue..");
                        Console.ReadLine();
                    }
                }
                else
                        if (s.ToUpper() == "CHECKVS")
                {
                    // Matched as the whole token in any case, unlike the NAME|value commands
                    // above.
                    devenvIsRunningInform();
                }
                else
                            if (s.ToUpper() == "CHECKVSUNINSTALL")
                {
                    devenvIsRunningInformUninstall();
                }
                else
                            if (s.ToUpper() == "CHECKEA")
                {
                    eaIsRunningInform();
                }
                else
                            if (s.ToUpper() == "CHECKEAUNINSTALL")
                {
                    eaIsRunningInformUninstall();
                }
                else
                            if (s.ToUpper() == "README")
                {
                    // Waits after the notice so the user can read it before the remaining tokens
                    // run.
                    Console.WriteLine("");
                    Console.WriteLine("********************PLEASE READ!!*******************************");
                    Console.WriteLine("The first time you start up CodeTrigger for Visual Studio, if you get an error stating that 'Exception has been thrown by the target of an invocation' then please restart your system to complete installation");
                    Console.WriteLine("");
                    Console.WriteLine("The first time you start up the CodeTrigger Addin for Enterprise Architect, if you get a blank CodeTrigger Tab saying 'No current diagram', then please restart your system to complete installation.");
                    Console.WriteLine("");
                    Console.WriteLine("***************************************************************");
                    Console.WriteLine("Press any key to continue..");
                    Console.ReadLine();
                }
                else
                                if (s.ToUpper() == "READMEUNINSTALL")
                {
                    Console.WriteLine("");
                    Console.WriteLine("********************PLEASE READ!!*******************************");
                    Console.WriteLine("The first time you start up Visual Studio after CodeTrigger uninstall, if you get an error stating that 'Exception has been thrown by the target of an invocation' then please restart your system to complete uninstallation.");
                    Console.WriteLine("");
                    Console.WriteLine("The first time you start up Enterprise Architect after CodeTrigger uninstall, if you get a blank CodeTrigger Tab saying 'No current diagram', then please restart your system to complete uninstallation.");
                    Console.WriteLine("");
                    Console.WriteLine("***************************************************************");
                    Console.WriteLine("Press any key to continue..");
                    Console.ReadLine();
                }
            }

            Console.WriteLine("");
            Console.WriteLine("Cleaning up...");
            // Keeps the last messages visible for five seconds before the process exits.
            System.Threading.Thread.Sleep(5000);
        }

        /// <summary>
        /// Scans every running process and prompts on the first one named exactly devenv. break
        /// stops repeated prompts when several instances are running. This comparison is
        /// case-sensitive, while the ea checks lower-case the name first.
        /// </summary>
        private static void devenvIsRunningInform()
        {
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process proc in processes)
            {
                if (proc.ProcessName == "devenv")
                {
                    Console.WriteLine("An instance of Visual Studio is still running.\nYou will have to restart Visual Studio after the CodeTrigger installation to take advantage of the installed features.");
                    Console.WriteLine("Press any key to continue...");
                    Console.ReadLine();
                    break;
                }
            }
        }
        /// <summary>
        /// Same scan as devenvIsRunningInform, with the uninstall wording.
        /// </summary>
        private static void devenvIsRunningInformUninstall()
        {
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process proc in processes)
            {
                if (proc.ProcessName == "devenv")
                {
                    Console.WriteLine("An instance of Visual Studio is still running.\nPlease restart Visual Studio after the CodeTrigger uninstallation to complete the process.");
                    Console.WriteLine("Press any key to continue...");
                    Console.ReadLine();
                    break;
                }
            }
        }

        /// <summary>
        /// Lower-cases each process name so that EA, Ea and ea all match, and prompts once.
        /// </summary>
        private static void eaIsRunningInform()
        {
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process proc in processes)
            {
                if (proc.ProcessName.ToLower() == "ea")
                {
                    Console.WriteLine("An instance of Enterprise Architect is still running.\nYou will have to restart Enterprise Architect after the CodeTrigger installation to take advantage of the installed features.");
                    Console.WriteLine("Press any key to continue...");
                    Console.ReadLine();
                    break;
                }
            }
        }
        /// <summary>
        /// Same scan as eaIsRunningInform, used on the uninstall path.
        /// </summary>
        private static void eaIsRunningInformUninstall()
        {
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process proc in processes)
            {
                if (proc.ProcessName.ToLower() == "ea")
                {
                    Console.WriteLine("An instance of Enterprise Architect is still running.\nPlease restart Enterprise Architect after the CodeTrigger installation to complete the process.");
                    Console.WriteLine("Press any key to continue...");
                    Console.ReadLine();
                    break;
                }
            }
        }
    }
}
