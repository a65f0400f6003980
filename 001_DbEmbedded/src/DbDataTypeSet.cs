/*
 * Keeps a registry of data types keyed by name, starting with built-in XML Schema types and
 * growing with user types built from xs:simpleType elements. Each add or remove may raise a
 * cancellable Changing event first and a Changed event afterwards, though AddNewDataType raises
 * neither. AddSubSimpleTypeRange loads a whole schema, reorders elements so a base type is built
 * before the types that depend on it, and rolls back every type it added if loading fails. Dispose
 * fires its own cancellable event pair and only sets IsDisposed; it does not clear the registry.
 */
using SharedLibrary.Tool;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace DbEmbedded
{
    public class DbDataTypeSet : SharedLibrary.Tool.IDisposable, System.IDisposable
    {
        /// <summary>
        /// Maps a type name to its type. It holds the built-in singletons and the user types, and
        /// all lookups, adds and removals go through it.
        /// </summary>
        readonly Dictionary<string, DbDataType> _dicoNameToDbDataType;

        public DbDataTypeSet()
        {
            // Each built-in singleton is registered under its own Name. Because this is a
            // collection initializer, two singletons with the same Name would make construction
            // throw ArgumentException.
            _dicoNameToDbDataType = new Dictionary<string, DbDataType>
                                    {
                                        {TypeXsString.Singleton.Name, TypeXsString.Singleton},
                                        {TypeXsBoolean.Singleton.Name, TypeXsBoolean.Singleton},
                                        {TypeXsFloat.Singleton.Name, TypeXsFloat.Singleton},
                                        {TypeXsDouble.Singleton.Name, TypeXsDouble.Singleton},
                                        {TypeXsDecimal.Singleton.Name, TypeXsDecimal.Singleton},
                                        { TypeXsDuration.Singleton.Name, TypeXsDuration.Singleton },
                                        { TypeXsDateTime.Singleton.Name, TypeXsDateTime.Singleton },
                                        { TypeXsTime.Singleton.Name, TypeXsTime.Singleton },
                                        { TypeXsDate.Singleton.Name, TypeXsDate.Singleton },
                                        {TypeXsGYearMonth.Singleton.Name, TypeXsGYearMonth.Singleton},
                                        {TypeXsGYear.Singleton.Name, TypeXsGYear.Singleton},
                                        {TypeXsGMonthDay.Singleton.Name, TypeXsGMonthDay.Singleton},
                                        {TypeXsGDay.Singleton.Name, TypeXsGDay.Singleton},
                                        {TypeXsGMonth.Singleton.Name, TypeXsGMonth.Singleton},
                                        {TypeXsHexBinary.Singleton.Name,TypeXsHexBinary.Singleton},
                                        {TypeXsBase64Binary.Singleton.Name, TypeXsBase64Binary.Singleton},
                                        {TypeXsAnyUri.Singleton.Name, TypeXsAnyUri.Singleton},
                                        { TypeXsQName.Singleton.Name, TypeXsQName.Singleton},
                                        { TypeXsNotation.Singleton.Name, TypeXsNotation.Singleton },
                                        { TypeXsNormalizedString.Singleton.Name, TypeXsNormalizedString.Singleton},
                                        { TypeXsToken.Singleton.Name, TypeXsToken.Singleton},
                                        { TypeXsLanguage.Singleton.Name, TypeXsLanguage.Singleton},
                                        { TypeXsNmToken.Singleton.Name, TypeXsNmToken.Singleton},
                                        { TypeXsName.Singleton.Name, TypeXsName.Singleton},
                                        { TypeXsNcName.Singleton.Name, TypeXsNcName.Singleton},
                                        { TypeXsId.Singleton.Name, TypeXsId.Singleton},
                                        { TypeXsIdRef.Singleton.Name, TypeXsIdRef.Singleton},
                                        { TypeXsEntity.Singleton.Name, TypeXsEntity.Singleton},
                                        {TypeXsInteger.Singleton.Name, TypeXsInteger.Singleton},
                                        {TypeXsNonPositiveInteger.Singleton.Name, TypeXsNonPositiveInteger.Singleton},
                                        {TypeXsNegativeInteger.Singleton.Name, TypeXsNegativeInteger.Singleton},
                                        {TypeXsLong.Singleton.Name, TypeXsLong.Singleton},
                                        {TypeXsInt.Singleton.Name, TypeXsInt.Singleton},
                                        {TypeXsShort.Singleton.Name, TypeXsShort.Singleton},
                                        {TypeXsByte.Singleton.Name, TypeXsByte.Singleton},
                                        {TypeXsNonNegativeInteger.Singleton.Name, TypeXsNonNegativeInteger.Singleton},
                                        {TypeXsPositiveInteger.Singleton.Name, TypeXsPositiveInteger.Singleton},
                                        {TypeXsUnsignedLong.Singleton.Name, TypeXsUnsignedLong.Singleton},
                                        {TypeXsUnsignedInt.Singleton.Name, TypeXsUnsignedInt.Singleton},
                                        {TypeXsUnsignedShort.Singleton.Name, TypeXsUnsignedShort.Singleton},
                                        {TypeXsUnsignedByte.Singleton.Name, TypeXsUnsignedByte.Singleton}
                                    };
        }

        ~DbDataTypeSet()
        { Dispose();
        }

        #region IDisposable Members


        public event PropertyChangingCancelEventHandler OnDisposing;

        public event SharedLibrary.Tool.PropertyChangedEventHandler OnDisposed;


        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            // Repeat calls do nothing once IsDisposed is true.
            if (!IsDisposed)
            {
                // A handler that sets Cancel leaves the object undisposed and skips OnDisposed, so
                // a later Dispose call raises OnDisposing again.
                if (OnDisposing != null) { var args=new PropertyChangingCancelEventArgs(true); OnDisposing(this, args); if(args.Cancel) return ;}
                IsDisposed = true;
                if (OnDisposed != null) OnDisposed(this, new SharedLibrary.Tool.PropertyChangedEventArgs(false));
            }
        }



        #endregion

        public event CollectionChangingCancelEventHandler DbDataTypeCollectionChanging;

        public event CollectionChangedEventHandler DbDataTypeCollectionChanged;

        /// <summary>
        /// Derives a new type from an already registered type named baseName. A null or empty name,
        /// a duplicate name, or an unknown base all throw before anything is stored.
        /// </summary>
        public DbDataType AddNewDataType(string name, string baseName)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException();
            if (_dicoNameToDbDataType.ContainsKey(name))
                throw new ConstraintException(string.Format("Type '{0}' already present into DataTypeSet", name));
            DbDataType baseDbDataType;
            // A null baseName makes TryGetValue throw ArgumentNullException instead of
            // ConstraintException.
            if (!_dicoNameToDbDataType.TryGetValue(baseName, out baseDbDataType))
                throw new ConstraintException(string.Format("Type '{0}' already present into DataTypeSet", baseName));
            // The type is stored in the dictionary, but no event is raised here. The returned
            // type is given a reference to this set.
            var newDataType = new DbDataType(name, baseDbDataType, this);
            _dicoNameToDbDataType.Add(name, newDataType);
            return newDataType;
        }

        /// <summary>
        /// Builds one type from a single XElement, read from its "name" attribute. The name is
        /// checked for duplicates before the type is built, and the type is stored only if no
        /// Changing handler cancels.
        /// </summary>
        public DbDataType AddSimpleType(XElement xDataType)
        {
            if (xDataType == null) throw new ArgumentNullException();
            string name = (string) xDataType.Attribute("name");
            if (string.IsNullOrEmpty(name)) throw new Exception("Attribute 'name' missing");
            if (_dicoNameToDbDataType.ContainsKey(name))
                throw new ConstraintException("Type name already present into DataTypeSet");
            DbDataType newDataType = new DbDataType(xDataType, this);
            if (DbDataTypeCollectionChanging != null)
            {
                var args = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Add,
                                                                 new[] {newDataType});
                DbDataTypeCollectionChanging(this, args);
                // On cancel the type has already been built but is not stored, and null is
                // returned instead of throwing.
                if (args.Cancel)
                    return null;
            }
            _dicoNameToDbDataType.Add(name, newDataType);
            if (DbDataTypeCollectionChanged != null)
                DbDataTypeCollectionChanged(this,
                                            new CollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                                                                           new[] {newDataType}));
            return newDataType;
        }

        /// <summary>
        /// Registers every xs:simpleType child of xRootSchema and returns the new types, or null
        /// when the Reset Changing event is cancelled. Elements of any other kind are skipped. On
        /// any failure all types added by this call are removed before the exception leaves.
        /// </summary>
        public IEnumerable<DbDataType> AddSubSimpleTypeRange(XElement xRootSchema)
        {
            if (xRootSchema == null) throw new ArgumentNullException();

            if (DbDataTypeCollectionChanging != null)
            {
                var args = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Reset, null);
                DbDataTypeCollectionChanging(this, args);
                if (args.Cancel)
                    return null;
            }
            var newDbDataTypes = new List<DbDataType>();
            var xSimpleTypes = new List<XElement>(xRootSchema.Elements());
            var dataTypeComplete = new List<XElement>();
            
            // c counts how many dependency elements have been pulled to the front while resolving
            // the current chain. It goes back to 0 after each successful build.
            int c = 0;
            while (xSimpleTypes.Count > 0)
            {
                string typeName = string.Empty;
                try
                {
                    XElement xSimpleType = xSimpleTypes[0];
                    // Only the element name is compared against the XS namespace; any other child
                    // is dropped from the work list.
                    if (xSimpleType.Name != XmlTool.XsNamespace + "simpleType")
                    {
                        xSimpleTypes.RemoveAt(0);
                        continue;
                    }
                    typeName = (string) xSimpleType.Attribute("name");
                    if (string.IsNullOrEmpty(typeName)) throw new Exception("Data type need a name");
                    if (_dicoNameToDbDataType.ContainsKey(typeName))
                        throw new Exception(string.Format("Data type '{0}' already define.", typeName));
                    var dbDataType = new DbDataType(xSimpleType, this);
                    // The indexer is used, but ContainsKey was checked just above, so an existing
                    // entry is never overwritten.
                    _dicoNameToDbDataType[typeName] = dbDataType;
                    newDbDataTypes.Add(dbDataType);
                }
                catch (MissingDataTypeException ex)
                {
                    XElement xSimpleTypeParentPresent = null ;
                    // The scan starts past the first c+1 entries, which are the current chain of
                    // moved elements. Example: [A based on B, B based on C, C]. A fails, B moves
                    // to the front giving [B, A, C] with c=1. B fails, C is found at index 2
                    // giving [C, B, A] with c=2. Then C, B and A build in that order.
                    for (int i = c+1; i < xSimpleTypes.Count; i++)
                    {
                        if ( (string)xSimpleTypes[i].Attribute("name") == ex.DataTypeName)
                        {
                            xSimpleTypeParentPresent = xSimpleTypes[i];
                            xSimpleTypes.RemoveAt(i);
                            // Moving the needed base type to index 0 makes it the next element
                            // tried. The element that failed stays in the list behind it.
                            xSimpleTypes.Insert(0, xSimpleTypeParentPresent);
                            break;
                        }
                    }
                    if (xSimpleTypeParentPresent == null)
                    {
                        // Rollback happens here because the exceptions thrown in this block are
                        // not caught by the general catch below.
                        foreach (var newDbDataType in newDbDataTypes)
                            _dicoNameToDbDataType.Remove(newDbDataType.Name);
                        // If the missing name is already among the chain at indexes 0..c, the
                        // types refer to each other in a cycle. Example: [A based on B, B based on
                        // A] leads to [B, A] with c=1, and B then misses A, which sits at index 1.
                        for (int i = 0; i <= c; i++)
                        {
                            if ((string) xSimpleTypes[i].Attribute("name") == ex.DataTypeName)
                                throw new Exception(
                                    string.Format("xs:simpleType name='{0}' is based on itself", typeName));
                        }
                        throw new Exception(string.Format("xs:simpleType name='{0}' missing", typeName));
                    }
                    // continue skips the removal below, so the moved element is retried next
                    // without dropping anything from the list.
                    c++;
                    continue;
                }
                catch
                {
                    // Any other failure, including a missing name or a duplicate, undoes this
                    // call's additions and rethrows the original exception.
                    foreach (var newDbDataType in newDbDataTypes)
                        _dicoNameToDbDataType.Remove(newDbDataType.Name);
                    throw;
                }
                dataTypeComplete.Add(xSimpleTypes[0]);
                xSimpleTypes.RemoveAt(0);
                c = 0;
            }
            // Changed is raised as a Reset with no items, not as an Add per type. Handlers must
            // re-read the set.
            if (DbDataTypeCollectionChanged != null)
                DbDataTypeCollectionChanged(this,
                                            new CollectionChangedEventArgs(NotifyCollectionChangedAction.Reset, null));
            return newDbDataTypes;
        }

        /// <summary>
        /// Returns false without raising events when the name is unknown or when the stored type
        /// implements ITypeXs, which covers the built-in types. A null name makes TryGetValue
        /// throw.
        /// </summary>
        public bool RemoveDataType(string name)
        {
            DbDataType dbDataType;
            if (!_dicoNameToDbDataType.TryGetValue(name, out dbDataType)||dbDataType is ITypeXs)
                return false;
            if (DbDataTypeCollectionChanging != null)
            {
                var args = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove,
                                                                 new[] {dbDataType});
                DbDataTypeCollectionChanging(this, args);
                if (args.Cancel)
                    return false;
            }
            // Other types that were built on this one are not checked or removed here.
            _dicoNameToDbDataType.Remove(name);
            if (DbDataTypeCollectionChanged != null)
                DbDataTypeCollectionChanged(this,
                                            new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                                                                           new[] {dbDataType}));
            return true;
        }

        /// <summary>
        /// Returns null for an unknown name rather than throwing.
        /// </summary>
        public DbDataType DataType(string name)
        {
            DbDataType dbDataType;
            return _dicoNameToDbDataType.TryGetValue(name, out dbDataType) ? dbDataType : null;
        }

        public bool TryGetDataType(string name, out DbDataType dbDataType)
        {
            return _dicoNameToDbDataType.TryGetValue(name, out dbDataType);
        }

        public IEnumerable<DbDataType> DbDataTypes()
        {
            // The sequence is evaluated lazily over the live dictionary. Adding or removing a type
            // while a caller is still enumerating it makes the enumeration throw
            // InvalidOperationException.
            return _dicoNameToDbDataType.Select(kvp=>kvp.Value);
        }
    }
}
