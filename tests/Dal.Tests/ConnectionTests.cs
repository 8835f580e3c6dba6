/*
 * Exercises Connection: how QueryBuilder turns filter placeholders into SQL text and parameters,
 * the read and write helpers against a fresh database, and the logging of executed queries. The
 * QueryBuilder tests compare the rewritten query text exactly, spaces included. Some tests run the
 * call inside an HTTP request hosted on a new folder. There,
 * Configuracoes/Online/Configuracoes.xml and a QuerysExecutadas folder decide whether queries are
 * written to files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Dal.Tests
{
    public class ConnectionTests
    {
        static List<Connection.ParametrosSql> Constroi(string query, out string resultado, params (string, object)[] filtros)
        {
            resultado = query;
            return new Connection("").QueryBuilder("t", filtros.ToList(), ref resultado);
        }

        [Fact]
        public void QueryBuilder_texto_lista_contida_e_vazio()
        {
            // LISTA splits the value at ';' and writes each item as a quoted literal, doubling the
            // apostrophe in O'B, so it adds no parameter. CONTIDA becomes a LIKE with % on both
            // sides, and a plain string becomes an equality. Empty and null values remove their
            // placeholder and add no parameter.
            var p = Constroi("WHERE 1=1 @a @b @c @d @e", out string query,
                ("a|LISTA", "X;O'B"), ("b|CONTIDA", "ana"), ("c", "igual"), ("d", ""), ("e", null));

            Assert.Equal("WHERE 1=1  AND t.a IN ('X','O''B')   AND t.b  LIKE '%' +@b+'%'  AND t.c  = @c  ", query);
            Assert.Equal(new[] { "@b=ana", "@c=igual" }, p.Select(x => x.Parametro + "=" + x.Valor));
        }

        [Fact]
        public void QueryBuilder_numeros_e_booleanos_acima_de_zero()
        {
            // Numbers count only above zero, so 0 and -1 are dropped. true becomes parameter value
            // 1, and false is dropped like zero.
            var p = Constroi("WHERE 1=1 @a @b @c @d @e", out string query,
                ("a", 5), ("b", 0), ("c", -1m), ("d", true), ("e", false));

            Assert.Equal("WHERE 1=1  AND t.a = @a    AND t.d = @d ", query);
            Assert.Equal(new[] { "@a=5", "@d=1" }, p.Select(x => x.Parametro + "=" + x.Valor));
        }

        [Fact]
        public void QueryBuilder_datas_maior_limite_superior_e_minima()
        {
            var data = new DateTime(2024, 2, 3, 14, 5, 0);
            // MAIOR makes a date a lower bound (>=), and a plain date is an upper bound (<=).
            // DateTime.MinValue counts as no value. Dates are passed as 'yyyy-MM-ddTHH:mm:ss'
            // text.
            var p = Constroi("WHERE 1=1 @a @b @c", out string query,
                ("a|MAIOR", data), ("b", data), ("c", DateTime.MinValue));

            Assert.Equal("WHERE 1=1  AND t.a >= @a   AND t.b <= @b  ", query);
            Assert.Equal(new[] { "@a=2024-02-03T14:05:00", "@b=2024-02-03T14:05:00" }, p.Select(x => x.Parametro + "=" + x.Valor));
        }

        [Fact]
        public void GetRegistos_sem_parametros()
        {
            var bd = new BaseDados();
            bd.Executa("INSERT INTO tbTipo_Servico VALUES (1, 'Reboque'); INSERT INTO tbTipo_Servico VALUES (2, 'Abate')");

            var tabela = new Connection(bd.Ligacao).GetRegistos("SELECT inCodigo, teDescricao FROM tbTipo_Servico ORDER BY inCodigo").Tables[0];

            // Values keep their column types: the code compares equal to the int 1, not to the
            // text '1' or a long.
            Assert.Equal(new object[] { 1, "Reboque", 2, "Abate" }, tabela.Rows.Cast<System.Data.DataRow>().SelectMany(r => r.ItemArray));
        }

        [Fact]
        public void GetRegistos_com_parametros()
        {
            var bd = new BaseDados();
            bd.Executa("INSERT INTO tbTipo_Servico VALUES (1, 'Reboque'); INSERT INTO tbTipo_Servico VALUES (2, 'Abate')");

            var tabela = new Connection(bd.Ligacao).GetRegistos("SELECT teDescricao FROM tbTipo_Servico WHERE inCodigo = @inCodigo",
                new List<Connection.ParametrosSql> { new Connection.ParametrosSql("@inCodigo", 2) }).Tables[0];

            Assert.Equal("Abate", Assert.Single(tabela.Rows.Cast<System.Data.DataRow>())[0]);
        }

        [Fact]
        public void GetValor_da_primeira_coluna_ou_vazio()
        {
            var bd = new BaseDados();
            bd.Executa("INSERT INTO tbTipo_Servico VALUES (3, 'Reboque')");
            var conn = new Connection(bd.Ligacao);

            // The first column of the first row comes back as text, '3'.
            Assert.Equal("3", conn.GetValor("SELECT inCodigo, teDescricao FROM tbTipo_Servico"));
            // With no row the result is an empty string rather than null.
            Assert.Equal("", conn.GetValor("SELECT inCodigo FROM tbTipo_Servico WHERE inCodigo = 9"));
            // The parameter is passed as the string '3' against the integer column.
            Assert.Equal("Reboque", conn.GetValor("SELECT teDescricao FROM tbTipo_Servico WHERE inCodigo = @inCodigo",
                new List<Connection.ParametrosSql> { new Connection.ParametrosSql("@inCodigo", "3") }));
        }

        [Fact]
        public void GetTemRegistos_com_e_sem_linhas()
        {
            var bd = new BaseDados();
            bd.Executa("INSERT INTO tbTipo_Servico VALUES (3, 'Reboque')");
            var conn = new Connection(bd.Ligacao);
            var p = new List<Connection.ParametrosSql> { new Connection.ParametrosSql("@inCodigo", "4") };

            Assert.True(conn.GetTemRegistos("SELECT 1 FROM tbTipo_Servico WHERE inCodigo = 3"));
            // Code 4 has no row, so the parameterised query finds nothing.
            Assert.False(conn.GetTemRegistos("SELECT 1 FROM tbTipo_Servico WHERE inCodigo = @inCodigo", p));
        }

        [Fact]
        public void SetExecuta_com_parametros_devolve_a_primeira_coluna_como_int()
        {
            var bd = new BaseDados();
            var p = new List<Connection.ParametrosSql> { new Connection.ParametrosSql("@inCodigo", 7), new Connection.ParametrosSql("@teDescricao", "Abate") };

            // The batch inserts and then selects, and SetExecuta returns the first column the
            // batch yields, converted to int.
            int resultado = new Connection(bd.Ligacao).SetExecuta("INSERT INTO tbTipo_Servico VALUES (@inCodigo, @teDescricao); SELECT MAX(inCodigo) FROM tbTipo_Servico", p);

            Assert.Equal(7, resultado);
            Assert.Equal("Abate", bd.Valor("SELECT teDescricao FROM tbTipo_Servico WHERE inCodigo = 7"));
        }

        [Fact]
        public void SetExecuta_num_pedido()
        {
            var bd = new BaseDados();
            bd.Executa("INSERT INTO tbTipo_Servico VALUES (3, 'Reboque')");

            // Runs the update within an HTTP request, as the web app calls it. The lambda returns
            // null because only the stored change is checked afterwards.
            Pedido.Corre(BaseDados.PastaNova(), bd.Ligacao, ligacao =>
            {
                new Connection(ligacao).SetExecuta("UPDATE tbTipo_Servico SET teDescricao = 'Abate' WHERE inCodigo = 3");
                return null;
            });

            Assert.Equal("Abate", bd.Valor("SELECT teDescricao FROM tbTipo_Servico"));
        }

        /// <summary>
        /// Builds a new folder whose configuration file sets Global_GuardaQueryExecutadas to the
        /// given value.
        /// </summary>
        static string PastaComConfiguracao(string valor)
        {
            string pasta = BaseDados.PastaNova();
            Directory.CreateDirectory(Path.Combine(pasta, "Configuracoes", "Online"));
            File.WriteAllText(Path.Combine(pasta, "Configuracoes", "Online", "Configuracoes.xml"),
                "<Configuracoes><Configuracao Chave=\"Global_GuardaQueryExecutadas\" Valor=\"" + valor + "\" /></Configuracoes>");
            return pasta;
        }

        [Fact]
        public void Regista_as_querys_quando_a_configuracao_o_pede()
        {
            var bd = new BaseDados();
            string pasta = PastaComConfiguracao("true");
            // The QuerysExecutadas folder is created so the log file can be looked for there.
            Directory.CreateDirectory(Path.Combine(pasta, "QuerysExecutadas"));

            Pedido.Corre(pasta, bd.Ligacao, ligacao => new Connection(ligacao).GetRegistos("SELECT teDescricao FROM tbTipo_Servico WHERE inCodigo = @inCodigo",
                new List<Connection.ParametrosSql> { new Connection.ParametrosSql("@inCodigo", "3") }));

            // One read writes exactly one file ending in _GET.sql. It holds the query text and
            // each parameter as 'Parametro:@name;Valor:value;'.
            string registo = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(pasta, "QuerysExecutadas"), "*_GET.sql")));
            Assert.Contains("SELECT teDescricao FROM tbTipo_Servico WHERE inCodigo = @inCodigo", registo);
            Assert.Contains("Parametro:@inCodigo;Valor:3;", registo);
        }

        [Fact]
        public void Sem_pasta_de_registo_ou_com_a_configuracao_vazia_as_querys_correm()
        {
            var bd = new BaseDados();
            bd.Executa("INSERT INTO tbTipo_Servico VALUES (3, 'Reboque')");

            // An empty configuration value must not stop the update from running.
            Pedido.Corre(PastaComConfiguracao(""), bd.Ligacao, ligacao =>
            {
                new Connection(ligacao).SetExecuta("UPDATE tbTipo_Servico SET teDescricao = 'Abate' WHERE inCodigo = 3");
                return null;
            });
            // Logging is on here but no QuerysExecutadas folder exists, and the read must still
            // return the row changed above.
            var dados = (System.Data.DataSet)Pedido.Corre(PastaComConfiguracao("true"), bd.Ligacao, ligacao => new Connection(ligacao).GetRegistos("SELECT teDescricao FROM tbTipo_Servico"));

            Assert.Equal("Abate", dados.Tables[0].Rows[0][0]);
        }
    }
}
