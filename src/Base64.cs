/*
 * Converts text to and from Base64 through UTF-8 bytes, so decoding an encoded string gives back
 * the original text.
 */
using System;
using System.Text;

namespace descargaDependencia
{
		public class Base64
		{
			public static string Base64Encode(string plainText)
			{
				if (null == plainText) throw new ArgumentNullException("La cadena plana a codificiar no debse ser null");
				var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
				return Convert.ToBase64String(plainTextBytes);
			}
		
			public static string Base64Decode(string base64EncodedData)
			{
				if (null == base64EncodedData) throw new ArgumentNullException("La cadena a decodear no debe ser null");
				// Throws FormatException when the input is not valid Base64; an empty input gives
				// an empty string.
				var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
				return Encoding.UTF8.GetString(base64EncodedBytes);
			}
		}
    }
