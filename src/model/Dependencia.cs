namespace descargaDependencia.model
{
	public class Dependencia
	{
		/// <summary>
		/// XmlSerializer maps property names to element names, so renaming any property stops it
		/// being read from Dependencias.xml.
		/// </summary>
		public string Inical {get;set;}
		public string Nombre {get;set;}//nombre del archivo descargado
		public string Descripcion {get;set;}
		public string Commando {get;set;}//argumentos del instalador, M10 lleva {Aplicacion} y {Puerto}
		public bool Ejecutable {get;set;}
		public string MD5Sum {get;set;}//vacio: no se verifica el hash
		public string Error {get;set;}//plantilla con {Error}
		public string ErrorConnectionServer {get;set;}//plantilla con {Error}
	}
}
