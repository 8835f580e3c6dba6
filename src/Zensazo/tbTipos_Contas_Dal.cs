/*
 * Reads rows of tbTipos_Contas, optionally filtered and paged. QueryPrincipal loads a SQL template
 * from a file, and its @byCodigo, @teDescricao and @paginado tokens are replaced before the query
 * runs through Connection. Each row then becomes a tbTipos_Contas_Model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using Model.Zensazo;

namespace Dal.Zensazo
{
    public class tbTipos_Contas_Dal
    {
        Connection coneccao;

        public tbTipos_Contas_Dal(string bd)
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
        /// An id above zero filters byCodigo exactly, and a non-empty designacao matches
        /// teDescricao anywhere. Paging applies only when pagina and numeroRegistos are both set
        /// and positive.
        /// </summary>
        public List<tbTipos_Contas_Model> DevolveRegistos(int id, string designacao,  int? pagina, int? numeroRegistos, string ficheiro)
        {
            string filtro = "";
            List<Connection.ParametrosSql> parametros = new List<Connection.ParametrosSql>();
            string query = QueryPrincipal(ficheiro);

            if (id > 0)
            {
                filtro = "   AND tbTipos_Contas.byCodigo = @byCodigo ";
                query = query.Replace("@byCodigo", filtro);
                parametros.Add(new Connection.ParametrosSql("@byCodigo", id + ""));
            }
            else
            {
                query = query.Replace("@byCodigo", "");
            }

            if (!string.IsNullOrEmpty(designacao))
            {
                filtro = "   AND tbTipos_Contas.teDescricao LIKE '%'+@teDescricao+'%' ";
                query = query.Replace("@teDescricao", filtro);
                parametros.Add(new Connection.ParametrosSql("@teDescricao", designacao));
            }
            else
            {
                query = query.Replace("@teDescricao", "");
            }

            // Unlike the tbTerceiros reader, this method appends no ORDER BY, and SQL Server
            // accepts OFFSET only after one, so the loaded text must end with it. Example: pagina
            // 2 and numeroRegistos 10 give nrInicial 10, so rows 11 to 20 are returned, each with
            // Total holding the full filtered count.
            if (pagina != null && numeroRegistos != null && pagina > 0 && numeroRegistos > 0)
            {
                pagina = pagina - 1;
                int nrInicial = pagina.Value * numeroRegistos.Value;

                query = query + $" OFFSET {nrInicial} ROWS FETCH NEXT {numeroRegistos} ROWS ONLY ";
                query = query.Replace("@paginado", "Total = COUNT(*) OVER()");

            }
            else
            {
                query = query.Replace("@paginado", "0 Total");

            }


            DataSet resultado = coneccao.GetRegistos(query, parametros);


            return (from DataRow tabela in resultado.Tables[0].AsEnumerable()
                    select new tbTipos_Contas_Model(tabela)).ToList();
        }

   }
}
