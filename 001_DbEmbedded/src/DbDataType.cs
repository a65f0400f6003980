/*
 * Models simple data types in the manner of XML Schema simple types. A type is built either
 * directly from a name and a base type, or by parsing an xs:simpleType element whose single
 * restriction, list or union child sets its variety. Parsing a restriction first copies the base's
 * allowed-facet flags, fixed flags and facet values. It then applies each facet child after
 * checking that the facet is allowed, not fixed, no wider than the base's and consistent with the
 * other bounds. Named bases, item types and members are resolved through the owning DbDataTypeSet,
 * and inline xs:simpleType children become nested instances in the same set. Check validates a
 * value by walking down the base chain to an ITypeXs implementation for the type check, then
 * testing the starting type's own facets; string, BigDecimal and Double forms of the value are
 * cached in ref parameters so each conversion is done once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.Data;
using System.Numerics;
using SharedLibrary.XmlDataType;
using SharedLibrary.Tool;


namespace DbEmbedded
{
    /// <summary>
    /// Holds one simple type definition: its variety, its base or union members, and the facet
    /// values it enforces. For each facet it also records whether a further restriction may set it
    /// and whether the facet is fixed. Instances belong to one DbDataTypeSet, through which names
    /// in base, itemType and memberTypes attributes are resolved.
    /// </summary>
    public class DbDataType
    {
        #region public enum

        /// <summary>
        /// Set by the derivation child that built the type: InitRestriction sets Atomic, InitList
        /// sets List and InitUnion sets Union. A type from the XElement constructor with no
        /// derivation child keeps the default, Atomic.
        /// </summary>
        public enum VarietyChoice
        {
            Atomic,
            List,
            Union
        }
        /// <summary>
        /// Ordered from least to most normalizing for the check in InitRestriction. Preserve is
        /// accepted only over a preserving base, replace is rejected over a collapsing base, and
        /// collapse is accepted over any base. Preserve is the enum default, so a type that never
        /// set whiteSpace reports Preserve.
        /// </summary>
        public enum WhiteSpaceValue
        {
            Preserve,
            Replace,
            Collapse
        }
        /// <summary>
        /// Value of the ordered property; in this class it is only copied from the base by
        /// InitRestriction.
        /// </summary>
        public enum OrderedValue
        {
            False,
            Partial,
            Total
        }
        /// <summary>
        /// Value of the cardinality property; like ordered, it is only copied from the base by
        /// InitRestriction.
        /// </summary>
        public enum CardinalityValue
        {
            CountablyInfinite,
            Finite
        }

        #endregion


        #region protected member

        /// <summary>
        /// Stays null for an inline xs:simpleType without a name attribute, because casting a
        /// missing attribute to string yields null.
        /// </summary>
        protected string name = null;
        protected VarietyChoice variety;
        /// <summary>
        /// The variety a value is finally checked under. A restriction inherits it from its base,
        /// while list and union set it to their own variety, so a restriction of a list still
        /// reports List here.
        /// </summary>
        protected VarietyChoice childVariety;
        /// <summary>
        /// True when a list appears anywhere in the derivation: InitList sets it, restrictions
        /// inherit it and unions OR it over all members. InitList refuses an item type with this
        /// flag, so a list cannot be built over another list.
        /// </summary>
        protected bool childContainList = false;
        /// <summary>
        /// For a restriction this is the base type; for a list it is the item type. GetValue parses
        /// facet values through it, and Check recurses into it for types that do not implement
        /// ITypeXs.
        /// </summary>
        protected DbDataType baseType = null;
        /// <summary>
        /// Union members in order: names from memberTypes first, then inline xs:simpleType
        /// children.
        /// </summary>
        protected List<DbDataType> Member = new List<DbDataType>();
        /// <summary>
        /// Each bound has a BigDecimal slot and a Double slot. GetValue on the base type fills them
        /// through the nearest ITypeXs implementation, and Check tests every slot that holds a
        /// value.
        /// </summary>
        protected BigDecimal? BdMinExclusive = null;
        protected BigDecimal? BdMinInclusive = null;
        protected BigDecimal? BdMaxExclusive = null;
        protected BigDecimal? BdMaxInclusive = null;
        protected Double? DblMinExclusive = null;
        protected Double? DblMinInclusive = null;
        protected Double? DblMaxExclusive = null;
        protected Double? DblMaxInclusive = null;
        /// <summary>
        /// Digit and length facets, parsed with BigInteger.Parse; null means the facet is neither
        /// set here nor inherited.
        /// </summary>
        protected BigInteger? totalDigits = null;
        protected BigInteger? fractionDigits = null;
        protected BigInteger? length = null;
        protected BigInteger? minLength = null;
        protected BigInteger? maxLength = null;
        /// <summary>
        /// enumeration keeps the raw attribute strings. pattern keeps compiled Regex objects, with
        /// the base's expressions first and this type's own expressions appended.
        /// </summary>
        protected List<string> enumeration = null;
        protected List<Regex> pattern = null;
        protected WhiteSpaceValue whiteSpace;
        /// <summary>
        /// The has flags say which facets a restriction of this type may specify, and a facet child
        /// whose flag is false throws. InitRestriction copies them from the base, and InitList and
        /// InitUnion set the ones their variety accepts.
        /// </summary>
        protected bool hasMinExclusive = false;
        protected bool hasMinInclusive = false;
        protected bool hasMaxExclusive = false;
        protected bool hasMaxInclusive = false;
        protected bool hasTotalDigits = false;
        protected bool hasFractionDigits = false;
        protected bool hasLength = false;
        protected bool hasMinLength = false;
        protected bool hasMaxLength = false;
        protected bool hasWhiteSpace = false;
        protected bool hasEnumeration = false;
        protected bool hasPattern = false;
        /// <summary>
        /// The fixed flags stop a restriction from restating a facet. Every facet except whiteSpace
        /// throws when fixed, while a fixed whiteSpace child is skipped silently. InitRestriction
        /// copies these flags from the base unchanged.
        /// </summary>
        protected bool fixedMinExclusive = false;
        protected bool fixedMinInclusive = false;
        protected bool fixedMaxExclusive = false;
        protected bool fixedMaxInclusive = false;
        protected bool fixedTotalDigits = false;
        protected bool fixedFractionDigits = false;
        protected bool fixedLength = false;
        protected bool fixedMinLength = false;
        protected bool fixedMaxLength = false;
        protected bool fixedWhiteSpace = false;
        /// <summary>
        /// Copied from the base by InitRestriction and exposed through the properties below.
        /// </summary>
        protected OrderedValue ordered;
        protected bool bounded;
        protected CardinalityValue cardinality;
        protected bool numeric;

        #endregion


        #region public property

        /// <summary>
        /// Setters are protected, so only this class and derived classes change a definition after
        /// construction. The Bd and Dbl bound properties have no setter; InitRestriction assigns
        /// their fields.
        /// </summary>
        public string Name { get { return name; } protected set { name = value; } }
        public VarietyChoice Variety { get { return variety; } protected set { variety = value; } }
        public VarietyChoice ChildVariety { get { return childVariety; } protected set { childVariety = value; } }
        public bool ChildContainList { get { return childContainList; } protected set { childContainList = value; } }
        public DbDataType Base { get { return baseType; } protected set { baseType = value; } }
        public BigDecimal? BMinExclusive { get { return BdMinExclusive; } }
        public BigDecimal? BMinInclusive { get { return BdMinInclusive; } }
        public BigDecimal? BMaxExclusive { get { return BdMaxExclusive; } }
        public BigDecimal? BMaxInclusive { get { return BdMaxInclusive; } }
        public Double? DMinExclusive { get { return DblMinExclusive; } }
        public Double? DMinInclusive { get { return DblMinInclusive; } }
        public Double? DMaxExclusive { get { return DblMaxExclusive; } }
        public Double? DMaxInclusive { get { return DblMaxInclusive; } }
        public BigInteger? TotalDigits { get { return totalDigits; } protected set { totalDigits = value; } }
        public BigInteger? FractionDigits { get { return fractionDigits; } protected set { fractionDigits = value; } }
        public BigInteger? Length { get { return length; } protected set { length = value; } }
        public BigInteger? MinLength { get { return minLength; } protected set { minLength = value; } }
        public BigInteger? MaxLength { get { return maxLength; } protected set { maxLength = value; } }
        public List<string> Enumeration { get { return enumeration; } protected set { enumeration = value; } }
        public List<Regex> Pattern { get { return pattern; } protected set { pattern = value; } }
        public bool HasMinExclusive { get { return hasMinExclusive; } protected set { hasMinExclusive = value; } }
        public bool HasMinInclusive { get { return hasMinInclusive; } protected set { hasMinInclusive = value; } }
        public bool HasMaxExclusive { get { return hasMaxExclusive; } protected set { hasMaxExclusive = value; } }
        public bool HasMaxInclusive { get { return hasMaxInclusive; } protected set { hasMaxInclusive = value; } }
        public bool HasTotalDigits { get { return hasTotalDigits; } protected set { hasTotalDigits = value; } }
        public bool HasFractionDigits { get { return hasFractionDigits; } protected set { hasFractionDigits = value; } }
        public bool HasLength { get { return hasLength; } protected set { hasLength = value; } }
        public bool HasMinLength { get { return hasMinLength; } protected set { hasMinLength = value; } }
        public bool HasMaxLength { get { return hasMaxLength; } protected set { hasMaxLength = value; } }
        public bool HasWhiteSpace { get { return hasWhiteSpace; } protected set { hasWhiteSpace = value; } }
        public bool HasEnumeration { get { return hasEnumeration; } protected set { hasEnumeration = value; } }
        public bool HasPattern { get { return hasPattern; } protected set { hasPattern = value; } }
        public bool FixedMinExclusive { get { return fixedMinExclusive; } protected set { fixedMinExclusive = value; } }
        public bool FixedMinInclusive { get { return fixedMinInclusive; } protected set { fixedMinInclusive = value; } }
        public bool FixedMaxExclusive { get { return fixedMaxExclusive; } protected set { fixedMaxExclusive = value; } }
        public bool FixedMaxInclusive { get { return fixedMaxInclusive; } protected set { fixedMaxInclusive = value; } }
        public bool FixedTotalDigits { get { return fixedTotalDigits; } protected set { fixedTotalDigits = value; } }
        public bool FixedFractionDigits { get { return fixedFractionDigits; } protected set { fixedFractionDigits = value; } }
        public bool FixedLength { get { return fixedLength; } protected set { fixedLength = value; } }
        public bool FixedMinLength { get { return fixedMinLength; } protected set { fixedMinLength = value; } }
        public bool FixedMaxLength { get { return fixedMaxLength; } protected set { fixedMaxLength = value; } }
        public bool FixedWhiteSpace { get { return fixedWhiteSpace; } protected set { fixedWhiteSpace = value; } }
        public OrderedValue Ordered { get { return ordered; } protected set { ordered = value; } }
        public bool Bounded { get { return bounded; } protected set { bounded = value; } }
        public CardinalityValue Cardinality { get { return cardinality; } protected set { cardinality = value; } }
        public bool Numeric { get { return numeric; } protected set { numeric = value; } }
        public WhiteSpaceValue WhiteSpace { get { return whiteSpace; } protected set { whiteSpace = value; } }

        /// <summary>
        /// True when the instance implements ITypeXs, the interface at which Check and GetValue
        /// stop walking the base chain to do the type-specific work.
        /// </summary>
        public bool IsBaseBuildInDataType { get { return (this is ITypeXs) ? true : false; } }
        /// <summary>
        /// Assigned by the internal constructors; the protected parameterless constructor leaves it
        /// null. InitRestriction, InitList and InitUnion rely on it to resolve type names.
        /// </summary>
        public DbDataTypeSet DataTypeSet { get; private set; }

        #endregion


        #region Constructor

        /// <summary>
        /// Creates an empty definition with every facet disallowed, Atomic variety, no base and no
        /// DataTypeSet.
        /// </summary>
        protected DbDataType()
        {
        }

        /// <summary>
        /// Builds a named type directly on a base, with no facets applied. Only the name, base and
        /// set are stored, so every has, fixed and facet field keeps its default and nothing is
        /// inherited from the base.
        /// </summary>
        internal DbDataType(string name, DbDataType baseDataType, DbDataTypeSet dataTypeSet)
        {
            // Both a null and an empty name throw ArgumentNullException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException();
            }
            // A base that implements ITypeXs may belong to any set. Any other base must belong to
            // the same DbDataTypeSet, otherwise ConstraintException is thrown. baseDataType must
            // not be null, because its DataTypeSet is read in that branch.
            if ((baseDataType is ITypeXs) == false)
            {
                if (baseDataType.DataTypeSet != dataTypeSet)
                {
                    throw new ConstraintException();
                }
            }
            DataTypeSet = dataTypeSet;
            this.name = name;
            this.baseType = baseDataType;
        }

        /// <summary>
        /// Parses an xs:simpleType element. The set is stored before anything else because the
        /// derivation methods resolve names through it.
        /// </summary>
        internal DbDataType(XElement xSimpleType, DbDataTypeSet dataTypeSet)
        {
            DataTypeSet = dataTypeSet;
            // A null element yields an unnamed, empty Atomic type instead of an error.
            if (xSimpleType == null)
            {
                return;
            }
            if (xSimpleType.Name.Namespace != XmlTool.XsNamespace)
            {
                throw new Exception(string.Format("Node '{0}' expected", XmlTool.XsNamespace.NamespaceName));
            }
            // The name attribute is optional; inline anonymous types leave Name null.
            this.Name = (string)xSimpleType.Attribute("name");
            // init records that a derivation child has been handled. A second child in the xs
            // namespace then throws before its name is examined, so restriction, list and union
            // exclude each other. Children from other namespaces are skipped and not counted, and
            // an unrecognized xs child throws in the default branch.
            bool init = false;
            foreach (XElement xChild in xSimpleType.Elements())
            {
                if (xChild.Name.Namespace != XmlTool.XsNamespace)
                {
                    continue;
                }
                if (init)
                {
                    throw new Exception("Only one choice {restriction;list;union} expected");
                }
                switch (xChild.Name.LocalName)
                {
                    case "restriction":
                        InitRestriction(xChild);
                        break;
                    case "list":
                        InitList(xChild);
                        break;
                    case "union":
                        InitUnion(xChild);
                        break;
                    default:
                        throw new Exception("Derivation type unknow. Expect {restriction;list;union}");
                }
                init = true;
            }
        }

        /// <summary>
        /// Handles xs:restriction and makes the type Atomic. The base is inherited wholesale first,
        /// then this element's facet children narrow it, and finally the enumeration list is
        /// settled.
        /// </summary>
        private void InitRestriction(XElement xRestriction)
        {
            this.variety = VarietyChoice.Atomic;
            string strBase = (string)xRestriction.Attribute("base");
            // An empty base attribute is treated the same as a missing one.
            if (string.IsNullOrEmpty(strBase))
            {
                strBase = null;
            }
            XElement xSimp = xRestriction.Element(XmlTool.XsNamespace + "simpleType");
            // Passes only when exactly one source of the base is present. Base only gives false ^
            // false = false, and inline only gives true ^ true = false. Both present gives false ^
            // true and neither gives true ^ false; both are true and throw.
            if ((strBase == null) ^ (xSimp != null))
            {
                throw new Exception("Only one of attribute 'base' or sub-element 'xs:simpleType' can be use at one time into restriction");
            }
            DbDataType dtBase;
            if (strBase != null)
            {
                // A named base must already be registered in the set, otherwise
                // MissingDataTypeException names the missing type.
                if (DataTypeSet.TryGetDataType(strBase, out dtBase))
                {
                    baseType = dtBase;
                }
                else
                {
                    throw new MissingDataTypeException(strBase);
                }
            }
            else
            {
                // An inline base is parsed recursively with the same set and kept only through
                // baseType.
                baseType = new DbDataType(xSimp, DataTypeSet);
            }
            // Every rule starts from the base. Its child variety, list flag, has and fixed flags
            // and the fundamental properties are copied, so facet checks here and any further
            // derivation from this type see the same permissions.
            this.childVariety = baseType.ChildVariety;
            this.childContainList = baseType.ChildContainList;

            this.hasMinExclusive = baseType.HasMinExclusive;
            this.hasMinInclusive = baseType.HasMinInclusive;
            this.hasMaxExclusive = baseType.HasMaxExclusive;
            this.hasMaxInclusive = baseType.HasMaxInclusive;
            this.hasTotalDigits = baseType.HasTotalDigits;
            this.hasFractionDigits = baseType.HasFractionDigits;
            this.hasLength = baseType.HasLength;
            this.hasMinLength = baseType.HasMinLength;
            this.hasMaxLength = baseType.HasMaxLength;
            this.hasWhiteSpace = baseType.HasWhiteSpace;
            this.hasEnumeration = baseType.HasEnumeration;
            this.hasPattern = baseType.HasPattern;
            this.fixedMinExclusive = baseType.FixedMinExclusive;
            this.fixedMinInclusive = baseType.FixedMinInclusive;
            this.fixedMaxExclusive = baseType.FixedMaxExclusive;
            this.fixedMaxInclusive = baseType.FixedMaxInclusive;
            this.fixedTotalDigits = baseType.FixedTotalDigits;
            this.fixedFractionDigits = baseType.FixedFractionDigits;
            this.fixedLength = baseType.FixedLength;
            this.fixedMinLength = baseType.FixedMinLength;
            this.fixedMaxLength = baseType.FixedMaxLength;
            this.fixedWhiteSpace = baseType.FixedWhiteSpace;

            this.ordered = baseType.Ordered;
            this.bounded = baseType.Bounded;
            this.cardinality = baseType.Cardinality;
            this.numeric = baseType.Numeric;

            // Facet values are copied only when the base allows that facet, so the loop below
            // compares new values with inherited ones. For example, with an inherited
            // BdMaxInclusive of 100, a new minInclusive of 150 throws because 100 < 150.
            if (hasMinExclusive)
            {
                BdMinExclusive = baseType.BdMinExclusive;
                DblMinExclusive = baseType.DblMinExclusive;
            }
            if (hasMinInclusive)
            {
                BdMinInclusive = baseType.BdMinInclusive;
                DblMinInclusive = baseType.DblMinInclusive;
            }
            if (hasMaxExclusive)
            {
                BdMaxExclusive = baseType.BdMaxExclusive;
                DblMaxExclusive = baseType.DblMaxExclusive;
            }
            if (hasMaxInclusive)
            {
                BdMaxInclusive = baseType.BdMaxInclusive;
                DblMaxInclusive = baseType.DblMaxInclusive;
            }
            if (hasTotalDigits)
            {
                totalDigits = baseType.totalDigits;
            }
            if (hasFractionDigits)
            {
                fractionDigits = baseType.fractionDigits;
            }
            if (hasLength)
            {
                length = baseType.length;
            }
            if (hasMinLength)
            {
                minLength = baseType.minLength;
            }
            if (hasMaxLength)
            {
                maxLength = baseType.maxLength;
            }
            if (hasWhiteSpace)
            {
                whiteSpace = baseType.WhiteSpace;
            }
            // The base's patterns go into a new list, so patterns added by this restriction do not
            // appear in the base's list.
            if (hasPattern)
            {
                if (baseType.Pattern != null)
                {
                    pattern = new List<Regex>(baseType.Pattern);
                }
            }
            // Facet children are applied in document order. Each value is checked against the
            // opposite bounds already present, whether inherited or set by an earlier child. An
            // inconsistent pair is therefore caught when its second member arrives, whichever
            // order they come in.
            foreach (XElement xChild in xRestriction.Elements())
            {
                if (xChild.Name.Namespace != XmlTool.XsNamespace)
                {
                    continue;
                }
                switch (xChild.Name.LocalName)
                {
                    case "minExclusive":
                        {
                            if (!hasMinExclusive)
                            {
                                throw new Exception("minExclusive not accepted to this based datatype");
                            }
                            if (fixedMinExclusive)
                            {
                                throw new Exception("minExclusive is fixed");
                            }
                            // The base type parses the value, walking down to the nearest ITypeXs
                            // in its chain, so the facet is read in the base's value space. A
                            // missing value attribute throws FormatException.
                            baseType.GetValue(xChild.Attribute("value"), ref BdMinExclusive, ref DblMinExclusive);
                            // The BigDecimal block and the Double block repeat the same tests for
                            // whichever slot the parse filled. A base of List or Union variety
                            // skips the narrowing test. Exclusive bounds must leave room:
                            // minExclusive 5 with maxExclusive 5 or maxInclusive 5 throws, because
                            // 5 <= 5.
                            if (BdMinExclusive.HasValue)
                            {
                                if (baseType.Variety == VarietyChoice.Atomic)
                                {
                                    if (baseType.BdMinExclusive.HasValue)
                                    {
                                        if (BdMinExclusive.Value < baseType.BdMinExclusive.Value)
                                        {
                                            throw new Exception("minExclusive value is less than the base");
                                        }
                                    }
                                }
                                if (BdMaxExclusive.HasValue)
                                {
                                    if (BdMaxExclusive.Value <= BdMinExclusive.Value)
                                    {
                                        throw new Exception("minExclusive value is greater or equal than maxExclusive");
                                    }
                                }
                                if (BdMaxInclusive.HasValue)
                                {
                                    if (BdMaxInclusive.Value <= BdMinExclusive.Value)
                                    {
                                        throw new Exception("minExclusive value is greater or equal than maxInclusive");
                                    }
                                }
                            }
                            if (DblMinExclusive.HasValue)
                            {
                                if (baseType.Variety == VarietyChoice.Atomic)
                                {
                                    if (baseType.DblMinExclusive.HasValue)
                                    {
                                        if (DblMinExclusive.Value < baseType.DblMinExclusive.Value)
                                        {
                                            throw new Exception("minExclusive value is less than the base");
                                        }
                                    }
                                }
                                if (DblMaxExclusive.HasValue)
                                {
                                    if (DblMaxExclusive.Value <= DblMinExclusive.Value)
                                    {
                                        throw new Exception("minExclusive value is greater or equal than maxExclusive");
                                    }
                                }
                                if (DblMaxInclusive.HasValue)
                                {
                                    if (DblMaxInclusive.Value <= DblMinExclusive.Value)
                                    {
                                        throw new Exception("minExclusive value is greater or equal than maxInclusive");
                                    }
                                }
                            }
                            break;
                        }
                    case "minInclusive":
                        {
                            if (!hasMinInclusive)
                            {
                                throw new Exception("minInclusive not accepted to this based datatype");
                            }
                            if (fixedMinInclusive)
                            {
                                throw new Exception("maxInclusive is fixed");
                            }
                            baseType.GetValue(xChild.Attribute("value"), ref BdMinInclusive, ref DblMinInclusive);
                            // Two inclusive bounds may meet. minInclusive 5 with maxInclusive 5
                            // passes because that comparison is strict, leaving exactly one value,
                            // while minInclusive 5 against maxExclusive 5 throws.
                            if (BdMinInclusive.HasValue)
                            {
                                if (baseType.Variety == VarietyChoice.Atomic)
                                {
                                    if (baseType.BdMinInclusive.HasValue)
                                    {
                                        if (BdMinInclusive.Value < baseType.BdMinInclusive.Value)
                                        {
                                            throw new Exception("minInclusive value is less than the base");
                                        }
                                    }
                                }
                                if (BdMaxExclusive.HasValue)
                                {
                                    if (BdMaxExclusive.Value <= BdMinInclusive.Value)
                                    {
                                        throw new Exception("minInclusive value is greater or equal than maxExclusive");
                                    }
                                }
                                if (BdMaxInclusive.HasValue)
                                {
                                    if (BdMaxInclusive.Value < BdMinInclusive.Value)
                                    {
                                        throw new Exception("minInclusive value is greater than maxInclusive");
                                    }
                                }
                            }
                            if (DblMinInclusive.HasValue)
                            {
                                if (baseType.Variety == VarietyChoice.Atomic)
                                {
                                    if (baseType.DblMinInclusive.HasValue)
                                    {
                                        if (DblMinInclusive.Value < baseType.DblMinInclusive.Value)
                                        {
                                            throw new Exception("minInclusive value is less than the base");
                                        }
                                    }
                                }
                                if (DblMaxExclusive.HasValue)
                                {
                                    if (DblMaxExclusive.Value <= DblMinInclusive.Value)
                                    {
                                        throw new Exception("minInclusive value is greater or equal than maxExclusive");
                                    }
                                }
                                if (DblMaxInclusive.HasValue)
                                {
                                    if (DblMaxInclusive.Value < DblMinInclusive.Value)
                                    {
                                        throw new Exception("minInclusive value is greater than maxInclusive");
                                    }
                                }
                            }
                            break;
                        }
                    case "maxExclusive":
                        {
                            if (!hasMaxExclusive)
                            {
                                throw new Exception("maxExclusive not accepted to this based datatype");
                            }
                            if (fixedMaxExclusive)
                            {
                                throw new Exception("maxExclusive is fixed");
                            }
                            baseType.GetValue(xChild.Attribute("value"), ref BdMaxExclusive, ref DblMaxExclusive);
                            // A new maxExclusive may equal the base's maxExclusive but not exceed
                            // it: a base value of 10 accepts 10 and 9 and rejects 11.
                            if (BdMaxExclusive.HasValue)
                            {
                                if (baseType.Variety == VarietyChoice.Atomic)
                                {
                                    if (baseType.BdMaxExclusive.HasValue)
                                    {
                                        if (baseType.BdMaxExclusive.Value < BdMaxExclusive.Value)
                                        {
                                            throw new Exception("maxExclusive value is greater than the base");
                                        }
                                    }
                                }
                                if (BdMinExclusive.HasValue)
                                {
                                    if (BdMaxExclusive.Value <= BdMinExclusive.Value)
                                    {
                                        throw new Exception("maxExclusive value is less or equal than minExclusive");
                                    }
                                }
                                if (BdMinInclusive.HasValue)
                                {
                                    if (BdMaxExclusive.Value <= BdMinInclusive.Value)
                                    {
                                        throw new Exception("maxExclusive value is less or equal than minInclusive");
                                    }
                                }
                            }
                            if (DblMaxExclusive.HasValue)
                            {
                                if (baseType.Variety == VarietyChoice.Atomic)
                                {
                                    if (baseType.DblMaxExclusive.HasValue)
                                    {
                                        if (baseType.DblMaxExclusive.Value < DblMaxExclusive.Value)
                                        {
                                            throw new Exception("maxExclusive value is greater than the base");
                                        }
                                    }
                                }
                                if (DblMinExclusive.HasValue)
                                {
                                    if (DblMaxExclusive.Value <= DblMinExclusive.Value)
                                    {
                                        throw new Exception("maxExclusive value is less or equal than minExclusive");
                                    }
                                }
                                if (DblMinInclusive.HasValue)
                                {
                                    if (DblMaxExclusive.Value <= DblMinInclusive.Value)
                                    {
                                        throw new Exception("maxExclusive value is less or equal than minInclusive");
                                    }
                                }
                            }
                            break;
                        }
                    case "maxInclusive":
                        {
                            if (!hasMaxInclusive)
                            {
                                throw new Exception("maxInclusive not accepted to this based datatype");
                            }
                            if (fixedMaxInclusive)
                            {
                                throw new Exception("maxInclusive is fixed");
                            }
                            baseType.GetValue(xChild.Attribute("value"), ref BdMaxInclusive, ref DblMaxInclusive);
                            // Mirrors minInclusive on the upper side: maxInclusive 10 over a base
                            // maxInclusive of 8 throws because 8 < 10, and maxInclusive 10 with
                            // minInclusive 10 passes.
                            if (BdMaxInclusive.HasValue)
                            {
                                if (baseType.Variety == VarietyChoice.Atomic)
                                {
                                    if (baseType.BdMaxInclusive.HasValue)
                                    {
                                        if (baseType.BdMaxInclusive.Value < BdMaxInclusive.Value)
                                        {
                                            throw new Exception("maxInclusive value is greater than the base");
                                        }
                                    }
                                }
                                if (BdMinExclusive.HasValue)
                                {
                                    if (BdMaxInclusive.Value <= BdMinExclusive.Value)
                                    {
                                        throw new Exception("maxInclusive value is less or equal than minExclusive");
                                    }
                                }
                                if (BdMinInclusive.HasValue)
                                {
                                    if (BdMaxInclusive.Value < BdMinInclusive.Value)
                                    {
                                        throw new Exception("maxInclusive value is less than minInclusive");
                                    }
                                }
                            }
                            if (DblMaxInclusive.HasValue)
                            {
                                if (baseType.Variety == VarietyChoice.Atomic)
                                {
                                    if (baseType.DblMaxInclusive.HasValue)
                                    {
                                        if (baseType.DblMaxInclusive.Value < DblMaxInclusive.Value)
                                        {
                                            throw new Exception("maxInclusive value is greater than the base");
                                        }
                                    }
                                }
                                if (DblMinExclusive.HasValue)
                                {
                                    if (DblMaxInclusive.Value <= DblMinExclusive.Value)
                                    {
                                        throw new Exception("maxInclusive value is less or equal than minExclusive");
                                    }
                                }
                                if (DblMinInclusive.HasValue)
                                {
                                    if (DblMaxInclusive.Value < DblMinInclusive.Value)
                                    {
                                        throw new Exception("maxInclusive value is less than minInclusive");
                                    }
                                }
                            }
                            break;
                        }
                    case "totalDigits":
                        {
                            if (!hasTotalDigits)
                            {
                                throw new Exception("totalDigits not accepted to this based datatype");
                            }
                            if (fixedTotalDigits)
                            {
                                throw new Exception("totalDigits is fixed");
                            }
                            // BigInteger.Parse throws on a missing attribute or text that is not
                            // an integer, before any range test runs.
                            totalDigits = BigInteger.Parse((string)xChild.Attribute("value"));
                            // totalDigits must be at least 1 and may only shrink compared with an
                            // atomic base. It must also stay at or above any fractionDigits
                            // already present, so fractionDigits 2 followed by totalDigits 1
                            // throws.
                            if (totalDigits.Value.Sign != 1)
                            {
                                throw new Exception("totalDigits must be a positive value");
                            }
                            if (baseType.Variety == VarietyChoice.Atomic)
                            {
                                if (baseType.totalDigits.HasValue)
                                {
                                    if (totalDigits.Value > baseType.totalDigits.Value)
                                    {
                                        throw new Exception("totalDigits value is greater than the base");
                                    }
                                }
                            }
                            if (fractionDigits.HasValue)
                            {
                                if (totalDigits.Value < fractionDigits.Value)
                                {
                                    throw new Exception("totalDigits value is less than fractionDigits");
                                }
                            }
                            break;
                        }
                    case "fractionDigits":
                        {
                            if (!hasFractionDigits)
                            {
                                throw new Exception("fractionDigits not accepted to this based datatype");
                            }
                            if (fixedFractionDigits)
                            {
                                throw new Exception("fractionDigits is fixed");
                            }
                            // fractionDigits may be 0 but not negative. With totalDigits 5,
                            // fractionDigits 5 passes and 6 throws, in either child order.
                            fractionDigits = BigInteger.Parse((string)xChild.Attribute("value"));
                            if (fractionDigits.Value.Sign == -1)
                            {
                                throw new Exception("fractionDigits must be a non negative value");
                            }
                            if (baseType.Variety == VarietyChoice.Atomic)
                            {
                                if (baseType.fractionDigits.HasValue)
                                {
                                    if (fractionDigits.Value > baseType.fractionDigits.Value)
                                    {
                                        throw new Exception("fractionDigits value is greater than the base");
                                    }
                                }
                            }
                            if (totalDigits.HasValue)
                            {
                                if (totalDigits.Value < fractionDigits.Value)
                                {
                                    throw new Exception("fractionDigits value is greater than totalDigits");
                                }
                            }
                            break;
                        }
                    case "length":
                        {
                            if (!hasLength)
                            {
                                throw new Exception("length not accepted to this based datatype");
                            }
                            if (fixedLength)
                            {
                                throw new Exception("length is fixed");
                            }
                            // length must be non-negative. Over an atomic base that has a length,
                            // it must equal that length exactly.
                            length = BigInteger.Parse((string)xChild.Attribute("value"));
                            if (length.Value.Sign == -1)
                            {
                                throw new Exception("length must be a non negative value");
                            }
                            if (baseType.Variety == VarietyChoice.Atomic)
                            {
                                if (baseType.length.HasValue)
                                {
                                    if (baseType.length.Value != length.Value)
                                    {
                                        throw new Exception("length is different than the base");
                                    }
                                }
                            }
                            // length must lie between any minLength and maxLength already present:
                            // minLength 2 with maxLength 4 accepts length 3 and rejects 5. When
                            // the base is a list, only these consistency tests apply.
                            if (maxLength.HasValue)
                            {
                                if (maxLength.Value < length.Value)
                                {
                                    throw new Exception("length value is greater than maxLength");
                                }
                            }
                            if (minLength.HasValue)
                            {
                                if (length.Value < minLength.Value)
                                {
                                    throw new Exception("length value is less than minLength");
                                }
                            }
                            break;
                        }
                    case "minLength":
                        {
                            if (!hasMinLength)
                            {
                                throw new Exception("minLength not accepted to this based datatype");
                            }
                            if (fixedMinLength)
                            {
                                throw new Exception("minLength is fixed");
                            }
                            // minLength may only grow compared with an atomic base, and it may not
                            // exceed maxLength or length; a base minLength of 3 rejects 2.
                            minLength = BigInteger.Parse((string)xChild.Attribute("value"));
                            if (minLength.Value.Sign == -1)
                            {
                                throw new Exception("minLength must be a non negative value");
                            }
                            if (baseType.Variety == VarietyChoice.Atomic)
                            {
                                if (baseType.minLength.HasValue)
                                {
                                    if (minLength.Value < baseType.minLength.Value)
                                    {
                                        throw new Exception("minLength is less than the base");
                                    }
                                }
                            }
                            if (maxLength.HasValue)
                            {
                                if (maxLength.Value < minLength.Value)
                                {
                                    throw new Exception("minLength value is greater than maxLength");
                                }
                            }
                            if (length.HasValue)
                            {
                                if (length.Value < minLength.Value)
                                {
                                    throw new Exception("minLength value is greater than length");
                                }
                            }
                            break;
                        }
                    case "maxLength":
                        {
                            if (!hasMaxLength)
                            {
                                throw new Exception("maxLength not accepted to this based datatype");
                            }
                            if (fixedMaxLength)
                            {
                                throw new Exception("maxLength is fixed");
                            }
                            // maxLength may only shrink compared with an atomic base, and it may
                            // not fall below length or minLength; a base maxLength of 10 rejects
                            // 12.
                            maxLength = BigInteger.Parse((string)xChild.Attribute("value"));
                            if (maxLength.Value.Sign == -1)
                            {
                                throw new Exception("maxLength must be a non negative value");
                            }
                            if (baseType.Variety == VarietyChoice.Atomic)
                            {
                                if (baseType.maxLength.HasValue)
                                {
                                    if (baseType.maxLength.Value < maxLength.Value)
                                    {
                                        throw new Exception("maxLength is greater than the base");
                                    }
                                }
                            }
                            if (length.HasValue)
                            {
                                if (maxLength.Value < length.Value)
                                {
                                    throw new Exception("maxLength value is less than length");
                                }
                            }
                            if (minLength.HasValue)
                            {
                                if (maxLength.Value < minLength.Value)
                                {
                                    throw new Exception("maxLength value is less than minLength");
                                }
                            }
                            break;
                        }
                    case "whiteSpace":
                        {
                            if (!hasWhiteSpace)
                            {
                                throw new Exception("whiteSpace not accepted to this based datatype");
                            }
                            // A fixed whiteSpace is not an error: continue moves straight to the
                            // next child and leaves the inherited value in place.
                            if (fixedWhiteSpace)
                            {
                                continue;
                            }
                            // Normalization may stay the same or increase relative to the base.
                            // Over a replace base, collapse and replace pass and preserve throws;
                            // over a collapse base, only collapse passes. Any other text throws.
                            string strWS = (string)xChild.Attribute("value");
                            switch (strWS)
                            {
                                case "collapse":
                                    whiteSpace = WhiteSpaceValue.Collapse;
                                    break;
                                case "preserve":
                                    whiteSpace = WhiteSpaceValue.Preserve;
                                    if (baseType.WhiteSpace != WhiteSpaceValue.Preserve)
                                    {
                                        throw new Exception("WhiteSpace preserve not accepted to this based datatype");
                                    }
                                    break;
                                case "replace":
                                    whiteSpace = WhiteSpaceValue.Replace;
                                    if (baseType.WhiteSpace == WhiteSpaceValue.Collapse)
                                    {
                                        throw new Exception("WhiteSpace replace not accepted to this based datatype");
                                    }
                                    break;
                                default:
                                    throw new Exception("WhiteSpace value unknown");
                            }
                            break;
                        }
                    case "enumeration":
                        {
                            if (!hasEnumeration)
                            {
                                throw new Exception("Enumeration values not accepted to this based datatype");
                            }
                            if (enumeration == null)
                            {
                                enumeration = new List<string>();
                            }
                            // Values are stored as raw strings and are not parsed through the base
                            // type; several enumeration children add to one list.
                            enumeration.Add((string)xChild.Attribute("value"));
                            break;
                        }
                    case "pattern":
                        {
                            if (!hasPattern)
                            {
                                throw new Exception("Pattern values not accepted to this based datatype");
                            }
                            if (pattern == null)
                            {
                                pattern = new List<Regex>();
                            }
                            // Each pattern is compiled as a .NET Regex exactly as written. An
                            // invalid expression makes the Regex constructor throw
                            // ArgumentException, and a missing value attribute throws
                            // ArgumentNullException.
                            pattern.Add(new Regex((string)xChild.Attribute("value")));

                            break;
                        }
                    // Other xs children are ignored here, including the inline xs:simpleType
                    // already used as the base.
                    default:
                        continue;
                }
            }
            // Enumeration is settled after all children. With no values of its own, the type
            // inherits a copy of the base's list. Otherwise each own value must appear verbatim in
            // the base's list: a base list of a and b accepts a but rejects a together with c.
            // With no base list, own values are kept as they are.
            if (enumeration == null)
            {
                if (baseType.Enumeration != null)
                {
                    enumeration = new List<string>(baseType.Enumeration);
                }
            }
            else if (baseType.Enumeration != null)
            {
                if (enumeration.Any(value => baseType.Enumeration.Contains(value) == false))
                {
                    throw new Exception("Enumeration values not define in base");
                }
            }
        }

        /// <summary>
        /// Handles xs:list. The item type is stored in baseType, found through the itemType
        /// attribute or one inline xs:simpleType under the same exactly-one rule as a restriction.
        /// Variety and child variety become List and the list flag is set, so nothing built on this
        /// type can become a list again.
        /// </summary>
        private void InitList(XElement xList)
        {
            this.variety = VarietyChoice.List;
            this.childVariety = VarietyChoice.List;
            this.childContainList = true;
            string strItemType = (string)xList.Attribute("itemType");
            if (string.IsNullOrEmpty(strItemType))
            {
                strItemType = null;
            }
            XElement xSimp = xList.Element(XmlTool.XsNamespace + "simpleType");
            if ((strItemType == null) ^ (xSimp != null))
            {
                throw new Exception("Only one of attribute 'itemType' or sub-element 'xs:simpleType' can be use at one time into list");
            }
            DbDataType dtBase;
            if (strItemType != null)
            {
                if (DataTypeSet.TryGetDataType(strItemType, out dtBase))
                {
                    baseType = dtBase;
                }
                else
                {
                    throw new MissingDataTypeException(strItemType);
                }
            }
            else
            {
                baseType = new DbDataType(xSimp, DataTypeSet);
            }
            // Refuses an item type that already contains a list, including a union with a list
            // member, since childContainList is OR-ed over union members.
            if (baseType.ChildContainList)
            {
                throw new Exception("A list can not be based a dataType that is derived from list");
            }

            // A restriction of a list may use only length, minLength, maxLength, whiteSpace,
            // enumeration and pattern. Bound and digit facets stay disallowed and no facet is
            // marked fixed.
            this.hasLength = true;
            this.hasMinLength = true;
            this.hasMaxLength = true;
            this.hasWhiteSpace = true;
            this.hasEnumeration = true;
            this.hasPattern = true;
        }

        /// <summary>
        /// Collapses each run of spaces, carriage returns, line feeds and tabs into one space and
        /// trims both ends; a leading space, a, two tabs, b and a newline become "a b".
        /// </summary>
        private string NormalizeListDataType(string input)
        {
            Regex regex = new Regex(@"[ \r\n\t]+");
            return regex.Replace(input, " ").Trim();
        }

        /// <summary>
        /// Handles xs:union. Members come from the memberTypes attribute, a whitespace-separated
        /// list of names, and from inline xs:simpleType children. At least one of the two sources
        /// must be present.
        /// </summary>
        private void InitUnion(XElement xUnion)
        {
            this.variety = VarietyChoice.Union;
            this.childVariety = VarietyChoice.Union;
            string strMemberTypes = (string)xUnion.Attribute("memberTypes");
            string[] listDataType = null;
            if (strMemberTypes != null)
            {
                // Rewrites the attribute on the source element, so the caller's XElement changes.
                // An all-whitespace list removes the attribute, and a list with extra whitespace
                // is replaced by its normalized form. After normalization the split yields no
                // empty names.
                string strNormalizeMemberTypes = NormalizeListDataType(strMemberTypes);
                if (strNormalizeMemberTypes.Length == 0)
                {
                    xUnion.SetAttributeValue("memberTypes", null);
                }
                else
                {
                    if (strMemberTypes != strNormalizeMemberTypes)
                    {
                        xUnion.SetAttributeValue("memberTypes", strNormalizeMemberTypes);
                    }
                    listDataType = strNormalizeMemberTypes.Split(new char[] { ' ', '\r', '\n', '\t' });
                }
            }
            IEnumerable<XElement> listxSimpleType = xUnion.Elements(XmlTool.XsNamespace + "simpleType");
            // An all-whitespace memberTypes with no inline member reaches this throw after the
            // attribute has already been removed.
            if (listDataType == null && listxSimpleType.Any() == false)
            {
                throw new Exception("Need minimum one datatype ino attribute 'memberTypes' or sub-element 'xs:simpleType'");
            }
            if (listDataType != null)
            {
                // Each name must already be in the set, otherwise MissingDataTypeException. A
                // repeated name adds the same member twice.
                foreach (string dt in listDataType)
                {
                    DbDataType dtBase;
                    if (DataTypeSet.TryGetDataType(dt, out dtBase))
                    {
                        Member.Add(dtBase);
                        this.childContainList |= dtBase.ChildContainList;
                    }
                    else
                    {
                        throw new MissingDataTypeException(dt);
                    }
                }
            }
            // Inline members are parsed after the named ones, so Member keeps memberTypes order
            // followed by document order.
            foreach (XElement xSimpleType in listxSimpleType)
            {
                DbDataType dt = new DbDataType(xSimpleType, DataTypeSet);
                Member.Add(dt);
                this.childContainList |= dt.ChildContainList;
            }
            // A restriction of a union may use only enumeration and pattern. The union's list flag
            // is true as soon as any member contains a list.
            this.hasEnumeration = true;
            this.hasPattern = true;
        }
        #endregion


        #region Method check

        /// <summary>
        /// Validates a value against this type, starting with empty caches; passing true for
        /// startPoint makes this type's own facets apply.
        /// </summary>
        public bool Check(Object value)
        {
            string str = null;
            BigDecimal? num = null;
            Double? dbl = null;
            return Check(value, ref str, ref num, ref dbl, true);
        }

        /// <summary>
        /// The three ref parameters are caches shared along the recursion. The first step that
        /// needs the string, BigDecimal or Double form computes it, and later steps reuse it.
        /// startPoint is true only at the outermost call.
        /// </summary>
        protected bool Check(Object value, ref string str, ref BigDecimal? num, ref Double? dbl, bool startPoint)
        {
            switch (Variety)
            {
                case VarietyChoice.Atomic:
                    // For an atomic type, the value is first checked by an ITypeXs implementation,
                    // reached either here or by recursing down the base chain with startPoint
                    // false.
                    if (this is ITypeXs)
                    {
                        if (((ITypeXs)this).CheckTypeXs(value, ref str, ref num, ref dbl) == false)
                        {
                            return false;
                        }
                    }
                    else if (baseType.Check(value, ref str, ref num, ref dbl, false) == false)
                    {
                        return false;
                    }
                    // Recursive calls stop after the type check, so only the outermost type
                    // applies facets. InitRestriction already copied the base's facet values into
                    // it and refused wider ones, so its own values carry the inherited limits.
                    if (startPoint == false)
                    {
                        break;
                    }
                    // A BigDecimal bound converts the value with NeedBigDecimal only if the type
                    // check left num empty, and a value with no BigDecimal form fails. Exclusive
                    // bounds reject equality: minExclusive 0 rejects 0 and accepts 0.1.
                    if (this.BdMinExclusive.HasValue)
                    {
                        if ((num.HasValue == false) && NeedBigDecimal(value, ref str, ref num, ref dbl) == false)
                        {
                            return false;
                        }
                        if (num.Value <= BdMinExclusive.Value)
                        {
                            return false;
                        }
                    }
                    if (this.DblMinExclusive.HasValue)
                    {
                        if (dbl.Value <= DblMinExclusive.Value)
                        {
                            return false;
                        }
                    }
                    if (this.BdMinInclusive.HasValue)
                    {
                        if ((num.HasValue == false) && NeedBigDecimal(value, ref str, ref num, ref dbl) == false)
                        {
                            return false;
                        }
                        if (num.Value < BdMinInclusive.Value)
                        {
                            return false;
                        }
                    }
                    if (this.DblMinInclusive.HasValue)
                    {
                        if (dbl.Value < DblMinInclusive.Value)
                        {
                            return false;
                        }
                    }
                    // Upper bounds follow the same pattern: maxExclusive 10 rejects 10, while
                    // maxInclusive 10 accepts 10 and rejects 10.5.
                    if (this.BdMaxExclusive.HasValue)
                    {
                        if ((num.HasValue == false) && NeedBigDecimal(value, ref str, ref num, ref dbl) == false)
                        {
                            return false;
                        }
                        if (BdMaxExclusive.Value <= num.Value)
                        {
                            return false;
                        }
                    }
                    if (this.DblMaxExclusive.HasValue)
                    {
                        if (DblMaxExclusive.Value <= dbl.Value)
                        {
                            return false;
                        }
                    }
                    if (this.BdMaxInclusive.HasValue)
                    {
                        if ((num.HasValue == false) && NeedBigDecimal(value, ref str, ref num, ref dbl) == false)
                        {
                            return false;
                        }
                        if (BdMaxInclusive.Value < num.Value)
                        {
                            return false;
                        }
                    }
                    if (this.DblMaxInclusive.HasValue)
                    {
                        if (DblMaxInclusive.Value < dbl.Value)
                        {
                            return false;
                        }
                    }
                    // Digit facets use the BigDecimal form and its TotalDigits and FractionDigits
                    // counts; a count above the facet value fails the check.
                    if (totalDigits.HasValue)
                    {
                        if ((num.HasValue == false) && NeedBigDecimal(value, ref str, ref num, ref dbl) == false)
                        {
                            return false;
                        }
                        // totalDigits is compared for positive and negative values; zero skips
                        // this test.
                        if (num.Value.Sign != 0)
                        {
                            if (totalDigits.Value < num.Value.TotalDigits())
                            {
                                return false;
                            }
                        }
                    }
                    if (fractionDigits.HasValue)
                    {
                        if ((num.HasValue == false) && NeedBigDecimal(value, ref str, ref num, ref dbl) == false)
                        {
                            return false;
                        }
                        if (fractionDigits.Value < num.Value.FractionDigits())
                        {
                            return false;
                        }
                    }

                    // Length facets are evaluated under the child variety. For Atomic, length is
                    // compared with the character count of the string form, so length 3 rejects
                    // "abcd". Values that are not strings get their string form from NeedString
                    // first.
                    switch (ChildVariety)
                    {
                        case VarietyChoice.Atomic:
                            if (length.HasValue)
                            {
                                if (str == null)
                                {
                                    NeedString(value, ref str, ref num, ref dbl);
                                }
                                if (length.Value != str.Length)
                                {
                                    return false;
                                }
                            }
                            if (minLength.HasValue)
                            {
                                if (str == null)
                                {
                                    NeedString(value, ref str, ref num, ref dbl);
                                }
                            }
                            if (maxLength.HasValue)
                            {
                                if (str == null)
                                {
                                    NeedString(value, ref str, ref num, ref dbl);
                                }
                            }
                            if (enumeration != null)
                            {
                                if (str == null)
                                {
                                    NeedString(value, ref str, ref num, ref dbl);
                                }
                            }
                            if (pattern != null)
                            {
                                if (str == null)
                                {
                                    NeedString(value, ref str, ref num, ref dbl);
                                }
                            }
                            break;
                        case VarietyChoice.List:
                            throw new NotImplementedException();
                        case VarietyChoice.Union:
                            break;
                        default:
                            throw new InvalidConstraintException();
                    }
                    break;
                case VarietyChoice.List:
                    throw new NotImplementedException();
                case VarietyChoice.Union:
                    break;
                default:
                    throw new Exception("Internal Error.");
            }
            return true;
        }

        /// <summary>
        /// Parses a facet attribute for this type by walking down the base chain until an ITypeXs
        /// implementation fills the BigDecimal or Double slot. A missing attribute throws
        /// FormatException before any parsing starts.
        /// </summary>
        public void GetValue(XAttribute att, ref BigDecimal? num, ref Double? dbl)
        {
            if (att == null)
            {
                throw new FormatException("value expected into facet attribute");
            }
            if (this is ITypeXs)
            {
                ((ITypeXs)this).GetValueTypeXs(att, ref num, ref dbl);
            }
            else
            {
                baseType.GetValue(att, ref num, ref dbl);
            }
        }

        /// <summary>
        /// Fills the cached string form according to the value's exact runtime type; subclasses and
        /// unlisted types fall through to the last branch. It returns at once when a string is
        /// already cached.
        /// </summary>
        protected void NeedString(Object value, ref string str, ref BigDecimal? num, ref Double? dbl)
        {
            if (str != null)
            {
                return;
            }
            // value must not be null, because GetType on null throws NullReferenceException.
            Type t = value.GetType();
            if (t == typeof(string))
            {
                str = (string)value;
            }
            else if (t == typeof(BigDecimal))
            {
                // A BigDecimal value always replaces the cached number. For the integer types
                // below, the number is filled only when empty, and the string is the text of the
                // cached number rather than a fresh rendering of value.
                num = (BigDecimal)value;
                str = num.Value.ToString();
            }
            else if (t == typeof(BigInteger))
            {
                if (!num.HasValue)
                {
                    num = (BigDecimal)(BigInteger)value;
                }
                str = num.Value.ToString();
            }
            else if (t == typeof(decimal))
            {
                if (!num.HasValue)
                {
                    num = (BigDecimal)(decimal)value;
                }
                str = num.Value.ToString();
            }
            else if (t == typeof(long))
            {
                if (!num.HasValue)
                {
                    num = (BigDecimal)(long)value;
                }
                str = num.Value.ToString();
            }
            else if (t == typeof(int))
            {
                if (!num.HasValue)
                {
                    num = (BigDecimal)(int)value;
                }
                str = num.Value.ToString();
            }
            else if (t == typeof(short))
            {
                if (!num.HasValue)
                {
                    num = (BigDecimal)(short)value;
                }
                str = num.Value.ToString();
            }
            else if (t == typeof(byte))
            {
                if (!num.HasValue)
                {
                    num = (BigDecimal)(byte)value;
                }
                str = num.Value.ToString();
            }
            else if (t == typeof(ulong))
            {
                if (!num.HasValue)
                {
                    num = (BigDecimal)(ulong)value;
                }
                str = num.Value.ToString();
            }
            else if (t == typeof(uint))
            {
                if (!num.HasValue)
                {
                    num = (BigDecimal)(uint)value;
                }
                str = num.Value.ToString();
            }
            else if (t == typeof(ushort))
            {
                if (!num.HasValue)
                {
                    num = (BigDecimal)(ushort)value;
                }
                str = num.Value.ToString();
            }
            else if (t == typeof(sbyte))
            {
                if (!num.HasValue)
                {
                    num = (BigDecimal)(sbyte)value;
                }
                str = num.Value.ToString();
            }
            else if (t == typeof(double))
            {
                // Floating values are rendered through XAttribute, which formats them with
                // XmlConvert, so positive infinity becomes INF instead of culture-dependent
                // ToString text. A double also overwrites the cached Double form.
                dbl = (double)value;
                str = new XAttribute("x", (double)value).Value;
            }
            else if (t == typeof(float))
            {
                if (!dbl.HasValue)
                {
                    dbl = (double)(float)value;
                }
                str = new XAttribute("x", (float)value).Value;
            }
            else if (t == typeof(bool))
            {
                // Booleans become the lowercase text "true" or "false" through XAttribute.
                str = new XAttribute("x", value).Value;
            }
            else if (t == typeof(BigTimeSpan))
            {
                if (num.HasValue == false)
                {
                    num = ((BigTimeSpan)value).Ticks;
                }
                str = ((BigTimeSpan)value).ToString();
            }
            else if (t == typeof(TimeSpan))
            {
                // Temporal values also cache a tick count as their numeric form; one second is
                // 10,000,000 ticks. DateTimeOffset uses UtcTicks, so the same instant written with
                // different offsets gives the same number.
                if (num.HasValue == false)
                {
                    num = (BigDecimal)((TimeSpan)value).Ticks;
                }
                // TimeSpan is rendered through XAttribute as an XmlConvert duration, so one hour
                // becomes PT1H.
                str = new XAttribute("x", value).Value;
            }
            else if (t == typeof(BigDateTimeOffset))
            {
                if (num.HasValue == false)
                {
                    num = ((BigDateTimeOffset)value).UtcTicks;
                }
                str = ((BigDateTimeOffset)value).ToString();
            }
            else if (t == typeof(DateTimeOffset))
            {
                if (num.HasValue == false)
                {
                    num = (BigDecimal)((DateTimeOffset)value).UtcTicks;
                }
                str = new XAttribute("x", value).Value;
            }
            else if (t == typeof(DateTime))
            {
                if (num.HasValue == false)
                {
                    num = (BigDecimal)((DateTime)value).Ticks;
                }
                str = new XAttribute("x", value).Value;
            }
            else
            {
                // Any other type uses the text XAttribute produces for it.
                str = new XAttribute("x", value).Value;
            }
        }

        /// <summary>
        /// Fills the cached BigDecimal form and reports whether the value has one, returning true
        /// at once when a number is already cached. Unlike NeedString, a string value is parsed
        /// rather than rendered.
        /// </summary>
        protected bool NeedBigDecimal(Object value, ref string str, ref BigDecimal? num, ref Double? dbl)
        {
            if (num.HasValue)
            {
                return true;
            }
            Type t = value.GetType();
            if (t == typeof(string))
            {
                // The string is cached before parsing, so a failed parse still leaves str set;
                // text that BigDecimal.TryParse rejects makes the caller's check fail.
                str = (string)value;
                BigDecimal parsed;
                if (!BigDecimal.TryParse(str, out parsed))
                {
                    return false;
                }
                num = parsed;
            }
            else if (t == typeof(BigDecimal))
            {
                // Exact numeric types convert directly and always succeed.
                num = (BigDecimal)value;
            }
            else if (t == typeof(BigInteger))
            {
                num = (BigDecimal)(BigInteger)value;
            }
            else if (t == typeof(decimal))
            {
                num = (BigDecimal)(decimal)value;
            }
            else if (t == typeof(long))
            {
                num = (BigDecimal)(long)value;
            }
            else if (t == typeof(int))
            {
                num = (BigDecimal)(int)value;
            }
            else if (t == typeof(short))
            {
                num = (BigDecimal)(short)value;
            }
            else if (t == typeof(byte))
            {
                num = (BigDecimal)(byte)value;
            }
            else if (t == typeof(ulong))
            {
                num = (BigDecimal)(ulong)value;
            }
            else if (t == typeof(uint))
            {
                num = (BigDecimal)(uint)value;
            }
            else if (t == typeof(ushort))
            {
                num = (BigDecimal)(ushort)value;
            }
            else if (t == typeof(sbyte))
            {
                num = (BigDecimal)(sbyte)value;
            }
            else if (t == typeof(double))
            {
                // Doubles and floats cache their Double form as well. Infinity and NaN have no
                // BigDecimal equivalent and return false, so any BigDecimal bound test on
                // double.NaN fails instead of comparing.
                if (!dbl.HasValue)
                {
                    dbl = (double)value;
                }
                if (double.IsInfinity(dbl.Value) || double.IsNaN(dbl.Value))
                {
                    return false;
                }
                num = (BigDecimal)dbl.Value;
            }
            else if (t == typeof(float))
            {
                if (!dbl.HasValue)
                {
                    dbl = (double)(float)value;
                }
                if (double.IsInfinity(dbl.Value) || double.IsNaN(dbl.Value))
                {
                    return false;
                }
                num = (BigDecimal)dbl.Value;
            }
            else if (t == typeof(bool))
            {
                // Booleans are converted through an XAttribute holding their text, which is also
                // cached as the string form. Any exception from that conversion, of whatever kind,
                // becomes false.
                XAttribute xTest = new XAttribute("x", value);
                if (str == null)
                {
                    str = xTest.Value;
                }
                try
                {
                    num = (BigDecimal)xTest;
                }
                catch
                {
                    return false;
                }
            }
            else if (t == typeof(BigTimeSpan))
            {
                // Durations and dates become the same tick counts NeedString caches, so BigDecimal
                // bound comparisons on them happen on that scale.
                num = ((BigTimeSpan)value).Ticks;
            }
            else if (t == typeof(TimeSpan))
            {
                num = (BigDecimal)((TimeSpan)value).Ticks;
            }
            else if (t == typeof(BigDateTimeOffset))
            {
                num = ((BigDateTimeOffset)value).UtcTicks;
            }
            else if (t == typeof(DateTimeOffset))
            {
                num = (BigDecimal)((DateTimeOffset)value).UtcTicks;
            }
            else if (t == typeof(DateTime))
            {
                num = (BigDecimal)((DateTime)value).Ticks;
            }
            else
            {
                // Unlisted types follow the same path as booleans: their XAttribute text is cached
                // and converted, and a failed conversion returns false.
                XAttribute xTest = new XAttribute("x", value);
                if (str == null)
                {
                    str = xTest.Value;
                }
                try
                {
                    num = (BigDecimal)xTest;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
