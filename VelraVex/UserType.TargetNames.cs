/*
 * Prepares user types for code generation in two passes: a Rust-only pass that reshapes the type,
 * and a naming pass for the target language in Lang. The Rust pass wraps qualifying instance
 * fields in generated properties with get, get_mut and set methods. It also picks the trait
 * members, adds a default constructor, registers each type with its base, and moves static fields
 * and methods into a separate holder type. The naming pass gives the type and each member a
 * target-language name, recursing into base types, nested types, the holder and other nameable
 * members, and reports naming and signature clashes. The holder is only named if it exists, so the
 * Rust pass must run before SetTargetNames.
 */
using System;
using System.Collections.Generic;

namespace VelraVex
{
	/// <summary>
    /// Common class for C#-classes, structures, interfaces, enums and delegates (only for VelraVex)
    /// </summary>
    public partial class UserType: StructNode, PType, UType
    {
        /// <summary>
        /// Branches on the kind of type. Resources become a static global, and structs and
        /// interfaces are left unchanged. Every other type has its target attributes read, its
        /// fields wrapped in accessors where needed, and its members sorted into trait members and
        /// static members. A static holder type is built when static members exist.
        /// </summary>
        void _doBeforeSecondStepRust()
        {
            // A resource type becomes a single static global named from its name (target names
            // are not set yet), so no accessors, trait or static holder type are built for it.
            if (IsResource)
            {
                // For example, a resource named "Strings" gets the global name "GS_STRINGS", the
                // same pattern used later for the static holder of ordinary classes.
                RustGlobalName = "GS_" + Name.ToUpper();
                Modifs |= MemberModifier.Static;
                return;
            }
            else if (Typ == TypeKind.Struct || Typ == TypeKind.Interface)
            {
                // Structs and interfaces get no generated accessors, trait name, default
                // constructor or static holder from this pass.
                return;
            }
            else
            {
                if (TargetLangAttrs != null)
                { 
                    // Each attribute string may set SpecTyp, so when several match, the last
                    // recognised one wins. "bit_enum" is a case-sensitive prefix match, while the
                    // RefCell and Object spellings are whole-string matches that ignore case.
                    foreach (string s in TargetLangAttrs)
                    {
                        if (s.StartsWith("bit_enum"))
                        {
                            SpecTyp = RustSpecType.BitEnum;
                            // The first non-static field named "Value" supplies the underlying
                            // type of the bit enum, which is appended to m_Basetypes.
                            foreach (IMember m in Members)
                            {
                                UserField f = m as UserField;
                                if (f != null && !f.IsStatic && f.Name == "Value")
                                {
                                    m_Basetypes.Add(f.ValTyp);
                                    break;
                                }
                            }

                            // Reports an error when m_Basetypes is still empty after the search.
                            if (m_Basetypes.Count == 0)
                            {
                                AddError(String.Format("Class {0} has not field 'Value'", Name));
                            }
                    	}
                        else if (string.Compare(s, "REFCELL", true) == 0 || string.Compare(s, "REF_CELL", true) == 0)
                        { 
                            SpecTyp = RustSpecType.RefCell;
                        }
                        else if (string.Compare(s, "OBJECT_CLASS", true) == 0)
                        {
                            SpecTyp = RustSpecType.Object;
                        }
                    }
                }

                {

                    // needCreateProp becomes true if at least one instance field holds a Rust
                    // reference that is neither primitive nor a RefCell; such fields need
                    // accessors even outside a class hierarchy.
                    bool needCreateProp = false;
                    for (int i = 0; i < Members.Count; i++)
                    {
                        UserField field = Members[i] as UserField;
                        if (field != null && !field.IsStatic && field.ValTyp.IsRustRef && !field.ValTyp.IsPrimitive && !field.ValTyp.IsRustRefCell)
                        {
                            needCreateProp = true;
                        }
                    }

                    // Accessors are generated only for non-bit-enum types that have a Rust base
                    // type, have Rust child classes, have such a reference field, or are of the
                    // RefCell kind.
                    if (SpecTyp != RustSpecType.BitEnum && (this.RustBaseType != null || RustChildClasses.Count > 0 || needCreateProp || SpecTyp == RustSpecType.RefCell))
                    {
                        for (int i = 0; i < Members.Count; i++)
                        {
                            UserField field = Members[i] as UserField;
                            if (field != null && !field.IsStatic)
                            {
                                // Inside a hierarchy every instance field is a candidate.
                                // Otherwise only non-primitive reference fields are candidates.
                                if (this.RustBaseType != null || RustChildClasses.Count != 0 || (field.ValTyp.IsRustRef && !field.ValTyp.IsPrimitive))
                                {
                                    // A candidate is wrapped if it is public or internal, or if it
                                    // is a reference field in a type that is not of the RefCell
                                    // kind.
                                    if (((field.Modifs & MemberModifier.Public) == MemberModifier.Public) || ((field.Modifs & MemberModifier.Internal) == MemberModifier.Internal) || (field.ValTyp.IsRustRef && SpecTyp != RustSpecType.RefCell))
                                    {
                                        // The property takes over the field's original name, a
                                        // copy of its type, its modifiers and its location, so
                                        // callers keep using the same name.
                                        UserProperty prop = new UserProperty(this);
                                        prop.Name = field.Name;
                                        prop.ValTyp = new ValType(field.ValTyp);
                                        prop.Modifs = field.Modifs;
                                        prop.Loc = field.Loc;

                                        // The field is renamed so the property can own the plain
                                        // name. For example, field "Parent" becomes "m_Parent",
                                        // with property "Parent" and methods "get_Parent" and
                                        // "set_Parent".
                                        field.Name = "m_" + field.Name;

                                        UserMethod getMethod = new UserMethod(this);
                                        getMethod.Name = "get_" + prop.Name;
                                        getMethod.Modifs = field.Modifs;
                                        getMethod.ValTyp = new ValType(field.ValTyp);
                                        // The getter's return type is a copy of the field type
                                        // marked as a shared reference.
                                        getMethod.ValTyp.RustTyp = RustRefType.Ref;
                                        getMethod.GetSetParent = prop;
                                        UserMethod getMutMethod = null;
            
                                        prop.GetMethod = getMethod;

                                        getMethod.Loc = prop.Loc;

                                        getMethod.DocComments.AddRange(field.DocComments);
                                        getMethod.BodyText = new List<string>();
                                        // The body is kept as raw text lines containing the
                                        // <<FIELD>> marker, with the wrapped field stored in
                                        // BodyTextField next to them. ModifyInstance records that
                                        // the getter does not change the instance.
                                        getMethod.BodyTextField = field;
                                        getMethod.ModifyInstance = ModifyMode.NotModif;

                                        // For a reference field that is not a RefCell, the match
                                        // yields the contained reference when the field is Some.
                                        // Otherwise it yields a reference to a companion field
                                        // whose name ends in "_null".
                                        if (field.ValTyp.IsRustRef && !field.ValTyp.IsRustRefCell)
                                        { 
                                            getMethod.BodyText.Add("    match self.<<FIELD>> {");
                                            getMethod.BodyText.Add("        Some(res) => { res },");
                                            getMethod.BodyText.Add("                _ => { &self.<<FIELD>>_null }");
                                            getMethod.BodyText.Add("    }");
                                        }
                                        else
                                        {
                                            // Primitive fields are returned by value and all
                                            // others by reference.
                                            getMethod.BodyText.Add(field.ValTyp.IsPrimitive ? "    self.<<FIELD>>" : "    &self.<<FIELD>>");

                                            // A mutable getter is added only for non-primitive
                                            // fields that are neither a standard string nor a
                                            // RefCell.
                                            if (!field.ValTyp.IsPrimitive && !field.ValTyp.IsStdString && !field.ValTyp.IsRustRefCell)
                                            { 
                                                getMutMethod = new UserMethod(this);
                                                getMutMethod.Name = "get_mut_" + prop.Name;
                                                getMutMethod.Modifs = field.Modifs;
                                                getMutMethod.ValTyp = new ValType(field.ValTyp);
                                                getMutMethod.ValTyp.RustTyp = RustRefType.RefMut;
                                                getMutMethod.GetSetParent = prop;
            
                                                prop.GetMutMethod = getMutMethod;

                                                getMutMethod.Loc = prop.Loc;

                                                getMutMethod.DocComments.AddRange(field.DocComments);
                                                // RustSelfMut marks that the mutable getter needs
                                                // mutable access to self, and ModifyInstance marks
                                                // it as changing the instance.
                                                getMutMethod.RustSelfMut = true;
                                                getMutMethod.ModifyInstance = ModifyMode.Modif;
                                                getMutMethod.BodyText = new List<string>();
                                                getMutMethod.BodyTextField = field;
                                                getMutMethod.BodyText.Add("    &mut self.<<FIELD>>");
                                            }
                                        }

                                        // The setter takes one parameter named "value" with a copy
                                        // of the field type, and its return type is a shared
                                        // reference to that type.
                                        UserMethod setMethod = new UserMethod(this);
                                        setMethod.Name = "set_" + prop.Name;
                                        setMethod.Modifs = field.Modifs;
                                        setMethod.ValTyp = new ValType(field.ValTyp);
                                        setMethod.ValTyp.RustTyp = RustRefType.Ref;
                                        setMethod.GetSetParent = prop;
            
                                        prop.SetMethod = setMethod;
                                        MethodParameter prm = new MethodParameter();
                                        prm.ValTyp = new ValType(field.ValTyp);
                                        prm.Name = "value";
                                        prm.TargetName = "value";

                                        setMethod.Params.Add(prm);

                                        setMethod.DocComments.AddRange(field.DocComments);
                                        setMethod.ModifyInstance = ModifyMode.Modif;

                                        setMethod.Loc = prop.Loc;

                                        // Reference fields get text bodies. A RefCell field is
                                        // assigned directly and returned by reference. Other
                                        // reference fields are stored wrapped in Some and returned
                                        // through the getter, which BodyTextField2 links to the
                                        // <<FIELD2>> marker.
                                        if (field.ValTyp.IsRustRef)
                                        {
                                            setMethod.BodyText = new List<string>();
                                            setMethod.BodyTextField = field;
                                            setMethod.BodyTextField2 = getMethod;

                                            if (field.ValTyp.IsRustRefCell)
                                            {
                                                setMethod.BodyText.Add("    self.<<FIELD>> = value;");
                                                setMethod.BodyText.Add("    &self.<<FIELD>>");
                                            }
                                            else
                                            {
                                                setMethod.BodyText.Add("    self.<<FIELD>> = Some(value);");
                                                setMethod.BodyText.Add("    self.<<FIELD2>>()");
                                            }
                                        }
                                        else
                                        {
                                            // Non-reference fields get a syntax-tree body that
                                            // assigns the parameter to the field and then returns
                                            // the field.
                                            setMethod.Body = new Block(setMethod, "Body");

                                            ExpressionOper oper = new ExpressionOper();
                                            oper.Typ = NOpers.OperatorEq;
                                            oper[0] = new ExpressionVar() { Real = field, ValTyp = new ValType(field.ValTyp) };
                                            oper[1] = new ExpressionVar() { Real = prm, ValTyp = new ValType(field.ValTyp) };
                                            setMethod.Body.Add(new OperatorExpression(setMethod) { Expr = oper });
                                            setMethod.Body.Add(new OperatorReturn(setMethod) { RetVal = new ExpressionVar() { Real = field, ValTyp = new ValType(field.ValTyp) } });
                                        }

                                        // The new members are inserted directly after the field,
                                        // in the order property, getter, optional mutable getter,
                                        // setter. None of them is a UserField, so the loop steps
                                        // over them without wrapping them again.
                                        Members.Insert(i + 1, prop);
                                        Members.Insert(i + 2, getMethod);

                                        if (getMutMethod != null)
                                        { 
                                            Members.Insert(i + 3, getMutMethod);
                                            Members.Insert(i + 4, setMethod);
                                        }
                                        else
                                        { 
                                            Members.Insert(i + 3, setMethod);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //--------------------------------

                    bool havePublicStatic = false;
                    // havePublicStatic is set by any static field, whatever its visibility.
                    // havePublicMember is set by any instance member, and haveOtherMembers by any
                    // static member that is not a field.
                    bool havePublicMember = false;
                    bool haveOtherMembers = false;
                    bool haveConstructor = false;
                    foreach (IMember m in Members)
                    {
                        if (m.IsStatic && m is UserField)
                        {
                            havePublicStatic = true;
                        }
                        else if (!m.IsStatic)
                        {
                            havePublicMember = true;
                            if (RustTraitName == null)
                            {
                                // The trait name is set once, from the first instance member
                                // found; for example, "Node" gives "INode".
                                RustTraitName = "I" + Name;
                            }
                            if (m is UserMethod)
                            {
                                UserMethod method = m as UserMethod;
                                if (method.IsConstructor == true)
                                {
                                    haveConstructor = true;
                                }

                                // In a bit enum, methods that carry target attributes, and a
                                // parameterless ToString, are flagged as pseudo enum items instead
                                // of becoming trait members.
                                if (SpecTyp == RustSpecType.BitEnum)
                                {
                                    if (method.TargetLangAttrs != null && method.TargetLangAttrs.Count > 0)
                                    {
                                        method.IsPsevdoEnumItem = true;
                                    }
                                    else if (method.Name == "ToString" && method.ParamsCount == 0)
                                    {
                                        method.IsPsevdoEnumItem = true;
                                    }
                                }
                                else
                                {
                                    // Only new, non-constructor methods become trait members;
                                    // overrides belong to the base trait. A parameterless ToString
                                    // is the exception when the type has no Rust base type.
                                    // A method that implements an interface belongs to that
                                    // interface's trait instead.
                                    if (!method.IsConstructor && (method.Modifs & MemberModifier.Override) == 0
                                        && !_rustInterfaces().Exists(it => it.Members.Exists(im => im is UserMethod && (im as UserMethod).Name == method.Name)))
                                    {
                                        RustTraitMembers.Add(method);
                                    }
                                    else if (method.Name == "ToString" && method.ParamsCount == 0 && this.RustBaseType == null)
                                    {
                                        RustTraitMembers.Add(method);
                                    }
                                }
                            }
                        }
                        else
                        {
                            haveOtherMembers = true;
                        }
                    }

                    // A type with no static field and no instance member at all is marked static.
                    if (!havePublicStatic && !havePublicMember)
                    {
                         this.Modifs |= MemberModifier.Static;
                    }

                    // For normal class :    
                    if (SpecTyp == RustSpecType.BitEnum)
                        return;

                    // Bit enums have already returned above. A non-static type without an instance
                    // constructor gets an empty public ".ctor" appended.
                    if (!haveConstructor && ((Modifs & MemberModifier.Static) != MemberModifier.Static))
                    {
                        UserMethod ctor = new UserMethod(this);
                        ctor.Name = ".ctor";
                        ctor.Modifs = MemberModifier.Public;
                        Members.Add(ctor);
                    }

                    //-------------------------------------------
                    if (this.RustBaseType != null)
                    { 
                        // Walks up the whole Rust base chain and adds each type to its base's
                        // RustChildClasses once. For C deriving from B deriving from A, C is
                        // registered under B and B under A.
                        for (UserType ut = this; ut != null; ut = ut.RustBaseType)
                        {
                            if (ut.RustBaseType != null && !ut.RustBaseType.RustChildClasses.Contains(ut))
                            {
                                ut.RustBaseType.RustChildClasses.Add(ut);
                            }
                        }
                    }

                    // Only non-static types outside the RefCell and Object kinds get a null
                    // instance name; for example, type "Node" gets "NODE_NULL".
                    if ((Modifs & MemberModifier.Static) != MemberModifier.Static && SpecTyp != RustSpecType.RefCell && SpecTyp != RustSpecType.Object)
                    {
                        RustClassNullName = String.Format("{0}_NULL", Name.ToUpper());
                    }


                    // A static holder is built only when the type has static fields or other
                    // static members.
                    if(havePublicStatic || haveOtherMembers) { 

                        if (!havePublicMember)
                        {
                            // If there are no instance members, the type itself is flagged
                            // RustIgnore and only its holder carries content.
                            RustIgnore = true;
                        }


                        // For static class :
                        RustStaticType = new UserType(Parent as StructNode);
                        RustStaticType.Loc = this.Loc;
                        RustStaticType.Modifs = Modifs;

                        // For a type "Config", the holder is "ConfigStatic" with global name
                        // "GS_CONFIG".
                        RustStaticType.Name = Name + "Static";
                        RustStaticType.RustGlobalName = String.Format("GS_{0}", Name.ToUpper());
                        bool isGenerated = false;

                        // Static fields and static methods move into the holder and get it as
                        // their parent, while other static members stay. The RemoveAt followed by
                        // i-- keeps the index on the member that slid into the freed slot.
                        for (int i = 0; i < Members.Count; i++)
                        { 
                           IMember m = Members[i];
                           if (m.IsStatic) 
                           {
                                if (m is UserMethod)
                                {
                                    UserMethod method = m as UserMethod;
                                    if (method.IsConstructor == true)
                                    {
                                        // A static constructor counts as an initializer, so no
                                        // empty "new" is added for the holder later.
                                        isGenerated = true;
                                    }
                                    else if (method.ContainsTargetLangAttrs("staticinit"))
                                    {
                                        isGenerated = true;
                                        // A method with the "staticinit" attribute loses its
                                        // static modifier and moves into the holder. The holder's
                                        // "new" constructor gets a body that calls it.
                                        method.Modifs &= ~MemberModifier.Static;

                                        UserMethod needInit = new UserMethod(RustStaticType);
                                        needInit.Name = ".ctor";
                                        needInit.TargetName = "new";
                                        RustStaticType.Members.Add(needInit);

                                        needInit.Body = new Block(needInit, "Body");

                                        ExpressionMethod meinit = new ExpressionMethod();
                                        meinit.Real = m as IMemberMethod;
                                        meinit.Name = (m as UserMethod).Name;
                                        needInit.Body.Add(new OperatorExpression(needInit) { Expr = meinit });
                                    }
                                }
                                else if (!(m is UserField))
                                {
                                   continue;
                                }

                                RustStaticType.Members.Add(m);
                                (m as UserMember).Parent = RustStaticType;
                                Members.RemoveAt(i);
                                i--;
                           }
                        }


                        // With no initializer the holder type still gets an empty "new"
                        // constructor, which sets the static fields to their initial values.
                        if (!isGenerated)
                        {
                            UserMethod needInit = new UserMethod(RustStaticType);
                            needInit.Name = ".ctor";
                            needInit.TargetName = "new";
                            RustStaticType.Members.Add(needInit);
                        }
                    }
                }
            }

             
        }

        /// <summary>
        /// Gives the type and its members names valid in Lang and reports clashes. The guard flag
        /// is set before any recursion, so cycles through base types, nested types or the holder
        /// stop at the second visit.
        /// </summary>
        public void SetTargetNames()
        {
            if (m_JavaNamesCalled)
            {
                return;
            }
            m_JavaNamesCalled = true;

            // The holder, if any, is named first.
            if (RustStaticType is UserType)
            {
                RustStaticType.SetTargetNames();
            }

            //-----------------------------------

            foreach (ValType bt in Basetypes)
            {
                // Base types that are user types are named before this type.
                if (bt.Real is UserType)
                {
                    (bt.Real as UserType).SetTargetNames();
                }
            }

            // The type's own name is first corrected for the target language.
            m_TargetName = Global.LangSupport.CorrectType(Name, Lang);
            
            // For C# and Python, resource types take the target names of all enclosing
            // namespaces as a prefix, innermost first. The first letter is capitalised after each
            // step.
            if (IsResource || Name == "ResourceHelper")
            { 
                if (Lang == TargetLang.CSharp || Lang == TargetLang.Python)
                {
                    IStructNode parent = Parent;
                    while (parent != null)
                    {
                        if ((parent is Namespace))
                        {
                            // Each enclosing namespace prefixes its target name and the first
                            // letter is upper-cased. For a resource "Res" inside namespace "core"
                            // inside "app", this gives "coreRes", then "CoreRes", then
                            // "appCoreRes", then "AppCoreRes".
                            m_TargetName = string.Format("{0}{1}", (parent as Namespace).TargetName, m_TargetName);
                            m_TargetName = string.Format("{0}{1}", Char.ToUpper(m_TargetName[0]), m_TargetName.Substring(1));
                        }
                        parent = parent.Parent;
                    }

                }  
            }


            // A name that matches a system class of the target language is reported as an error,
            // but it is kept.
            if (Global.LangSupport.IsTargetClassname(m_TargetName, Lang))
            {
                AddError(String.Format("Classname '{0}' conflicts with system class in {1}, rename it!", m_TargetName, Lang));
            }

            foreach (IMember mem in Members)
            {
                UserMember mm = mem as UserMember;
                if (mm != null)
                {
                    // Members declared with the 'new' modifier get a warning.
                    if ((mm.Modifs & MemberModifier.New) == MemberModifier.New)
                    {
                        mm.AddWarning("Don't use modifier 'new' for " + mm.ToString());
                    }
                    // Nested types are named recursively.
                    if (mm is UserSubtype)
                    {
                        if ((mm as UserSubtype).Typ != null)
                        {
                            (mm as UserSubtype).Typ.SetTargetNames();
                        }
                    }
                    else if (mm is UserField && (mm as UserField).IsEnumItem)
                    {
                        (mm as UserField).TargetName = Global.LangSupport.CorrectEnumitem(mm.Name, Lang);
                        // If correcting an enum item changes its length, the plain upper-cased
                        // name is used instead.
                        if (mm.TargetName.Length != mm.Name.Length)
                        {
                            mm.TargetName = mm.Name.ToUpper();
                        }
                    }
                    else if (mm is UserField && mm.IsStatic && (mm.Modifs & MemberModifier.Public) == MemberModifier.Public
                        && Lang != TargetLang.Rust)
                    {
                        (mm as UserField).TargetName = Global.LangSupport.CorrectEnumitem(mm.Name, Lang);
                    }
                    else
                    {
                        // All remaining fields, methods and properties are named by the field,
                        // method and property correctors.
                        if (mm is UserField) { mm.TargetName = Global.LangSupport.CorrectField(mm.Name, mm); }
                        else if (mm is UserMethod)
                        {
                            mm.TargetName = Global.LangSupport.CorrectMethod(mm.Name, mm);
                            if (Lang == TargetLang.Rust && (mm as UserMethod).IsToString)
                            {
                                // In Rust, ToString methods are given the fixed name "to_nstring".
                                mm.TargetName = "to_nstring";
                            }
                            // Python's unittest runs the methods named test* between setUp and tearDown.
                            if (Lang == TargetLang.Python && (mm.Modifs & MemberModifier.Unittest) != 0)
                                mm.TargetName = "test" + mm.TargetName;
                            else if (Lang == TargetLang.Python && (mm.Modifs & (MemberModifier.UnittestBefore | MemberModifier.UnittestAfter)) != 0)
                                mm.TargetName = (mm.Modifs & MemberModifier.UnittestBefore) != 0 ? "setUp" : "tearDown";
                        }
                        else if (mm is UserProperty) { mm.TargetName = Global.LangSupport.CorrectProperty(mm.Name, mm); }

                        // Python marks visibility with leading underscores. Overriding methods are
                        // skipped so that they keep the name of the method they override.
                        if (mm.TargetName != null  && Lang == TargetLang.Python && !((mm is UserMethod) && (mm as UserMethod).Overrided != null))
                        {
                            if ((mm.Modifs & MemberModifier.Protected) == MemberModifier.Protected
                                || (mm.Modifs & MemberModifier.Internal) == MemberModifier.Internal)
                            {
                                // Protected and internal members end up with exactly one leading
                                // underscore: "name" becomes "_name", and "__name" is cut to
                                // "_name".
                                while (!mm.TargetName.StartsWith("_"))
                                {
                                    mm.TargetName = "_" + mm.TargetName;
                                }
                                while (mm.TargetName.StartsWith("__"))
                                {
                                    mm.TargetName = mm.TargetName.Substring(1);
                                }
                            }
                            else if ((mm.Modifs & MemberModifier.Private) == MemberModifier.Private
                                || (Typ == TypeKind.Class && (mm.Modifs & MemberModifier.Public) == 0))
                            {
                                // Private members, and non-public members of classes, get a double
                                // underscore, which Python uses for name mangling. "name" becomes
                                // "__name", "_name" becomes "__name", and "__name" stays.
                                if (!mm.TargetName.StartsWith("_"))
                                {
                                    mm.TargetName = "__" + mm.TargetName;
                                }
                                else if (!mm.TargetName.StartsWith("__"))
                                {
                                    mm.TargetName = "_" + mm.TargetName;
                                }
                            }
                            else
                            {
                                // Public members keep at most one leading underscore.
                                while (mm.TargetName.StartsWith("__"))
                                {
                                    mm.TargetName = mm.TargetName.Substring(1);
                                }
                            }

                            // Appends "0" for every other method with the same name that is not an
                            // override and not an accessor of this member, repeating for up to 100
                            // passes until one pass finds no clash. For example, property "count"
                            // beside a method "count" becomes "count0".
                            for (int i = 0; i < 100; ++i)
                            {
                                bool smthFound = false;
                                foreach (IMember m in Members)
                                {
                                    if (m is UMemberMethod && m != mm && (m as UMemberMethod).TargetName == mm.TargetName
                                         && (m as UMemberMethod).Overrided == null && (m as UMemberMethod).GetSetParent != mm)
                                    {
                                        mm.TargetName += "0";
                                        smthFound = true;
                                    }
                                }
                                if (!smthFound)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            //--------- Check on constructors -------------
            
            if (StaticConstructor == null && Lang != TargetLang.JS) 
            {
                // Unless a static constructor exists or the target is JS, one is requested with
                // AddToStaticConstructor. Structs always request one. Classes request one only
                // when some static field has a default that is not a constant expression.
                if (Typ == TypeKind.Struct)
                {
                    AddToStaticConstructor(null);
                }
                else
                {
                    foreach (IMember mem in Members)
                    {
                        if (mem.IsStatic && (mem is UserField) && ((mem as UserField).Default != null
                            && !((mem as UserField).Default is ExpressionConstant)))
                        {
                            AddToStaticConstructor(null);
                            break;
                        }
                    }
                }
            }

			// Correct name of global variable
			if (GlobalInst != null)
			    GlobalInst.TargetName = Global.LangSupport.CorrectField(GlobalInst.Name, GlobalInst);

            // Members that can contain nameable items are asked to name them after all member
            // names are set.
            foreach (IMember mem in Members)
            {
                if (mem is ICanHasNameables)
                {
                    (mem as ICanHasNameables).SetTargetNames();
                }
            }

            //------------Check on correct methods --------------------
            
            List<UserMethod> ml = new List<UserMethod>();
            // ml first holds this type's own methods. ci records their count, so the outer
            // comparison loop runs only over own methods while the inner loop also sees inherited
            // ones.
            for (int i = 0; i < Members.Count; i++)
            {
                if (Members[i] is UserMethod)
                {
                    ml.Add(Members[i] as UserMethod);
                }
            }
            int ci = ml.Count;

            {
                UserType ut = this;
                // Follows the first base type upward through classes. It stops at an unresolved
                // base, an interface or an enum.
                while (ut != null)
                {
                    if (ut.Basetypes.Count == 0 || ut.Basetypes[0].Real == null)
                    {
                        break;
                    }
                    ut = ut.Basetypes[0].Real as UserType;
                    if (ut == null || ut.Typ == TypeKind.Interface || ut.Typ == TypeKind.Enum)
                    {
                        break;
                    }
                    foreach (IMember m in ut.Members)
                    {
                        if (m is UserMethod)
                        {
                            UserMethod mm = m as UserMethod;
                            // From each ancestor, public or protected methods are added if they
                            // are not constructors and are neither abstract, override nor virtual.
                            // Property accessors are added in any case.
                            if ((mm.Modifs & (MemberModifier.Abstract | MemberModifier.Override | MemberModifier.Virtual)) == 0 || mm.GetSetParent != null)
                            {
                                if (!mm.IsConstructor)
                                {
                                    if ((mm.Modifs & (MemberModifier.Public | MemberModifier.Protected)) != 0)
                                    {
                                        ml.Add(m as UserMethod);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // AutoRenameMethods is a solution setting that lets clashing methods be renamed
            // instead of reported.
            bool AutoRename = Sol.AutoRenameMethods;
            
            for (int i = 0; i < ci; i++)
            {
                for (int j = i + 1; j < ml.Count; j++)
                {
                    // Only pairs whose signatures count as equal in the target language are
                    // handled.
                    if (ml[j] != null && IsMethodSignEquals(ml[i], ml[j], Lang))
                    {
                        // Auto-renaming applies only when the later method belongs to this type,
                        // is not an override, already has a target name, and neither method is a
                        // constructor.
                        if (AutoRename && ml[j].OwnerType == this)
                        {
                            if (ml[j].Overrided == null && ml[j].TargetName != null && !ml[j].IsConstructor && !ml[i].IsConstructor)
                            {
                                // Starts from the name plus "0" and keeps adding "0" until no
                                // other method in ml uses it, trying at most 100 times. For
                                // example, "add" becomes "add00" when "add0" is taken.
                                string tName = ml[j].TargetName + "0";
                                for (int k = 0; k < 100; ++k)
                                {
                                    int h;
                                    for (h = 0; h < ml.Count; ++h)
                                    {
                                        if (h != j && ml[h].TargetName == tName)
                                        {
                                            break;
                                        }
                                    }
                                    // h reaching ml.Count means the loop found no other method
                                    // using tName.
                                    if (h >= ml.Count)
                                    {
                                        break;
                                    }
                                    tName += "0";
                                }
                                ml[j].TargetName = tName;
                                continue;
                            }
                        }

                        string str = String.Format("Method {0}::{1} has same {2} signature, as other method {3}::{4}"
                            , ml[i].OwnerType.Name, ml[i], Lang.ToString(), ml[j].OwnerType.Name, ml[j]);
                        
                        // For resource types the clash is only a warning, and the later method is
                        // dropped from ml so that it is not compared again. j-- keeps the loop on
                        // the next element.
                        if (IsResource)
                        {
                            ml[i].AddWarning(str);
                            ml.RemoveAt(j);
                            j--;
                        }
                        else
                        {
                            // For other types the clash is an error on the earlier method, and
                            // both methods stay in ml.
                            ml[i].AddError(str);
                        }
                    }
                }
            }

            // Each non-method member is compared by target name with every method and with later
            // non-methods, so a pair of non-methods is reported once. A property is not reported
            // against its own getter or setter.
            for(int i = 0; i < Members.Count; ++i)
            {
                UserMember um = Members[i] as UserMember;
                if (!(um is UserMethod))
                {
                    for (int j = 0; j < Members.Count; ++j)
                    {
                        UserMember um2 = Members[j] as UserMember;
                        if (!(um2 is UserMethod) && j <= i)
                        {
                            continue;
                        }
                        if (um2.TargetName == um.TargetName)
                        {
                            // Skip property with equal overloaded method
                            UserProperty ump = um as UserProperty;
                            if ((um2 is UserMethod) && ump != null && (ump.GetMethod == um2 || ump.SetMethod == um2))
                            {
                                continue;
                            }
                            um2.AddError(String.Format("Naming conflict in {0}: {1} vs {2}. Rename one of its!", Name, um2.ToString(), um.ToString()));
                        }
                    }
                }
            }


            // Python, JS, C# and PHP targets also get their script import types computed once the
            // names are final.
            if (Lang == TargetLang.Python || Lang == TargetLang.JS || Lang == TargetLang.CSharp || Lang == TargetLang.PHP)
            {
                CalcScriptImportTypes();
            }

            if (Lang == TargetLang.Rust && RustStaticType != null)
            {
                // The holder was processed at the start of this method, so the SetTargetNames call
                // below returns at its guard. The holder's target name is this type's target name
                // plus "Static".
                RustStaticType.TargetName = TargetName + "Static";
                RustStaticType.SetTargetNames();
            }
        }
    }
}
