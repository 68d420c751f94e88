/*
 * Starts the downloader: parses the command line, loads the known dependencies from
 * Dependencias.xml beside the executable into Form1's shared static list, copies the optional port
 * there, then runs the form and exits with the code Form1 leaves in Exit_Code. ExitApplication
 * logs and ends the process, so both exit paths in Main go through it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using descargaDependencia.model;
using descargaDependencia.Utils;
using descargaDependencia.Utils.ArgumentUtils;

namespace descargaDependencia
{
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Logger.Info("Iniciando descargaDependencia: " + String.Join(" ", args), true);
			Argumentos argumentos = null;
			try {
				argumentos = Argumentos.Leer(args);
			} catch (ArgumentException ex) {
				Logger.Error(ex.Message, false);
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Environment.Exit does not return, so argumentos is never null after this catch.
				ExitApplication(1);
			}
			Form1.Dependecias = CargarDependencias(Path.Combine(Application.StartupPath, "Dependencias.xml"));
			if (argumentos.Puerto != null) {
				Form1.Puerto = argumentos.Puerto;
			}

			Application.EnableVisualStyles();
			// This must run before the first window is created, which is why the form is built
			// only afterwards.
			Application.SetCompatibleTextRenderingDefault(false);
			var form = new Form1(argumentos.Argumento, argumentos.Producto, argumentos.ProductivoTesting, argumentos.IdEquipo);
			form.DownloadMode = argumentos.Modo;
			Application.Run(form);
			ExitApplication(Form1.Exit_Code);
		}

		//lista de dependencias conocidas, en el archivo xml junto al programa
		public static List<Dependencia> CargarDependencias(string ruta)
		{
			using (var lector = File.OpenRead(ruta)) {
				return (List<Dependencia>)new XmlSerializer(typeof(List<Dependencia>)).Deserialize(lector);
			}
		}

		public static void ExitApplication(int codigo)
		{
			Form1.Exit_Code = codigo;
			Logger.Info("Saliendo de la aplicacion con codigo: " + codigo, true);
			Environment.Exit(codigo);
		}
	}
}
