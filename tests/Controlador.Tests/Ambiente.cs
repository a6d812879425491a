using Controlador.Infra;
using Controlador.Managers;
using Controlador.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

// Every test rewrites the same Config.json, database and Servicos.json.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Controlador.Tests
{
    /// <summary>
    /// Writes Config.json at Arquivos.ArquivoConfig, the database file (ORCL.json) and Servicos.json
    /// that the stand-ins read, and joins the real classes as frmPrincipal does.
    /// </summary>
    internal class Ambiente
    {
        private static readonly string ArquivoBanco = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ORCL.json");
        private static readonly string ArquivoServicos = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Servicos.json");

        public readonly frmPrincipal Form = new frmPrincipal();
        public readonly ControladorManager Controlador;
        private static readonly JObject Tabelas = new JObject
        {
            ["DBA_USERS"] = Tabela("USERNAME,PASSWORD,ACCOUNT_STATUS", "SYS,oracle,OPEN", "MXSPEDIDOVENDA1,x,OPEN", "MXMASALESUSR2A,x,OPEN", "MXSBLOQUEADO,x,LOCKED", "OUTRO,x,OPEN"),
            ["ALL_TRIGGERS"] = Tabela("OWNER,TRIGGER_NAME,STATUS", "MXSPEDIDOVENDA1,TRG_A,ENABLED", "MXSPEDIDOVENDA1,TRG_B,DISABLED", "MXMASALESUSR2A,TRG_C,DISABLED", "MXSBLOQUEADO,TRG_D,DISABLED", "OUTRO,TRG_E,DISABLED"),
            ["DBA_OBJECTS"] = Tabela("OWNER,OBJECT_NAME,STATUS", "MXSPEDIDOVENDA1,TRG_A,VALID", "MXSPEDIDOVENDA1,TRG_B,VALID", "MXMASALESUSR2A,TRG_C,INVALID", "MXSBLOQUEADO,TRG_D,VALID", "OUTRO,TRG_E,VALID"),
            ["ALL_SCHEDULER_JOBS"] = Tabela("OWNER,JOB_NAME,ENABLED,STATE", "MXSPEDIDOVENDA1,JOB_A,FALSE,DISABLED", "MXSPEDIDOVENDA1,JOB_B_INI,FALSE,DISABLED", "MXMASALESUSR2A,JOB_C,TRUE,RUNNING", "MXSBLOQUEADO,JOB_D,FALSE,DISABLED", "OUTRO,JOB_E,FALSE,DISABLED"),
            ["MXSPEDIDOVENDA1.MXSUSUARIOS"] = Tabela("CODUSUARIO,ENVIARBASECOMPLETA", "1,N", "2,N"),
            ["MXMASALESUSR2A.MXSUSUARIOS"] = Tabela("CODUSUARIO", "1"),
            ["MXMASALESUSR2A.MXSCLIENT"] = Tabela("CODCLI", "1"),
        };

        public Ambiente(string senha = "oracle", string usuario = "SYS", string servicos = "PESALESSERVICE=Stopped,MXSPEDIDOVENDAMEDICAMENTO=Stopped,SPOOLER=Stopped")
        {
            var criptografia = new CriptografiaService();
            File.WriteAllText(Arquivos.ArquivoConfig, JsonConvert.SerializeObject(new
            {
                user = criptografia.ObterStringEncriptada(usuario),
                password = criptografia.ObterStringEncriptada(senha),
                host = "localhost",
                port = 1521,
                tipo = "SERVICE_NAME",
                service_name = "ORCL"
            }));
            File.WriteAllText(ArquivoServicos, JsonConvert.SerializeObject(servicos.Split(',').ToDictionary(s => s.Split('=')[0], s => s.Split('=')[1])));
            File.WriteAllText(ArquivoBanco, new JObject { ["Tables"] = Tabelas }.ToString());
            Controlador = new ControladorManager(new UIManager(Form));
        }

        /// <summary>
        /// Runs a job as the form does, on this thread with its messages pumped: the form installs
        /// a WindowsFormsSynchronizationContext here, so an await would wait for a message loop.
        /// </summary>
        public void Rodar(Func<ControladorManager, Task> tarefa)
        {
            var execucao = tarefa(Controlador);
            while (!execucao.IsCompleted)
                Application.DoEvents();
            execucao.GetAwaiter().GetResult();
        }

        private static JObject Tabela(string colunas, params string[] linhas)
        {
            return new JObject { ["Columns"] = new JArray(colunas.Split(',')), ["Rows"] = new JArray(linhas.Select(l => new JArray(l.Split(',')))) };
        }

        /// <summary>
        /// Changes the tables of the database file as it is now.
        /// </summary>
        public static void Alterar(Action<JObject> mudanca)
        {
            var banco = Banco();
            mudanca((JObject)banco["Tables"]);
            File.WriteAllText(ArquivoBanco, banco.ToString());
        }

        public static void Adicionar(string tabela, params string[] linhas)
        {
            Alterar(t => ((JArray)t[tabela]["Rows"]).Add(linhas.Select(l => new JArray(l.Split(',')))));
        }

        public static JObject Banco()
        {
            return JObject.Parse(File.ReadAllText(ArquivoBanco));
        }

        /// <summary>
        /// The rows of a table as the database file holds them now, each as "COLUMN=value" pairs.
        /// </summary>
        public static List<Dictionary<string, string>> Linhas(string tabela)
        {
            var t = Banco()["Tables"][tabela];
            var colunas = t["Columns"].Select(c => (string)c).ToList();
            return t["Rows"].Select(r => colunas.Select((c, i) => new { c, v = (string)r[i] }).ToDictionary(p => p.c, p => p.v)).ToList();
        }

        /// <summary>
        /// One column of the rows of an owner: "NAME=VALUE" for each, in file order.
        /// </summary>
        public static string[] Estados(string tabela, string owner, string nome, string coluna)
        {
            return Linhas(tabela).Where(l => l["OWNER"] == owner).Select(l => l[nome] + "=" + l[coluna]).ToArray();
        }

        public static Dictionary<string, string> Servicos()
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(ArquivoServicos));
        }

        public static string[] Itens(ListView lista)
        {
            return lista.Items.Cast<ListViewItem>().Select(i => string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
        }
    }
}
