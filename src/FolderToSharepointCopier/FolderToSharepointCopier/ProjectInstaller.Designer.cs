namespace FolderToSharepointCopier
{
    [System.ComponentModel.RunInstallerAttribute(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private System.ServiceProcess.ServiceProcessInstaller Folder2Sharepoint_serviceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller FolderToSharepointserviceInstaller;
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
            this.Folder2Sharepoint_serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.FolderToSharepointserviceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // Folder2Sharepoint_serviceProcessInstaller
            // 
            this.Folder2Sharepoint_serviceProcessInstaller.Password = null;
            this.Folder2Sharepoint_serviceProcessInstaller.Username = null;
            // 
            // FolderToSharepointserviceInstaller
            // 
            this.FolderToSharepointserviceInstaller.ServiceName = "FolderCopy";
            this.FolderToSharepointserviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.Folder2Sharepoint_serviceProcessInstaller,
            this.FolderToSharepointserviceInstaller});

        }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion

        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
