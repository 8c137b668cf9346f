/*
 * Appends timestamped lines to nfse_integrador.log beside the executable; the lock keeps
 * concurrent writers in one process from colliding on the file.
 */
using System;
using System.IO;

namespace nfsecomum
{
    public static class Log
    {
        const string ARQUIVO = "nfse_integrador.log";
        static readonly object trava = new object();

        public static void WriteLine(string linha)
        {
            lock (trava)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ARQUIVO), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + linha + Environment.NewLine);
            }
        }
    }
}
