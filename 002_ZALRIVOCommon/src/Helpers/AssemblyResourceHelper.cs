using System;
using System.Reflection;
using System.Resources;

namespace ZALRIVO.Common.Helpers
{
	/// <summary>
	/// Offers helper methods for assembly resources.
	/// </summary>
	public static class AssemblyResourceHelper
    {
		/// <summary>
		/// Replaces characters that are indexes out of a .resx-File (blank, dash)
		/// </summary>
		/// <param name="resourcePath"></param>
		/// <returns>Modified ResourcePath</returns>
		public static string FormatResourcePath(string resourcePath)
		{
			resourcePath = resourcePath.Replace(' ', '_').Replace("-", "_");
			var list = resourcePath.Split('\\', '/');
			uint pos = 0;
			foreach (var p in list)
			{
				if (p.Length > 0 && Char.IsDigit(p[0]))
				{
					list[pos] = "_" + p;
				}
				pos++;
			}

			return String.Join(".", list);
		}

		/// <summary>
		/// Returns the full name for a given resource (string), considering the namespace etc.
		/// </summary>
		/// <param name="assembly">Executing assembly. Better to provide the assembly this method is called in.</param>
		/// <param name="resourceName"></param>
		/// <returns></returns>
		public static string GetAbsoluteResourcePath(Assembly assembly, string resourceName)
		{
			if (assembly == null)
			{
				assembly = Assembly.GetExecutingAssembly();
			}
			var searchingWords = resourceName.Split('.');
			var resourcesNames = assembly.GetManifestResourceNames();

			foreach (var resourcename in resourcesNames)
			{
				var hitWordsList = resourcename.Split('.');
				if (hitWordsList.Length >= searchingWords.Length)
				{
					var isMatch = true;
					var searchingWordIndex = 0;

					// This loop aligns searchingWords with the last segments of the resource name,
					// so "x.txt" matches "Ns.Folder.x.txt".
					for (var hitWordIndex = hitWordsList.Length - searchingWords.Length; hitWordIndex < hitWordsList.Length; hitWordIndex++)
					{
						if (!hitWordsList[hitWordIndex].Equals(searchingWords[searchingWordIndex]))
						{
							isMatch = false;
							break;
						}
						searchingWordIndex++;
					}
					if (isMatch)
					{
						return resourcename;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Returns a stream for a given absolute resourcename.
		/// </summary>
		/// <param name="assembly">Executing assembly. Better to provide the assembly this method is called in.</param>
		/// <param name="absoluteResourceName">Name of the resource</param>
		/// <returns>File (as Stream)</returns>
		public static System.IO.Stream GetResourceStreamAbsolute(Assembly assembly, string absoluteResourceName)
		{
			if (assembly == null)
			{
				assembly = Assembly.GetExecutingAssembly();
			}
			return assembly.GetManifestResourceStream(absoluteResourceName);
		}

		/// <summary>
		/// Reads from a resource file.
		/// </summary>
		/// <param name="assembly">Executing assembly. Better to provide the assembly this method is called in.</param>
		/// <param name="resourceName">Name of the resource</param>
		/// <returns>String with file from resource</returns>
		public static string GetResourceString(Assembly assembly, string resourceName)
		{
			string absoluteResourceName = GetAbsoluteResourcePath(assembly, resourceName);

			if (absoluteResourceName != null)
			{
				var stream = GetResourceStreamAbsolute(assembly, absoluteResourceName);

				if (stream != null)
				{
					// Disposing the reader also closes the resource stream.
					using (var reader = new System.IO.StreamReader(stream))
					{
						return reader.ReadToEnd();
					}
				}
			}

			return null;
		}
	}
}
