/*
 * Keeps per-type registries of traversers, visitors and modifiers, and resolves for any object
 * type every handler registered on a type yielded by EnumerateTypePathTopToBottom or on one of its
 * interfaces. Registrations go into the three primary dictionaries. GetObjectHandlers fills the
 * three cache dictionaries lazily, one entry per queried type. Each add or remove drops the cached
 * entries for the registered type and for anything assignable to it, so the next lookup rebuilds
 * them. GetObjectHandlers is protected, so only derived traversals read the resolved handlers.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.Common.Helpers;

#nullable enable

namespace ZALRIVO.Common.Traversal {

	public abstract class AbstractTraversal<TTraverser, TTypeVisitor, TModifier> : AbstractDisposable 
		where TTraverser : class
		where TTypeVisitor : class
		where TModifier : class {
		
		#region Fields

		/// <summary>
		/// Cache keyed by queried object type, holding the resolved handlers; an entry stays until
		/// a registration touches a type that the key is assignable to.
		/// </summary>
		private readonly Dictionary<Type, List<TTraverser>> traverserCache =
			new Dictionary<Type, List<TTraverser>>();

		private readonly Dictionary<Type, List<TTypeVisitor>> visitorCache =
			new Dictionary<Type, List<TTypeVisitor>>();

		private readonly Dictionary<Type, HashSet<TModifier>> modifierCache =
			new Dictionary<Type, HashSet<TModifier>>();

		/// <summary>
		/// Registered handlers: one traverser per exact type, but any number of visitors and
		/// modifiers per type, kept in registration order.
		/// </summary>
		private readonly Dictionary<Type, TTraverser> traversers = new Dictionary<Type, TTraverser>();

		private readonly Dictionary<Type, List<TTypeVisitor>> visitors =
			new Dictionary<Type, List<TTypeVisitor>>();

		private readonly Dictionary<Type, List<TModifier>> modifiers = new Dictionary<Type, List<TModifier>>();

		#endregion
		
		#region Functions

		/// <summary>
		/// Drops every cached key that is objectType itself or derives from or implements it; for
		/// example, registering on IDisposable removes a cached entry for any class implementing
		/// it. Keys are collected first because removing from a Dictionary while enumerating its
		/// Keys throws.
		/// </summary>
		private static void RemoveAssignableCache<T>(Dictionary<Type, T> cache, Type objectType) {
			
			var removeList = new HashSet<Type>();
			
			foreach (Type cachedType in cache.Keys)
				if(objectType.IsAssignableFrom(cachedType))
					removeList.Add(cachedType);

			foreach (Type type in removeList)
				cache.Remove(type);
			
		}

		private void ClearTraverserCache() => traverserCache.Clear();
		
		private void ClearVisitorCache() => visitorCache.Clear();

		public void AddTraverser(Type objectType, TTraverser traverser) {

			if(traverser == null)
				throw new ArgumentNullException(nameof(traverser));
			
			// Dictionary.Add throws ArgumentException if a traverser is already registered for
			// this exact type, so RemoveTraverser has to come first to replace one.
			traversers.Add(objectType, traverser);
			RemoveAssignableCache(traverserCache, objectType);
			
		}
		
		public void RemoveTraverser(Type objectType) {
			
			// Removing an unregistered type does nothing to the registry, but the assignable cache
			// entries are still dropped.
			traversers.Remove(objectType);
			RemoveAssignableCache(traverserCache, objectType);
			
		}
		
		public void ClearTraversers() {
			
			traversers.Clear();
			ClearTraverserCache();
			
		}

		public void AddVisitor(Type objectType, TTypeVisitor visitor) {

			if(!visitors.TryGetValue(objectType, out List<TTypeVisitor>? visitorList)) {
				
				visitorList = new List<TTypeVisitor>();
				visitors.Add(objectType, visitorList);
				
			}
			
			visitorList.Add(visitor);
			
			// Cached entries for this type and its subclasses and implementers are removed.
			RemoveAssignableCache(visitorCache, objectType);
			
		}

		public void RemoveVisitors(Type objectType) {

			visitors.Remove(objectType);
			RemoveAssignableCache(visitorCache, objectType);
			
		}
		
		public void ClearVisitors() {
			
			visitors.Clear();
			ClearVisitorCache();
			
		}
		
		public void AddModifier(Type objectType, TModifier modifier) {

			if(!modifiers.TryGetValue(objectType, out List<TModifier>? modifierList)) {
				
				modifierList = new List<TModifier>();
				modifiers.Add(objectType, modifierList);
				
			}
			
			modifierList.Add(modifier);
			
			// As with visitors, cache entries for this type and its subclasses and implementers are
			// dropped. There is no modifier removal or clear, and modifierCache is never fully cleared.
			RemoveAssignableCache(modifierCache, objectType);
			
		}

		/// <summary>
		/// Resolves and caches the handlers for objectType on its first query; later calls hand
		/// back the same cached collection instances until a registration invalidates them. Returns
		/// true when at least one traverser, visitor or modifier applies.
		/// </summary>
		protected bool GetObjectHandlers(
			Type objectType,
			out List<TTraverser> objectTraversers,
			out List<TTypeVisitor> objectVisitors,
			out HashSet<TModifier> objectModifiers
		) {

			if(!traverserCache.TryGetValue(objectType, out objectTraversers!)) {
				objectTraversers = new List<TTraverser>(EnumerateTraversers(objectType));
				traverserCache.Add(objectType, objectTraversers);
			}

			if(!visitorCache.TryGetValue(objectType, out objectVisitors!)) {
				objectVisitors = new List<TTypeVisitor>(EnumerateVisitors(objectType));
				visitorCache.Add(objectType, objectVisitors);
			}

			if(!modifierCache.TryGetValue(objectType, out objectModifiers!)) {
				// Unlike the visitor list, a HashSet yields a modifier once even if it is
				// registered both on a type in the path and on an interface.
				objectModifiers = new HashSet<TModifier>(EnumerateModifiers(objectType));
				modifierCache.Add(objectType, objectModifiers);
			}

			return objectTraversers.Count > 0 || objectVisitors.Count > 0 || objectModifiers.Count > 0;
		}

		/// <summary>
		/// Class-path matches come before interface matches, and the list can hold several
		/// traversers when several of the type's path types or interfaces are registered.
		/// </summary>
		private IEnumerable<TTraverser> EnumerateTraversers(Type objectType) {

			foreach (Type typeFrom in objectType.EnumerateTypePathTopToBottom()) {
				
				if(traversers.TryGetValue(typeFrom, out TTraverser? traverser)) {
					yield return traverser;
				}
			}

			foreach (Type interfaceType in objectType.GetInterfaces())
				if(traversers.TryGetValue(interfaceType, out TTraverser? interfaceTraverser)) {
					yield return interfaceTraverser;
				}
			
		}

		private IEnumerable<TTypeVisitor> EnumerateVisitors(Type objectType) {

			foreach (Type typeFrom in objectType.EnumerateTypePathTopToBottom()) {
				if(visitors.TryGetValue(typeFrom, out List<TTypeVisitor>? visitorList)) {

					foreach (TTypeVisitor visitor in visitorList)
						yield return visitor;
				}
			}
			
			foreach (Type interfaceType in objectType.GetInterfaces())
				if(visitors.TryGetValue(interfaceType, out List<TTypeVisitor>? interfaceVisitorList)) {
					foreach (TTypeVisitor interfaceVisitor in interfaceVisitorList)
						yield return interfaceVisitor;
					
				}
			
		}

		private IEnumerable<TModifier> EnumerateModifiers(Type objectType) {

			foreach (Type typeFrom in objectType.EnumerateTypePathTopToBottom()) {
				if(modifiers.TryGetValue(typeFrom, out List<TModifier>? modifierList)) {

					foreach (TModifier modifier in modifierList)
						yield return modifier;
				}
			}
			
			foreach (Type interfaceType in objectType.GetInterfaces())
				if(modifiers.TryGetValue(interfaceType, out List<TModifier>? interfaceModifierList)) {
					foreach (TModifier interfaceModifier in interfaceModifierList)
						yield return interfaceModifier;
					
				}
			
		}

		/// <summary>
		/// Nothing is released here; the registries are plain managed dictionaries.
		/// </summary>
		protected override void Dispose(bool disposing) {}

		#endregion
		
	}

}
