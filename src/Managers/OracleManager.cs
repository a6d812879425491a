/*
 * Manages the Oracle schemas whose names start with MXS or MXM. It lists those schemas, their
 * scheduler jobs and their triggers from the data dictionary, and enables, disables or stops the
 * jobs and triggers. It logs their states into the MXSCONTROLADOR tables and forces a data resend.
 * It also creates the MXSCONTROLADOR schema when it or its tables are absent. Each method opens
 * its own connection through ObterNovaConexao, built from the config that Arquivos returns. List
 * readers are called inside the mutating methods, so the lists are read before any change is made.
 * Progress text goes to the shared UIManager.
 */
using Controlador.Infra;
using Controlador.Models;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;

namespace Controlador.Managers
{
    /// <summary>
    /// Holds no database state between calls: each operation opens and disposes its own
    /// connections, so instances can be reused freely.
    /// </summary>
    public class OracleManager
    {
        /// <summary>
        /// Receives progress messages through DefinirStatus before each job, trigger or check
        /// operation.
        /// </summary>
        private readonly UIManager helper;

        public OracleManager(UIManager helper)
        {
            this.helper = helper;
        }

        /// <summary>
        /// Returns the schema names in name order. RegistrarLog and RegistrarEnvioDeBase filter
        /// this list further by prefix.
        /// </summary>
        public IEnumerable<string> ObterListaUsuarios()
        {
            List<string> listaUsuarios = new List<string>();

            using (OracleConnection conn = ObterNovaConexao())
            using (OracleCommand dbCommand = conn.CreateCommand())
            {
                // Matches schemas starting with MXS or MXM. The controller's own schema and locked
                // accounts are excluded, so neither is ever logged or resent.
                dbCommand.CommandText = "SELECT USERNAME FROM DBA_USERS WHERE(USERNAME LIKE 'MXS%' OR USERNAME LIKE 'MXM%') AND USERNAME <> 'MXSCONTROLADOR' AND ACCOUNT_STATUS != 'LOCKED' ORDER BY USERNAME ";
                

                using (OracleDataReader dr = dbCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        listaUsuarios.Add(dr["USERNAME"].ToString());
                    }
                }
            }

            return listaUsuarios;
        }

