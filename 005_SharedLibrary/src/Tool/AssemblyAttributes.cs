using System;
using System.Diagnostics;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Text;
using System.Windows.Forms;

namespace SharedLibrary.Tool
{
    /// <summary>
    /// Wrapper class to get specified Attribute from an <see cref="Assembly"/>, <see cref="Type"/> or an object intance.
    /// </summary>
    public static class AssemblyAttributes
    {
        /// <summary>
        /// Returns the <see cref="Assembly"/>
        /// </summary>
        /// <param name="type"><see cref="Type"/></param>
        /// <returns><see cref="Assembly"/></returns>
        /// <exception cref="ArgumentNullException">If given Type is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        public static Assembly GetAssembly(Type type)
        {
            if (type == null)
                throw new ArgumentNullException();

            return type.Assembly;
        }

        /// <summary>
        /// Returns the <see cref="Assembly"/> itself.
        /// </summary>
        /// <param name="assembly"><see cref="Assembly"/></param>
        /// <returns><see cref="Assembly"/></returns>
        /// <exception cref="ArgumentNullException">If given Assembly is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        public static Assembly GetAssembly(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException();

            return assembly;
        }

        /// <summary>
        /// Returns the <see cref="Assembly"/> of the given object
        /// </summary>
        /// <param name="object">object</param>
        /// <returns><see cref="Assembly"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        public static Assembly GetAssembly(object @object)
        {
            if (@object == null)
                throw new ArgumentNullException();

            // A Type or an Assembly passed in as an object resolves to the assembly it stands for,
            // not to the assembly that defines System.Type or Assembly. The checks must come
            // before the GetType() fallback, or the fallback would always win.
            if (@object is Type)
                return ((Type)@object).Assembly;
            else if (@object is Assembly)
                return (Assembly)@object;

            return @object.GetType().Assembly;
        }

        /// <summary>
        /// Gets the <see cref="Assembly.CodeBase"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        public static string CodeBase(object @object)
        {
            return GetAssembly(@object).CodeBase;
        }

        public static MethodInfo EntryPoint(object @object)
        {
            return GetAssembly(@object).EntryPoint;
        }

        public static string EscapedCodeBase(object @object)
        {
            return GetAssembly(@object).EscapedCodeBase;
        }

        public static Evidence Evidence(object @object)
        {
            return GetAssembly(@object).Evidence;
        }

        public static string FullName(object @object)
        {
            return GetAssembly(@object).FullName;
        }

        public static bool GlobalAssemblyCache(object @object)
        {
            return GetAssembly(@object).GlobalAssemblyCache;
        }

        public static long HostContext(object @object)
        {
            return GetAssembly(@object).HostContext;
        }

        public static string ImageRuntimeVersion(object @object)
        {
            return GetAssembly(@object).ImageRuntimeVersion;
        }

        public static bool IsDynamic(object @object)
        {
            return GetAssembly(@object).IsDynamic;
        }

        public static bool IsFullyTrusted(object @object)
        {
            return GetAssembly(@object).IsFullyTrusted;
        }

        public static string Location(object @object)
        {
            return GetAssembly(@object).Location;
        }

        public static Module ManifestModule(object @object)
        {
            return GetAssembly(@object).ManifestModule;
        }

        public static PermissionSet PermissionSet(object @object)
        {
            return GetAssembly(@object).PermissionSet;
        }

        public static bool ReflectionOnly(object @object)
        {
            return GetAssembly(@object).ReflectionOnly;
        }

        public static SecurityRuleSet SecurityRuleSet(object @object)
        {
            return GetAssembly(@object).SecurityRuleSet;
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyAlgorithmIdAttribute.AlgorithmId"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="UInt32"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static UInt32 AlgorithmId(object @object)
        {
            // The attribute getters below all follow the same pattern. They resolve the assembly,
            // look up one attribute type, and throw a plain Exception when the assembly does not
            // carry it, rather than returning null or a default value.
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyAlgorithmIdAttribute));

            if (attribute != null)
                return ((AssemblyAlgorithmIdAttribute)attribute).AlgorithmId;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyCompanyAttribute.Company"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="String"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static string Company(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyCompanyAttribute));

