/*
 * Copies one DataRow into typed properties, reading each column by name. The row must carry every
 * column, Campo1 to Campo20 included, or Field throws ArgumentException.
 */
using System;
using System.Data;

namespace Model.Sucata
{
    /// <summary>
    /// One row of the article export.
    /// </summary>
    public class ArtigosListagemExcelModel
    {
        public int Numero { get; set; }
        public string Codigo { get; set; }
        public string Referencia { get; set; }
        public string Designacao { get; set; }
        public string Familia { get; set; }
        public string SubFamilia { get; set; }
        public double Stock { get; set; }
        public decimal Preco { get; set; }
        public string Campo1 { get; set; }
        public string Campo2 { get; set; }
        public string Campo3 { get; set; }
        public string Campo4 { get; set; }
        public string Campo5 { get; set; }
        public string Campo6 { get; set; }
        public string Campo7 { get; set; }
        public string Campo8 { get; set; }
        public string Campo9 { get; set; }
        public string Campo10 { get; set; }
        public string Campo11 { get; set; }
        public string Campo12 { get; set; }
        public string Campo13 { get; set; }
        public string Campo14 { get; set; }
        public string Campo15 { get; set; }
        public string Campo16 { get; set; }
        public string Campo17 { get; set; }
        public string Campo18 { get; set; }
        public string Campo19 { get; set; }
        public string Campo20 { get; set; }
        public string Localizacao { get; set; }

        /// <summary>
        /// DataRow.Field unboxes each value without converting it, so each column must hold exactly
        /// the property's type: a long in Numero or a decimal in Stock throws InvalidCastException.
        /// </summary>
        public ArtigosListagemExcelModel(DataRow linha)
        {
            // Numero, Stock and Preco can't take DBNull, because Field on a null value type
            // throws; the string columns give null instead.
            Numero = linha.Field<int>("Numero");
            Codigo = linha.Field<string>("Codigo");
            Referencia = linha.Field<string>("Referencia");
            Designacao = linha.Field<string>("Designacao");
            Familia = linha.Field<string>("Familia");
            SubFamilia = linha.Field<string>("SubFamilia");
            Stock = linha.Field<double>("Stock");
            Preco = linha.Field<decimal>("Preco");
            // The twenty free fields are kept as text whatever they hold, and a null column
            // becomes a null string, not an empty one.
            Campo1 = linha.Field<string>("Campo1");
            Campo2 = linha.Field<string>("Campo2");
            Campo3 = linha.Field<string>("Campo3");
            Campo4 = linha.Field<string>("Campo4");
            Campo5 = linha.Field<string>("Campo5");
            Campo6 = linha.Field<string>("Campo6");
            Campo7 = linha.Field<string>("Campo7");
            Campo8 = linha.Field<string>("Campo8");
            Campo9 = linha.Field<string>("Campo9");
            Campo10 = linha.Field<string>("Campo10");
            Campo11 = linha.Field<string>("Campo11");
            Campo12 = linha.Field<string>("Campo12");
            Campo13 = linha.Field<string>("Campo13");
            Campo14 = linha.Field<string>("Campo14");
            Campo15 = linha.Field<string>("Campo15");
            Campo16 = linha.Field<string>("Campo16");
            Campo17 = linha.Field<string>("Campo17");
            Campo18 = linha.Field<string>("Campo18");
            Campo19 = linha.Field<string>("Campo19");
            Campo20 = linha.Field<string>("Campo20");
            Localizacao = linha.Field<string>("Localizacao");
        }
    }
}
