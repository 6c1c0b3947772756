// Stand-in for the Windows service control manager, for machines that have none.
// Each file in the folder SERVICES_DIR (default: services in the working directory) is a service
// named like the file; its text is the service's status, Running, StopPending or Stopped.
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped,
        StopPending,
        Running
    }

    public class ServiceController
    {
        public string ServiceName { get; }

        private ServiceControllerStatus? status;

        // Read on first use and kept until Refresh, as the real controller does
        public ServiceControllerStatus Status
        {
            get { return status ??= Enum.Parse<ServiceControllerStatus>(File.ReadAllText(StatusFile).Trim()); }
        }

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        private static string Folder
        {
            get { return Environment.GetEnvironmentVariable("SERVICES_DIR") ?? "services"; }
        }

        private string StatusFile
        {
            get { return Path.Combine(Folder, ServiceName); }
        }

        public static ServiceController[] GetServices()
        {
            if (!Directory.Exists(Folder))
                return new ServiceController[0];
            return Array.ConvertAll(Directory.GetFiles(Folder), file => new ServiceController(Path.GetFileName(file)));
        }

        public void Refresh()
        {
            status = null;
        }

        // A service that is not running accepts no stop request
        public void Stop()
        {
            if (new ServiceController(ServiceName).Status != ServiceControllerStatus.Running)
                throw new InvalidOperationException("Cannot stop service " + ServiceName + ".");
            File.WriteAllText(StatusFile, "Stopped");
        }

        public void Start()
        {
            File.WriteAllText(StatusFile, "Running");
        }
    }
}
