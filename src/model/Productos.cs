/*
 * These are the accepted product names, and command-line text must match them exactly, case
 * included.
 */
namespace descargaDependencia.model
{
	public enum Productos
	{
		PREMIUM,
		PLUS
	}
}
