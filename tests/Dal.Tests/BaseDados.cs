using System;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Web.Hosting;
using SqlServer;

namespace Dal.Tests
{
    /// <summary>
    /// A new SQL Server stand-in for each test, holding the schema in Zensazo and Zensazo_Historico.
    /// </summary>
    public class BaseDados
    {
        public readonly string Ligacao;

        public BaseDados()
        {
            int porta = Servidor.Inicia(PastaNova());
            Ligacao = "Data Source=127.0.0.1," + porta + ";Initial Catalog=Zensazo;User ID=teste;Password=teste";
            string esquema = File.ReadAllText(Ficheiro("Zensazo.sql"));
            Executa(esquema);
            Executa(esquema, "Zensazo_Historico");
        }

        public static string Ficheiro(string nome) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nome);

        public static string PastaNova()
        {
            string pasta = Path.Combine(Path.GetTempPath(), "Dal.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        public void Executa(string sql, string baseDados = "Zensazo")
        {
            using (var conn = new SqlConnection(Ligacao.Replace("Zensazo", baseDados)))
            {
                conn.Open();
                new SqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        public object Valor(string sql)
        {
            using (var conn = new SqlConnection(Ligacao))
            {
                conn.Open();
                return new SqlCommand(sql, conn).ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// Runs a job inside an HTTP request of an ASP.NET app hosted on the folder pasta, as the web
    /// app does. The job is a lambda with no captures, so it can cross to the app's domain.
    /// </summary>
    public class Pedido : MarshalByRefObject
    {
        public static object Corre(string pasta, string ligacao, Func<string, object> trabalho)
        {
            Directory.CreateDirectory(Path.Combine(pasta, "bin"));
            foreach (var dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(dll, Path.Combine(pasta, "bin", Path.GetFileName(dll)), true);
            var anfitriao = (Pedido)ApplicationHost.CreateApplicationHost(typeof(Pedido), "/", pasta);
            return anfitriao.NoPedido(ligacao, trabalho);
        }

        public object NoPedido(string ligacao, Func<string, object> trabalho)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
            try { return trabalho(ligacao); }
            finally { HttpContext.Current = null; }
        }
    }
}
