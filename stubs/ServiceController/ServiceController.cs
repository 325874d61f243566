// Stand-in for Windows' service control manager (System.ServiceProcess), whose Mono version throws
// NotImplementedException off Windows: only the members that ServiceManagement uses. Its service
// database is the registry as Windows keeps it, HKLM\SYSTEM\CurrentControlSet\Services\<name>;
// a service's state is kept in the value "Status" of its key. A key without it (for example one
// holding only an ImagePath) is not a service known to the SCM.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus { Stopped = 1, Running = 4 }

    public class TimeoutException : SystemException
    {
        public TimeoutException(String message) : base(message) { }
    }

    public class ServiceController
    {
        const String ServicesKey = "SYSTEM\\CurrentControlSet\\Services";

        public ServiceController(String name)
        {
            ServiceName = name;
            Refresh();
        }

        public String ServiceName { get; private set; }
        public ServiceControllerStatus Status { get; private set; }

        public static ServiceController[] GetServices()
        {
            List<ServiceController> services = new List<ServiceController>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey))
            {
                if (key != null)
                    foreach (String name in key.GetSubKeyNames())
                        if (ReadStatus(name) != null)
                            services.Add(new ServiceController(name));
            }
            return services.ToArray();
        }

        public void Refresh()
        {
            String status = ReadStatus(ServiceName);
            if (status == null)
                throw new InvalidOperationException("Service '" + ServiceName + "' was not found on this computer.");
            Status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), status);
        }

        public void Start() { WriteStatus(ServiceControllerStatus.Running); }

        public void Stop() { WriteStatus(ServiceControllerStatus.Stopped); }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            for (Refresh(); Status != desiredStatus; Refresh())
            {
                if (DateTime.Now >= end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }

        static String ReadStatus(String name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + name))
                return key == null ? null : key.GetValue("Status") as String;
        }

        void WriteStatus(ServiceControllerStatus status)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + ServiceName, true))
                key.SetValue("Status", status.ToString());
        }
    }
}
