/*
 * Exercises Form1 against the real Dependencias.xml. The constructor loads the shared static
 * dependency list before building a form, and the tests set static fields such as HashMd5 and
 * Aplicacion directly, so those values persist across tests in this class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using descargaDependencia.model;
using descargaDependencia.Utils;
using Xunit;

namespace descargaDependencia.Tests
{
	public class Form1Tests
	{
		private readonly Form1 form;

		public Form1Tests()
		{
			Form1.Dependecias = Program.CargarDependencias(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dependencias.xml"));
			form = new Form1("VCR,vc_redist.x86.exe", Productos.PLUS, "testing", "EQ01");
		}

		[Fact]
		public void TomaLasUrlsDeLaRespuestaEnOrdenAlAzarYSinUrls()
		{
			const string respuesta = "<respuesta><url>http://a/1</url><url>http://b/1</url><url>http://c/1</url></respuesta>";
			// In the default Ordenado mode the URLs come back in document order, and an empty
			// string signals that none are left.
			form.parsearUrlDeRespuesta(respuesta);
			Assert.Equal("http://a/1", form.geturlDependencia());
			Assert.Equal("http://b/1", form.geturlDependencia());
			Assert.Equal("http://c/1", form.geturlDependencia());
			Assert.Equal("", form.geturlDependencia());

			// Aleatorio may reorder the URLs but must return each one once. A response with no url
			// elements yields an empty string at once.
			form.DownloadMode = Form1.DescargaMode.Aleatorio;
			form.parsearUrlDeRespuesta(respuesta);
			var urls = new HashSet<string> { form.geturlDependencia(), form.geturlDependencia(), form.geturlDependencia() };
			Assert.Equal(new HashSet<string> { "http://a/1", "http://b/1", "http://c/1" }, urls);

			form.parsearUrlDeRespuesta("<respuesta><disponible>SI</disponible></respuesta>");
			Assert.Equal("", form.geturlDependencia());
		}

		[Fact]
		public void VerificaElMD5ContraElHashDelServidor()
		{
			var archivo = Path.GetTempFileName();
			File.WriteAllText(archivo, "abc");
			Form1.HashMd5 = "900150983cd24fb0d6963f7d28e17f72";
			// "abc" hashes to this lowercase digest, and the uppercase copy failing shows that the
			// comparison is case-sensitive.
			Assert.True(form.VerificarMD5(archivo));
			Form1.HashMd5 = "900150983CD24FB0D6963F7D28E17F72";
			Assert.False(form.VerificarMD5(archivo));

			Form1.Aplicacion = "PLA";//sin MD5Sum no se verifica
			Assert.True(form.VerificarMD5(archivo));
			Form1.Aplicacion = "XYZ";//dependencia desconocida
			Assert.False(form.VerificarMD5(archivo));
		}

		[Fact]
		public void LlenaLasPlantillasDeLasDependencias()
		{
			var mariaDb = Form1.Dependecias.Find(d => d.Inical == "M10");
			Assert.Equal("/i mariadb-10.4.msi PORT=3307 /qn", FormatUtils.Format(mariaDb.Commando, new { Aplicacion = "mariadb-10.4.msi", Puerto = "3307" }));
			// Placeholders are replaced verbatim, so the leading space comes from the value, and
			// an unknown name such as {Desconocido} is left as written.
			Assert.Equal("Ocurrió un error con la descarga de MariaDB: [sin red]", FormatUtils.Format(mariaDb.Error, new { Error = " [sin red]" }));
			Assert.Equal("{Desconocido} x", FormatUtils.Format("{Desconocido} {Error}", new { Error = "x" }));
		}
	}
}
