/*
 * Reads rows of tbTipo_Servico. A SQL template loaded from a file has its @inCodigo and
 * @teDescricao tokens replaced by optional AND clauses or removed, the query is ordered by code,
 * and each returned row becomes a tbTipo_Servico_Model. There is no paging here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Model.Zensazo;

namespace Dal.Zensazo
{
    public class tbTipo_Servico_Dal
    {
        Connection coneccao;

        public tbTipo_Servico_Dal(string bd)
        {
            coneccao = new Connection(bd);
        }

        internal string QueryPrincipal(string ficheiro)
        {
            StringBuilder query = new StringBuilder();
            StreamReader leitor = new StreamReader(ficheiro);

            query.Append(leitor.ReadToEnd());
            leitor.Close();

            return query.ToString();
        }

        /// <summary>
        /// An id above zero filters by exact code, and a non-empty designacao matches teDescricao
        /// anywhere through LIKE with wildcards on both sides. With neither, the query runs with
        /// both tokens removed, and an empty result gives an empty list.
        /// </summary>
        public List<tbTipo_Servico_Model> DevolveRegistos(string designacao, int id ,string ficheiro)
        {

            string filtro = "";

            var parametros = new List<Connection.ParametrosSql>();
            string query = QueryPrincipal(ficheiro);

            if (id>0)
            {
                // filtro starts empty, so this holds only the code filter.
                filtro += "   AND tbTipo_Servico.inCodigo= @inCodigo ";
                query = query.Replace("@inCodigo", filtro);
                parametros.Add(new Connection.ParametrosSql("@inCodigo", id + ""));

            }
            else
            {
                query = query.Replace("@inCodigo", "");
            }
            if (!string.IsNullOrEmpty(designacao))
            {
                filtro = "   AND (tbTipo_Servico.teDescricao like '%'+@teDescricao+'%') ";
                query = query.Replace("@teDescricao", filtro);

                parametros.Add(new Connection.ParametrosSql("@teDescricao", designacao));

            }
            else
            {
                query = query.Replace("@teDescricao", "");
            }

            // Ordering by code gives the same row order on every call.
            query = query + " ORDER BY tbTipo_Servico.inCodigo ";

            DataSet resultado = coneccao.GetRegistos(query, parametros);

            return (from DataRow tabela in resultado.Tables[0].AsEnumerable()
                    select new tbTipo_Servico_Model(tabela)).ToList();
        }
    }
}
