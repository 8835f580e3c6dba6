/*
 * Reads one vehicle's identification from a DataRow: registration, make, model, year and a few
 * technical fields.
 */
using System;
using System.Data;

namespace Model.Sucata
{
    /// <summary>
    /// The vehicle DevolveDadosViatura reads.
    /// </summary>
    public class ViaturasModel
    {
        public string teMatricula { get; set; }
        public string teMarca { get; set; }
        public string teModelo { get; set; }
        public int inAno { get; set; }
        public string teCilindrada { get; set; }
        public string tePotencia { get; set; }
        public string teComplementar_2 { get; set; }
        public string teCor { get; set; }

        public ViaturasModel(DataRow linha)
        {
            teMatricula = linha.Field<string>("teMatricula");
            teMarca = linha.Field<string>("teMarca");
            teModelo = linha.Field<string>("teModelo");
            // inAno is the only value column; a DBNull year, or a year stored as smallint, throws
            // InvalidCastException because Field unboxes to int exactly.
            inAno = linha.Field<int>("inAno");
            teCilindrada = linha.Field<string>("teCilindrada");
            tePotencia = linha.Field<string>("tePotencia");
            teComplementar_2 = linha.Field<string>("teComplementar_2");
            teCor = linha.Field<string>("teCor");
        }
    }
}
