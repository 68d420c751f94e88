/*
 * Tracks download progress. Callers set the byte totals and feed cumulative counts to
 * calculeSpeedInProgress. The remaining-time text reuses the speed that call stored, so it reads
 * "calculando..." until two samples give a positive speed.
 */
using System;

namespace descargaDependencia.Utils
{
	public class CalculeSpeed
	{
		public long TotalBytesToRecieve {get;set;}
		public long BytesReceived {get;set;}

		private long ultimosBytes;
		private DateTime ultimaMuestra;
		private long kbPorSegundo;

		public static long BytesToKb(long bytes)
		{
			return bytes / 1024;
		}

		//kb/s desde la muestra anterior
		public long calculeSpeedInProgress(long bytesReceived)
		{
			DateTime ahora = DateTime.Now;
			// The first call only records a baseline and returns 0. For example, 1048576 bytes
			// received 0.2 s later gives 1024 / 0.2 = 5120 kb/s.
			if (ultimaMuestra != DateTime.MinValue) {
				double segundos = (ahora - ultimaMuestra).TotalSeconds;
				if (segundos <= 0) {
					return kbPorSegundo;
				}
				kbPorSegundo = (long)((bytesReceived - ultimosBytes) / 1024.0 / segundos);
			}
			ultimosBytes = bytesReceived;
			ultimaMuestra = ahora;
			return kbPorSegundo;
		}

		//Mb que faltan por recibir
		public double CalculateMBRestantes()
		{
			return Math.Round((TotalBytesToRecieve - BytesReceived) / 1048576.0, 2);
		}

		//tiempo que falta a la velocidad actual
		public string CalculeTiempoRestanteStr()
		{
			if (kbPorSegundo <= 0) {
				return "calculando...";
			}
			var restante = TimeSpan.FromSeconds(BytesToKb(TotalBytesToRecieve - BytesReceived) / (double)kbPorSegundo);
			return restante.ToString(@"hh\:mm\:ss");
		}
	}
}
