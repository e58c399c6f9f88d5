//Sustituto sencillo de un sitio de SharePoint en http://localhost/ (puerto 80), que no se puede tener aqui.
//Su argumento es una carpeta cuyas subcarpetas son las document libraries; un segundo argumento opcional da
//otra direccion del sitio (por ejemplo http://localhost:8080/sites/equipo/), a la que son relativas las rutas.
//GET / devuelve sus nombres, uno por linea; PUT /<library>/<fichero>?overwrite=<True|False> guarda el fichero
//en <carpeta>/<library>/<fichero>. Una library desconocida da 404 y un fichero existente sin Overwrite da 409.
namespace SharePointServer
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;

    static class Program
    {
        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            string sitio = args.Length > 1 ? args[1] : "http://localhost:80/";
            listener.Prefixes.Add(sitio);
            int inicio = new Uri(sitio).AbsolutePath.Length;
            listener.Start();
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                Atiende(ctx.Request, ctx.Response, args[0], inicio);
                ctx.Response.Close();
            }
        }

        static void Atiende(HttpListenerRequest request, HttpListenerResponse response, string raiz, int inicio)
        {
            string[] partes = request.RawUrl.Substring(inicio).Split('?');
            string[] ruta = partes[0].Trim('/').Split('/').Select(System.Uri.UnescapeDataString).ToArray();
            if (request.HttpMethod != "PUT")
            {
                byte[] nombres = System.Text.Encoding.UTF8.GetBytes(String.Join("\n", Directory.GetDirectories(raiz).Select(Path.GetFileName)));
                response.OutputStream.Write(nombres, 0, nombres.Length);
                return;
            }
            string library = Path.Combine(raiz, ruta[0]);
            if (ruta.Length != 2 || !Directory.Exists(library))
            {
                response.StatusCode = 404;
                return;
            }
            string fichero = Path.Combine(library, ruta[1]);
            if (File.Exists(fichero) && partes.Length > 1 && partes[1] == "overwrite=False")
            {
                response.StatusCode = 409;
                return;
            }
            using (FileStream destino = File.Create(fichero))
            {
                request.InputStream.CopyTo(destino);
            }
        }
    }
}
