// Stand-in for the Windows service control manager, for machines that have none.
// Each file in the folder SERVICES_DIR (default: services in the working directory) is a service
// named like the file; its text is the service's status, Running or Stopped.
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped,
        Running
    }

    public class ServiceController
    {
        public string ServiceName { get; }

        public ServiceControllerStatus Status { get; private set; }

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
            Status = Enum.Parse<ServiceControllerStatus>(File.ReadAllText(StatusFile).Trim());
        }

        public void Stop()
        {
            File.WriteAllText(StatusFile, "Stopped");
        }

        public void Start()
        {
            File.WriteAllText(StatusFile, "Running");
        }
    }
}
