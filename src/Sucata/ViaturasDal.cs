/*
 * Reads vehicle rows from tbViaturas through a Connection opened on the database name given to the
 * constructor, mapping each returned row into a vehicle model. One method looks up a single
 * vehicle by plate. The other lists vehicles joined to their article rows for export.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dal.Sucata
{
    public class ViaturasDal
    {
        private Connection coneccao;
        public ViaturasDal(string bd)
        {
            coneccao = new Connection(bd);
        }

        /// <summary>
        /// Doubles each single quote so that the plate can sit inside the quoted SQL literal.
        /// </summary>
        private static string EscapaTexto(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Returns the vehicle with the given plate, or null through FirstOrDefault when none
        /// matches.
        /// </summary>
        public Model.Sucata.ViaturasModel DevolveDadosViatura(string matricula)
        {
            // Only the year of the registration date is returned, as inAno. teComplementar_3 is
            // returned under the alias tePotencia.
            var query = "select  " +
                "\t\tteMatricula, " +
                "\t\tteMarca, " +
                "\t\tteModelo, " +
                "\t\tdatepart(year,dhData_Matricula) inAno, " +
                "\t\tteCilindrada, " +
                "\t\tteComplementar_3 'tePotencia', " +
                "\t\tteComplementar_2 ," +
                "\t\tteCor " +
                "\tfrom tbViaturas " +
                "\twhere teMatricula='" + EscapaTexto(matricula) + "'";

            var registos = (from tabela in coneccao.GetRegistos(query).Tables[0].AsEnumerable()
                            select new Model.Sucata.ViaturasModel(tabela)).FirstOrDefault();

            return registos;
        }

        /// <summary>
        /// Lists vehicles with their complementary fields renamed to readable aliases, ordered by
        /// vehicle creation date.
        /// </summary>
        public List<Model.Sucata.ViaturasListagemModel> DevolveViaturasExcel()
        {
            // The inner join keeps only vehicles whose plate equals an article's teReferencia. A
            // vehicle appears once per matching article, and its stock, location and second
            // reference come from that article.
            var query = "  select " +
                "\t\tteMatricula 'Matricula', " +
                "\t\tteMarca 'Marca', " +
                "\t\tteModelo 'Modelo', " +
                "\t\tteCilindrada 'Cilindrada',"+
                "\t\tteQuilometros 'Kms',"+
                "\t\tteCor 'Cor',"+
                "\t\tteTipo 'Tipo',"+
                "\t\tteNome 'Nome',"+
                "\t\tteContribuinte 'Nif',"+
                "\t\tteCombustivel 'Combustivel',"+
                "\t\tteChassi 'Vin',"+
                "\t\tdhData_Matricula 'DataMatricula',"+
                "\t\tdhData_Livrete 'DataLivrete',"+
                "\t\tteNumero_Motor 'CodigoMotor',"+
                "\t\tteComplementar_1 'CodigoTecdoc',"+
                "\t\tteComplementar_2 'NumeroPortas',"+
                "\t\tteComplementar_3 'Potencia',"+
                "\t\tteComplementar_4 'DataNeutralizacao',"+
                "\t\tteComplementar_5 'Baterias',"+
                "\t\tteComplementar_6 'Pneus',"+
                "\t\tteComplementar_7 'FluidoTravoes',"+
                "\t\tteComplementar_8 'Antigelo',"+
                "\t\tteComplementar_9 'Oleo',"+
                "\t\tteComplementar_10 'Vidros',"+
                "\t\tteComplementar_11 'Gasolina',"+
                "\t\tteComplementar_12 'Gasoleo',"+
                "\t\tteComplementar_13 'Metais',"+
                "\t\tteComplementar_14 'DataDescontaminacao',"+
                "\t\tteComplementar_15 'Matric',"+
                "\t\tteComplementar_16 'DataEntrada',"+
                "\t\tteComplementar_17 'Tara',"+
                "\t\tteReferencia_Segunda 'Referencia',"+
                "\t\tnuStock_Real 'Stock',"+
                "\t\ttbViaturas.loInactivo 'Inativa',"+
                "\t\ttbArtigos.teLocalizacao 'Localizacao',"+
                "\t\ttbViaturas.dhData_Criacao"+
                "\tfrom tbViaturas"+
                "\t\tinner join tbArtigos on tbViaturas.teMatricula=tbArtigos.teReferencia"+
                "\torder by tbViaturas.dhData_Criacao";

            var registos = (from tabela in coneccao.GetRegistos(query).Tables[0].AsEnumerable()
                            select new Model.Sucata.ViaturasListagemModel(tabela)).ToList();

            return registos;
        }

    }
}
