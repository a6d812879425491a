// Stand-in for the Windows service manager, used off Windows: the installed services and their
// states are Servicos.json in the program's folder (name: "Stopped" or "Running"), read at each
// call; Start and Stop write the new state back.
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        private static string Arquivo
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Servicos.json"); }
        }

        public string ServiceName { get; private set; }

        /// <summary>
        /// As on Windows, the state is read when the list is taken and again while waiting.
        /// </summary>
        public ServiceControllerStatus Status { get; private set; }

        public static ServiceController[] GetServices()
        {
            return Ler().Select(s => new ServiceController { ServiceName = s.Key, Status = s.Value }).ToArray();
        }

        public void Start()
        {
            Gravar(ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            Gravar(ServiceControllerStatus.Stopped);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            Status = Ler()[ServiceName];
            if (Status != desiredStatus)
                throw new TimeoutException("Time out has expired and the operation has not been completed.");
        }

        private void Gravar(ServiceControllerStatus status)
        {
            var servicos = Ler();
            if (!servicos.ContainsKey(ServiceName))
                throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
            servicos[ServiceName] = status;
            File.WriteAllText(Arquivo, JsonConvert.SerializeObject(servicos.ToDictionary(s => s.Key, s => s.Value.ToString()), Formatting.Indented));
        }

        private static Dictionary<string, ServiceControllerStatus> Ler()
        {
            return JsonConvert.DeserializeObject<Dictionary<string, ServiceControllerStatus>>(File.ReadAllText(Arquivo));
        }
    }
}
