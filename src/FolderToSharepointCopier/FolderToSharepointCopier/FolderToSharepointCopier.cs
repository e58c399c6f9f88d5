namespace FolderToSharepointCopier
{
    using System.ServiceProcess;

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            System.ServiceProcess.ServiceBase[] ServicesToRun;

            // The process hosts a single service, and FolderCopy does all the watching and
            // uploading.
            ServicesToRun = new System.ServiceProcess.ServiceBase[] { new FolderCopy() };

            System.ServiceProcess.ServiceBase.Run(ServicesToRun);
        }
    }
}
