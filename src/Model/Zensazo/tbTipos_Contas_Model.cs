using System;
using System.Data;

namespace Model.Zensazo
{
    /// <summary>
    /// One account type. Total is the number of matches when the read is paged, else 0.
    /// </summary>
    public class tbTipos_Contas_Model
    {
        public int Total { get; set; }
        public byte byCodigo { get; set; }
        public string teDescricao { get; set; }

        public tbTipos_Contas_Model(DataRow linha)
        {
            Total = linha.Field<int>("Total");
            byCodigo = linha.Field<byte>("byCodigo");
            teDescricao = linha.Field<string>("teDescricao");
        }
    }
}
