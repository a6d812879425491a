// Part of the stand-in for the Oracle server (see OracleClient.cs): runs one statement on the JSON
// database file and writes the file back when the statement changes something.
// The file holds Tables (name -> Columns and Rows): the dictionary tables DBA_USERS, ALL_TRIGGERS,
// DBA_OBJECTS and ALL_SCHEDULER_JOBS, and each schema's tables as OWNER.TABLE, from which
// ALL_ALL_TABLES and ALL_TAB_COLUMNS are derived. PL/SQL blocks other than the DBMS_SCHEDULER calls
// are not run: they are recorded in PlSql with their bound values.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Linha = System.Collections.Generic.Dictionary<string, object>;

namespace Oracle.ManagedDataAccess.Client
{
    internal class Tabela
    {
        public List<string> Columns { get; set; } = new List<string>();
        public List<List<object>> Rows { get; set; } = new List<List<object>>();
    }

    internal class Resultado
    {
        public List<string> Colunas = new List<string>();
        public List<object[]> Linhas = new List<object[]>();
        public int Afetadas;
    }

    internal class Banco
    {
        public Dictionary<string, Tabela> Tables { get; set; } = new Dictionary<string, Tabela>();
        public List<Linha> PlSql { get; set; } = new List<Linha>();

        private const RegexOptions Opcoes = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly string[] PalavrasChave = { "", ",", ")", "FROM", "INNER", "JOIN", "ON", "WHERE", "ORDER" };

        private Dictionary<string, object> parametros;
        private List<string> tokens;
        private int pos;
        private bool alterado;

        public static Resultado Executar(string arquivo, string sql, Dictionary<string, object> parametros)
        {
            var banco = JsonConvert.DeserializeObject<Banco>(File.ReadAllText(arquivo));
            banco.parametros = parametros;
            var resultado = banco.Executar(sql.Trim());
            if (banco.alterado)
                File.WriteAllText(arquivo, JsonConvert.SerializeObject(banco, Formatting.Indented));
            return resultado;
        }

        private Resultado Executar(string sql)
        {
            Match m;
            alterado = true;
            if ((m = Regex.Match(sql, @"^BEGIN\s+DBMS_SCHEDULER\.(ENABLE|DISABLE|STOP_JOB)\s*\([^:]*:(\w+)", Opcoes)).Success)
                return Agendador(m.Groups[1].Value.ToUpper(), Convert.ToString(Parametro(m.Groups[2].Value)));
            if (Regex.IsMatch(sql, @"^BEGIN\b", Opcoes))
            {
                PlSql.Add(new Linha { { "Sql", sql }, { "Parameters", parametros } });
                return new Resultado();
            }
            if ((m = Regex.Match(sql, @"^CREATE\s+USER\s+(\w+)\s+IDENTIFIED\s+BY\s+(\S+)", Opcoes)).Success)
            {
                string usuario = m.Groups[1].Value.ToUpper();
                if (Tabela("DBA_USERS").Rows.Any(r => Campo("DBA_USERS", r, "USERNAME").Equals(usuario)))
                    throw new Exception("ORA-01920: user name '" + usuario + "' conflicts with another user or role name");
                return Inserir("DBA_USERS", new Linha { { "USERNAME", usuario }, { "PASSWORD", m.Groups[2].Value }, { "ACCOUNT_STATUS", "OPEN" } });
            }
            if ((m = Regex.Match(sql, @"^DROP\s+USER\s+(\w+)\s+CASCADE$", Opcoes)).Success)
                return RemoverUsuario(m.Groups[1].Value.ToUpper());
            if ((m = Regex.Match(sql, @"^CREATE\s+TABLE\s+([\w.$#]+)\s*\((.*)\)$", Opcoes)).Success)
            {
                string nome = m.Groups[1].Value.ToUpper();
                if (Tables.ContainsKey(nome))
                    throw new Exception("ORA-00955: name is already used by an existing object");
                // Column definitions are split at the commas outside parentheses: VARCHAR2(100 BYTE), ...
                var colunas = Regex.Split(m.Groups[2].Value, @",(?![^(]*\))").Select(c => c.Trim().Split(' ')[0].ToUpper());
                Tables[nome] = new Tabela { Columns = colunas.ToList() };
                return new Resultado();
            }
            if ((m = Regex.Match(sql, @"^ALTER\s+TRIGGER\s+(\w+)\.(\w+)\s+(ENABLE|DISABLE)$", Opcoes)).Success)
            {
                var trigger = Tabela("ALL_TRIGGERS").Rows.FirstOrDefault(r =>
                    Campo("ALL_TRIGGERS", r, "OWNER").Equals(m.Groups[1].Value.ToUpper()) && Campo("ALL_TRIGGERS", r, "TRIGGER_NAME").Equals(m.Groups[2].Value.ToUpper()));
                if (trigger == null)
                    throw new Exception("ORA-04080: trigger '" + m.Groups[2].Value.ToUpper() + "' does not exist");
                trigger[Coluna(Tabela("ALL_TRIGGERS"), "STATUS")] = m.Groups[3].Value.ToUpper() + "D";
                return new Resultado();
            }
            if (Regex.IsMatch(sql, @"^(GRANT|ALTER\s+USER|CREATE\s+(UNIQUE\s+)?INDEX|ALTER\s+TABLE)\s", Opcoes))
                return new Resultado();

            tokens = Regex.Matches(sql, @"'(?:[^']|'')*'|:\w+|[\w$#]+(?:\.[\w$#*]+)*|<>|!=|\S").Cast<Match>().Select(t => t.Value).ToList();
            if (Aceitar("INSERT"))
                return Insert();
            if (Aceitar("UPDATE"))
                return Update();
            alterado = false;
            if (Aceitar("SELECT"))
                return Select();
            throw new Exception("ORA-00900: invalid SQL statement");
        }

