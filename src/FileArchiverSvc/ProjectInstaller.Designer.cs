namespace FileArchiverSvc
{
    partial class ProjectInstaller
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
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
            this.FileArchiverInstaller = new System.ServiceProcess.ServiceInstaller();
            this.FileArchiverProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            // 
            // FileArchiverInstaller
            // 
            this.FileArchiverInstaller.Description = "Archives Files at regular periods";
            this.FileArchiverInstaller.DisplayName = "FileArchiver";
            this.FileArchiverInstaller.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.FileArchiverProcessInstaller});
            this.FileArchiverInstaller.ServiceName = "FileArchiverSvc";
            this.FileArchiverInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // FileArchiverProcessInstaller
            // 
            this.FileArchiverProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.FileArchiverProcessInstaller.Password = null;
            this.FileArchiverProcessInstaller.Username = null;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.FileArchiverInstaller});
            this.Installers.Add(this.FileArchiverProcessInstaller);

        }

        #endregion

        internal System.ServiceProcess.ServiceInstaller FileArchiverInstaller;
        private System.ServiceProcess.ServiceProcessInstaller FileArchiverProcessInstaller;
    }
}
