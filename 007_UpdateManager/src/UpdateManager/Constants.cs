/*
 * Gathers fixed values shared by the update manager: key names for product reference fields and
 * file parameters, a directory id, an XML element name, license type codes, the value that marks a
 * license active, system names and two enums for result codes and download-count goals. All are
 * compile-time constants, so other assemblies that use them see a changed value only after they
 * are rebuilt.
 */
namespace UpdateManager
{
    /// <summary>
    /// Constant Values
    /// </summary>
    public class Constants
    {
        public const string ApplicationName = "Lanverex PG5 Update Manager";
        public const string ZALRIVOCompanyName = "Lanverex-Calvirel Controls AG";
        public const string DeveloperName = "Alex Morgan, Chris Baker";

        #region URL KEY PARAMETERS
        /// <summary>
        /// Keys of product reference extension fields; FwKey and FirmwareIdKey hold the same value
        /// and so address the same field.
        /// </summary>
        public class ProductRefExt
        {
            //ProductReference ext field keys
            public const string SwKey = "ishield";
            public const string ApplicationIdKey = "appid";
            public const string FbKey = "fboxid";
            public const string FwKey = "moduleid";
            public const string FirmwareNameKey = "modulename";
            public const string FirmwareIdKey = "moduleid";
            public const string FuplaTemplateKey = "fuplaTemplateId";
            public const string Pg5SampleProject = "pg5SampleProjectId";
            public const string MaKey = "docid";
        }
        public class FileParams
        {
            public const string ClientId="clientid";
        }
        #endregion

        /// <summary>
        /// Products Directories names
        /// </summary>
        public class DirectoryId
        {
            public const string UpdateServiceBaseUri = "UpdateBaseUrl";
        }

        public static class XmlFormat
        {
            //product tuple element name
            public const string ProductTupleElementName = "tuple";
        }

        #region LICENSE ATTRIBUTES
        /// <summary>
        /// license type
        /// </summary>
        public static class LicenseType
        {
            /// <summary>
            /// License types are uint codes numbered 0 to 3 instead of an enum, so they compare
            /// directly with raw numeric values.
            /// </summary>
            public const uint Free = 0;
            public const uint LicensedWithPg5 = 1;
            public const uint LicensedByZalrivo = 2;
            public const uint LicensedByThirdParty = 3;


        }

        /// <summary>
        /// active value for license
        /// </summary>
        public static class LicenseSetting
        {
            public const string Licensed = "Yes";
        }
        #endregion

        #region SYSTEM UPDATE DEFAULT
        public static class SystemNames 
        {
            public const string FuplaTemplate = "FuplaTemplate";
            public const string Pg5SampleProject = "Pg5SampleProject";
        }
        public const string ProductRefExtUpdateManagerParameterKey = "updmgr";
        public const string LanverexZipInstallerFile = "SInstall52.exe";

        #endregion

        #region Updae manager execution returned codes
        public enum ResultCode
        {
            /// <summary>
            /// Explicit values keep each result's number fixed even if members are reordered or
            /// added.
            /// </summary>
            Continue = 0,
            Restart = 1,
            Canceled = 2

        }
        #endregion

        public enum IncDownloadCountGoal
        {
            /// <summary>
            /// Likewise Download stays 0 and Install stays 1 regardless of declaration order.
            /// </summary>
            Download = 0, 
            Install = 1
        }
    }
}
