/*
 * Runs the public static Initialize method of each type marked with AssemblyInitializerAttribute,
 * in assemblies that reference the assembly containing this class and pass an optional caller
 * filter. Assemblies already loaded at construction are scanned synchronously in the constructor.
 * Ones loaded later are handed to the base queue through Add and scanned when it calls Process.
 * The load handler is removed on disposal, and both domain handlers on domain unload.
 */
namespace ZALRIVO.Common {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	using ZALRIVO.Common.Threading.Queues;

	/// <summary>
	/// Marker checked without inheritance, so a subclass of a marked type is not initialized unless
	/// it is marked itself.
	/// </summary>
	public class AssemblyInitializerAttribute : Attribute {
	}

	public class AssemblyInitializer : AbstractQueuedValuesProcessor<Assembly> {
		private readonly Func<Assembly,bool> assemblyFilterFunction;
		/// <summary>
		/// Simple name of the assembly containing this class, compared against each candidate's
		/// references.
		/// </summary>
		private readonly string zalrivoCommonAssemblyName;

		public AssemblyInitializer(Func<Assembly,bool> assemblyFilterFunction) {
			zalrivoCommonAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;

			this.assemblyFilterFunction = assemblyFilterFunction;

			// Copied into a list so the loop below works on a fixed snapshot.
			List<Assembly> currentAssemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());

			AppDomain.CurrentDomain.DomainUnload += CurrentDomainOnDomainUnload;
			AppDomain.CurrentDomain.AssemblyLoad += CurrentDomainOnAssemblyLoad;

			foreach (Assembly assembly in currentAssemblies) {
				if (FilterAssembly(assembly)) {
					ProcessAssembly(assembly);
				}
			}
		}

		private void CurrentDomainOnDomainUnload(object sender, EventArgs eventArgs) {
			AppDomain.CurrentDomain.DomainUnload -= CurrentDomainOnDomainUnload;
			AppDomain.CurrentDomain.AssemblyLoad -= CurrentDomainOnAssemblyLoad;
		}

		private void CurrentDomainOnAssemblyLoad(object sender, AssemblyLoadEventArgs args) {
			if (FilterAssembly(args.LoadedAssembly)) {
				// Queued rather than run inline, so with threaded processing enabled initializers
				// do not execute inside the runtime's assembly load callback.
				Add(args.LoadedAssembly);
			}
		}

		private bool FilterAssembly(Assembly assembly) {
			// Ordinal, case-sensitive match on simple names; an assembly does not list itself
			// among its references, so the assembly containing this class is not scanned.
			bool referencesNoCommonAssembly = assembly.GetReferencedAssemblies().All(referencedAssemblyName => !StringComparer.Ordinal.Equals(referencedAssemblyName.Name, zalrivoCommonAssemblyName));

			if (referencesNoCommonAssembly) {
				return false;
			}

			// A null filter accepts every assembly that passed the reference check.
			return assemblyFilterFunction == null || assemblyFilterFunction(assembly);
		}

		/// <summary>
		/// Only AssemblyLoad is detached here; the DomainUnload handler stays attached until the
		/// domain unloads.
		/// </summary>
		protected override void Dispose(bool disposing) {
			AppDomain.CurrentDomain.AssemblyLoad -= CurrentDomainOnAssemblyLoad;

			base.Dispose(disposing);
		}

		private void ProcessAssembly(Assembly assembly) {
			if (assembly!=null) {
				try {
					// Any exception, including a type load failure from GetTypes or from a
					// throwing Initialize, ends the scan of this assembly, so later types in it
					// are not initialized.
					foreach (Type assemblyType in assembly.GetTypes()) {
						if (assemblyType.IsDefined(typeof(AssemblyInitializerAttribute), false)) {
							// Must be public, static and named Initialize; it is invoked with no
							// arguments, so one with parameters throws and ends the scan.
							MethodInfo initializeMethodInfo = assemblyType.GetMethod("Initialize", BindingFlags.Public | BindingFlags.Static);

							if (initializeMethodInfo!=null) {
								initializeMethodInfo.Invoke(null, new object[0]);
							}
						}
					}
				} catch (Exception) {
					// Don't log since Logger.Log might trigger assembly (type) loading during
					// the scan for [AssemblyInitializer] attributes in a single assembly.
				}
			}
		}

		/// <summary>
		/// Called by the queue base for each assembly passed to Add.
		/// </summary>
		protected override void Process(Assembly value) {
			ProcessAssembly(value);
		}
	}
}
