using System;
using System.IO;
using System.ServiceProcess;
using Microsoft.Deployment.WindowsInstaller;
using SelveVik.Installer.AD.Connector.CustomActions;
using Xunit;

// The stand-in's installed services are the files of a temporary SERVICES_DIR; the tests of this
// class run one at a time, so each can point it at its own folder.
public class ServiceTests
{
    /// <summary>
    /// A fresh GUID-named folder per instance; xUnit builds a new instance for each test, so every
    /// test starts with no services installed.
    /// </summary>
    private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    private readonly StringWriter output = new StringWriter();

    public ServiceTests()
    {
        Environment.SetEnvironmentVariable("SERVICES_DIR", folder);
    }

    /// <summary>
    /// Returns the name so a call can install and pass a service in one expression, as the
    /// GetServiceStatus test does.
    /// </summary>
    private string Install(string name, string status)
    {
        File.WriteAllText(Path.Combine(folder, name), status);
        return name;
    }

    private string StatusOf(string name) => File.ReadAllText(Path.Combine(folder, name));

    [Fact]
    public void StartService_takes_a_stopped_and_a_running_service_to_Running()
    {
        // The Running case checks that starting an already running service still succeeds and logs
        // Status=Running.
        foreach (var status in new[] { "Stopped", "Running" })
        {
            var name = Install("Svc" + status, status);

            Assert.Equal(ActionResult.Success, CustomActions.StartService(new Session("serviceName=" + name, output)));
            Assert.Equal("Running", StatusOf(name));
            Assert.Contains($"Trying to start {name} completed: Status=Running", output.ToString());
        }
    }

    [Fact]
    public void StartService_logs_Failed_for_a_service_not_installed_and_fails_on_an_empty_name()
    {
        // A service that is not installed is logged as Failed, yet the action still returns
        // Success; only the empty name below returns Failure.
        Assert.Equal(ActionResult.Success, CustomActions.StartService(new Session("serviceName=Missing", output)));
        Assert.Contains("Trying to start Missing completed: Status=Failed", output.ToString());

        Assert.Equal(ActionResult.Failure, CustomActions.StartService(new Session("serviceName=", output)));
        Assert.Contains("Service name was empty", output.ToString());
    }

    [Fact]
    public void StopService_takes_a_running_service_to_Stopped()
    {
        Install("Svc", "Running");

        Assert.Equal(ActionResult.Success, CustomActions.StopService(new Session("serviceName=Svc", output)));
        Assert.Equal("Stopped", StatusOf("Svc"));
        Assert.Contains("Trying to stop Svc completed: Status=Stopped", output.ToString());
    }

    [Fact]
    public void StopService_succeeds_quietly_for_a_service_not_installed_and_fails_without_the_key()
    {
        Assert.Equal(ActionResult.Success, CustomActions.StopService(new Session("serviceName=Missing", output)));
        // Nothing at all is logged when stopping a service that is not installed.
        Assert.Equal("", output.ToString());

        // The data holds no serviceName key, only processName, so the action returns Failure.
        Assert.Equal(ActionResult.Failure, CustomActions.StopService(new Session("processName=Svc", output)));
    }

    [Fact]
    public void GetServiceStatus_returns_the_status_and_throws_for_a_service_not_installed()
    {
        Assert.Equal(ServiceControllerStatus.Stopped, SystemHelper.GetServiceStatus(Install("Svc", "Stopped")));
        Assert.Throws<InvalidOperationException>(() => SystemHelper.GetServiceStatus("Missing"));
    }
}
