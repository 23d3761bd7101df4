/*
 * UserType is the compiler's model of a user-declared type (class, interface, enum, struct and the
 * like) whose code is translated to several target languages. It holds the type's members, base
 * types, generic parameters and declaration sites, plus per-target data such as Rust trait, child
 * and global names and Java/JS enum map names. Partial declarations are folded together through
 * MergeWith, and the Loc setter gathers every declaration site. The pass methods then rework the
 * type step by step. DoBeforeBeforeSecondStep links base types and fills RustChildClasses,
 * DoSecondStep fills in enum values and implicit constructors, and DoAfterSecondStep propagates
 * Rust mutability over that hierarchy and moves nested types up into namespaces.
 */
using System;

using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace VelraVex
{
    /// <summary>
    /// в шарпе типы: классы, интерфейсы, перечисления, делегаты и структуры
    /// </summary>
    public partial class UserType : StructNode, PType
    {   
        /// <summary>
        /// A fresh Guid per instance, so two UserType objects with the same name still differ by
        /// this value.
        /// </summary>
        public Guid guid = Guid.NewGuid();
        List<GenericParameter> m_GenParams = new List<GenericParameter>();
        List<ValType> m_Basetypes = new List<ValType>();
        List<IMember> m_Members = new List<IMember>();
        public MemberModifier Modifs;       

        /// <summary>
        /// One entry per declaration site, in the order the Loc setter received them; the Loc
        /// getter treats entry 0 as the primary location.
        /// </summary>
        public List<MFilePos> Locs = new List<MFilePos>();
        /// <summary>для хранения статичного экземпляра объекта для совместимости со старыми языками</summary>
        public UserField GlobalInst = null;
        List<DocumentationComment> m_DocComments = new List<DocumentationComment>();
        /// <summary>
        /// Read only in DoBeforeBeforeSecondStep to pick SpecTyp; null means no target attributes
        /// were given.
        /// </summary>
        public List<string> TargetLangAttrs = null;
        public List<UserType> InternalEnums = new List<UserType>();
        public Dictionary<UserField, Expression> InternalHandles = new Dictionary<UserField, Expression>();
        public List<OperatorExpression> ConstrFieldsInits = new List<OperatorExpression>();
        /// <summary>
        /// Set only in DoSecondStep, for enums compiled to Java, PHP or JS whose RootType is
        /// non-null; otherwise it stays null.
        /// </summary>
        public string EnumMapName;
        public string EnumMapName2;
        string m_TargetName;
        bool m_JavaNamesCalled;
        /// <summary>
        /// A companion type searched by FindVar after this type's own lookup fails; DoSecondStep
        /// and DoAfterSecondStep also run it through the same passes.
        /// </summary>
        public UserType RustStaticType;
        public string RustGlobalName;
        /// <summary>
        /// How Rust code reaches the global: one holding static fields is a "static mut", so that
        /// they can change, and is reached through an unsafe mutable borrow.
        /// </summary>
        public string RustGlobalRef
        {
            // The check is for any UserField member. With RustGlobalName "G" and one field this
            // yields "(unsafe { &mut G })"; with no fields it yields just "G".
            get { return Members.Exists(m => m is UserField) ? "(unsafe { &mut " + RustGlobalName + " })" : RustGlobalName; }
        }
        public string RustClassNullName;
        public string RustTraitName;
        public bool RustIgnore;
        public bool HasStaticConstrForOut;
        /// <summary>
        /// Filled in DoBeforeBeforeSecondStep with each Rust class naming this class as a base;
        /// _recalcRustChildren then extends it to all descendants.
        /// </summary>
        public List<UserType> RustChildClasses = new List<UserType>();
        /// <summary>
        /// Emptied together with RustTraitName in DoAfterSecondStep when the class turns out to
        /// have neither a Rust base class nor children.
        /// </summary>
        public List<UserMember> RustTraitMembers = new List<UserMember>();
        List<UType> m_ScriptUsedTypes = new List<UType>();
        List<UType> m_ScriptUsedTypes1 = new List<UType>();
        List<UType> m_ImportTypes = new List<UType>();
        Dictionary<string, UserField> m_Handlers = new Dictionary<string, UserField>();
        Dictionary<string, UserMethod> m_ServiceMethods = new Dictionary<string, UserMethod>();
        public UserType(StructNode own)
            : base(own)
        { }
        public string Name { get; set; }
        /// <summary>
        /// Matches either the exact name or a dotted suffix. For a type named "A.B.Color", "Color"
        /// matches, but for "A.MyColor" it does not, because the name must end with "." + nam. A
        /// null nam matches only a null name.
        /// </summary>
        public bool CheckName(string nam)
        {
            if (nam == (this as IType).Name)
                return true;
            if (nam != null && (this as IType).Name.EndsWith(nam) && (this as IType).Name.EndsWith("." + nam))
                return true;
            return false;
        }
        public object Tag { get; set; }
        /// <summary>
        /// Null for types declared directly in a namespace or with no parent; otherwise the type
        /// that owns the parent node, which is the enclosing type of a nested type.
        /// </summary>
        public UserType ParentType
        {
            get
            {
                if (Parent == null || Parent is Namespace)
                    return null;
                return Parent.OwnerType as UserType;
            }
        }
        public TypeKind Typ { get; set; }
        public ValType ArrayItemType { get; set; }
        public List<GenericParameter> GenParams
        {
            get
            {
                return m_GenParams;
            }
        }
        public List<ValType> Basetypes
        {
            get
            {
                return m_Basetypes;
            }
        }
        public List<IMember> Members
        {
            get
            {
                return m_Members;
            }
        }
        public bool IsResource { get; set; }
        public bool IsProgramMain { get; set; }
        public bool IsPartial
        {
            get
            {
                return (Modifs & MemberModifier.Partial) != 0;
            }
        }
        public bool IsPublic
        {
            get
            {
                return (Modifs & MemberModifier.Public) != 0;
            }
        }
        /// <summary>
        /// True when the type itself carries the Unittest modifier or any member method is a unit
        /// test; DoBeforeBeforeSecondStep also copies the flag up from member methods.
        /// </summary>
        public bool IsUnitTest
        {
            get
            {
                if ((Modifs & MemberModifier.Unittest) != 0)
                    return true;

                foreach (IMember mem in Members)
                {
                    if (mem is UMemberMethod && (mem as UMemberMethod).IsUnitTest)
                        return true;
                }
                return false;
            }
        }
        public bool IsSystem { get { return false; } }
        /// <summary>
        /// The getter returns the first recorded location, or null when none is recorded yet.
        /// </summary>
        public override MFilePos Loc
        {
            get
            {
                if (Locs.Count > 0)
                    return Locs[0];

                return null;
            }
            // A null value is ignored and every other value is appended. When a different first
            // location already exists, the new file's using directives are merged into the first
            // file, so a type merged from several files sees all of their imports.
            set
            {
                if (value == null)
                    return;
                if (Locs.Count > 0 && value != Locs[0])
                    Locs[0].File.MergeUsings(value.File);
                Locs.Add(value);
            }
        }
        public List<DocumentationComment> DocComments
        {
            get { return m_DocComments; }
        }
        public string SummaryComment
        {
            // Returns the text of the first Summary comment. If that text is the standard header
            // of a generated strongly-typed resource class, null is returned and later summaries
            // are not examined.
            get
            {
                if (DocComments != null)
                {
                    foreach (DocumentationComment com in DocComments)
                    {
                        if (com.Typ == DocumentationCommentType.Summary)
                        {
                            if (com.Text.StartsWith("A strongly-typed resource class"))
                                return null;
                            return com.Text;
                        }
                    }
                }
                return null;
            }
        }
        public bool MarkComment
        {
            get
            {
                if (DocComments != null)
                {
                    foreach (DocumentationComment com in DocComments)
                    {
                        if (com.Typ == DocumentationCommentType.Mark)
                            return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Builds a new list on each call, holding only the members that are also StructNode
        /// instances, so callers may change it freely.
        /// </summary>
        public override List<StructNode> GetChildren()
        {
            List<StructNode> lst = new List<StructNode>();
            foreach (IMember mem in Members)
            {
                if (mem is StructNode)
                    lst.Add(mem as StructNode);
            }
            return lst;
        }       
        public bool HasStaticConstructor
        {
            get
            {
                foreach (IMember memb in Members)
                {
                    if (memb is UserMethod && memb.IsStatic && (memb as UserMethod).IsConstructor)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Folds another declaration of the same type into this one and returns false, with nothing
        /// changed, when the name or the type kind differs. Members are moved over and re-parented
        /// to this type. Locations go through the Loc setter so usings get merged, and modifiers
        /// and doc comments are combined.
        /// </summary>
        public bool MergeWith(PType other)
        {
            UserType otherType = other as UserType;
            if ((this as IType).Name != otherType.Name || (this as IType).Typ != otherType.Typ)
                return false;
            foreach (IMember memb in otherType.Members)
            {
                Members.Add(memb);
                (memb as StructNode).Parent = this;
            }
            foreach (ValType b in otherType.Basetypes)
            {
                // Skips a base that is this type itself, and drops duplicates by string form. Two
                // partial halves that both list IDisposable therefore leave one entry.
                if (b.Real != this && !Basetypes.Exists(x => x.ToString() == b.ToString())) Basetypes.Add(b);
            }
            foreach (MFilePos loc in otherType.Locs)
            {
                Loc = loc;
            }
            Modifs |= otherType.Modifs;
            // The XOR runs only after the bit is confirmed set, so it always clears Partial: the
            // merged type is no longer treated as partial.
            if ((Modifs & MemberModifier.Partial) == MemberModifier.Partial)
                Modifs ^= MemberModifier.Partial;
            if ((other as UserType).DocComments != null)
                m_DocComments.AddRange((other as UserType).DocComments);
            return true;
        }
        public GenericParameter FindGenParam(string name)
        {
            foreach (GenericParameter gen in m_GenParams)
            {
                if (gen.Name == name)
                    return gen;
            }
            return null;
        }
        public IVariable FindVar(string name)
        {
            // The type's own scope is searched first; RustStaticType is tried only when that
            // lookup finds nothing.
            IVariable res = TypeHelper.FindVar(this, name);
            if (res != null)
                return res;
            if (RustStaticType == null)
                return null;
            return TypeHelper.FindVar(RustStaticType, name);
        }
        /// <summary>
        /// Dispatches on the argument: an NOpers value looks up an operator overload, a ValType
        /// looks up a conversion overload, and any other object yields null.
        /// </summary>
        public IMemberMethod FindOverlayMethod(object o)
        {
            if (o is NOpers)
                return _findOverlayMethod((NOpers)o);
            else if (o is ValType)
                return _findOverlayMethod(o as ValType);
            return null;
        }
        /// <summary>
        /// NOpers.Undefined never matches. The first member method with exactly this operator wins,
        /// except under Python when the operator has a Python overlay name, where null is returned
        /// instead of the method.
        /// </summary>
        UserMethod _findOverlayMethod(NOpers op)
        {
            if (op == NOpers.Undefined)
                return null;
            foreach (IMember memb in Members)
            {
                UserMethod meth;
                if (memb is UserMethod)
                {
                    meth = memb as UserMethod;
                    if (meth.OverlayOperator == op)
                    {
                        if (Lang == TargetLang.Python && ExpressionOper._getPythonOverlayName(op) != null)
                            return null;
                        return meth;
                    }
                }
            }
            // A comparison operator falls back to its paired overlay (Gt with
            // Ge, Lt with Le) when no exact overload exists.
            foreach (IMember memb in Members)
            {
                UserMethod meth;
                if (memb is UserMethod)
                {
                    meth = memb as UserMethod;
                    if (op == NOpers.Ge && meth.OverlayOperator == NOpers.Gt)
                        return meth;
                    else if (op == NOpers.Gt && meth.OverlayOperator == NOpers.Ge)
                        return meth;
                    else if (op == NOpers.Le && meth.OverlayOperator == NOpers.Lt)
                        return meth;
                    else if (op == NOpers.Lt && meth.OverlayOperator == NOpers.Le)
                        return meth;
                }
            }
            return null;
        }
        /// <summary>
        /// An exact type match is preferred. Failing that, a numeric request accepts any numeric
        /// conversion: asking for double returns a member that converts to int when that is the
        /// only numeric one.
        /// </summary>
        UserMethod _findOverlayMethod(ValType ty)
        {
            foreach (IMember memb in Members)
            {
                UserMethod meth;
                if (memb is UserMethod)
                {
                    meth = memb as UserMethod;
                    if (meth.OverlayOperatorType != null && ValType.IsEquals(meth.OverlayOperatorType, ty, false))
                        return meth;
                }
            }
            if (ty.IsNumeric || ty.IsRealNumeric)
            {
                foreach (IMember memb in Members)
                {
                    UserMethod meth;
                    if (memb is UserMethod)
                    {
                        meth = memb as UserMethod;
                        if (meth.OverlayOperatorType != null)
                        {
                            if ((meth.OverlayOperatorType.IsNumeric || meth.OverlayOperatorType.IsRealNumeric))
                                return meth;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// True if the type declares a ToString method. Otherwise only the first base is followed,
        /// recursively, and only when it is a user type; further bases and system bases are not
        /// consulted.
        /// </summary>
        public bool SupportToString
        {
            get
            {
                foreach (IMember memb in Members)
                {
                    if (memb is UserMethod && (memb as UserMethod).IsToString) return true;
                }
                if (Basetypes.Count > 0 && Basetypes[0].Real is UserType)
                    return (Basetypes[0].Real as UserType).SupportToString;

                return false;
            }
        }
        public override string ToString()
        {
            return _toString(0);
        }
        /// <summary>
        /// Renders text such as "Class Foo&lt;T&gt; : Bar, IBaz". Base types are printed only while
        /// lev is below 5. Once the builder passes 100 characters, each further generic parameter
        /// or base appends "... (overflow)" instead of its name.
        /// </summary>
        internal string _toString(int lev)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} {1}", (this as IType).Typ, (this as IType).Name);
            {
                if (this.GenParams.Count > 0)
                {
                    sb.Append("<");
                    foreach (GenericParameter par in this.GenParams)
                    {
                        // The separator test compares references with the first element, so a
                        // repeated reference to that same object would also get no comma.
                        if (par != this.GenParams[0])
                            sb.Append(", ");
                        if (sb.Length > 100)
                            sb.Append("... (overflow)");
                        else
                            sb.Append(par);
                    }
                    sb.Append(">");
                }
                if (Basetypes.Count > 0 && lev < 5)
                {
                    sb.Append(" : ");
                    foreach (ValType bas in Basetypes)
                    {
                        if (bas != Basetypes[0])
                            sb.Append(", ");
                        if (sb.Length > 100)
                            sb.Append("... (overflow)");
                        else
                            sb.Append(bas);
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// First pass. It applies target attributes, strips members that generated resource classes
        /// must not emit, copies the unit-test flag up, links every base type, reports unresolved
        /// or self-referencing bases, and records Rust parent–child links.
        /// </summary>
        public void DoBeforeBeforeSecondStep()
        {
            if (TargetLangAttrs != null)
            {
                // Attributes are applied in order, so a later one overrides an earlier SpecTyp.
                // The "bit_enum" test is a case-sensitive prefix match; the other two are
                // case-insensitive exact matches.
                foreach (string tatr in TargetLangAttrs)
                {
                    if (tatr.StartsWith("bit_enum"))
                        SpecTyp = RustSpecType.BitEnum;
                    else if (string.Compare(tatr, "REFCELL", true) == 0 || string.Compare(tatr, "REF_CELL", true) == 0)
                        SpecTyp = RustSpecType.RefCell;
                    else if (string.Compare(tatr, "OBJECT_CLASS", true) == 0)
                        SpecTyp = RustSpecType.Object;
                }
            }
            if (IsResource)
            {
                // For resource types it removes fields, constructors and the ResourceManager and
                // Culture properties. It walks backwards so that RemoveAt does not shift members
                // still to be visited.
                for (int i = Members.Count - 1; i >= 0; i--)
                {
                    if (Members[i] is UserField)
                        Members.RemoveAt(i);
                    else if (Members[i] is UserMethod && (Members[i] as UserMethod).IsConstructor)
                        Members.RemoveAt(i);
                    else if (Members[i] is UserProperty)
                    {
                        UserProperty prop = Members[i] as UserProperty;
                        if (prop.Name == "ResourceManager" || prop.Name == "Culture")
                        {
                            Members.RemoveAt(i);
                            // The property's accessor methods may also be listed as members;
                            // removing them can shrink the list below i, so i is clamped to Count.
                            if (prop.GetMethod != null && Members.Contains(prop.GetMethod))
                                Members.Remove(prop.GetMethod);
                            if (prop.SetMethod != null && Members.Contains(prop.SetMethod))
                                Members.Remove(prop.SetMethod);

                            if (i > Members.Count)
                                i = Members.Count;
                        }
                    }
                }
            }

            // A single unit-test method is enough to mark the whole type with Unittest.
            foreach (IMember memb in Members)
            {
                if (memb is UserMethod && ((memb as UserMethod).Modifs & MemberModifier.Unittest) == MemberModifier.Unittest)
                {
                    Modifs |= MemberModifier.Unittest;
                    break;
                }
            }
            // Each base is linked against this type's scope before it is checked. Removing a
            // self-referencing base is followed by i-- so the element that shifted into slot i is
            // still visited.
            for (int i = 0; i < Basetypes.Count; i++)
            {
                ValType b = Basetypes[i];
                b.Link(this);
                if (b.Real == null)
                {
                    AddError(string.Format("Can't find type '{0}'", b.BaseName));
                }
                else
                {
                    if (b.Real == this) //UniColor = UniColor
                    {
                        AddError(string.Format("Base type {0} equals with current type {1}!!!", b.BaseName, this.ToString()));
                        Basetypes.RemoveAt(i);
                        i--;
                        continue;
                    }
                    // Ignorable system bases are skipped. Any other system base that has no name
                    // in the current target is reported as unsupported.
                    if (b.Real is SType)
                    {
                        SType bty = b.Real as SType;
                        if (bty.IsIgnorable(Lang))
                            continue;
                        // Python and JavaScript skip support checks for system interfaces,
                        // since those targets do not emit interface bases.
                        if ((Lang == TargetLang.Python || Lang == TargetLang.JS) && (bty as IType).Typ == TypeKind.Interface)
                            continue;
                        if (bty.GetTargetName(Lang, true) == null)
                            AddError(string.Format("System type '{0}' not supported in {1}", (bty as IType).Name, Lang));
                    }
                    else if (b.Real is UserType && Lang == TargetLang.Rust)
                    {
                        UserType ut = (UserType)b.Real;
                        if (ut != null && ut.Typ == TypeKind.Class && !ut.RustChildClasses.Contains(this))
                            ut.RustChildClasses.Add(this);
                    }
                    // Applies when a later base is a single-argument generic interface over this
                    // type and the first base is a class. For IComparable or IEnumerable, it looks
                    // for a same-named generic interface among the class base's own bases. With
                    // Foo : Bar, IComparable<Foo> and Bar : IComparable<Bar>, the IComparable<Foo>
                    // entry gets Bar's IComparable<Bar> as PriorityInterface.
                    if (b != Basetypes[0] && b.Real.Typ == TypeKind.Interface && b.GenArgs.Count == 1
                        && b.GenArgs[0].ValTyp != null && b.GenArgs[0].ValTyp.Real == this
                        && Basetypes[0].Real != null && Basetypes[0].Real.Typ != TypeKind.Interface)
                    { //иногда бывает что в интерфейсах IComparable<T> сначала указан IComparable, а не IComparable<T>
                        if (b.Real.Name == "IComparable" || b.Real.Name == "IEnumerable")
                        {
                            foreach (ValType sbas in Basetypes[0].Real.Basetypes)
                            {
                                if (sbas.Real == null)
                                    sbas.Link(this);
                                if (sbas.Real != null && sbas.Real.Name == b.Real.Name && sbas.GenArgs.Count == 1)
                                {
                                    b.PriorityInterface = sbas;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Links the constraint types of every generic parameter, then runs the same pass on each
        /// member. Every member must be a UserMember here, since the cast is used without a check.
        /// Rust targets get an extra step afterwards.
        /// </summary>
        public void DoBeforeSecondStep()
        {
            foreach (GenericParameter par in this.GenParams)
            {
                foreach (ValType wh in par.Wheres)
                {
                    wh.Link(this);
                }
            }
            foreach (IMember memb in Members)
            {
                (memb as UserMember).DoBeforeSecondStep();
            }
            if (Lang == TargetLang.Rust)
            {
                _doBeforeSecondStepRust();
            }
        }
        /// <summary>
        /// Resource types are skipped entirely. The Rust companion type goes through this pass
        /// before this type's own members.
        /// </summary>
        public void DoSecondStep()
        {
            if (IsResource)
                return;
            
            if (RustStaticType != null)
                RustStaticType.DoSecondStep();

            if (ArrayItemType != null)
                ArrayItemType.Link(this);

            if ((this as IType).Typ == TypeKind.Struct)
                AddWarning(string.Format("It's better convert struct {0} to class.", Name));
            for (int i = 0; i < Members.Count; i++)
            {
                (Members[i] as UserMember).DoSecondStep();
            }
            // In Java, a type with any nested subtype gets a public static _globalInstance field
            // of its own type, with its generic arguments cleared.
            if (Lang == TargetLang.Java)
            {
                foreach (IMember memb in Members)
                {
                    if (memb is UserSubtype)
                    {
                        GlobalInst = new UserField(this) { Name = "_globalInstance", Modifs = MemberModifier.Public | MemberModifier.Static, ValTyp = new ValType(this) };
                        GlobalInst.ValTyp.GenArgs.Clear();
                        break;
                    }
                }
            }

            if (IsSystem)
                return;

            
            // A static constructor whose body can throw gets a warning naming the first exception
            // type found.
            for (int i = 0; i < Members.Count; i++)
            {
                UserMethod meth = Members[i] as UserMethod;                
                if (meth != null && meth.IsStatic && meth.IsConstructor)
                {
                    List<IType> ex = new List<IType>();
                    if (meth.Body != null)
                        meth.Body.GetExceptions(ex, new List<IMemberMethod>());
                    if (ex.Count > 0)
                    {
                        meth.AddWarning(string.Format("Static constructor has uncatched exceptions ({0})", ex[0]));
                    }
                }
            }
            // Outside C#, enum items without an explicit value are numbered from the previous one.
            // The constants are typed with Basetypes[0], so an enum here must have a base type in
            // slot 0. For A, B = 5, C, D the result is A = 0, B = 5, C = 6, D = 7.
            if ((this as UType).Typ == TypeKind.Enum && Lang != TargetLang.CSharp)
            {
                UserField last = null;
                for (int i = 0; i < Members.Count; i++)
                {
                    UserField fld = Members[i] as UserField;
                    if (fld != null)
                    {
                        if (fld.Default != null)
                            last = fld;
                        else
                        {
                            if (last == null)
                                fld.Default = new ExpressionConstant("0", null) { ValTyp = new ValType(Basetypes[0]) };
                            else
                            {
                                string str0 = null;
                                if (last.Default is ExpressionConstant)
                                    str0 = (last.Default as ExpressionConstant).Val;
                                int val1;
                                // If the previous value is not an integer literal, for example B =
                                // X, then C becomes the expression X + 1 built on a clone of X's
                                // value.
                                if (int.TryParse(str0 ?? "", out val1))
                                    fld.Default = new ExpressionConstant((val1 + 1).ToString(), null) { ValTyp = new ValType(Basetypes[0]) };
                                else
                                {
                                    fld.Default = new ExpressionOper() { Typ = NOpers.Plus, ValTyp = new ValType(Basetypes[0]) };
                                    (fld.Default as ExpressionOper)[0] = last.Default.CloneValue() as Expression;
                                    (fld.Default as ExpressionOper)[1] = new ExpressionConstant("1", null) { ValTyp = new ValType(Basetypes[0]) };
                                }
                            }
                            last = fld;
                        }
                    }
                }                        
            }
            // These targets need an explicit instance constructor; one is inserted first, calling
            // the base constructor, when instance fields exist (PHP: in every class, since a
            // derived constructor calls parent::__construct()).
            if (Lang == TargetLang.Python || Lang == TargetLang.JS || Lang == TargetLang.PHP)
            {
                bool hasCtor = false;
                bool hasFields = false;
                foreach (IMember memb in Members)
                {
                    if (memb is UserField && !memb.IsStatic && !(memb as UserField).IsEnumItem)
                        hasFields = true;

                    if (memb is UserMethod && !memb.IsStatic && (memb as UserMethod).IsConstructor)
                        hasCtor = true;
                }
                if (!hasCtor)
                {
                    UserMethod meth;
                    // In PHP every class gets a constructor even without fields; other kinds and
                    // targets get one only when instance fields exist.
                    if (hasFields || (Lang == TargetLang.PHP && Typ == TypeKind.Class))
                    {
                        meth = new UserMethod(this) { Name = ".ctor" };
                        Members.Insert(0, meth);
                        meth._insertCallBaseConstr();
                    }
                }
            }
            if (Lang == TargetLang.Java || Lang == TargetLang.PHP || Lang == TargetLang.JS)
            {
                // In Java, nested enum subtypes are moved to the end of the member list, keeping
                // their relative order.
                if (Lang == TargetLang.Java)
                {
                    List<IMember> subs = new List<IMember>();
                    for (int i = 0; i < Members.Count; i++)
                    {
                        if (Members[i] is UserSubtype && (Members[i] as UserSubtype).Typ.Typ == TypeKind.Enum)
                        {
                            subs.Add(Members[i]);
                            Members.RemoveAt(i);
                            i--;
                        }
                    }
                    Members.AddRange(subs);
                }
                // In Java, PHP and JS each enum gains an IComparable<Self> base, linked at once.
                // The two map names are set only when RootType is non-null.
                if (Typ == TypeKind.Enum)
                {
                    if (RootType != null)
                    {
                        EnumMapName = "mapIntToEnum";
                        EnumMapName2 = "mapStringToEnum";
                    }
                    ValType base1 = new ValType("IComparable", null);
                    base1.GenArgs.Clear();
                    base1.GenArgs.Add(new GenericArgument(this) { ValTyp = new ValType(this) });
                    base1.Link(this);
                    Basetypes.Add(base1);
                }
            }
        }
        public string TargetName
        {
            get { return m_TargetName; }
            set { m_TargetName = value; }
        }

        public void ParseThrows()
        {
            // Only members that are UserMember take part; other IMember kinds are passed over.
            foreach (IMember memb in Members)
            {
                if (memb is UserMember)
                    (memb as UserMember).ParseThrows();
            }
        }
        public void DoAfterSecondStep()
        {
            // Only Rust and JavaScript continue past this point; Rust runs its own pass
            // before the nested-type handling below.
            if (Lang != TargetLang.JS)
            {
                if (Lang != TargetLang.Rust)
                    return;
                // In Rust each member method runs its own after-pass first; after that, the
                // hierarchy-wide mutability propagation runs.
                foreach (IMember memb in Members)
                {
                    if (memb is UserMethod)
                    {
                        (memb as UserMethod).DoAfterSecondStep();
                    }
                }
                _recalcRustChildren();
                if (RustStaticType != null)
                    RustStaticType.DoAfterSecondStep();

                // A class with neither a Rust base class nor child classes keeps no trait: the
                // trait name and trait members are dropped.
                if (RustTraitName != null && RustBaseType == null && RustChildClasses.Count == 0)
                {
                    RustTraitName = null;
                    RustTraitMembers.Clear();
                }
            }
            // Walks backwards because nested types are removed from Members as they are found.
            // Each nested type runs this pass itself first. It is then attached to the nearest
            // enclosing Namespace and renamed with the outer prefix, so Outer with nested Inner
            // becomes OuterInner.
            for (int i = Members.Count - 1; i >= 0; i--)
            {
                UserSubtype sub = Members[i] as UserSubtype;
                if (sub != null)
                {
                    UserType stype = sub.Typ;
                    stype.DoAfterSecondStep();
                    // Nested types move to the nearest enclosing namespace.
                    {
                        Members.RemoveAt(i);
                        for (IStructNode nparent = Parent; nparent != null; nparent = nparent.Parent)
                        {
                            if (nparent is Namespace)
                            {
                                stype.Parent = nparent;
                                (nparent as Namespace).Types.Add(stype);
                                break;
                            }
                        }
                        stype.Name = string.Format("{0}{1}", Name, stype.Name);
                        // Members of other user types that the moved type uses, in its methods or
                        // field initializers, lose Private and Internal and become Public, since
                        // the moved type is no longer nested in the type that owns them.
                        Dictionary<IType, List<IMember>> typ2memb = new Dictionary<IType, List<IMember>>();
                        foreach (IMember submemb in stype.Members)
                        {
                            if (submemb is UserMethod)
                                (submemb as UserMethod).GetTypesAndMembers(typ2memb);
                            else if (submemb is UserField && (submemb as UserField).Default != null)
                                (submemb as UserField).Default.GetTypesAndMembers(typ2memb);
                        }
                        foreach (var kv in typ2memb)
                        {
                            if (kv.Key is UserType)
                            {
                                foreach (IMember memb in kv.Value)
                                {
                                    if (memb is UserMember)
                                    {
                                        UserMember memb2 = memb as UserMember;
                                        if (memb2.OwnerType != stype)
                                        {
                                            if ((memb2.Modifs & MemberModifier.Private) != 0)
                                                memb2.Modifs &= ~MemberModifier.Private;
                                            if ((memb2.Modifs & MemberModifier.Internal) != 0)
                                                memb2.Modifs &= ~MemberModifier.Internal;
                                            memb2.Modifs |= MemberModifier.Public;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (Lang == TargetLang.JS)
            {
                UserMethod com = null;
                foreach (IMember memb in Members)
                {
                    // JS output permits one instance constructor; each extra one is reported as
                    // an error.
                    if (memb is UserMethod && (memb as UserMethod).IsConstructor && !memb.IsStatic)
                    {
                        if (com == null) com = memb as UserMethod;
                        else (memb as UserMethod).AddError(string.Format("Class {0} must has only one constructor", (OwnerType as IType).Name));
                    }
                }
            }
        }
        /// <summary>
        /// Looks only at the first base, and only when it is a user-defined class; interfaces,
        /// system types and a missing base give null.
        /// </summary>
        public UserType RustBaseType
        {
            get
            {
                if (m_Basetypes.Count == 0)
                    return null;
                if (m_Basetypes[0].Real is UserType && (m_Basetypes[0].Real as UserType).Typ == TypeKind.Class)
                    return m_Basetypes[0].Real as UserType;
                return null;
            }
        }
        /// <summary>
        /// Follows RustBaseType to the top: for C : B : A it returns A, and for a type with no
        /// class base it returns the type itself.
        /// </summary>
        public UserType RustRootType
        {
            get
            {
                UserType bt = RustBaseType;
                while (bt != null)
                {
                    if (bt.RustBaseType == null)
                        return bt;
                    bt = bt.RustBaseType;
                }
                return this;
            }
        }
        public RustSpecType SpecTyp { get; set; }
        
        /// <summary>
        /// First makes RustChildClasses transitive. Only the original j direct children are
        /// recursed into, and each grandchild list they gathered is appended once. Then, along
        /// every method's override chain, one member that modifies the instance marks the whole
        /// chain as modifying, so overriding signatures agree.
        /// </summary>
        void _recalcRustChildren(int lev = 0)
        {
            if (lev > 100)
                return;
            for (int j = RustChildClasses.Count, k = 0; k < j; k++)
            {
                RustChildClasses[k]._recalcRustChildren();
                foreach (UserType rchd2 in RustChildClasses[k].RustChildClasses)
                {
                    if (!RustChildClasses.Contains(rchd2))
                        RustChildClasses.Add(rchd2);
                }
            }
            foreach (IMember memb in Members)
            {
                if (memb is UserMethod)
                {
                    UserMethod umemb = memb as UserMethod;
                    bool hasIns = false;
                    for (UserMethod umemb2 = umemb; umemb2 != null; umemb2 = umemb2.Overrided as UserMethod)
                    {
                        if (umemb2.ModifyInstance == ModifyMode.Modif)
                            hasIns = true;
                    }
                    if (hasIns)
                    {
                        for (UserMethod umemb2 = umemb; umemb2 != null; umemb2 = umemb2.Overrided as UserMethod)
                        {
                            umemb2.ModifyInstance = ModifyMode.Modif;
                        }
                    }
                    for (int i = 0; i < umemb.ParamsCount; i++)
                    {
                        MethodParameter par = umemb.Params[i];
                        // For each non-primitive, non-string reference parameter, one BoxMut at
                        // that position anywhere in the override chain upgrades every Box at the
                        // same position to BoxMut.
                        if (par.ValTyp != null && !par.ValTyp.IsPrimitive && !par.ValTyp.IsStdString && par.ValTyp.IsRustRef)
                        {
                            hasIns = false;
                            for (UserMethod umemb2 = umemb; umemb2 != null; umemb2 = umemb2.Overrided as UserMethod)
                            {
                                if (i < umemb2.ParamsCount && umemb2.Params[i].ValTyp.RustTyp == RustRefType.BoxMut)
                                    hasIns = true;
                            }
                            if (hasIns)
                            {
                                for (UserMethod umemb2 = umemb; umemb2 != null; umemb2 = umemb2.Overrided as UserMethod)
                                {
                                    if (i < umemb2.ParamsCount && umemb2.Params[i].ValTyp.RustTyp == RustRefType.Box)
                                        umemb2.Params[i].ValTyp.RustTyp = RustRefType.BoxMut;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Counts steps up the RustBaseType chain. For C : B : A, C.RustParentCoef(A) is 2 and
        /// C.RustParentCoef(C) is 0; a type not on the chain gives -1.
        /// </summary>
        public int RustParentCoef(UserType par)
        {
            int coef = -1;
            for (UserType utpe = this; utpe != null; utpe = utpe.RustBaseType)
            {
                coef++;
                if (utpe == par)
                    return coef;
            }
            return -1;
        }
    }
}
