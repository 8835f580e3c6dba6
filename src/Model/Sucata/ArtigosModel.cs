/*
 * Fills one article from a DataRow; its properties are a subset of ArtigosListagemModel's, read
 * the same way.
 */
using System;
using System.Data;

namespace Model.Sucata
{
    /// <summary>
    /// The article DevolveRegisto reads. nuTaxa is 0 when the article's VAT code has no rate.
    /// </summary>
    public class ArtigosModel
    {
        public string teReferencia { get; set; }
        public string teReferencia_Segunda { get; set; }
        public string teDesignacao { get; set; }
        public double nuStock_Real { get; set; }
        public decimal moPreco_Venda { get; set; }
        public int inFamilia { get; set; }
        public int inSubFamilia { get; set; }
        public double nuTaxa { get; set; }
        public int inNumero { get; set; }

        /// <summary>
        /// Value columns other than nuTaxa must be non-null and of the property's exact type, or
        /// Field throws InvalidCastException; null strings stay null.
        /// </summary>
        public ArtigosModel(DataRow linha)
        {
            teReferencia = linha.Field<string>("teReferencia");
            teReferencia_Segunda = linha.Field<string>("teReferencia_Segunda");
            teDesignacao = linha.Field<string>("teDesignacao");
            nuStock_Real = linha.Field<double>("nuStock_Real");
            moPreco_Venda = linha.Field<decimal>("moPreco_Venda");
            inFamilia = linha.Field<int>("inFamilia");
            inSubFamilia = linha.Field<int>("inSubFamilia");
            nuTaxa = linha.Field<double?>("nuTaxa") ?? 0;
            inNumero = linha.Field<int>("inNumero");
        }
    }
}
