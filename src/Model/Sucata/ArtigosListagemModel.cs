/*
 * Builds one listing entry from a DataRow, reading each column by name into a property of the
 * matching type.
 */
using System;
using System.Data;

namespace Model.Sucata
{
    /// <summary>
    /// One row of the article listing. nuTaxa is 0 when the article's VAT code has no rate.
    /// </summary>
    public class ArtigosListagemModel
    {
        public int inNumero { get; set; }
        public string teDesignacao { get; set; }
        public string teReferencia { get; set; }
        public string teReferencia_Segunda { get; set; }
        public decimal moPreco_Venda { get; set; }
        public double nuTaxa { get; set; }
        public string teLocalizacao { get; set; }
        public int inLocalizacao { get; set; }
        public double nuStock_Real { get; set; }
        public int inFamilia { get; set; }
        public int inSubFamilia { get; set; }
        public bool loInactivo { get; set; }
        public string meObservacoes { get; set; }
        public int NrViaturas { get; set; }
        public string Imagem { get; set; }

        /// <summary>
        /// Only nuTaxa tolerates DBNull; every other value column (inNumero, moPreco_Venda,
        /// inLocalizacao, nuStock_Real, the family ids, loInactivo, NrViaturas) throws
        /// InvalidCastException on a null, while string columns give null.
        /// </summary>
        public ArtigosListagemModel(DataRow linha)
        {
            inNumero = linha.Field<int>("inNumero");
            teDesignacao = linha.Field<string>("teDesignacao");
            teReferencia = linha.Field<string>("teReferencia");
            teReferencia_Segunda = linha.Field<string>("teReferencia_Segunda");
            moPreco_Venda = linha.Field<decimal>("moPreco_Venda");
            // Reading as double? turns DBNull into null before ?? applies, so DBNull gives 0 and
            // 23.0 stays 23.0; the column must still be a double, and a decimal column throws here
            // even when it isn't null.
            nuTaxa = linha.Field<double?>("nuTaxa") ?? 0;
            teLocalizacao = linha.Field<string>("teLocalizacao");
            inLocalizacao = linha.Field<int>("inLocalizacao");
            nuStock_Real = linha.Field<double>("nuStock_Real");
            inFamilia = linha.Field<int>("inFamilia");
            inSubFamilia = linha.Field<int>("inSubFamilia");
            loInactivo = linha.Field<bool>("loInactivo");
            meObservacoes = linha.Field<string>("meObservacoes");
            NrViaturas = linha.Field<int>("NrViaturas");
            Imagem = linha.Field<string>("Imagem");
        }
    }
}
