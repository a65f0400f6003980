/*
 * Holds one CPU entry read from a project file: its path, its deployment sequence number and
 * whether deployment is enabled, all set only through the constructor.
 */
namespace UpdateManager.FileFormats.Pg5Project
{
    public class Pg5ProjectFileCpuInfo
    {
        public string Path { get; private set; }

        public uint DeploymentSequenceNumber { get; private set; }

        public bool DeploymentEnabled { get; private set; }


        public Pg5ProjectFileCpuInfo(string path, uint deploymentSequenceNumber, bool deploymentEnabled)
        {
            Path                    = path;
            DeploymentSequenceNumber = deploymentSequenceNumber;
            DeploymentEnabled        = deploymentEnabled;
        }
    }
}
