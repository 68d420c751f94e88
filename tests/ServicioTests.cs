/*
 * Stands up a local HttpListener as the update service and calls the real client, so appSettings
 * UrlCheckUpdates in the test configuration must point at this listener's prefix.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using descargaDependencia.ws;
using Xunit;

namespace descargaDependencia.Tests
{
	public class ServicioTests
	{
		[Fact]
		public async Task ElClienteEnviaLosCamposYDevuelveLaRespuesta()
		{
			string formulario = null;
			using (var servicio = new HttpListener()) {
				servicio.Prefixes.Add("http://127.0.0.1:8085/checkUpdates/");
				servicio.Start();
				var atender = Task.Run(() => {
					var contexto = servicio.GetContext();
					formulario = new StreamReader(contexto.Request.InputStream).ReadToEnd();
					var respuesta = Encoding.UTF8.GetBytes("<respuesta><disponible>SI</disponible></respuesta>");
					contexto.Response.OutputStream.Write(respuesta, 0, respuesta.Length);
					contexto.Response.Close();
				});
				// The client blocks until the listener thread answers, and awaiting that task
				// afterwards surfaces any exception raised while serving.
				var xml = CheckUpdatesClient.VerificarDependenciaOActualizacion("EQ01", "1.0.0.0", "VCR", "testing");
				await atender;
				Assert.Equal("<respuesta><disponible>SI</disponible></respuesta>", xml);
			}
			Assert.Equal("idEquipo=EQ01&version=1.0.0.0&aplicacion=VCR&ambiente=testing", formulario);
			// With the listener disposed, nothing answers on the port, so the client's network
			// failure must surface as WebException.
			Assert.Throws<WebException>(() => CheckUpdatesClient.VerificarDependenciaOActualizacion("EQ01", "1.0.0.0", "VCR", "testing"));
		}
	}
}
