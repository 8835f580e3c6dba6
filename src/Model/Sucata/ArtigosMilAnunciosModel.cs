/*
 * Fills one classifieds entry from a DataRow, taking each property from the column of the same
 * name.
 */
using System;
using System.Data;

namespace Model.Sucata
{
    /// <summary>
    /// One article listed for the classifieds site.
    /// </summary>
    public class ArtigosMilAnunciosModel
    {
        public int inNumero { get; set; }
        public int inFamilia { get; set; }
        public int inSubFamilia { get; set; }
        public string Referencia { get; set; }
        public string ReferenciaSegunda { get; set; }
        public string Designacao { get; set; }
        public string Descricao { get; set; }
        public decimal Preco { get; set; }
        public double Stock { get; set; }
        public int Peso { get; set; }

        /// <summary>
        /// Field unboxes without converting, so Peso must come as an int and Stock as a double, and
        /// none of inNumero, inFamilia, inSubFamilia, Preco, Stock or Peso may be DBNull.
        /// </summary>
        public ArtigosMilAnunciosModel(DataRow linha)
        {
            inNumero = linha.Field<int>("inNumero");
            inFamilia = linha.Field<int>("inFamilia");
            inSubFamilia = linha.Field<int>("inSubFamilia");
            Referencia = linha.Field<string>("Referencia");
            ReferenciaSegunda = linha.Field<string>("ReferenciaSegunda");
            Designacao = linha.Field<string>("Designacao");
            Descricao = linha.Field<string>("Descricao");
            Preco = linha.Field<decimal>("Preco");
            Stock = linha.Field<double>("Stock");
            Peso = linha.Field<int>("Peso");
        }
    }
}
