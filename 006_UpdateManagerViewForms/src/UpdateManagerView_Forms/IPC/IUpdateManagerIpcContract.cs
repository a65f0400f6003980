/*
 * Defines the WCF service contract through which another instance is asked for its install
 * directory, told to show its user interface, or shut down.
 */
using System.ServiceModel;
using IO=System.IO;

namespace UpdateManagerView_Forms.IPC
{
    [ServiceContract(Namespace = "https://update.example")]
    public interface IUpdateManagerIpcContract
    {
        [OperationContract]
        string GetInstallDirectory();
        
        [OperationContract]
        bool ShowUserInterface();
        
        [OperationContract]
        void Shutdown();
    }
}
