/*
 * Carries one article's editable fields as plain settable properties; it has no DataRow
 * constructor, so callers fill it by hand.
 */
using System;

namespace Model.Zensazo
{
    /// <summary>
    /// The article ArtigosDal.AtualizaRegisto writes.
    /// </summary>
    public class tbArtigos_Model
    {
        public int inNumero { get; set; }
        public string teDesignacao { get; set; }
        public string teReferencia { get; set; }
        public int inFamilia { get; set; }
        public int inSubFamilia { get; set; }
        public string teUnidade { get; set; }
        /// <summary>
        /// byIva is a byte, so it holds only 0 to 255.
        /// </summary>
        public byte byIva { get; set; }
        public decimal moPreco_Venda { get; set; }
        public double nuStock_Real { get; set; }
        public string teReferencia_Segunda { get; set; }
        public string meObservacoes { get; set; }
        public bool loInactivo { get; set; }
        public int inLocalizacao { get; set; }
        public string teLocalizacao { get; set; }
    }
}
