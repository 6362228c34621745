/*
 * Tests the installer custom actions that stop processes by name, start a program and report
 * progress, all on a Unix-like host. Each test builds a Session from a "key=value" string and a
 * StringWriter, then checks both the returned ActionResult and the text the action logged. Process
 * tests copy /bin/sleep under a unique name, so the actions only ever see processes the test
 * started itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using SelveVik.Installer.AD.Connector.CustomActions;
using Xunit;

public class ProcessTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own empty temporary
    /// folder.
    /// </summary>
    private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

    // Starts a copy of sleep under a name of the test's own, so only the test's processes match it.
    private List<Process> StartSleepers(string name, int count)
    {
        var path = Path.Combine(folder, name);
        File.Copy("/bin/sleep", path);
        var processes = new List<Process>();
        for (var i = 0; i < count; i++)
        {
            processes.Add(Process.Start(path, "60"));
        }
        // Process.Start can return before the copy has taken its name, and the action would miss it.
        for (var i = 0; i < 50 && Process.GetProcessesByName(name).Length < count; i++) System.Threading.Thread.Sleep(100);
        return processes;
    }

    [Fact]
    public void StopProcessByName_kills_every_process_of_the_name()
    {
        // "ct" plus 10 hex characters gives a 12-character name, which stays under Linux's
        // 15-character process-name limit and so matches exactly.
        var name = "ct" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var processes = StartSleepers(name, 2);
        var output = new StringWriter();

        // The action reads "processName" from the session and logs "Process:<name> stopped" for
        // what it kills.
        Assert.Equal(ActionResult.Success, CustomActions.StopProcessByName(new Session("processName=" + name, output)));

        Assert.All(processes, p => Assert.True(p.WaitForExit(5000)));
        Assert.Contains($"Process:{name} stopped", output.ToString());
    }

    [Fact]
    public void StopProcessByName_kills_nothing_for_an_empty_name_and_throws_for_a_missing_key()
    {
        var name = "ct" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var process = StartSleepers(name, 1)[0];
        var output = new StringWriter();

        // An empty value matches no running process, so the sleeper must still be alive
        // afterwards.
        Assert.Equal(ActionResult.Success, CustomActions.StopProcessByName(new Session("processName=", output)));
        Assert.False(process.HasExited);
        Assert.Throws<KeyNotFoundException>(() => CustomActions.StopProcessByName(new Session("", output)));
        process.Kill();
    }

    [Fact]
    public void StartProcess_runs_the_program_in_its_own_folder_and_skips_a_missing_file()
    {
        var script = Path.Combine(folder, "run.sh");
        var marker = Path.Combine(folder, "started.txt");
        // The script writes its working directory to a relative file, which proves where the
        // action started it.
        File.WriteAllText(script, "#!/bin/sh\npwd > started.txt\n");
        Process.Start("chmod", "+x " + script).WaitForExit();
        var output = new StringWriter();

        Assert.Equal(ActionResult.Success, CustomActions.StartProcess(new Session("processFilePath=" + script, output)));
        for (var i = 0; i < 50 && !File.Exists(marker); i++) System.Threading.Thread.Sleep(100);
        Assert.Equal(folder, File.ReadAllText(marker).Trim());

        // A path to a missing file must still return Success.
        Assert.Equal(ActionResult.Success, CustomActions.StartProcess(new Session("processFilePath=" + Path.Combine(folder, "missing.sh"), output)));
    }

    [Fact]
    public void StatusMessage_shows_the_status_then_resets_the_bar_to_4_ticks_and_advances_1()
    {
        var output = new StringWriter();

        InstallerHelper.StatusMessage(new Session("", output), "Working");

        // The trailing empty entry comes from the newline after the last logged line.
        Assert.Equal(new[]
        {
            "ActionStart: callAddProgressInfo | Working | Incrementing tick [1] of [2]",
            "Progress: 0 | 4 | 0",
            "Progress: 2 | 1 | 0",
            "",
        }, output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
    }
}
