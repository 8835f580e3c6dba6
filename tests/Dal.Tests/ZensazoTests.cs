/*
 * Integration tests for the Zensazo data-access classes, each run on a fresh BaseDados. Rows are
 * seeded with Executa or through the DAL's own AdicionaRegisto, and every read passes the table's
 * SQL text, loaded by Query, to DevolveRegistos. The tests pin down that a code of 0 and null or
 * empty text mean no filter, how text filters match, and how two paging arguments trim the rows
 * and fill Total.
 */
using System;
using System.Linq;
using Dal.Zensazo;
using Model.Zensazo;
using Xunit;

namespace Dal.Tests
{
    public class ZensazoTests
    {
        /// <summary>
        /// Reads the SQL file named after the table; for example, "tbTerceiros" loads
        /// Zensazo/Querys/tbTerceiros.sql.
        /// </summary>
        static string Query(string tabela) => BaseDados.Ficheiro("Zensazo/Querys/" + tabela + ".sql");

        [Fact]
        public void tbClientes_Contactos_DevolveRegistos_do_cliente()
        {
            var bd = new BaseDados();
            bd.Executa("INSERT INTO tbClientes_Contactos VALUES (5, 'Ana', '210000000', 'ana@exemplo.pt'), (6, 'Rui', '220000000', 'rui@exemplo.pt'), (5, 'Eva', '', '')");
            var dal = new tbClientes_Contactos_Dal(bd.Ligacao);

            var contactos = dal.DevolveRegistos(5, Query("tbClientes_Contactos"));

            Assert.Equal(new[] { "5 Ana 210000000 ana@exemplo.pt", "5 Eva  " }, contactos.Select(c => $"{c.inCliente} {c.teNome} {c.teTelefone} {c.teMail}"));
            // A client number of 0 turns the filter off and returns all three rows.
            Assert.Equal(3, dal.DevolveRegistos(0, Query("tbClientes_Contactos")).Count);
        }

        /// <summary>
        /// Builds a filled-in model; teFax and meObservacoes are left unset and are expected back
        /// as empty strings.
        /// </summary>
        static tbTerceiros_Model Terceiro(string nome, string contribuinte) => new tbTerceiros_Model
        {
            teNome = nome, teMorada = "Rua 1", teContribuinte = contribuinte, teTelefone = "210000000", teMail = "geral@exemplo.pt", byMoeda = 1,
            teMoeDescricao = "Euro", dhDatCriacao = new DateTime(2024, 2, 3, 14, 5, 0), dhDatEntrada = new DateTime(2024, 2, 4), loSuspenso = true, inLocalidade = 3, inCodigo_Postal = 1000
        };

        [Fact]
        public void tbTerceiros_AdicionaRegisto_da_o_codigo_seguinte()
        {
            var bd = new BaseDados();
            var dal = new tbTerceiros_Dal(bd.Ligacao);

            // On an empty table the first add returns code 1 and the next returns 2, so the code
            // comes from the DAL rather than the model.
            Assert.Equal((1, "OK"), (dal.AdicionaRegisto(Terceiro("Sucatas Lda", "500000001"), out string mensagem), mensagem));
            Assert.Equal(2, dal.AdicionaRegisto(Terceiro("Pecas SA", "500000002"), out mensagem));

            // The first argument filters by code; the four nulls apply no other filter and no
            // paging, which leaves Total at 0.
            var t = dal.DevolveRegistos(1, null, null, null, null, Query("tbTerceiros")).Single();
            Assert.Equal((1, "Sucatas Lda", "Rua 1", "500000001", "", (byte)1, "Euro", new DateTime(2024, 2, 3, 14, 5, 0), new DateTime(2024, 2, 4), "", true, 3, 1000, false, 0),
                (t.inCodigo, t.teNome, t.teMorada, t.teContribuinte, t.teFax, t.byMoeda, t.teMoeDescricao, t.dhDatCriacao, t.dhDatEntrada, t.meObservacoes, t.loSuspenso, t.inLocalidade, t.inCodigo_Postal, t.loAlterado, t.Total));
        }

        [Fact]
        public void tbTerceiros_AdicionaRegisto_sem_datas_da_erro_e_nada_escreve()
        {
            var dal = new tbTerceiros_Dal(new BaseDados().Ligacao);
            dal.AdicionaRegisto(Terceiro("Sucatas Lda", "500000001"), out _);

            // A model with only a name makes AdicionaRegisto return 0 with an "Erro - " message,
            // and the listing below shows that no row was written.
            Assert.Equal(0, dal.AdicionaRegisto(new tbTerceiros_Model { teNome = "Sem datas" }, out string mensagem));
            Assert.StartsWith("Erro - ", mensagem);
            Assert.Equal(new[] { "Sucatas Lda" }, dal.DevolveRegistos(0, null, null, null, null, Query("tbTerceiros")).Select(t => t.teNome));
        }

