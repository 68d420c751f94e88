using System;
using System.Text.RegularExpressions;

namespace descargaDependencia.Utils
{
	public static class FormatUtils
	{
		//reemplaza cada {Nombre} del texto por la propiedad de ese nombre del objeto
		public static string Format(string texto, object valores)
		{
			return Regex.Replace(texto, @"\{(\w+)\}", m => {
				var propiedad = valores.GetType().GetProperty(m.Groups[1].Value);
				return propiedad == null ? m.Value : Convert.ToString(propiedad.GetValue(valores, null));
			});
		}
	}
}
