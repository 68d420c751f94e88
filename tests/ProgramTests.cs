/*
 * Checks Argumentos.Leer on full, minimal and malformed command lines, and checks fields read from
 * Dependencias.xml in the test's base directory.
 */
using System;
using System.IO;
using descargaDependencia.model;
using descargaDependencia.Utils.ArgumentUtils;
using Xunit;

namespace descargaDependencia.Tests
{
	public class ProgramTests
	{
		[Fact]
		public void LeeLosArgumentosYElArchivoDeDependencias()
		{
			var argumentos = Argumentos.Leer(new[] { "M10,mariadb-10.4.msi", "PREMIUM", "testing", "EQ01", "puerto=3307", "modo=Aleatorio" });
			Assert.Equal("M10,mariadb-10.4.msi", argumentos.Argumento);
			Assert.Equal(Productos.PREMIUM, argumentos.Producto);
			Assert.Equal("testing", argumentos.ProductivoTesting);
			Assert.Equal("EQ01", argumentos.IdEquipo);
			Assert.Equal("3307", argumentos.Puerto);
			Assert.Equal(Form1.DescargaMode.Aleatorio, argumentos.Modo);

			var sinOpciones = Argumentos.Leer(new[] { "VCR,vc_redist.x86.exe", "PLUS", "testing", "EQ01" });
			// Without options, Puerto stays null, which makes Program leave Form1.Puerto
			// unchanged, and Modo defaults to Ordenado.
			Assert.Null(sinOpciones.Puerto);
			Assert.Equal(Form1.DescargaMode.Ordenado, sinOpciones.Modo);

			var dependencias = Program.CargarDependencias(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dependencias.xml"));
			var mariaDb = dependencias.Find(d => d.Inical == "M10");
			Assert.Contains("{Puerto}", mariaDb.Commando);
			Assert.True(mariaDb.Ejecutable);
			// The file must hold at least one non-executable entry whose MD5Sum is empty.
			Assert.Contains(dependencias, d => !d.Ejecutable && d.MD5Sum == "");
		}

		[Theory]
		[InlineData("VCR,vc_redist.x86.exe PLUS testing")]
		[InlineData("VCR PLUS testing EQ01")]
		[InlineData("VCR,vc_redist.x86.exe GRATIS testing EQ01")]
		[InlineData("VCR,vc_redist.x86.exe PLUS testing EQ01 modo=Otro")]
		[InlineData("VCR,vc_redist.x86.exe PLUS testing EQ01 3307")]
		public void RechazaArgumentosFaltantesOIncorrectos(string linea)
		{
			// Each line is split on spaces into the argument array. The cases cover three
			// arguments, no comma, an unknown product, an unknown mode and an option without a
			// prefix.
			Assert.Throws<ArgumentException>(() => Argumentos.Leer(linea.Split(' ')));
		}
	}
}
