// Stand-in for SQL Server (not a real one): starts the TDS server of Servidor.cs.
// mono SqlServer.exe PORT DATAFOLDER
using System;
using System.Threading;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int porta = Servidor.Inicia(args[1], int.Parse(args[0]));
            Console.WriteLine("SQL Server stand-in on 127.0.0.1," + porta + ", data in " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
