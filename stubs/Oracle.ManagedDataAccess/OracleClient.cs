// Stand-in for Oracle's managed driver and the Oracle server behind it, used off Windows, with only
// the members OracleManager calls. The database is a JSON file in the program's folder named after
// the CONNECT_DATA value of the connection string (SERVICE_NAME=ORCL: ORCL.json); Banco.cs runs
// each statement on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection : IDisposable
    {
        private readonly string connectionString;

        internal string Arquivo { get; private set; }

        public OracleConnection(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void Open()
        {
            string user = Parte(@"User ID\s*=\s*([^;]*)").ToUpper();
            Arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Parte(@"CONNECT_DATA\s*=\s*\(\s*\w+\s*=\s*([^)]*)\)") + ".json");

            if (!File.Exists(Arquivo))
                throw new Exception("ORA-12514: TNS:listener does not currently know of service requested in connect descriptor");

            var login = new Dictionary<string, object> { { "USERNAME", user }, { "PASSWORD", Parte(@"Password\s*=\s*([^;]*)") } };
            if (Convert.ToInt32(Banco.Executar(Arquivo, "SELECT COUNT(*) FROM DBA_USERS WHERE USERNAME = :USERNAME AND PASSWORD = :PASSWORD", login).Linhas[0][0]) == 0)
                throw new Exception("ORA-01017: invalid username/password; logon denied");

            if (user == "SYS" && !Regex.IsMatch(connectionString, @"DBA Privilege\s*=\s*SYSDBA", RegexOptions.IgnoreCase))
                throw new Exception("ORA-28009: connection as SYS should be as SYSDBA or SYSOPER");
        }

        private string Parte(string padrao)
        {
            return Regex.Match(connectionString, padrao, RegexOptions.IgnoreCase).Groups[1].Value.Trim();
        }

        public OracleCommand CreateCommand()
        {
            return new OracleCommand(this);
        }

        public void Dispose() { }
    }

    public class OracleParameter
    {
        public OracleParameter(string parameterName, object obj)
        {
            ParameterName = parameterName;
            Value = obj;
        }

        internal string ParameterName { get; private set; }
        internal object Value { get; private set; }
    }

    public class OracleParameterCollection
    {
        internal readonly List<OracleParameter> Itens = new List<OracleParameter>();

        public OracleParameter Add(OracleParameter param)
        {
            Itens.Add(param);
            return param;
        }

        public void Clear()
        {
            Itens.Clear();
        }
    }

    public class OracleCommand : IDisposable
    {
        private readonly OracleConnection connection;

        internal OracleCommand(OracleConnection connection)
        {
            this.connection = connection;
        }

        public string CommandText { get; set; }

        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        private Resultado Executar()
        {
            // Parameters are bound by name, with or without the leading colon. As the driver does,
            // a parameter that the statement has no placeholder for is an error.
            var valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in Parameters.Itens)
            {
                var nome = p.ParameterName.TrimStart(':');
                if (!Regex.IsMatch(CommandText, ":" + nome + @"\b", RegexOptions.IgnoreCase))
                    throw new Exception("ORA-01036: illegal variable name/number");
                valores[nome] = p.Value;
            }
            return Banco.Executar(connection.Arquivo, CommandText, valores);
        }

        public OracleDataReader ExecuteReader()
        {
            return new OracleDataReader(Executar());
        }

        public int ExecuteNonQuery()
        {
            return Executar().Afetadas;
        }

        public object ExecuteScalar()
        {
            var resultado = Executar();
            return resultado.Linhas.Count == 0 ? null : resultado.Linhas[0][0] ?? DBNull.Value;
        }

        public void Dispose() { }
    }

    public class OracleDataReader : IDisposable
    {
        private readonly Resultado resultado;
        private int linha = -1;

        internal OracleDataReader(Resultado resultado)
        {
            this.resultado = resultado;
        }

        public bool Read()
        {
            return ++linha < resultado.Linhas.Count;
        }

        public object this[string name]
        {
            get
            {
                int coluna = resultado.Colunas.FindIndex(c => c.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (coluna < 0)
                    throw new IndexOutOfRangeException(name);
                return resultado.Linhas[linha][coluna] ?? DBNull.Value;
            }
        }

        public string GetString(int i)
        {
            return (string)resultado.Linhas[linha][i];
        }

        public void Dispose() { }
    }
}
