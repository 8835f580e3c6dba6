/*
 * Runs the data layer once the way the web app would. Main can first send a SQL script over the
 * connection, then creates an ASP.NET host rooted one folder above the executable's folder and
 * calls Pedido on it. Pedido adds a third party, reads it back by the code it got and prints a
 * first page of third parties.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Dal.Zensazo;
using Model.Zensazo;

namespace Example
{
    /// <summary>
    /// Plays the web app's part: hosts the app folder example/ and, inside one request, adds a
    /// third party, reads it back and lists the first page.
    /// mono example/bin/Example.exe "CONNECTION STRING" [sql/Zensazo.sql to send first]
    /// </summary>
    public class Programa : MarshalByRefObject
    {
        public static void Main(string[] args)
        {
            // With only the connection string the script step is skipped; with no arguments at
            // all, args[0] below throws IndexOutOfRangeException.
            if (args.Length > 1)
                using (var conn = new SqlConnection(args[0]))
                {
                    conn.Open();
                    new SqlCommand(File.ReadAllText(args[1]), conn).ExecuteNonQuery();
                }
            string pastaApp = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            // The host instance lives in a new application domain, which is why Programa derives
            // from MarshalByRefObject; app is a proxy to that instance.
            var app = (Programa)ApplicationHost.CreateApplicationHost(typeof(Programa), "/", pastaApp);
            app.Pedido(args[0]);
        }

        public void Pedido(string ligacao)
        {
            // Server.MapPath needs a current context, so one is built from a dummy request before
            // the query path is resolved.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", Console.Out));
            string query = HttpContext.Current.Server.MapPath("~/bin/Zensazo/Querys/tbTerceiros.sql");
            var dal = new tbTerceiros_Dal(ligacao);

            int codigo = dal.AdicionaRegisto(new tbTerceiros_Model { teNome = "Sucatas Lda", teContribuinte = "500000001", teMail = "geral@exemplo.pt", dhDatCriacao = DateTime.Now, dhDatEntrada = DateTime.Now }, out string mensagem);
            Console.WriteLine("AdicionaRegisto: " + codigo + " " + mensagem);

            foreach (var t in dal.DevolveRegistos(codigo, null, null, null, null, query))
                Console.WriteLine("Lido: " + t.inCodigo + " " + t.teNome + " " + t.teContribuinte + " " + t.teMail + " " + t.dhDatCriacao);

            foreach (var t in dal.DevolveRegistos(0, null, null, 1, 10, query))
                Console.WriteLine("Pagina 1 de " + t.Total + ": " + t.inCodigo + " " + t.teNome);
        }
    }
}
