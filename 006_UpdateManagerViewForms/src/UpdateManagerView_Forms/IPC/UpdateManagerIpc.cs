/*
 * Holds the named-pipe address pattern; {0} is filled with the id of the target process.
 */
using System.ServiceModel;
using IO=System.IO;

namespace UpdateManagerView_Forms.IPC
{
    public class UpdateManagerIpc
    {
        public const string AddressTemplate = @"net.pipe://localhost/zalrivo/updatemanager/{0}";
    }
    
}
