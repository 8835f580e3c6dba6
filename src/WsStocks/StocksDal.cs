/*
 * Reads stock movement lines for a date range and maps each row to a StocksModel. One UNION ALL
 * query covers sales and purchase lines, both current and from the _Historico tables, and runs
 * through Connection.GetRegistos without parameters. Every row carries the document type and
 * number, the document type's inResumo_Sinal, the article's nuStock_Real, the article, reference,
 * description and quantity. It also carries two text flags: DocVenda ('1' for sales, '0' for
 * purchases) and Apgado ('1' for rows from the _Historico tables).
 */
using Model.WsStocks;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dal.WsStocks
{
    public class StocksDal
    {
        #region ATRIBUTOS PRIVADOS
        /// <summary>
        /// One Connection reused by every call. It holds only the connection string, since each
        /// query opens and closes its own SqlConnection.
        /// </summary>
        private Connection coneccao;
        #endregion

        #region CONSTRUTOR
        /// <summary>
        /// bd is the connection string. The query uses three-part names for both databases, so the
        /// server it reaches must host both and the login must be able to read them.
        /// </summary>
        public StocksDal(string bd)
        {
            coneccao = new Connection(bd);
        }
        #endregion

        #region PUBLIC METODOS
        /// <summary>
        /// Returns sales and purchase lines, from both the Zensazo and Zensazo_Historico databases,
        /// whose execution date lies within the range with both ends included. The document type
        /// lists filter which documents count.
        /// </summary>
        public List<StocksModel> DevolveRegistos(DateTime dataInicial, DateTime dataFinal, List<string> docsVenda, List<string> docsCompra)
        {
            // Each code is wrapped in quotes with inner single quotes doubled, so ["FT","NC"]
            // becomes 'FT','NC' inside the IN lists. Null entries become empty codes. docsVenda
            // and docsCompra must not be null. An empty list yields '', which matches only an
            // empty type code, so that half of the union usually returns nothing.
            string tiposDocumentoVenda, tiposDocumentoCompra;
            tiposDocumentoVenda = String.Join("','", docsVenda.Select(d => (d ?? "").Replace("'", "''")));
            tiposDocumentoCompra = String.Join("','", docsCompra.Select(d => (d ?? "").Replace("'", "''")));
            
            tiposDocumentoVenda = "'" + tiposDocumentoVenda + "'";
            tiposDocumentoCompra = "'" + tiposDocumentoCompra + "'";
            
            // Four SELECTs joined by UNION ALL, so duplicate rows are kept: current sales, current
            // purchases, then _Historico sales and purchases. The _Historico branches still join
            // document types and articles from the current database, so a line only appears while
            // its document type and article exist there. Articles -1 and -2 are excluded in every
            // branch. Purchase branches put '' where sales have teRequisicao, which keeps all four
            // column lists aligned. The dates are inserted as literals with their time. A
            // dataFinal at 00:00:00 therefore drops later times that day, so 23:59:59 covers the
            // whole day.
            string strsql = "select tbVendas_Cabecalhos.teDocumento_Tipo,tbVendas_Cabecalhos.inDocumento_Numero, tbVendas_Cabecalhos.teRequisicao," +
                            "           tbCCCliDocumentos.inResumo_Sinal, tbArtigos.nuStock_Real ," +
                            "          tbVendas_Linhas.inArtigo, tbVendas_Linhas.teReferencia,tbVendas_Linhas.teDescricao,tbVendas_Linhas.nuQuantidade , '1' DocVenda, '0' Apgado" +
                            "     from Zensazo.dbo.tbVendas_Cabecalhos " +
                            "        inner join Zensazo.dbo.tbVendas_Linhas on tbVendas_Cabecalhos.inDocumento_Numero=tbVendas_Linhas.inDocumento_Numero AND " +
                            "\t\t                              tbVendas_Cabecalhos.teDocumento_Tipo = tbVendas_Linhas.teDocumento_Tipo" +
                            "        inner join Zensazo.dbo.tbCCCliDocumentos on tbVendas_Cabecalhos.teDocumento_Tipo = tbCCCliDocumentos.teCodigo" +
                            "        inner join Zensazo.dbo.tbArtigos on tbVendas_Linhas.inArtigo=tbArtigos.inNumero" +
                            "    where tbVendas_Linhas.inArtigo !=-1 and tbVendas_Linhas.inArtigo!=-2 AND " +
                            "       tbCCCliDocumentos.teCodigo  in (" + tiposDocumentoVenda + ") AND " +
                            "        tbVendas_Cabecalhos.dhData_Execucao between  '" + dataInicial.ToString("yyyy-MM-ddTHH:mm:ss") + "' and '" + dataFinal.ToString("yyyy-MM-ddTHH:mm:ss") + "' " +
                            "   union all " +
                            "   select tbCompras_Cabecalhos.teDocumento_Tipo,tbCompras_Cabecalhos.inDocumento_Numero, '', " +
                            "           tbCCForDocumentos.inResumo_Sinal,tbArtigos.nuStock_Real , " +
                            "           tbCompras_Linhas.inArtigo, tbCompras_Linhas.teReferencia,tbCompras_Linhas.teDescricao,tbCompras_Linhas.nuQuantidade,'0' DocVenda, '0' Apgado" +
                            "   from Zensazo.dbo.tbCompras_Cabecalhos " +
                            "        inner join Zensazo.dbo.tbCompras_Linhas on tbCompras_Cabecalhos.inDocumento_Numero=tbCompras_Linhas.inDocumento_Numero AND " +
                            "\t\t                              tbCompras_Cabecalhos.teDocumento_Tipo = tbCompras_Linhas.teDocumento_Tipo" +
                            "        inner join Zensazo.dbo.tbCCForDocumentos on tbCompras_Cabecalhos.teDocumento_Tipo = tbCCForDocumentos.teCodigo" +
                            "        inner join Zensazo.dbo.tbArtigos on tbCompras_Linhas.inArtigo=tbArtigos.inNumero" +
                            "    where tbCompras_Linhas.inArtigo !=-1 and tbCompras_Linhas.inArtigo!=-2 AND " +
                            "        tbCCForDocumentos.teCodigo  in (" + tiposDocumentoCompra + ") AND " +
                            "         tbCompras_Cabecalhos.dhData_Execucao between  '" + dataInicial.ToString("yyyy-MM-ddTHH:mm:ss") + "' and '" + dataFinal.ToString("yyyy-MM-ddTHH:mm:ss") + "' " +
                            "   UNION all " +
                            "   select tbVendas_Cabecalhos.teDocumento_Tipo,tbVendas_Cabecalhos.inDocumento_Numero, tbVendas_Cabecalhos.teRequisicao, " +
                            "           tbCCCliDocumentos.inResumo_Sinal,tbArtigos.nuStock_Real , " +
                            "           tbVendas_Linhas.inArtigo, tbVendas_Linhas.teReferencia,tbVendas_Linhas.teDescricao,tbVendas_Linhas.nuQuantidade , '1' DocVenda, '1' Apgado" +
                            "   from Zensazo_Historico.dbo.tbVendas_Cabecalhos " +
                            "        inner join Zensazo_Historico.dbo.tbVendas_Linhas on tbVendas_Cabecalhos.inDocumento_Numero=tbVendas_Linhas.inDocumento_Numero AND " +
                            "\t\t                              tbVendas_Cabecalhos.teDocumento_Tipo = tbVendas_Linhas.teDocumento_Tipo" +
                            "        inner join Zensazo.dbo.tbCCCliDocumentos on tbVendas_Cabecalhos.teDocumento_Tipo = tbCCCliDocumentos.teCodigo" +
                            "        inner join Zensazo.dbo.tbArtigos on tbVendas_Linhas.inArtigo=tbArtigos.inNumero" +
                            "    where tbVendas_Linhas.inArtigo !=-1 and tbVendas_Linhas.inArtigo!=-2 AND " +
                            "        tbCCCliDocumentos.teCodigo  in (" + tiposDocumentoVenda + ") AND " +
                            "         tbVendas_Cabecalhos.dhData_Execucao between  '" + dataInicial.ToString("yyyy-MM-ddTHH:mm:ss") + "' and '" + dataFinal.ToString("yyyy-MM-ddTHH:mm:ss") + "' " +
       
                            "   UNION all " +
                            "   select tbCompras_Cabecalhos.teDocumento_Tipo,tbCompras_Cabecalhos.inDocumento_Numero, '', " +
                            "           tbCCForDocumentos.inResumo_Sinal,tbArtigos.nuStock_Real , " +
                            "           tbCompras_Linhas.inArtigo, tbCompras_Linhas.teReferencia,tbCompras_Linhas.teDescricao,tbCompras_Linhas.nuQuantidade,'0' DocVenda, '1' Apgado" +
                            "   from Zensazo_Historico.dbo.tbCompras_Cabecalhos " +
                            "        inner join Zensazo_Historico.dbo.tbCompras_Linhas on tbCompras_Cabecalhos.inDocumento_Numero=tbCompras_Linhas.inDocumento_Numero AND " +
                            "\t\t                              tbCompras_Cabecalhos.teDocumento_Tipo = tbCompras_Linhas.teDocumento_Tipo" +
                            "        inner join Zensazo.dbo.tbCCForDocumentos on tbCompras_Cabecalhos.teDocumento_Tipo = tbCCForDocumentos.teCodigo" +
                            "        inner join Zensazo.dbo.tbArtigos on tbCompras_Linhas.inArtigo=tbArtigos.inNumero" +
                            "    where tbCompras_Linhas.inArtigo !=-1 and tbCompras_Linhas.inArtigo!=-2 AND " +
                            "        tbCCForDocumentos.teCodigo  in (" + tiposDocumentoCompra + ") AND " +
                            "         tbCompras_Cabecalhos.dhData_Execucao between  '" + dataInicial.ToString("yyyy-MM-ddTHH:mm:ss") + "' and '" + dataFinal.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";

            // UNION ALL yields one result set, so only Tables[0] is read. Each DataRow goes to
            // StocksModel with the column order set above, and no matching rows give an empty
            // list.
            return coneccao.GetRegistos(strsql).Tables[0].AsEnumerable().Select(tabela => new StocksModel(tabela)).ToList();
            
        }
        #endregion
    }
}
