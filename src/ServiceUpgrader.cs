using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace ServiceUpgrader
{
    class ServiceUpgrader
    {
        static void Main(string[] args)
        {
            // arg[0] = serviceName
            // arg[1] = shutdown
            // arg[2] = toReplaceExecuteablePath
            // arg[3] = newExecuteablePath
            if (args.Length != 4)
            {
                Console.WriteLine("Aufruf: ServiceUpgrader.exe [serviceName] [shutdown] [toReplaceExecuteablePath] [newExecuteablePath]");
                return;
            }

            // Alle Argumente im passenden Format ablegen
            String serviceName = args[0];
            // Boolean.Parse accepts only "true" or "false" (case-insensitive) and throws
            // otherwise, ending the tool with an exception instead of a usage message.
            bool shutdown = Boolean.Parse(args[1]);
            FileInfo toReplaceExecuteablePath = new FileInfo(args[2]);
            FileInfo newExecuteablePath = new FileInfo(args[3]);

            // Pfade kontrollieren
            if (!toReplaceExecuteablePath.Exists)
            {
                System.Console.Error.WriteLine(toReplaceExecuteablePath.FullName + " existiert nicht");
                return;
            }

            if (!newExecuteablePath.Exists)
            {
                System.Console.Error.WriteLine(newExecuteablePath.FullName + " existiert nicht");
                return;
            }

            // Dienst referenzieren
            ServiceController service = new ServiceController(serviceName);

            // Existenzprüfung
            if (!DoesServiceExist(serviceName))
            {
                System.Console.Error.WriteLine("Der Dienst '" + serviceName + "' existiert nicht!");
                return;
            }

            // Herunterfahren (ein schon angehaltener oder anhaltender Dienst nimmt kein Stop an)
            if (shutdown && !service.Status.Equals(ServiceControllerStatus.Stopped) && !service.Status.Equals(ServiceControllerStatus.StopPending))
            {
                // Stop only sends the request; the loop below waits for the actual Stopped state,
                // which is also required when shutdown is false.
                service.Stop();
            }

            // Warten bis der Dienst vollständig heruntergefahren ist (max. 10 Minuten)
            int waitCounter = 600;
            // Status is cached by ServiceController, so Refresh is needed before each check or the
            // loop would never see the state change.
            service.Refresh();
            while (!service.Status.Equals(ServiceControllerStatus.Stopped))
            {
                if (waitCounter == 0)
                {
                    System.Console.Error.WriteLine("Der Dienst '" + serviceName + "' hat sich nach längerer Wartezeit nicht beendet!");
                    return;
                }
                // Poll once per second; with the counter starting at 600 this gives up after about
                // 600 seconds, i.e. ten minutes, without touching the files.
                Thread.Sleep(1000); // 1 sec
                waitCounter--;
                service.Refresh();
            }

            // Einmal zusätzlich das System für 3 Sekunden anhalten, um sicherzugehen,
            // dass keine Datei mehr von irgendwoher verwendet wird
            System.Threading.Thread.Sleep(3000);

            // Alte Datei löschen
            toReplaceExecuteablePath.Delete();

            // Neue Datei verschieben
            newExecuteablePath.MoveTo(toReplaceExecuteablePath.FullName);

            // Dienst neu starten
            service.Start();
        }

        private static bool DoesServiceExist(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();

            // Comparison is case-sensitive on the short service name, so a display name or
            // different casing is reported as not existing.
            foreach (ServiceController value in services)
                if (value.ServiceName.Equals(serviceName))
                    return true;

            return false;
        }
    }
}
