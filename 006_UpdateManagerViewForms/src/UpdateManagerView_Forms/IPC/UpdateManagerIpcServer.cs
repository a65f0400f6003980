using System;
using System.Diagnostics;
using System.ServiceModel;

namespace UpdateManagerView_Forms.IPC
{
    /// <summary>
    /// Hosts the running instance's IUpdateManagerIpcContract on the named pipe addressed by its
    /// process id, where UpdateManagerIpcClient looks for it.
    /// </summary>
    public static class UpdateManagerIpcServer
    {
        private static ServiceHost host;

        public static void StartServer(UpdateManagerController controller)
        {
            var address = String.Format(UpdateManagerIpc.AddressTemplate, Process.GetCurrentProcess().Id);
            host = new ServiceHost(new UpdateManagerIpcService(controller));
            host.AddServiceEndpoint(typeof(IUpdateManagerIpcContract), new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), address);
            host.Open();
        }

        public static void StopServer()
        {
            if (host != null)
            {
                host.Close();
                host = null;
            }
        }
    }
}
