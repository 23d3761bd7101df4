/*
 * Writes a user-defined type out as Java or Python source text into a StringBuilder. A second
 * mode, chosen by a non-null pars.DocIdentity, writes only an HTML-highlighted header line for
 * documentation. The Java path writes the class header and every member, then an optional
 * synthesized no-argument constructor. After that it writes either a generated enum implementation
 * (value field, name, comparison and lookup maps) or a static block for non-constant static
 * fields, a global instance, internal handles and nested enums. _outEnumStatics declares the enum
 * lookup members and _outEnumInits fills them, so the declarations must come before the static
 * block that runs the inits. The Python path writes an IntEnum subclass or a class with ordered
 * members, a context-manager protocol for IDisposable, and a _static_ctor method that top-level
 * classes call after their body.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex {
    public partial class UserType: StructNode, PType, UType {
        /// <summary>
        /// Emits the Java form of the type. With pars.DocIdentity set it stops after the header
        /// line; otherwise it writes the full body and closes it with a brace and CRLF.
        /// </summary>
        private void _generateJava(StringBuilder res, GenParams pars) {
            // Documentation comments are written only in source mode; in documentation mode the
            // header itself is the whole output.
            if( (DocComments != null) && (pars.DocIdentity == null) ) 
                DocumentationComment.Generate(DocComments, res, pars, this);
            // In documentation mode the modifiers and kind keyword go inside a highlight span,
            // which the "</span>" in the name format below closes.
            if(pars.DocIdentity != null)
                pars.OutHilightSpan(res);
            else pars.OutNewline(res);
            // Only a type whose RootType is not itself is written as a static nested class.
            res.Append("public ");
            // A type whose RootType differs from itself is nested, and Java needs the static
            // modifier so it can be created without an outer instance.
            if((RootType != this))
                res.Append("static ");
            if((Modifs & MemberModifier.Abstract) != 0)
                res.Append("abstract ");
            // Enums are emitted as a plain Java class. Their enum behaviour (value, toString,
            // hashCode, compareTo and the lookup maps) is added further down, in the Enum
            // block.
            if(Typ == TypeKind.Class || Typ == TypeKind.Struct) {
                res.Append("class ");
            } else if(Typ == TypeKind.Enum) {
                res.Append("class ");
            } else if(Typ == TypeKind.Interface) {
                res.Append("interface ");
            } else {
                res.Append("UNKNOWN ");
            }
            if(pars.DocIdentity != null)
                res.AppendFormat("</span><b>{0}</b>", TargetName);
            else
                res.Append(TargetName);
            // Generic parameters get a comma before every entry except the first. In documentation
            // mode the angle brackets are escaped as &lt; and &gt; so they show in HTML.
            if(GenParams.Count > 0) {
                res.Append(pars.DocIdentity != null ? "&lt;" : "<");
                foreach(GenericParameter gp in GenParams) {
                    if(gp != GenParams[0])
                        res.Append(", ");
                    gp.Generate(res, pars);
                }
                res.Append(pars.DocIdentity != null ? "&gt;" : ">");
            }
            // first records that an implements clause is open and extended that an extends clause
            // is open, so later entries of the same clause get a comma instead of the keyword.
            bool first = false;
            bool extended = false;
            foreach(ValType t in Basetypes) {
                // An unresolved base type is written as an inline Java comment rather than
                // stopping generation.
                if(t.Real == null) {
                    res.AppendFormat(" /* error link {0} */ ", t.BaseName);
                    continue;
                }
                // Base types carrying a PriorityInterface are left out of the header entirely.
                if(t.PriorityInterface != null)
                    continue;
                // In documentation mode an enum's header lists no base types, because the loop
                // ends at the first resolved entry without a PriorityInterface.
                if(pars.DocIdentity != null && Typ == TypeKind.Enum)
                    break;
                if(t.IsIgnorable(pars.Lang)) {
                    res.AppendFormat(" /* extends class '{0}' ignored */ ", t.Real.Name);
                    continue;
                }
                // Interfaces and system delegates go into the implements list unless this type is
                // itself an interface. In that case they fall through to extends, which is how
                // Java interfaces inherit other interfaces.
                if((t.Real.Typ == TypeKind.Interface || (t.Real.Typ == TypeKind.Delegate && t.Real.IsSystem)) && Typ != TypeKind.Interface) {
                    if(first)
                        res.Append(", ");
                    else {
                        if(pars.DocIdentity != null)
                            pars.OutHilightSpan(res);
                        res.Append(" implements ");
                        if(pars.DocIdentity != null)
                            res.Append("</span>");
                    }
                    first = true;
                }
                else {
                    // An enum is written as a plain class, so a non-interface base is never
                    // written as its superclass. The enum block further down reads the first base
                    // type as the value type instead.
                    if(Typ == TypeKind.Enum)
                        continue;
                    if(extended)
                        res.Append(", ");
                    else {
                        if(pars.DocIdentity != null)
                            pars.OutHilightSpan(res);
                        res.Append(" extends ");
                        if(pars.DocIdentity != null)
                            res.Append("</span>");
                    }
                    first = false;
                    extended = true;
                }
                // InExpends is raised only while the base type reference is being written and is
                // cleared straight after.
                pars.InExpends = true;
                t.Generate(res, pars);
                pars.InExpends = false;
            }
            if(pars.DocIdentity != null)
                return;
            res.Append(" {");
            // p1 is one indentation level deeper and is used for every member.
            GenParams p1 = pars.CreateNext();
            bool defaultConstructor = false;
            UserMethod defBaseConstructor = null;
            // Besides emitting each member, the loop records whether a parameterless instance
            // constructor exists. It also remembers the last instance constructor whose first
            // parameter has a default value; both decide the synthesized constructor below.
            foreach(IMember mem in Members) {
                UserMember um = mem as UserMember;
                pars.OutNewline(res);
                um.Generate(res, p1);
                if(um is UserMethod && (um as UserMethod).IsConstructor && !um.IsStatic) {
                    if((um as UserMethod).Params.Count == 0)
                        defaultConstructor = true;
                    else if((um as UserMethod).Params[0].Default != null)
                        defBaseConstructor = um as UserMethod;
                }
            }
            // Classes and structs without a parameterless constructor get one, unless they are
            // resource types. Its throws clause is copied from defBaseConstructor if that declares
            // exceptions. Failing that, when the first base type is a resolved non-interface type,
            // it comes from that base type's first instance constructor, since the implicit
            // super() call can throw the same exceptions.
            if(Typ == TypeKind.Struct || Typ == TypeKind.Class)
                if(!defaultConstructor && !IsResource) {
                    p1.OutNewline(res);
                    res.AppendFormat("public {0}()", TargetName);
                    if(defBaseConstructor != null && defBaseConstructor.AllThrowedExceptions.Count > 0) {
                        res.Append(" throws ");
                        for(int i = 0; i < defBaseConstructor.AllThrowedExceptions.Count; i++) {
                            if(i > 0)
                                res.Append(", ");
                            defBaseConstructor.AllThrowedExceptions[i].GenerateRef(res, pars);
                        }
                    }
                    else if(Basetypes.Count > 0 && Basetypes[0].Real != null && defBaseConstructor == null && 
                        Basetypes[0].Real.Typ != TypeKind.Interface) 
                        foreach(IMember fm in Basetypes[0].Real.Members) {
                            if(fm is UserMethod && (fm as UserMethod).IsConstructor && !fm.IsStatic) {
                                UserMethod um = fm as UserMethod;
                                if(um.AllThrowedExceptions != null && um.AllThrowedExceptions.Count > 0) {
                                    res.Append(" throws ");
                                    for(int i = 0; i < um.AllThrowedExceptions.Count; i++) {
                                        if(i > 0)
                                            res.Append(", ");
                                        um.AllThrowedExceptions[i].GenerateRef(res, pars);
                                    }
                                }
                                // Only the first instance constructor of the base type is
                                // consulted, whether or not it declares exceptions.
                                break;
                            }
                        }
                    res.Append(" {");
                    GenParams p2 = p1.CreateNext();
                    // super() is written only when not delegating to defBaseConstructor, because
                    // Java allows just one of this(...) or super(...) and it must be the first
                    // statement.
                    if(Basetypes.Count > 0 && Basetypes[0].Real != null && defBaseConstructor == null &&
                        Basetypes[0].Real.Typ != TypeKind.Interface) {
                        p2.OutNewline(res);
                        res.Append("super();");
                    }
                    // Field initializers are written only when the constructor does not delegate
                    // through this(...).
                    if(ConstrFieldsInits.Count > 0 && defBaseConstructor == null) {
                        // The guard returns before the field initializers while the global
                        // instance field is still null. The static block creates that instance
                        // with new, and the field stays null until that constructor returns, so
                        // the first construction skips the initializers.
                        if(GlobalInst != null) {
                            p2.OutNewline(res);
                            res.AppendFormat("if({0} == null) return;", GlobalInst.TargetName);
                        }
                        foreach(OperatorExpression oex in ConstrFieldsInits) {
                            oex.Generate(res, p2);
                        }
                    }
                    // Initialization of autoproperties with default value
                    foreach(IMember mem in Members) {
                        // Each non-static auto-property with a default and a setter is initialized
                        // by a generated call to its setter, passing the default as the only
                        // argument; this is also skipped when delegating.
                        if(mem is UserProperty && (mem as UserProperty).Default != null && defBaseConstructor == null &&
                            !mem.IsStatic && (mem as UserProperty).SetMethod != null) {
                            p2.OutNewline(res);
                            List<IExpression> args = new List<IExpression>();
                            args.Add((mem as UserProperty).Default);
                            ((ITargetMethod)((mem as UserProperty).SetMethod as UMemberMethod)).GenerateCall(res,
                                p2, null, args, null);
                            res.Append(";");
                        }
                    }
                    // Delegation passes the defaults of the leading parameters and stops at the
                    // first parameter without one. For parameters (a = 1, b = 2, c) it writes
                    // this(1, 2); and since every other statement was skipped, it is the only
                    // statement.
                    if(defBaseConstructor != null) {
                        p2.OutNewline(res);
                        res.Append("this(");
                        foreach(MethodParameter mp in defBaseConstructor.Params) {
                            if(mp.Default == null)
                                break;
                            if(mp != defBaseConstructor.Params[0])
                                res.Append(", ");
                            mp.Default.Generate(res, p2);
                        }
                        res.Append(");");
                    }
                    p1.OutNewline(res);
                    res.Append("}");
                }
            // The enum block expects at least one base type and reads the first as the underlying
            // value type. GetTargetName with false gives the name used for the field and
            // parameters, and with true the name used in the cast before toString; "???" stands in
            // when that base is not an SType.
            if(Typ == TypeKind.Enum) {
                pars.OutNewline(res);
                String basetypeName = 
                    Basetypes[0].Real is SType ? (Basetypes[0].Real as SType).GetTargetName(Lang, false) : null;
                if(basetypeName == null)
                    basetypeName = "???";
                String basetypeName2 = 
                    Basetypes[0].Real is SType ? (Basetypes[0].Real as SType).GetTargetName(Lang, true) : null;
                if(basetypeName2 == null)
                    basetypeName2 = "???";
                // p1 is recreated from pars, one level deeper, for the generated enum members.
                p1 = pars.CreateNext();
                p1.OutNewline(res);
                res.AppendFormat("public {0} value() {1} return m_val; {2}", basetypeName, '{', '}');
                p1.OutNewline(res);
                res.AppendFormat("private {0} m_val;", basetypeName);
                p1.OutNewline(res);
                res.AppendFormat("private String m_str;");
                p1.OutNewline(res);
                // The private constructor is the only way instances are created; the static init
                // and the of(val) factory both call it with a value and a display string.
                res.AppendFormat("private {0}({1} val, String str) {2} m_val = val; m_str = str; {3}",
                    TargetName, basetypeName, '{', '}');
                p1.OutNewline(res);
                res.Append("@Override");
                p1.OutNewline(res);
                res.Append("public String toString() {");
                p1.OutNewline(res);
                // toString returns the stored name and falls back to the text of the numeric value
                // when no name was given.
                res.AppendFormat("    if(m_str != null) return m_str;");
                p1.OutNewline(res);
                res.AppendFormat("    return (({0})m_val).toString();", basetypeName2);
                p1.OutNewline(res);
                res.Append("}");
                p1.OutNewline(res);
                res.Append("@Override");
                p1.OutNewline(res);
                res.Append("public int hashCode() {");
                p1.OutNewline(res);
                // hashCode is the value cast to int, and compareTo orders instances by value
                // alone, so two instances with equal values compare as 0.
                res.Append("    return (int)m_val;");
                p1.OutNewline(res);
                res.Append("}");
                p1.OutNewline(res);
                res.Append("@Override");
                p1.OutNewline(res);
                res.AppendFormat("public int compareTo({0} v) {1}", TargetName, '{');
                p1.OutNewline(res);
                res.AppendFormat("    if(m_val < v.m_val) return -1;");
                p1.OutNewline(res);
                res.AppendFormat("    if(m_val > v.m_val) return 1;");
                p1.OutNewline(res);
                res.AppendFormat("    return 0;");
                p1.OutNewline(res);
                res.Append("}");
                // The lookup members are declared first and then filled inside a static
                // initializer one level deeper.
                _outEnumStatics(this, res, p1);
                p1.OutNewline(res);
                res.Append("static {");
                _outEnumInits(this, res, p1.CreateNext());
                p1.OutNewline(res);
                res.Append("}");
            }
            else {
                // Static fields are collected for assignment in the static block when their
                // default is neither a constant nor a type conversion of a constant; constant
                // defaults are not assigned here.
                List<UserField> fieldsValues = new List<UserField>();
                foreach(IMember mem in Members) {
                    if(mem is UserField && mem.IsStatic) {
                        Expression exp = (mem as UserField).Default;
                        if(exp != null && !(exp is ExpressionConstant))
                            if(!(exp is ExpressionTotype) || !((exp as ExpressionTotype).Arg is ExpressionConstant))
                                fieldsValues.Add(mem as UserField);
                    }
                }
                // A static block is written only when there is something to run: a non-empty
                // static constructor, nested enums, collected fields, a global instance or
                // internal handles.
                if((StaticConstructor != null && StaticConstructor.Body != null && StaticConstructor.Body.Count > 0) ||
                    (InternalEnums.Count > 0) || fieldsValues.Count > 0 || GlobalInst != null || InternalHandles.Count > 0) {
                    p1 = pars.CreateNext();
                    // The lookup members of each nested enum are declared at this class's level,
                    // so their initializers run in this class's static block.
                    foreach(UserType ut in InternalEnums) {
                        _outEnumStatics(ut, res, p1);
                    }
                    // The global instance field is declared before the static block that assigns
                    // it.
                    if(GlobalInst != null)
                        GlobalInst.Generate(res, p1);
                    p1.OutNewline(res);
                    p1.OutNewline(res);
                    res.Append("static {");
                    GenParams p2 = p1.CreateNext();
                    // The global instance is created first. Any exception from its constructor is
                    // caught and discarded, which leaves the field null.
                    if(GlobalInst != null) {
                        p2.OutNewline(res);
                        res.AppendFormat("try {0} {1} = new {2}(); {3} ", '{', GlobalInst.TargetName, TargetName, '}');
                        p2.OutNewline(res);
                        res.Append("catch(Exception e) { }");
                    }
                    // Order inside the block is global instance, collected field values, internal
                    // handles, static constructor body, then nested enum maps, so static
                    // constructor code runs before those maps are filled.
                    foreach(UserField uf in fieldsValues) {
                        p2.OutNewline(res);
                        res.AppendFormat("{0} = ", uf.TargetName);
                        uf.Default.Generate(res, p2);
                        res.Append(";");
                    }
                    foreach(KeyValuePair<UserField, Expression> pair in InternalHandles) {
                        p2.OutNewline(res);
                        res.AppendFormat("{0} = ", pair.Key.TargetName);
                        pair.Value.Generate(res, p2);
                        res.Append(';');
                    }
                    if(StaticConstructor != null && StaticConstructor.Body != null) {
                        Block bl = StaticConstructor.Body;
                        for(int i = 0; i < bl.Count; i++) {
                            bl[i].Generate(res, p2);
                        }
                    }
                    foreach(UserType ie in InternalEnums) {
                        _outEnumInits(ie, res, p2);
                    }
                    p1.OutNewline(res);
                    res.Append("}");
                }
                // Resource types get the name list and stream accessors after the static section.
                if(IsResource)
                    _outResourcesJava(res, pars.CreateNext());
            }
            pars.OutNewline(res);
            res.Append("}\r\n");
        }
        /// <summary>
        /// Declares what an enum class needs: a value-to-instance map (EnumMapName), an
        /// upper-cased-name-to-instance map (EnumMapName2), m_Values, m_Keys, and the of(value),
        /// of(String), isDefined and getValues methods. Nothing is written when the first base type
        /// is not an SType.
        /// </summary>
        private void _outEnumStatics(UserType en, StringBuilder res, GenParams pars) {
            SType basetype = en.Basetypes[0].Real as SType;
            if(basetype == null)
                return;
            String basetypeName = basetype.GetTargetName(TargetLang.Java, false);
            String objBasetypeName = basetype.GetTargetName(TargetLang.Java, true);
            pars.OutNewline(res);
            res.AppendFormat("private static java.util.HashMap<{0}, {1}> {2}; ", 
                objBasetypeName, en.TargetName, en.EnumMapName);
            pars.OutNewline(res);
            res.AppendFormat("private static java.util.HashMap<String, {0}> {1}; ",
                en.TargetName, en.EnumMapName2);
            pars.OutNewline(res);
            res.AppendFormat("private static {0}[] m_Values; ", en.TargetName);
            pars.OutNewline(res);
            res.AppendFormat("private static java.util.Collection<{0}> m_Keys; ", objBasetypeName);
            pars.OutNewline(res);
            // of(val) returns the cached instance, or creates one named after the value's text and
            // registers it in both maps. Repeated calls with the same undeclared value therefore
            // return the same instance.
            res.AppendFormat("public static {0} {1}({2} val) {3}", en.TargetName, "of", basetypeName, '{');
            pars.OutNewline(res);
            res.AppendFormat("    if ({0}.containsKey(val)) return {0}.get(val);", en.EnumMapName);
            pars.OutNewline(res);
            res.AppendFormat("    {0} item = ", en.TargetName);
            res.AppendFormat("new {0}(val, (({1})val).toString());", en.TargetName, objBasetypeName);
            pars.OutNewline(res);
            res.AppendFormat("    {0}.put(val, item);", en.EnumMapName);
            pars.OutNewline(res);
            res.AppendFormat("    {0}.put(item.m_str.toUpperCase(), item);", en.EnumMapName2);
            pars.OutNewline(res);
            res.Append("    return item; ");
            pars.OutNewline(res);
            res.Append("}");
            pars.OutNewline(res);
            res.AppendFormat("public static {0} {1}(String str) {2}", en.TargetName, "of", '{');
            pars.OutNewline(res);
            // Lookup by name ignores case because both the stored keys and the argument are
            // upper-cased; an unknown name yields null.
            res.Append("    str = str.toUpperCase(); ");
            pars.OutNewline(res);
            res.AppendFormat("    if ({0}.containsKey(str)) return {0}.get(str);", en.EnumMapName2);
            pars.OutNewline(res);
            res.Append("    return null; ");
            pars.OutNewline(res);
            res.Append("}");
            pars.OutNewline(res);
            // isDefined accepts any Object but only matches boxed values of the underlying type,
            // checked against m_Keys. That list is a copy taken when the static init runs, so
            // values added later through of(val) are not in it.
            res.AppendFormat("public static boolean {0}(Object val) {1}", "isDefined", '{');
            pars.OutNewline(res);
            res.AppendFormat("    if(val instanceof {0}) return m_Keys.contains(({1})val); ", objBasetypeName, objBasetypeName);
            pars.OutNewline(res);
            res.Append("    return false; ");
            pars.OutNewline(res);
            res.Append("}");
            pars.OutNewline(res);
            res.AppendFormat("public static {0}[] getValues() {1}", en.TargetName, '{');
            pars.OutNewline(res);
            res.Append("    return m_Values; ");
            pars.OutNewline(res);
            res.Append("}");
        }
        /// <summary>
        /// Fills the members declared by _outEnumStatics. It creates both maps, builds and
        /// registers one instance per field of the enum, then fills m_Values and m_Keys; the output
        /// must sit inside a static block after those declarations.
        /// </summary>
        private void _outEnumInits(UserType en, StringBuilder res, GenParams pars) {
            SType basetype = en.Basetypes[0].Real as SType;
            if(basetype == null)
                return;
            String basetypeName = basetype.GetTargetName(TargetLang.Java, false);
            String objBasetypeName = 
                en.Basetypes[0].Real is SType ? (en.Basetypes[0].Real as SType).GetTargetName(Lang, true) : null;
            if(objBasetypeName == null)
                objBasetypeName = "???";
            pars.OutNewline(res);
            res.AppendFormat("{0} = new java.util.HashMap<{1}, {2}>();", en.EnumMapName, objBasetypeName, en.TargetName);
            pars.OutNewline(res);
            res.AppendFormat("{0} = new java.util.HashMap<String, {1}>();", en.EnumMapName2, en.TargetName);
            // Only fields become enum constants; every other member is skipped.
            foreach(IMember mem in en.Members) {
                UserField uf = mem as UserField;
                if(uf == null)
                    continue;
                pars.OutNewline(res);
                res.AppendFormat("{0} = ", uf.TargetName);
                res.AppendFormat("new {0}(", en.TargetName);
                if(uf.Default != null) {
                    // For underlying types other than int, the value expression is wrapped in a
                    // cast so the literal fits the field type. With base name B, field Red = 2 in
                    // enum Color gives Red = new Color((B)(2), "Red").
                    if(basetypeName != "int") {
                        res.AppendFormat("({0})(", basetypeName);
                        uf.Default.Generate(res, pars);
                        res.Append(')');
                    }
                    else
                        uf.Default.Generate(res, pars);
                }
                else
                    res.Append(" ERROR (NULL!!!)");
                // The display string is the field's target name, which toString returns and
                // of(String) matches after upper-casing.
                res.AppendFormat(", \"{0}\");", uf.TargetName);
                pars.OutNewline(res);
                res.AppendFormat("{0}.put({1}.value(), {1});", en.EnumMapName, uf.TargetName);
                pars.OutNewline(res);
                res.AppendFormat("{0}.put({1}.m_str.toUpperCase(), {1});", en.EnumMapName2, uf.TargetName);
            }
            pars.OutNewline(res);
            // m_Values and m_Keys are built only after every constant has been registered, from
            // the map named mapIntToEnum.
            res.AppendFormat("java.util.Collection<{0}> col = mapIntToEnum.values();", en.TargetName);
            pars.OutNewline(res);
            res.AppendFormat("m_Values = new {0}[col.size()];", en.TargetName);
            pars.OutNewline(res);
            res.AppendFormat("col.toArray(m_Values);", en.TargetName);
            pars.OutNewline(res);
            res.AppendFormat("m_Keys = new java.util.ArrayList<{0}>(mapIntToEnum.keySet());", objBasetypeName);
        }
        /// <summary>
        /// Writes static members for a resource holder: m_Names, holding the bare file names of the
        /// parent namespace's resources, plus getNames, getStream and getResourceInfo. m_Names is
        /// empty when the parent is not a Namespace or has no resources.
        /// </summary>
        private void _outResourcesJava(StringBuilder res, GenParams pars) {
            pars.OutNewline(res);
            res.Append("static String[] m_Names = new String[] { ");
            if(Parent is Namespace && (Parent as Namespace).Resources.Count > 0) {
                bool first = true;
                foreach(KeyValuePair<String, Resource> rname in (Parent as Namespace).Resources) {
                    if(!first)
                        res.Append(", ");
                    else first = false;
                    // Only the file-name part is kept, so for example res/img/a.png becomes
                    // "a.png".
                    res.AppendFormat("\"{0}\"", System.IO.Path.GetFileName(rname.Value.FileName));
                }
            }
            res.Append(" }; ");
            pars.OutNewline(res);
            res.Append("public static String[] getNames() { return m_Names; } ");
            pars.OutNewline(res);
            {
                // getStream makes two passes over m_Names: the first matches a name equal to an
                // entry ignoring case, the second a name that ends with an entry. The first match
                // is read fully into a MemoryStream of the standard namespace, and any exception,
                // a missing resource included, ends in null.
                String code = @"public static "+pars.StdNsTargetName+@".Stream getStream(String name) {
        try {
            for (int k = 0; k < 2; k++) {
                for (int i = 0; i < m_Names.length; i++) {
                    if ((k == 0 && name.equalsIgnoreCase(m_Names[i]))
                            || (k == 1 && name.endsWith(m_Names[i]))) {
                        java.io.InputStream istr = Resources.class.getResourceAsStream(m_Names[i]);
                        if (istr == null) throw new Exception(""Can't find resource file "" + m_Names[i]);
                        byte[] dat = "+pars.StdNsTargetName+@".Utils.readAllBytes(istr);
                        istr.close();
                        return new "+pars.StdNsTargetName+@".MemoryStream(dat);
                    }
                }
            }
        } catch (Exception ee) {
               //System.out.println(ee);
        }
        return null;
    }";
                res.Append(code);
                // getResourceInfo uses the same two-pass match but returns the matched entry name,
                // or null when the resource cannot be opened.
                code = @"public static Object getResourceInfo(String name) {
        try {
            for (int k = 0; k < 2; k++) {
                for (int i = 0; i < m_Names.length; i++) {
                    if ((k == 0 && name.equalsIgnoreCase(m_Names[i]))
                            || (k == 1 && name.endsWith(m_Names[i]))) {
                        java.io.InputStream istr = Resources.class.getResourceAsStream(m_Names[i]);
                        if (istr == null) return null;
                        istr.close();
                        return m_Names[i];
                    }
                }
            }
        } catch (Exception ee) {
        }
        return null;
    }";
                pars.OutNewline(res);
                res.Append(code);
            }
        }

        /// <summary>
        /// Emits the Python form of the type. Enums become IntEnum subclasses; other types become a
        /// class whose output may be followed by static initialization calls; documentation mode
        /// writes only the highlighted header.
        /// </summary>
        private void _generatePython(StringBuilder res, GenParams pars) {
            GenParams p1;
            pars.OutNewline(res);
            if(Typ == TypeKind.Enum) {
                if(pars.DocIdentity != null) {
                    pars.OutHilightSpan(res);
                    res.AppendFormat("class</span> <b>{0}</b>(", TargetName);
                    pars.OutHilightSpan(res);
                    res.AppendFormat("IntEnum</span>)");
                }
                else {
                    res.AppendFormat("class {0}(IntEnum)", TargetName);
                    res.Append(":");
                    p1 = pars.CreateNext();
                    if(DocComments != null)
                        DocumentationComment.Generate(DocComments, res, p1, this);
                    // Only members that are StructNodes are written into an enum body.
                    foreach(IMember mem in Members) {
                        if(mem is StructNode) {
                            (mem as StructNode).Generate(res, p1);
                        }
                    }
                    // Добавляем метод has_value, которого нет в IntEnum
                    p1.OutNewline(res);
                    p1.OutNewline(res);
                    // has_value compares the argument with the value of every member of the enum.
                    res.AppendFormat("@classmethod");
                    p1.OutNewline(res);
                    res.AppendFormat("def has_value(cls, value):");
                    p1.OutNewline(res);
                    res.AppendFormat("    return any(value == item.value for item in cls)");
                }
                // The enum path returns here; none of the class handling below applies to enums.
                return;
            }
            if(pars.DocIdentity != null) {
                pars.OutHilightSpan(res);
                res.AppendFormat("class</span> <b>{0}</b>", TargetName);
            }
            else {
                res.AppendFormat("class {0}", TargetName);
            }
            // Ignorable base types and system interfaces are skipped. An unresolved base still
            // counts and gets a separator, although nothing is written for it. When nothing is
            // left, object is written so the parentheses are not empty.
            if(Basetypes.Count > 0) {
                res.Append("(");
                int realBasetCount = 0;
                foreach(ValType t in Basetypes) {
                    if(t.IsIgnorable(pars.Lang))
                        continue;
                    if(t.Real != null && t.Real.Typ == TypeKind.Interface && t.Real is SType)
                        continue;
                    if(realBasetCount > 0)
                        res.Append(", ");
                    if(t.Real != null) {
                        t.Generate(res, pars);
                        // Each user-defined base type is recorded in pars.UsedTypes once.
                        if(t.Real is UserType && !pars.UsedTypes.Contains(t.Real as UserType))
                            pars.UsedTypes.Add(t.Real as UserType);
                    }
                    ++realBasetCount;
                }
                if(realBasetCount == 0)
                    pars.OutHilightString(res, "object");
                res.Append(")");
            } 
            else if((Modifs & MemberModifier.Unittest) != 0) {
                res.Append("(unittest.TestCase)");
                pars.AddLib("unittest");
            }
            if(pars.DocIdentity != null)
                return;
            res.Append(":");
            if(DocComments != null) 
                DocumentationComment.Generate(DocComments, res, pars.CreateNext(), this);
            // len marks the end of the header and doc comment; if nothing is written after it,
            // None is appended at the end so the class body is not empty.
            int len = res.Length;
            p1 = pars;
            if(Members.Count == 0)
                res.Append(" pass");
            else {
                p1 = pars.CreateNext();
                foreach(IMember im in Members) {
                    // Nested enums are written first, then other nested types, then the remaining
                    // members. Properties, indexers and the static constructor are left out of
                    // these passes; the static constructor is emitted as _static_ctor below.
                    if(im is UserSubtype && (im as UserSubtype).Typ.Typ == TypeKind.Enum) {
                        (im as StructNode).Generate(res, p1);
                    }
                }
                foreach(IMember im in Members) {
                    if(im is UserSubtype && (im as UserSubtype).Typ.Typ != TypeKind.Enum) {
                        (im as StructNode).Generate(res, p1);
                    }
                }
                foreach(IMember im in Members) {
                    if(im is UserSubtype)
                        continue;
                    if(im is UserProperty)
                        continue;
                    if(im is UserIndexer)
                        continue;
                    if(im.IsStatic && im is UserMethod && ((im as UserMethod).IsConstructor))
                        continue;
                    (im as StructNode).Generate(res, p1);
                }
            }
            // Реализуем протокол контекстного менеджера для IDisposable
            foreach(ValType vt in Basetypes) {
                // Only the first IDisposable base is handled. __enter__ returns self and __exit__
                // calls the parameterless Dispose found by the linker, or writes pass with an
                // error comment when no such UserMethod is found.
                if(vt.IsSystemName("IDisposable")) {
                    // Реализуем протокол контекстного менеджера - бывший метод Dispose включается в __exit__
                    p1 = pars.CreateNext();
                    p1.OutNewline(res);
                    res.Append("def __enter__(self): return self");
                    p1.OutNewline(res);
                    res.Append("def __exit__(self, typ, val, traceback): ");
                    var dispose = Global.Linker.FindMethod(this, "Dispose", new List<IExpression>(), this, false, 0, false);
                    if(dispose is UserMethod) {
                        res.AppendFormat("self.{0}()", (dispose as UserMethod).TargetName);
                    }
                    else {
                        res.Append("pass # ERROR: Dispose method not found in class");
                    }
                    break;
                }
            }
            // inits for static fields
            List<UserField> fieldsValues = new List<UserField>();
            // Static fields whose default is a new-expression, and lock objects, are collected for
            // assignment in _static_ctor.
            foreach(IMember mem in Members) {
                if(mem is UserField && mem.IsStatic && (
                   (mem as UserField).Default is ExpressionNew || (mem as UserField).IsLockObj)) {
                    fieldsValues.Add(mem as UserField);
                }
            }
            // static constructor
            if((StaticConstructor != null && StaticConstructor.Body != null && StaticConstructor.Body.Count > 0) ||
                fieldsValues.Count > 0 || InternalHandles.Count > 0) {
                // _static_ctor is written as a static method, and the static constructor's local
                // import types come first in its body.
                p1 = pars.CreateNext();
                p1.OutNewline(res);
                p1.OutNewline(res);
                res.AppendFormat("# static constructor for class {0}", TargetName);
                p1.OutNewline(res);
                res.AppendFormat("@staticmethod");
                p1.OutNewline(res);
                res.AppendFormat("def _static_ctor():");
                GenParams p2 = p1.CreateNext();
                if(StaticConstructor != null) {
                    foreach(var t in StaticConstructor.LocalImportTypes) {
                        p2.OutNewline(res);
                        (t as UserType).OutImport(res, p2);
                    }
                }
                // oldLen is taken after the imports, so a body holding only imports still gets
                // pass.
                int oldLen = res.Length;
                foreach(UserField uf in fieldsValues) {
                    p2.OutNewline(res);
                    // Each assignment is qualified by the field's owner; a lock object becomes
                    // threading.Lock(), and threading is registered as a library.
                    uf.GenerateOwner(res, pars);
                    res.AppendFormat("{0} = ",uf.TargetName);
                    if(uf.IsLockObj) {
                        res.AppendFormat("threading.Lock()");
                        pars.AddLib("threading");
                    }
                    else
                        uf.Default.Generate(res, p2);
                }
                if(StaticConstructor != null && StaticConstructor.Body != null) {
                    Block bl = StaticConstructor.Body;
                    for(int i = 0; i < bl.Count; i++) {
                        bl[i].Generate(res, p2);
                    }
                }
                foreach(KeyValuePair<UserField, Expression> pair in InternalHandles) {
                    p2.OutNewline(res);
                    pair.Key.GenerateOwner(res, pars);
                    res.AppendFormat("{0} = ", pair.Key.TargetName);
                    pair.Value.Generate(res, p2);
                }
                // HasStaticConstrForOut tells the enclosing top-level class that this type needs a
                // _static_ctor call.
                HasStaticConstrForOut = true;
                if(res.Length == oldLen)
                    res.Append(" pass");
            }
            // Only a top-level type emits the calls, after the class body and at its own
            // indentation: first for each nested non-enum type that set HasStaticConstrForOut,
            // then for itself. The nested flags are already set, because the nested types were
            // generated in the member passes above.
            if(ParentType == null) {
                bool firstStat = true;
                foreach(IMember mem in Members) {
                    if(mem is UserSubtype) {
                        UserType subType = (mem as UserSubtype).Typ;
                        if(subType.Typ == TypeKind.Enum)
                            continue;
                        if(subType.HasStaticConstrForOut) {
                            // A single blank line separates the class body from the first call.
                            if(firstStat) {
                                firstStat = false;
                                pars.OutNewline(res);
                            }
                            pars.OutNewline(res);
                            subType.GenerateRef(res, pars);
                            res.AppendFormat("._static_ctor()");
                        }
                    }
                }
                if(HasStaticConstrForOut) {
                    if(firstStat) {
                        firstStat = false;
                        pars.OutNewline(res);
                    }
                    pars.OutNewline(res);
                    this.GenerateRef(res, pars);
                    res.AppendFormat("._static_ctor()");
                }
            }
            if(len == res.Length) {
                res.Append(" None");
            }
        }
    }
}