        private Resultado Agendador(string acao, string nome)
        {
            var jobs = Tabela("ALL_SCHEDULER_JOBS");
            var job = jobs.Rows.FirstOrDefault(r => (Campo("ALL_SCHEDULER_JOBS", r, "OWNER") + "." + Campo("ALL_SCHEDULER_JOBS", r, "JOB_NAME")).Equals(nome, StringComparison.OrdinalIgnoreCase));
            if (job == null)
                throw new Exception("ORA-27476: \"" + nome.ToUpper() + "\" does not exist");
            int enabled = Coluna(jobs, "ENABLED"), state = Coluna(jobs, "STATE");
            if (acao == "STOP_JOB")
            {
                if (!"RUNNING".Equals(job[state]))
                    throw new Exception("ORA-27366: job \"" + nome.ToUpper() + "\" is not running");
                job[state] = "SCHEDULED";
            }
            else
            {
                job[enabled] = acao == "ENABLE" ? "TRUE" : "FALSE";
                job[state] = acao == "ENABLE" ? "SCHEDULED" : "DISABLED";
            }
            return new Resultado();
        }

        private Resultado RemoverUsuario(string usuario)
        {
            if (Tabela("DBA_USERS").Rows.RemoveAll(r => Campo("DBA_USERS", r, "USERNAME").Equals(usuario)) == 0)
                throw new Exception("ORA-01918: user '" + usuario + "' does not exist");
            foreach (var nome in Tables.Keys.Where(n => n.StartsWith(usuario + ".")).ToList())
                Tables.Remove(nome);
            foreach (var tabela in Tables.Where(t => !t.Key.Contains(".") && t.Value.Columns.Contains("OWNER")).Select(t => t.Value))
                tabela.Rows.RemoveAll(r => usuario.Equals(r[Coluna(tabela, "OWNER")]));
            return new Resultado();
        }

        private Resultado Insert()
        {
            Esperar("INTO");
            string nome = Proximo().ToUpper();
            var colunas = Lista();
            Esperar("VALUES");
            var valores = Lista();
            var linha = new Linha();
            for (int i = 0; i < colunas.Count; i++)
                linha[colunas[i]] = Valor(null, valores[i]);
            return Inserir(nome, linha);
        }

        private Resultado Inserir(string nome, Linha valores)
        {
            var tabela = Tabela(nome);
            var linha = tabela.Columns.Select(c => (object)null).ToList();
            foreach (var valor in valores)
                linha[Coluna(tabela, valor.Key)] = valor.Value;
            tabela.Rows.Add(linha);
            return new Resultado { Afetadas = 1 };
        }

