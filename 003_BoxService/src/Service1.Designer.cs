namespace BoxService
{
    partial class ProjectInstaller
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 元件設計工具產生的程式碼

        private void InitializeComponent()
        {
            this.BoxServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.BoxService = new System.ServiceProcess.ServiceInstaller();
            //
            // BoxServiceProcessInstaller
            //
            this.BoxServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.BoxServiceProcessInstaller.Password = null;
            this.BoxServiceProcessInstaller.Username = null;
            // 
            // BoxService
            // 
            this.BoxService.DelayedAutoStart = true;
            this.BoxService.Description = "Cache and update the game";
            this.BoxService.DisplayName = "BoxService";
            this.BoxService.ServiceName = "BoxService";
            this.BoxService.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            //
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.BoxServiceProcessInstaller,
            this.BoxService});
        }

        #endregion

        private System.ServiceProcess.ServiceProcessInstaller BoxServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller BoxService;
    }

    partial class FunService
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 元件設計工具產生的程式碼

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "BoxService";
        }

        #endregion
    }
}
