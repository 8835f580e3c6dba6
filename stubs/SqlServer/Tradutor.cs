// Stand-in for SQL Server (not a real one): makes the T-SQL that the library sends runnable on
// SQLite, and plays the part of the database's WebTrataCamposNulls procedure.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    static class Tradutor
    {
        const RegexOptions Opcoes = RegexOptions.IgnoreCase;

        /// <summary>
        /// Splits a batch at each ';' and before each EXEC outside string literals.
        /// </summary>
        public static List<string> Instrucoes(string lote)
        {
            var lista = new List<string>();
            var atual = new StringBuilder();
            bool literal = false;
            for (int i = 0; i < lote.Length; i++)
            {
                if (lote[i] == '\'') literal = !literal;
                if (!literal && (lote[i] == ';' || Regex.IsMatch(lote.Substring(i, Math.Min(5, lote.Length - i)), @"^EXEC\b", Opcoes) && (i == 0 || !char.IsLetterOrDigit(lote[i - 1]))))
                {
                    if (atual.ToString().Trim().Length > 0) lista.Add(atual.ToString());
                    atual.Clear();
                    if (lote[i] == ';') continue;
                }
                atual.Append(lote[i]);
            }
            if (atual.ToString().Trim().Length > 0) lista.Add(atual.ToString());
            return lista;
        }

        /// <summary>
        /// The table named by "EXEC WebTrataCamposNulls 'table'", or null for any other statement.
        /// </summary>
        public static string Procedimento(string instrucao)
        {
            var m = Regex.Match(instrucao, @"^\s*EXEC\s+WebTrataCamposNulls\s+'(\w+)'", Opcoes);
            return m.Success ? m.Groups[1].Value : null;
        }

        public static string Traduz(string instrucao, Func<string, string> baseDados)
        {
            var sql = Concatenacoes(instrucao);
            sql = Regex.Replace(sql, @"\b(\w+)\.dbo\.", m => baseDados(m.Groups[1].Value) + ".", Opcoes);
            sql = Regex.Replace(sql, @"\(\s*max\s*\)", "", Opcoes);
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", Opcoes);
            sql = Regex.Replace(sql, @"\bdatepart\s*\(\s*year\s*,", "0+strftime('%Y',", Opcoes);
            sql = Regex.Replace(sql, @"\b(\w+)\s*=\s*COUNT\s*\(\s*\*\s*\)\s*OVER\s*\(\s*\)", "COUNT(*) OVER() AS $1", Opcoes);
            sql = Regex.Replace(sql, @"\bWITH\s*\(\s*UPDLOCK\s*,\s*HOLDLOCK\s*\)", "", Opcoes);
            var saida = Regex.Match(sql, @"\bOUTPUT\s+inserted\.(\w+)", Opcoes);
            if (saida.Success) sql = sql.Remove(saida.Index, saida.Length) + " RETURNING " + saida.Groups[1].Value;
            sql = Regex.Replace(sql, "'" + DataIso + "'", "'$1 $2'");
            sql = Regex.Replace(sql, @"\bOFFSET\s+(\d+)\s+ROWS\s+FETCH\s+NEXT\s+(\d+)\s+ROWS\s+ONLY", "LIMIT $2 OFFSET $1", Opcoes);
            // "select top n" becomes a LIMIT at the end of that select: the end of the text, or
            // the parenthesis that closes its subquery.
            for (Match m; (m = Regex.Match(sql, @"\bselect\s+top\s+(\d+)\s", Opcoes)).Success;)
            {
                int fim = m.Index + m.Length, nivel = 0;
                bool literal = false;
                for (; fim < sql.Length; fim++)
                {
                    if (sql[fim] == '\'') literal = !literal;
                    if (literal) continue;
                    if (sql[fim] == '(') nivel++;
                    if (sql[fim] == ')' && nivel-- == 0) break;
                }
                sql = sql.Substring(0, fim) + " LIMIT " + m.Groups[1].Value + " " + sql.Substring(fim);
                sql = sql.Remove(m.Index, m.Length).Insert(m.Index, "select ");
            }
            return sql;
        }

        // SQL Server reads the text 'yyyy-MM-ddTHH:mm:ss' as a datetime whatever the session
        // language; here dates are kept as 'yyyy-MM-dd HH:mm:ss' text.
        const string DataIso = @"(\d{4}-\d{2}-\d{2})T(\d{2}:\d{2}:\d{2})";

        public static object Valor(object valor) =>
            valor is string texto ? Regex.Replace(texto, "^" + DataIso + "$", "$1 $2") : valor;

        // A '+' next to a string literal joins strings: SQLite's ||.
        static string Concatenacoes(string sql)
        {
            var saida = new StringBuilder();
            bool literal = false;
            for (int i = 0; i < sql.Length; i++)
            {
                if (sql[i] == '\'') literal = !literal;
                if (!literal && sql[i] == '+' && (sql.Substring(0, i).TrimEnd().EndsWith("'") || sql.Substring(i + 1).TrimStart().StartsWith("'")))
                    saida.Append("||");
                else saida.Append(sql[i]);
            }
            return saida.ToString();
        }

        /// <summary>
        /// After a CREATE TABLE: SQL Server stores the strings 'True' and 'False' written to a
        /// bit column as 1 and 0, and refuses a date before 1753 written to a datetime column,
        /// so triggers do the same here.
        /// </summary>
        public static void DepoisDeCriar(SqliteConnection bd, string instrucao)
        {
            var m = Regex.Match(instrucao, @"^\s*CREATE\s+TABLE\s+(\w+)", Opcoes);
            if (!m.Success) return;
            string tabela = m.Groups[1].Value;
            foreach (var coluna in Colunas(bd, tabela))
                foreach (var evento in new[] { "INSERT", "UPDATE OF " + coluna.Key })
                    if (coluna.Value == "bit")
                        Executa(bd, string.Format("CREATE TRIGGER \"{0}_{1}_{2}\" AFTER {2} ON {0} WHEN typeof(NEW.{1})='text' BEGIN UPDATE {0} SET {1}=(lower(NEW.{1})='true') WHERE rowid=NEW.rowid; END", tabela, coluna.Key, evento));
                    else if (coluna.Value == "datetime")
                        Executa(bd, string.Format("CREATE TRIGGER \"{0}_{1}_{2}\" BEFORE {2} ON {0} WHEN typeof(NEW.{1})='text' AND NEW.{1}<'1753' BEGIN SELECT RAISE(ABORT, 'The conversion of a nvarchar data type to a datetime data type resulted in an out-of-range value.'); END", tabela, coluna.Key, evento));
        }

        /// <summary>
        /// WebTrataCamposNulls: the NULL text columns of the table become '' and the NULL number
        /// and bit columns 0.
        /// </summary>
        public static void TrataCamposNulls(SqliteConnection bd, string tabela)
        {
            foreach (var coluna in Colunas(bd, tabela))
            {
                string valor = coluna.Value.Contains("char") ? "''" : Regex.IsMatch(coluna.Value, "int|money|float|bit") ? "0" : null;
                if (valor != null) Executa(bd, string.Format("UPDATE {0} SET {1}={2} WHERE {1} IS NULL", tabela, coluna.Key, valor));
            }
        }

        static List<KeyValuePair<string, string>> Colunas(SqliteConnection bd, string tabela)
        {
            var colunas = new List<KeyValuePair<string, string>>();
            using (var cmd = new SqliteCommand("PRAGMA table_info(" + tabela + ")", bd))
            using (var leitor = cmd.ExecuteReader())
                while (leitor.Read()) colunas.Add(new KeyValuePair<string, string>(leitor.GetString(1), leitor.GetString(2).ToLowerInvariant()));
            return colunas;
        }

        static void Executa(SqliteConnection bd, string sql)
        {
            using (var cmd = new SqliteCommand(sql, bd)) cmd.ExecuteNonQuery();
        }
    }
}
