/*
 * These tests run the copier service end to end. Each test gets its own temporary folder, holding
 * a copy of the service executable, the client library and a stub SharePoint site on port 80 that
 * serves a library folder. Inicia writes the service's config and starts it through mono-service
 * with a lock file. Mono's local event log is pointed at a fresh folder, and EsperaEntrada polls
 * that folder for the expected messages. Senal sends signals to the PID found in the lock file.
 * Dispose kills the service and the site, then deletes the folder.
 */
namespace FolderToSharepointCopier.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using Xunit;

    //Arranca el servicio con mono-service y el sustituto del sitio de SharePoint, como indica el README
    public class FolderCopyTests : System.IDisposable
    {
        /// <summary>
        /// The test output folder, which holds the service executable, the client dll and
        /// SharePointServer.exe.
        /// </summary>
        private readonly string bin = System.AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// xUnit builds a new instance for each Fact, so every test gets its own random folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string copiado;
        private readonly string library;
        private readonly Process servidor;
        /// <summary>
        /// mono-service writes the service's PID here, and Senal reads it. The file exists only
        /// while the service runs.
        /// </summary>
        private readonly string lockFile;
        /// <summary>
        /// Inicia replaces this on every start, so entries from an earlier run in the same test
        /// cannot satisfy later waits.
        /// </summary>
        private string log;

        public FolderCopyTests()
        {
            lockFile = Path.Combine(dir, "servicio.lock");
            copiado = Directory.CreateDirectory(Path.Combine(dir, "Copiado")).FullName;
            library = Directory.CreateDirectory(Path.Combine(dir, "Sitio", "Documentos")).FullName;
            foreach (string fichero in new[] { "FolderToSharepointCopier.exe", "Microsoft.SharePoint.Client.dll" })
            {
                File.Copy(Path.Combine(bin, fichero), Path.Combine(dir, fichero));
            }
            // The site's root is the Sitio folder, whose only subfolder is Documentos.
            servidor = Sitio(library, "http://localhost:80/");
        }

        //Arranca el sustituto del sitio, en la direccion dada, con la carpeta de la library, y espera a que responda
        private Process Sitio(string carpeta, string url)
        {
            // The parent of the library folder is passed as the site root, so a GET lists the
            // library's name.
            Process sitio = Ejecuta("mono", String.Format("\"{0}\" \"{1}\" {2}", Path.Combine(bin, "SharePointServer.exe"), Path.GetDirectoryName(carpeta), url));
            Espera(() =>
            {
                try
                {
                    // The site counts as ready only when the body is exactly the one library name,
                    // for example "Documentos". A single folder gives no newline.
                    return new WebClient().DownloadString(url) == Path.GetFileName(carpeta);
                }
                catch (WebException)
                {
                    return false;
                }
            }, "el sitio");
            return sitio;
        }

        public void Dispose()
        {
            if (File.Exists(lockFile))
            {
                // KILL ends the service without waiting for a clean stop. Tests that leave it
                // running, such as PausaYContinua, rely on this.
                Senal("KILL");
            }
            // The site may already be dead, because RegistraLosErrores kills it; Kill on an exited
            // process would throw.
            if (!servidor.HasExited)
            {
                servidor.Kill();
            }
            Directory.Delete(dir, true);
        }

        private Process Ejecuta(string programa, string argumentos, string logEventos = null)
        {
            ProcessStartInfo info = new ProcessStartInfo(programa, argumentos);
            info.UseShellExecute = false;
            info.WorkingDirectory = dir;
            info.RedirectStandardOutput = true;
            if (logEventos != null)
            {
                // With local:<folder>, Mono's EventLog writes its entries as files under that
                // folder instead of to a system log.
                info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + logEventos;
            }
            return Process.Start(info);
        }

        private static void Espera(System.Func<bool> condicion, string que)
        {
            Stopwatch reloj = Stopwatch.StartNew();
            while (!condicion())
            {
                // The test fails once 30 seconds have passed, after about 150 polls at 200 ms.
                Assert.True(reloj.Elapsed.TotalSeconds < 30, "No llega: " + que);
                System.Threading.Thread.Sleep(200);
            }
        }

        //Escribe el .exe.config y arranca el servicio, con un registro de eventos nuevo
        private void Inicia(string rutaCopiado, string rutaSharepoint)
        {
            // RutaCopiado is the folder to watch and RutaSharepoint the library URL. Both are
            // inserted into the XML as given.
            File.WriteAllText(Path.Combine(dir, "FolderToSharepointCopier.exe.config"), String.Format("<configuration><appSettings><add key=\"RutaCopiado\" value=\"{0}\" /><add key=\"RutaSharepoint\" value=\"{1}\" /></appSettings></configuration>", rutaCopiado, rutaSharepoint));
            log = Path.Combine(dir, Path.GetRandomFileName());
            // Only the mono-service command is awaited; the tests confirm the service through its
            // log entries.
            Ejecuta("mono-service", "-l:servicio.lock FolderToSharepointCopier.exe", log).WaitForExit();
        }

        private void EsperaEntrada(string texto)
        {
            // The log folder only appears once the first entry is written, hence the Exists check.
            Espera(() => Directory.Exists(log) && Directory.GetFiles(log, "*.log", SearchOption.AllDirectories).Any(entrada => File.ReadAllText(entrada).Contains(texto)), texto);
        }

        private void Senal(string senal)
        {
            // A lock file that exists but is still empty would give kill no PID, so this waits for
            // content.
            Espera(() => File.Exists(lockFile) && File.ReadAllText(lockFile).Trim().Length > 0, "el fichero de bloqueo");
            // For example, signal TERM and PID 1234 run "kill -TERM 1234".
            Ejecuta("kill", String.Format("-{0} {1}", senal, File.ReadAllText(lockFile).Trim())).WaitForExit();
        }

        private void Para()
        {
            Senal("TERM");
            EsperaEntrada("FolderToSharepoint service Stop");
            // Waiting for the lock file to go keeps a following Inicia from clashing with the old
            // instance.
            Espera(() => !File.Exists(lockFile), "el final del servicio");
        }

        [Fact]
        public void ArrancaConLaCarpetaYLaLibraryYPara()
        {
            Inicia(copiado, "http://localhost/Documentos");
            EsperaEntrada("FolderToSharepoint service Start");
            EsperaEntrada("Observando la carpeta " + copiado);
            EsperaEntrada("Lo ficheros se copiaran a la document library ubicada en http://localhost/Documentos");
            Para();
        }

        [Fact]
        public void CopiaElFicheroEscritoYLoReemplaza()
        {
            Inicia(copiado, "http://localhost/Documentos");
            EsperaEntrada("Lo ficheros se copiaran");
            // Writing the same name twice checks that the second upload replaces the first. The ñ
            // and á in the name pass through the escaping in the upload URL and the unescaping in
            // the site.
            foreach (string contenido in new[] { "primera versión", "otra" })
            {
                File.WriteAllText(Path.Combine(copiado, "informe ñá.txt"), contenido);
                string copia = Path.Combine(library, "informe ñá.txt");
                // The wait compares content, so the second pass is not satisfied by the first
                // copy.
                Espera(() => File.Exists(copia) && File.ReadAllText(copia) == contenido, contenido);
            }

            //Una library con espacio en un sitio con su puerto y su ruta
            Para();
            // This site's only library is "Mis Documentos", with a space, under a different port
            // and path. The stub strips the /sites/equipo/ prefix before reading the library name.
            string otra = Directory.CreateDirectory(Path.Combine(dir, "Equipo", "Mis Documentos")).FullName;
            Process equipo = Sitio(otra, "http://localhost:8080/sites/equipo/");
            try
            {
                Inicia(copiado, "http://localhost:8080/sites/equipo/Mis Documentos");
                EsperaEntrada("Lo ficheros se copiaran");
                File.WriteAllText(Path.Combine(copiado, "a.txt"), "a");
                Espera(() => File.Exists(Path.Combine(otra, "a.txt")), "Mis Documentos");
            }
            finally
            {
                // Only this second site is killed here; the service is left to Dispose through the
                // lock file.
                equipo.Kill();
            }
        }

        [Fact]
        public void CopiaElFicheroRenombrado()
        {
            // a.txt exists before the service starts; the test then waits for the rename entry and
            // for b.txt in the library.
            File.WriteAllText(Path.Combine(copiado, "a.txt"), "a");
            Inicia(copiado, "http://localhost/Documentos");
            EsperaEntrada("Lo ficheros se copiaran");
            //File.Move de Mono enlaza y borra; mv renombra
            Ejecuta("mv", "Copiado/a.txt Copiado/b.txt").WaitForExit();
            EsperaEntrada("Fichero renombrado " + Path.Combine(copiado, "b.txt"));
            Espera(() => File.Exists(Path.Combine(library, "b.txt")), "b.txt");
        }

        [Fact]
        public void PausaYContinua()
        {
            Inicia(copiado, "http://localhost/Documentos");
            EsperaEntrada("Lo ficheros se copiaran");
            // mono-service pauses the service on USR1 and continues it on USR2.
            Senal("USR1");
            EsperaEntrada("FolderToSharepoint service Paused");
            Senal("USR2");
            EsperaEntrada("FolderToSharepoint service Continue");
        }

        [Fact]
        public void RegistraLosErrores()
        {
            // With an empty folder path the message has two spaces, as in "La carpeta  no existe".
            Inicia("", "sinhttp");
            EsperaEntrada("La carpeta  no existe");
            EsperaEntrada("La ruta sinhttp no existe");
            Para();

            //Una library que el sitio no tiene
            Inicia(copiado, "http://localhost/NoExiste");
            EsperaEntrada("Lo ficheros se copiaran");
            File.WriteAllText(Path.Combine(copiado, "a.txt"), "a");
            EsperaEntrada("Error:");
            Para();

            //Un sitio que no responde
            servidor.Kill();
            // Waiting for exit guarantees that nothing answers on port 80 before the service
            // starts.
            servidor.WaitForExit();
            Inicia(copiado, "http://localhost/Documentos");
            EsperaEntrada("Lo ficheros se copiaran");
            File.WriteAllText(Path.Combine(copiado, "b.txt"), "b");
            EsperaEntrada("Error:");
            // No file may have reached any library folder.
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "Sitio"), "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void InstallutilInstalaYDesinstala()
        {
            foreach (string opcion in new[] { "", "/u " })
            {
                // The option "" installs and "/u " uninstalls. ReadToEnd reads the redirected
                // output until installutil ends, and each run must report its matching event.
                Process installutil = Ejecuta("mono", "/usr/lib/mono/4.5/installutil.exe " + opcion + "FolderToSharepointCopier.exe");
                Assert.Contains(opcion == "" ? "OnAfterInstall" : "OnAfterUninstall", installutil.StandardOutput.ReadToEnd());
            }
        }
    }
}
