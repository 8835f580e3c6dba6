// Stand-in for SQL Server (not a real one), for the tests and the example: a small TDS server on
// 127.0.0.1 that System.Data.SqlClient talks to. It accepts any login, names the SQLite file
// DATAFOLDER/<database>.db after the login's database and runs there, through Mono.Data.Sqlite,
// the T-SQL that Tradutor.cs makes runnable. Written from the MS-TDS documentation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public static class Servidor
    {
        /// <summary>
        /// Listens on 127.0.0.1 (porta 0 picks a free port) and gives back the port.
        /// </summary>
        public static int Inicia(string pastaDados, int porta = 0)
        {
            Directory.CreateDirectory(pastaDados);
            var escuta = new TcpListener(IPAddress.Loopback, porta);
            escuta.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var cliente = escuta.AcceptTcpClient();
                    new Thread(() => new Sessao(cliente, pastaDados).Corre()) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)escuta.LocalEndpoint).Port;
        }
    }

    /// <summary>
    /// One client connection: its TDS messages and its SQLite database.
    /// </summary>
    class Sessao
    {
        const int TamanhoPacote = 4096;
        static readonly byte[] Colacao = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        readonly TcpClient cliente;
        readonly NetworkStream rede;
        readonly string pasta;
        SqliteConnection bd;
        string nomeBd = "master";
        readonly HashSet<string> anexadas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public Sessao(TcpClient cliente, string pasta)
        {
            this.cliente = cliente;
            this.pasta = pasta;
            rede = cliente.GetStream();
        }

        public void Corre()
        {
            try
            {
                byte tipo;
                byte[] dados;
                while ((dados = LeMensagem(out tipo)) != null)
                {
                    var saida = new BinaryWriter(new MemoryStream());
                    switch (tipo)
                    {
                        case 0x12: PreLogin(saida); break;
                        case 0x10: Login(dados, saida); break;
                        case 0x01: Lote(dados, saida); break;
                        case 0x03: Rpc(dados, saida); break;
                        default: Done(saida, 0xFD, 0x20, 0); break;
                    }
                    Envia(((MemoryStream)saida.BaseStream).ToArray());
                }
            }
            catch (IOException) { }
            finally
            {
                bd?.Dispose();
                cliente.Close();
            }
        }

        // A message may span several packets; the last one has the EOM bit. Other status bits,
        // such as reset-connection, leave the session as it is.
        byte[] LeMensagem(out byte tipo)
        {
            var mensagem = new MemoryStream();
            var cabecalho = new byte[8];
            tipo = 0;
            while (true)
            {
                if (!Le(cabecalho)) return null;
                tipo = cabecalho[0];
                var corpo = new byte[((cabecalho[2] << 8) | cabecalho[3]) - 8];
                if (!Le(corpo)) return null;
                mensagem.Write(corpo, 0, corpo.Length);
                if ((cabecalho[1] & 0x01) != 0) return mensagem.ToArray();
            }
        }

        bool Le(byte[] buffer)
        {
            for (int lidos = 0, n; lidos < buffer.Length; lidos += n)
                if ((n = rede.Read(buffer, lidos, buffer.Length - lidos)) == 0) return false;
            return true;
        }

        void Envia(byte[] dados)
        {
            byte numero = 1;
            for (int inicio = 0; inicio < dados.Length || inicio == 0; inicio += TamanhoPacote - 8)
            {
                int tamanho = Math.Min(TamanhoPacote - 8, dados.Length - inicio);
                bool ultimo = inicio + tamanho >= dados.Length;
                var pacote = new byte[tamanho + 8];
                pacote[0] = 0x04;
                pacote[1] = (byte)(ultimo ? 0x01 : 0x00);
                pacote[2] = (byte)(pacote.Length >> 8);
                pacote[3] = (byte)pacote.Length;
                pacote[6] = numero++;
                Array.Copy(dados, inicio, pacote, 8, tamanho);
                rede.Write(pacote, 0, pacote.Length);
                if (ultimo) break;
            }
        }

        // VERSION and ENCRYPTION options; encryption is answered as not supported.
        static void PreLogin(BinaryWriter s)
        {
            s.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
        }

        void Login(byte[] dados, BinaryWriter s)
        {
            uint versao = BitConverter.ToUInt32(dados, 4);
            int inicio = BitConverter.ToUInt16(dados, 68), tamanho = BitConverter.ToUInt16(dados, 70);
            if (tamanho > 0) nomeBd = Encoding.Unicode.GetString(dados, inicio, tamanho * 2);
            bd = new SqliteConnection("Data Source=" + Path.Combine(pasta, nomeBd + ".db") + ";Version=3");
            bd.Open();

            var ack = new BinaryWriter(new MemoryStream());
            ack.Write((byte)1);
            ack.Write(new[] { (byte)(versao >> 24), (byte)(versao >> 16), (byte)(versao >> 8), (byte)versao });
            BVarChar(ack, "SqlServer");
            ack.Write(new byte[] { 12, 0, 0, 0 });
            Token(s, 0xAD, ack);
            MudaAmbiente(s, 1, w => { BVarChar(w, nomeBd); BVarChar(w, ""); });
            MudaAmbiente(s, 7, w => { w.Write((byte)Colacao.Length); w.Write(Colacao); w.Write((byte)0); });
            MudaAmbiente(s, 4, w => { BVarChar(w, TamanhoPacote.ToString()); BVarChar(w, TamanhoPacote.ToString()); });
            Done(s, 0xFD, 0, 0);
        }

        void Lote(byte[] dados, BinaryWriter s)
        {
            int cabecalhos = BitConverter.ToInt32(dados, 0);
            Executa(Encoding.Unicode.GetString(dados, cabecalhos, dados.Length - cabecalhos), new Dictionary<string, object>(), s, 0xFD);
            Done(s, 0xFD, 0, 0);
        }

        // sp_executesql: @stmt, then @params (the declarations), then the values.
        void Rpc(byte[] dados, BinaryWriter s)
        {
            var r = new BinaryReader(new MemoryStream(dados));
            r.ReadBytes(r.ReadInt32() - 4);
            // The procedure name or ID is read and dropped, so every RPC runs its first parameter
            // as SQL; SQL Server calls the procedure the request names.
            ushort nome = r.ReadUInt16();
            if (nome == 0xFFFF) r.ReadUInt16();
            else r.ReadBytes(nome * 2);
            r.ReadUInt16();
            var valores = new List<KeyValuePair<string, object>>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string parametro = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                valores.Add(new KeyValuePair<string, object>(parametro, LeValor(r)));
            }
            var parametros = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // The declarations in @params are never parsed; parameter types come only from the
            // values.
            for (int i = 2; i < valores.Count; i++) parametros[valores[i].Key] = valores[i].Value;
            Executa((string)valores[0].Value, parametros, s, 0xFF);
            s.Write((byte)0x79);
            // The return status is always 0.
            s.Write(0);
            Done(s, 0xFE, 0, 0);
        }

        static object LeValor(BinaryReader r)
        {
            byte tipo = r.ReadByte();
            switch (tipo)
            {
                case 0x26:
                    r.ReadByte();
                    int tamanho = r.ReadByte();
                    var bytes = r.ReadBytes(tamanho);
                    if (tamanho == 0) return DBNull.Value;
                    return tamanho == 1 ? bytes[0] : tamanho == 2 ? BitConverter.ToInt16(bytes, 0) : tamanho == 4 ? BitConverter.ToInt32(bytes, 0) : (object)BitConverter.ToInt64(bytes, 0);
                case 0xE7:
                    ushort maximo = r.ReadUInt16();
                    r.ReadBytes(5);
                    if (maximo != 0xFFFF)
                    {
                        ushort n = r.ReadUInt16();
                        return n == 0xFFFF ? (object)DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(n));
                    }
                    // PLP: the total length, then chunks up to a zero-length one.
                    if (r.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
                    var texto = new MemoryStream();
                    for (int parte; (parte = r.ReadInt32()) > 0;) texto.Write(r.ReadBytes(parte), 0, parte);
                    return Encoding.Unicode.GetString(texto.ToArray());
                default:
                    // Only intn and nvarchar parameters are read, while SQL Server accepts every
                    // type, such as datetime or bit.
                    throw new NotSupportedException("Parameter type 0x" + tipo.ToString("X2"));
            }
        }

        void Executa(string lote, Dictionary<string, object> parametros, BinaryWriter s, byte fim)
        {
            try
            {
                foreach (var instrucao in Tradutor.Instrucoes(lote))
                {
                    var procedimento = Tradutor.Procedimento(instrucao);
                    if (procedimento != null)
                    {
                        Tradutor.TrataCamposNulls(bd, procedimento);
                        Done(s, fim, 0x01, 0);
                        continue;
                    }
                    using (var cmd = bd.CreateCommand())
                    {
                        cmd.CommandText = Tradutor.Traduz(instrucao, Anexa);
                        foreach (var p in parametros) cmd.Parameters.AddWithValue(p.Key, Tradutor.Valor(p.Value));
                        using (var leitor = cmd.ExecuteReader())
                        {
                            if (leitor.FieldCount > 0) Done(s, fim, 0x11, Resultado(leitor, s));
                            else Done(s, fim, 0x11, Math.Max(0, leitor.RecordsAffected));
                        }
                    }
                    Tradutor.DepoisDeCriar(bd, instrucao);
                }
            }
            catch (Exception ex)
            {
                var erro = new BinaryWriter(new MemoryStream());
                erro.Write(50000);
                erro.Write((byte)1);
                erro.Write((byte)16);
                var texto = Encoding.Unicode.GetBytes(ex.Message);
                erro.Write((ushort)(texto.Length / 2));
                erro.Write(texto);
                BVarChar(erro, "SqlServer");
                BVarChar(erro, "");
                erro.Write(1);
                Token(s, 0xAA, erro);
                Done(s, fim, 0x03, 0);
            }
        }

        // Names a database of the data folder in the SQL: the login's is "main", the others are
        // attached under their own names.
        string Anexa(string nome)
        {
            if (string.Equals(nome, nomeBd, StringComparison.OrdinalIgnoreCase)) return "main";
            if (anexadas.Add(nome))
                using (var cmd = bd.CreateCommand())
                {
                    cmd.CommandText = "ATTACH DATABASE @ficheiro AS \"" + nome + "\"";
                    cmd.Parameters.AddWithValue("@ficheiro", Path.Combine(pasta, nome + ".db"));
                    cmd.ExecuteNonQuery();
                }
            return nome;
        }

        // Rows are read whole before anything is written, so a failing row gives only an error.
        static long Resultado(SqliteDataReader leitor, BinaryWriter s)
        {
            var tipos = new Type[leitor.FieldCount];
            var linhas = new List<object[]>();
            for (int i = 0; i < tipos.Length; i++) tipos[i] = leitor.GetFieldType(i);
            while (leitor.Read())
            {
                var linha = new object[tipos.Length];
                for (int i = 0; i < linha.Length; i++) linha[i] = leitor.GetValue(i);
                linhas.Add(linha);
            }

            s.Write((byte)0x81);
            s.Write((ushort)tipos.Length);
            for (int i = 0; i < tipos.Length; i++)
            {
                s.Write(0);
                s.Write((ushort)1);
                switch (Type.GetTypeCode(tipos[i]))
                {
                    // Int64 columns are declared and sent as 4-byte int, where SQL Server sends
                    // bigint as 8 bytes.
                    case TypeCode.Int32: case TypeCode.Int64: s.Write(new byte[] { 0x26, 4 }); break;
                    case TypeCode.Byte: s.Write(new byte[] { 0x26, 1 }); break;
                    case TypeCode.Boolean: s.Write(new byte[] { 0x68, 1 }); break;
                    // Decimals go out as money, in ten-thousandths: 12.34567 becomes 123457 and is
                    // read back as 12.3457, while SQL Server keeps decimal columns as decimal.
                    case TypeCode.Decimal: s.Write(new byte[] { 0x6E, 8 }); break;
                    case TypeCode.Double: case TypeCode.Single: s.Write(new byte[] { 0x6D, 8 }); break;
                    case TypeCode.DateTime: s.Write(new byte[] { 0x6F, 8 }); break;
                    // Every other column type goes out as nvarchar(max), with the value turned to
                    // text using the invariant culture.
                    default: s.Write(new byte[] { 0xE7, 0xFF, 0xFF }); s.Write(Colacao); break;
                }
                BVarChar(s, leitor.GetName(i));
            }

            foreach (var linha in linhas)
            {
                s.Write((byte)0xD1);
                for (int i = 0; i < linha.Length; i++) Valor(s, Type.GetTypeCode(tipos[i]), linha[i]);
            }
            return linhas.Count;
        }

        static void Valor(BinaryWriter s, TypeCode tipo, object valor)
        {
            bool nulo = valor == null || valor is DBNull;
            switch (tipo)
            {
                case TypeCode.Int32: case TypeCode.Int64: case TypeCode.Byte: case TypeCode.Boolean:
                    if (nulo) { s.Write((byte)0); return; }
                    if (tipo == TypeCode.Int32 || tipo == TypeCode.Int64) { s.Write((byte)4); s.Write(Convert.ToInt32(valor)); }
                    else { s.Write((byte)1); s.Write(Convert.ToByte(valor)); }
                    return;
                case TypeCode.Decimal:
                    if (nulo) { s.Write((byte)0); return; }
                    long dezMilesimos = (long)Math.Round(Convert.ToDecimal(valor) * 10000);
                    s.Write((byte)8);
                    s.Write((int)(dezMilesimos >> 32));
                    s.Write((uint)dezMilesimos);
                    return;
                case TypeCode.Double: case TypeCode.Single:
                    if (nulo) { s.Write((byte)0); return; }
                    s.Write((byte)8);
                    s.Write(Convert.ToDouble(valor));
                    return;
                case TypeCode.DateTime:
                    if (nulo) { s.Write((byte)0); return; }
                    var data = (DateTime)valor;
                    s.Write((byte)8);
                    s.Write((data.Date - new DateTime(1900, 1, 1)).Days);
                    s.Write((uint)Math.Round(data.TimeOfDay.TotalMilliseconds * 0.3));
                    return;
                default:
                    // nvarchar(max), sent as PLP: the total length, one chunk, a zero terminator.
                    if (nulo) { s.Write(ulong.MaxValue); return; }
                    var bytes = Encoding.Unicode.GetBytes(Convert.ToString(valor, CultureInfo.InvariantCulture));
                    s.Write((ulong)bytes.Length);
                    if (bytes.Length > 0) { s.Write(bytes.Length); s.Write(bytes); }
                    s.Write(0);
                    return;
            }
        }

        static void Done(BinaryWriter s, byte token, ushort estado, long linhas)
        {
            s.Write(token);
            s.Write(estado);
            s.Write((ushort)0);
            s.Write(linhas);
        }

        static void MudaAmbiente(BinaryWriter s, byte tipo, Action<BinaryWriter> valores)
        {
            var w = new BinaryWriter(new MemoryStream());
            w.Write(tipo);
            valores(w);
            Token(s, 0xE3, w);
        }

        static void Token(BinaryWriter s, byte token, BinaryWriter corpo)
        {
            var bytes = ((MemoryStream)corpo.BaseStream).ToArray();
            s.Write(token);
            s.Write((ushort)bytes.Length);
            s.Write(bytes);
        }

        static void BVarChar(BinaryWriter s, string texto)
        {
            s.Write((byte)texto.Length);
            s.Write(Encoding.Unicode.GetBytes(texto));
        }
    }
}
