/*
 * Exercises the main window's jobs end to end: each test builds a fresh Ambiente, drives
 * ControladorManager through Rodar, then reads the resulting table rows, list items and service
 * states back through Ambiente's static helpers. Iniciar and Parar are always run after
 * Recarregar, which fills the object and service lists they act on. The last test calls
 * ServiceManager directly on the Ambiente form.
 */
using Controlador.Managers;
using System;
using System.Linq;
using Xunit;

namespace Controlador.Tests
{
    /// <summary>
    /// One test for each job of the main window, through ControladorManager and a UIManager on a
    /// frmPrincipal.
    /// </summary>
    public class TarefasTests
    {
        [Fact]
        public void Recarregar_PreencheAsListasECriaOBancoControlador()
        {
            var ambiente = new Ambiente();

            ambiente.Rodar(c => c.Recarregar());

            // Two schemas are expected in lvObjetos and two services in lvServicos, each in
            // exactly the order shown.
            Assert.Equal(new[] { "MXMASALESUSR2A 0/1 1/1", "MXSPEDIDOVENDA1 1/2 0/1" }, Ambiente.Itens(ambiente.Form.lvObjetos));
            Assert.Equal(new[] { "PESALESSERVICE Stopped", "MXSPEDIDOVENDAMEDICAMENTO Stopped" }, Ambiente.Itens(ambiente.Form.lvServicos));
            Assert.Contains(Ambiente.Linhas("DBA_USERS"), u => u["USERNAME"] == "MXSCONTROLADOR");
            // Joining each row as SEQ=VERSAO proves there is exactly one version row, SEQ 1 with
            // VERSAO 1; a second row would add another comma-separated pair.
            Assert.Equal("1=1", string.Join(",", Ambiente.Linhas("MXSCONTROLADOR.VERSAO_BANCO").Select(l => l["SEQ"] + "=" + l["VERSAO"])));
            // Recarregar creates the control table but writes no rows to it.
            Assert.Empty(Ambiente.Linhas("MXSCONTROLADOR.CONTROLE_SERVICOS"));
        }

        [Fact]
        public void Iniciar_AtivaObjetosMarcaEnvioIniciaServicosERegistraLog()
        {
            var ambiente = new Ambiente();
            ambiente.Rodar(c => c.Recarregar());

            ambiente.Rodar(c => c.Iniciar());

            Assert.Equal(new[] { "TRG_A=ENABLED", "TRG_B=ENABLED" }, Ambiente.Estados("ALL_TRIGGERS", "MXSPEDIDOVENDA1", "TRIGGER_NAME", "STATUS"));
            Assert.Equal(new[] { "TRG_C=ENABLED" }, Ambiente.Estados("ALL_TRIGGERS", "MXMASALESUSR2A", "TRIGGER_NAME", "STATUS"));
            Assert.Equal("JOB_A=SCHEDULED", Ambiente.Estados("ALL_SCHEDULER_JOBS", "MXSPEDIDOVENDA1", "JOB_NAME", "STATE")[0]);
            Assert.All(Ambiente.Linhas("MXSPEDIDOVENDA1.MXSUSUARIOS"), u => Assert.Equal("S", u["ENVIARBASECOMPLETA"]));
            // SPOOLER is not in the service list, so it stays Stopped while the two listed
            // services start.
            Assert.Equal("Running,Running,Stopped", string.Join(",", Ambiente.Servicos().Values));
            // Both sides are sorted so the test does not depend on the order in which log rows are
            // written.
            Assert.Equal(new[] { "MXSPEDIDOVENDA1 TRG_A ENABLED VALID", "MXSPEDIDOVENDA1 TRG_B ENABLED VALID", "MXMASALESUSR2A TRG_C ENABLED INVALID" }.OrderBy(l => l),
                Ambiente.Linhas("MXSCONTROLADOR.LOG_TRIGGERS").Select(l => l["NOME_SCHEMA"] + " " + l["NOME_OBJETO"] + " " + l["STATUS"] + " " + l["STATUS_OBJETO"]).OrderBy(l => l));
            Assert.Equal(new[] { "MXMASALESUSR2A JOB_C TRUE RUNNING", "MXSPEDIDOVENDA1 JOB_A TRUE SCHEDULED" },
                Ambiente.Linhas("MXSCONTROLADOR.LOG_JOBS").Select(l => l["NOME_SCHEMA"] + " " + l["NOME_OBJETO"] + " " + l["STATUS"] + " " + l["STATUS_OBJETO"]).OrderBy(l => l));
        }

        [Fact]
        public void Parar_ParaServicosEJobsEDesativaObjetos()
        {
            // All services start Running so Parar has something to stop; SPOOLER, outside the
            // list, must stay Running.
            var ambiente = new Ambiente(servicos: "PESALESSERVICE=Running,MXSPEDIDOVENDAMEDICAMENTO=Running,SPOOLER=Running");
            ambiente.Rodar(c => c.Recarregar());

            ambiente.Rodar(c => c.Parar());

            Assert.Equal("Stopped,Stopped,Running", string.Join(",", Ambiente.Servicos().Values));
            Assert.Equal(new[] { "TRG_A=DISABLED", "TRG_B=DISABLED" }, Ambiente.Estados("ALL_TRIGGERS", "MXSPEDIDOVENDA1", "TRIGGER_NAME", "STATUS"));
            Assert.Equal(new[] { "TRG_C=DISABLED" }, Ambiente.Estados("ALL_TRIGGERS", "MXMASALESUSR2A", "TRIGGER_NAME", "STATUS"));
            Assert.Equal(new[] { "JOB_C=DISABLED" }, Ambiente.Estados("ALL_SCHEDULER_JOBS", "MXMASALESUSR2A", "JOB_NAME", "STATE"));
            Assert.Equal(new[] { "JOB_C=FALSE" }, Ambiente.Estados("ALL_SCHEDULER_JOBS", "MXMASALESUSR2A", "JOB_NAME", "ENABLED"));
            // Parar writes two job log rows here.
            Assert.Equal(2, Ambiente.Linhas("MXSCONTROLADOR.LOG_JOBS").Count);
        }

        [Fact]
        public void SenhaErrada_ChegaAoChamadorComoFalhaDeConexao()
        {
            var ambiente = new Ambiente(senha: "errada");

            // ThrowsAny also accepts derived exception types, so the test fixes the message rather
            // than the exact type.
            var erro = Assert.ThrowsAny<Exception>(() => ambiente.Rodar(c => c.Recarregar()));

            // The message must begin with the connection text and still carry the Oracle error
            // code.
            Assert.StartsWith("Não foi possível conectar ao banco de dados.", erro.Message);
            Assert.Contains("ORA-01017", erro.Message);
        }

        [Fact]
        public void AlgumRodando_RespondeParaServicosRodandoEParados()
        {
            var ambiente = new Ambiente(servicos: "MXSGUARDIAO=Running,SPOOLER=Stopped");
            var servicos = new ServiceManager(new UIManager(ambiente.Form));

            // The lowercase "mxsguardiao" matching shows that names are compared without regard to
            // case, and one running name is enough for true.
            Assert.True(servicos.AlgumRodando(new[] { "mxsguardiao", "SPOOLER" }));
            // A list holding only stopped services gives false.
            Assert.False(servicos.AlgumRodando(new[] { "SPOOLER" }));
        }
    }
}
