/*
 * Leer validates the command line and fills these read-only properties, throwing ArgumentException
 * on any bad input so Program can show the message and exit with code 1.
 */
using System;
using descargaDependencia.model;

namespace descargaDependencia.Utils.ArgumentUtils
{
	//argumentos: <Inicial>,<archivo> <PLUS|PREMIUM> <ambiente> <idEquipo> [puerto=N] [modo=Ordenado|Aleatorio]
	public class Argumentos
	{
		public const string Uso = "Uso: descargaDependencia <Inicial>,<archivo> <PLUS|PREMIUM> <ambiente> <idEquipo> [puerto=N] [modo=Ordenado|Aleatorio]";

		public string Argumento {get;private set;}
		public Productos Producto {get;private set;}
		public string ProductivoTesting {get;private set;}
		public string IdEquipo {get;private set;}
		public string Puerto {get;private set;}
		public Form1.DescargaMode Modo {get;private set;}

		public static Argumentos Leer(string[] args)
		{
			if (args.Length < 4) {
				throw new ArgumentException("Faltan argumentos. " + Uso);
			}
			var partes = args[0].Split(',');
			// The first argument needs exactly one comma with text on both sides: "VCR" gives one
			// part and "A,b,c" gives three, so both are rejected, and "A," fails on its empty
			// part.
			if (partes.Length != 2 || partes[0] == "" || partes[1] == "") {
				throw new ArgumentException("El primer argumento debe ser <Inicial>,<archivo>: " + args[0]);
			}
			// IsDefined with a string matches names only and is case-sensitive, so "plus" is
			// rejected. Numeric text such as "0" is rejected too, although Enum.Parse alone would
			// accept it.
			if (!Enum.IsDefined(typeof(Productos), args[1])) {
				throw new ArgumentException("El producto debe ser PLUS o PREMIUM: " + args[1]);
			}
			var argumentos = new Argumentos {
				Argumento = args[0],
				Producto = (Productos)Enum.Parse(typeof(Productos), args[1]),
				ProductivoTesting = args[2],
				IdEquipo = args[3],
				Modo = Form1.DescargaMode.Ordenado
			};
			// Options after the fourth argument may come in any order, and a repeated option keeps
			// its last value. Anything else, such as a bare "3307" or "modo=Otro", throws.
			for (int i = 4; i < args.Length; i++) {
				if (args[i].StartsWith("puerto=")) {
					argumentos.Puerto = args[i].Substring(7);
				} else if (args[i].StartsWith("modo=") && Enum.IsDefined(typeof(Form1.DescargaMode), args[i].Substring(5))) {
					argumentos.Modo = (Form1.DescargaMode)Enum.Parse(typeof(Form1.DescargaMode), args[i].Substring(5));
				} else {
					throw new ArgumentException("Argumento no reconocido: " + args[i] + ". " + Uso);
				}
			}
			return argumentos;
		}
	}
}