        /// <summary>
        /// Enables only jobs whose scheduler state is DISABLED; jobs in any other state are left
        /// untouched. A failure on one job is swallowed and the loop moves on to the next.
        /// </summary>
        public void AtivarJobs(string owner)
        {
            using (OracleConnection conn = ObterNovaConexao())
            using (OracleCommand dbCommand = conn.CreateCommand())
            {
                // ObterListaJobs opens and closes its own connection, so the list is complete
                // before any job is enabled on this command's connection.
                var jobs = ObterListaJobs(owner);
                
                foreach (var job in jobs)
                {
                    // Compares the job's STATE column, not ENABLED.
                    if (job.Status == "DISABLED")
                    {
                        try
                        {
                            helper.DefinirStatus("Ativando job " + owner + "." + job.Name);
                            // The same command object is reused for every job, so the previous
                            // job's bound name must be cleared before the next one is added.
                            dbCommand.Parameters.Clear();
                            dbCommand.CommandText = "BEGIN DBMS_SCHEDULER.ENABLE (:NOME_JOB); END;";
                            // The job is addressed as owner.name. For a schema MXSX with job J1,
                            // the bound value is "MXSX.J1".
                            dbCommand.Parameters.Add(new OracleParameter(":NOME_JOB", owner + "." + job.Name));
                            dbCommand.ExecuteNonQuery();
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Force-stops every job whose state is RUNNING. It is only called from DesativarJobs,
        /// before disabling, because DISABLE is only applied there to SCHEDULED jobs.
        /// </summary>
        private void PararJobs(string owner)
        {
            using (OracleConnection conn = ObterNovaConexao())
            using (OracleCommand dbCommand = conn.CreateCommand())
            {
                var jobs = ObterListaJobs(owner);

                foreach (var job in jobs)
                {
                    // Jobs in other states, such as SCHEDULED or DISABLED, are not touched here.
                    if (job.Status == "RUNNING")
                    {
                        try
                        {
                            helper.DefinirStatus("Parando job " + owner + "." + job.Name);
                            dbCommand.Parameters.Clear();
                            // force => TRUE is passed so the scheduler ends the run even if it
                            // would not stop gracefully.
                            dbCommand.CommandText = "BEGIN DBMS_SCHEDULER.STOP_JOB (job_name => :NOME_JOB, force => TRUE); END;";
                            dbCommand.Parameters.Add(new OracleParameter(":NOME_JOB", owner + "." + job.Name));
                            dbCommand.ExecuteNonQuery();
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Runs in two phases: stop running jobs, then disable the scheduled ones. A job that fails
        /// to stop keeps a state other than SCHEDULED and so stays enabled.
        /// </summary>
        public void DesativarJobs(string owner)
        {
            // This must come first, so that jobs which were RUNNING are back in SCHEDULED state
            // when the list is re-read below.
            PararJobs(owner);

            using (OracleConnection conn = ObterNovaConexao())
            using (OracleCommand dbCommand = conn.CreateCommand())
            {
                // The list is read only after PararJobs, so it reflects the states produced by the
                // stops.
                var jobs = ObterListaJobs(owner);

                foreach (var job in jobs)
                {
                    // Only SCHEDULED jobs are disabled. Jobs still RUNNING, or already DISABLED,
                    // are skipped.
                    if (job.Status == "SCHEDULED")
                    {
                        try
                        {
                            helper.DefinirStatus("Desativando job " + owner + "." + job.Name);
                            dbCommand.Parameters.Clear();
                            dbCommand.CommandText = "BEGIN DBMS_SCHEDULER.DISABLE (:NOME_JOB); END;";
                            dbCommand.Parameters.Add(new OracleParameter(":NOME_JOB", owner + "." + job.Name));
                            dbCommand.ExecuteNonQuery();
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Takes a snapshot of trigger and job states for the MXSPEDIDOVENDA and MXMASALESUSR2
        /// schemas. The LOG_TRIGGERS rows written here are what ReenviarDados later reads to find
        /// the last logged moment. Unlike the enable and disable methods, nothing is caught here,
        /// so one failed insert aborts the rest of the snapshot.
        /// </summary>
        public void RegistrarLog()
        {
            using (OracleConnection conn = ObterNovaConexao())
            using (OracleCommand dbCommand = conn.CreateCommand())
            {
                var owners = ObterListaUsuarios();

                foreach (var owner in owners)
                {
                    // The prefix test is case-sensitive. It relies on DBA_USERS returning names as
                    // stored, which is normally uppercase.
                    if (owner.StartsWith("MXSPEDIDOVENDA") || owner.StartsWith("MXMASALESUSR2"))
                    {
                        // A new list is read per schema, so a schema with no triggers simply
                        // inserts no trigger rows.
                        var triggers = ObterListaTriggers(owner);

                        foreach (var trigger in triggers)
                        {
                            dbCommand.Parameters.Clear();
                            dbCommand.CommandText = "INSERT INTO MXSCONTROLADOR.LOG_TRIGGERS(NOME_SCHEMA, NOME_OBJETO, STATUS, STATUS_OBJETO, DATA) VALUES (:NOME_SCHEMA, :NOME_OBJETO, :STATUS, :STATUS_OBJETO, :DATA)";
                            dbCommand.Parameters.Add(new OracleParameter(":NOME_SCHEMA", owner));
                            dbCommand.Parameters.Add(new OracleParameter(":NOME_OBJETO", trigger.Name));
                            dbCommand.Parameters.Add(new OracleParameter(":STATUS", trigger.Status));
                            dbCommand.Parameters.Add(new OracleParameter(":STATUS_OBJETO", trigger.Status_Object));
                            // DateTime.Now is read per row, so rows from one run can differ by the
                            // time the inserts took.
                            dbCommand.Parameters.Add(new OracleParameter(":DATA", DateTime.Now));

                            dbCommand.ExecuteNonQuery();
                        }

                        // Jobs ending in _INI are already filtered out by ObterListaJobs and are
                        // never logged.
                        var jobs = ObterListaJobs(owner);

                        foreach (var job in jobs)
                        {
                            dbCommand.Parameters.Clear();
                            dbCommand.CommandText = "INSERT INTO MXSCONTROLADOR.LOG_JOBS(NOME_SCHEMA, NOME_OBJETO, STATUS, STATUS_OBJETO, DATA) VALUES (:NOME_SCHEMA, :NOME_OBJETO, :STATUS, :STATUS_OBJETO, :DATA)";
                            dbCommand.Parameters.Add(new OracleParameter(":NOME_SCHEMA", owner));
                            dbCommand.Parameters.Add(new OracleParameter(":NOME_OBJETO", job.Name));
                            // For jobs, STATUS stores the ENABLED flag and STATUS_OBJETO the
                            // scheduler state. For triggers, both columns come from ALL_TRIGGERS
                            // and DBA_OBJECTS respectively.
                            dbCommand.Parameters.Add(new OracleParameter(":STATUS", job.Enabled));
                            dbCommand.Parameters.Add(new OracleParameter(":STATUS_OBJETO", job.Status));
                            dbCommand.Parameters.Add(new OracleParameter(":DATA", DateTime.Now));

                            dbCommand.ExecuteNonQuery();
                        }
                    }
                }
            }           
        }

        /// <summary>
        /// Enables every trigger of the owner whose status is DISABLED. A failing trigger is
        /// skipped silently.
        /// </summary>
        public void AtivarTriggers(string owner)
        {
            using (OracleConnection conn = ObterNovaConexao())
            using (OracleCommand dbCommand = conn.CreateCommand())
            {
                var triggers = ObterListaTriggers(owner);
                
                foreach (var trigger in triggers)
                {
                    if (trigger.Status == "DISABLED")
                    {
                        try
                        {
                            helper.DefinirStatus("Ativando trigger " + owner + "." + trigger.Name);
                            // The trigger name is concatenated into the DDL text, because Oracle
                            // does not accept bind variables for object names. No parameters are
                            // used, so none need clearing.
                            dbCommand.CommandText = "ALTER TRIGGER " + owner + "." + trigger.Name + " ENABLE";
                            dbCommand.ExecuteNonQuery();
                        }
                        catch { }                        
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of AtivarTriggers: disables triggers currently ENABLED, one statement per
        /// trigger, and ignores individual failures.
        /// </summary>
        public void DesativarTriggers(string owner)
        {
            using (OracleConnection conn = ObterNovaConexao())
            using (OracleCommand dbCommand = conn.CreateCommand())
            {
                var triggers = ObterListaTriggers(owner);

                foreach (var trigger in triggers)
                {                    
                    // The ALL_TRIGGERS STATUS column is tested; the object validity in
                    // Status_Object plays no part in the choice.
                    if (trigger.Status == "ENABLED")
                    {
                        try
                        {
                            helper.DefinirStatus("Desativando trigger " + owner + "." + trigger.Name);
                            dbCommand.CommandText = "ALTER TRIGGER " + owner + "." + trigger.Name + " DISABLE";
                            dbCommand.ExecuteNonQuery();
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Reads every scheduler job visible for the owner. Name, ENABLED flag and STATE are copied
        /// as strings, so a NULL column becomes an empty string.
        /// </summary>
        public IEnumerable<Job> ObterListaJobs(string owner)
        {
            List<Job> listaJobs = new List<Job>();

            using (OracleConnection conn = ObterNovaConexao())
            using (OracleCommand dbCommand = conn.CreateCommand())
            {
                dbCommand.CommandText = "SELECT JOB_NAME, ENABLED, STATE FROM ALL_SCHEDULER_JOBS WHERE OWNER = :OWNER";
                dbCommand.Parameters.Add(new OracleParameter(":OWNER", owner));

                using (OracleDataReader dr = dbCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        Job job = new Job()
                        {
                            Name = dr["JOB_NAME"].ToString(),
                            Enabled = dr["ENABLED"].ToString(),
                            Status = dr["STATE"].ToString()
                        };

                        // Jobs whose name ends in _INI are dropped here. As a result, they are
                        // never enabled, stopped, disabled or logged by any method of this class.
                        if (!job.Name.EndsWith("_INI"))
                            listaJobs.Add(job);
                    }
                }
            }

            return listaJobs;
        }

        /// <summary>
        /// Returns one entry per trigger of the owner. Each entry has the trigger's enabled status
        /// and the validity status of the same-named object from DBA_OBJECTS.
        /// </summary>
        public IEnumerable<Trigger> ObterListaTriggers(string owner)
        {
            List<Trigger> listaTriggers = new List<Trigger>();

            using (OracleConnection conn = ObterNovaConexao())
            using (OracleCommand dbCommand = conn.CreateCommand())
            {
                // The inner join keeps only triggers with a matching row in DBA_OBJECTS for the
                // same owner and name.
                dbCommand.CommandText = "SELECT AT.TRIGGER_NAME, AT.STATUS, DOJ.STATUS AS STATUS_OBJETO FROM ALL_TRIGGERS AT INNER JOIN DBA_OBJECTS DOJ ON DOJ.OWNER = AT.OWNER AND DOJ.OBJECT_NAME = AT.TRIGGER_NAME WHERE AT.OWNER = :OWNER";
                dbCommand.Parameters.Add(new OracleParameter(":OWNER", owner));

                using (OracleDataReader dr = dbCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        Trigger trigger = new Trigger()
                        {
                            Name = dr["TRIGGER_NAME"].ToString(),
                            Status = dr["STATUS"].ToString(),
                            Status_Object = dr["STATUS_OBJETO"].ToString()
                        };

                        listaTriggers.Add(trigger);
                    }
                }
            }

            return listaTriggers;
        }

        /// <summary>
        /// Returns the service names registered in CONTROLE_SERVICOS, in whatever order Oracle
        /// returns them, since there is no ORDER BY. An empty table gives an empty list.
        /// </summary>
        public IEnumerable<string> ObterListaDeServicos()
        {
            List<string> listaServicos = new List<string>();

            using (OracleConnection conn = ObterNovaConexao())
            using (OracleCommand dbCommand = conn.CreateCommand())
            {
                dbCommand.CommandText = "SELECT NOME_SERVICO FROM MXSCONTROLADOR.CONTROLE_SERVICOS";

                using (OracleDataReader dr = dbCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        listaServicos.Add(dr.GetString(0));
                    }
                }
            }

            return listaServicos;
        }

        /// <summary>
        /// Builds the ODP.NET connection string anew on every call from Arquivos.ObterDadosConfig,
        /// so config changes take effect on the next connection.
        /// </summary>
        public string ObterConnectionString()
        {
            var dadosConfig = Arquivos.ObterDadosConfig();
            // The SYSDBA privilege is requested only when the configured user is exactly "SYS".
            // For any other user, the {2} slot stays empty.
            var privilegeSYSDBA = dadosConfig.user == "SYS" ? "DBA Privilege=SYSDBA;" : string.Empty;


            // tipo supplies the key name inside CONNECT_DATA and service_name its value. The host
            // and port go into a TCP ADDRESS entry.
            String strConnection = String.Format("User ID={0}; Password={1}; {2} Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={3})(PORT={4}))(CONNECT_DATA=({5}={6})))",
                                                    dadosConfig.user,
                                                    dadosConfig.password,
                                                    privilegeSYSDBA,
                                                    dadosConfig.host,
                                                    dadosConfig.port,
                                                    dadosConfig.tipo,
                                                    dadosConfig.service_name);

            return strConnection;
        }

        

        /// <summary>
        /// Ensures the controller schema exists with all four tables. If there is no user,
        /// everything is created. If the user exists but a table is missing, the user is dropped
        /// and recreated. Any error is logged and rethrown, and the status text is cleared either
        /// way.
        /// </summary>
        public void VerificaBancoControlador()
        {
            try
            {
                helper.DefinirStatus("Verificando banco de dados.... Aguarde!");

                using (OracleConnection conn = ObterNovaConexao())
                using (OracleCommand dbCommand = conn.CreateCommand())
                {
                    // COUNT(*) always returns one row, so ExecuteScalar is never null here.
                    dbCommand.CommandText = "SELECT COUNT(*) FROM DBA_USERS WHERE USERNAME = 'MXSCONTROLADOR'";

                    Int32 resultado = Convert.ToInt32(dbCommand.ExecuteScalar());

                    if (resultado > 0)
                    {
                        // A partial install, such as one left by an earlier CriarBanco that failed
                        // midway, lands here and is rebuilt from scratch.
                        if(!TabelasExistem())
                            CriarBanco(true);                        
                    }
                    else
                    {
                        CriarBanco(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged before the throw statement rethrows it unchanged, so the
                // caller still receives the original error.
                LogHelper.GravaLog("Acão: VerificarBanco..." + ex);
                throw;
            }
            finally
            {
                // Clears the progress text even when the check throws.
                helper.DefinirStatus("");
            }
        }

        /// <summary>
        /// Runs the creation script on a single connection in list order, stopping at the first
        /// failing statement. When dropUsuario is true, the existing user and all its objects are
        /// removed first with CASCADE.
        /// </summary>
        private void CriarBanco(bool dropUsuario = false)
        {                      
            using (OracleConnection conn = ObterNovaConexao())
            using (OracleCommand dbCommand = conn.CreateCommand())
            {
                if(dropUsuario)
                {
                    dbCommand.CommandText = "DROP USER MXSCONTROLADOR CASCADE";
                    dbCommand.ExecuteNonQuery();
                }

                // Statements run one at a time because ExecuteNonQuery takes a single SQL
                // statement without a trailing semicolon.
                foreach (string sql in ObterSqlCriacao())
                {
                    dbCommand.CommandText = sql;
                    dbCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The order is required. The user must exist before the grants, and each table before its
        /// index. The unique index is created before the primary key constraint, so Oracle can use
        /// it for that key. The seed row goes in last, after VERSAO_BANCO exists.
        /// </summary>
        private List<string> ObterSqlCriacao()
        {
            return new List<string>()
            {
                "CREATE USER MXSCONTROLADOR IDENTIFIED BY SENHA_PLACEHOLDER DEFAULT TABLESPACE TS_MAXIMA PROFILE DEFAULT ACCOUNT UNLOCK",
                "GRANT ALTER USER TO MXSCONTROLADOR",
                "GRANT CREATE SESSION TO MXSCONTROLADOR",
                "ALTER USER MXSCONTROLADOR DEFAULT ROLE ALL",
                "GRANT SELECT ANY DICTIONARY TO MXSCONTROLADOR",
                "GRANT ALTER SESSION TO MXSCONTROLADOR",
                "GRANT INSERT ANY TABLE TO MXSCONTROLADOR",
                "GRANT SELECT ANY TABLE TO MXSCONTROLADOR",
                "GRANT DELETE ANY TABLE TO MXSCONTROLADOR",
                "GRANT CREATE TABLE TO MXSCONTROLADOR",
                "GRANT ALTER TABLESPACE TO MXSCONTROLADOR",
                "GRANT CREATE TABLESPACE TO MXSCONTROLADOR",
                "GRANT MANAGE TABLESPACE TO MXSCONTROLADOR",
                "GRANT UNLIMITED TABLESPACE TO MXSCONTROLADOR",
                "GRANT SCHEDULER_ADMIN TO MXSCONTROLADOR",
                "CREATE TABLE MXSCONTROLADOR.VERSAO_BANCO(SEQ NUMBER(10) NOT NULL, VERSAO  NUMBER(10) NOT NULL)",
                "CREATE UNIQUE INDEX MXSCONTROLADOR.VERSAO_BANCO_PK ON MXSCONTROLADOR.VERSAO_BANCO (SEQ)",
                "ALTER TABLE MXSCONTROLADOR.VERSAO_BANCO ADD( CONSTRAINT VERSAO_BANCO_PK PRIMARY KEY (SEQ))",
                "CREATE TABLE MXSCONTROLADOR.CONTROLE_SERVICOS( NOME_SERVICO  VARCHAR2(200 BYTE) NOT NULL)",
                "CREATE TABLE MXSCONTROLADOR.LOG_JOBS( NOME_SCHEMA VARCHAR2(100 BYTE) NOT NULL, NOME_OBJETO VARCHAR2(100 BYTE) NOT NULL, STATUS VARCHAR2(50 BYTE) NOT NULL, STATUS_OBJETO VARCHAR2(50 BYTE) NOT NULL, DATA DATE NOT NULL)",
                "CREATE TABLE MXSCONTROLADOR.LOG_TRIGGERS( NOME_SCHEMA VARCHAR2(100 BYTE) NOT NULL, NOME_OBJETO VARCHAR2(100 BYTE) NOT NULL, STATUS VARCHAR2(50 BYTE) NOT NULL, STATUS_OBJETO  VARCHAR2(50 BYTE) NOT NULL, DATA DATE NOT NULL)",
                "INSERT INTO MXSCONTROLADOR.VERSAO_BANCO( SEQ, VERSAO) VALUES (1, 1)"
            };
        }

        /// <summary>
        /// Short-circuits: the first missing table ends the check without querying the rest. Each
        /// check opens its own connection.
        /// </summary>
        private bool TabelasExistem()
        {
            return TabelaExiste("MXSCONTROLADOR", "VERSAO_BANCO")
               && TabelaExiste("MXSCONTROLADOR", "LOG_TRIGGERS")
               && TabelaExiste("MXSCONTROLADOR", "LOG_JOBS")
               && TabelaExiste("MXSCONTROLADOR", "CONTROLE_SERVICOS");
        }

        /// <summary>
        /// Opens and returns a new connection. The caller owns it and must dispose it, which every
        /// caller here does through using.
        /// </summary>
        private OracleConnection ObterNovaConexao()
        {
            try
            {
                var cs = ObterConnectionString();

                OracleConnection conn = new OracleConnection(cs);

                conn.Open();
                
                return conn;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception with the original message appended
                // after a newline. The original exception type is not kept.
                throw new Exception("Não foi possível conectar ao banco de dados." + "\n" + ex.Message);
            }
        }

        
        /// <summary>
        /// For each MXMASALESUSR2 or MXSPEDIDOVENDA schema, it chooses between two paths. If
        /// MXSUSUARIOS has an ENVIARBASECOMPLETA column, the full-send flag is set on all users.
        /// Otherwise, recently changed data is pushed again through ReenviarDados.
        /// </summary>
        public void RegistrarEnvioDeBase()
        {            
            using (OracleConnection conn = ObterNovaConexao())
            using (OracleCommand dbCommand = conn.CreateCommand())
            {
                var owners = ObterListaUsuarios();

                foreach (var owner in owners)
                {
                    // Uppercase prefix test. Unlike RegistrarLog, schema names stored in other
                    // cases still match.
                    if (owner.ToUpper().StartsWith("MXMASALESUSR2") || owner.ToUpper().StartsWith("MXSPEDIDOVENDA"))
                    {
                        // CampoExiste compares against dictionary names as stored, so the table
                        // and column names are passed in uppercase.
                        if (CampoExiste(owner, "MXSUSUARIOS", "ENVIARBASECOMPLETA"))
                        {
                            // Updates every row of the table without a WHERE clause. A failure
                            // here is not caught and stops the loop for the remaining schemas.
                            dbCommand.CommandText = "UPDATE " + owner + ".MXSUSUARIOS SET ENVIARBASECOMPLETA = 'S'";
                            dbCommand.ExecuteNonQuery();
                        }
                        else
                        {
                            // Errors from the resend are swallowed, so one failing schema does not
                            // stop the others.
                            try
                            {
                                ReenviarDados(owner);
                            }
                            catch { }
                        }
                    }
                }
            }                      
        }


        /// <summary>
        /// Resends client, price and product rows changed since the schema's latest LOG_TRIGGERS
        /// entry. It does this by calling each row's procedure in the schema's SYNC package and
        /// committing after each row. It only runs when a log entry exists that is at most ten days
        /// old.
        /// </summary>
        private void ReenviarDados(string owner)
        {            
            using (OracleConnection conn = ObterNovaConexao())
            using (OracleCommand dbCommand = conn.CreateCommand())
            {
                dbCommand.CommandText = "SELECT MAX(DATA) FROM MXSCONTROLADOR.LOG_TRIGGERS WHERE NOME_SCHEMA = :NOME_SCHEMA";
                dbCommand.Parameters.Add(new OracleParameter(":NOME_SCHEMA", owner));

                DateTime thisDay;

                // With no log rows, MAX returns NULL. ToString then gives an empty string,
                // TryParse fails and leaves DateTime.MinValue.
                DateTime.TryParse(dbCommand.ExecuteScalar().ToString(), out thisDay);

                // Example: a last entry 12 days old gives thisDay + 10 days, which is earlier than
                // now, so nothing is resent. An entry 3 days old passes and is used as the change
                // threshold below.
                if (thisDay == DateTime.MinValue || thisDay.AddDays(10) < DateTime.Now)
                    return;
                
                dbCommand.Parameters.Clear();

                // The client count decides whether the two client blocks run. The price and
                // product block further down runs regardless.
                dbCommand.CommandText = "SELECT COUNT(*) FROM " + owner + ".MXSCLIENT";

                var count = Convert.ToInt32(dbCommand.ExecuteScalar().ToString());

                // Added once and never cleared afterwards, so the same threshold is bound for all
                // three blocks that follow.
                dbCommand.Parameters.Add(new OracleParameter(":DTMODIFICACAO", thisDay));

                // Example: 29,999 clients runs both client blocks, while 30,000 skips them.
                if(count < 30000)
                {
                    // TRUNC sets the client threshold to midnight of the logged day, and ROWNUM
                    // caps the batch at 10,000 rows. Each row is committed separately inside the
                    // loop.
                    dbCommand.CommandText = @"BEGIN                                                         
                                                FOR DADOS IN
                                                        (SELECT MXS.* FROM " + owner + @".MXSCLIENT MXS
                                                    INNER JOIN " + owner + @".PCCLIENT PC ON(MXS.CODCLI = PC.CODCLI)
                                                    WHERE(PC.DTULTALTER >= TRUNC(:DTMODIFICACAO)
                                                            OR PC.DTULTALTER1203 >= TRUNC(:DTMODIFICACAO))
                                                        AND ROWNUM <= 10000  )                                 
                                                    LOOP
                                                        " + owner + @".SYNC.PRC_MXSCLIENT(0, DADOS, DADOS);
                                                COMMIT;
                                                END LOOP;
                                                END;";

                    dbCommand.ExecuteNonQuery();

                    // Two passes over changed clients: unblocked ones (BLOQUEIO = 'N') with mode
                    // 2, then blocked ones ('S') with mode 0. Each pass is capped at 10,000 rows.
                    dbCommand.CommandText = @"BEGIN                                                                        
                                                FOR DADOS                                                                 
                                                IN (SELECT   MXS.CODCLI, MXS.CODCLIPRINC                                  
                                                             FROM " + owner + @".MXSCLIENT MXS                                   
                                                             INNER JOIN " + owner + @".PCCLIENT PC ON (MXS.CODCLI = PC.CODCLI)                                  
                                                    WHERE PC.BLOQUEIO = 'N'                                            
                                                    AND   (PC.DTULTALTER >= TRUNC (:DTMODIFICACAO)                         
                                                            OR PC.DTULTALTER1203 >= TRUNC(:DTMODIFICACAO))                  
                                                    AND ROWNUM <= 10000   )                                              
                                                LOOP                                                                      
                                                    " + owner + @".SYNC.PRC_MXSCLIENTESBLOQUEADOS (2, DADOS, DADOS);                      
                                                    COMMIT;                                                                
                                                END LOOP;                                                                 
                                                                             
                                                FOR DADOS                                                                 
                                                IN (SELECT MXS.CODCLI, MXS.CODCLIPRINC                                  
                                                           FROM " + owner + @".MXSCLIENT MXS                                   
                                                           INNER JOIN " + owner + @".PCCLIENT PC ON (MXS.CODCLI = PC.CODCLI)                                  
                                                    WHERE PC.BLOQUEIO = 'S'                                            
                                                    AND   (PC.DTULTALTER >= TRUNC (:DTMODIFICACAO) OR PC.DTULTALTER1203 >= TRUNC(:DTMODIFICACAO))                  
                                                    AND ROWNUM <= 10000)                                              
                                                LOOP                                                                      
                                                    " + owner + @".SYNC.PRC_MXSCLIENTESBLOQUEADOS (0, DADOS, DADOS);                      
                                                    COMMIT;                                                                
                                                END LOOP;                                                                 
                                            END;";

                    dbCommand.ExecuteNonQuery();
                }              
                                

                // Compares without TRUNC, so prices and products changed earlier on the logged day
                // than its exact time are not included. Each loop is capped at 20,000 rows.
                dbCommand.CommandText = @"BEGIN                                                                  
	                                        FOR DADOS IN(SELECT   MXS.* FROM " + owner + @".MXSTABPR MXS                                     
				                                         INNER JOIN " + owner + @".MXSPRODUT P ON (MXS.CODPROD = P.CODPROD)                                  
				                                         INNER JOIN " + owner + @".PCTABPR PC ON (MXS.CODPROD = PC.CODPROD AND MXS.NUMREGIAO = PC.NUMREGIAO)
				                                         WHERE   PC.DTULTALTPVENDA >= :DTMODIFICACAO                           
				                                         AND ROWNUM <= 20000)
	                                        LOOP " + owner + @".SYNC.PRC_MXSTABPR(0,DADOS,DADOS); COMMIT;                                                            
	                                        END LOOP;      

	                                        FOR DADOS IN(SELECT MXS.* FROM " + owner + @".MXSPRODUT MXS            
				                                         INNER JOIN " + owner + @".PCPRODUT PC ON (MXS.CODPROD = PC.CODPROD)   
				                                         WHERE  PC.DTULTALTER >=  :DTMODIFICACAO                
				                                         AND ROWNUM <= 20000)                              
	                                        LOOP " + owner + @".SYNC.PRC_MXSPRODUT(0,DADOS,DADOS); COMMIT;                                            
	                                        END LOOP;                                                          
                                        END;";                

                dbCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// True when the dictionary lists the column for that owner and table. The match is exact
        /// on the stored names.
        /// </summary>
        private bool CampoExiste(string owner, string tabela, string campo)
        {
            using (OracleConnection conn = ObterNovaConexao())
            using (OracleCommand dbCommand = conn.CreateCommand())
            {
                dbCommand.CommandText = "SELECT COUNT(*) FROM ALL_TAB_COLUMNS WHERE OWNER = :OWNER AND TABLE_NAME = :TABELA AND COLUMN_NAME = :CAMPO";
                dbCommand.Parameters.Add(new OracleParameter(":OWNER", owner));
                dbCommand.Parameters.Add(new OracleParameter(":TABELA", tabela));
                dbCommand.Parameters.Add(new OracleParameter(":CAMPO", campo));

                return Convert.ToInt32(dbCommand.ExecuteScalar().ToString()) > 0;
            }
        }

        /// <summary>
        /// Checks ALL_ALL_TABLES for an exact owner and table name. The count is converted through
        /// its string form.
        /// </summary>
        private bool TabelaExiste(string owner, string tabela)
        {
            using (OracleConnection conn = ObterNovaConexao())
            using (OracleCommand dbCommand = conn.CreateCommand())
            {
                dbCommand.CommandText = "SELECT COUNT(*) FROM ALL_ALL_TABLES WHERE OWNER = :OWNER AND TABLE_NAME = :TABELA";
                dbCommand.Parameters.Add(new OracleParameter(":OWNER", owner));
                dbCommand.Parameters.Add(new OracleParameter(":TABELA", tabela));

                return Convert.ToInt32(dbCommand.ExecuteScalar().ToString()) > 0;
            }
        }
    }
}