            if (attribute != null)
                return ((AssemblyCompanyAttribute)attribute).Company;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyConfigurationAttribute.Configuration"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="String"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static string Configuration(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyConfigurationAttribute));

            if (attribute != null)
                return ((AssemblyConfigurationAttribute)attribute).Configuration;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyCopyrightAttribute.Copyright"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="String"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static string Copyright(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyCopyrightAttribute));

            if (attribute != null)
                return ((AssemblyCopyrightAttribute)attribute).Copyright;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyCultureAttribute.Culture"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="String"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static string Culture(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyCultureAttribute));

            if (attribute != null)
                return ((AssemblyCultureAttribute)attribute).Culture;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyDefaultAliasAttribute.DefaultAlias"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="String"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static string DefaultAlias(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyDefaultAliasAttribute));

            if (attribute != null)
                return ((AssemblyDefaultAliasAttribute)attribute).DefaultAlias;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyDelaySignAttribute.DelaySign"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="Boolean"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static bool DelaySign(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyDelaySignAttribute));

            if (attribute != null)
                return ((AssemblyDelaySignAttribute)attribute).DelaySign;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyDescriptionAttribute.Description"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="String"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static string Description(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyDescriptionAttribute));

            if (attribute != null)
                return ((AssemblyDescriptionAttribute)attribute).Description;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyFileVersionAttribute.Version"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="String"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static string FileVersion(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyFileVersionAttribute));

