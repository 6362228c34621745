// Stand-in for the Windows Service Control Manager, whose ServiceController throws
// NotImplementedException under Mono on Linux: only the members src/SystemHelper.cs calls. The
// installed services are a folder (SERVICES_DIR, else ./services) with one file per service, named
// after it and holding its status word.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class ServiceController : IDisposable
    {
        private static string Folder => Environment.GetEnvironmentVariable("SERVICES_DIR") ?? Path.Combine(Environment.CurrentDirectory, "services");

        private string FilePath => Path.Combine(Folder, ServiceName);

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status
        {
            get
            {
                if (!File.Exists(FilePath))
                {
                    throw new InvalidOperationException($"Service {ServiceName} was not found on computer '.'.");
                }
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(FilePath).Trim());
            }
        }

        public static ServiceController[] GetServices()
        {
            if (!Directory.Exists(Folder))
            {
                return new ServiceController[0];
            }
            return Directory.GetFiles(Folder).Select(f => new ServiceController(Path.GetFileName(f))).ToArray();
        }

        public void Start()
        {
            File.WriteAllText(FilePath, nameof(ServiceControllerStatus.Running));
        }

        public void Stop()
        {
            File.WriteAllText(FilePath, nameof(ServiceControllerStatus.Stopped));
        }

        // Status is read from the file each time, so there is nothing to refresh.
        public void Refresh()
        {
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
        }
    }
}
