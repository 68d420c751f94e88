/*
 * Checks the progress arithmetic using real elapsed time, along with the Base64 helper's round
 * trip and error cases.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using descargaDependencia.Utils;
using Xunit;

namespace descargaDependencia.Tests
{
	public class UtilsTests
	{
		[Fact]
		public void CalculaLasCifrasDelProgreso()
		{
			var calculeSpeed = new CalculeSpeed { TotalBytesToRecieve = 3 * 1048576, BytesReceived = 1048576 };
			Assert.Equal(2, CalculeSpeed.BytesToKb(2048));
			Assert.Equal(2.0, calculeSpeed.CalculateMBRestantes());
			Assert.Equal(0, calculeSpeed.calculeSpeedInProgress(0));
			Assert.Equal("calculando...", calculeSpeed.CalculeTiempoRestanteStr());
			Thread.Sleep(200);
			// After about 0.2 s, 1 MB gives at most 1024 / 0.2 = 5120 kb/s, and the lower bound
			// allows for a longer sleep. With 2048 kb left, the remaining time stays short but is
			// still formatted as hh:mm:ss.
			Assert.InRange(calculeSpeed.calculeSpeedInProgress(1048576), 1, 1024 / 0.2);
			Assert.Matches(new Regex(@"^\d\d:\d\d:\d\d$"), calculeSpeed.CalculeTiempoRestanteStr());
		}

		[Fact]
		public void CodificaYDecodificaBase64()
		{
			Assert.Equal("SGk=", Base64.Base64Encode("Hi"));
			Assert.Equal("año", Base64.Base64Decode(Base64.Base64Encode("año")));
			Assert.Throws<ArgumentNullException>(() => Base64.Base64Encode(null));
			Assert.Throws<ArgumentNullException>(() => Base64.Base64Decode(null));
			Assert.Throws<FormatException>(() => Base64.Base64Decode("no es base64"));
		}
	}
}
