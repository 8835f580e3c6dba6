/*
 * Reads, inserts and updates rows of the tbTerceiros table through a Connection wrapper built from
 * the database name given to the constructor. DevolveRegistos loads a SQL template from a file via
 * QueryPrincipal, swaps its placeholder tokens for optional filter clauses and paging, and maps
 * each returned row to a tbTerceiros_Model. AdicionaRegisto and AtualizaRegisto build fixed INSERT
 * and UPDATE statements from a model, bind every listed field as a parameter, and turn errors from
 * executing the statement into an out message. The one connection field is reused by every call on
 * the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using Model.Zensazo;

namespace Dal.Zensazo
{
    public class tbTerceiros_Dal
    {
        Connection coneccao;

        public tbTerceiros_Dal(string bd)
        {
            coneccao = new Connection(bd);
        }

        /// <summary>
        /// Returns the whole file as the base query text for DevolveRegistos; a relative path
        /// resolves against the current directory. If a placeholder token is missing from the file,
        /// Replace leaves the text unchanged, but the matching parameter is still added.
        /// </summary>
        internal string QueryPrincipal(string ficheiro)
        {
            StringBuilder query = new StringBuilder();
            StreamReader leitor = new StreamReader(ficheiro);

            query.Append(leitor.ReadToEnd());
            leitor.Close();

            return query.ToString();
        }

        /// <summary>
        /// Each filter is optional. An id above zero, a non-empty name, or a non-empty contribuinte
        /// turns its placeholder into an AND clause with a bound parameter; otherwise the
        /// placeholder is removed. Name and contribuinte match anywhere in the column, through LIKE
        /// with wildcards on both sides.
        /// </summary>
        public List<tbTerceiros_Model> DevolveRegistos(int id, string teNome, string teContribuinte, int? pagina, int? numeroRegistos, string ficheiro)
        {
            string filtro = "";
            List<Connection.ParametrosSql> parametros = new List<Connection.ParametrosSql>();
            string query = QueryPrincipal(ficheiro);

            if (id > 0)
            {
                // The clause reuses the placeholder's name as its real SQL parameter, so the same
                // token goes back into the text. The later Replace calls look for other tokens and
                // leave it alone.
                filtro = "   AND tbTerceiros.inCodigo = @inCodigo ";
                query = query.Replace("@inCodigo", filtro);
                parametros.Add(new Connection.ParametrosSql("@inCodigo", id + ""));
            }
            else
            {
                query = query.Replace("@inCodigo", "");
            }

            if (!string.IsNullOrEmpty(teNome))
            {
                filtro = "   AND tbTerceiros.teNome LIKE '%'+@teNome+'%' ";
                query = query.Replace("@teNome", filtro);
                parametros.Add(new Connection.ParametrosSql("@teNome", teNome));
            }
            else
            {
                query = query.Replace("@teNome", "");
            }

            if (!string.IsNullOrEmpty(teContribuinte))
            {
                filtro = "   AND tbTerceiros.teContribuinte LIKE '%'+@teContribuinte+'%' ";
                query = query.Replace("@teContribuinte", filtro);
                parametros.Add(new Connection.ParametrosSql("@teContribuinte", teContribuinte));
            }
            else
            {
                query = query.Replace("@teContribuinte", "");
            }

            // This is appended before any OFFSET because SQL Server accepts OFFSET/FETCH only
            // after an ORDER BY. Ordering by code also gives each page the same rows on every
            // call.
            query = query + "    ORDER BY tbTerceiros.inCodigo ";


            // Paging applies only when both values are set and positive, and pagina counts from 1.
            // Example: pagina 3 and numeroRegistos 20 give nrInicial (3-1)*20 = 40, so rows 41 to
            // 60 are fetched.
            if (pagina != null && numeroRegistos != null && pagina > 0 && numeroRegistos > 0)
            {
                pagina = pagina - 1;
                int nrInicial = pagina.Value * numeroRegistos.Value;

                query = query + $" OFFSET {nrInicial} ROWS FETCH NEXT {numeroRegistos} ROWS ONLY ";
                // COUNT(*) OVER() is evaluated before OFFSET/FETCH, so every returned row carries
                // the count of all filtered rows, not just the page size. Without paging the Total
                // column is still produced, as a constant 0.
                query = query.Replace("@paginado", "Total = COUNT(*) OVER()");

            }
            else
            {
                query = query.Replace("@paginado", "0 Total");

            }


            // Only the first table of the result is mapped, and a query with no rows gives an
            // empty list.
            DataSet resultado = coneccao.GetRegistos(query, parametros);


            return (from DataRow tabela in resultado.Tables[0].AsEnumerable()
                    select new tbTerceiros_Model(tabela)).ToList();
        }


        /// <summary>
        /// On success this sets saiMensagem to OK and returns the value that SetExecuta gives back.
        /// If executing the statement throws, it returns 0 and puts "Erro - " plus the exception
        /// message in saiMensagem.
        /// </summary>
        public int AdicionaRegisto(tbTerceiros_Model modelo, out string saiMensagem)
        {

            saiMensagem = "0";
            // This runs before the try block, so a failure reading the maximum reaches the caller
            // as an exception rather than through saiMensagem.
            int max_inCodigo = GetMaxInCodigo();
            StringBuilder query = new StringBuilder();
            query.Append("INSERT INTO tbTerceiros");
            query.Append("      (");
            query.Append("          inCodigo");
            query.Append("\t\t    ,teNome");
            query.Append("\t\t    ,teMorada");
            query.Append("\t\t    ,teContribuinte");
            query.Append("\t\t    ,teTelefone");
            query.Append("\t\t    ,teFax");
            query.Append("\t\t    ,teMail");
            query.Append("\t\t    ,teSite");
            query.Append("\t\t    ,byMoeda");
            query.Append("\t\t    ,teMoeDescricao");
            query.Append("\t\t    ,dhDatCriacao");
            query.Append("\t\t    ,dhDatEntrada");
            query.Append("\t\t    ,meObservacoes");
            query.Append("\t\t    ,loSuspenso");
            query.Append("\t\t    ,teContacto");
            query.Append("\t\t    ,inLocalidade");
            query.Append("\t\t    ,inCodigo_Postal");
            query.Append("\t\t    ,loAlterado");
            query.Append("\t\t)");
            // OUTPUT inserted.inCodigo returns the code that the database actually stored in the
            // new row.
            query.Append("      OUTPUT inserted.inCodigo");
            query.Append("      VALUES");
            query.Append("         (");
            // The code is taken in the insert itself, under a lock, so that two clients adding at
            // the same time get different codes.
            query.Append("\t\t        (SELECT ISNULL(MAX(inCodigo),0)+1 FROM tbTerceiros WITH (UPDLOCK, HOLDLOCK))");
            query.Append("\t\t       ,@teNome");
            query.Append("\t\t       ,@teMorada");
            query.Append("\t\t       ,@teContribuinte");
            query.Append("\t\t       ,@teTelefone");
            query.Append("\t\t       ,@teFax");
            query.Append("\t\t       ,@teMail");
            query.Append("\t\t       ,@teSite");
            query.Append("\t\t       ,@byMoeda");
            query.Append("\t\t       ,@teMoeDescricao");
            query.Append("\t\t       ,@dhDatCriacao");
            query.Append("\t\t       ,@dhDatEntrada");
            query.Append("\t\t       ,@meObservacoes");
            query.Append("\t\t       ,@loSuspenso");
            query.Append("\t\t       ,@teContacto");
            query.Append("\t\t       ,@inLocalidade");
            query.Append("\t\t       ,@inCodigo_Postal");
            query.Append("\t\t       ,@loAlterado");
            query.Append("         )");
            // This runs in the same command text right after the insert, with the table name as
            // its only argument.
            query.Append("EXEC WebTrataCamposNulls 'tbTerceiros'");
            List<Connection.ParametrosSql> parametros = new List<Connection.ParametrosSql>()
                {
                    new Connection.ParametrosSql("@inCodigo",max_inCodigo+"")
		           ,new Connection.ParametrosSql("@teNome",modelo.teNome)
		           ,new Connection.ParametrosSql("@teMorada",modelo.teMorada)
		           ,new Connection.ParametrosSql("@teContribuinte",modelo.teContribuinte)
		           ,new Connection.ParametrosSql("@teTelefone",modelo.teTelefone)
		           ,new Connection.ParametrosSql("@teFax",modelo.teFax)
		           ,new Connection.ParametrosSql("@teMail",modelo.teMail)
		           ,new Connection.ParametrosSql("@teSite",modelo.teSite)
		           ,new Connection.ParametrosSql("@byMoeda",modelo.byMoeda+"")
		           ,new Connection.ParametrosSql("@teMoeDescricao",modelo.teMoeDescricao)
		           ,new Connection.ParametrosSql("@dhDatCriacao",modelo.dhDatCriacao)
		           ,new Connection.ParametrosSql("@dhDatEntrada",modelo.dhDatEntrada)
		           ,new Connection.ParametrosSql("@meObservacoes",modelo.meObservacoes)
		           ,new Connection.ParametrosSql("@loSuspenso",modelo.loSuspenso)
		           ,new Connection.ParametrosSql("@teContacto",modelo.teContacto)
		           ,new Connection.ParametrosSql("@inLocalidade",modelo.inLocalidade+"")
		           ,new Connection.ParametrosSql("@inCodigo_Postal",modelo.inCodigo_Postal+"")
		           ,new Connection.ParametrosSql("@loAlterado",modelo.loAlterado)
		};

          

            try
            {
                // The value returned by SetExecuta replaces the earlier maximum and becomes the
                // method's result.
                max_inCodigo = coneccao.SetExecuta(query.ToString(), parametros);
                saiMensagem = "OK";
                return max_inCodigo;
            }
            catch (Exception erro)
            {
                saiMensagem = "Erro - " + erro.Message;
                return 0;
            }
        }



        /// <summary>
        /// Every listed column of the row whose inCodigo matches the model is overwritten, so empty
        /// fields in the model are written as well. Returns true with OK unless execution throws;
        /// in that case it returns false with "Erro - " plus the message.
        /// </summary>
        public bool AtualizaRegisto(tbTerceiros_Model modelo, out string saiMensagem)
        {

            saiMensagem = "0";
            StringBuilder query = new StringBuilder();
            query.Append("UPDATE tbTerceiros");
            query.Append("      SET");
            query.Append("\t\t     teNome = @teNome");
            query.Append("\t\t    ,teMorada = @teMorada");
            query.Append("          ,teContribuinte = @teContribuinte");
            query.Append("          ,teTelefone = @teTelefone");
            query.Append("          ,teFax = @teFax");
            query.Append("\t\t    ,teMail = @teMail");
            query.Append("\t\t    ,teSite = @teSite");
            query.Append("\t\t    ,byMoeda = @byMoeda");
            query.Append("\t\t    ,teMoeDescricao = @teMoeDescricao");
            query.Append("\t\t    ,dhDatCriacao = @dhDatCriacao");
            query.Append("\t\t    ,dhDatEntrada = @dhDatEntrada");
            query.Append("\t\t    ,meObservacoes = @meObservacoes");
            query.Append("\t\t    ,loSuspenso = @loSuspenso");
            query.Append("\t\t    ,teContacto = @teContacto");
            query.Append("\t\t    ,inLocalidade = @inLocalidade");
            query.Append("\t\t    ,inCodigo_Postal = @inCodigo_Postal");
            query.Append("\t\t    ,loAlterado = @loAlterado");
            query.Append("      WHERE");
            query.Append("\t\t        inCodigo = @inCodigo");
            // As in the insert, this runs after the UPDATE in the same command text.
            query.Append("      EXEC WebTrataCamposNulls 'tbTerceiros'");

            List<Connection.ParametrosSql> parametros = new List<Connection.ParametrosSql>()
                {
                    new Connection.ParametrosSql("@inCodigo",modelo.inCodigo)
		           ,new Connection.ParametrosSql("@teNome",modelo.teNome)
		           ,new Connection.ParametrosSql("@teMorada",modelo.teMorada)
		           ,new Connection.ParametrosSql("@teContribuinte",modelo.teContribuinte)
		           ,new Connection.ParametrosSql("@teTelefone",modelo.teTelefone)
		           ,new Connection.ParametrosSql("@teFax",modelo.teFax)
		           ,new Connection.ParametrosSql("@teMail",modelo.teMail)
		           ,new Connection.ParametrosSql("@teSite",modelo.teSite)
		           ,new Connection.ParametrosSql("@byMoeda",modelo.byMoeda)
		           ,new Connection.ParametrosSql("@teMoeDescricao",modelo.teMoeDescricao)
		           ,new Connection.ParametrosSql("@dhDatCriacao",modelo.dhDatCriacao)
		           ,new Connection.ParametrosSql("@dhDatEntrada",modelo.dhDatEntrada)
		           ,new Connection.ParametrosSql("@meObservacoes",modelo.meObservacoes)
		           ,new Connection.ParametrosSql("@loSuspenso",modelo.loSuspenso)
		           ,new Connection.ParametrosSql("@teContacto",modelo.teContacto)
		           ,new Connection.ParametrosSql("@inLocalidade",modelo.inLocalidade)
		           ,new Connection.ParametrosSql("@inCodigo_Postal",modelo.inCodigo_Postal)
		           ,new Connection.ParametrosSql("@loAlterado",modelo.loAlterado)
                };

            try
            {

                coneccao.SetExecuta(query.ToString(), parametros);
                saiMensagem = "OK";

                return true;
            }
            catch (Exception erro)
            {
                saiMensagem = "Erro - " + erro.Message;
                return false;
            }
        }

        /// <summary>
        /// ISNULL turns an empty table's NULL maximum into 0, so the first code is 1; otherwise the
        /// result is the highest code plus 1, e.g. 41 when the highest is 40. The value from
        /// GetValor goes through int.Parse, so a non-numeric result throws FormatException.
        /// </summary>
        private int GetMaxInCodigo()
        {
            return int.Parse(coneccao.GetValor(@"SELECT ISNULL(MAX(inCodigo),0) from tbTerceiros")) + 1;
        }
    }
}
