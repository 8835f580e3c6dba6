/*
 * Integration tests for the vehicle and stock data-access classes. Each test builds a fresh
 * BaseDados, seeds tables with SQL through Executa, and passes its Ligacao connection to
 * ViaturasDal or StocksDal. The returned rows are then compared field by field as tuples or
 * formatted strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dal.Sucata;
using Dal.WsStocks;
using Xunit;

namespace Dal.Tests
{
    public class ViaturasEStocksTests
    {
        /// <summary>
        /// Three vehicles but only two articles: ZZ-00-ZZ has no matching teReferencia, and
        /// EE-33-FF is inactive and created after AA-11-BB, which the Excel test relies on.
        /// </summary>
        static BaseDados ComViaturas()
        {
            var bd = new BaseDados();
            bd.Executa(@"INSERT INTO tbViaturas (teMatricula, teMarca, teModelo, teCilindrada, teCor, teNome, dhData_Matricula, dhData_Livrete, dhData_Criacao, loInactivo, teComplementar_2, teComplementar_3) VALUES
                    ('EE-33-FF', 'Opel', 'Corsa', '1200', 'Azul', 'Rui', '2012-03-04 00:00:00', '2012-03-05 00:00:00', '2024-02-01 10:00:00', 1, '3', '60cv'),
                    ('AA-11-BB', 'Renault', 'Clio', '1500', 'Preto', 'Ana', '2010-05-01 00:00:00', '2010-05-02 00:00:00', '2024-01-01 10:00:00', 0, '5', '75cv'),
                    ('ZZ-00-ZZ', 'Fiat', 'Uno', '1000', 'Branco', 'Rita', '2001-01-01 00:00:00', '2001-01-01 00:00:00', '2023-01-01 10:00:00', 0, '3', '45cv');
                INSERT INTO tbArtigos (inNumero, teReferencia, teReferencia_Segunda, nuStock_Real, teLocalizacao) VALUES (1, 'AA-11-BB', 'V1', 1, 'P1'), (2, 'EE-33-FF', 'V2', 0, 'P2')");
            return bd;
        }

        [Fact]
        public void DevolveDadosViatura_pela_matricula()
        {
            var dal = new ViaturasDal(ComViaturas().Ligacao);

            var viatura = dal.DevolveDadosViatura("AA-11-BB");
            // The power comes from teComplementar_3, and inAno is 2010 from the registration
            // dates.
            Assert.Equal(("AA-11-BB", "Renault", "Clio", 2010, "1500", "75cv", "5", "Preto"),
                (viatura.teMatricula, viatura.teMarca, viatura.teModelo, viatura.inAno, viatura.teCilindrada, viatura.tePotencia, viatura.teComplementar_2, viatura.teCor));
            // A plate that contains an apostrophe and matches nothing must yield null rather than
            // fail.
            Assert.Null(dal.DevolveDadosViatura("O'XX"));
        }

        [Fact]
        public void DevolveViaturasExcel_com_artigo_por_data_de_criacao()
        {
            var linhas = new ViaturasDal(ComViaturas().Ligacao).DevolveViaturasExcel();

            // ZZ-00-ZZ is dropped for lacking an article, and the rest come in ascending
            // dhData_Criacao.
            Assert.Equal(new[] { "AA-11-BB", "EE-33-FF" }, linhas.Select(l => l.Matricula));
            var l0 = linhas[0];
            // Referencia comes from teReferencia_Segunda, not teReferencia.
            Assert.Equal(("Renault", "Ana", new DateTime(2010, 5, 2), new DateTime(2010, 5, 1), "75cv", "V1", 1d, false, "P1", new DateTime(2024, 1, 1, 10, 0, 0)),
                (l0.Marca, l0.Nome, l0.DataLivrete, l0.DataMatricula, l0.Potencia, l0.Referencia, l0.Stock, l0.Inativa, l0.Localizacao, l0.dhData_Criacao));
            Assert.True(linhas[1].Inativa);
        }

        [Fact]
        public void DevolveRegistos_de_stocks_por_datas_tipos_e_historico()
        {
            var bd = new BaseDados();
            // Some rows lie outside the filters: NC and VNC are not requested types, FT4 falls
            // after the period, and the Portes line has no article.
            bd.Executa(@"INSERT INTO tbArtigos (inNumero, teReferencia, nuStock_Real) VALUES (1, 'A1', 5);
                INSERT INTO tbCCCliDocumentos VALUES ('FT', -1), ('FR', -1), ('NC', 1);
                INSERT INTO tbCCForDocumentos VALUES ('VFT', 1), ('VNC', -1);
                INSERT INTO tbVendas_Cabecalhos VALUES ('FT', 1, 'REQ1', '2024-01-01 00:00:00'), ('FR', 2, '', '2024-01-31 23:59:59'), ('NC', 3, '', '2024-01-15 00:00:00'), ('FT', 4, '', '2024-02-01 00:00:00');
                INSERT INTO tbVendas_Linhas VALUES ('FT', 1, 1, 'A1', 'Farol', 2), ('FT', 1, -1, '', 'Portes', 1), ('FR', 2, 1, 'A1', 'Farol', 1), ('NC', 3, 1, 'A1', 'Farol', 1), ('FT', 4, 1, 'A1', 'Farol', 1);
                INSERT INTO tbCompras_Cabecalhos VALUES ('VFT', 1, '2024-01-10 00:00:00'), ('VNC', 2, '2024-01-10 00:00:00');
                INSERT INTO tbCompras_Linhas VALUES ('VFT', 1, 1, 'A1', 'Farol', 4), ('VNC', 2, 1, 'A1', 'Farol', 1)");
            // The second argument writes into Zensazo_Historico, so FT9 must come back with Apgado
            // 1.
            bd.Executa(@"INSERT INTO tbVendas_Cabecalhos VALUES ('FT', 9, 'REQ9', '2024-01-20 00:00:00');
                INSERT INTO tbVendas_Linhas VALUES ('FT', 9, 1, 'A1', 'Farol', 3)", "Zensazo_Historico");

            // FR2 is stamped at the period's last second, which checks that the upper bound is
            // inclusive.
            var linhas = new StocksDal(bd.Ligacao).DevolveRegistos(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31, 23, 59, 59),
                new List<string> { "FT", "FR" }, new List<string> { "VFT" });

            // Expected order is current sales, then purchases, then history; inResumo_Sinal
            // repeats the type's sign (FT -1, VFT 1) and DocVenda is 1 only for sales.
            Assert.Equal(new[] { "FT1 REQ1 -1 2 1 0", "FR2  -1 1 1 0", "VFT1  1 4 0 0", "FT9 REQ9 -1 3 1 1" },
                linhas.Select(l => $"{l.teDocumento_Tipo}{l.inDocumento_Numero} {l.teRequisicao} {l.inResumo_Sinal} {l.nuQuantidade} {l.DocVenda} {l.Apgado}"));
            // Every row, sale or purchase, carries the article's fields and its current stock of
            // 5.
            Assert.All(linhas, l => Assert.Equal((1, "A1", "Farol", 5d), (l.inArtigo, l.teReferencia, l.teDescricao, l.nuStock_Real)));
        }
    }
}
