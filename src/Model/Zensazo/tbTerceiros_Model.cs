/*
 * Holds one third party, built either empty for a new record or from a DataRow for a read. The
 * DataRow constructor reads every column by name, so any query that feeds it must return all of
 * them, Total and teMoeDescricao included.
 */
using System;
using System.Data;

namespace Model.Zensazo
{
    /// <summary>
    /// One third party. Total is the number of matches when the read is paged, else 0.
    /// </summary>
    public class tbTerceiros_Model
    {
        public int inCodigo { get; set; }
        public string teNome { get; set; }
        public string teMorada { get; set; }
        public string teContribuinte { get; set; }
        public string teTelefone { get; set; }
        public string teFax { get; set; }
        public string teMail { get; set; }
        public string teSite { get; set; }
        public byte byMoeda { get; set; }
        public string teMoeDescricao { get; set; }
        public DateTime dhDatCriacao { get; set; }
        public DateTime dhDatEntrada { get; set; }
        public string meObservacoes { get; set; }
        public bool loSuspenso { get; set; }
        public string teContacto { get; set; }
        public int inLocalidade { get; set; }
        public int inCodigo_Postal { get; set; }
        public bool loAlterado { get; set; }
        public int Total { get; set; }

        /// <summary>
        /// Left empty for callers that set properties themselves, as the example does before
        /// AdicionaRegisto; unset fields keep their defaults, such as 0 for inCodigo and
        /// DateTime.MinValue for the dates.
        /// </summary>
        public tbTerceiros_Model()
        {
        }

        public tbTerceiros_Model(DataRow linha)
        {
            inCodigo = linha.Field<int>("inCodigo");
            teNome = linha.Field<string>("teNome");
            teMorada = linha.Field<string>("teMorada");
            teContribuinte = linha.Field<string>("teContribuinte");
            teTelefone = linha.Field<string>("teTelefone");
            teFax = linha.Field<string>("teFax");
            teMail = linha.Field<string>("teMail");
            teSite = linha.Field<string>("teSite");
            // byMoeda needs a tinyint column; an int column would throw InvalidCastException
            // because Field unboxes without converting.
            byMoeda = linha.Field<byte>("byMoeda");
            teMoeDescricao = linha.Field<string>("teMoeDescricao");
            dhDatCriacao = linha.Field<DateTime>("dhDatCriacao");
            dhDatEntrada = linha.Field<DateTime>("dhDatEntrada");
            meObservacoes = linha.Field<string>("meObservacoes");
            loSuspenso = linha.Field<bool>("loSuspenso");
            teContacto = linha.Field<string>("teContacto");
            inLocalidade = linha.Field<int>("inLocalidade");
            inCodigo_Postal = linha.Field<int>("inCodigo_Postal");
            loAlterado = linha.Field<bool>("loAlterado");
            // Total can't be DBNull, so an unpaged read must still return 0 in this column, or
            // Field<int> throws.
            Total = linha.Field<int>("Total");
        }
    }
}
