/*
 * Starts, stops and reloads the controlled environment, each as a background task. OracleManager
 * supplies the user list and the service names and switches each user's triggers and jobs on or
 * off. ServiceManager starts or stops the services, and UIManager receives status text and list
 * rows. Starting enables database objects before services; stopping reverses that order, and both
 * then try to write a log entry.
 */
using System.Threading.Tasks;

namespace Controlador.Managers
{
    public class ControladorManager
    {
        private readonly UIManager helper;
        private readonly OracleManager oracle;
        private readonly ServiceManager services;

        /// <summary>
        /// The given UIManager is passed to both managers created here, and they are built once and
        /// reused by every later call.
        /// </summary>
        public ControladorManager(UIManager helper)
        {
            this.helper = helper;
            oracle = new OracleManager(helper);
            services = new ServiceManager(helper);
        }

        public Task Iniciar()
        {
            // The work runs as a task, so callers can await it; an exception rethrown below faults
            // the returned task.
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    helper.DefinirStatus("Iniciando objteos... Aguarde");

                    // Each user's triggers are enabled before its jobs; an exception for one user
                    // ends the loop, and later users are not processed.
                    foreach (var usuario in oracle.ObterListaUsuarios())
                    {
                        oracle.AtivarTriggers(usuario);
                        oracle.AtivarJobs(usuario);
                    }

                    helper.DefinirStatus("Enviando dados... Aguarde");

                    // This runs only after every user's objects were activated and before any
                    // service is started.
                    oracle.RegistrarEnvioDeBase();

                    helper.DefinirStatus("Iniciando serviços");

                    // Service names are read from the database here, on each call, rather than
                    // cached.
                    services.IniciarServicos(oracle.ObterListaDeServicos());
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // The log is attempted on success or failure. Errors while logging are
                    // discarded, so they cannot replace an exception already in flight or stop the
                    // status line from being cleared.
                    try
                    {
                        helper.DefinirStatus("Registrando log no banco de dados... Aguarde");

                        oracle.RegistrarLog();
                    }
                    catch { }

                    helper.DefinirStatus("");
                }

            });
        }

        internal Task Recarregar()
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // If this check throws, the task faults before any row is added to the lists.
                    oracle.VerificaBancoControlador();

                    helper.DefinirStatus("Buscando informações no banco... aguarde!");

                    foreach (var usuario in oracle.ObterListaUsuarios())
                    {
                        // One Schema is built per user with that user's jobs and triggers and sent
                        // to the UI at once, so rows appear one by one.
                        var dados = new Models.Schema() { Owner = usuario };
                        dados.Jobs = oracle.ObterListaJobs(usuario);
                        dados.Triggers = oracle.ObterListaTriggers(usuario);

                        helper.AdicionarSchema(dados);
                    }

                    helper.DefinirStatus("Buscando informações de serviços... aguarde!");

                    // Names read from the database are resolved to services through
                    // ServiceManager, and each result becomes one row.
                    foreach (var servico in services.ObterServicosPorNome(oracle.ObterListaDeServicos()))
                        helper.AdicionarServico(servico);
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // Unlike starting and stopping, reloading writes no log; only the status line
                    // is cleared.
                    helper.DefinirStatus("");
                }
            });
        }

        public Task Parar()
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    helper.DefinirStatus("Desativando serviços... Aguarde!");

                    // Services are stopped before database objects are disabled, the reverse of
                    // the order in Iniciar.
                    services.PararServicos(oracle.ObterListaDeServicos());

                    helper.DefinirStatus("Desativando objetos no banco... Aguarde!");

                    // Triggers go before jobs for each user, as in Iniciar; an exception ends the
                    // loop with the remaining users not processed.
                    foreach (var usuario in oracle.ObterListaUsuarios())
                    {
                        oracle.DesativarTriggers(usuario);
                        oracle.DesativarJobs(usuario);
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // This is the same logging as in Iniciar: attempted either way, with logging
                    // errors discarded.
                    try
                    {
                        helper.DefinirStatus("Registrando log no banco de dados... Aguarde");

                        oracle.RegistrarLog();
                    }
                    catch { }

                    helper.DefinirStatus("");
                }
            });
        }
    }
}
