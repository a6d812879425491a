/*
 * Starts and stops Windows services through ServiceController and reports progress through the
 * shared UIManager. Services are looked up by exact name, or by a built-in prefix list when no
 * names are given. A stop that fails or times out falls back to killing the service's executable
 * found in the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;

namespace Controlador.Managers
{
    public class ServiceManager
    {
        /// <summary>
        /// Used only to show which service is being started or stopped.
        /// </summary>
        private readonly UIManager helper;

        public ServiceManager(UIManager helper)
        {
            this.helper = helper;
        }

        /// <summary>
        /// Only services in the Stopped state are started. Each start waits up to 120 seconds for
        /// Running. A failed start or a timeout is swallowed, so the remaining services are still
        /// tried.
        /// </summary>
        public void IniciarServicos(IEnumerable<string> nomes)
        {
            foreach (ServiceController sc in ObterServicosPorNome(nomes))
            {
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    try
                    {
                        helper.DefinirStatus("Iniciando serviço " + sc.ServiceName + "... Aguarde");
                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(120));
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Stops each Running service, waiting up to 30 seconds. If Stop throws or the wait times
        /// out, the catch block kills the process and waits another 30 seconds.
        /// </summary>
        public void PararServicos(IEnumerable<string> nomes)
        {
            foreach (ServiceController sc in ObterServicosPorNome(nomes))
            {
                try
                {
                    // The state check sits inside the try, so an error reading the status also
                    // leads to the process kill.
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        helper.DefinirStatus("Parando serviço " + sc.ServiceName);
                        sc.Stop();
                        // WaitForStatus throws a timeout exception after 30 seconds, and that
                        // exception is what triggers the fallback.
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                }
                catch
                {
                    // Takes the executable name from the last segment of ImagePath's path: a quoted
                    // path ends at its closing quote, an unquoted one at ".exe" before any arguments.
                    // With no key or ImagePath the name is empty, taskkill rejects it and the wait follows.
                    string imagem;
                    using (var chave = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\" + sc.ServiceName))
                        imagem = chave?.GetValue("ImagePath")?.ToString() ?? "";
                    var arquivoServico = (imagem.StartsWith("\"") ? imagem.Split('"')[1] : Regex.Replace(imagem, @"(\.exe)\s.*$", "$1", RegexOptions.IgnoreCase))
                        .Split('\\').Last();

                    using (var taskkill = System.Diagnostics.Process.Start("taskkill", "/im \"" + arquivoServico + "\" /f"))
                        taskkill.WaitForExit(6000);

                    try
                    {
                        // A service still not stopped after the kill is left as it is, with no
                        // error raised.
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// With no names, returns the default prefix-matched services. Otherwise, each name is
        /// matched to an installed service ignoring case, and names not installed are skipped. A
        /// name given twice appears twice in the result.
        /// </summary>
        public IEnumerable<ServiceController> ObterServicosPorNome(IEnumerable<string> nomes)
        {
            if (nomes.Count() == 0)
            {
                return ObterServicosPadrao();
            }

            List<ServiceController> servicos = new List<ServiceController>();

            foreach (var nome in nomes)
            {
                // GetServices is called again for every name, so each lookup sees the services
                // installed at that moment.
                var servico = ServiceController.GetServices().Where(f => f.ServiceName.ToUpper() == nome.ToUpper());

                if (servico.Count() > 0)
                {
                    servicos.AddRange(servico);
                }

            }

            return servicos;
        }

        /// <summary>
        /// Collects installed services whose names start with any listed prefix, ignoring case.
        /// Services come out in the order their first matching prefix appears in the list.
        /// </summary>
        private IEnumerable<ServiceController> ObterServicosPadrao()
        {
            List<ServiceController> servicos = new List<ServiceController>();

            // Each entry is a prefix; a service that overlapping entries such as MXSPEDIDOVENDA
            // and MXSPEDIDOVENDAMEDICAMENTO both match is listed once.
            List<string> servicosPadrao = new List<string>() { "PESALESSERVICE", "MXSPEDIDOVENDA", "MXSSERVICOMONITOR", "MXSPROCESSADORFOTOS", "MXSPRONTAENTREGA",
                "MXSPEDIDOVENDAMEDICAMENTO", "MXSCATALOGOSV", "MXSGUARDIAO", "MAXIMAGUARDIÃO", "MAXIMAGUARDIAO"};

            foreach (var nome in servicosPadrao)
            {
                var servico = ServiceController.GetServices().Where(f => f.ServiceName.ToUpper().StartsWith(nome.ToUpper()));

                if (servico.Count() > 0)
                {
                    servicos.AddRange(servico);
                }
            }

            // Grouping by ServiceName keeps the first instance of each name and drops the rest.
            return servicos.GroupBy(s => s.ServiceName).Select(s => s.First());
        }

        /// <summary>
        /// True when at least one of the named services is Running. An empty input gives false.
        /// </summary>
        public bool AlgumRodando(IEnumerable<string> servicos)
        {
            List<ServiceController> listaServicos = new List<ServiceController>();
            
            foreach (var servico in servicos)
            {
                // First throws InvalidOperationException when a name matches no installed service,
                // so every name must exist.
                listaServicos.Add(ServiceController.GetServices().First(s => s.ServiceName.ToUpper() == servico.ToUpper()));
            }

            return listaServicos.Where(s => s.Status == ServiceControllerStatus.Running).Count() > 0;
        }


    }
}
