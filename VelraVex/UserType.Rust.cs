/*
 * Turns a user-defined type into Rust source text appended to one StringBuilder. _generateRust
 * dispatches by kind: resource wrapper, C#-style enum, bit pseudo-enum, object pseudo-struct or
 * interface trait, each handled by its own generator. For other classes it writes an optional
 * trait, a struct that embeds its base class by value, one impl per trait of the class and its
 * ancestors, impls for the user interfaces (via _rustInterfaces and _rustImplOf), an inherent impl
 * with null(), equality impls and Lazy statics. Nested members are written with the GenParams from
 * CreateNext, and referenced types are added once each to pars.UsedTypes. The Outed flags on the
 * class's methods are cleared before the trait impls, so an override already written is not
 * written a second time.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace VelraVex
{    
    // Класс, описывающий определенный пользователем тип
    public partial class UserType : StructNode, PType
    {
#region Генерация Rust-кода 

        /// <summary>
        /// Checks run in a fixed order and the first match returns, so a resource type never
        /// reaches the enum tests and an object-style class never reaches the interface test.
        /// </summary>
        void _generateRust(StringBuilder res, GenParams pars)
        {
            if (IsResource) { _generateRustResource(res, pars); return; }

            // The enum and pseudo-enum generators read Basetypes[0] to choose the Rust integer
            // type, so an enum without a base type skips them and is written by the general class
            // path below.
            if (Typ == TypeKind.Enum && Basetypes.Count > 0) { _generateRustEnum(res, pars); return; } 

            if (Typ == TypeKind.Class && SpecTyp == RustSpecType.PsevdoEnum && Basetypes.Count > 0) 
                 { _generateRustPsevdoEnum(res, pars); return; }

            if (SpecTyp == RustSpecType.Object) { _generateRustObjectClass(res, pars); return; }

            if (Typ == TypeKind.Interface) { _generateRustInterface(res, pars); return; }

            GenParams new_pars = pars.CreateNext();

            // Documentation is written before the RustIgnore test, so an ignored class still has
            // its doc comments written, followed only by its static companion struct.
            if (DocComments != null) { DocumentationComment.Generate(DocComments, res, pars, this); } // сгенерировать документацию

            if (RustIgnore) {
                // в случае если класс "ингорируемый" - завершаем генерацию, но генерируем статику
                if (RustStaticType != null) { 
                    pars.OutNewline(res); pars.OutNewline(res);
                    res.AppendFormat("/// Generated struct for static members of class {0}", TargetName);
                    RustStaticType._generateRust(res, pars); 
                }
                return; 
            }
                
            // genpars stays empty in this method, so every place it fills after a type or trait
            // name adds nothing to the output.
            string genpars = "";

            if (RustTraitName != null) {
                // определяем трейт для данного класса
                pars.OutNewline(res); res.AppendFormat("pub trait {0}{1}", RustTraitName, genpars);
                // A derived trait lists its base class's trait as a supertrait, so the service
                // methods declared only in the root trait still reach every descendant.
                if (RustBaseType != null && RustBaseType.RustTraitName != null) {
                    res.AppendFormat(" : {0}", RustBaseType.RustTraitName);
                    if (!pars.UsedTypes.Contains(RustBaseType)) { pars.UsedTypes.Add(RustBaseType); } 
                } else {
                    // Root traits require Sync, so instances can be
                    // stored in the Lazy statics emitted further down.
                    res.Append(" : Sync");
                }
                // The interfaces the class declares are supertraits too, so their methods reach
                // the trait objects of the class.
                foreach (ValType b in Basetypes) {
                    if (b.Real is UserType && b.Real.Typ == TypeKind.Interface) { res.AppendFormat(" + {0}", (b.Real as UserType).TargetName); }
                }
                res.Append(" {");
                // генерируется каждый метод класса как член трейта
                foreach (UserMember um in RustTraitMembers) { 
                    // With the third argument true only the signature is written, which is why a
                    // semicolon is appended here; a body is added separately when a method is
                    // forwarded to self.base.
                    if (um is UserMethod) { (um as UserMethod)._generateRust(res, new_pars, true, true); res.Append(";"); }
                }
                // служебные методы
                if (RustBaseType == null) {
                    // is_null and get_base_class are declared only in the root trait; each struct
                    // in the chain still implements them inside the impl of its own trait.
                    new_pars.OutNewline(res); res.Append("fn is_null(&self) -> bool;");
                    new_pars.OutNewline(res); res.AppendFormat("fn get_base_class(&self) -> &dyn {0}{1};", RustTraitName, genpars);
                }
                // is_class is declared in the root trait only when it has child classes; it is
                // implemented below whenever the class has a base or children.
                if (RustBaseType == null && RustChildClasses.Count > 0) {
                    new_pars.OutNewline(res); res.Append("fn is_class(&self, name : &str) -> bool;");
                }
                // Each trait gets accessors named after the lowercased class name, e.g. class
                // Shape gives as_shape and as_mut_shape, returning self as the trait object.
                new_pars.OutNewline(res); res.AppendFormat("fn as_{0}(&self) -> &dyn {1}{2};", Name.ToLower(), RustTraitName, genpars);
                new_pars.OutNewline(res); res.AppendFormat("fn as_mut_{0}(&mut self) -> &mut dyn {1}{2};", Name.ToLower(), RustTraitName, genpars);
                pars.OutNewline(res); res.Append("}\r\n");
            }

             pars.OutNewline(res); res.AppendFormat("pub struct {0}", TargetName );
            res.Append(" {");
            List<UserMethod> new_methods = new List<UserMethod>(); // члены класса-структуры
            {
                // A derived, non-global class holds its base as a field named base, and the calls
                // forwarded to self.base rely on that name; GetAllMethods then fills new_methods
                // from the inherited methods.
                if (RustGlobalName == null && RustBaseType != null) {
                    new_pars.OutNewline(res); 
                    res.Append("pub base : "); 
                    res.Append(RustBaseType.TargetName);
                    res.Append(", ");
                    res.AppendFormat("// instance of base class {0}", RustBaseType.Name);

                    GetAllMethods(new_methods);
                }
                // Despite its name, has_fields becomes true when inherited methods were collected
                // or when a member is not a UserField (a method, or any member that is not a
                // UserMember); it decides whether the inherent impl block is written.
                bool has_fields = (new_methods.Count > 0);
                {
                    // генерируем члены класса структуры
                    foreach(IMember mem in Members) {
                        UserMember umem = mem as UserMember;
                        if (!(umem is UserField)) { has_fields = true; } else {
                            pars.OutNewline(res); umem.Generate(res, new_pars);
                        }
                    }
                    res.Append("\r\n");

                    // The _is_null flag is added only for a non-global struct with members; null()
                    // sets it to true, and is_null returns it.
                    if (RustGlobalName == null && Members.Count > 0) {
                        new_pars.OutNewline(res); res.Append("_is_null : bool"); // служебное поле
                    }
                }
                pars.OutNewline(res); res.Append("}\r\n");
                {
                    // Becomes true only when a trait member is a ToString method, and only then is
                    // Display written for the root trait object.
                    bool has_as_to_string = false;
                    if (RustTraitName != null) {
                        // "реализуем" трейт для данной структуры
                        foreach (IMember im in Members) { if (im is UserMethod) { (im as UserMethod).Outed = false; } } // все методы трейта выводятся только один раз            
                        
                        // Opens the impl of the class's own trait; the body of each member of
                        // RustTraitMembers is written with the third argument false.
                        pars.OutNewline(res); res.AppendFormat("impl{3} {0}{3} for {1}{3} {2}", RustTraitName, TargetName, '{', genpars);
                        foreach (UserMember umem in RustTraitMembers) {
                            UserMethod um = umem as UserMethod;
                            if (um != null) { um._generateRust(res, new_pars, false, true); }
                            if (um?.IsToString == true) { has_as_to_string = true; }
                        }
                        
                        new_pars.OutNewline(res); 
                        res.AppendFormat("fn as_{0}(&self) -> &dyn {1}{4} {2} self {3}", Name.ToLower(), RustTraitName, '{', '}', genpars);
                        new_pars.OutNewline(res); 
                        res.AppendFormat("fn as_mut_{0}(&mut self) -> &mut dyn {1}{4} {2} self {3}", Name.ToLower(), RustTraitName, '{', '}', genpars);

                        // реализации для классов предков
                        for (UserType cl = RustBaseType; cl != null; cl = cl.RustBaseType) {
                            // Closes the previous impl block before opening one per ancestor, so
                            // for C : B : A the struct C gets impls of the traits of C, B and A in
                            // that order.
                            pars.OutNewline(res); res.Append("}\r\n"); 
                            string genpars2 = "";
                            pars.OutNewline(res); res.AppendFormat("impl{3} {0}{3} for {1}{3} {2}", cl.RustTraitName, TargetName, '{', genpars2);
                            foreach (UserMember umem in cl.RustTraitMembers) {
                                UserMethod um = umem as UserMethod;
                                if (um != null) {
                                    _ = um.IsToString;
                                    bool found = false;
                                    foreach (IMember im in Members) {
                                        // An own method that overrides the ancestor method fills
                                        // that trait slot; if it is already marked Outed it is not
                                        // written again but still counts as found.
                                        if (im is UserMethod && (im as UserMethod).IsOveridedOf(um)) {
                                            if (!(im as UserMethod).Outed) { (im as UserMethod)._generateRust(res, new_pars, false, true); }
                                            found = true; break;
                                        }
                                    }
                                    // If this class has no override, the ancestor's method is
                                    // written again for this class, so the virtual calls in it
                                    // reach this class's overrides. A method overridden by a class
                                    // in between is forwarded to self.base, which in turn
                                    // implements the same ancestor trait.
                                    bool overBetween = false;
                                    // Walks only the classes strictly between this class and cl;
                                    // for C : B : A with the method from A's trait overridden in
                                    // B, mid reaches B and overBetween becomes true, so the call
                                    // is forwarded to self.base.
                                    for (UserType mid = RustBaseType; mid != cl; mid = mid.RustBaseType)
                                        overBetween |= mid.Members.Exists(im => im is UserMethod && (im as UserMethod).IsOveridedOf(um));
                                    // The ancestor body is copied only when the method has a
                                    // parsed Body and no BodyText and no class in between
                                    // overrides it; every other case without an own override
                                    // becomes a forwarding call.
                                    if (!found && !overBetween && um.Body != null && um.BodyText == null) {
                                        um._generateRust(res, new_pars, false, true);
                                    } else if (!found) {
                                        um._generateRust(res, new_pars, true, true); res.Append(" {"); new_pars.OutNewline(res);
                                        res.AppendFormat("    self.base.");
                                        res.AppendFormat("{0}(", um.TargetName);
                                        {
                                            // Arguments are passed by their target names in
                                            // declaration order, and the list stops at the first
                                            // parameter GetParam returns as null.
                                            bool ref_vals = false;
                                            for (int i = 0; i < um.ParamsCount; i++) {
                                                IMethodParameter impar = um.GetParam(i);
                                                if (impar == null) { break; }
                                                if (impar.IsRef || impar.IsOut) { ref_vals = true; }
                                                if (i > 0) { res.Append(", "); }
                                                res.Append(impar.TargetName);
                                            }
                                            res.Append(")");
                                            // A semicolon is added only for a void method without
                                            // ref or out parameters; otherwise the call is the
                                            // block's tail expression, e.g. fn area(&self) -> f64
                                            // { self.base.area() } returns the base value.
                                            if (!ref_vals && (um.ValTyp == null || um.ValTyp.BaseName == "void")) { res.Append(";"); }
                                        }
                                        new_pars.OutNewline(res);
                                        res.Append("}");
                                    }
                                } else {
                                    // A trait member that is not a method is written with its own
                                    // Generate.
                                    umem.Generate(res, new_pars);
                                }
                                if (um?.IsToString == true) { has_as_to_string = true; }
                            }
                            new_pars.OutNewline(res);
                            res.AppendFormat("fn as_{0}(&self) -> &dyn {1}{4} {2} self {3}", cl.Name.ToLower(), cl.RustTraitName, '{', '}', genpars2);
                            new_pars.OutNewline(res); 
                            res.AppendFormat("fn as_mut_{0}(&mut self) -> &mut dyn {1}{4} {2} self {3}", cl.Name.ToLower(), cl.RustTraitName, '{', '}', genpars2);
                        }

                        // служебные методы для трейта
                        new_pars.OutNewline(res); res.Append("fn is_null(&self) -> bool { self._is_null }");
                        new_pars.OutNewline(res); 
                        // The root object is reached through one .base per ancestor: for C : B :
                        // A, cl = C adds .base, cl = B adds .base, cl = A stops, giving
                        // &self.base.base; the root class returns self.
                        res.AppendFormat("fn get_base_class(&self) -> &dyn {0}{2} {1} ", RustRootType.RustTraitName, '{', genpars);
                        if (RustRootType == this) { res.Append("self"); } else {
                            res.Append("&self");
                            for (UserType cl = this; cl != null; cl = cl.RustBaseType) {
                                if (cl.RustBaseType == null) { break; } res.Append(".base");
                            }
                        }
                        res.Append(" }");
                        // is_class accepts the class's own target name or any ancestor's, so a C
                        // instance answers true for "C", "B" and "A".
                        if (RustBaseType != null || RustChildClasses.Count > 0) {
                            new_pars.OutNewline(res); res.Append("fn is_class(&self, name : &str) -> bool { ");
                            res.AppendFormat("name == \"{0}\"", TargetName);
                            for (UserType cl = RustBaseType; cl != null; cl = cl.RustBaseType) {
                                res.AppendFormat(" || name == \"{0}\"", cl.TargetName);
                            }
                            res.Append(" }");

                            // Every ancestor and every child class that has a trait is added to
                            // pars.UsedTypes, and the Contains test keeps each only once.
                            for (UserType cl = RustBaseType; cl != null; cl = cl.RustBaseType) {
                                if (cl != this && !pars.UsedTypes.Contains(cl)) { pars.UsedTypes.Add(cl); }
                            }
                            foreach (UserType cl in RustChildClasses) {
                                if (cl.RustTraitName != null && cl != this && !pars.UsedTypes.Contains(cl)) { pars.UsedTypes.Add(cl); }
                            }
                        }
                        pars.OutNewline(res); res.Append("}\r\n");
                    }
                    // Each interface of the class or its bases gets an impl, holding the methods
                    // that implement it; inherited ones are written again for this class.
                    foreach (UserType it in _rustInterfaces()) {
                        if (!pars.UsedTypes.Contains(it)) { pars.UsedTypes.Add(it); }
                        // Each interface impl is written for this struct, even when the
                        // implementing method comes from a base class, since _rustImplOf searches
                        // up the base chain.
                        pars.OutNewline(res); res.AppendFormat("impl {0} for {1} {2}", it.TargetName, TargetName, '{');
                        foreach (IMember im in it.Members) {
                            UserMethod um = im is UserMethod ? _rustImplOf(im as UserMethod) : null;
                            if (um != null) { um._generateRust(res, new_pars, false, true); }
                        }
                        new_pars.OutNewline(res);
                        res.AppendFormat("fn as_{0}(&self) -> &dyn {1} {2} self {3}", it.Name.ToLower(), it.TargetName, '{', '}');
                        pars.OutNewline(res); res.Append("}\r\n");
                    }
                    // The inherent impl is written for classes with non-field members or inherited
                    // methods, for global-static structs, and for any class without a trait.
                    if (has_fields || RustGlobalName != null || RustTraitName == null) {
                        pars.OutNewline(res); 
                        res.AppendFormat("impl{1} {0}{1}",  TargetName, genpars);
                        res.Append(" {");
                        foreach (IMember mem in Members) { // генерация методов
                            UserMethod cm = mem as UserMethod;
                            // Methods in RustTraitMembers were already written in a trait impl, so
                            // only the rest go here; constructors are always kept.
                            if (cm != null && !RustTraitMembers.Contains(cm)) {
                                if (!cm.IsConstructor) { 
                                    // A virtual method is kept only when the class has no trait
                                    // and the method is ToString; a non-virtual method with an
                                    // Overrided entry is skipped.
                                    if ((cm.Modifs & MemberModifier.Virtual) == MemberModifier.Virtual) {
                                        if (RustTraitName != null || !cm.IsToString) { continue; } 
                                    } else if(cm.Overrided != null)  { continue; } 
                                }
                                new_pars.OutNewline(res); cm.Generate(res, new_pars);
                            }
                        }
                        if (RustGlobalName == null && Members.Count > 0) {
                            res.Append("\r\n");
                            // null() builds the placeholder instance: the base from its own
                            // null(), each typed field from its type's default value, and _is_null
                            // set to true.
                            new_pars.OutNewline(res); res.AppendFormat("pub fn null() -> {0}{2} {1}", TargetName, '{', genpars);
                            new_pars.OutNewline(res); res.AppendFormat("    {0}{2} {1} ", TargetName, '{', genpars);
                            if (RustBaseType != null) {
                                res.AppendFormat("base : {0}::null(), ", RustBaseType.TargetName);
                            }
                            foreach(IMember mem in Members) {
                                UserField mf = mem as UserField;
                                if (mf != null && mf.ValTyp != null) { 
                                    res.AppendFormat("{0} : ", mf.TargetName); 
                                    // A reference field that is not a RefCell is stored as an
                                    // Option plus a companion name_null field. The Option is None
                                    // here, and the companion gets the default of the same type
                                    // taken as a plain, non-borrowed value.
                                    if (mf.ValTyp.IsRustRef && !mf.ValTyp.IsRustRefCell) { 
                                        res.AppendFormat("None, {0}_null : ", mf.TargetName); 
                                        ValType vt = new ValType(mf.ValTyp); vt.RustTyp = RustRefType.Default;
                                        vt.GenerateDefaultValue(res, pars);
                                    }  else {
                                        mf.ValTyp.GenerateDefaultValue(res, pars);
                                    }
                                    res.Append(", ");
                                } 
                            }
                            res.Append("_is_null : true }");
                            new_pars.OutNewline(res); res.Append("}");
                        }                        

                        if (RustGlobalName == null && RustTraitName == null) {
                            // Without a trait these two service methods become inherent methods,
                            // and get_base_class returns a reference to the struct itself.
                            if (Members.Count > 0) { new_pars.OutNewline(res); res.Append("pub fn is_null(&self) -> bool { self._is_null }"); }
                            new_pars.OutNewline(res); res.AppendFormat("pub fn get_base_class(&self) -> &{0}{3} {1} self {2}", TargetName, '{', '}', genpars);
                        }

                        pars.OutNewline(res); res.Append("}\r\n");

                        // Display is written only once, on the root trait object, and formats
                        // through to_nstring; has_as_to_string can only be true when the class has
                        // a trait.
                        if (has_as_to_string && RustBaseType == null) {
                            pars.OutNewline(res); pars.OutNewline(res);
                            res.AppendFormat("impl{1} std::fmt::Display for dyn {0}{1} {2}", RustTraitName, genpars, '{');
                            pars.OutNewline(res); res.Append("    fn fmt(&self, f: &mut std::fmt::Formatter) -> std::fmt::Result {");
                            pars.OutNewline(res); res.Append("        write!(f, \"{}\", self.to_nstring())");
                            pars.OutNewline(res); res.Append("    }");
                            pars.OutNewline(res); res.Append("}");
                        }
                    }
                    if (RustGlobalName == null) {
                        if (RustTraitName != null) {
                            pars.OutNewline(res);
                            // Two trait objects compare equal only when get_base_class yields the
                            // same root struct address; since a derived struct embeds its base by
                            // value, that address identifies the whole object.
                            res.AppendFormat("impl{0} PartialEq for dyn {1}{0} ", genpars, RustTraitName); 
                            res.Append("{ fn eq(&self, other: &Self) -> bool { std::ptr::eq(self.get_base_class(), other.get_base_class()) } }");
                            pars.OutNewline(res); 
                            res.AppendFormat("impl{0} Eq for dyn {1}{0} ", genpars, RustTraitName); res.Append("{ }");
                        }

                        if (Members.Count > 0) { // если класс не пустой
                            pars.OutNewline(res);
                            // Struct equality is address identity, not a field-by-field
                            // comparison, so two distinct instances with equal fields are unequal.
                            res.AppendFormat("impl{0} PartialEq for {1}{0} ", genpars, TargetName); 
                            res.Append("{ fn eq(&self, other: &Self) -> bool { std::ptr::eq(self, other) } }");
                            pars.OutNewline(res); res.AppendFormat("impl{0} Eq for {1}{0}", genpars, TargetName); res.Append(" { }");
                            if (RustClassNullName != null) { 
                                res.Append("\r\n"); pars.OutNewline(res); 
                                // RustClassNullName, when set, names a lazily built static holding
                                // the class's null() instance.
                                res.AppendFormat("pub static {0} : Lazy<{2}{3}> = Lazy::new(|| {1} {2}{3}::null() {4}); ", 
                                    RustClassNullName ?? "?", '{', TargetName, genpars, '}');                        
                            }
                        }

                        // The static members live in a separate type whose own generation is
                        // appended after the class.
                        if (RustStaticType != null) { 
                            pars.OutNewline(res); pars.OutNewline(res);
                            res.AppendFormat("/// Generated struct for static members of class {0}", TargetName);
                            RustStaticType._generateRust(res, pars); 
                        }
                    } else if (RustGlobalName != null) {
                        pars.OutNewline(res);
                        res.AppendFormat("/// Static global var for static fields of class {0}", TargetName);        
                        foreach (IMember mem in Members) { // генерация методов
                            if (mem is UserMethod) {
                                UserMethod  um = (mem as UserMethod);
                                // The global static is initialized by the first constructor or the
                                // first method carrying the staticinit attribute, whichever comes
                                // first in member order; the break stops at that one.
                                if (um.IsConstructor || um.ContainsTargetLangAttrs("staticinit")) { 
                                    pars.OutNewline(res);
                                    // The static is declared mut when RustGlobalRef differs from
                                    // RustGlobalName.
                                    res.AppendFormat("pub static {6}{0} : Lazy<{1}{3}> = Lazy::new(|| {4} {1}{3}::{2}() {5}); ", 
                                        RustGlobalName ?? "?", 
                                        TargetName, um.TargetName, genpars, '{', '}', RustGlobalRef != RustGlobalName ? "mut " : "");
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        // An interface becomes a trait of its methods and an as_ accessor giving the trait object.
        void _generateRustInterface(StringBuilder res, GenParams pars)
        {
            GenParams new_pars = pars.CreateNext();
            if (DocComments != null) { DocumentationComment.Generate(DocComments, res, pars, this); }
            pars.OutNewline(res); res.AppendFormat("pub trait {0} {1}", TargetName, '{');
            foreach (IMember m in Members) {
                if (m is UserMethod) { (m as UserMethod)._generateRust(res, new_pars, true, true); res.Append(";"); }
            }
            // The as_ accessor uses the lowercased interface name, matching the one written in
            // each class's impl of that interface.
            new_pars.OutNewline(res); res.AppendFormat("fn as_{0}(&self) -> &dyn {1};", Name.ToLower(), TargetName);
            pars.OutNewline(res); res.Append("}\r\n");
        }

        // The user interfaces this class and its base classes implement.
        List<UserType> _rustInterfaces()
        {
            List<UserType> res = new List<UserType>();
            // Collects interfaces from this class first and then from each base in turn; Contains
            // keeps an interface listed by several classes only once.
            for (UserType cl = this; cl != null; cl = cl.RustBaseType) {
                foreach (ValType b in cl.Basetypes) {
                    if (b.Real is UserType && b.Real.Typ == TypeKind.Interface && !res.Contains(b.Real as UserType)) { res.Add(b.Real as UserType); }
                }
            }
            return res;
        }

        // The method of this class or of its nearest base class that implements the interface
        // method im.
        UserMethod _rustImplOf(UserMethod im)
        {
            for (UserType cl = this; cl != null; cl = cl.RustBaseType) {
                foreach (IMember m in cl.Members) {
                    UserMethod um = m as UserMethod;
                    // The match is by name and parameter count only, skipping static methods;
                    // among overloads with the same count, the first in member order wins, and a
                    // class nearer to this one wins over its bases.
                    if (um != null && !um.IsStatic && um.Name == im.Name && um.ParamsCount == im.ParamsCount) { return um; }
                }
            }
            return null;
        }

        // Генерация енама для Rust (в стиле C#)
        void _generateRustEnum(StringBuilder res, GenParams pars)
        {
            pars.OutNewline(res); res.AppendFormat("// This is members of enum {0}", this.Name );
            if (DocComments != null) { DocumentationComment.Generate(DocComments, res, pars, this); } // сгенерировать документацию

            pars.OutNewline(res);

            // The Rust integer type comes from the first base type; when that is not an SType, the
            // placeholder text ??? is written instead.
            string target_name = 
                (Basetypes[0].Real is SType) ? (Basetypes[0].Real as SType).GetTargetName(Lang, false) : null;
            if (target_name == null) { target_name = "???"; }

            foreach (IMember mem in Members) {
                UserField uf = mem as UserField;
                if (uf != null) { pars.OutNewline(res); uf.Generate(res, pars); }
            }

            pars.OutNewline(res); pars.OutNewline(res);
            // Each member maps to its source name, and any other value falls back to its decimal
            // text.
            res.AppendFormat("pub fn to_nstring(i : {0}) -> NString", target_name);
            res.Append(" {"); pars.OutNewline(res);
            res.Append("    match i {");

            foreach (IMember mem in Members) {
                UserField uf = mem as UserField;
                if (uf != null) { 
                    pars.OutNewline(res);
                    // Each member's target name is used as the match pattern and its source name
                    // as the text returned.
                    res.AppendFormat("        {0} => {1} NString::from_str(\"{2}\") {3}, ", uf.TargetName, '{', uf.Name, '}');                        
                }
            }
            pars.OutNewline(res);
            res.Append("        _ => { NString::from_string(&i.to_string()) }, ");
            pars.OutNewline(res); res.Append("    }"); pars.OutNewline(res); res.Append("}");

            pars.OutNewline(res); 
            pars.OutNewline(res); res.AppendFormat("pub fn parse(s : &NString) -> {0}", target_name);
            res.Append(" ");
            res.Append("{"); pars.OutNewline(res);
            // The input is uppercased and compared with each member's target name as written; the
            // first match returns that member.
            res.Append("    let ss = s.to_uppercase();");
            foreach (IMember mem in Members) {
                UserField uf = mem as UserField;
                if (uf != null) {
                    pars.OutNewline(res);
                    res.AppendFormat("    if ss.string == \"{0}\" {1} return {0}; {2} ", uf.TargetName, '{', '}');                        
                }
            }
            pars.OutNewline( res);
            // When no name matches, the text is parsed as a number with unwrap, so input that is
            // neither a member name nor a number panics in the generated code.
            res.Append("    ss.string.parse().unwrap() ");
            pars.OutNewline(res); res.Append("}");

            pars.OutNewline(res);
            // is_defined is true only for a value equal to one of the members.
            pars.OutNewline(res); res.AppendFormat("pub fn is_defined(v : {0}) -> bool", target_name );
            res.Append(" ");
            res.Append("{"); 
            foreach (IMember mem in Members) {
                UserField uf = mem as UserField;
                if (uf != null) {
                    pars.OutNewline(res);
                    res.AppendFormat("    if v == {0}", uf.TargetName);
                    res.Append(" { return true; }");
                }
            }
            pars.OutNewline(res); res.Append("    false "); pars.OutNewline(res); res.Append("}");
        }

        // Генерация псевдо-енама для Rust
        void _generateRustPsevdoEnum(StringBuilder res, GenParams pars)
        {
            pars.OutNewline(res); res.AppendFormat("// This is members of class {0} (bit_enum)", this.Name );
            if (DocComments != null) { DocumentationComment.Generate(DocComments, res, pars, this); } // сгенерировать документацию

            pars.OutNewline(res);

            string target_name = 
                (Basetypes[0].Real is SType) ? (Basetypes[0].Real as SType).GetTargetName(Lang, false) : null;
            if (target_name == null) { target_name = "???"; }

            UserMethod mem_to_string = null;
            foreach (IMember mem in Members) {
                // When several ToString methods exist, the last in member order is used.
                if (mem is UserMethod && (mem as UserMethod).IsToString) { mem_to_string = mem as UserMethod; }
                UserMember um = mem as UserMember;
                // Only members whose first target-language attribute starts with val are written
                // as values of the bit enum.
                if (um?.TargetLangAttrs != null && um.TargetLangAttrs.Count != 0) {
                    if (um.TargetLangAttrs[0].StartsWith("val")) {
                        pars.OutNewline(res); um.Generate(res, pars);
                    }
                }
            }

            pars.OutNewline(res); pars.OutNewline(res);
            res.AppendFormat("pub fn to_nstring(ivalue : {0}) -> NString", target_name );
            // Without a ToString body, to_nstring just returns the number's text and generation
            // ends here.
            if (mem_to_string == null || mem_to_string.Body == null || mem_to_string.Body.Count == 0) {
                res.Append(" { NString::from_string(ivalue.to_string()) } "); return;
            }
            pars.CreateNext(); {
                // The ToString body is generated into its own builder and appended after the
                // to_nstring signature as its block.
                StringBuilder resb = new StringBuilder(); mem_to_string.Body.Generate(resb, pars);
                res.Append(resb.ToString());
            }
        }

        // Генерация псевдо-структуры для эмуляции классов C# (Rust)
        void _generateRustObjectClass(StringBuilder res, GenParams pars)
        {
            pars.OutNewline(res); res.AppendFormat("// This is pseudo-struct for \"C#-object\" emulation" );
            pars.OutNewline(res); res.AppendFormat("pub struct {0} {1}", TargetName, '{');
            GenParams new_pars = pars.CreateNext();
            // The pseudo-struct holds one slot per field plus _typ, a type tag naming which field
            // holds the value.
            List<UserField> flds = new List<UserField>();
            foreach (IMember mem in Members) {
                if (mem is UserField) { (mem as UserField).Generate(res, new_pars); flds.Add(mem as UserField); }
            }
            new_pars.OutNewline(res); res.Append("_typ : &'static str");
            pars.OutNewline(res); res.Append("}"); pars.OutNewline(res);
            pars.OutNewline(res); res.AppendFormat("impl {0} {1}", TargetName, '{'); new_pars.OutRustPureType = true;
            {
                // The loop runs one step past the last field: each step i < flds.Count writes
                // from_<field>, and the final step writes null(); for fields a and b this gives
                // from_a, from_b and null.
                for (int i = 0; i <= flds.Count; i++) {
                    new_pars.OutNewline(res); 
                    res.Append("pub fn ");
                    // null() sets every field to its default and writes _typ as an empty tag,
                    // which is what is_null tests for.
                    if (i == flds.Count) { res.AppendFormat("null()"); }
                    else { res.AppendFormat("from_{0}(val : ", flds[i].TargetName); flds[i].ValTyp.Generate(res, pars); res.Append(")"); }
                    res.AppendFormat(" -> {0} {1}", TargetName, '{' );
                    new_pars.OutNewline(res); res.AppendFormat("    {0} {1} ", TargetName, '{' );
                    for (int j = 0; j < flds.Count; j++) {
                        res.AppendFormat("{0} : ", flds[j].TargetName);
                        if (i == j) { res.Append("val"); } 
                        else { flds[j].ValTyp.GenerateDefaultValue(res, pars); }
                        res.Append(", ");
                    }
                    // The tag is the field's type text with OutRustPureType on, the same form
                    // to_nstring compares against, so the two must stay in step.
                    res.Append("_typ : \""); 
                    if (i < flds.Count) { flds[i].ValTyp.Generate(res, new_pars); }
                    res.Append("\" }");
                    new_pars.OutNewline(res); res.Append("}");
                }
                // An empty _typ marks the null object; is_class compares the stored tag with the
                // given type text.
                new_pars.OutNewline(res); res.Append("pub fn is_null(&self) -> bool { self._typ.len() == 0 }");
                new_pars.OutNewline(res); 
                res.Append("pub fn is_class(&self, typ : &str) -> bool { self._typ == typ }");
                new_pars.OutNewline(res); 
                res.Append("pub fn to_nstring(&self) -> NString {");
                {
                    for (int i = 0; i < flds.Count; i++) { 
                        new_pars.OutNewline(res); res.Append("    if self._typ == \"" );
                        // OutRustPureType is on while the type text is written and off again
                        // afterwards, so the tag in the comparison matches the one stored by
                        // from_<field>.
                        new_pars.OutRustPureType = true; flds[i].ValTyp.Generate(res, new_pars); new_pars.OutRustPureType = false;
                        res.Append("\" { return "); 
                        bool ok = false; ValType vt = flds[i].ValTyp;
                        // Values of primitive and string types, and of scalar user types with
                        // SupportToString, are converted to a string; any other type returns its
                        // type name as text.
                        if (vt.IsPrimitive || vt.IsStdString) { ok = true; } else 
                        if (vt.IsScalar && vt.Real is UserType && (vt.Real as UserType).SupportToString) { ok = true; }
                        if (ok) { 
                            ExpressionVar ev = new ExpressionVar(); ev.Real = flds[i]; ev.ValTyp = vt;
                            IExpression exp = ev; 
                            // InReturn is set only around the conversion of the field read, and
                            // cleared afterwards.
                            pars.InReturn = true;
                            VelraVex.ExpressionTotype.GenerateWithConversion(exp, new ValType("string"), res, pars);
                            pars.InReturn = false;
                        } else { res.Append( "NString::from_str(\"" ); vt.Generate(res, pars); res.Append( "\")" ); }
                        res.Append("; }");
                    }
                    // When no tag matches, as for the null object, to_nstring returns
                    // NString::null().
                    new_pars.OutNewline(res); res.Append("    NString::null()");
                    new_pars.OutNewline(res); res.Append("}");
                    pars.OutNewline(res);
                    res.Append("}"); pars.OutNewline(res); pars.OutNewline(res);

                    res.AppendFormat("impl std::fmt::Display for {0} {1}", TargetName, '{');
                    pars.OutNewline(res); res.Append("    fn fmt(&self, f: &mut std::fmt::Formatter) -> std::fmt::Result {");
                    pars.OutNewline(res); res.Append("        write!(f, \"{}\", self.to_nstring())");
                    pars.OutNewline(res); res.Append("    }");
                    pars.OutNewline(res); res.Append("}");
                    
                }
            }
        }

        // Генерация класса ресурсов для Rust
        void _generateRustResource(StringBuilder res, GenParams pars)
        {
            pars.OutNewline(res); res.AppendFormat("// This is wrapper class for resources files" );
            
            // Writes the fixed Resources struct: get_resource_info echoes a stored name or gives
            // null, get_names returns the keys sorted, and get_stream returns the bytes of the
            // first key that the requested name ends with, or an empty stream.
            res.Append(
                @"
pub struct Resources {
    files : NDictRef<NString, &'static [u8]>
}
impl Resources {
    pub fn get_resource_info(&self, name : &NString) -> NString {
        if self.files.contains(name) { return name.clone(); }
        NString::null()
    }
    pub fn get_names(&self) -> NList<NString> {
        let mut res = NList::new();
        for v in self.files.map.keys() { res.add(v.clone()); }
        res.sort();
        res
    }
    pub fn get_stream(&self, name : &NString) -> Box<dyn IStream> {
        for (k, bytes) in self.files.iter() {
            if name.string.ends_with(&k.string) { return Box::new(MemoryStream::from_vec(&bytes.to_vec())); }
        }
        Box::new(MemoryStream::new())
    }
    pub fn new() -> Resources {
        let mut dic : NDictRef<NString, &'static [u8]> = NDictRef::new();");

            // All resources of the enclosing namespace are embedded at compile time with
            // include_bytes!, keyed by the name of the file copied beside this one. Outside a
            // namespace the dictionary stays empty.
            if (Parent is Namespace) { // поскольку запишем все-ресурсы от namespace
                foreach (var pair in (Parent as Namespace).Resources) {
                    res.AppendFormat("\r\n        dic.add(NString::from_str(\"{0}\"), include_bytes!(\"{0}\"));", System.IO.Path.GetFileName(pair.Value.FileName));
                }
            }
            res.Append("\r\n        Resources { files : dic }\r\n    }");
            // A string getter of a .resx entry reads the file it names.
            foreach (IMember m in Members) {
                // Only methods with a ResourceFile that return a string get a getter; other
                // members add nothing to Resources.
                if (m is UserMethod && (m as UserMethod).ResourceFile != null && (m as UserMethod).ValTyp.IsStdString) {
                    res.AppendFormat("\r\n    pub fn {0}(&self) -> NString {{ NString::from_string(&String::from_utf8_lossy(include_bytes!(\"{1}\")).to_string()) }}", (m as UserMethod).TargetName, System.IO.Path.GetFileName((m as UserMethod).ResourceFile.FileName));
                }
            }
            // Closes the impl and adds GS_RESOURCES, a lazily built single Resources instance,
            // followed by the use lines the emitted code depends on.
            res.Append("\r\n}\r\npub static GS_RESOURCES : once_cell::sync::Lazy<Resources> = once_cell::sync::Lazy::new(|| { Resources::new() }); \r\n\r\nuse crate::velravex::nstring::NString;\r\nuse crate::velravex::nlist::NList;\r\nuse crate::velravex::ndictref::NDictRef;\r\nuse crate::velravex::memstream::MemoryStream;\r\nuse crate::velravex::stream::IStream;\r\n");
        }

#endregion
    }
}
