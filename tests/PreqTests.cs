/*
 * Runs the installer helper Preq.exe under Mono in a throwaway copy for each test, and checks its
 * console output, its exit code and the files it writes. NewInstall builds that copy: Preq.exe,
 * optionally Prereq.xml, and a file-based registry holding a machine PATH of /usr/bin. Run starts
 * the helper with one argument, points Mono at that registry, puts the repository's stubs folder
 * first on PATH, and returns standard output followed by standard error. Recorder writes a shell
 * script that saves its arguments to ran.txt, so a test can see whether the helper started a
 * program and how. The tests pass commands as NAME|argument, several joined with '+'.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Runs the installer helper as the README starts it: a copy of its output folder, Mono's registry in a
    /// temporary folder holding the machine PATH key, stubs/ (msiexec) on PATH.</summary>
    public static class Preq
    {
        /// <summary>
        /// Each call makes a new folder under the temp path, named from a new GUID, so no two calls
        /// share a folder.
        /// </summary>
        public static string NewInstall(bool withPrereqXml = true)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "preq-" + Guid.NewGuid().ToString("N"))).FullName;
            var bin = Path.GetDirectoryName(typeof(CodeTriggerPreq.PreqInstaller).Assembly.Location);
            File.Copy(Path.Combine(bin, "Preq.exe"), Path.Combine(dir, "Preq.exe"));
            if (withPrereqXml) File.Copy(Path.Combine(bin, "Prereq.xml"), Path.Combine(dir, "Prereq.xml"));
            // The folder path mirrors the machine environment key under registry/LocalMachine. Its
            // values.xml holds one string value, PATH, set to /usr/bin, for the helper to read and
            // change.
            var key = Directory.CreateDirectory(Path.Combine(dir, "registry/LocalMachine/system/currentcontrolset/control/session manager/environment")).FullName;
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"PATH\" type=\"string\">/usr/bin</value></values>");
            return dir;
        }

        public static string Run(string dir, string args, out int exitCode)
        {
            // The whole argument string is wrapped in one pair of quotes, so spaces inside it
            // reach the helper as a single argument.
            var psi = new ProcessStartInfo("mono", "Preq.exe \"" + args + "\"")
            { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            // MONO_IOMAP=all makes Mono match paths case-insensitively and accept backslashes. The
            // helper's Windows-style paths and its mixed-case file names, such as prereq.xml, rely
            // on this.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Four folders up from the test assembly is taken as the repository root. Its stubs
            // folder comes before the inherited PATH, so msiexec resolves to the stub.
            var repo = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Preq).Assembly.Location), "../../../.."));
            psi.EnvironmentVariables["PATH"] = Path.Combine(repo, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            using (var p = Process.Start(psi))
            {
                // Closing standard input at once means any prompt reads end of stream instead of
                // waiting for input.
                p.StandardInput.Close();
                // Standard error is drained on another task while standard output is read, so
                // neither pipe can fill up and block the child. The returned text puts the error
                // output last.
                var error = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd() + error.Result;
                p.WaitForExit();
                exitCode = p.ExitCode;
                return output;
            }
        }

        /// <summary>
        /// For commands expected to succeed: a non-zero exit fails the test, with the helper's
        /// output as the message.
        /// </summary>
        public static string Run(string dir, string args) { int rc; var o = Run(dir, args, out rc); Assert.True(rc == 0, o); return o; }

        /// <summary>A program that records the arguments it was started with in ran.txt beside it.</summary>
        public static string Recorder(string dir, string name)
        {
            var path = Path.Combine(dir, name);
            // The script overwrites ran.txt on each run, so only the arguments of the last start
            // are kept.
            File.WriteAllText(path, "#!/bin/sh\necho \"$@\" > \"" + Path.Combine(dir, "ran.txt") + "\"\n");
            // chmod has to finish first, or the script could not be started without its execute
            // bit.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }
    }

    /// <summary>CHECK* walk every process, and a process that ends during the walk makes them throw: these tests
    /// run alone.</summary>
    [CollectionDefinition("Preq", DisableParallelization = true)]
    public class PreqCollection { }

    [Collection("Preq")]
    public class PreqInstallTests
    {
        [Fact]
        public void Preq_AddsFolderAndRunsMsiexecForEachPackageNotInstalled()
        {
            var dir = Preq.NewInstall();
            // A single PREQ run both adds the folder to the registry PATH and reports installing
            // SharedManagementObjects.msi through the msiexec stub.
            var output = Preq.Run(dir, "PREQ|/opt/tool");
            Assert.Contains("Adding /opt/tool to the path environmental variable", output);
            Assert.Contains("Installing...SharedManagementObjects.msi", output);
            Assert.True(File.Exists(Path.Combine(dir, "log.txt"))); // the log path handed to msiexec
        }

        [Fact]
        public void Preq_WithoutPrereqXml_ReportsTheReadError()
        {
            // Run asserts a zero exit code, so a missing Prereq.xml is reported in the output
            // without failing the process.
            var output = Preq.Run(Preq.NewInstall(false), "PREQ|/opt/tool");
            Assert.Contains("Error reading installation state (prereq.xml)", output);
        }

        [Fact]
        public void ClearVar_ClearsOnlyForTheVendorFolder()
        {
            var dir = Preq.NewInstall();
            // Only a folder under the vendor's folder finds variables to clear; any other folder
            // reports that none were found.
            Assert.Contains("..done", Preq.Run(dir, "CLEARVAR|/opt/Ralvaren/x"));
            Assert.Contains("No enviroment variables found or removed", Preq.Run(dir, "CLEARVAR|/opt/other"));
        }

        [Fact]
        public void SaveIde_ThenDevenvLog_RunsTheSavedProgramWithSetup()
        {
            var dir = Preq.NewInstall();
            var devenv = Preq.Recorder(dir, "devenv");
            // Two commands in one argument: SAVEIDE stores the recorder's path in Prereq.xml, then
            // DEVENV|LOG runs the saved program with /setup.
            Preq.Run(dir, "SAVEIDE|" + devenv + "+DEVENV|LOG");
            Assert.Equal(devenv, (string)XDocument.Load(Path.Combine(dir, "Prereq.xml")).Root.Element("devenvsetup"));
            Assert.Equal("/setup", File.ReadAllText(Path.Combine(dir, "ran.txt")).Trim());
        }

        [Fact]
        public void SaveIde_WithoutPrereqXml_EndsTheProgram()
        {
            int rc;
            // SAVEIDE needs Prereq.xml, and without it the exit code is non-zero, so the overload
            // that returns the code is used instead of the asserting one.
            Preq.Run(Preq.NewInstall(false), "SAVEIDE|/usr/bin/devenv", out rc);
            Assert.NotEqual(0, rc);
        }
    }

    [Collection("Preq")]
    public class PreqCommandTests
    {
        [Fact]
        public void Devenv_RunsTheGivenProgram_AndLogWithNothingSavedRunsNothing()
        {
            var dir = Preq.NewInstall();
            // With nothing saved, DEVENV|LOG starts no program, so ran.txt never appears.
            Preq.Run(dir, "DEVENV|LOG");
            Assert.False(File.Exists(Path.Combine(dir, "ran.txt")));
            // Recorder runs while the expected text is built, so the setup script exists only
            // after the first run. DEVENV given a path runs that program, which records /setup.
            Assert.Contains("running " + Preq.Recorder(dir, "setup"), Preq.Run(dir, "DEVENV|" + Path.Combine(dir, "setup")));
            Assert.Equal("/setup", File.ReadAllText(Path.Combine(dir, "ran.txt")).Trim());
        }

        [Fact]
        public void TokenMatching_FirstContainedCommandWins_KeywordsMatchWholeTokenInAnyCase()
        {
            var dir = Preq.NewInstall();
            // The folder /opt/devenv-DEVENV holds both command words, yet no devenv /setup is run.
            // The readme words and CHECKVSX still produce their notices alongside PREQ's
            // completion message.
            var output = Preq.Run(dir, "PREQ|/opt/devenv-DEVENV+readmeuninstall+readme+CHECKVSX");
            Assert.Contains("Prerequisites..complete", output);
            Assert.DoesNotContain("devenv /setup", output);
            Assert.Contains("start up Visual Studio after", output);
            Assert.Contains("to complete installation", output);
        }
    }

    [Collection("Preq")]
    public class PreqRunningProgramTests
    {
        [Theory]
        [InlineData("devenv", "CHECKVS", "You will have to restart Visual Studio")]
        [InlineData("devenv", "CHECKVSUNINSTALL", "Please restart Visual Studio after")]
        [InlineData("EA", "CHECKEA", "You will have to restart Enterprise Architect")]
        [InlineData("ea", "CHECKEAUNINSTALL", "Please restart Enterprise Architect after")]
        public void Check_TellsWhenTheProgramIsRunning(string program, string command, string notice)
        {
            // Each case first runs the check with no such program running, so the notice must be
            // absent. Then /bin/sleep is copied under the program's name and run for 30 seconds,
            // so the check finds a process by that name.
            var dir = Preq.NewInstall();
            Assert.DoesNotContain(notice, Preq.Run(dir, command));
            File.Copy("/bin/sleep", Path.Combine(dir, program));
            using (var running = Process.Start(new ProcessStartInfo(Path.Combine(dir, program), "30") { UseShellExecute = false }))
            {
                // The sleeper is killed and awaited in finally, so a failed assert leaves no
                // process behind for the next case's notice-free check.
                try { Assert.Contains(notice, Preq.Run(dir, command)); }
                finally { running.Kill(); running.WaitForExit(); }
            }
        }
    }
}
