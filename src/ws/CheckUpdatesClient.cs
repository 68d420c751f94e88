using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Text;
using descargaDependencia.Utils;

namespace descargaDependencia.ws
{
	public static class CheckUpdatesClient
	{
		//envia los datos al servicio de actualizaciones (appSettings UrlCheckUpdates) y devuelve su respuesta xml;
		//una falla de red sale como WebException
		public static string VerificarDependenciaOActualizacion(string idEquipo, string version, string aplicacion, string productivoTesting)
		{
			var campos = new NameValueCollection();
			campos.Add("idEquipo", idEquipo);
			campos.Add("version", version);
			campos.Add("aplicacion", aplicacion);
			campos.Add("ambiente", productivoTesting);
			string url = ConfigurationManager.AppSettings["UrlCheckUpdates"];
			Logger.Info("Consultando al servicio de actualizaciones: " + url, true);
			using (var cliente = new WebClient()) {
				byte[] respuesta = cliente.UploadValues(url, "POST", campos);
				return Encoding.UTF8.GetString(respuesta);
			}
		}
	}
}
