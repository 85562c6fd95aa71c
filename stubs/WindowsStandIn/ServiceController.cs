// Stands in for the Windows service control manager (System.ServiceProcess.ServiceController): a service exists
// when HKLM\SYSTEM\CurrentControlSet\Services\<name> of the stand-in registry exists, and it is Running while a
// process of its name runs.
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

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
        Paused = 7
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class ServiceController : IDisposable
    {
        private readonly string _serviceName;

        public ServiceController(string name)
        {
            _serviceName = name;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                using (RegistryKey? key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    .OpenSubKey($@"SYSTEM\CurrentControlSet\Services\{_serviceName}"))
                {
                    if (key == null)
                    {
                        throw new InvalidOperationException($"Service {_serviceName} was not found on computer '.'.");
                    }
                }
                return Process.GetProcessesByName(_serviceName).Length > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        /// <summary>
        /// The service key is never checked: an unknown service with no matching process returns
        /// quietly, where .NET throws InvalidOperationException.
        /// </summary>
        public void Stop()
        {
            foreach (Process process in Process.GetProcessesByName(_serviceName))
            {
                using (process)
                {
                    process.Kill();
                }
            }
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (Status != desiredStatus)
            {
                if (waited.Elapsed > timeout)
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
