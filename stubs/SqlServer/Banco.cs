// Stand-in for SQL Server, for this machine only (see Servidor.cs): each statement, translated from the
// T-SQL that the library uses, runs on SQLite.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Daldeno.Stubs.SqlServer
{
    /// <summary>
    /// O resultado de um comando: colunas e linhas, ou as linhas alteradas
    /// </summary>
    public class Resultado
    {
        public List<Coluna> colunas;
        public List<object[]> linhas = new List<object[]>();
        public int alteradas = -1;
    }

    /// <summary>
    /// Procedimento guardado de CREATE PROCEDURE: os nomes dos parâmetros e o SELECT
    /// </summary>
    public class Procedimento
    {
        public List<string> parametros = new List<string>();
        public string corpo;
    }

    /// <summary>
    /// Os bancos (um arquivo SQLite cada, numa pasta nova) e os procedimentos de cada um
    /// </summary>
    public class Bancos
    {
        public string pasta;
        public List<string> nomes = new List<string>();
        public ConcurrentDictionary<string, Procedimento> procedimentos = new ConcurrentDictionary<string, Procedimento>();

        public string Arquivo(string nome)
        {
            return Path.Combine(pasta, nome + ".db");
        }
    }

    /// <summary>
    /// Uma sessão: a sua conexão SQLite, com o próprio banco como main e os outros anexados
    /// </summary>
    public class SessaoSql
    {
        private const RegexOptions opcoes = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private Bancos bancos;
        private SqliteConnection conexao;
        public string banco;

        public SessaoSql(Bancos bancos, string banco)
        {
            this.bancos = bancos;
            Usa(banco);
        }

        public void Usa(string banco)
        {
            banco = banco.ToLowerInvariant();
            if (!bancos.nomes.Contains(banco))
                throw new Exception("Banco '" + banco + "' não existe");
            this.banco = banco;
            conexao = new SqliteConnection("Data Source=" + bancos.Arquivo(banco) + ";Pooling=False");
            conexao.Open();
            // Texto compara como no collation padrão do SQL Server: sem caixa e sem espaços à direita
            conexao.CreateCollation("SQLSRV", (a, b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase));
            foreach (string outro in bancos.nomes)
            {
                if (outro == banco)
                    continue;
                using (SqliteCommand cmd = conexao.CreateCommand())
                {
                    cmd.CommandText = "ATTACH DATABASE @arquivo AS [" + outro + "]";
                    cmd.Parameters.AddWithValue("@arquivo", bancos.Arquivo(outro));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Fecha()
        {
            if (conexao != null)
                conexao.Dispose();
        }

        /// <summary>
        /// Executa um script de instalação: lotes separados por linhas GO
        /// </summary>
        public void ExecutaScript(string script)
        {
            script = Regex.Replace(script, @"^\s*--.*$", "", RegexOptions.Multiline);
            foreach (string lote in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                ExecutaLote(lote, new Dictionary<string, object>());
        }

        /// <summary>
        /// Executa um lote: CREATE PROCEDURE (sozinho no lote) ou comandos separados por ';'
        /// </summary>
        public List<Resultado> ExecutaLote(string lote, Dictionary<string, object> parametros)
        {
            List<Resultado> resultados = new List<Resultado>();
            Match proc = Regex.Match(lote, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\bAS\b(.*)$", opcoes);
            if (proc.Success)
            {
                Procedimento p = new Procedimento();
                foreach (Match m in Regex.Matches(proc.Groups[2].Value, @"@\w+"))
                    p.parametros.Add(m.Value);
                p.corpo = proc.Groups[3].Value;
                // Only the parameter names are kept, so declared defaults are dropped, and the
                // procedure lives in memory rather than in the database file as it would in SQL
                // Server.
                bancos.procedimentos[banco + "." + proc.Groups[1].Value.ToLowerInvariant()] = p;
                resultados.Add(new Resultado());
                return resultados;
            }
            foreach (string comando in Divide(lote))
                resultados.Add(Executa(comando, parametros));
            return resultados;
        }

        /// <summary>
        /// Executa um procedimento guardado pelo nome, com os parâmetros da chamada (os que faltam são null)
        /// </summary>
        public List<Resultado> ExecutaProcedimento(string nome, Dictionary<string, object> parametros)
        {
            Procedimento p;
            if (!bancos.procedimentos.TryGetValue(banco + "." + nome.ToLowerInvariant(), out p))
                throw new Exception("Could not find stored procedure '" + nome + "'.");
            // A parameter the call leaves out becomes NULL here, whereas SQL Server uses its
            // declared default or raises an error when it has none.
            Dictionary<string, object> valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string parametro in p.parametros)
                valores[parametro] = null;
            foreach (KeyValuePair<string, object> par in parametros)
                valores[par.Key.StartsWith("@") ? par.Key : "@" + par.Key] = par.Value;
            return ExecutaLote(p.corpo, valores);
        }

        public void Transacao(string comando)
        {
            using (SqliteCommand cmd = conexao.CreateCommand())
            {
                cmd.CommandText = comando;
                cmd.ExecuteNonQuery();
            }
        }

        private Resultado Executa(string comando, Dictionary<string, object> parametros)
        {
            // SET (opções da sessão que o FreeTDS envia) é aceito e ignorado
            if (Regex.IsMatch(comando, @"^SET\s", opcoes))
                return new Resultado();

            string sql = Traduz(comando, parametros);
            if (Regex.IsMatch(comando, @"^CREATE\s+TABLE", opcoes))
            {
                // The precision is discarded and the marker type gets SQLite's REAL affinity, so a
                // value too large for decimal(p,s) is stored here where SQL Server would raise an
                // arithmetic overflow.
                sql = Regex.Replace(sql, @"\b(?:decimal|numeric)\s*\(\s*\d+\s*,\s*(\d+)\s*\)", "DECIMALREAL_$1", opcoes);
                // SQLite does not enforce the declared length, so text longer than the column is
                // stored whole, where SQL Server rejects it as truncated.
                sql = Regex.Replace(sql, @"\bn?(?:var)?char\s*\(\s*\d+\s*\)", "$0 COLLATE SQLSRV", opcoes);
                sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", opcoes);
            }

            using (SqliteCommand cmd = conexao.CreateCommand())
            {
                cmd.CommandText = sql;
                foreach (KeyValuePair<string, object> par in parametros)
                {
                    if (sql.Contains(par.Key))
                        cmd.Parameters.AddWithValue(par.Key, Valor(par.Value));
                }
                Resultado r = new Resultado();
                using (SqliteDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.FieldCount == 0)
                    {
                        r.alteradas = dr.RecordsAffected;
                        return r;
                    }
                    string[] declarados = new string[dr.FieldCount];
                    for (int i = 0; i < dr.FieldCount; i++)
                        declarados[i] = Declarado(dr, i);
                    while (dr.Read())
                    {
                        object[] linha = new object[dr.FieldCount];
                        dr.GetValues(linha);
                        r.linhas.Add(linha);
                    }
                    r.colunas = new List<Coluna>();
                    for (int i = 0; i < dr.FieldCount; i++)
                        r.colunas.Add(Tipifica(dr.GetName(i), declarados[i], r.linhas, i));
                }
                return r;
            }
        }

        private static string Declarado(SqliteDataReader dr, int i)
        {
            try
            {
                return dr.GetDataTypeName(i).ToUpperInvariant();
            }
            catch (InvalidOperationException)
            {
                return "";
            }
        }

        private static object Valor(object v)
        {
            if (v == null)
                return DBNull.Value;
            if (v is DateTime)
                return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // Stored as double, so values lose the exact precision that SQL Server's decimal type
            // keeps.
            if (v is decimal)
                return (double)(decimal)v;
            if (v is bool)
                return (bool)v ? 1 : 0;
            return v;
        }

        /// <summary>
        /// O tipo da coluna: do tipo declarado, senão dos valores
        /// </summary>
        private static Coluna Tipifica(string nome, string declarado, List<object[]> linhas, int i)
        {
            Coluna c = new Coluna();
            // Uma expressão sem alias não tem nome no SQL Server
            c.nome = Regex.IsMatch(nome, @"^[\p{L}_][\p{L}\p{N}_ \-]*$") ? nome : "";
            bool inteiro = false, real = false, data = false, texto = false, longo = false, grande = false;
            foreach (object[] linha in linhas)
            {
                object v = linha[i];
                if (v is long)
                {
                    inteiro = true;
                    grande |= (long)v > int.MaxValue || (long)v < int.MinValue;
                }
                else if (v is double)
                    real = true;
                else if (v is string)
                {
                    string s = (string)v;
                    longo |= s.Length > 4000;
                    if (Regex.IsMatch(s, @"^\d{4}-\d{2}-\d{2}( \d{2}:\d{2}:\d{2}(\.\d+)?)?$"))
                        data = true;
                    else if (s != "")
                        texto = true;
                }
            }

            if (declarado.StartsWith("DECIMALREAL_") && !texto && !data)
            {
                c.tipo = Coluna.DECIMALN;
                c.escala = Convert.ToByte(declarado.Substring(12));
            }
            else if ((declarado == "INT" || declarado == "INTEGER") && !texto && !data && !real)
                c.tipo = Coluna.INTN;
            else if (declarado == "BIT" && !texto && !data && !real)
                c.tipo = Coluna.BITN;
            else if (declarado == "REAL" && !texto && !data)
                c.tipo = Coluna.FLTN;
            else if ((declarado == "DATETIME" || declarado == "DATE") && !real && !inteiro)
                c.tipo = Coluna.DATETIMN;
            else if (declarado.Contains("CHAR") || texto || (data && (inteiro || real)))
                c.tipo = Coluna.NVARCHAR;
            else if (data)
                c.tipo = Coluna.DATETIMN;
            else if (real)
                c.tipo = Coluna.FLTN;
            else if (inteiro)
                c.tipo = Coluna.INTN;

            if (c.tipo == Coluna.INTN)
                c.tamanho = grande ? 8 : 4;
            if (c.tipo == Coluna.NVARCHAR && longo)
                c.tamanho = 0xFFFF;
            return c;
        }

        /// <summary>
        /// Divide um lote em comandos nos ';' fora de textos, colchetes e parênteses
        /// </summary>
        private static List<string> Divide(string lote)
        {
            List<string> comandos = new List<string>();
            int profundidade = 0, inicio = 0;
            char fecha = '\0';
            for (int i = 0; i <= lote.Length; i++)
            {
                char c = i < lote.Length ? lote[i] : ';';
                if (fecha != '\0')
                {
                    if (c == fecha)
                        fecha = '\0';
                }
                else if (c == '\'' || c == '[')
                    fecha = c == '[' ? ']' : '\'';
                else if (c == '(')
                    profundidade++;
                else if (c == ')')
                    profundidade--;
                else if (c == ';' && profundidade == 0)
                {
                    string comando = lote.Substring(inicio, Math.Min(i, lote.Length) - inicio).Trim();
                    if (comando != "")
                        comandos.Add(comando);
                    inicio = i + 1;
                }
            }
            return comandos;
        }

        /// <summary>
        /// Traduz o T-SQL que a biblioteca usa para SQLite; os textos entre aspas ficam como estão
        /// </summary>
        private string Traduz(string sql, Dictionary<string, object> parametros)
        {
            List<string> literais = new List<string>();
            string t = Regex.Replace(sql, "'(?:[^']|'')*'", m => { literais.Add(m.Value); return "\u0001" + (literais.Count - 1) + "\u0002"; });

            // nomes de três partes: o próprio banco é main, os outros estão anexados com o seu nome
            t = Regex.Replace(t, @"(?<![\w\].])\[?(" + string.Join("|", bancos.nomes) + @")\]?\s*\.\s*(?:\[?dbo\]?\s*\.\s*)?",
                m => (m.Groups[1].Value.ToLowerInvariant() == banco ? "main" : m.Groups[1].Value.ToLowerInvariant()) + ".", opcoes);
            t = Regex.Replace(t, @"(?<![\w\].])\[?dbo\]?\s*\.", "", opcoes);
            t = Regex.Replace(t, @"\bISNULL\s*\(", "IFNULL(", opcoes);
            t = Regex.Replace(t, @"\bGETDATE\s*\(\s*\)\s*-\s*(\d+)", "datetime('now','localtime','-$1 day')", opcoes);
            t = Regex.Replace(t, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", opcoes);
            t = Funcao(t, "CONVERT", ConverteTipo);
            t = Funcao(t, "YEAR", a => "CAST(strftime('%Y'," + a[0] + ") AS INTEGER)");
            t = Funcao(t, "MONTH", a => "CAST(strftime('%m'," + a[0] + ") AS INTEGER)");
            t = Top(t);
            // '+' junto de um texto entre aspas concatena
            t = Regex.Replace(t, "\\+\\s*(?=\u0001)", "|| ");
            t = Regex.Replace(t, "(?<=\u0002)\\s*\\+", " ||");
            // o nome do parâmetro como o chamador o deu (o SQL Server não distingue caixa)
            t = Regex.Replace(t, @"@\w+", m =>
            {
                foreach (string nome in parametros.Keys)
                    if (string.Equals(nome, m.Value, StringComparison.OrdinalIgnoreCase))
                        return nome;
                return m.Value;
            });

            return Regex.Replace(t, "\u0001(\\d+)\u0002", m =>
            {
                // 'yyyyMMdd' é uma data para o SQL Server: guardada na forma das outras datas
                string literal = literais[int.Parse(m.Groups[1].Value)];
                DateTime d;
                // Every eight-digit literal that reads as a date is rewritten, even where it is
                // used as text, whereas SQL Server leaves it as text unless it is compared with or
                // converted to a date.
                if (Regex.IsMatch(literal, @"^'\d{8}'$") && DateTime.TryParseExact(literal.Substring(1, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d) && d.Year >= 1753)
                    return "'" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
                return literal;
            });
        }

        /// <summary>
        /// The optional style argument is ignored, so CONVERT(varchar, d, 103) gives yyyy-MM-dd
        /// HH:mm:ss text here, not the dd/mm/yyyy that style 103 gives in SQL Server.
        /// </summary>
        private static string ConverteTipo(List<string> a)
        {
            string tipo = a[0].Trim().ToLowerInvariant();
            Match dec = Regex.Match(tipo, @"^(?:decimal|numeric)\s*\(\s*\d+\s*,\s*(\d+)\s*\)$");
            if (dec.Success)
                return "ROUND(CAST(" + a[1] + " AS REAL), " + dec.Groups[1].Value + ")";
            if (tipo == "date")
                return "strftime('%Y-%m-%d 00:00:00'," + a[1] + ")";
            if (tipo == "time")
                return "time(" + a[1] + ")";
            return "CAST(" + a[1] + " AS TEXT)";
        }

        /// <summary>
        /// Troca cada chamada nome(...) pelo texto que troca dá aos seus argumentos, das últimas às primeiras
        /// </summary>
        private static string Funcao(string t, string nome, Func<List<string>, string> troca)
        {
            MatchCollection chamadas = Regex.Matches(t, @"\b" + nome + @"\s*\(", opcoes);
            for (int k = chamadas.Count - 1; k >= 0; k--)
            {
                Match m = chamadas[k];
                List<string> argumentos = new List<string>();
                int inicio = m.Index + m.Length, profundidade = 0, fim;
                for (fim = inicio; fim < t.Length; fim++)
                {
                    if (t[fim] == '(')
                        profundidade++;
                    else if (t[fim] == ')' && profundidade-- == 0)
                        break;
                    else if (t[fim] == ',' && profundidade == 0)
                    {
                        argumentos.Add(t.Substring(inicio, fim - inicio));
                        inicio = fim + 1;
                    }
                }
                argumentos.Add(t.Substring(inicio, fim - inicio));
                t = t.Substring(0, m.Index) + troca(argumentos) + t.Substring(Math.Min(fim + 1, t.Length));
            }
            return t;
        }

        /// <summary>
        /// TOP n vira LIMIT n no fim do seu SELECT (o parêntese que o fecha, ou o fim do comando)
        /// </summary>
        private static string Top(string t)
        {
            // Only TOP followed by digits is rewritten; the TOP (n) form, which SQL Server also
            // accepts, passes through unchanged.
            MatchCollection tops = Regex.Matches(t, @"\bTOP\s+(\d+)\s", opcoes);
            for (int k = tops.Count - 1; k >= 0; k--)
            {
                Match m = tops[k];
                int profundidade = 0, fim;
                for (fim = m.Index + m.Length; fim < t.Length; fim++)
                {
                    if (t[fim] == '(')
                        profundidade++;
                    else if (t[fim] == ')' && profundidade-- == 0)
                        break;
                }
                t = t.Substring(0, m.Index) + t.Substring(m.Index + m.Length, fim - m.Index - m.Length) + " LIMIT " + m.Groups[1].Value + " " + t.Substring(fim);
            }
            return t;
        }
    }
}
