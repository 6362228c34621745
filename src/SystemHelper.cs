/*
 * Wrappers over Process and ServiceController that the custom actions use to find, kill, start and
 * stop processes and services. Most methods swallow exceptions and report a bool, so a missing
 * service, denied access or timeout reads as false. GetServiceStatus instead lets exceptions reach
 * its caller. Each service wait is capped at 30 seconds, and the controllers created by name are
 * disposed when the call ends.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Diagnostics;

namespace SelveVik.Installer.AD.Connector.CustomActions
{
    public class SystemHelper
    {
        public static bool StopProcess(string processName)
        {
            try
            {
                // Matches by process name without the .exe extension, and each match is killed and
                // waited for with no time limit. If any Kill or wait throws, the loop stops,
                // processes already killed stay dead, and false is returned.
                var processes = Process.GetProcessesByName(processName);
                foreach(var item in processes)
                {
                    item.Kill();
                    item.WaitForExit();
                }
                return true;
            }
            catch (Exception) { }

            return false;
        }
        public static bool ProcessExists(String processName)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);
                if(processes.Any())
                {
                    return true;
                }                
            }
            catch (Exception) { }

            return false;
        }
        public static bool StartService(string serviceName)
        {
            var serviceStarted = false;
            using(var service = new ServiceController(serviceName))
            {
                try
                {
                    // A running service is stopped first, so this call restarts it. The stop
                    // result is overwritten by the start check below.
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        service.Stop();                        
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                        // Refresh discards cached state, so the next Status read queries the
                        // service again.
                        service.Refresh();
                        serviceStarted = service.Status == ServiceControllerStatus.Stopped;
                    }

                    service.Start();
                    // WaitForStatus throws when the 30-second limit passes. The catch turns that
                    // into false, as it does for an unknown service name.
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    service.Refresh();
                    serviceStarted = service.Status == ServiceControllerStatus.Running;
                }
                catch (Exception)
                {
                    serviceStarted = false;
                }
            }
            return serviceStarted;
        }

        public static bool StopService(string serviceName)
        {
            var serviceStopped = false;
            using (var service = new ServiceController(serviceName))
            {
                try
                {
                    // Any state other than Stopped, including pending states, triggers Stop, while
                    // an already stopped service counts as success.
                    if(service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                        service.Refresh();
                        serviceStopped = service.Status == ServiceControllerStatus.Stopped;
                    }
                    else
                    {
                        serviceStopped = true;
                    }
                }
                catch (Exception)
                {
                    serviceStopped = false;
                }
            }
            return serviceStopped;
        }

        public static bool ServiceExists(string serviceName)
        {
            try
            {
                ServiceController[] services = ServiceController.GetServices();
                // Names are compared with case-sensitive ordinal equality, so a name that differs
                // only in case reports false. Display names are not matched.
                return services.FirstOrDefault(s => s.ServiceName == serviceName) != null;
            }
            catch (Exception) {}

            return false;
        }

        public static ServiceControllerStatus GetServiceStatus(String serviceName)
        {
            try
            {
                using (ServiceController serviceController = new ServiceController(serviceName))
                {
                    return serviceController.Status;
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged, so an unknown name surfaces to the caller as the
                // controller's own exception.
                throw;
            }
        }
    }
}
