/*
 * Reads and updates article rows in tbArtigos and its related VAT, family, catalog, image and
 * publication tables through a Connection opened on the database name given to the constructor.
 * Read methods run a SQL string through GetRegistos and map each row of the first returned table
 * into a model object. Existence checks take a single value from GetValor and parse it as a
 * number, and updates go through SetExecuta. The search method builds a row query and a matching
 * count query side by side, adding each filter to both, and appends paging last. The update
 * methods catch any exception and report the outcome as a bool plus a message.
 */
using Model.Sucata;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Dal.Sucata
{
    public class ArtigosDal
    {
        /// <summary>
        /// One Connection per instance, created in the constructor and shared by every query this
        /// class runs.
        /// </summary>
        private Connection coneccao;
        public ArtigosDal(string bd)
        {
            coneccao = new Connection(bd);
        }

        /// <summary>
        /// Doubles each single quote so that the text can be placed inside a quoted SQL literal,
        /// for example O'Neil becomes O''Neil; null passes through as null.
        /// </summary>
        private static string EscapaTexto(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Loads one article by its number and returns null through FirstOrDefault when no row
        /// matches.
        /// </summary>
        public ArtigosModel DevolveRegisto(int idArtigo)
        {
            // The left join keeps an article whose byIva has no matching tbIva code, and nuTaxa
            // then comes back null; teDesignacao appears twice in the select list.
            var query = "select        teReferencia,       teReferencia_Segunda,      teDesignacao,        nuStock_Real,       moPreco_Venda,       inFamilia,       inSubFamilia,       tbIva.nuTaxa,       teDesignacao,       inNumero" +
                "   from tbArtigos" +
                "\t       left join tbIva on tbArtigos.byIva=tbIva.byCodigo "+
                string.Format("  Where inNumero={0}",  idArtigo);

            var registos = (from tabela in coneccao.GetRegistos(query).Tables[0].AsEnumerable()
                            select new ArtigosModel(tabela)).FirstOrDefault();

            return registos;
        }

        /// <summary>
        /// Builds the export list, ordered by family code and then by subfamily code.
        /// </summary>
        public List<ArtigosListagemExcelModel> DevolveListagemArtigosExcel()
        {
            // The inner joins drop articles whose family or family and subfamily pair has no row.
            // The left join keeps articles with no catalog row, and ISNULL turns their Campo1 to
            // Campo20 into empty strings. An article with several catalog rows appears once per
            // catalog row.
            var query = " select         inNumero 'Numero',        teReferencia 'Codigo',        teReferencia_Segunda 'Referencia',        teDesignacao 'Designacao',        tbFamilias.teDescricao 'Familia',        tbSubFamilias.teDescricao 'SubFamilia',        nuStock_Real 'Stock',        moPreco_Venda 'Preco',        ISNULL(teCampo1,'') 'Campo1',          ISNULL(teCampo2,'') 'Campo2',          ISNULL(teCampo3,'') 'Campo3',          ISNULL(teCampo4,'') 'Campo4',          ISNULL(teCampo5,'') 'Campo5',          ISNULL(teCampo6,'') 'Campo6',          ISNULL(teCampo7,'') 'Campo7',          ISNULL(teCampo8,'') 'Campo8',          ISNULL(teCampo9,'') 'Campo9',          ISNULL(teCampo10,'') 'Campo10',         ISNULL(teCampo11,'') 'Campo11',         ISNULL(teCampo12,'') 'Campo12',         ISNULL(teCampo13,'') 'Campo13',         ISNULL(teCampo14,'') 'Campo14',         ISNULL(teCampo15,'') 'Campo15',         ISNULL(teCampo16,'') 'Campo16',         ISNULL(teCampo17,'') 'Campo17',         ISNULL(teCampo18,'') 'Campo18',         ISNULL(teCampo19,'') 'Campo19',         ISNULL(teCampo20,'') 'Campo20',          teLocalizacao 'Localizacao'      from tbArtigos        inner join tbFamilias on tbArtigos.inFamilia=tbFamilias.inCodigo        inner join tbSubFamilias on tbArtigos.inFamilia=tbSubFamilias.inFamilia and tbArtigos.inSubFamilia=tbSubFamilias.inCodigo        left join tbWebS_CatalogosArtigos on tbArtigos.inNumero=tbWebS_CatalogosArtigos.inArtigo    order by tbFamilias.inCodigo,tbSubFamilias.inCodigo";
            var registos = (from tabela in coneccao.GetRegistos(query).Tables[0].AsEnumerable()
                            select new ArtigosListagemExcelModel(tabela)).ToList();

            return registos;
        }


        /// <summary>
        /// Lists only articles flagged loMilAnuncios = 1 that are active and have both stock and a
        /// sale price above zero.
        /// </summary>
        public List<ArtigosMilAnunciosModel> DevolveListagemArtigosMilAnuncios()
        {
            // Designation, description and weight come from the catalog definition for the
            // article's family and subfamily pair, not from the article itself; the inner join
            // drops articles whose pair has no definition.
            var query = "  select          tbArtigos.inNumero 'inNumero',          tbArtigos.inFamilia 'inFamilia',          tbArtigos.inSubFamilia 'inSubFamilia',          teReferencia 'Referencia',          teReferencia_Segunda 'ReferenciaSegunda',          tbWebS_CatalogosDefinicoes.teDescricaoEspanhol 'Designacao',          tbWebS_CatalogosDefinicoes.teDescricaoMilAnuncios 'Descricao',          tbArtigos.moPreco_Venda 'Preco',          tbArtigos.nuStock_Real 'Stock',          tbWebS_CatalogosDefinicoes.inPeso 'Peso'  from tbArtigos      inner join tbWebS_CatalogosDefinicoes on tbArtigos.inFamilia = tbWebS_CatalogosDefinicoes.inFamilia and tbArtigos.inSubFamilia = tbWebS_CatalogosDefinicoes.inSubFamilia  where loMilAnuncios = 1 and loInactivo=0 and nuStock_Real>0 AND moPreco_Venda>0 "; 
            var registos = (from tabela in coneccao.GetRegistos(query).Tables[0].AsEnumerable()
                            select new ArtigosMilAnunciosModel(tabela)).ToList();

            return registos;
        }

        /// <summary>
        /// Search with optional filters. A string filter applies only when it is non-empty. Family,
        /// subfamily, publication, location and id filters apply only when they are above zero,
        /// while stock and price bounds also accept zero. totalRegistos is set only when paging is
        /// requested, and nrViaturas only when marca or modelo is given; otherwise each stays 0.
        /// </summary>
        public List<ArtigosListagemModel> DevolveListagemArtigos(int id,string referencia,string referenciaSegunda,int? idFamilia,int ? idSubFamilia, string marca, string modelo, int? pagina, int? nRecords,int? qtdMin,int ? qtdMax, int? precoMin, int? precoMax, int? inLocalizacao,int?idPublicado,int? idNaoPublicado,bool? mostraInativos, string livre,out int totalRegistos,out int nrViaturas)
        {
            // Every text filter goes through EscapaTexto before it is concatenated into the quoted
            // literals below.
            referencia = EscapaTexto(referencia);
            referenciaSegunda = EscapaTexto(referenciaSegunda);
            marca = EscapaTexto(marca);
            modelo = EscapaTexto(modelo);
            livre = EscapaTexto(livre);

            // NrViaturas is a constant 0 column. Imagem is the path of the article's image with
            // the lowest inOrdem, or an empty string when the article has none. The base condition
            // inNumero > 0 lets every filter be appended as an AND clause.
            var query = "SELECT " +
                "      inNumero, " +
                "      teDesignacao, " +
                "      teReferencia, " +
                "      teReferencia_Segunda, " +
                "      moPreco_Venda, " +
                "      nuTaxa, " +
                "      teLocalizacao, " +
                "      inLocalizacao, " +
                "      nuStock_Real, " +
                "      inFamilia, " +
                "      inSubFamilia, " +
                "      loInactivo, " +
                "      meObservacoes, " +
                "      0 'NrViaturas', " +
                "     ISNULL(( " +
                 "\tselect top 1 tbWebS_ArtigosImagens.teCaminho " +
                 "\tfrom tbWebS_ArtigosImagens "+
                 "  where inArtigo=tbArtigos.inNumero order by inOrdem " +
                 " ),'') 'Imagem' "+
                "  FROM tbArtigos " +
                "      LEFT JOIN tbIva on tbArtigos.byIva=tbIva.byCodigo  "+
                "   WHERE inNumero> 0 ";

            // Counts active vehicles and receives only the marca and modelo filters. Those filters
            // match with a plain LIKE and keep spaces.
            var queryViaturas = " select count(*) from tbViaturas "+ 
                " where loInactivo=0 ";

            // Each filter added to query must also be added to queryTotal, or the total
            // no longer matches the filtered rows.
            var queryTotal ="SELECT COUNT(*) FROM tbArtigos WHERE inNumero> 0";
            // The first reference must match exactly. The filters below use LIKE, and most of them
            // strip spaces from both sides first.
            if (!string.IsNullOrEmpty(referencia))
            {
                query += " AND tbArtigos.teReferencia = '"+referencia+"' ";
                queryTotal += " AND tbArtigos.teReferencia = '" + referencia + "' ";
            }

            // Spaces are removed from both the column and the pattern, so "AB 12" and "AB12" both
            // match a stored "A B12". For example, "AB 12" becomes '%AB 12%' and then '%AB12%'.
            if (!string.IsNullOrEmpty(referenciaSegunda))
                {
                    query += " AND replace(tbArtigos.teReferencia_Segunda,' ','') LIKE replace('%" + referenciaSegunda + "%',' ','') ";
                    queryTotal += " AND replace(tbArtigos.teReferencia_Segunda,' ','') LIKE replace('%" + referenciaSegunda + "%',' ','') ";
                }

          

            // Free text matches the observations or any of catalog fields teCampo3 to teCampo20,
            // ignoring spaces on both sides.
            if (!string.IsNullOrEmpty(livre))
            {
                query += " AND     (   replace(meObservacoes,' ' ,'') like REPLACE('%" + livre +
                      "%',' ','') or              inNumero in              (              select inArtigo              from tbWebS_CatalogosArtigos              where replace(teCampo3,' ','') like replace('%" + livre +
                      "%',' ','') OR                         replace(teCampo4,' ','') like replace('%" + livre +
                      "%',' ','') OR                         replace(teCampo5,' ','') like replace('%" + livre +
                      "%',' ','') OR                         replace(teCampo6,' ','') like replace('%" + livre +
                      "%',' ','') OR                         replace(teCampo7,' ','') like replace('%" + livre +
                      "%',' ','') OR                         replace(teCampo8,' ','') like replace('%" + livre +
                      "%',' ','') OR                         replace(teCampo9,' ','') like replace('%" + livre +
                      "%',' ','') OR                         replace(teCampo10,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo11,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo12,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo13,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo14,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo15,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo16,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo17,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo18,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo19,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo20,' ','') like replace('%" + livre +
                      "%',' ','')                         )         ) ";
                // The same free-text condition as the row query, repeated so that the count uses
                // the same filter.
                queryTotal += " AND     (   replace(meObservacoes,' ' ,'') like REPLACE('%" + livre +
                      "%',' ','') or              inNumero in              (              select inArtigo"+
                      " from tbWebS_CatalogosArtigos              where replace(teCampo3,' ','') like replace('%" + livre +
                      "%',' ','') OR" +
                      "                         replace(teCampo4,' ','') like replace('%" + livre +
                      "%',' ','') OR"+
                      "                         replace(teCampo5,' ','') like replace('%" + livre +
                      "%',' ','') OR"+
                      "                         replace(teCampo6,' ','') like replace('%" + livre +
                      "%',' ','') OR                         replace(teCampo7,' ','') like replace('%" + livre +
                      "%',' ','') OR                         replace(teCampo8,' ','') like replace('%" + livre +
                      "%',' ','') OR                         replace(teCampo9,' ','') like replace('%" + livre +
                      "%',' ','') OR                         replace(teCampo10,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo11,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo12,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo13,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo14,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo15,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo16,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo17,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo18,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo19,' ','') like replace('%" + livre +
                      "%',' ','') OR                        replace(teCampo20,' ','') like replace('%" + livre +
                      "%',' ','')                         )         ) ";
            }

            // Null and values of 0 or less leave the family unfiltered; the same rule holds for
            // subfamily, publication and location below.
            if (idFamilia.HasValue && idFamilia.Value > 0)
            {
                query += string.Format(" AND tbArtigos.inFamilia ={0} ", idFamilia.Value);
                queryTotal += string.Format(" AND tbArtigos.inFamilia ={0}  ", idFamilia.Value);
            }

            if (idSubFamilia.HasValue && idSubFamilia.Value > 0)
            {
                query += string.Format(" AND tbArtigos.inSubFamilia ={0} ", idSubFamilia.Value);
                queryTotal += string.Format(" AND tbArtigos.inSubFamilia ={0}  ", idSubFamilia.Value);
            }

            // Keeps only articles linked to the given publication in tbWebS_PublicacoesArtigos.
            if (idPublicado.HasValue && idPublicado.Value > 0)
            {

                query += string.Format("  AND inNumero in (select inArtigo from tbWebS_PublicacoesArtigos where inPublicacao={0}) ", idPublicado.Value);
                queryTotal += string.Format("  AND inNumero in (select inArtigo from tbWebS_PublicacoesArtigos where inPublicacao={0}) ", idPublicado.Value);
            }

            // The opposite of the previous filter: it drops articles linked to the given
            // publication.
            if (idNaoPublicado.HasValue && idNaoPublicado.Value > 0)
            {
                query += string.Format("  AND inNumero not in (select inArtigo from tbWebS_PublicacoesArtigos where inPublicacao={0}) ", idNaoPublicado.Value);
                queryTotal += string.Format("  AND inNumero not in (select inArtigo from tbWebS_PublicacoesArtigos where inPublicacao={0}) ", idNaoPublicado.Value);
            }

            if (id > 0)
            {
                query += string.Format(" AND tbArtigos.inNumero ={0} ", id);
                queryTotal  += string.Format(" AND tbArtigos.inNumero ={0}  ", id);
            }

            // Brand is matched against catalog field teCampo1 for articles, and against teMarca
            // for the vehicle count.
            if (!string.IsNullOrEmpty(marca))
            {
                query += " AND inNumero in (select inArtigo from tbWebS_CatalogosArtigos where  replace(teCampo1,' ','') LIKE replace('%" + marca + "%',' ','')) ";
                queryViaturas += " AND teMarca like '%" + marca + "%' ";
                queryTotal += " AND inNumero in (select inArtigo from tbWebS_CatalogosArtigos where replace(teCampo1,' ','') LIKE replace('%" + marca + "%',' ',''))  ";
            }


            // Model is matched against catalog field teCampo2 for articles, and against teModelo
            // for the vehicle count.
            if (!string.IsNullOrEmpty(modelo))
            {
                query += " AND  inNumero in (select inArtigo from tbWebS_CatalogosArtigos where replace(teCampo2,' ','') LIKE replace('%" + modelo + "%',' ',''))  ";
                queryViaturas += " AND teModelo like '%" + modelo + "%' ";
                queryTotal += " AND inNumero in (select inArtigo from tbWebS_CatalogosArtigos where replace(teCampo2,' ','') LIKE replace('%" + modelo + "%',' ',''))  ";
            }


            // A bound of 0 is applied, so qtdMin = 0 adds nuStock_Real >= 0. Only null or negative
            // bounds are skipped, and the price bounds follow the same rule.
            if (qtdMin !=null && qtdMin >= 0)
            {
                query += string.Format(" AND tbArtigos.nuStock_Real >={0} ", qtdMin);
                queryTotal += string.Format(" AND tbArtigos.nuStock_Real >={0}  ", qtdMin);
            }

            if (qtdMax != null && qtdMax >= 0)
            {
                query += string.Format(" AND tbArtigos.nuStock_Real <={0} ", qtdMax);
                queryTotal += string.Format(" AND tbArtigos.nuStock_Real <={0}  ", qtdMax);
            }


            if (precoMin != null && precoMin >= 0)
            {
                query += string.Format(" AND tbArtigos.moPreco_Venda >={0} ", precoMin);
                queryTotal += string.Format(" AND tbArtigos.moPreco_Venda >={0}  ", precoMin);
            }

            if (precoMax != null && precoMax >= 0)
            {
                query += string.Format(" AND tbArtigos.moPreco_Venda <={0} ", precoMax);
                queryTotal += string.Format(" AND tbArtigos.moPreco_Venda <={0}  ", precoMax);
            }

            if (inLocalizacao != null && inLocalizacao > 0)
            {
                query += string.Format(" AND tbArtigos.inLocalizacao={0} ", inLocalizacao);
                queryTotal += string.Format(" AND tbArtigos.inLocalizacao={0}  ", inLocalizacao);
            }

            // Only an explicit false hides inactive articles. Both null and true return active and
            // inactive articles alike.
            if (mostraInativos != null && mostraInativos == false)
            {
                query += " AND tbArtigos.loInactivo = 0  ";
                queryTotal += " AND tbArtigos.loInactivo = 0   ";
            }

            // The ORDER BY must come before the OFFSET/FETCH clause appended below, because SQL
            // Server accepts OFFSET only after an ORDER BY.
            query += " ORDER BY tbArtigos.inNumero ";


             // The vehicle count runs only when a brand or model filter is present.
             nrViaturas = 0;
            if (!string.IsNullOrEmpty(marca) || !string.IsNullOrEmpty(modelo))
            {
                // Reads the first column of the first row of the count result and parses it.
                nrViaturas =int.Parse( coneccao.GetRegistos(queryViaturas).Tables[0].Rows[0].ItemArray[0].ToString());
            }

            totalRegistos = 0;
            // Paging needs both values above zero, and pagina is 1-based.
            if (pagina!=null && nRecords!=null && pagina >0 && nRecords > 0)
            {
                pagina = pagina - 1;
                // Example: pagina 3 with nRecords 20 becomes 2, so nrInicial = 40 and rows 41 to
                // 60 are fetched.
                int nrInicial = pagina.Value * nRecords.Value;
                query += string.Format(" OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY ", nrInicial, nRecords);
                // The total is counted without OFFSET, so it covers every filtered row and can
                // drive page counts.
                totalRegistos  = int.Parse(coneccao.GetRegistos(queryTotal).Tables[0].Rows[0].ItemArray[0].ToString());
            }


            // The rows are fetched last, after all filters, ordering and paging have been added to
            // query.
            var registos = (from tabela in coneccao.GetRegistos(query).Tables[0].AsEnumerable()
                            select new ArtigosListagemModel(tabela)).ToList();

            return registos;
        }


        /// <summary>
        /// Overwrites the editable columns of the article identified by modelo.inNumero using named
        /// SQL parameters. It returns true with "OK", or false with "Erro - " followed by the
        /// exception message.
        /// </summary>
        public bool AtualizaRegisto(Model.Zensazo.tbArtigos_Model modelo, out string saiMensagem)
        {
            // "0" is replaced by "OK" or by the error text on every path out of the try.
            saiMensagem = "0";

            var instrucao = new StringBuilder();

            instrucao.Append("UPDATE tbArtigos");
            instrucao.Append("      SET");
            instrucao.Append("         teDesignacao = @teDesignacao");
            instrucao.Append("         ,teReferencia = @teReferencia");
            instrucao.Append("         ,inFamilia = @inFamilia");
            instrucao.Append("         ,inSubFamilia = @inSubFamilia");
            instrucao.Append("         ,teUnidade = @teUnidade");
            instrucao.Append("         ,meObservacoes = @meObservacoes");
            instrucao.Append("         ,byIva = @byIva");
            instrucao.Append("         ,moPreco_Venda = @moPreco_Venda");
            instrucao.Append("         ,nuStock_Real = @nuStock_Real");
            instrucao.Append("         ,teReferencia_Segunda = @teReferencia_Segunda");
            instrucao.Append("         ,loInactivo = @loInactivo");
            instrucao.Append("         ,inLocalizacao = @inLocalizacao");
            instrucao.Append("         ,teLocalizacao = @teLocalizacao");
           
            instrucao.Append("      WHERE");
            instrucao.Append("\t\t        inNumero = @inNumero");
            instrucao.Append("     ");

            var parametros = new List<Connection.ParametrosSql>
            {
                    //where
                    new Connection.ParametrosSql("@inNumero",modelo.inNumero),
                    new Connection.ParametrosSql("@teDesignacao",modelo.teDesignacao),
                    new Connection.ParametrosSql("@teReferencia",modelo.teReferencia),
                    new Connection.ParametrosSql("@inFamilia",modelo.inFamilia.ToString()),
                    new Connection.ParametrosSql("@inSubFamilia",modelo.inSubFamilia.ToString()),
                    new Connection.ParametrosSql("@teUnidade",modelo.teUnidade),
                    new Connection.ParametrosSql("@byIva",modelo.byIva.ToString()),
                    new Connection.ParametrosSql("@moPreco_Venda",modelo.moPreco_Venda),
                    new Connection.ParametrosSql("@nuStock_Real",modelo.nuStock_Real),
                    new Connection.ParametrosSql("@teReferencia_Segunda",modelo.teReferencia_Segunda),
                    new Connection.ParametrosSql("@meObservacoes",modelo.meObservacoes),
                    new Connection.ParametrosSql("@loInactivo",modelo.loInactivo.ToString()),
                    new Connection.ParametrosSql("@inLocalizacao",modelo.inLocalizacao.ToString()),
                    new Connection.ParametrosSql("@teLocalizacao",modelo.teLocalizacao),

            };

            try
            {
                coneccao.SetExecuta(instrucao.ToString(), parametros);
                saiMensagem = "OK";
                return true;
            }
            catch (System.Exception ex)
            {
                saiMensagem = "Erro - " + ex.Message;
                return false;
            }
        }


        /// <summary>
        /// Marks as inactive every article whose teReferencia matches, and zeroes their price and
        /// stock in the same statement.
        /// </summary>
        public bool InativaArtigo(string referencia, out string saiMensagem)
        {
            saiMensagem = "";


            var query = "UPDATE tbArtigos SET loInactivo=1,moPreco_Venda=0,nuStock_Real=0 WHERE teReferencia='"+EscapaTexto(referencia)+"' ";



            try
            {
                coneccao.SetExecuta(query);
                saiMensagem = "OK";
                return true;
            }
            catch (System.Exception ex)
            {
                saiMensagem = "Erro - " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Sets the sale price of one article.
        /// </summary>
        public bool AlteraPreco(int inArtigo,decimal  preco, out string saiMensagem)
        {
            saiMensagem = "";


            // decimal.ToString follows the current culture, so a comma decimal separator is turned
            // into a dot for the SQL literal; for example 12,5 becomes 12.5.
            var query = string.Format("UPDATE tbArtigos SET moPreco_Venda={0} WHERE inNumero={1} ",preco.ToString().Replace(",","."),inArtigo);



            try
            {
                coneccao.SetExecuta(query);
                saiMensagem = "OK";
                return true;
            }
            catch (System.Exception ex)
            {
                saiMensagem = "Erro - " + ex.Message;
                return false;
            }
        }



        /// <summary>
        /// Updates both the location text and the location number of one article in a single
        /// statement.
        /// </summary>
        public bool AlteraLocalizaco(int inArtigo, string localizacao,int inLocalizacao, out string saiMensagem)
        {
            saiMensagem = "";


            var query = string.Format("UPDATE tbArtigos SET teLocalizacao='{0}' ,inLocalizacao={1} WHERE inNumero={2} ", EscapaTexto(localizacao),inLocalizacao, inArtigo);



            try
            {
                coneccao.SetExecuta(query);
                saiMensagem = "OK";
                return true;
            }
            catch (System.Exception ex)
            {
                saiMensagem = "Erro - " + ex.Message;
                return false;
            }
        }


        /// <summary>
        /// Despite the parameter name, this checks teReferencia_Segunda, and it counts only active
        /// articles.
        /// </summary>
        public bool ExisteReferencia(string referencia)
        {


            var query = "SELECT COUNT(*) FROM tbArtigos WHERE teReferencia_Segunda='" + EscapaTexto(referencia) + "' and loInactivo=0";

            var result = coneccao.GetValor(query);

            // The COUNT(*) result comes back as text and is parsed; any count above zero means the
            // reference exists.
            return int.Parse(result) > 0;
        }


        /// <summary>
        /// GetValor returns the stock as text, and the result is true only when it parses to a
        /// positive number.
        /// </summary>
        public bool ExisteStock(int  id)
        {


            var query = string.Format("SELECT nuStock_Real FROM tbArtigos WHERE inNumero={0}", id);

            var result = coneccao.GetValor(query);

            return double.Parse(result)> 0;
        }


        /// <summary>
        /// Reads the sale price as text and returns true only when it parses to a value above zero.
        /// </summary>
        public bool ExistePreco(int  id)
        {


            var query = string.Format("SELECT moPreco_Venda FROM tbArtigos WHERE inNumero={0}", id);

            var result = coneccao.GetValor(query);

            return decimal.Parse(result)> 0;
        }
    }
}
