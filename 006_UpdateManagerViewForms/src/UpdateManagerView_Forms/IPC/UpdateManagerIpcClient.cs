/*
 * Finds another running copy of this same executable that serves the requested install directory,
 * and keeps a WCF channel to it. Connect scans every process whose name matches the current one
 * case-insensitively but whose id differs. For each, it builds the pipe address from the id, asks
 * that process for its install directory, and stores the first channel whose answer matches
 * case-insensitively. An exception while probing a process only skips that process.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using IO=System.IO;

namespace UpdateManagerView_Forms.IPC
{
    public class UpdateManagerIpcClient
    {
        public IUpdateManagerIpcContract Channel{ get; private set; }
        
        public bool Connect(UpdateManagerArguments arguments)
        {
            var installDir = arguments.Pg5Directory;
            var currentProcess = Process.GetCurrentProcess();
            
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    if (string.Equals(process.ProcessName, currentProcess.ProcessName, StringComparison.OrdinalIgnoreCase) && process.Id != currentProcess.Id && !process.HasExited)
                    {
                        var id = process.Id;
                        // The process id picks the pipe, so with instances 1200 and 1300 running,
                        // the second is reached at the template with 1300 in place of {0}.
                        var address = String.Format(UpdateManagerIpc.AddressTemplate, id);
                        var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                        var endpoint = new EndpointAddress(address);
                        var factory = ChannelFactory<IUpdateManagerIpcContract>.CreateChannel(binding, endpoint);

                        if (factory != null)
                        {
                            var processInstallDir = factory.GetInstallDirectory();

                            if (string.Equals(installDir, processInstallDir, StringComparison.InvariantCultureIgnoreCase))
                            {
                                Channel = factory;
                                return true;
                            }
                        }
                    }
                }
                catch(Exception)
                {
                }
            }
            // Reached when no candidate answered with a matching directory; Channel is not reset
            // here and keeps any earlier value.
            return false;
        }
    }
}