            if (attribute != null)
                return ((AssemblyFileVersionAttribute)attribute).Version;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="Int32"/> of <see cref="System.Reflection.AssemblyFlagsAttribute.AssemblyFlags"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="Int32"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static Int32 AssemblyFlags(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyFlagsAttribute));

            if (attribute != null)
                return ((AssemblyFlagsAttribute)attribute).AssemblyFlags;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyInformationalVersionAttribute.InformationalVersion"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="String"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static string InformationalVersion(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyInformationalVersionAttribute));

            if (attribute != null)
                return ((AssemblyInformationalVersionAttribute)attribute).InformationalVersion;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyKeyFileAttribute.KeyFile"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="String"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static string KeyFile(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyKeyFileAttribute));

            if (attribute != null)
                return ((AssemblyKeyFileAttribute)attribute).KeyFile;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyKeyNameAttribute.KeyName"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="String"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static string KeyName(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyKeyNameAttribute));

            if (attribute != null)
                return ((AssemblyKeyNameAttribute)attribute).KeyName;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyProductAttribute.Product"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="String"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static string Product(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyProductAttribute));

            if (attribute != null)
                return ((AssemblyProductAttribute)attribute).Product;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyTitleAttribute.Title"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="String"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static string Title(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyTitleAttribute));

            if (attribute != null)
                return ((AssemblyTitleAttribute)attribute).Title;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyTrademarkAttribute.Trademark"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="String"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static string Trademark(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(AssemblyTrademarkAttribute));

            if (attribute != null)
                return ((AssemblyTrademarkAttribute)attribute).Trademark;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.AssemblyVersionAttribute.Version"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="String"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static string Version(object @object)
        {
            var version = GetAssembly(@object).GetName().Version;

            if (version != null)
                return version.ToString();

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.ObfuscateAssemblyAttribute.AssemblyIsPrivate"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="Boolean"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static bool AssemblyIsPrivate(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(ObfuscateAssemblyAttribute));

            if (attribute != null)
                return ((ObfuscateAssemblyAttribute)attribute).AssemblyIsPrivate;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.ObfuscateAssemblyAttribute.StripAfterObfuscation"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="Boolean"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static bool StripAfterObfuscation(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(ObfuscateAssemblyAttribute));

            if (attribute != null)
                return ((ObfuscateAssemblyAttribute)attribute).StripAfterObfuscation;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.ObfuscationAttribute.ApplyToMembers"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="Boolean"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static bool ApplyToMembers(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(ObfuscationAttribute));

            if (attribute != null)
                return ((ObfuscationAttribute)attribute).ApplyToMembers;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.ObfuscationAttribute.Exclude"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="Boolean"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static bool Exclude(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(ObfuscationAttribute));

            if (attribute != null)
                return ((ObfuscationAttribute)attribute).Exclude;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Gets the <see cref="System.Reflection.ObfuscationAttribute.Feature"/>
        /// from <see cref="GetAssembly(Object)"/>
        /// </summary>
        /// <param name="object"><see cref="Type"/>, <see cref="Assembly"/> or an object instance</param>
        /// <returns><see cref="String"/></returns>
        /// <exception cref="ArgumentNullException">If given object is
        ///                     <c>null</c>(<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="Exception">If attribute is not found</exception>
        public static string Feature(object @object)
        {
            Attribute attribute = Attribute.GetCustomAttribute(GetAssembly(@object), typeof(ObfuscationAttribute));

            if (attribute != null)
                return ((ObfuscationAttribute)attribute).Feature;

            throw new Exception("Attribute not found");
        }

        /// <summary>
        /// Writes the assembly as a two-part report: selected Assembly properties, then every
        /// custom attribute recorded in its metadata. The argument may be a Type, an Assembly or
        /// any instance, as resolved by GetAssembly(object), and a null argument throws
        /// ArgumentNullException before anything is written.
        /// </summary>
        public static string ToString(object @object)
        {
            StringBuilder sb = new StringBuilder();
            Assembly assembly = GetAssembly(@object);

            sb.AppendLine("From Assembly Properties");

            // Each property is read through the object overloads with the already resolved
            // Assembly, which GetAssembly(object) returns unchanged. The labels are padded to the
            // same width before the tab so the values line up in a fixed-width font.
            sb.AppendLine(String.Format("CodeBase             \t: {0}", CodeBase(assembly)));
            sb.AppendLine(String.Format("EntryPoint           \t: {0}", EntryPoint(assembly)));
            sb.AppendLine(String.Format("EscapedCodeBase      \t: {0}", EscapedCodeBase(assembly)));
            sb.AppendLine(String.Format("Evidence             \t: {0}", Evidence(assembly)));
            sb.AppendLine(String.Format("FullName             \t: {0}", FullName(assembly)));
            sb.AppendLine(String.Format("GlobalAssemblyCache  \t: {0}", GlobalAssemblyCache(assembly)));
            sb.AppendLine(String.Format("HostContext          \t: {0}", HostContext(assembly)));
            sb.AppendLine(String.Format("ImageRuntimeVersion  \t: {0}", ImageRuntimeVersion(assembly)));
            sb.AppendLine(String.Format("IsDynamic            \t: {0}", IsDynamic(assembly)));
            sb.AppendLine(String.Format("IsFullyTrusted       \t: {0}", IsFullyTrusted(assembly)));

            // Location is the only property read inside a try block; any exception it raises is
            // swallowed and its line is simply left out of the report. An exception from any other
            // property read here propagates to the caller.
            try
            {
                sb.AppendLine(String.Format("Location             \t: {0}", Location(assembly)));
            }
            catch
            {
                // ignored
            }
            sb.AppendLine(String.Format("ManifestModule       \t: {0}", ManifestModule(assembly)));
            sb.AppendLine(String.Format("PermissionSet        \t: {0}", PermissionSet(assembly)));
            sb.AppendLine(String.Format("ReflectionOnly       \t: {0}", ReflectionOnly(assembly)));
            sb.AppendLine(String.Format("SecurityRuleSet      \t: {0}", SecurityRuleSet(assembly)));
            sb.AppendLine();

            sb.AppendLine("From CustomAttributeData");

            // CustomAttributeData reads the attribute metadata without running the attribute
            // constructors, so this section lists every attribute, not only the ones that have a
            // typed getter in this class.
            foreach (var item in CustomAttributeData.GetCustomAttributes(assembly))
            {
                // Only the first constructor argument is printed. An attribute declared with no
                // constructor arguments gets no line of its own here and appears only through its
                // named arguments, if it has any.
                if (item.ConstructorArguments.Count > 0)
                {
                    StringBuilder sb_left = new StringBuilder();
                    // Drops the last nine characters of the type name, the length of "Attribute",
                    // so "AssemblyTitleAttribute" is printed as "AssemblyTitle". A type name
                    // shorter than nine characters makes Substring throw, and a name that does not
                    // end in that suffix loses its last nine characters anyway.
                    sb_left.Append(item.Constructor.DeclaringType.Name.Substring(0, item.Constructor.DeclaringType.Name.Length - 9));

                    // Pads the label with spaces to 21 characters to match the width of the labels
                    // in the property section. A longer name is left as it is and pushes its value
                    // further right.
                    while (sb_left.Length < 21)
                        sb_left.Append(' ');

                    sb_left.Append("\t: ");
                    sb_left.Append(item.ConstructorArguments[0].Value);
                    sb.AppendLine(sb_left.ToString());
                }

                // Named arguments are property or field values set in the attribute usage, and
                // each one is printed on its own line under its member name, after the attribute's
                // constructor line.
                foreach (var argument in item.NamedArguments)
                {
                    StringBuilder sb_left = new StringBuilder();
                    sb_left.Append(argument.MemberInfo.Name);

                    while (sb_left.Length < 21)
                        sb_left.Append(' ');

                    sb_left.Append("\t: ");
                    sb_left.Append(argument.TypedValue.Value);
                    sb.AppendLine(sb_left.ToString());
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Lists every FileVersionInfo field on its own line, one field per line, with the labels
        /// padded so the values line up. A null fileVersionInfo throws NullReferenceException on
        /// the first field read.
        /// </summary>
        public static string ToStringAll(this FileVersionInfo fileVersionInfo)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("FileName:           " + fileVersionInfo.FileName);
            sb.AppendLine("OriginalFilename:   " + fileVersionInfo.OriginalFilename);
            sb.AppendLine("FileVersion:        " + fileVersionInfo.FileVersion);
            sb.AppendLine("FileMajorPart:      " + fileVersionInfo.FileMajorPart);
            sb.AppendLine("FileMinorPart:      " + fileVersionInfo.FileMinorPart);
            sb.AppendLine("FileBuildPart:      " + fileVersionInfo.FileBuildPart);
            sb.AppendLine("FilePrivatePart:    " + fileVersionInfo.FilePrivatePart);
            sb.AppendLine("FileDescription:    " + fileVersionInfo.FileDescription);
            sb.AppendLine("IsDebug:            " + fileVersionInfo.IsDebug);
            sb.AppendLine("IsPatched:          " + fileVersionInfo.IsPatched);
            sb.AppendLine("IsPreRelease:       " + fileVersionInfo.IsPreRelease);
            sb.AppendLine("IsPrivateBuild:     " + fileVersionInfo.IsPrivateBuild);
            sb.AppendLine("IsSpecialBuild:     " + fileVersionInfo.IsSpecialBuild);
            sb.AppendLine("InternalName:       " + fileVersionInfo.InternalName);
            sb.AppendLine("Comments:           " + fileVersionInfo.Comments);
            sb.AppendLine("CompanyName:        " + fileVersionInfo.CompanyName);
            sb.AppendLine("LegalCopyright:     " + fileVersionInfo.LegalCopyright);
            sb.AppendLine("LegalTrademarks:    " + fileVersionInfo.LegalTrademarks);
            sb.AppendLine("Language:           " + fileVersionInfo.Language);
            sb.AppendLine("ProductName:        " + fileVersionInfo.ProductName);
            sb.AppendLine("ProductVersion:     " + fileVersionInfo.ProductVersion);
            sb.AppendLine("ProductMajorPart:   " + fileVersionInfo.ProductMajorPart);
            sb.AppendLine("ProductMinorPart:   " + fileVersionInfo.ProductMinorPart);
            sb.AppendLine("ProductBuildPart:   " + fileVersionInfo.ProductBuildPart);
            sb.AppendLine("ProductPrivatePart: " + fileVersionInfo.ProductPrivatePart);
            sb.AppendLine("PrivateBuild:       " + fileVersionInfo.PrivateBuild);
            sb.AppendLine("SpecialBuild:       " + fileVersionInfo.SpecialBuild);

            return sb.ToString();
        }
    }
}
