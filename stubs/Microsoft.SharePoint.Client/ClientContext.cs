//Sustituto pequeño del modelo de objetos cliente de SharePoint (Microsoft.SharePoint.Client),
//que no se puede obtener aqui. Solo tiene lo que usa FolderCopy y habla por HTTP con el sitio:
//GET <sitio>/ devuelve los nombres de las document libraries, uno por linea;
//PUT <sitio>/<library>/<fichero>?overwrite=<True|False> sube el contenido del fichero.
namespace Microsoft.SharePoint.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    /// <summary>
    /// The real FileCollection.Add returns the new File, while this stub returns nothing. As in the
    /// library, the upload is only queued here and is sent at the next ExecuteQuery.
    /// </summary>
    public class ClientContext : System.IDisposable
    {
        private readonly string url;
        //Peticiones pendientes hasta la siguiente llamada a ExecuteQuery
        private readonly List<System.Action<WebClient>> pendientes = new List<System.Action<WebClient>>();

        public ClientContext(string url)
        {
            this.url = url.TrimEnd('/');
            Web = new Web(this);
        }

        public Web Web { get; private set; }

        public void Load(FolderCollection folders)
        {
            pendientes.Add(cliente => folders.Rellena(cliente.DownloadString(url + "/")));
        }

        internal void Sube(string library, FileCreationInformation info)
        {
            string destino = String.Format("{0}/{1}/{2}?overwrite={3}", url, System.Uri.EscapeDataString(library), System.Uri.EscapeDataString(info.Url), info.Overwrite);
            pendientes.Add(cliente => cliente.UploadData(destino, "PUT", info.Content));
        }

        //Envia las peticiones pendientes; un error HTTP sale como WebException
        public void ExecuteQuery()
        {
            // Here each queued action becomes its own HTTP call, so a failure surfaces as
            // WebException. The real library sends the whole batch in one request and reports
            // server-side errors as ServerException.
            using (WebClient cliente = new WebClient())
            {
                cliente.Encoding = System.Text.Encoding.UTF8;
                System.Action<WebClient>[] peticiones = pendientes.ToArray();
                pendientes.Clear();
                foreach (System.Action<WebClient> peticion in peticiones)
                {
                    peticion(cliente);
                }
            }
        }

        public void Dispose()
        {
            pendientes.Clear();
        }
    }

    public class Web
    {
        internal Web(ClientContext context)
        {
            Folders = new FolderCollection(context);
        }

        public FolderCollection Folders { get; private set; }
    }

    public class FolderCollection : IEnumerable<Folder>
    {
        private readonly ClientContext context;
        private List<Folder> folders = new List<Folder>();

        internal FolderCollection(ClientContext context)
        {
            this.context = context;
        }

        internal void Rellena(string nombres)
        {
            folders = nombres.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries).Select(nombre => new Folder(context, nombre)).ToList();
        }

        public IEnumerator<Folder> GetEnumerator()
        {
            return folders.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Folder
    {
        internal Folder(ClientContext context, string name)
        {
            Name = name;
            Files = new FileCollection(context, name);
        }

        public string Name { get; private set; }

        public FileCollection Files { get; private set; }
    }

    public class FileCollection
    {
        private readonly ClientContext context;
        private readonly string library;

        internal FileCollection(ClientContext context, string library)
        {
            this.context = context;
            this.library = library;
        }

        public void Add(FileCreationInformation parameters)
        {
            context.Sube(library, parameters);
        }
    }

    public class FileCreationInformation
    {
        public byte[] Content { get; set; }

        public bool Overwrite { get; set; }

        public string Url { get; set; }
    }
}
