/*
 * Reads one service type's code and description from a DataRow; inCodigo must be a non-null int.
 */
using System;
using System.Data;

namespace Model.Zensazo
{
    /// <summary>
    /// One service type.
    /// </summary>
    public class tbTipo_Servico_Model
    {
        public int inCodigo { get; set; }
        public string teDescricao { get; set; }

        public tbTipo_Servico_Model(DataRow linha)
        {
            inCodigo = linha.Field<int>("inCodigo");
            teDescricao = linha.Field<string>("teDescricao");
        }
    }
}