        private Resultado Update()
        {
            string nome = Proximo().ToUpper();
            var tabela = Tabela(nome);
            Esperar("SET");
            var atribuicoes = new List<KeyValuePair<int, string>>();
            do
            {
                int coluna = Coluna(tabela, Proximo());
                Esperar("=");
                atribuicoes.Add(new KeyValuePair<int, string>(coluna, Proximo()));
            } while (Aceitar(","));
            Func<Linha, bool> filtro = Aceitar("WHERE") ? Ou() : r => true;
            Fim();

            var resultado = new Resultado();
            foreach (var linha in tabela.Rows)
            {
                var contexto = Contexto(Alias(nome), tabela, linha);
                if (filtro(contexto))
                {
                    foreach (var atribuicao in atribuicoes)
                        linha[atribuicao.Key] = Valor(contexto, atribuicao.Value);
                    resultado.Afetadas++;
                }
            }
            return resultado;
        }

        private Resultado Select()
        {
            var itens = new List<string[]>();
            do
            {
                string expressao = Proximo();
                if (Aceitar("("))
                {
                    expressao = expressao.ToUpper() + "(" + Proximo() + ")";
                    Esperar(")");
                }
                string alias = Aceitar("AS") || !PalavrasChave.Contains(Atual.ToUpper()) ? Proximo() : null;
                itens.Add(new[] { expressao, alias ?? expressao.Split('.').Last() });
            } while (Aceitar(","));

            Esperar("FROM");
            var linhas = Origem();
            if (Aceitar("INNER"))
            {
                Esperar("JOIN");
                var direita = Origem();
                Esperar("ON");
                var condicao = Ou();
                linhas = linhas.SelectMany(l => direita.Select(d => Unir(l, d))).Where(condicao).ToList();
            }
            if (Aceitar("WHERE"))
                linhas = linhas.Where(Ou()).ToList();
            if (Aceitar("ORDER"))
            {
                Esperar("BY");
                string coluna = Proximo();
                linhas.Sort((a, b) => Comparar(Valor(a, coluna), Valor(b, coluna)));
            }
            Fim();

            var resultado = new Resultado { Colunas = itens.Select(i => i[1]).ToList() };
            if (itens.Any(i => Regex.IsMatch(i[0], @"^(COUNT|MAX)\(")))
            {
                resultado.Linhas.Add(itens.Select(i => Agregar(i[0], linhas)).ToArray());
                return resultado;
            }
            foreach (var linha in linhas)
                resultado.Linhas.Add(itens.Select(i => Valor(linha, i[0])).ToArray());
            return resultado;
        }

        private object Agregar(string expressao, List<Linha> linhas)
        {
            if (expressao == "COUNT(*)")
                return (decimal)linhas.Count;
            var m = Regex.Match(expressao, @"^MAX\((.*)\)$");
            if (!m.Success)
                throw new Exception("ORA-00937: not a single-group group function");
            var valores = linhas.Select(l => Valor(l, m.Groups[1].Value)).Where(v => v != null).ToList();
            valores.Sort(Comparar);
            return valores.LastOrDefault();
        }

        private List<Linha> Origem()
        {
            string nome = Proximo().ToUpper();
            var tabela = Tabela(nome);
            string alias = PalavrasChave.Contains(Atual.ToUpper()) ? Alias(nome) : Proximo().ToUpper();
            return tabela.Rows.Select(r => Contexto(alias, tabela, r)).ToList();
        }

        private static string Alias(string nome)
        {
            return nome.Split('.').Last();
        }

        /// <summary>
        /// A row as seen by expressions: each column under its own name and under ALIAS.COLUMN.
        /// </summary>
        private static Linha Contexto(string alias, Tabela tabela, List<object> linha)
        {
            var contexto = new Linha(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < tabela.Columns.Count; i++)
            {
                contexto[tabela.Columns[i]] = linha[i];
                contexto[alias + "." + tabela.Columns[i]] = linha[i];
            }
            return contexto;
        }

        private static Linha Unir(Linha esquerda, Linha direita)
        {
            var linha = new Linha(esquerda, StringComparer.OrdinalIgnoreCase);
            foreach (var campo in direita.Where(c => !linha.ContainsKey(c.Key)))
                linha.Add(campo.Key, campo.Value);
            return linha;
        }

        private Func<Linha, bool> Ou()
        {
            var condicao = E();
            while (Aceitar("OR"))
            {
                var a = condicao;
                var b = E();
                condicao = r => a(r) || b(r);
            }
            return condicao;
        }

        private Func<Linha, bool> E()
        {
            var condicao = Termo();
            while (Aceitar("AND"))
            {
                var a = condicao;
                var b = Termo();
                condicao = r => a(r) && b(r);
            }
            return condicao;
        }

