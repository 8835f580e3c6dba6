/*
 * Loads one client's contacts by reading SQL text from a file, passing it and an inCliente filter
 * to Connection, running it, and mapping each row of the first result table to a model.
 */
using Model.Zensazo;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Dal.Zensazo
{
    public class tbClientes_Contactos_Dal
    {
        private Connection coneccao;
        public tbClientes_Contactos_Dal(string bd)
        {
            coneccao = new Connection(bd);
        }

        /// <summary>
        /// Reads the whole file as query text, so a missing file throws before any database call.
        /// </summary>
        internal string QueryPrincipal(string ficheiro)
        {
            StringBuilder ret = new StringBuilder();
            System.IO.StreamReader sr = new System.IO.StreamReader(ficheiro);
            ret.Append(sr.ReadToEnd());
            sr.Close();
            return ret.ToString();
        }

        public List<tbClientes_Contactos_Model> DevolveRegistos(int inCliente, string ficheiro)
        {
            string queryPrincipal = QueryPrincipal(ficheiro);

            List<(string, object)> filtrosQuery = new List<(string, object)>
                { ("inCliente", inCliente) };

            // queryPrincipal is passed by ref, so the text run below is whatever QueryBuilder
            // leaves in it, paired with the returned parameters.
            List<Connection.ParametrosSql> inputsPrincipal = coneccao.QueryBuilder("tbClientes_Contactos", filtrosQuery, ref queryPrincipal);

            // Only Tables[0] is read, and each row becomes one model, so an empty result gives an
            // empty list.
            return coneccao.GetRegistos(queryPrincipal, inputsPrincipal).Tables[0].AsEnumerable()
                .Select(tabela => new tbClientes_Contactos_Model(tabela)).ToList();
        }

    }
}
