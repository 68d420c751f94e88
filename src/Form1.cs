/*
 * Runs a window that downloads and installs one dependency. It asks a web service whether the
 * named dependency is available, downloads the file from one of the URLs it returns, checks the
 * file against an MD5 hash, and launches it with the command line configured for that dependency.
 * Control moves across threads: the Shown handler starts either the server query or, when the file
 * is already beside the program, the installation on a worker thread. Results come back through
 * delegate fields that re-enter the UI thread with Invoke. Static fields carry the parsed
 * argument, the server reply values and the exit code between steps. A five-second watchdog timer,
 * reset by every progress event, ends the process when a download stalls, and failures at each
 * stage end the process with their own exit codes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Xml;

using System.Threading;
using System.Security.Policy;
using System.ComponentModel;
using System.Security.Permissions;
using descargaDependencia.model;
using descargaDependencia.Utils;
using descargaDependencia.Utils.ArgumentUtils;

namespace descargaDependencia
{
	public class Form1 : Form
	{
		/// <summary>
		/// Static state shared by every method and by the worker threads. The constructor fills
		/// Aplicacion, Inicial, NombreAplicacion and PathAplicacion, and IniciaMain fills the reply
		/// fields.
		/// </summary>
		public static string Aplicacion="";
		public static string Inicial="";
		public static string Equipo="";
		public static string FechaRespuesta="";
		public static string MensajeRespuesta="";
		/// <summary>
		/// Hash text taken from the server's &lt;hash&gt; element and compared by exact string
		/// equality in VerificarMD5.
		/// </summary>
		public static string HashMd5="";
		public static string Disponible="";
		public static string NombreAplicacion="";
		public static string DescripcionAplicacion="";
		public static string PathAplicacion="";
		public static string VersionActual=string.Empty;
      private Productos producto;
		/// <summary>
		/// Stays -1 until an installation completes or fails; the Cerrar button exits with whatever
		/// value it holds.
		/// </summary>
		public static int Exit_Code=-1;
		public static string RespuestaServidor="";
		public static string URLRespuesta="";
		public static string VersionInstalada="";
		public static string VersionRespuesta="";
        /// <summary>
        /// Watchdog created anew by each descargar call; OnTimedEvent fires if five seconds pass
        /// without a progress event.
        /// </summary>
        private static System.Timers.Timer temporizadorDescarga;
        public static string ProductivoTesting;
        public static string IdEquipo;
        public enum DescargaMode
        {
            Ordenado,
            Aleatorio
        }
		
		public  ProgressBar BarraProgresoDescarga;
        private Button BtnAceptar;
        private Label lblArchivo;
		private Label lblIndicacion;
		private Label lblNombreArchivo;
        private Label lblBytes;
        private static string puerto;
        private Label lblVelocidad;
        private WebClient webClient;
        private Label lblTiempoRestante;
        private Label lblFaltanKb;
        private Label lblDescargado;
        private Label lblTransferencia;
        private Label lblUrl;
        private CalculeSpeed calculeSpeed;
        private Button btnCerrarForm;
        private Panel panel1;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Chooses how geturlDependencia picks among several URLs; Ordenado takes them in the order
        /// of the reply.
        /// </summary>
        public DescargaMode DownloadMode = DescargaMode.Ordenado;

        /// <summary>
        /// Candidate download URLs. Each URL handed out by geturlDependencia is removed, so a retry
        /// after a failed download never repeats a URL.
        /// </summary>
        private IList<String> urlsDependencia;
       
		public static String Puerto
        {
			get {
				return puerto;
			}			
			
			// A value that int.TryParse rejects, such as an empty string or text with letters,
			// shows an error and ends the process with code 101 instead of being stored.
			set {
				int p;
				bool resulta = int.TryParse(value, out p);
				if (!resulta) {
					MessageBox.Show("el puerto para la bd debe ser un numero", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error	);
					Environment.Exit(101);
				}
				puerto = value;
			}
		}
		
		/// <summary>
		/// Static list that must be assigned before the constructor runs; lookups match on Inical
		/// or on Nombre, depending on the method.
		/// </summary>
		public static List<Dependencia> Dependecias { get; set; }
		/// <summary>
		/// Only for the M10 initial (compared in upper case) does an empty or unset Puerto end the
		/// process with code 3; other initials pass untouched.
		/// </summary>
		public void verificarInicial()
		{
			if (Inicial.ToUpper() == "M10") {
				if (String.IsNullOrEmpty( Puerto )) {
					Logger.Error("Para instalar MariaDb se requiere un puerto", false);
					Environment.Exit(3);
				}
			}
		}
		
		/// <summary>
		/// Raw comma-separated startup argument, parsed by the constructor.
		/// </summary>
		public string Argumento {get;set;}
		
		/// <summary>
		/// Set only by iniciarDescargaSincronicaStart.
		/// </summary>
		public bool IsSincronico {get;private set;}



        #region InstallationProgress definisionc...
        /// <summary>
        /// Delegate types that match the UI callbacks, so a worker thread can re-enter each
        /// callback on the UI thread through Control.Invoke.
        /// </summary>
        private delegate void InstallationComplete(string res, int code);
        private delegate void InstallationError(string res, int code);
        private delegate void InstallationProgress(string res);
        private delegate void RespuestaComplete(string res, bool ok);
        private delegate void RespuestaError(string res, string title);
        private delegate void SimpleAction();

        /// <summary>
        /// Multicast slots filled by the Shown handler and by IniciarInstalacionEnOtroHIlo. The
        /// Raise methods and the server-query thread call them, and a null slot means no
        /// subscriber.
        /// </summary>
        private InstallationProgress installProgress;
        private InstallationError installError;
        private InstallationComplete installComplete;
        private RespuestaComplete complete;
        private RespuestaError Error;

        #endregion


        /// <summary>
        /// Win32 imports used to bring the window titled "Form1" to the front before error dialogs.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Argumento must hold at least two comma-separated parts. The first becomes both
        /// Aplicacion and Inicial, the second the file name, so for "M10,setup.msi" the file is
        /// looked for as setup.msi in the startup folder. Fewer parts throw
        /// IndexOutOfRangeException, and a null Dependecias throws at the description lookup.
        /// </summary>
        public Form1(string argumento, Productos producto,String productivoTesting,String strIdEquipo)
        {
            InitializeComponent();
            Load += Form1_Load;
			Shown += Form1_Shown;
			ProductivoTesting = productivoTesting;
            IdEquipo = strIdEquipo;
			
			Argumento=argumento;
			calculeSpeed = new CalculeSpeed();
			PathAplicacion = Application.StartupPath;

            this.producto = producto;

            var args = Argumento.Split(new[] { ',' });
			Aplicacion = args[0];			
			Inicial = Aplicacion;
			NombreAplicacion = args[1];
			
			
			// Only the description is copied, from the first entry whose Inical equals the initial
			// exactly and case-sensitively; no match leaves DescripcionAplicacion empty.
			Dependencia value = Dependecias.Find( x => x.Inical == Inicial );
			if (value != null) {
				DescripcionAplicacion = value.Descripcion;
			}
		}
		
		/// <summary>
		/// Checks only that a file with the expected name exists beside the program; the hash is
		/// checked later in IniciarInstalacion.
		/// </summary>
		bool VerificarSiYaExiste(){
			string PathAplicacion_ = Path.Combine( PathAplicacion, NombreAplicacion );			
			if(!File.Exists( PathAplicacion_ ))
			{				
				Logger.Info("Archivo no existe, se debe descargar", true);
				return false;								
			}
			
			
			return true;
		}
		
		/// <summary>
		/// The UI callbacks are subscribed before the thread starts, so no Raise call from the
		/// worker finds an empty slot. Each call adds the handlers again, so two calls would
		/// deliver every event twice.
		/// </summary>
		void IniciarInstalacionEnOtroHIlo(){
			Thread thr = new Thread(() => {
				IniciarInstalacion();
			});						
			installComplete += InstallComplete;
			installError += InstallError;
			installProgress += InstallStart;		
			thr.Start();
			
		}
		
		/// <summary>
		/// Chooses the path at first display. An existing file skips the server and goes straight
		/// to installation; otherwise the server is queried on a worker thread, with setRespuesta
		/// and setError as callbacks. The bar is set to marquee because no percentage is known yet.
		/// </summary>
		void Form1_Shown(object sender, EventArgs e)
		{
			Logger.Info("Form1_Shown", true);
			lblIndicacion.Text = "Obteniendo datos del servidor";
			lblArchivo.Text = "";
			BarraProgresoDescarga.Style = ProgressBarStyle.Marquee;
			if (VerificarSiYaExiste()) {
				Logger.Info("Dependencia existe, se ejecutara(instalara) directamente", true);
				IniciarInstalacionEnOtroHIlo();
			}else {
				Logger.Info("Dependencia NO existe,se descargara desde el servidor", true);
				Thread thr = new Thread(() => {IniciarObtenerVersionEnHiloMain();});				
				complete +=setRespuesta;
				Error +=setError;				
				thr.Start();
			}			
		}

        /// <summary>
        /// When called from the installer thread, it re-invokes itself through Invoke and returns,
        /// so the label and title are only changed on the thread that owns them.
        /// </summary>
        public void InstallStart(string msj)
        {

            Logger.Info("InstallStart:"+msj, true);
            if (InvokeRequired)
            {
                this.Invoke(new InstallationProgress(InstallStart), new object[] { msj });
                return;
            }
            lblIndicacion.Text = msj;

            this.Text=String.Format("Instalacion de {0} en progreso, Acepte los permisos si es que son solicitados",NombreAplicacion);//este cuando lo ejecuto
        }

        /// <summary>
        /// Final success state. It records the code in Exit_Code, hides the bar and shows the
        /// Cerrar button, which is the only way left to close the window because the control box is
        /// disabled.
        /// </summary>
        public void InstallComplete(string msj, int code)
        {
            Logger.Info("InstallComplete", true);
            if (InvokeRequired)
            {
                this.Invoke(new InstallationComplete(InstallComplete), new object[] { msj, code });
                return;
            }
            Logger.Info("InstallComplete: " + msj  +"Codigo:"+code , true);            
            this.Text=String.Format("Instalación de depencia :{0} completada",NombreAplicacion);//este cuando lo ejecuto
            lblIndicacion.Text = msj;
            btnCerrarForm.Visible=true;
            this.btnCerrarForm.Enabled = true;
            this.BarraProgresoDescarga.Visible = false;
            Form1.Exit_Code = code;
        }

        /// <summary>
        /// Counterpart of InstallComplete for failures. The code passed here becomes the process
        /// exit code when Cerrar is pressed: 13 for a missing or hash-mismatched file, 14 for a
        /// failed start, or the installer's own exit code.
        /// </summary>
        public void InstallError(string msj, int code)
        {
            if (InvokeRequired)
            {
                this.Invoke(new InstallationError(InstallError), new object[] { msj, code });
                return;
            }
            lblIndicacion.Text = msj;
            this.Text=String.Format("Fallo en instalación de dependencia: {0}",NombreAplicacion);
            Logger.Error("InstallError: " + msj + "Codigo:" + code, false);
            btnCerrarForm.Visible=true;
            this.btnCerrarForm.Enabled = true;
            this.BarraProgresoDescarga.Visible = false;
            Form1.Exit_Code = code;
        }

        /// <summary>
        /// Sets the status label from any thread, using the same single-string delegate type as the
        /// progress callback.
        /// </summary>
        public void IndicarMensaje(String message)
        {
            if (InvokeRequired)
            {
                this.Invoke(new InstallationProgress(IndicarMensaje), new object[] {message });
                return;
            }
            lblIndicacion.Text = message;
        }
        
        //Para Obtenni la respuesta del servidor desde un thread
        private void setRespuesta(string respuestaServidor, bool ok) {
				// Receives the raw server text from the query thread. Text that does not parse as
				// XML goes to setError, which ends the process; valid XML switches the bar to
				// blocks and continues with IniciaMain on the UI thread.
				if (InvokeRequired) {
					this.Invoke(new RespuestaComplete(setRespuesta), new object[] {respuestaServidor, ok});
					return;
				}
				
				Logger.Info("Se obtuvo respuesta del server:" + respuestaServidor, true);
				if (!IsXml(respuestaServidor)) {
					Logger.Error("Respuesta:" + respuestaServidor , false);
					setError(respuestaServidor,"Error de conexión");
				}
				else {
					BarraProgresoDescarga.Style = ProgressBarStyle.Blocks;
					lblIndicacion.Text = "Espere mientras se descarga el archivo de la dependencia faltante \r\nen su equipo.";
					lblArchivo.Text = "Archivo:";
					IniciaMain(respuestaServidor);
				}
			}
			
	/// <summary>
	/// Shows the dependency's ErrorConnectionServer template filled with the error text inside
	/// [&lt; &gt;], or the bare fallback text when no entry's initial matches case-insensitively.
	/// An empty title becomes "Error". It then kills other processes whose name contains
	/// DESCARGADEPENDENCIA and exits with code 6, so nothing after it runs.
	/// </summary>
	private void setError(string Error,String title=""){
				if (InvokeRequired) {
					this.Invoke(new RespuestaError(setError), new object[] {Error,title});
					return;
				}

                string mensaje = "erro";
                Logger.Error("Error en thread , durante obtencion de respuesta del servidor", false);
                

                foreach (Dependencia dp in Dependecias) {                    
                    if (Aplicacion.ToUpper() == dp.Inical.ToUpper()) {
                        mensaje = FormatUtils.Format(dp.ErrorConnectionServer, new { Error = "[< " + Error + ">]" });                        
                        break;
                    }
                }
                title = (String.IsNullOrEmpty(title) )?"Error":title;
                
				Logger.Error(mensaje+Error, false);				
				MessageBox.Show(mensaje, $"{title}" , MessageBoxButtons.OK, MessageBoxIcon.Error);				
				DetenerAplicaciones("DESCARGADEPENDENCIA");
				Environment.Exit(6);
			}
		
		/// <summary>
		/// Called from the installer thread. The subscribed handler moves itself to the UI thread
		/// with Invoke, so this call blocks until the UI has been updated.
		/// </summary>
		private void RaiseInstallComplete(string mess,int code){
				Logger.Info("RaiseInstallComplete", true);
				if (installComplete != null) {
					Logger.Info("Avisando", true);
					installComplete(mess,code);
					
				}else
				{
					Logger.Info("RaiseInstallComplete, no hay suscritos", true);
				}
			}
			
		/// <summary>
		/// Same dispatch as RaiseInstallComplete, for the error slot; with no subscriber the
		/// failure is only logged.
		/// </summary>
		private void RaiseInstallError(string mess,int code){
				Logger.Info("RaiseInstallError", true);
				if (installError != null) {
					installError(mess,code);
					
				}else
				{
					Logger.Info("RaiseInstallError, no hay suscritos", true);
				}
			}
		
		/// <summary>
		/// Dispatches a status text to the progress slot, whose handler also changes the window
		/// title.
		/// </summary>
		private void RaiseInstallProgress(String res){
				Logger.Info("RaiseInstallProgress", true);
				if (installProgress != null) {					
					installProgress(res);
				}else
				{
					Logger.Info("RaiseInstallProgress, no hay suscritos", true);
				}
			
		}


        /// <summary>
        /// Runs on a worker thread. It checks the M10 port requirement, then calls the update web
        /// service with IdEquipo, a fixed version string, the application initial and
        /// ProductivoTesting. The raw reply goes to complete. A WebException is reported with a
        /// network message and title, and any other exception with its full text; both go through
        /// Error, which ends the process.
        /// </summary>
        private void IniciarObtenerVersionEnHiloMain() {
            Logger.Info("La inicial es: " + Inicial, true);
            Logger.Info("La Nombre de la aplicacion: " + NombreAplicacion, true);
            verificarInicial();

            var esVectorDependenciaOActualizacion = new[] { "E", "B" };
            string msj = "dependencia";
            if (esVectorDependenciaOActualizacion.Equals( "E" ) ||
                esVectorDependenciaOActualizacion.Equals( "B" )) {
                msj = " actualizacion";
            }
            try {
                var respuestaServidor = descargaDependencia.ws.CheckUpdatesClient.VerificarDependenciaOActualizacion(IdEquipo,
                                             "1.0.0.0",
                                             Aplicacion, 
                                             ProductivoTesting);
                Logger.Info( "termino obtenerversionTambien"+ respuestaServidor , true );
                complete?.Invoke(respuestaServidor,true);
            }
            catch (WebException webEx) {                
                Error?.Invoke(String.Format("Error al conectarse al servicio para obtener detalles de la {0}: La conexión fallo, oprime aceptar, asegura la conexion y reintenta -",msj), "Error en red mientras se verificaban dependencias");
                Logger.Error($"{webEx.Message}-{webEx.ToString()}", false);
                
            }
            catch (Exception e) {
                Logger.Error(e.Message + "-" + e.ToString(), false);
                Error?.Invoke("Error al conectarse al servicio: " + e.Message + "-" + e.ToString(), "");

            }

        }

		/// <summary>
		/// Collects the inner text of every &lt;url&gt; element, at any depth and in document
		/// order, into a new list that replaces urlsDependencia. Input that is not XML leaves the
		/// previous list as it was.
		/// </summary>
		public void parsearUrlDeRespuesta(string xmlRespuesta)
        {
			if (IsXml(xmlRespuesta))
            {
                var xmldoc = new XmlDocument();
				xmldoc.LoadXml(xmlRespuesta);
				XmlNodeList nodeList = xmldoc.GetElementsByTagName("url");
				IList<String> urls = new List<String>();
				for(int  f =0; f < nodeList.Count; f++)
				{
					urls.Add( nodeList[f].InnerText );			
				}
				urlsDependencia=urls;				
			}		
		}
		
		/// <summary>
		/// Hands out one URL and removes it from the list, so each call yields a different
		/// candidate. An empty list gives an empty string, and a single entry is returned whatever
		/// the mode. With [a, b, c], Ordenado returns a and leaves [b, c]; Aleatorio picks an index
		/// from 0 to 2. urlsDependencia must already be set, otherwise Count throws.
		/// </summary>
		public string geturlDependencia()
		{		
			if (urlsDependencia.Count <= 0) {
				return String.Empty;
			}
			else if (urlsDependencia.Count == 1) {
				
				string _url= urlsDependencia[0];
				urlsDependencia.RemoveAt( 0 );
				return _url;
			}
			if (DescargaMode.Aleatorio==DownloadMode) {
				// A new Random is created on each call and seeded from the clock.
				var random = new Random();
				int index = random.Next(urlsDependencia.Count);
				string _url = urlsDependencia[index];
				urlsDependencia.RemoveAt( index );
				return _url;
			}
			if (DownloadMode == DescargaMode.Ordenado) {
				// The removal inside the foreach is followed at once by return, so the enumerator
				// is never advanced after the list changes.
				foreach (string urlx in urlsDependencia) {
					urlsDependencia.Remove( urlx );
 				return urlx;					
				}
			}
			
			return String.Empty;
		}

        /// <summary>
        /// Extracts the reply fields by plain text search rather than with the XML parser, then
        /// starts the download from the first URL handed out. Any exception, including one caused
        /// by a missing tag, is caught below, shown with the dependency's Error template, and ends
        /// the process with code 4.
        /// </summary>
        private void IniciaMain(string Respuesta)
        {
            System.Diagnostics.Debug.WriteLine("--------------IniciaMain-----------------");

            Logger.Info("La inicial es: " + Inicial, true);
            Logger.Info("La Nombre de la aplicacion: " + NombreAplicacion, true);


            try
            {
                RespuestaServidor = Respuesta;

                if (RespuestaServidor != "")
                {
                    // Each field is the text between the last opening tag and the last closing
                    // tag; 12 is the length of "<disponible>". For "<disponible>SI</disponible>",
                    // the start is 0+12=12, the closing tag sits at 14, and the result is "SI"
                    // (length 2). A missing tag makes LastIndexOf return -1, which can give a
                    // negative length and throw into the catch.
                    Disponible = RespuestaServidor.Substring(RespuestaServidor.LastIndexOf("<disponible>") + 12,
                                        RespuestaServidor.LastIndexOf("</disponible>") - (RespuestaServidor.LastIndexOf("<disponible>") + 12));

                    // Exact, case-sensitive match on "NO". The reason from <razon> is shown, and
                    // the process ends with code 4 before any URL is read.
                    if (Disponible == "NO")
                    {
                        MensajeRespuesta = RespuestaServidor.Substring(RespuestaServidor.LastIndexOf("<razon>") + 7,
                                            RespuestaServidor.LastIndexOf("</razon>") - (RespuestaServidor.LastIndexOf("<razon>") + 7));
                        MessageBox.Show("La dependencia/actualizacion no esta disponible,razon:"+MensajeRespuesta, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        Program.ExitApplication(4);
                        return;
                    }
						
                    // The same tag-length offset applies to every field: 7 for <fecha> and
                    // <razon>, 9 for <version> and <mensaje>, 6 for <hash>.
                    FechaRespuesta = RespuestaServidor.Substring(RespuestaServidor.LastIndexOf("<fecha>") + 7,
                                        RespuestaServidor.LastIndexOf("</fecha>") - (RespuestaServidor.LastIndexOf("<fecha>") + 7));
						
                    VersionRespuesta = RespuestaServidor.Substring(RespuestaServidor.LastIndexOf("<version>") + 9,
                                        RespuestaServidor.LastIndexOf("</version>") - (RespuestaServidor.LastIndexOf("<version>") + 9));
						
                    MensajeRespuesta = RespuestaServidor.Substring(RespuestaServidor.LastIndexOf("<mensaje>") + 9,
                                        RespuestaServidor.LastIndexOf("</mensaje>") - (RespuestaServidor.LastIndexOf("<mensaje>") + 9));
						
                    HashMd5 = RespuestaServidor.Substring(RespuestaServidor.LastIndexOf("<hash>") + 6,
										RespuestaServidor.LastIndexOf("</hash>") - (RespuestaServidor.LastIndexOf("<hash>") + 6));
						
                     // URLs are read with the XML parser, unlike the fields above, so every <url>
                     // element counts, not just the last one.
                     parsearUrlDeRespuesta(Respuesta);
                     URLRespuesta = geturlDependencia();
						
						
					 // With no <url> element there is nothing to download, so the process ends
					 // with code 4.
					 if (URLRespuesta =="") {
					 	MessageBox.Show("No existe url para la dependencia", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					 	Program.ExitApplication(4);
					 	return;
					 }
						
						
                    Logger.Info("Respuesta del servidor:", true);
                    Logger.Info(FechaRespuesta, true);
                    Logger.Info(VersionRespuesta, true);
                    Logger.Info(MensajeRespuesta, true);
					Logger.Info(URLRespuesta, true);
						


                    // Returns at once; the outcome arrives later in wc_DownloadFileCompleted.
                    descargar(URLRespuesta);
                }
                else
                {   IntPtr windowHandle = FindWindow(null, "Form1");
                    if (!windowHandle.Equals(new IntPtr(0)))
                        SetForegroundWindow(windowHandle);
                    // An empty reply is shown with the dependency's Error template and ends the
                    // process with code 15, after the window has been raised so the dialog is not
                    // hidden behind other windows.
                    Logger.Warning("Respuesta del servidor esta vacia", false);

                    String mensaje = "Ocurrió un error con la descarga e instalación de su dependencia";

                    foreach (Dependencia dp in Dependecias)
                    {
                        if (Aplicacion.ToUpper() == dp.Inical.ToUpper())
                        {
                            mensaje = FormatUtils.Format(dp.Error, new { Error = " [Respuesta del servidor vacia]" });
                            break;
                        }
                    }

                    Logger.Error("iniciaMain()" + mensaje, false);
                    MessageBox.Show(mensaje, "Error++", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Program.ExitApplication(15);
                }
            }
            catch (Exception eq)
            {
                Logger.Error("Ocurrio una excepcion :" + eq.ToString(), false);

                IntPtr windowHandle = FindWindow(null, "Form1");
                if (!windowHandle.Equals(new IntPtr(0)))
                    SetForegroundWindow(windowHandle);

                // Fallback text used when no Dependencia initial matches; otherwise the exception
                // message is placed into the template inside square brackets.
                String mensaje = "Ocurrió un error con la descarga de su dependencia";

                foreach (Dependencia dp in Dependecias)
                {
                    if (Aplicacion.ToUpper() == dp.Inical.ToUpper())
                    {
                        mensaje = FormatUtils.Format(dp.Error, new { Error = " ["+eq.Message+"]" });
                        break;
                    }
                }


                Logger.Error(mensaje, false);
                MessageBox.Show(mensaje, "Error**", MessageBoxButtons.OK, MessageBoxIcon.Error);

                Program.ExitApplication(4);
            }
        }
        #region "Auxiliares"

        /// <summary>
        /// Reports whether the text parses as a complete XML document. A parse failure, including
        /// one on an empty string, is logged and turned into false rather than thrown.
        /// </summary>
        private bool IsXml(string xml)
        {
            try
            {
                var xmldoc = new XmlDocument();
                xmldoc.LoadXml(xml);
                return true;
            }
            catch (Exception er)
            {
                Logger.Error(er.ToString(), false);
                return false;
            }
        }

        #endregion

        private void Form1_Load(object sender, EventArgs e)
        {
            Logger.Info("Form1_Load", true);
        }

        /// <summary>
        /// Formats the message with the matching dependency's Error template but only writes it to
        /// the log; the user sees the text through RaiseInstallError.
        /// </summary>
        private void ShowError(string errorMessage)
        {
            String mensaje = "Ocurrió un error con la dependencia";
            foreach (Dependencia dp in Dependecias)
            {
                if (Aplicacion.ToUpper() == dp.Inical.ToUpper())
                {
                    mensaje = FormatUtils.Format(dp.Error, new { Error = " [" + errorMessage + "]" });
                    break;
                }
            }
            Logger.Error(mensaje, false);
        }

        /// <summary>
        /// Starts an asynchronous download of the URL into the startup folder under
        /// NombreAplicacion. Progress and completion go to wc_DownloadProgressChanged and
        /// wc_DownloadFileCompleted. webClient keeps a reference so those handlers, Unsuscribe and
        /// the cancel button can reach the active client.
        /// </summary>
        private void descargar(string urlRespuesta)
        {
			
			// The watchdog is armed just before the request; if five seconds pass with no progress
			// event, OnTimedEvent ends the process.
			temporizadorDescarga = new System.Timers.Timer(5000);
            temporizadorDescarga.Elapsed += OnTimedEvent;  
			
			
            System.Diagnostics.Debug.WriteLine("----------------descargar()--");
            Logger.Info("iniciando descarga", true);
             using (var new_Client = webClient = new WebClient())
            {
                BarraProgresoDescarga.Visible = true;
                BtnAceptar.Enabled = true;
                ShowDownnloadControls(true);
                webClient.DownloadProgressChanged += wc_DownloadProgressChanged;
                webClient.DownloadFileCompleted += wc_DownloadFileCompleted;
                webClient.Headers.Add("Content-Type", "application/x-msi");
                Logger.Info("Se registraron eventos", true);
                lblUrl.Text = urlRespuesta;

                string PathAplicacion_ = Path.Combine(PathAplicacion, NombreAplicacion);

                lblNombreArchivo.Text = NombreAplicacion;

                // A malformed URL throws UriFormatException here, outside the try, and the
                // exception goes up to the caller.
                Uri myUri = new Uri(urlRespuesta);

                try {
					temporizadorDescarga.Enabled = true;
                    new_Client.DownloadFileAsync(myUri, PathAplicacion_);
					
                }
                catch (WebException webEx){
                    Logger.Error("Ocurrio un error al iniciar la descarga : " +webEx.Message+"Orignen: "+webEx.Source, false);
                }
            }
        }

        /// <summary>
        /// Alternative blocking path: marks the form as synchronous and runs
        /// iniciarDescargaSincronica on its own thread.
        /// </summary>
        private void iniciarDescargaSincronicaStart()
        {
            Logger.Info ("Iniciando modo sincronizado",true);

            IsSincronico = true;
			Thread newThread = new Thread(new ThreadStart(iniciarDescargaSincronica));
			newThread.Start();			
		}

        /// <summary>
        /// Downloads URLRespuesta to the same target path with a blocking call. It ends the process
        /// with 0 once the file exists, or with 4 on a WebException; no hash check or installation
        /// follows on this path.
        /// </summary>
        private void iniciarDescargaSincronica(){
            using (var new_Client = new WebClient())
            {
                BarraProgresoDescarga.Visible = true;
                new_Client.DownloadProgressChanged += wc_DownloadProgressChanged;
                Logger.Info("Se registraron eventos", true);
                string PathAplicacion_ = Path.Combine(PathAplicacion, NombreAplicacion);

                lblNombreArchivo.Text = NombreAplicacion;

                Uri myUri = new Uri(URLRespuesta);

                try
                {
                    new_Client.DownloadFile(myUri, PathAplicacion_);
                    Logger.Info ("Termino", true);
                    if (System.IO.File.Exists(PathAplicacion_))
                    {
                        Logger.Info("Existe archivo", true);
                        Program.ExitApplication(0);
                    }
                        
                }
                catch (WebException webEx)
                {
                    Logger.Error ("Excepcion Ocurrio un error al iniciar la descarga modo sincrono : " + webEx.Message + "Orignen: " + webEx.Source, false);
                    Program.ExitApplication(4);
                }
            }
        }

        /// <summary>
        /// Brings the window titled exactly "Form1" to the front when FindWindow returns a non-zero
        /// handle.
        /// </summary>
        public void EnviarAForeGround()
        {
            IntPtr windowHandle = FindWindow(null, "Form1");
            if (!windowHandle.Equals(new IntPtr(0)))
                SetForegroundWindow(windowHandle);
        }

        #region InitializeComponent
        /// <summary>
        /// Standard designer disposal of the component container, followed by the base form's
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
		/// <summary>
		/// Designer layout. The Cancelar Descarga button starts disabled until a download begins,
		/// and Cerrar starts hidden and disabled. With the control box off and TopMost set, the
		/// window stays in front and can only be closed through Cerrar once installation ends.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.BarraProgresoDescarga = new System.Windows.Forms.ProgressBar();
            this.lblIndicacion = new System.Windows.Forms.Label();
            this.BtnAceptar = new System.Windows.Forms.Button();
            this.lblArchivo = new System.Windows.Forms.Label();
            this.lblNombreArchivo = new System.Windows.Forms.Label();
            this.lblBytes = new System.Windows.Forms.Label();
            this.lblVelocidad = new System.Windows.Forms.Label();
            this.lblTiempoRestante = new System.Windows.Forms.Label();
            this.lblFaltanKb = new System.Windows.Forms.Label();
            this.lblDescargado = new System.Windows.Forms.Label();
            this.lblTransferencia = new System.Windows.Forms.Label();
            this.lblUrl = new System.Windows.Forms.Label();
            this.btnCerrarForm = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            //
            // BarraProgresoDescarga
            //
            this.BarraProgresoDescarga.Location = new System.Drawing.Point(23, 155);
            this.BarraProgresoDescarga.Name = "BarraProgresoDescarga";
            this.BarraProgresoDescarga.Size = new System.Drawing.Size(474, 23);
            this.BarraProgresoDescarga.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.BarraProgresoDescarga.TabIndex = 1;
            //
            // lblIndicacion
            //
            this.lblIndicacion.AutoSize = true;
            this.lblIndicacion.BackColor = System.Drawing.Color.Transparent;
            this.lblIndicacion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblIndicacion.ForeColor = System.Drawing.Color.White;
            this.lblIndicacion.Location = new System.Drawing.Point(20, 9);
            this.lblIndicacion.Name = "lblIndicacion";
            this.lblIndicacion.Size = new System.Drawing.Size(477, 32);
            this.lblIndicacion.TabIndex = 2;
            this.lblIndicacion.Text = "Espere mientras se descarga el archivo de la dependencia faltante \r\nen su equipo." +
    "";
            //
            // BtnAceptar
            //
            this.BtnAceptar.Enabled = false;
            this.BtnAceptar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnAceptar.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BtnAceptar.ForeColor = System.Drawing.Color.SteelBlue;
            this.BtnAceptar.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BtnAceptar.Location = new System.Drawing.Point(271, 222);
            this.BtnAceptar.Name = "BtnAceptar";
            this.BtnAceptar.Size = new System.Drawing.Size(143, 26);
            this.BtnAceptar.TabIndex = 32;
            this.BtnAceptar.Text = "Cancelar Descarga";
            this.BtnAceptar.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.BtnAceptar.UseVisualStyleBackColor = true;
            this.BtnAceptar.Click += new System.EventHandler(this.BtnAceptar_Click);
            //
            // lblArchivo
            //
            this.lblArchivo.AutoSize = true;
            this.lblArchivo.Location = new System.Drawing.Point(20, 73);
            this.lblArchivo.Name = "lblArchivo";
            this.lblArchivo.Size = new System.Drawing.Size(54, 13);
            this.lblArchivo.TabIndex = 33;
            this.lblArchivo.Text = "Archivo:";
            //
            // lblNombreArchivo
            //
            this.lblNombreArchivo.AutoSize = true;
            this.lblNombreArchivo.Location = new System.Drawing.Point(124, 73);
            this.lblNombreArchivo.Name = "lblNombreArchivo";
            this.lblNombreArchivo.Size = new System.Drawing.Size(94, 13);
            this.lblNombreArchivo.TabIndex = 34;
            this.lblNombreArchivo.Text = "nombre archivo";
            //
            // lblBytes
            //
            this.lblBytes.AutoSize = true;
            this.lblBytes.Location = new System.Drawing.Point(124, 98);
            this.lblBytes.Name = "lblBytes";
            this.lblBytes.Size = new System.Drawing.Size(37, 13);
            this.lblBytes.TabIndex = 35;
            this.lblBytes.Text = "bytes";
            //
            // lblVelocidad
            //
            this.lblVelocidad.AutoSize = true;
            this.lblVelocidad.Location = new System.Drawing.Point(122, 140);
            this.lblVelocidad.Name = "lblVelocidad";
            this.lblVelocidad.Size = new System.Drawing.Size(51, 13);
            this.lblVelocidad.TabIndex = 36;
            this.lblVelocidad.Text = "kb/seg ";
            //
            // lblTiempoRestante
            //
            this.lblTiempoRestante.AutoSize = true;
            this.lblTiempoRestante.Location = new System.Drawing.Point(20, 203);
            this.lblTiempoRestante.Name = "lblTiempoRestante";
            this.lblTiempoRestante.Size = new System.Drawing.Size(106, 13);
            this.lblTiempoRestante.TabIndex = 37;
            this.lblTiempoRestante.Text = "Tiempo restante: ";
            //
            // lblFaltanKb
            //
            this.lblFaltanKb.AutoSize = true;
            this.lblFaltanKb.Location = new System.Drawing.Point(20, 118);
            this.lblFaltanKb.Name = "lblFaltanKb";
            this.lblFaltanKb.Size = new System.Drawing.Size(43, 13);
            this.lblFaltanKb.TabIndex = 38;
            this.lblFaltanKb.Text = "faltan:";
            //
            // lblDescargado
            //
            this.lblDescargado.AutoSize = true;
            this.lblDescargado.Location = new System.Drawing.Point(19, 98);
            this.lblDescargado.Name = "lblDescargado";
            this.lblDescargado.Size = new System.Drawing.Size(79, 13);
            this.lblDescargado.TabIndex = 39;
            this.lblDescargado.Text = "Descargado:";
            //
            // lblTransferencia
            //
            this.lblTransferencia.AutoSize = true;
            this.lblTransferencia.Location = new System.Drawing.Point(17, 139);
            this.lblTransferencia.Name = "lblTransferencia";
            this.lblTransferencia.Size = new System.Drawing.Size(83, 13);
            this.lblTransferencia.TabIndex = 40;
            this.lblTransferencia.Text = "Tranferencia:";
            //
            // lblUrl
            //
            this.lblUrl.AutoSize = true;
            this.lblUrl.Location = new System.Drawing.Point(20, 181);
            this.lblUrl.Name = "lblUrl";
            this.lblUrl.Size = new System.Drawing.Size(21, 13);
            this.lblUrl.TabIndex = 41;
            this.lblUrl.Text = "url";
            //
            // btnCerrarForm
            //
            this.btnCerrarForm.Enabled = false;
            this.btnCerrarForm.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCerrarForm.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCerrarForm.ForeColor = System.Drawing.Color.SteelBlue;
            this.btnCerrarForm.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCerrarForm.Location = new System.Drawing.Point(122, 222);
            this.btnCerrarForm.Name = "btnCerrarForm";
            this.btnCerrarForm.Size = new System.Drawing.Size(143, 26);
            this.btnCerrarForm.TabIndex = 42;
            this.btnCerrarForm.Text = "Cerrar";
            this.btnCerrarForm.UseVisualStyleBackColor = true;
            this.btnCerrarForm.Visible = false;
            this.btnCerrarForm.Click += new System.EventHandler(this.button1_Click);
            //
            // panel1
            //
            this.panel1.BackColor = System.Drawing.Color.SteelBlue;
            this.panel1.Controls.Add(this.lblIndicacion);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.ForeColor = System.Drawing.Color.Gainsboro;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(527, 59);
            this.panel1.TabIndex = 43;
            //
            // Form1
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(527, 260);
            this.ControlBox = false;
            this.Controls.Add(this.btnCerrarForm);
            this.Controls.Add(this.lblUrl);
            this.Controls.Add(this.lblTransferencia);
            this.Controls.Add(this.lblDescargado);
            this.Controls.Add(this.lblFaltanKb);
            this.Controls.Add(this.lblTiempoRestante);
            this.Controls.Add(this.lblVelocidad);
            this.Controls.Add(this.lblBytes);
            this.Controls.Add(this.lblNombreArchivo);
            this.Controls.Add(this.lblArchivo);
            this.Controls.Add(this.BtnAceptar);
            this.Controls.Add(this.BarraProgresoDescarga);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.Color.SteelBlue;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Descarga de Dependencias";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Form1_Load_1);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion
		#region BorrarPendientes
		/// <summary>
		/// Kills every other local process whose upper-cased name contains the given text, skipping
		/// the current process by id. Only the process name is upper-cased, so the argument must be
		/// given in upper case to match.
		/// </summary>
		public static void DetenerAplicaciones(String NombreAplicacion) {
			
			Cursor.Current = Cursors.AppStarting;
			var processes = Process.GetProcesses(".");
			int idActual = Process.GetCurrentProcess().Id;
			foreach (var process in processes) {
					if (process.ProcessName.ToUpper().Contains(NombreAplicacion) && process.Id != idActual)
						process.Kill();
			}
		}
		#endregion
		
		
		/// <summary>
		/// Runs on the installer thread. It first updates the UI through the callbacks that move to
		/// the UI thread. When the folder is not marked read-only, it looks up the Dependencia
		/// whose Nombre equals the file name and starts the file with that entry's Commando as
		/// arguments. An entry with Ejecutable false, and the M10 initial, end the process with
		/// code 0. The thread then blocks in WaitForExit while the Exited event turns the
		/// installer's exit code into completion or error.
		/// </summary>
		public void EjecutarAplicacion(string Aplicacion,String pathAplicacion)
		{
			System.Diagnostics.Debug.WriteLine("Ejecutando"+Aplicacion);
			RaiseInstallProgress("Instalando aplicacion:"+Aplicacion);
			changeCOntrols();
			Logger.Info("Ejecutando(instalando) aplicacion : " + Aplicacion, true);
			DirectoryInfo appDirectory = new DirectoryInfo(pathAplicacion);			
			FileIOPermission f = new FileIOPermission(FileIOPermissionAccess.Write, pathAplicacion);
			FileInfo fileInfo = new FileInfo(pathAplicacion);
			var fileSecurity = File.GetAccessControl(pathAplicacion);			
			var rules = f.GetPathList(FileIOPermissionAccess.Write);			
			bool isadmin = IsRunningAsLocalAdmin();
			
			var atributes = File.GetAttributes(pathAplicacion);
			
			// The check is on the read-only attribute of the folder path passed in. If it is set,
			// only a permission warning is shown, and no completion or error callback is raised.
			if ((atributes & FileAttributes.ReadOnly) != FileAttributes.ReadOnly) {
				
				ProcessStartInfo start = new ProcessStartInfo();
				start.WindowStyle = ProcessWindowStyle.Hidden; // esto es para que no se muestre la consola
				start.UseShellExecute = true; // tienen que poner esto en true, sino la instalacion quedara en 0 procesos, y eso hara que libreria no reciba el finalizado
				start.CreateNoWindow = true;	//para que no se vean ventanas
				start.FileName = Path.Combine( pathAplicacion, Aplicacion );
				
				bool EjecutableValido = false;
				bool ArgumentoValido = false;
				// The first entry with a matching Nombre wins; the comparison is exact and
				// case-sensitive.
				foreach (Dependencia item in Dependecias) {
					if (item.Nombre == Aplicacion) {
						start.Arguments = item.Commando;
						ArgumentoValido = true;
                        if (!item.Ejecutable) {
							Logger.Info("La dependencia no es un ejecutable, por tanto no se ejecutara:"+item.Descripcion+ "pathAplicacion"+pathAplicacion, true);
							EjecutableValido = false;
						}else {
							EjecutableValido = true;
						}
						
						break;
					}
				}
				
				
				// EjecutableValido is also false when no entry matched, so a file with no matching
				// entry ends here with code 0.
				if (!EjecutableValido) {
					Logger.Info("la dependencia no es un ejecutable, descarga exitosa", true);
					Exit_Code = 0;
					Environment.Exit(Exit_Code);
				}
				
				// The arguments are formatted with Aplicacion and Puerto, but the process exits
				// with 0 right after, so msiexec is not started from here.
				if (Inicial.ToUpper() == "M10") {
					start.Arguments = FormatUtils.Format(start.Arguments, new { Aplicacion, Puerto });//Va a msiexec.exe
					start.FileName ="msiexec.exe ";
					Logger.Info("la depnencia es mariadb ,esta app solo se encargara de descargalo, la instalacion se delega al instalador", true);
					Exit_Code = 0;
					Environment.Exit(Exit_Code);
				}
				
				if (!ArgumentoValido) {
					Logger.Error("el puerto para la bd debe ser un numero", false);
					MessageBox.Show("el puerto para la bd debe ser un numero", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					Environment.Exit(12);					
				}
				
				Logger.Info("El programa es "+start.FileName, true);
				Logger.Info("El argumento es :"+start.Arguments, true);				
				
				System.Diagnostics.Debug.WriteLine("El programa es "+start.FileName);
				System.Diagnostics.Debug.WriteLine("El argumento es :"+start.Arguments);				
				
					// WaitForExit keeps this worker thread alive until the installer ends; any
					// exception while starting is reported with code 14.
					try {						
						Process p = Process.Start(start);
						p.EnableRaisingEvents = true;
						p.Exited += P_Exited;
						p.WaitForExit();
						}
						catch (Exception ex) {
							RaiseInstallError("No se pudo iniciar la instalacion: "+ ex.Message, 14);
						}

			}
			else{
				DialogResult result1=MessageBox.Show("La cuenta con la que ingresó no cuenta con permisos suficientes para realizar la actualizacion.\nContacte a su Administrador", "Mensaje", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Copies the installer's exit code into Exit_Code. A code of 0 is reported as success with
		/// the dependency description; any other value is reported as an error carrying that code.
		/// </summary>
		private void P_Exited(object sender, EventArgs e){
			var p = sender as Process;
			Logger.Info("P_Exited--Se ejecuto", true);
			Exit_Code=p.ExitCode;			
			if (p.ExitCode == 0) {
				Logger.Info("codigo de ejecucion : " + p.ExitCode, true);
				RaiseInstallComplete("Instalacion completada correctamente: "+ DescripcionAplicacion, 0);
				
			}else {
				Logger.Error("Codigo diferente de 0, recibiendo codigo de proceso de instalacion:"+ p.ExitCode, false);
				RaiseInstallError("Codigo diferente de 0, recibiendo codigo de proceso de instalacion:", p.ExitCode);
				
			}
		}

		/// <summary>
		/// Logs the active client's base address and every response header twice: first by index as
		/// name and value, then by enumerating the collection, which yields the names.
		/// </summary>
		private void LogHeaders(){
			if (this.webClient != null) {
					Logger.Info("wc_DownloadFileCompleted():"+this.webClient.BaseAddress, true);
					WebHeaderCollection headers = this.webClient.ResponseHeaders;
					for (int i = 0; i < headers.Count; i++) {
						String val = headers.Get( i );
						String key = headers.GetKey( i );						
						Logger.Info("cabecera: "+ key  +": "+val, true);
					}
				
					foreach (var item in this.webClient.ResponseHeaders) {
						Logger.Info(item.ToString(), true);
					}
				}
			
		}
		
		
		/// <summary>
		/// Rejects the response only while a download is in progress and its Content-Type is
		/// missing or contains text/html, so an HTML page served at the file's URL is refused. With
		/// no client, or an idle one, it returns true.
		/// </summary>
		private bool isValidContentType(){
			
			if (this.webClient != null && this.webClient.IsBusy) {
				WebHeaderCollection headers = this.webClient.ResponseHeaders;
				String val = headers.Get( "Content-Type" );
				if (String.IsNullOrEmpty(val) || val.Contains("text/html")) {
					return false;
				}
			}
			return true;
			
		}
		
		/// <summary>
		/// Same rule as the instance overload, but a rejected response throws an exception instead
		/// of returning false.
		/// </summary>
		private static bool  isValidContentType(WebClient webClient){
			
			if (webClient != null && webClient.IsBusy) {
				WebHeaderCollection headers = webClient.ResponseHeaders;
				String val = headers.Get("Content-Type");
				if (String.IsNullOrEmpty(val) || val.Contains("text/html")) {
					throw new Exception("Fomato incorrecto");
				}
			}
			return true;
			
		}
		
		/// <summary>
		/// Detaches the handlers from the current client before a retry, so that client's events no
		/// longer reach the form once descargar assigns a new one to webClient.
		/// </summary>
		private void Unsuscribe(){
			this.webClient.DownloadProgressChanged -= wc_DownloadProgressChanged;
			this.webClient.DownloadFileCompleted  -= wc_DownloadFileCompleted;
		}

		/// <summary>
		/// Moves to the UI thread, then stops the watchdog so a finished or failed download cannot
		/// trigger the stall exit. Success moves on to installation on a worker thread. A
		/// cancellation, from the button or from a rejected content type, ends with code 5. An
		/// error tries the next URL and ends with code 4 when none is left.
		/// </summary>
		private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (InvokeRequired) {
				this.Invoke(new AsyncCompletedEventHandler(wc_DownloadFileCompleted), new object[] {sender, e});
				return;
			}
			
			this.Unsuscribe();
			temporizadorDescarga.Stop();
			
			//Termino de descargar
			if (e.Error == null && !e.Cancelled)
			{
				Logger.Info("actualizando mensajes", true);
				changeCOntrols();//Instalando dependencia
				IniciarInstalacionEnOtroHIlo();

			}else if (e.Cancelled) //Si cancelo la descarga
			{
				lblIndicacion.Text = "La descarga fue cancelada";
				Logger.Error(" La descarga fue cancelada", false);
				BtnAceptar.Enabled = false;
				Program.ExitApplication(5);
			}
			else //si hubo un error
			{
				Logger.Error(" se detecto en wc_DownloadFileCompleted", false);
				
				Logger.Error("Un error ocurrio en la descarga :"+e.Error.Message, false);
				Logger.Error("trace :"+e.Error.StackTrace, false);	
				Logger.Error("origen en : "+e.Error.Source, false);
				Logger.Info( "Intentando con url alternativa",true);
				//Intentara con url alternativa...
				lblIndicacion.Text = "Intentando con url alternativa. \n Espere mientras se descarga el archivo de la dependencia \n faltante en su equipo";
									
				if (urlsDependencia.Count == 0) {
					Logger.Warning("No hay urlDependencia alternativa", false);
					Program.ExitApplication(4);
				}
				else
				{
					// geturlDependencia removes each URL it returns, so repeated failures walk
					// through the list until it is empty.
					string nuevaRespuesta = geturlDependencia();
					if (nuevaRespuesta == "") {
						Logger.Warning("No hay urlDependencia alternativa", false);
						Program.ExitApplication(4);
					}
					descargar(nuevaRespuesta);
				}
			}
		}
		
		/// <summary>
		/// Switches the window to the installing look. It can be called from any thread, because it
		/// re-invokes itself on the UI thread when needed.
		/// </summary>
		public void changeCOntrols(){
			Logger.Info("changeCOntrols", true);						
			if (lblIndicacion.InvokeRequired) {
				this.Invoke(new SimpleAction(changeCOntrols));
				return;
			}
			Logger.Info("changeCOntrols en thread correcto", true);
			ShowDownnloadControls(false);
			lblIndicacion.Text = "Instalando dependencias.Por favor espere";
			Logger.Info("Instalando dependencias.Por favor espere", true);
			BarraProgresoDescarga.Style = ProgressBarStyle.Marquee;
			BarraProgresoDescarga.Visible = true;
			BtnAceptar.Enabled = false;
			BtnAceptar.Visible = false;
			
		}
        /// <summary>
        /// Runs on a thread-pool thread when no progress event has reset the timer for five
        /// seconds. It stops the timer, kills other DESCARGADEPENDENCIA processes and ends the
        /// process with code 6 without showing a dialog.
        /// </summary>
        private static void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e){
			temporizadorDescarga.Stop();			
			Logger.Error("Error en conexion, la descarga se cancelo, asegura la conexion y reiniciala.", false);
			DetenerAplicaciones("DESCARGADEPENDENCIA");
			Environment.Exit(6);
        }
		
		/// <summary>
		/// Each progress event first checks the Content-Type; a rejected response cancels the
		/// download, which then completes as cancelled. Otherwise it updates the bar and the labels
		/// through CalculeSpeed and restarts the watchdog.
		/// </summary>
		private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			if (InvokeRequired) {
				this.Invoke(new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged), new object[] {sender, e});
				return;
			}
            
			//Shows progressbar and the size while it's downloading
			if (!isValidContentType()){
				webClient.CancelAsync();
				return;
			}
			
			// ProgressPercentage runs from 0 to 100, inside the bar's default range.
			BarraProgresoDescarga.Value = e.ProgressPercentage;
			lblBytes.Text = CalculeSpeed.BytesToKb(e.BytesReceived) + "kb de " +CalculeSpeed.BytesToKb(e.TotalBytesToReceive) + "kb(" + e.ProgressPercentage + "%)";
			calculeSpeed.TotalBytesToRecieve = e.TotalBytesToReceive;
			calculeSpeed.BytesReceived=e.BytesReceived;
			
			lblVelocidad.Text = calculeSpeed.calculeSpeedInProgress(e.BytesReceived)+"kb/seg";
			
			lblFaltanKb.Text = "Faltan:"+calculeSpeed.CalculateMBRestantes()+" Mb";
			
			lblTiempoRestante.Text = "Tiempo restante: "+calculeSpeed.CalculeTiempoRestanteStr();
			
			
			// Stop followed by Start restarts the five-second countdown from now, so only a gap of
			// five seconds between progress events ends the process.
			temporizadorDescarga.Stop();
			temporizadorDescarga.Start();
			
		}
		
		/// <summary>
		/// Cancels only while a download is running and after the user confirms. The button is then
		/// disabled so a second cancel cannot be requested, and the result arrives in
		/// wc_DownloadFileCompleted as cancelled.
		/// </summary>
		void BtnAceptar_Click(object sender, EventArgs e)
		{
			if (webClient != null && webClient.IsBusy) {
				if ( DialogResult.Yes == MessageBox.Show("¿Desea detener la descarga?", "Confirmacion", MessageBoxButtons.YesNo, MessageBoxIcon.Question) ) {					
					webClient.CancelAsync();
					Button btn = (sender as Button);
					btn.Enabled = false;
				}
			}
		}

	

		/// <summary>
		/// Runs on the installer thread. It checks, in order, that the file exists and that its
		/// hash matches, and reports either failure with code 13 before EjecutarAplicacion is
		/// reached.
		/// </summary>
		private void IniciarInstalacion()
		{
			System.Diagnostics.Debug.WriteLine("iniciarInstalacion");

			string PathAplicacion_ = Path.Combine( PathAplicacion, NombreAplicacion );

			if(!File.Exists( PathAplicacion_ ))
			{
				ShowError("el archivo descargado no existe: "+ NombreAplicacion);
				RaiseInstallError("el archivo descargado no existe: "+ NombreAplicacion, 13);
				return;
			}

			
			if (!VerificarMD5(PathAplicacion_)) {
				ShowError("el archivo  corrupto o no esta completo(MD5): "+ NombreAplicacion);
				RaiseInstallError("el archivo esta corrupto o no esta completo(MD5): "+ NombreAplicacion, 13);
				return;
			}
			
			
			EjecutarAplicacion(NombreAplicacion, PathAplicacion);
		}

		/// <summary>
		/// Uses the first Dependencia whose Inical equals Aplicacion case-insensitively. An entry
		/// with no MD5Sum passes without hashing; otherwise the file's hash must equal HashMd5 from
		/// the server reply exactly, letter case included. No matching entry returns false.
		/// </summary>
		public bool VerificarMD5(string pathAplicacion)
		{
			
			foreach (Dependencia dep in Dependecias) {
				if (Aplicacion.ToUpper() == dep.Inical.ToUpper()) {
					
					
					if (String.IsNullOrEmpty( dep.MD5Sum )) {
						Logger.Warning("La dependencia :"+dep.Nombre +" no tiene checksum, se  deja pasar por ahora(en respuesta del server implementar devolver checsum", false);
						return true;
					}
					Logger.Info("Obteniendo hash de archivo:" +pathAplicacion, true);
					var hashActual = SumCheck.GetMD5HashFromFile(pathAplicacion); // a lo pedido
					Logger.Info(String.Format("Comparando hash del server:{0} con el hash actual del archivo:{1}",HashMd5,hashActual), true);
					
					if (HashMd5 == hashActual) return true;
					
					
					return false;
				}				
			}
			return false;//no existe dep
		}
		
		/// <summary>
		/// Switches the application domain to Windows principals so Thread.CurrentPrincipal can be
		/// cast to WindowsPrincipal, then checks membership in the built-in Administrators role.
		/// </summary>
		public static bool IsRunningAsLocalAdmin()
        {
            // Get current Windows user
            AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);

            // Return TRUE if user is in role "Administrator"
            return ((System.Security.Principal.WindowsPrincipal)Thread.CurrentPrincipal).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }



		/// <summary>
		/// Computes a transfer rate from the change since the previous call; the first call, with
		/// lastBytes at 0, only records a baseline. diff.Seconds is the whole-second part of the
		/// span, so 500000 new bytes over 2.5 s give Seconds 2 and a rate of 250000. Under one
		/// second, the label and the baseline are left unchanged.
		/// </summary>
		private void progressChanged(long bytes) {

			if (lastBytes == 0) {
				lastUpdate = DateTime.Now;
				lastBytes = bytes;
			}
			else {
				DateTime now = DateTime.Now;
				if(now == lastUpdate) return;
				
				TimeSpan diff = now - lastUpdate;

				long bytesNuevos = bytes - lastBytes;
				
				long kbsec = (diff.Seconds == 0? 1:bytesNuevos / diff.Seconds);
				
				if(diff.Seconds == 0) return;
					lblVelocidad.Text = kbsec +"kb/seg";
				lastBytes = bytes;
				lastUpdate = now;
				
			}
			
		}

		/// <summary>
		/// Baseline for progressChanged; zero means no sample has been taken yet.
		/// </summary>
		private long lastBytes =0;
		private DateTime lastUpdate;

        /// <summary>
        /// Shift+Up shows a fixed message box; no other key is handled.
        /// </summary>
        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Up)
                MessageBox.Show("My message");
        }

        /// <summary>
        /// Shows or hides all the download-detail labels together; the progress bar and the buttons
        /// are handled separately.
        /// </summary>
        private void ShowDownnloadControls(bool visible)
        {
            lblArchivo.Visible = visible;
            lblNombreArchivo.Visible = visible;
            lblDescargado.Visible = visible;
            lblBytes.Visible = visible;
            lblTransferencia.Visible = visible;
            lblVelocidad.Visible = visible;
            lblFaltanKb.Visible = visible;
            lblUrl.Visible = visible;
            lblTiempoRestante.Visible = visible;
        }

        /// <summary>
        /// Hides the download details until a download starts and tints the header by product;
        /// values other than PREMIUM and PLUS keep the designer's SteelBlue.
        /// </summary>
        private void Form1_Load_1(object sender, EventArgs e)
        {
            ShowDownnloadControls(false);
            switch (producto)
            {
                case Productos.PREMIUM:
                    this.panel1.BackColor = Color.Goldenrod;
                    break;
                case Productos.PLUS:
                    this.panel1.BackColor = Color.SteelBlue;
                    break;
            }
        }

        /// <summary>
        /// Ends the process with Exit_Code, which is -1 unless an installation callback has set it.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Logger.Info("CLicl Cerrar Form", true);
            Environment.Exit(Form1.Exit_Code);
        }
    }


}