        [Fact]
        public void tbTerceiros_AtualizaRegisto()
        {
            var bd = new BaseDados();
            var dal = new tbTerceiros_Dal(bd.Ligacao);
            dal.AdicionaRegisto(Terceiro("Sucatas Lda", "500000001"), out _);
            var modelo = Terceiro("Sucatas & Filhos", "500000009");
            // The code selects the row to update, and both flags are changed to check that each
            // boolean is written.
            modelo.inCodigo = 1;
            modelo.loSuspenso = false;
            modelo.loAlterado = true;

            Assert.True(dal.AtualizaRegisto(modelo, out string mensagem));

            var t = dal.DevolveRegistos(0, null, null, null, null, Query("tbTerceiros")).Single();
            Assert.Equal(("OK", "Sucatas & Filhos", "500000009", false, true), (mensagem, t.teNome, t.teContribuinte, t.loSuspenso, t.loAlterado));
        }

        [Fact]
        public void tbTerceiros_DevolveRegistos_filtros_e_paginas_com_total()
        {
            var bd = new BaseDados();
            var dal = new tbTerceiros_Dal(bd.Ligacao);
            foreach (var (nome, nif) in new[] { ("Sucatas Lda", "500000001"), ("Pecas SA", "500000002"), ("Sucatas Norte", "600000003") })
                dal.AdicionaRegisto(Terceiro(nome, nif), out _);
            string query = Query("tbTerceiros");

            // An empty name, like null, does not filter.
            Assert.Equal(new[] { 2 }, dal.DevolveRegistos(2, "", null, null, null, query).Select(t => t.inCodigo));
            // The name match ignores case and matches part of the text: "sucatas" finds codes 1
            // and 3.
            Assert.Equal(new[] { 1, 3 }, dal.DevolveRegistos(0, "sucatas", null, null, null, query).Select(t => t.inCodigo));
            // Adding the contribuinte fragment "5000" leaves only code 1, because 600000003 does
            // not contain it.
            Assert.Equal(new[] { 1 }, dal.DevolveRegistos(0, "sucatas", "5000", null, null, query).Select(t => t.inCodigo));
            // With the paging pair 1 and 0 no page is cut and Total stays 0.
            Assert.Equal(new[] { "1 0", "2 0", "3 0" }, dal.DevolveRegistos(0, null, null, 1, 0, query).Select(t => t.inCodigo + " " + t.Total));
            // With 2 and 2 the second page of two holds only the third row, and Total counts all
            // three matches.
            Assert.Equal(new[] { "3 3" }, dal.DevolveRegistos(0, null, null, 2, 2, query).Select(t => t.inCodigo + " " + t.Total));
        }

        [Fact]
        public void tbTipo_Servico_DevolveRegistos_por_codigo_e_descricao()
        {
            var bd = new BaseDados();
            // Inserted out of order to show that results come sorted by code.
            bd.Executa("INSERT INTO tbTipo_Servico VALUES (2, 'Reboque'), (1, 'Abate'), (3, 'Reboque pesado')");
            var dal = new tbTipo_Servico_Dal(bd.Ligacao);

            Assert.Equal(new[] { "1 Abate", "2 Reboque", "3 Reboque pesado" }, dal.DevolveRegistos(null, 0, Query("tbTipo_Servico")).Select(t => t.inCodigo + " " + t.teDescricao));
            Assert.Equal(new[] { 2, 3 }, dal.DevolveRegistos("boque", 0, Query("tbTipo_Servico")).Select(t => t.inCodigo));
            // The code and description filters combine, leaving only code 3.
            Assert.Equal(new[] { 3 }, dal.DevolveRegistos("boque", 3, Query("tbTipo_Servico")).Select(t => t.inCodigo));
        }

        [Fact]
        public void tbTipos_Contas_DevolveRegistos_filtros_e_paginas_com_total()
        {
            var bd = new BaseDados();
            bd.Executa("INSERT INTO tbTipos_Contas VALUES (3, 'Prazo'), (1, 'Ordem'), (2, 'Poupanca prazo')");
            var dal = new tbTipos_Contas_Dal(bd.Ligacao);
            string query = Query("tbTipos_Contas");

            Assert.Equal(new[] { "1 Ordem 0", "2 Poupanca prazo 0", "3 Prazo 0" }, dal.DevolveRegistos(0, null, null, null, query).Select(t => $"{t.byCodigo} {t.teDescricao} {t.Total}"));
            // "prazo" matches both "Prazo" and "Poupanca prazo", ignoring case.
            Assert.Equal(new[] { 2, 3 }, dal.DevolveRegistos(0, "prazo", null, null, query).Select(t => (int)t.byCodigo));
            Assert.Equal(new[] { 1 }, dal.DevolveRegistos(1, "", null, null, query).Select(t => (int)t.byCodigo));
            // The same paging pair as for tbTerceiros returns the third row with Total 3.
            Assert.Equal(new[] { "3 3" }, dal.DevolveRegistos(0, null, 2, 2, query).Select(t => t.byCodigo + " " + t.Total));
        }
    }
}
