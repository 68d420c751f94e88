using System;
using System.IO;
using System.Security.Cryptography;

namespace descargaDependencia.Utils
{
	public static class SumCheck
	{
		//MD5 del archivo en hexadecimal minusculas, como lo imprime md5sum
		public static string GetMD5HashFromFile(string rutaArchivo)
		{
			using (var md5 = MD5.Create())
			using (var stream = File.OpenRead(rutaArchivo)) {
				return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
			}
		}
	}
}
