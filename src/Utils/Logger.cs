/*
 * Info, Warning and Error only pass a level tag to one shared writer, so every level lands in the
 * same descargaDependencia.log in the application's base directory.
 */
using System;
using System.IO;

namespace descargaDependencia.Utils
{
	public static class Logger
	{
		private static readonly object candado = new object();
		public static readonly string RutaLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "descargaDependencia.log");

		public static void Info(string mensaje, bool debug)
		{
			Escribir("INFO", mensaje, debug);
		}

		public static void Warning(string mensaje, bool debug)
		{
			Escribir("WARNING", mensaje, debug);
		}

		public static void Error(string mensaje, bool debug)
		{
			Escribir("ERROR", mensaje, debug);
		}

		//cada llamada agrega una linea fechada al log junto al programa; debug tambien la envia a Debug
		private static void Escribir(string nivel, string mensaje, bool debug)
		{
			string linea = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, nivel, mensaje);
			// The lock keeps appends from different threads of this process from interleaving, and
			// AppendAllText creates the file on the first write.
			lock (candado) {
				File.AppendAllText(RutaLog, linea + Environment.NewLine);
			}
			if (debug) {
				System.Diagnostics.Debug.WriteLine(linea);
			}
		}
	}
}
