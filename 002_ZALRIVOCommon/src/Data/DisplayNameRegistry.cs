/*
 * Maps values to one or more display names and back, and also stores every display name as a chain
 * of space-separated prefixes in a TableTree so that a value can be matched from a sequence of
 * words. Add fills all three structures; GetDisplayName and the string overloads of GetValue read
 * only the dictionaries, while the array overload walks the prefix tree. Dispose releases the
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Tables.KeyGenerators;

namespace ZALRIVO.Common.Data {

	/// <summary>
	/// Represents a registry for values, which can be retrieved and assigned multiple display names.
	/// </summary>
	/// <typeparam name="TValue">The type of the value that the display names are assigned to.</typeparam>
	public class DisplayNameRegistry<TValue>:AbstractDisposable {

		/// <summary>
		/// Tree keys are the name's elements rejoined with this character, so "Big Red Box" yields
		/// the nodes "Big", "Big Red" and "Big Red Box".
		/// </summary>
		private const char DISPLAY_NAME_ELEMENT_SEPARATOR=' ';
		
		private readonly Dictionary<TValue,string[]> displayNamesByValue;
		private readonly Dictionary<string,TValue> valuesByDisplayName;
		/// <summary>
		/// Not readonly because Dispose sets it to null after disposing it.
		/// </summary>
		private TableTree<string> displayNameElementTree;

		public DisplayNameRegistry():this(null) {}

		public DisplayNameRegistry(IEqualityComparer<string> displayNameEqualityComparer) {
			this.displayNamesByValue=new Dictionary<TValue,string[]>();
			// Without a comparer, name lookups use the invariant culture and are case-sensitive,
			// while the tree built here compares keys ordinally, ignoring case.
			this.valuesByDisplayName=new Dictionary<string,TValue>(displayNameEqualityComparer ?? StringComparer.InvariantCulture);
			this.displayNameElementTree=new TableTree<string>(new DummyKeyGenerator<string>(StringComparer.OrdinalIgnoreCase,null),typeof(TValue));
		}

		public DisplayNameRegistry(IEqualityComparer<TValue> valueEqualitycomparer,IEqualityComparer<string> displayNameEqualityComparer) {
			this.displayNamesByValue=new Dictionary<TValue,string[]>(valueEqualitycomparer);
			this.valuesByDisplayName=new Dictionary<string,TValue>(displayNameEqualityComparer ?? StringComparer.InvariantCulture);
			this.displayNameElementTree=new TableTree<string>(new DummyKeyGenerator<string>(),typeof(TValue));
		}

		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(this.displayNameElementTree!=null) {
					this.displayNameElementTree.Dispose();
					this.displayNameElementTree=null;
				}
			}
		}

		/// <summary>
		/// Adds the specified array of display names to the registry and assigns the given value to them.
		/// </summary>
		/// <param name="value">The value to add.</param>
		/// <param name="displayNames">The list of display names. The first element in the list will be the default display name returned from the registry.</param>
		public void Add(TValue value,params string[] displayNames) {
			// A null array adds nothing. An empty array still registers the value with no names,
			// so the GetDisplayName overloads fall back for it.
			if(displayNames==null) {
				return;
			}
			this.displayNamesByValue.Add(value,displayNames);
			foreach(string displayName in displayNames) {
				this.valuesByDisplayName.Add(displayName,value);
				using(IEnumerator<string> elementEnumerator=((IEnumerable<string>)displayName.Split(DISPLAY_NAME_ELEMENT_SEPARATOR)).GetEnumerator()) {
					string parentDisplayNameElementPath=null;
					string displayNamePath=string.Empty;
					bool valueAssigned=false;
					StringBuilder keyBuilder=new StringBuilder();
					while(elementEnumerator.MoveNext()) {
						string displayNameElement=elementEnumerator.Current;
						keyBuilder.Append(displayNameElement);
						displayNamePath=keyBuilder.ToString();
						keyBuilder.Append(DISPLAY_NAME_ELEMENT_SEPARATOR);
						// Existing prefix nodes are only walked. At the first missing prefix, it
						// and all remaining elements are created as a chain under the last
						// existing node, and the value goes on the final node.
						if(!displayNameElementTree.ContainsKey(displayNamePath)) {
							// Each node gets one empty slot, so prefix nodes that are not complete
							// names hold no value.
							this.displayNameElementTree.AddNodeWithKey(parentDisplayNameElementPath,displayNamePath,new object[1]);
							parentDisplayNameElementPath=displayNamePath;
							while(elementEnumerator.MoveNext()) {
								displayNameElement=elementEnumerator.Current;
								keyBuilder.Append(displayNameElement);
								displayNamePath=keyBuilder.ToString();
								this.displayNameElementTree.AddNodeWithKey(parentDisplayNameElementPath,displayNamePath,new object[1]);
								keyBuilder.Append(DISPLAY_NAME_ELEMENT_SEPARATOR);
								parentDisplayNameElementPath=displayNamePath;
							}
							this.displayNameElementTree.SetValue(displayNamePath,0u,value);
							valueAssigned=true;
							break;
						}
						parentDisplayNameElementPath=displayNamePath;
					}
					if(valueAssigned) {
						continue;
					}
					// The whole path already existed. It takes the value if TryGetValue finds none
					// there, is left alone if the value is equal, and throws if another value owns
					// it.
					if(!String.IsNullOrEmpty(displayNamePath)) {
						TValue existingValue;
						if(!displayNameElementTree.TryGetValue(displayNamePath,0u,out existingValue)) {
							displayNameElementTree.SetValue(displayNamePath,0u,value);
							continue;
						}
						if(!object.Equals(existingValue,value)) {
							throw new ArgumentException("The specified display name path already exists and has a different value");
						}
					}
				}
			}
		}

		public string GetDisplayName(TValue value) {
			string[] displayNames;
			if(this.displayNamesByValue.TryGetValue(value,out displayNames)&&displayNames.Length>0) {
				return displayNames[0];
			}
			return null;
		}

		public string GetDisplayName(TValue value,string defaultName) {
			string[] displayNames;
			if(this.displayNamesByValue.TryGetValue(value,out displayNames)&&displayNames.Length>0) {
				return displayNames[0];
			}
			return defaultName;
		}

		public string GetDisplayName(TValue value,bool useToStringAsDefaultValue) {
			string[] displayNames;
			if(this.displayNamesByValue.TryGetValue(value,out displayNames)&&displayNames.Length>0) {
				return displayNames[0];
			}
			return useToStringAsDefaultValue ? value.ToString() : null;
		}

		public bool GetValue(string displayName,out TValue value) {
			return this.valuesByDisplayName.TryGetValue(displayName,out value);
		}

		/// <summary>
		/// index is both the start element and, on success, the position just past the last element
		/// matched. Example: with "Big Red Box" registered, ["Big","Red","Box","x"] at index 0
		/// tries "Big" and "Big Red" (no values), then "Big Red Box" (match, index becomes 3), then
		/// stops at "Big Red Box x".
		/// </summary>
		public bool GetValue(string[] displayNameElements,ref uint index,out TValue value) {
			value=default(TValue);
			bool success=false;
			if(displayNameElements!=null&&displayNameElements.Length>index) {
				int length=displayNameElements.Length-1;
				StringBuilder keyBuilder=new StringBuilder();
				for(uint fragmentAccessIndex=index;fragmentAccessIndex<=length;++fragmentAccessIndex) {
					string displayNameElement=displayNameElements[fragmentAccessIndex];
					keyBuilder.Append(displayNameElement);
					TValue valueCandidate;
					bool valueFound=this.displayNameElementTree.TryGetValue(keyBuilder.ToString(),0u,out valueCandidate);
					// Stops at the first missing prefix, since no longer name can start with it.
					if(!valueFound) {
						break;
					}
					// Only nodes holding a value update the result, so the longest complete name
					// found wins.
					if(valueCandidate!=null) {
						value=valueCandidate;
						success=true;
						index=fragmentAccessIndex+1;
					}
					keyBuilder.Append(DISPLAY_NAME_ELEMENT_SEPARATOR);
				}
			}
			return success;
		}

		public TValue GetValue(string displayName,TValue defaultValue) {
			TValue value;
			if(this.valuesByDisplayName.TryGetValue(displayName,out value)) {
				return value;
			}
			return defaultValue;
		}

		public bool ContainsValue(TValue value) {
			// True even for a value registered with an empty name array.
			return this.displayNamesByValue.ContainsKey(value);
		}

	}

}
