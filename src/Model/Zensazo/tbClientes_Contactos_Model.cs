/*
 * Fills one client contact from a DataRow by column name. inCliente must be a non-null int, while
 * the name, phone and mail may be null.
 */
using System;
using System.Data;

namespace Model.Zensazo
{
    /// <summary>
    /// One contact of a client.
    /// </summary>
    public class tbClientes_Contactos_Model
    {
        public int inCliente { get; set; }
        public string teNome { get; set; }
        public string teTelefone { get; set; }
        public string teMail { get; set; }

        public tbClientes_Contactos_Model(DataRow linha)
        {
            inCliente = linha.Field<int>("inCliente");
            teNome = linha.Field<string>("teNome");
            teTelefone = linha.Field<string>("teTelefone");
            teMail = linha.Field<string>("teMail");
        }
    }
}
