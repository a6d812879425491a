/*
 * Tests of which schemas, jobs and services ControladorManager acts on, when it resends a base or
 * rebuilds its own tables, and how it reports a missing configuration and connects as a user other
 * than SYS. Each test builds a new Ambiente, which rewrites the configuration, database and
 * service files. It runs a job through Rodar, changes the file tables with Ambiente's static
 * helpers and reads the files back to check the result.
 */
using Controlador.Infra;
using Controlador.Managers;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Controlador.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on, through the same classes and
    /// stand-in files as TarefasTests.
    /// </summary>
    public class RegrasTests
    {
        private static readonly string[] SchemasDeVenda = { "MXSPEDIDOVENDA1", "MXMASALESUSR2A" };

        /// <summary>
        /// Snapshot of the rows the jobs must leave alone: triggers outside the two sales schemas,
        /// and jobs outside them or named with "_INI". Each row is flattened to its values joined
        /// by spaces, so any changed column shows up in the comparison.
        /// </summary>
        private static string[] ObjetosDeFora()
        {
            return Ambiente.Linhas("ALL_TRIGGERS").Where(l => !SchemasDeVenda.Contains(l["OWNER"]))
                .Concat(Ambiente.Linhas("ALL_SCHEDULER_JOBS").Where(l => !SchemasDeVenda.Contains(l["OWNER"]) || l["JOB_NAME"].EndsWith("_INI")))
                .Select(l => string.Join(" ", l.Values)).ToArray();
        }

        [Fact]
        public void SchemaBloqueadoControladorOutroUsuarioEJobsIni_NaoSaoAtivadosNemDesativados()
        {
            var ambiente = new Ambiente();
            ambiente.Rodar(c => c.Recarregar());
            // MXSBLOQUEADO is LOCKED in DBA_USERS. Each owner gets one enabled and one disabled
            // trigger and job, so a change in either direction would alter the snapshot.
            foreach (var owner in new[] { "MXSBLOQUEADO", "OUTRO", "MXSCONTROLADOR" })
            {
                Ambiente.Adicionar("ALL_TRIGGERS", owner + ",TRG_LIGADA,ENABLED", owner + ",TRG_DESLIGADA,DISABLED");
                Ambiente.Adicionar("DBA_OBJECTS", owner + ",TRG_LIGADA,VALID", owner + ",TRG_DESLIGADA,VALID");
                Ambiente.Adicionar("ALL_SCHEDULER_JOBS", owner + ",JOB_LIGADO,TRUE,SCHEDULED", owner + ",JOB_PARADO,FALSE,DISABLED");
            }
            Ambiente.Adicionar("ALL_SCHEDULER_JOBS", "MXSPEDIDOVENDA1,JOB_LIGADO_INI,TRUE,SCHEDULED");
            var antes = ObjetosDeFora();

            ambiente.Rodar(c => c.Iniciar());
            Assert.Equal(antes, ObjetosDeFora());

            ambiente.Rodar(c => c.Parar());
            Assert.Equal(antes, ObjetosDeFora());
        }

        /// <summary>
        /// The numbers are the ages, in days, of the trigger log rows. Ages 3 and 20 give a newest
        /// row 3 days old, so the base is resent. A single row 11 days old, or no rows at all,
        /// gives no resend.
        /// </summary>
        [Theory]
        [InlineData(true, 3, 20)]
        [InlineData(false, 11)]
        [InlineData(false)]
        public void ReenvioDeBase_SoSemEnviarBaseCompletaEComLogDeMenosDeDezDias(bool reenvia, params int[] diasDosLogs)
        {
            var ambiente = new Ambiente();
            ambiente.Rodar(c => c.Recarregar());
            var datas = diasDosLogs.Select(d => DateTime.Today.AddDays(-d).AddHours(10)).ToList();
            // Adicionar looks the table up by name in the file, so the controller's log table must
            // already be there from Recarregar. Each date is written in the sortable "s" format.
            foreach (var owner in SchemasDeVenda)
                Ambiente.Adicionar("MXSCONTROLADOR.LOG_TRIGGERS", datas.Select(d => owner + ",TRG_A,ENABLED,VALID," + d.ToString("s")).ToArray());

            ambiente.Rodar(c => c.Iniciar());

            var blocos = Ambiente.Banco()["PlSql"];
            Assert.All(Ambiente.Linhas("MXSPEDIDOVENDA1.MXSUSUARIOS"), u => Assert.Equal("S", u["ENVIARBASECOMPLETA"]));
            Assert.DoesNotContain(blocos, b => ((string)b["Sql"]).Contains("MXSPEDIDOVENDA1"));
            // Expect three PRC_ blocks for MXMASALESUSR2A when resent, and none otherwise.
            Assert.Equal(reenvia ? 3 : 0, blocos.Count(b => ((string)b["Sql"]).Contains("MXMASALESUSR2A.SYNC.PRC_")));
            // With no log rows there are no blocks, so Max is never called on the empty list.
            Assert.All(blocos, b => Assert.Equal(datas.Max(), (DateTime)b["Parameters"]["DTMODIFICACAO"]));
        }

        [Fact]
        public void BancoControlador_SoERecriadoQuandoFaltaUmaDasTabelas()
        {
            var ambiente = new Ambiente();
            ambiente.Rodar(c => c.Recarregar());
            Ambiente.Adicionar("MXSCONTROLADOR.LOG_JOBS", "MXSPEDIDOVENDA1,JOB_A,TRUE,SCHEDULED,2026-12-01T10:00:00");
            var completo = Ambiente.Banco().ToString();

            // With every controller table present, a second Recarregar must leave the file byte
            // for byte the same, including the LOG_JOBS row just added.
            ambiente.Rodar(c => c.Recarregar());
            Assert.Equal(completo, Ambiente.Banco().ToString());

            // Removing one controller table makes Recarregar rebuild them all: the logs come back
            // empty and VERSAO_BANCO holds a single row, SEQ 1 and VERSAO 1.
            Ambiente.Alterar(t => t.Remove("MXSCONTROLADOR.CONTROLE_SERVICOS"));
            ambiente.Rodar(c => c.Recarregar());
            Assert.Empty(Ambiente.Linhas("MXSCONTROLADOR.LOG_JOBS"));
            Assert.Empty(Ambiente.Linhas("MXSCONTROLADOR.CONTROLE_SERVICOS"));
            Assert.Equal(new[] { "1 1" }, Ambiente.Linhas("MXSCONTROLADOR.VERSAO_BANCO").Select(l => l["SEQ"] + " " + l["VERSAO"]));
        }

        [Fact]
        public void ServicosDoControle_CasamPeloNomeExatoSemOsPrefixosPadrao()
        {
            var ambiente = new Ambiente(servicos: "PESALESSERVICE=Stopped,MXSPEDIDOVENDA=Stopped,MXSPEDIDOVENDA2=Stopped,MeuServico=Stopped");
            ambiente.Rodar(c => c.Recarregar());
            Ambiente.Adicionar("MXSCONTROLADOR.CONTROLE_SERVICOS", "meuservico", "MXSPEDIDOVENDA");

            ambiente.Rodar(c => c.Iniciar());

            // Statuses in the order the constructor wrote them. MeuServico starts from the row
            // "meuservico", so case is ignored. MXSPEDIDOVENDA2 does not match "MXSPEDIDOVENDA",
            // and PESALESSERVICE stays stopped.
            Assert.Equal("Stopped,Running,Stopped,Running", string.Join(",", Ambiente.Servicos().Values));
        }

        [Fact]
        public void SemConfig_ErroChegaAoChamadorEFicaNoLogDoDia()
        {
            var ambiente = new Ambiente();
            File.Delete(Arquivos.ArquivoConfig);
            string log = Arquivos.DiretorioLogErro + @"\" + DateTime.Now.ToString("yyyy-MM-dd") + "_CONTROLADOR.log";
            // Only the text added after this length is checked, since the day's log may already
            // hold lines from earlier runs.
            int inicio = File.Exists(log) ? File.ReadAllText(log, Encoding.Default).Length : 0;

            var erro = Assert.ThrowsAny<Exception>(() => ambiente.Rodar(c => c.Recarregar()));

            Assert.Contains("Config.json", erro.Message);
            Assert.Contains("Não foi possível obter os dados do arquivo de configuração", File.ReadAllText(log, Encoding.Default).Substring(inicio));
        }

        [Fact]
        public void UsuarioQueNaoESys_ConectaSemSysdba()
        {
            var ambiente = new Ambiente(usuario: "MXSPEDIDOVENDA1", senha: "x");

            // A separate OracleManager reads the same Config.json, which now holds the user
            // MXSPEDIDOVENDA1.
            Assert.DoesNotContain("SYSDBA", new OracleManager(new UIManager(ambiente.Form)).ObterConnectionString());
            ambiente.Rodar(c => c.Recarregar());
            Assert.Equal(2, ambiente.Form.lvObjetos.Items.Count);
        }
    }
}
