/*
 * Declares Connection's data calls. Every method except QueryBuilder has two overloads, one taking
 * SQL only and one also taking a ParametrosSql list; only the parameterized SetExecuta returns an
 * int, and QueryBuilder can rewrite the query through ref.
 */
using System.Collections.Generic;
using System.Data;

namespace Dal
{
    /// <summary>
    /// The public methods of Connection.
    /// </summary>
    public interface IConnection
    {
        List<Connection.ParametrosSql> QueryBuilder(string tabela, List<(string parametro, object valor)> parametros, ref string query);
        DataSet GetRegistos(string strsql);
        DataSet GetRegistos(string strsql, List<Connection.ParametrosSql> p);
        string GetValor(string strsql);
        string GetValor(string strsql, List<Connection.ParametrosSql> p);
        bool GetTemRegistos(string strsql);
        bool GetTemRegistos(string strsql, List<Connection.ParametrosSql> p);
        void SetExecuta(string strsql);
        int SetExecuta(string strsql, List<Connection.ParametrosSql> p);
    }
}
