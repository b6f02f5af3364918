// Stand-in for SQL Server, for this machine only (see Servidor.cs).
// Start: dotnet run --project stubs/SqlServer -- [port] name=script ...
using System;
using System.Collections.Generic;
using System.Threading;

namespace Daldeno.Stubs.SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int porta = 14330;
            List<string> scripts = new List<string>();
            foreach (string arg in args)
            {
                if (arg.Contains("="))
                    scripts.Add(arg);
                else
                    porta = Convert.ToInt32(arg);
            }

            Servidor.Inicia(porta, scripts);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + porta);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
