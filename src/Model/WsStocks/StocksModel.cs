/*
 * Turns one stock movement row into properties of the same names, for both sales and purchase
 * lines.
 */
using System;
using System.Data;

namespace Model.WsStocks
{
    /// <summary>
    /// One sales or purchase line of the stock movements.
    /// </summary>
    public class StocksModel
    {
        public string teDocumento_Tipo { get; set; }
        public int inDocumento_Numero { get; set; }
        public string teRequisicao { get; set; }
        public int inResumo_Sinal { get; set; }
        public double nuStock_Real { get; set; }
        public int inArtigo { get; set; }
        public string teReferencia { get; set; }
        public string teDescricao { get; set; }
        public double nuQuantidade { get; set; }
        public string DocVenda { get; set; }
        public string Apgado { get; set; }

        /// <summary>
        /// inDocumento_Numero, inResumo_Sinal, inArtigo, nuStock_Real and nuQuantidade must be
        /// non-null and exactly int or double; text columns such as DocVenda or Apgado may be null.
        /// </summary>
        public StocksModel(DataRow linha)
        {
            teDocumento_Tipo = linha.Field<string>("teDocumento_Tipo");
            inDocumento_Numero = linha.Field<int>("inDocumento_Numero");
            teRequisicao = linha.Field<string>("teRequisicao");
            // inResumo_Sinal is kept as read; nothing here applies it to nuQuantidade.
            inResumo_Sinal = linha.Field<int>("inResumo_Sinal");
            nuStock_Real = linha.Field<double>("nuStock_Real");
            inArtigo = linha.Field<int>("inArtigo");
            teReferencia = linha.Field<string>("teReferencia");
            teDescricao = linha.Field<string>("teDescricao");
            nuQuantidade = linha.Field<double>("nuQuantidade");
            DocVenda = linha.Field<string>("DocVenda");
            Apgado = linha.Field<string>("Apgado");
        }
    }
}