        private Func<Linha, bool> Termo()
        {
            if (Aceitar("("))
            {
                var condicao = Ou();
                Esperar(")");
                return condicao;
            }
            string esquerda = Proximo(), operador = Proximo().ToUpper(), direita = Proximo();
            return r =>
            {
                object a = Valor(r, esquerda), b = Valor(r, direita);
                // As in SQL, a comparison with NULL is never true.
                if (a == null || b == null)
                    return false;
                if (operador == "LIKE")
                    return Regex.IsMatch(Convert.ToString(a, CultureInfo.InvariantCulture),
                        "^" + Regex.Escape(Convert.ToString(b, CultureInfo.InvariantCulture)).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.Singleline);
                int c = Comparar(a, b);
                switch (operador)
                {
                    case "=": return c == 0;
                    case "<>":
                    case "!=": return c != 0;
                    default: throw new Exception("ORA-00920: invalid relational operator");
                }
            };
        }

        private static int Comparar(object a, object b)
        {
            if (a is DateTime && b is DateTime)
                return ((DateTime)a).CompareTo((DateTime)b);
            if (Numero(a) && Numero(b))
                return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
            return string.CompareOrdinal(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
        }

        private static bool Numero(object valor)
        {
            return valor is long || valor is int || valor is decimal || valor is double;
        }

        /// <summary>
        /// The value of one token: a 'literal', a :parameter, a whole number or a column of the row.
        /// </summary>
        private object Valor(Linha linha, string token)
        {
            object valor;
            if (token.StartsWith("'"))
                return token.Substring(1, token.Length - 2).Replace("''", "'");
            if (token.StartsWith(":"))
                return Parametro(token.Substring(1));
            if (char.IsDigit(token[0]))
                return long.Parse(token);
            if (linha != null && linha.TryGetValue(token, out valor))
                return valor;
            throw new Exception("ORA-00904: \"" + token.ToUpper() + "\": invalid identifier");
        }

        private object Parametro(string nome)
        {
            object valor;
            if (!parametros.TryGetValue(nome, out valor))
                throw new Exception("ORA-01008: not all variables bound");
            return valor;
        }

        private Tabela Tabela(string nome)
        {
            Tabela tabela;
            if (nome == "ALL_ALL_TABLES" || nome == "ALL_TAB_COLUMNS")
            {
                tabela = new Tabela { Columns = { "OWNER", "TABLE_NAME", "COLUMN_NAME" } };
                foreach (var t in Tables.Where(t => t.Key.Contains(".")))
                    foreach (var coluna in nome == "ALL_ALL_TABLES" ? new List<string> { null } : t.Value.Columns)
                        tabela.Rows.Add(t.Key.Split('.').Concat(new[] { coluna }).ToList<object>());
                return tabela;
            }
            if (!Tables.TryGetValue(nome, out tabela))
                throw new Exception("ORA-00942: table or view does not exist");
            return tabela;
        }

        private static int Coluna(Tabela tabela, string coluna)
        {
            int i = tabela.Columns.IndexOf(coluna.ToUpper());
            if (i < 0)
                throw new Exception("ORA-00904: \"" + coluna.ToUpper() + "\": invalid identifier");
            return i;
        }

        private string Campo(string nome, List<object> linha, string coluna)
        {
            return Convert.ToString(linha[Coluna(Tabela(nome), coluna)]);
        }

        private List<string> Lista()
        {
            Esperar("(");
            var itens = new List<string>();
            do
                itens.Add(Proximo());
            while (Aceitar(","));
            Esperar(")");
            return itens;
        }

        private string Atual
        {
            get { return pos < tokens.Count ? tokens[pos] : ""; }
        }

        private string Proximo()
        {
            if (pos >= tokens.Count)
                throw new Exception("ORA-00921: unexpected end of SQL command");
            return tokens[pos++];
        }

        private bool Aceitar(string token)
        {
            if (!Atual.Equals(token, StringComparison.OrdinalIgnoreCase))
                return false;
            pos++;
            return true;
        }

        private void Esperar(string token)
        {
            if (!Aceitar(token))
                throw new Exception("ORA-00933: SQL command not properly ended near '" + Atual + "'");
        }

        private void Fim()
        {
            if (pos < tokens.Count)
                throw new Exception("ORA-00933: SQL command not properly ended near '" + Atual + "'");
        }
    }
}
