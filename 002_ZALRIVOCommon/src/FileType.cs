/*
 * Maps file type ids to extensions and MIME types, and extensions back to ids. Extensions are
 * trimmed and lowercased on registration and matched case-insensitively, and each extension
 * belongs to the first type that registered it. Path lookups go from extension to type id to MIME
 * type, with UNKNOWN when nothing matches.
 */
namespace ZALRIVO.Common {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using ZALRIVO.Common.Helpers;
	using ZALRIVO.Common.Logging;

	public class FileType {
		/// <summary>
		/// Returned by GetTypeId when the path has no registered extension.
		/// </summary>
		public const uint UNKNOWN = 0;

		/// <summary>
		/// Extensions per type in registration order; the first one is what GetExtension returns.
		/// </summary>
		private readonly Dictionary<uint,List<string>> fileTypeIdToExtensions = new Dictionary<uint,List<string>>();
		private readonly Dictionary<uint,string> mimeTypesByFileTypeId = new Dictionary<uint,string>();

		/// <summary>
		/// Reverse index; the case-insensitive comparer makes lookups like "TXT" match the stored
		/// "txt".
		/// </summary>
		private readonly Dictionary<string,uint> extensionsToFileTypeIds = new Dictionary<string,uint>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Creates the type's entry even when no extensions are given. A duplicate extension is
		/// logged as a programming error and skipped, e.g. id 2 registering " TXT" after id 1 took
		/// "txt" leaves "txt" mapped to 1.
		/// </summary>
		public void RegisterFileType(uint fileTypeId, params string[] extensions) {
			List<string> fileTypeExtensions;

			if (!fileTypeIdToExtensions.TryGetValue(fileTypeId, out fileTypeExtensions)) {
				fileTypeExtensions = new List<string>();
				fileTypeIdToExtensions.Add(fileTypeId, fileTypeExtensions);
			}

			foreach (string extension in extensions) {
				string trimmedExtension = extension.Trim().ToLowerInvariant();

				bool fileExtensionAlreadyRegistered = extensionsToFileTypeIds.ContainsKey(trimmedExtension);

				if (fileExtensionAlreadyRegistered) {
					Logger.ProgrammingError("Duplicate registration of file extension '{0}'", trimmedExtension);
					
					continue;
				}

				extensionsToFileTypeIds.Add(trimmedExtension, fileTypeId);

				fileTypeExtensions.Add(trimmedExtension);
			}
		}

		/// <summary>
		/// The first MIME type registered for an id wins; a later different one (compared
		/// case-insensitively) throws ArgumentException, while the same one is accepted again.
		/// Duplicate extensions are skipped silently here.
		/// </summary>
		public void RegisterFileTypeWithMimeType(uint fileTypeId, string mimeType, string primaryExtension, params string[] secondaryExtensions) {
			List<string> fileTypeExtensions;

			if (!fileTypeIdToExtensions.TryGetValue(fileTypeId, out fileTypeExtensions)) {
				fileTypeExtensions = new List<string>();
				fileTypeIdToExtensions.Add(fileTypeId, fileTypeExtensions);
			}

			string alreadyRegisteredMimeType;

			if (mimeTypesByFileTypeId.TryGetValue(fileTypeId, out alreadyRegisteredMimeType)) {
				if (!String.Equals(alreadyRegisteredMimeType, mimeType, StringComparison.InvariantCultureIgnoreCase)) {
					throw new ArgumentException(String.Format("Another mime type is already registered for file type {0}", fileTypeId));
				}
			}
			else {
				mimeTypesByFileTypeId.Add(fileTypeId, mimeType);
			}

			// The primary comes first, so it becomes GetExtension's answer unless the type already
			// had extensions or another type owns it.
			foreach (string extension in EnumeratorHelper.Enumerate(primaryExtension, secondaryExtensions)) {
				string trimmedExtension = extension.Trim().ToLowerInvariant();

				bool fileExtensionAlreadyRegistered = extensionsToFileTypeIds.ContainsKey(trimmedExtension);

				if (fileExtensionAlreadyRegistered) {
					// Prefer first registration for the same file type.
					continue;
				}

				extensionsToFileTypeIds.Add(trimmedExtension, fileTypeId);

				fileTypeExtensions.Add(trimmedExtension);
			}
		}

		public string GetMimeType(uint fileTypeId) {
			string mimeType;

			if (mimeTypesByFileTypeId.TryGetValue(fileTypeId, out mimeType)) {
				return mimeType;
			}

			return null;
		}

		/// <summary>
		/// First registered extension, or null when the type has none.
		/// </summary>
		public string GetExtension(uint fileTypeId) {
			List<string> extensions;

			if (fileTypeIdToExtensions.TryGetValue(fileTypeId, out extensions)) {
				if (extensions.Count>0) {
					return extensions[0];
				}
			}

			return null;
		}

		public IEnumerable<string> EnumerateExtensions(uint fileTypeId) {
			List<string> extensions;

			if (fileTypeIdToExtensions.TryGetValue(fileTypeId, out extensions)) {
				foreach (string extension in extensions) {
					yield return extension;
				}
			}
		}

		public uint GetTypeId(string filePath) {
			string extension = IO.FileHelpers.GetExtensionWithoutLeadingDot(filePath);

			uint fileTypeId;

			// A null extension from the helper resolves to UNKNOWN.
			if (extension!=null && extensionsToFileTypeIds.TryGetValue(extension, out fileTypeId)) {
				return fileTypeId;
			}

			return UNKNOWN;
		}

		/// <summary>
		/// Null unless a MIME type was registered for the resolved id, UNKNOWN included.
		/// </summary>
		public string GetMimeType(string filePath) {
			uint typeId = GetTypeId(filePath);

			return GetMimeType(typeId);
		}

		/// <summary>
		/// An unregistered extension resolves to UNKNOWN, so it matches only if UNKNOWN is among
		/// the ids passed.
		/// </summary>
		public bool IsFileType(string filePath, params uint[] fileTypeIds) {
			uint actualFileTypeId = GetTypeId(filePath);

			return fileTypeIds.Contains(actualFileTypeId);
		}
	}
}
