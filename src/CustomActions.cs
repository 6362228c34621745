/*
 * Windows Installer custom actions that start or stop a Windows service, and stop or launch a
 * process, each taking its target from the session's CustomActionData. Each action posts a
 * progress status through InstallerHelper.StatusMessage and writes to the installer log. The real
 * work goes to SystemHelper or, for launching, to Process.Start. Failure is returned for an empty
 * or missing service name and for exceptions that escape. A service or process that fails to start
 * or stop is only logged, and the action still returns Success.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Deployment.WindowsInstaller;

namespace SelveVik.Installer.AD.Connector.CustomActions
{
	/// <summary>
	/// Houses all custom actions in the installer.
	/// </summary>
	public class CustomActions
	{
		/// <summary>
		/// Starts the named service through SystemHelper.StartService, which restarts it if it is
		/// already running. The result of that call only reaches the log, so Success is returned
		/// whether it reported Running or not.
		/// </summary>
		[CustomAction]
        public static ActionResult StartService(Session session)
        {
            var serviceName = session.CustomActionData["serviceName"];          

            // An empty name fails the action before any status message is posted.
            if (string.IsNullOrEmpty(serviceName))
            {
                session.Log("Service name was empty");
                return ActionResult.Failure;
            }

            try
            {               
                InstallerHelper.StatusMessage(session, $"Starting {serviceName} service");
                session.Log($"Trying to start {serviceName}");

                var started = SystemHelper.StartService(serviceName);

                // A fixed two-second pause after the start attempt, before the result is logged
                // and the action returns.
                Thread.Sleep(2000);

                session.Log($"Trying to start {serviceName} completed: Status={(started ? "Running" : "Failed")}");

                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                session.Log($"Failed to start {serviceName}: Reason: {ex.Message}");
                return ActionResult.Failure;
            }
        }

		/// <summary>
		/// Unlike StartService, this checks for the key before indexing, so a missing serviceName
		/// fails the action without writing to the log.
		/// </summary>
		[CustomAction]
        public static ActionResult StopService(Session session)
        {
            if (!session.CustomActionData.ContainsKey("serviceName"))
            {
                return ActionResult.Failure;
            }

            var serviceName = session.CustomActionData["serviceName"];

            if (string.IsNullOrEmpty(serviceName))
            {
                return ActionResult.Failure;
            }

            try
            {
                // A service that is not installed counts as already stopped, so the action
                // succeeds quietly when there is nothing to stop.
                if(!SystemHelper.ServiceExists(serviceName))
                {
                    return ActionResult.Success;
                }

                session.Log($"Trying to stop {serviceName}");

                InstallerHelper.StatusMessage(session, $"Stopping {serviceName} service");

                // As in the start path, a false result is only logged.
                var stopped = SystemHelper.StopService(serviceName);

                session.Log($"Trying to stop {serviceName} completed: Status={(stopped ? "Stopped" : "Failed")}");

                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                session.Log($"Failed to stop {serviceName}: Reason: {ex.Message}");
                return ActionResult.Failure;
            }
        }

        [CustomAction]
        public static ActionResult StopProcessByName(Session session)
        {
            var processName = session.CustomActionData["processName"];

            try
            {
                session.Log("trying to stop process:" + processName);
                // An empty process name is skipped and still returns Success, as does a name with
                // no running process.
                if (!string.IsNullOrEmpty(processName))
                {
                    if (!SystemHelper.ProcessExists(processName))
                    {
                        return ActionResult.Success;
                    }
                    
                    InstallerHelper.StatusMessage(session, $"Stopping {processName} process");
                    // Kills every process with this name, and a false return is logged rather than
                    // turned into Failure.
                    if (SystemHelper.StopProcess(processName))
                    {
                        session.Log("Process:" + processName + " stopped");
                    }
                    else
                    {
                        session.Log("Process:" + processName + " failed");
                    }
                }
                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                session.Log($"Failed to stop process {processName}: Reason: {ex.Message}");
                return ActionResult.Failure;
            }
        }

        [CustomAction]
        public static ActionResult StartProcess(Session session)
        {
            var processFilePath = session.CustomActionData["processFilePath"];

            try
            {
                session.Log("trying to start process:" + processFilePath);
                if (!string.IsNullOrEmpty(processFilePath))
                {
                    // A missing file is skipped without a log entry, and the action still
                    // succeeds.
                    if (File.Exists(processFilePath))
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        // The working directory is set to the file's own folder, so relative paths
                        // used by the launched program resolve there. Process.Start does not wait
                        // for the program to exit.
                        string dir = new FileInfo(processFilePath).Directory.FullName;

                        startInfo.FileName = processFilePath;
                        startInfo.WorkingDirectory = dir;
                        Process.Start(startInfo);
                    }
                }
                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                session.Log($"Failed to start process {processFilePath}: Reason: {ex.Message}");
                return ActionResult.Failure;
            }
        }
	}        
}
