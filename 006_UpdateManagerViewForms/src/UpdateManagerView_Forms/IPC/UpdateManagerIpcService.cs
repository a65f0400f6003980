using System.ServiceModel;

namespace UpdateManagerView_Forms.IPC
{
    /// <summary>
    /// What a running instance serves to a later one: its install directory, and its controller's
    /// ShowView and Shutdown.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class UpdateManagerIpcService : IUpdateManagerIpcContract
    {
        private readonly UpdateManagerController controller;

        public UpdateManagerIpcService(UpdateManagerController controller)
        {
            this.controller = controller;
        }

        public string GetInstallDirectory()
        {
            return controller.Pg5InstallationDirectory;
        }

        public bool ShowUserInterface()
        {
            controller.ShowView();
            return true;
        }

        public void Shutdown()
        {
            controller.Shutdown();
        }
    }
}
