/*
 * Runs SQL against SQL Server through ADO.NET. Each call creates its own SqlConnection from
 * bdConn, opens it, runs one query, reader or non-query, and disposes it. ParametrosSql turns
 * values into strings that are bound as SqlParameter values. QueryBuilder rewrites @name
 * placeholders in a query into AND filter clauses and collects the matching parameters, so its
 * query and list go together to the parameterised overloads. When the Global_GuardaQueryExecutadas
 * setting in the XML configuration file is true, and the QuerysExecutadas folder exists with fewer
 * than 1000 files, the GetRegistos and SetExecuta overloads first write the SQL text to a
 * timestamped .sql file.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;
using Dal.ZensazoOnline.Data.Configuracoes.Classes;

namespace Dal
{
    public class Connection : IConnection
    {
        /// <summary>
        /// Connection string for every SqlConnection this instance creates. The constructor sets it
        /// once.
        /// </summary>
        private string bdConn;
        /// <summary>
        /// Cap on the log folder: once it holds 1000 or more files, no further query files are
        /// written.
        /// </summary>
        private const int MAX_FICHEIROS_QUERYS_GRAVADAS = 1000;
        /// <summary>
        /// Physical path of the XML file read for the Global_GuardaQueryExecutadas flag. It is
        /// empty when no HTTP request context is current.
        /// </summary>
        private readonly string ficheiroConfiguracoes = (HttpContext.Current == null ? "" : HttpContext.Current.Server.MapPath("~/Configuracoes/Online/Configuracoes.xml"));
        public Connection(string bdconn)
        {
            this.bdConn = bdconn;
        }
        #region -> METODOS
        /// <summary>
        /// Name/value pair whose value is always held as a string. The methods below bind it with
        /// new SqlParameter(name, string), so each value reaches SQL Server as text.
        /// </summary>
        public class ParametrosSql
        {
            public string Parametro { get; set; }
            public string Valor { get; set; }
            public ParametrosSql()
            {
                this.Parametro = "";
                this.Valor = "";
            }
            public ParametrosSql(string parametro, string valor)
            {
                this.Parametro = parametro;
                // A null value is stored as an empty string.
                this.Valor = valor ?? "";
            }
            /// <summary>
            /// Converts obj to a string chosen by its runtime type name. Booleans become "1" or
            /// "0", floating and decimal values have commas turned into points, integers keep
            /// ToString, and any unlisted type gives an empty value. obj must not be null, since
            /// GetType is called on it.
            /// </summary>
            public ParametrosSql(string parametro, object obj) 
            {
                this.Parametro = parametro;
                string valor = "";
                switch (obj.GetType().Name)
                {
                    case "String":
                        valor = obj.ToString();
                        break;
                    case "Boolean":
                        valor = (obj.ToString().ToLower() == "true" ? "1" : "0");
                        break;
                    case "Double":
                    case "Single":
                    case "Decimal":
                        // ToString follows the current culture, so in a culture with a comma
                        // decimal separator 1234,5 becomes "1234.5" here.
                        valor = obj.ToString().Replace(",", ".");
                        break;
                    case "UInt16":
                    case "UInt32":
                    case "UInt64":
                    case "UShort":
                    case "Int16":
                    case "Int32":
                    case "Int64":
                    case "Short":
                    case "ULong":
                    case "SByte":
                    case "Byte":
                    case "Long":
                        valor = obj.ToString();
                        break;
                    case "DateTime":
                        // Uses the ISO 8601 format so the server reads the date the same way
                        // whatever the web server culture and the session language are. For
                        // example, 3 Feb 2024 14:05 becomes "2024-02-03T14:05:00".
                        valor = DateTime.Parse(obj.ToString()).ToString("yyyy-MM-ddTHH:mm:ss");
                        break;
                    default:
                        // Types not listed, such as Guid or Char, give an empty string.
                        valor = "";
                        break;
                }
                this.Valor = valor;
            }
        }
        public List<Connection.ParametrosSql> QueryBuilder(string tabela, List<(string parametro, object valor)> parametros, ref string query)
        {
            var p = new List<Connection.ParametrosSql>();
            string op, _valor, _param;
            foreach (var par in parametros)
            {
                _valor = string.Empty;
                // Only the part before the first '|' is the column and the placeholder, so
                // "Nome|CONTIDA" targets Nome. The LISTA, CONTIDA and MAIOR checks below search
                // the whole name.
                _param = par.parametro.Split('|')[0];
                // A null value removes the placeholder, so that filter is left out.
                if (par.valor == null) query = query.Replace("@" + _param, string.Empty);
                else
                {
                    switch (Type.GetTypeCode(par.valor.GetType()))
                    {
                        case TypeCode.String:
                            if (!string.IsNullOrEmpty(par.valor.ToString()))
                            {
                                // LISTA writes the values inline instead of as a parameter: "a;b"
                                // becomes " AND T.col IN ('a','b') " with single quotes doubled.
                                // Nothing is added to the returned list, and continue skips the
                                // rest of the loop body.
                                if (par.parametro.Contains("LISTA"))
                                {
                                    _valor = " AND " + tabela + "." + _param + " IN (";
                                    foreach (string _item in par.valor.ToString().Split(';'))
                                    {
                                        _valor += "'" + _item.Replace("'", "''") + "',";
                                    }
                                    // Drops the trailing comma before closing the bracket.
                                    _valor = _valor.Substring(0, _valor.Length - 1) + ") ";
                                    query = query.Replace("@" + _param, _valor);
                                    continue;
                                }
                                // CONTIDA builds "LIKE '%' +@col+'%'", which the server
                                // concatenates around the parameter value for a substring match.
                                // Any other string gives an equality test.
                                if (par.parametro.Contains("CONTIDA")) op = " LIKE '%' +@" + _param + "+'%'";
                                else op = " = @" + _param;
                                _valor = " AND " + tabela + "." + _param + " " + op;
                                query = query.Replace("@" + _param, _valor);
                                // The parameter takes the same name as the placeholder that the
                                // inserted clause still contains.
                                p.Add(new Connection.ParametrosSql("@" + _param, par.valor));
                            }
                            else query = query.Replace("@" + _param, string.Empty);
                            break;
                        case TypeCode.Boolean:
                        case TypeCode.Single:
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                        case TypeCode.UInt16:
                        case TypeCode.UInt32:
                        case TypeCode.UInt64:
                        case TypeCode.Int16:
                        case TypeCode.Int32:
                        case TypeCode.Int64:
                            // Numbers and booleans filter only when greater than zero. 0,
                            // negatives and false remove the clause, while true converts to 1 and
                            // is kept. A double outside decimal's range makes Convert.ToDecimal
                            // throw OverflowException.
                            if (Convert.ToDecimal(par.valor) > 0.00M)
                            {
                                _valor = " AND " + tabela + "." + _param + " = @" + _param;
                                query = query.Replace("@" + _param, _valor);
                                p.Add(new Connection.ParametrosSql("@" + _param, par.valor));
                            }
                            else query = query.Replace("@" + _param, string.Empty);
                            break;
                        case TypeCode.DateTime:
                            // DateTime.MinValue counts as unset and removes the filter. The value
                            // is parsed back from its current-culture ToString text.
                            if (DateTime.Parse(par.valor.ToString()) == DateTime.MinValue) query = query.Replace("@" + _param, string.Empty);
                            else
                            {
                                // MAIOR anywhere in the name gives a lower bound (>=), and any
                                // other date gives an upper bound (<=). For example, "Data|MAIOR"
                                // with a set date gives " AND T.Data >= @Data ".
                                op = (par.parametro.Contains("MAIOR") ? ">=" : "<=");
                                _valor = " AND " + tabela + "." + _param + " " + op + " @" + _param + " ";
                                query = query.Replace("@" + _param, _valor);
                                p.Add(new Connection.ParametrosSql("@" + _param, par.valor));
                            }
                            break;
                        // Byte, SByte, Char and every other unlisted type code remove the
                        // placeholder.
                        default: query = query.Replace("@" + _param, string.Empty); break;
                    }
                }
            }
            return p;
        }
        /// <summary>
        /// Creates a new, unopened SqlConnection. If the constructor throws, for example on a
        /// malformed connection string, null is returned.
        /// </summary>
        private SqlConnection DbBaseDadosZensazo()
        {
            try
            {
                return new SqlConnection(bdConn);
            }
            catch
            {
                return null;
            }
        }
        #region ExecutaSql
        /// <summary>
        /// Runs an unparameterised query and fills a new DataSet with one DataTable per result set.
        /// Of all the logging methods, only this one skips reading the configuration file when
        /// ficheiroConfiguracoes is empty.
        /// </summary>
        public DataSet GetRegistos(string strsql)
        {
            string retornoDados = string.IsNullOrEmpty(ficheiroConfiguracoes) ? "" : new Configuracoes_Dal().DevolveRegistoUnico(ficheiroConfiguracoes, "Global_GuardaQueryExecutadas").Valor;
            // Logging is on only when the setting parses as true. bool.Parse accepts "true" in any
            // case and throws FormatException on other non-empty text such as "1".
            bool bGravaQuery = (!string.IsNullOrEmpty(retornoDados) && bool.Parse(retornoDados));
            string pathFicheiros = (HttpContext.Current == null ? "" : HttpContext.Current.Server.MapPath("~/QuerysExecutadas/"));

            // A missing folder skips the logging.
            if (bGravaQuery && new DirectoryInfo(pathFicheiros).Exists && new DirectoryInfo(pathFicheiros).GetFiles().Length < MAX_FICHEIROS_QUERYS_GRAVADAS)
            {
                try
                {
                    // The milliseconds in the name keep apart files written within the same
                    // second. The GET suffix marks reads, and SetExecuta uses SET.
                    string pNomeFicheiro = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff_GET") + ".sql";
                    if (new DirectoryInfo(pathFicheiros).Exists)
                    {
                        // File.Create makes or truncates the file. Close releases its handle
                        // before the StreamWriter reopens it in append mode.
                        File.Create(pathFicheiros + pNomeFicheiro).Close();
                        using (StreamWriter writer = new StreamWriter(pathFicheiros + pNomeFicheiro, true))
                        {
                            writer.WriteLine(strsql);
                        }
                    }
                }
                catch (Exception ex) { }
            }

            // The using blocks dispose the adapter and the connection after Fill, including when
            // Fill throws.
            using (var conn = DbBaseDadosZensazo())
            using (var da = new SqlDataAdapter(strsql, conn))
            {
                conn.Open();
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
        }
        /// <summary>
        /// Parameterised form of the previous overload. Each ParametrosSql is bound on the
        /// adapter's SelectCommand, and a null list runs the query with no parameters. When logging
        /// is on, a "Parametro:name;Valor:value;" line is appended for each parameter after the SQL
        /// text.
        /// </summary>
        public DataSet GetRegistos(string strsql, List<Connection.ParametrosSql> p)
        {
            string retornoDados = new Configuracoes_Dal().DevolveRegistoUnico(ficheiroConfiguracoes, "Global_GuardaQueryExecutadas").Valor;
            bool bGravaQuery = (!string.IsNullOrEmpty(retornoDados) && bool.Parse(retornoDados));
            string pathFicheiros = (HttpContext.Current == null ? "" : HttpContext.Current.Server.MapPath("~/QuerysExecutadas/"));

            bGravaQuery = (bGravaQuery && new DirectoryInfo(pathFicheiros).Exists && new DirectoryInfo(pathFicheiros).GetFiles().Length < MAX_FICHEIROS_QUERYS_GRAVADAS);
            string pNomeFicheiro = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff_GET") + ".sql";
            // Starts with a newline, and each parameter adds another, so blank lines separate the
            // parameter block from the SQL in the log file.
            string strSqlQuery = "\n";
            if (bGravaQuery)
            {
                try
                {
                    if (new DirectoryInfo(pathFicheiros).Exists)
                    {
                        File.Create(pathFicheiros + pNomeFicheiro).Close();
                        using (StreamWriter writer = new StreamWriter(pathFicheiros + pNomeFicheiro, true))
                        {
                            writer.WriteLine(strsql);
                        }
                    }
                }
                catch (Exception ex) { }
            }


            using (var conn = DbBaseDadosZensazo())
            using (var da = new SqlDataAdapter(strsql, conn))
            {
                if (p != null)
                {
                    foreach (Connection.ParametrosSql par in p)
                    {
                        da.SelectCommand.Parameters.Add(new SqlParameter(par.Parametro, par.Valor));
                        strSqlQuery += "\nParametro:" + par.Parametro + ";Valor:" + par.Valor + ";";
                    }
                }
                // Written after the loop, so the file holds the SQL first and then all the
                // parameters.
                if (bGravaQuery) using (StreamWriter writer = new StreamWriter(pathFicheiros + pNomeFicheiro, true)) { writer.WriteLine(strSqlQuery); }
                conn.Open();
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
        }
        /// <summary>
        /// Returns the first column of the first row through Convert.ToString. No rows gives
        /// string.Empty, and a NULL cell converts to an empty string as well, so the two cases look
        /// the same. No query file is written.
        /// </summary>
        public string GetValor(string strsql)
        {
            using (var conn = DbBaseDadosZensazo())
            {
                using (var cmd = new SqlCommand(strsql, conn))
                {
                    conn.Open();
                    using (var dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();
                            return Convert.ToString(dr.GetValue(0));
                        }
                        else return string.Empty;
                    }
                }
            }
        }
        /// <summary>
        /// Same as the previous GetValor, with each ParametrosSql bound on the command. A null list
        /// runs it with no parameters.
        /// </summary>
        public string GetValor(string strsql, List<Connection.ParametrosSql> p)
        {
            using (var conn = DbBaseDadosZensazo())
            {
                using (var cmd = new SqlCommand(strsql, conn))
                {
                    if (p != null)
                    {
                        foreach (Connection.ParametrosSql par in p)
                        {
                            cmd.Parameters.Add(new SqlParameter(par.Parametro, par.Valor));
                        }
                    }
                    conn.Open();
                    using (var dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();
                            return Convert.ToString(dr.GetValue(0));
                        }
                        else return string.Empty;
                    }
                }
            }
        }
        /// <summary>
        /// True when the query's first result set has at least one row. The rows themselves are not
        /// read.
        /// </summary>
        public bool GetTemRegistos(string strsql)
        {
            using (var conn = DbBaseDadosZensazo())
            using (var cmd = new SqlCommand(strsql, conn))
            {
                conn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    return dr.HasRows;
                }
            }
        }
        /// <summary>
        /// p is iterated without a null check, so pass an empty list when there are no parameters.
        /// </summary>
        public bool GetTemRegistos(string strsql, List<Connection.ParametrosSql> p)
        {
            using (SqlConnection conn = DbBaseDadosZensazo())
            {
                using (SqlCommand cmd = new SqlCommand(strsql, conn))
                {
                    foreach (Connection.ParametrosSql par in p)
                    {
                        cmd.Parameters.Add(new SqlParameter(par.Parametro, par.Valor));
                    }
                    conn.Open();
                    using (var dr = cmd.ExecuteReader())
                    {
                        return dr.HasRows;
                    }
                }
            }
        }
        /// <summary>
        /// Runs a statement with ExecuteNonQuery and discards the affected-row count. The log
        /// folder path is read from HttpContext.Current without a null test, so this overload needs
        /// a current request.
        /// </summary>
        public void SetExecuta(string strsql)
        {
            string retornoDados = new Configuracoes_Dal().DevolveRegistoUnico(ficheiroConfiguracoes, "Global_GuardaQueryExecutadas").Valor;
            bool bGravaQuery = (!string.IsNullOrEmpty(retornoDados) && bool.Parse(retornoDados));
            string pathFicheiros = HttpContext.Current.Server.MapPath("~/QuerysExecutadas/");

            if (bGravaQuery && new DirectoryInfo(pathFicheiros).Exists && new DirectoryInfo(pathFicheiros).GetFiles().Length < MAX_FICHEIROS_QUERYS_GRAVADAS)
            {
                try
                {
                    string pNomeFicheiro = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff_SET") + ".sql";
                    if (new DirectoryInfo(pathFicheiros).Exists)
                    {
                        File.Create(pathFicheiros + pNomeFicheiro).Close();
                        using (StreamWriter writer = new StreamWriter(pathFicheiros + pNomeFicheiro, true))
                        {
                            writer.WriteLine(strsql);
                        }
                    }
                }
                catch (Exception ex) { }
            }

            using (SqlConnection conn = DbBaseDadosZensazo())
            {
                using (SqlCommand cmd = new SqlCommand(strsql, conn))
                {
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
        }
        /// <summary>
        /// Runs a statement with ExecuteScalar and returns the first column of the first row as an
        /// int. The result is 0 when there is no row, the value is NULL, or its text does not parse
        /// as Int32. For example, a statement ending in a SELECT that yields 42 returns 42.
        /// </summary>
        public int SetExecuta(string strsql, List<Connection.ParametrosSql> p)
        {
            string retornoDados = new Configuracoes_Dal().DevolveRegistoUnico(ficheiroConfiguracoes, "Global_GuardaQueryExecutadas").Valor;
            bool bGravaQuery = (!string.IsNullOrEmpty(retornoDados) && bool.Parse(retornoDados));
            string pathFicheiros = (HttpContext.Current == null ? "" : HttpContext.Current.Server.MapPath("~/QuerysExecutadas/"));
            
            bGravaQuery = (bGravaQuery && new DirectoryInfo(pathFicheiros).Exists && new DirectoryInfo(pathFicheiros).GetFiles().Length < MAX_FICHEIROS_QUERYS_GRAVADAS);
            string pNomeFicheiro = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff_SET") + ".sql";

            if (bGravaQuery)
            {
                try
                {
                    if (new DirectoryInfo(pathFicheiros).Exists)
                    {
                        File.Create(pathFicheiros + pNomeFicheiro).Close();
                        using (StreamWriter writer = new StreamWriter(pathFicheiros + pNomeFicheiro, true))
                        {
                            writer.WriteLine(strsql);
                        }
                    }
                }
                catch (Exception ex) { }
            }

            using (SqlConnection conn = DbBaseDadosZensazo())
            {
                using (SqlCommand cmd = new SqlCommand(strsql, conn))
                {
                    foreach (Connection.ParametrosSql par in p)
                    {
                        cmd.Parameters.Add(new SqlParameter(par.Parametro, par.Valor));
                        // With logging on, each parameter rewrites the log file in place. On every
                        // line containing the parameter name, the name is replaced by the value,
                        // quoted when the name starts with @te or @dh. For example, @teNome = Ana
                        // turns "teNome = @teNome" into "teNome = 'Ana'", so after the loop the
                        // file reads as SQL with the values inlined.
                        if (bGravaQuery)
                        {
                            StreamReader sr = new StreamReader(pathFicheiros + pNomeFicheiro);
                            // Splits on "\r\n", the line ending that WriteLine writes on Windows.
                            // The file is closed before it is reopened for overwrite.
                            string[] readText = Regex.Split(sr.ReadToEnd(), "\r\n");
                            sr.Close();
                            StreamWriter sw = new StreamWriter(pathFicheiros + pNomeFicheiro);
                            string strValorFormatado = "";
                            for (int i = 0; i < readText.Length; i++)
                            {
                                if (readText[i].Contains(par.Parametro))
                                {
                                    strValorFormatado = par.Valor;
                                    if (par.Parametro.StartsWith("@te") || par.Parametro.StartsWith("@dh")) strValorFormatado = "'" + par.Valor + "'";
                                    readText[i] = readText[i].Replace(par.Parametro, strValorFormatado);
                                }
                                sw.WriteLine(readText[i]);
                            }
                            sw.Close();
                        }
                    }
                    conn.Open();
                    object resultado = cmd.ExecuteScalar();
                    conn.Close();
                    int resultReturn = 0;
                    if (resultado != null)
                    {
                        Int32.TryParse(resultado.ToString(), out resultReturn);
                    }
                    return resultReturn;
                }
            }
        }
        #endregion
        #endregion
    }
}
