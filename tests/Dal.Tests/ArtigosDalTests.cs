/*
 * Checks the article data access class against a fresh database per test, filled by ComArtigos
 * with three articles and their families, catalog fields, images, publications, definitions and
 * vehicles. Each test calls one ArtigosDal method and compares the result with values traced from
 * that data. Lista reduces listings to article numbers, and Linhas reduces table contents to text.
 * Methods the web app calls during a request run through Pedido.Corre, which hosts them in an HTTP
 * request in another application domain and passes only the connection string across.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Dal.Sucata;
using Model.Zensazo;
using Xunit;

namespace Dal.Tests
{
    public class ArtigosDalTests
    {
        // Articles 1 and 2 share a plate reference; 3 is inactive with no price or stock.
        static BaseDados ComArtigos()
        {
            var bd = new BaseDados();
            // Article 2 points at VAT code 9, which has no tbIva row, so its rate comes back as 0.
            // Article 1's images are inserted with b.jpg first, so tests expecting a.jpg show the
            // pick does not follow insertion order. Publication 5 holds only article 2. Of the
            // three vehicles GG-44-HH is inactive, so a Renault Clio search counts one vehicle and
            // a Renault search counts two.
            bd.Executa(@"INSERT INTO tbIva VALUES (2, 23);
                INSERT INTO tbArtigos (inNumero, teReferencia, teReferencia_Segunda, teDesignacao, teUnidade, inFamilia, inSubFamilia, byIva, moPreco_Venda, nuStock_Real, teLocalizacao, inLocalizacao, loInactivo, loMilAnuncios, meObservacoes) VALUES
                    (1, 'AA-11-BB', 'REF 1', 'Farol', 'UN', 1, 1, 2, 12.5, 3, 'P1', 1, 0, 1, 'lado esquerdo'),
                    (2, 'AA-11-BB', 'REF2', 'Porta', 'UN', 1, 2, 9, 40, 1, 'P2', 2, 0, 0, ''),
                    (3, 'CC-22-DD', 'REF3', 'Motor', 'UN', 2, 1, 2, 0, 0, 'P3', 1, 1, 1, '');
                INSERT INTO tbFamilias VALUES (1, 'Iluminacao'), (2, 'Motor');
                INSERT INTO tbSubFamilias VALUES (1, 1, 'Farois'), (1, 2, 'Portas'), (2, 1, 'Blocos');
                INSERT INTO tbWebS_CatalogosArtigos (inArtigo, teCampo1, teCampo2, teCampo3) VALUES (1, 'Renault', 'Clio', 'XR 200'), (3, 'Opel', 'Corsa', '');
                INSERT INTO tbWebS_ArtigosImagens VALUES (1, 2, 'b.jpg'), (1, 1, 'a.jpg');
                INSERT INTO tbWebS_PublicacoesArtigos VALUES (5, 2);
                INSERT INTO tbWebS_CatalogosDefinicoes VALUES (1, 1, 'Faro', 'Faro izquierdo', 2), (1, 2, 'Puerta', 'Puerta', 10), (2, 1, 'Motor', 'Motor', 90);
                INSERT INTO tbViaturas (teMatricula, teMarca, teModelo, loInactivo) VALUES ('AA-11-BB', 'Renault', 'Clio', 0), ('EE-33-FF', 'Renault', 'Megane', 0), ('GG-44-HH', 'Renault', 'Clio', 1)");
            return bd;
        }

        /// <summary>
        /// Runs the listing without paging: the two nulls after modelo sit where the paging test
        /// passes 2, 2. It returns the article numbers in the order the listing gives them, so
        /// assertions also check that order.
        /// </summary>
        static int[] Lista(BaseDados bd, int id = 0, string referencia = null, string referenciaSegunda = null, int? idFamilia = null, int? idSubFamilia = null,
            string marca = null, string modelo = null, int? qtdMin = null, int? qtdMax = null, int? precoMin = null, int? precoMax = null,
            int? inLocalizacao = null, int? idPublicado = null, int? idNaoPublicado = null, bool? mostraInativos = null, string livre = null)
        {
            return new ArtigosDal(bd.Ligacao).DevolveListagemArtigos(id, referencia, referenciaSegunda, idFamilia, idSubFamilia, marca, modelo, null, null,
                qtdMin, qtdMax, precoMin, precoMax, inLocalizacao, idPublicado, idNaoPublicado, mostraInativos, livre, out _, out _).Select(a => a.inNumero).ToArray();
        }

        [Fact]
        public void DevolveRegisto_com_taxa_sem_taxa_e_inexistente()
        {
            var dal = new ArtigosDal(ComArtigos().Ligacao);

            var artigo = dal.DevolveRegisto(1);
            Assert.Equal(("AA-11-BB", "REF 1", "Farol", 3d, 12.5m, 1, 1, 23d, 1),
                (artigo.teReferencia, artigo.teReferencia_Segunda, artigo.teDesignacao, artigo.nuStock_Real, artigo.moPreco_Venda, artigo.inFamilia, artigo.inSubFamilia, artigo.nuTaxa, artigo.inNumero));
            // Article 2's VAT code 9 has no tbIva row, and the rate falls back to 0 rather than
            // failing.
            Assert.Equal(0d, dal.DevolveRegisto(2).nuTaxa);
            // An unknown article number gives null, not an empty model.
            Assert.Null(dal.DevolveRegisto(99));
        }

        [Fact]
        public void DevolveListagemArtigosExcel_por_familia_e_subfamilia()
        {
            var linhas = new ArtigosDal(ComArtigos().Ligacao).DevolveListagemArtigosExcel();

            // Rows come in article number order.
            Assert.Equal(new[] { 1, 2, 3 }, linhas.Select(l => l.Numero));
            // Campo4 is expected as an empty string although the data sets only teCampo1 to
            // teCampo3.
            Assert.Equal(("Iluminacao", "Farois", "Renault", "XR 200", "", 12.5m, "P1"), (linhas[0].Familia, linhas[0].SubFamilia, linhas[0].Campo1, linhas[0].Campo3, linhas[0].Campo4, linhas[0].Preco, linhas[0].Localizacao));
            // Article 2 has no catalog row, yet it still appears, with Campo1 as an empty string.
            Assert.Equal("", linhas[1].Campo1);
        }

        [Fact]
        public void DevolveListagemArtigosMilAnuncios_so_ativos_marcados_com_stock_e_preco()
        {
            // Only article 1 qualifies: article 2 has loMilAnuncios 0, and article 3 is flagged
            // but inactive, with zero price and stock.
            var artigo = Assert.Single(new ArtigosDal(ComArtigos().Ligacao).DevolveListagemArtigosMilAnuncios());

            // Designacao, Descricao and Peso come from the tbWebS_CatalogosDefinicoes row whose
            // first two values match article 1's family 1 and subfamily 1.
            Assert.Equal((1, "AA-11-BB", "REF 1", "Faro", "Faro izquierdo", 12.5m, 3d, 2), (artigo.inNumero, artigo.Referencia, artigo.ReferenciaSegunda, artigo.Designacao, artigo.Descricao, artigo.Preco, artigo.Stock, artigo.Peso));
        }

        [Fact]
        public void DevolveListagemArtigos_filtros()
        {
            var bd = ComArtigos();

            Assert.Equal(new[] { 1, 2, 3 }, Lista(bd));
            Assert.Equal(new[] { 3 }, Lista(bd, id: 3));
            Assert.Equal(new[] { 1, 2 }, Lista(bd, referencia: "AA-11-BB"));
            // 'ref1' finds 'REF 1', so the second reference is compared ignoring case and spaces.
            Assert.Equal(new[] { 1 }, Lista(bd, referenciaSegunda: "ref1"));
            Assert.Equal(new[] { 3 }, Lista(bd, idFamilia: 2));
            // Subfamily numbers repeat across families, so subfamily 2 inside family 1 narrows the
            // result to article 2.
            Assert.Equal(new[] { 2 }, Lista(bd, idFamilia: 1, idSubFamilia: 2));
            // 'Ren ault' still matches article 1, which has the catalog brand Renault. Article 2,
            // which has no catalog row, is not returned.
            Assert.Equal(new[] { 1, 3 }, Lista(bd, marca: "Ren ault").Concat(Lista(bd, modelo: "Corsa")));
            // The range 1 to 2 keeps article 2 (stock 1) and drops article 1 (stock 3).
            Assert.Equal(new[] { 2 }, Lista(bd, qtdMin: 1, qtdMax: 2));
            // A zero price maximum is applied, unlike a zero id or family: it keeps only article 3
            // at price 0, while 10 to 20 keeps article 1 at 12.5.
            Assert.Equal(new[] { 3, 1 }, Lista(bd, precoMax: 0).Concat(Lista(bd, precoMin: 10, precoMax: 20)));
            Assert.Equal(new[] { 2 }, Lista(bd, inLocalizacao: 2));
            // The not-published filter returns the two articles outside publication 5.
            Assert.Equal(new[] { 2, 1, 3 }, Lista(bd, idPublicado: 5).Concat(Lista(bd, idNaoPublicado: 5)));
            // false hides the inactive article 3.
            Assert.Equal(new[] { 1, 2 }, Lista(bd, mostraInativos: false));
            // Free text ignores spaces: 'ladoesq' hits the observation 'lado esquerdo', and
            // 'XR200' hits the catalog value 'XR 200', both on article 1.
            Assert.Equal(new[] { 1, 1 }, Lista(bd, livre: "ladoesq").Concat(Lista(bd, livre: "XR200")));
            // Values of zero or below, an empty reference and mostraInativos true apply no filter,
            // so all three articles return.
            Assert.Equal(new[] { 1, 2, 3 }, Lista(bd, id: -1, idFamilia: 0, inLocalizacao: 0, qtdMin: -1, mostraInativos: true, referencia: ""));
        }

        [Fact]
        public void DevolveListagemArtigos_pagina_total_e_viaturas()
        {
            var dal = new ArtigosDal(ComArtigos().Ligacao);

            // Page 2 of size 2 holds only the third article. The total still counts all 3, and the
            // vehicle count is 0 with no brand given.
            var pagina = dal.DevolveListagemArtigos(0, null, null, null, null, null, null, 2, 2, null, null, null, null, null, null, null, null, null, out int total, out int viaturas);
            Assert.Equal((3, 3, 0), (Assert.Single(pagina).inNumero, total, viaturas));

            var lista = dal.DevolveListagemArtigos(0, null, null, null, null, "Renault", "Clio", null, null, null, null, null, null, null, null, null, null, null, out total, out viaturas);
            var artigo = Assert.Single(lista);
            // Without paging the total comes back as 0. Only active vehicles of that brand and
            // model count, so GG-44-HH is left out.
            Assert.Equal((0, 1), (total, viaturas));
            // Imagem is 'a.jpg', not the 'b.jpg' inserted first, and the VAT rate arrives through
            // VAT code 2.
            Assert.Equal(("Farol", 23d, "P1", 1, false, "lado esquerdo", 0, "a.jpg"), (artigo.teDesignacao, artigo.nuTaxa, artigo.teLocalizacao, artigo.inLocalizacao, artigo.loInactivo, artigo.meObservacoes, artigo.NrViaturas, artigo.Imagem));
            dal.DevolveListagemArtigos(0, null, null, null, null, "Renault", null, null, null, null, null, null, null, null, null, null, null, null, out total, out viaturas);
            // With a brand only, both active Renault vehicles count, the Clio and the Megane.
            Assert.Equal(2, viaturas);
        }

        [Fact]
        public void AtualizaRegisto_grava_todas_as_colunas()
        {
            var bd = ComArtigos();
            // Every field differs from article 2's inserted values, so each column write is
            // checked.
            var modelo = new tbArtigos_Model { inNumero = 2, teDesignacao = "Porta frente", teReferencia = "XX-99-YY", inFamilia = 2, inSubFamilia = 1, teUnidade = "CX", byIva = 2,
                moPreco_Venda = 15.75m, nuStock_Real = 4, teReferencia_Segunda = "R2", meObservacoes = "nova", loInactivo = true, inLocalizacao = 7, teLocalizacao = "Q7" };

            Assert.True(new ArtigosDal(bd.Ligacao).AtualizaRegisto(modelo, out string mensagem));

            Assert.Equal("OK", mensagem);
            // Money reads back with four decimals and the bit column reads back as True, through
            // the invariant formatting in Linhas.
            Assert.Equal("Porta frente|XX-99-YY|2|1|CX|2|15.7500|4|R2|nova|True|7|Q7", Linhas(bd, "teDesignacao, teReferencia, inFamilia, inSubFamilia, teUnidade, byIva, " +
                "moPreco_Venda, nuStock_Real, teReferencia_Segunda, meObservacoes, loInactivo, inLocalizacao, teLocalizacao", "WHERE inNumero = 2"));
        }

        [Fact]
        public void AtualizaRegisto_com_erro_devolve_falso_e_a_mensagem()
        {
            var bd = ComArtigos();
            bd.Executa("DROP TABLE tbArtigos");

            // The failure comes back as false plus a message, not as an exception.
            Assert.False(new ArtigosDal(bd.Ligacao).AtualizaRegisto(new tbArtigos_Model(), out string mensagem));
            Assert.StartsWith("Erro - ", mensagem);
            Assert.Contains("tbArtigos", mensagem);
        }

        [Fact]
        public void InativaArtigo_num_pedido()
        {
            var bd = ComArtigos();

            // The lambda captures nothing and gets the connection string as its argument, because
            // it must cross into the hosted application's domain. It joins the result and the
            // message, so 'TrueOK' means success with message OK.
            Assert.Equal("TrueOK", Pedido.Corre(BaseDados.PastaNova(), bd.Ligacao, ligacao => new ArtigosDal(ligacao).InativaArtigo("AA-11-BB", out string m) + m));

            // Articles 1 and 2 share the reference, so both become inactive with price and stock
            // set to zero. Article 3 already was.
            Assert.Equal("True|0.0000|0;True|0.0000|0;True|0.0000|0", Linhas(bd, "loInactivo, moPreco_Venda, nuStock_Real"));
        }

        [Fact]
        public void AlteraPreco_num_pedido()
        {
            var bd = ComArtigos();

            Assert.Equal("TrueOK", Pedido.Corre(BaseDados.PastaNova(), bd.Ligacao, ligacao => new ArtigosDal(ligacao).AlteraPreco(2, 9.95m, out string m) + m));

            // Only article 2's price changes.
            Assert.Equal("12.5000;9.9500;0.0000", Linhas(bd, "moPreco_Venda"));
        }

        [Fact]
        public void AlteraLocalizaco_num_pedido()
        {
            var bd = ComArtigos();

            // The apostrophe in 'O'Neil' checks that the location text reaches the row intact.
            Assert.Equal("TrueOK", Pedido.Corre(BaseDados.PastaNova(), bd.Ligacao, ligacao => new ArtigosDal(ligacao).AlteraLocalizaco(1, "O'Neil", 9, out string m) + m));

            Assert.Equal("O'Neil|9;P2|2;P3|1", Linhas(bd, "teLocalizacao, inLocalizacao"));
        }

        [Fact]
        public void ExisteReferencia_Stock_e_Preco()
        {
            var bd = ComArtigos();
            // A fractional stock of 0.5 must still count as stock.
            bd.Executa("UPDATE tbArtigos SET nuStock_Real = 0.5 WHERE inNumero = 2");
            var dal = new ArtigosDal(bd.Ligacao);

            // REF3 is reported absent although article 3 has it; that article is inactive.
            Assert.Equal(new[] { true, false, false }, new[] { dal.ExisteReferencia("REF2"), dal.ExisteReferencia("REF3"), dal.ExisteReferencia("REF9") });
            Assert.Equal(new[] { true, true, false }, new[] { dal.ExisteStock(1), dal.ExisteStock(2), dal.ExisteStock(3) });
            Assert.Equal(new[] { true, false }, new[] { dal.ExistePreco(1), dal.ExistePreco(3) });
        }

        /// <summary>
        /// Selects the given columns from tbArtigos ordered by article number and flattens them.
        /// Values are joined with '|' and rows with ';', using invariant culture so decimals print
        /// with a dot.
        /// </summary>
        static string Linhas(BaseDados bd, string colunas, string onde = "") =>
            string.Join(";", new Connection(bd.Ligacao).GetRegistos("SELECT " + colunas + " FROM tbArtigos " + onde + " ORDER BY inNumero").Tables[0].Rows.Cast<DataRow>()
                .Select(r => string.Join("|", r.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))));
    }
}
