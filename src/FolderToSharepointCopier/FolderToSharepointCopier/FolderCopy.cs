namespace FolderToSharepointCopier
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// Windows service that watches the folder in the RutaCopiado setting and uploads each created,
    /// changed or renamed file to the document library given by RutaSharepoint.
    /// </summary>
    public class FolderCopy : System.ServiceProcess.ServiceBase
    {
        private System.IO.FileSystemWatcher fsWatcher;
        private System.Diagnostics.EventLog evtLog;

        private System.Uri urlDocumentLibrarySharepoint;
        public System.Uri UrlDocumentLibrarySharepoint
        {
            get { return urlDocumentLibrarySharepoint; }
            set { urlDocumentLibrarySharepoint = value; }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public FolderCopy()
        {
            //Inicializa los componentes del servicio
            InitializeComponent();

            //Si el origen no existe, lo crea
            if (!System.Diagnostics.EventLog.SourceExists("FolderToSharepoint"))
            {
                // The source must be registered before the EventLog component below can write
                // under it, and it is registered only once per machine.
                System.Diagnostics.EventLog.CreateEventSource("FolderToSharepoint", "FolderToSharepointLog");
            }
            //Configura el origen y el registro del objeto EventLog
            evtLog.Source = "FolderToSharepoint";
            evtLog.Log = "FolderToSharepointLog";
        }

        protected override void OnStart(string[] args)
        {
            evtLog.WriteEntry("FolderToSharepoint service Start");

            //Obtiene la ruta de la carpeta origen del fichero de configuracion
            string rutaOrigen = System.Configuration.ConfigurationSettings.AppSettings["RutaCopiado"];
            //Comprueba que la ruta origen no está vacía. Si no lo está, mira los cambios de esa ruta
            if (!String.IsNullOrEmpty(rutaOrigen))
            {
                fsWatcher.Path = rutaOrigen;
                evtLog.WriteEntry(String.Format("Observando la carpeta {0} ", rutaOrigen));
            }
            else
            {
                evtLog.WriteEntry(String.Format("La carpeta {0} no existe", rutaOrigen));
            }

            //Obtiene la ruta de Sharepoint del fichero de configuracion
            string rutaSharepoint = System.Configuration.ConfigurationSettings.AppSettings["RutaSharepoint"];
            //Si la ruta contiene http://, la ruta es válida y se guarda
            if (!String.IsNullOrEmpty(rutaSharepoint) && rutaSharepoint.Contains("http://"))
            {
                UrlDocumentLibrarySharepoint = new Uri(rutaSharepoint);
                evtLog.WriteEntry(String.Format("Lo ficheros se copiaran a la document library ubicada en {0} ", rutaSharepoint));
            }
            else
            {
                evtLog.WriteEntry(String.Format("La ruta {0} no existe", rutaSharepoint));
            }
        }
        protected override void OnStop()
        {
            evtLog.WriteEntry("FolderToSharepoint service Stop");
        }
        private void evtLog_EntryWritten(object sender, System.Diagnostics.EntryWrittenEventArgs e)
        {
        }
        protected override void OnPause()
        {
            base.OnPause();
            evtLog.WriteEntry("FolderToSharepoint service Paused");
        }
        protected override void OnContinue()
        {
            base.OnContinue();
            evtLog.WriteEntry("FolderToSharepoint service Continue");
        }
        //Este evento salta cuando se cambia, crea, borra o renombra algun fichero en la carpeta origen
        private void fsWatcher_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            // Deleted is never wired to this handler, so only Changed, Created and Renamed arrive
            // here. For Renamed, FullPath is the new name.
            switch (e.ChangeType)
            {
                case System.IO.WatcherChangeTypes.Changed:
                    evtLog.WriteEntry("Nuevo fichero cambiado " + e.FullPath);
                    CopiaArchivoSp2010(e.FullPath);
                    break;
                case System.IO.WatcherChangeTypes.Created:
                    evtLog.WriteEntry("Nuevo Fichero creado " + e.FullPath);
                    CopiaArchivoSp2010(e.FullPath);
                    break;
                case System.IO.WatcherChangeTypes.Deleted:
                    break;
                case System.IO.WatcherChangeTypes.Renamed:
                    evtLog.WriteEntry("Fichero renombrado " + e.FullPath);
                    CopiaArchivoSp2010(e.FullPath);
                    break;
            }
        }
        private void CopiaArchivoSp2010(string ruta)
        {
            try
            {
                using (ClientContext ctx = new ClientContext(new Uri(new Uri(UrlDocumentLibrarySharepoint.AbsoluteUri.TrimEnd('/')), ".").AbsoluteUri))
                {
                    FolderCollection folders = ctx.Web.Folders;
                    ctx.Load(folders);
                    ctx.ExecuteQuery();
                    //Busca la carpeta de la document library indicada en la ruta
                    List<Folder> lstFolders = folders.ToList();
                    // The library is matched by its unescaped last URL segment, so
                    // Shared%20Documents/ matches a folder named "Shared Documents". If none
                    // matches, dlFolder is null and the upload ends in the catch.
                    var searchfolder = lstFolders.Where(folder => folder.Name == Uri.UnescapeDataString(UrlDocumentLibrarySharepoint.Segments.Last().Replace("/", "")));
                    Folder dlFolder = searchfolder.FirstOrDefault();

                    var fileName = Path.GetFileName(ruta);
                    //Convertimos el fichero en un bytearray
                    FileStream fstream = System.IO.File.OpenRead(ruta);
                    byte[] contents = new byte[fstream.Length];
                    fstream.Read(contents, 0, (int)fstream.Length);
                    fstream.Close();

                    //Creamos la informacion del fichero
                    FileCreationInformation newFile = new FileCreationInformation();
                    newFile.Content = contents;
                    // Overwrite lets repeated Changed events for one file replace the earlier
                    // upload instead of failing.
                    newFile.Overwrite = true;
                    // Only the file name is used, so the file lands directly in the library
                    // folder.
                    newFile.Url = fileName;

                    //Añadimos el fichero a la document library
                    dlFolder.Files.Add(newFile);
                    ctx.ExecuteQuery();
                }
            }
            catch (Exception exc)
            {
                // Any failure, such as a null URL or a file still locked by its writer, is only
                // logged and the event is not retried.
                evtLog.WriteEntry(String.Format("Error: {0} \n Excepcion:{1}\n Source:{2}", exc.Message, exc.InnerException, exc.Source));
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ((disposing && (components != null)))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.fsWatcher = new System.IO.FileSystemWatcher();
            this.evtLog = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.fsWatcher)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.evtLog)).BeginInit();
            // 
            // fsWatcher
            // 
            this.fsWatcher.EnableRaisingEvents = true;
            this.fsWatcher.Changed += new System.IO.FileSystemEventHandler(this.fsWatcher_Changed);
            this.fsWatcher.Created += new System.IO.FileSystemEventHandler(this.fsWatcher_Changed);
            this.fsWatcher.Renamed += new System.IO.RenamedEventHandler(this.fsWatcher_Changed);
            // 
            // evtLog
            // 
            this.evtLog.EntryWritten += new System.Diagnostics.EntryWrittenEventHandler(this.evtLog_EntryWritten);
            // 
            // Service1
            // 
            this.ServiceName = "Service1";
            this.CanPauseAndContinue = true;
            ((System.ComponentModel.ISupportInitialize)(this.fsWatcher)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.evtLog)).EndInit();
        }
        #endregion
    }
}
