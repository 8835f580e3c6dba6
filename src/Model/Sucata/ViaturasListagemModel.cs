/*
 * Copies one vehicle export row from a DataRow into properties named after its columns. Most
 * fields are text, including several dates, so the query has to deliver those as strings. Only
 * DataLivrete, DataMatricula and dhData_Criacao are real DateTime values.
 */
using System;
using System.Data;

namespace Model.Sucata
{
    /// <summary>
    /// One row of the vehicle export.
    /// </summary>
    public class ViaturasListagemModel
    {
        public string Matricula { get; set; }
        public string Marca { get; set; }
        public string Modelo { get; set; }
        public string Cilindrada { get; set; }
        public string Kms { get; set; }
        public string Cor { get; set; }
        public string Tipo { get; set; }
        public string Nome { get; set; }
        public string Nif { get; set; }
        public string Combustivel { get; set; }
        public string Vin { get; set; }
        public DateTime DataLivrete { get; set; }
        public DateTime DataMatricula { get; set; }
        public string CodigoMotor { get; set; }
        public string CodigoTecdoc { get; set; }
        public string NumeroPortas { get; set; }
        public string Potencia { get; set; }
        public string DataNeutralizacao { get; set; }
        public string Baterias { get; set; }
        public string Pneus { get; set; }
        public string FluidoTravoes { get; set; }
        public string Antigelo { get; set; }
        public string Oleo { get; set; }
        public string Vidros { get; set; }
        public string Gasolina { get; set; }
        public string Gasoleo { get; set; }
        public string Metais { get; set; }
        public string DataDescontaminacao { get; set; }
        public string Matric { get; set; }
        public string DataEntrada { get; set; }
        public string Tara { get; set; }
        public string Referencia { get; set; }
        public double Stock { get; set; }
        public bool Inativa { get; set; }
        public string Localizacao { get; set; }
        public DateTime dhData_Criacao { get; set; }

        /// <summary>
        /// A missing column throws ArgumentException, and a column of another type throws
        /// InvalidCastException because Field unboxes without converting; Kms or Cilindrada stored
        /// as numbers must be cast to text in the query.
        /// </summary>
        public ViaturasListagemModel(DataRow linha)
        {
            Matricula = linha.Field<string>("Matricula");
            Marca = linha.Field<string>("Marca");
            Modelo = linha.Field<string>("Modelo");
            Cilindrada = linha.Field<string>("Cilindrada");
            Kms = linha.Field<string>("Kms");
            Cor = linha.Field<string>("Cor");
            Tipo = linha.Field<string>("Tipo");
            Nome = linha.Field<string>("Nome");
            Nif = linha.Field<string>("Nif");
            Combustivel = linha.Field<string>("Combustivel");
            Vin = linha.Field<string>("Vin");
            // DataLivrete and DataMatricula are non-nullable DateTime, so a row with DBNull in
            // either makes the constructor throw.
            DataLivrete = linha.Field<DateTime>("DataLivrete");
            DataMatricula = linha.Field<DateTime>("DataMatricula");
            CodigoMotor = linha.Field<string>("CodigoMotor");
            CodigoTecdoc = linha.Field<string>("CodigoTecdoc");
            NumeroPortas = linha.Field<string>("NumeroPortas");
            Potencia = linha.Field<string>("Potencia");
            // DataNeutralizacao, DataDescontaminacao and DataEntrada are strings: a null gives
            // null here, but a datetime column in their place throws.
            DataNeutralizacao = linha.Field<string>("DataNeutralizacao");
            Baterias = linha.Field<string>("Baterias");
            Pneus = linha.Field<string>("Pneus");
            FluidoTravoes = linha.Field<string>("FluidoTravoes");
            Antigelo = linha.Field<string>("Antigelo");
            Oleo = linha.Field<string>("Oleo");
            Vidros = linha.Field<string>("Vidros");
            Gasolina = linha.Field<string>("Gasolina");
            Gasoleo = linha.Field<string>("Gasoleo");
            Metais = linha.Field<string>("Metais");
            DataDescontaminacao = linha.Field<string>("DataDescontaminacao");
            Matric = linha.Field<string>("Matric");
            DataEntrada = linha.Field<string>("DataEntrada");
            Tara = linha.Field<string>("Tara");
            Referencia = linha.Field<string>("Referencia");
            // Stock must be a double and Inativa a bit column, and neither may be DBNull.
            Stock = linha.Field<double>("Stock");
            Inativa = linha.Field<bool>("Inativa");
            Localizacao = linha.Field<string>("Localizacao");
            // dhData_Criacao keeps the column's own prefixed name, unlike the other properties
            // here, and must be a non-null DateTime.
            dhData_Criacao = linha.Field<DateTime>("dhData_Criacao");
        }
    }
}
