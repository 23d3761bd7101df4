/*
 * Models a type reference (a base name, a resolved type or a generic placeholder, array rank,
 * nullability, event flag, Rust reference kind and generic arguments) and writes it as Java, C#,
 * Rust, Python, JS or PHP type text. Link resolves the reference through the global linker,
 * rewrites Rust arrays into List and binds generic arguments to their parameters. AttachGens then
 * fills unbound arguments from a concrete type, and GetArrayItemType, IsEquals and
 * CanImplicitConvert read the linked state. Generate and GenerateDefaultValue dispatch on the
 * target language and read Real, so they give full output only after linking. Several methods
 * rewrite fields of the instance in place, and some change ArrayDim temporarily and restore it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;



namespace VelraVex
{
  /// <summary>
  /// Instances are mutable: Link, AttachGens and CopyFrom overwrite fields in place, so every
  /// holder of a shared instance sees the change.
  /// </summary>
  public class ValType : ICanHasGenericArguments
  {
    /// <summary>
    /// Name as written; it is the output text whenever Real is null, and IsStdObject compares it
    /// directly.
    /// </summary>
    public string BaseName;
    /// <summary>
    /// Resolved type; null while unlinked or when this stands for a generic placeholder.
    /// </summary>
    public IType Real;
    /// <summary>
    /// Set when this type is a generic parameter; Link then never sends it to the linker.
    /// </summary>
    public GenericParameter RealGenParam;
    /// <summary>
    /// Number of [] suffixes; 0 means not an array.
    /// </summary>
    public int ArrayDim;
    public bool IsEvent;
    private bool m_IsNullable;
    private List<GenericArgument> m_GenArgs = new List<GenericArgument>();
    /// <summary>
    /// Rust reference kind; Ref, RefMut and RefStatic count as references in IsRustRef.
    /// </summary>
    public RustRefType RustTyp;
    /// <summary>
    /// Link re-links an already linked type only when it is the system object type and this name is
    /// set.
    /// </summary>
    public string RustObjectName;
    public IType SourceEnum;
    public ValType PriorityInterface;
    public ValType() {  }
    /// <summary>
    /// Links right away through the global linker with no context; a given parameter becomes a
    /// single unbound generic argument.
    /// </summary>
    public ValType(string sysname, GenericParameter gp = null) {
      BaseName = sysname;
      if (gp != null) {
        GenArgs.Add(new GenericArgument(gp));
      }
      Global.Linker.LinkValType(this, null);
    }
    /// <summary>
    /// Seeds one unbound argument per generic parameter of real, so List&lt;T&gt; stays open until
    /// AttachGens binds T.
    /// </summary>
    public ValType(IType real) {
      BaseName = real.Name;
      Real = real;
      if (real != null && real.GenParams.Count > 0) {
        foreach (GenericParameter gen in real.GenParams) {
          GenArgs.Add(new GenericArgument(gen));
        }
      }
    }
    /// <summary>
    /// A null parameter yields an unresolved plain "object" name with no placeholder.
    /// </summary>
    public ValType(GenericParameter gen) {
      if (gen == null) {
        BaseName = "object";
        return;
      }
      BaseName = gen.Name;
      RealGenParam = gen;
    }
    /// <summary>
    /// A null source leaves every field at its default.
    /// </summary>
    public ValType(ValType src) {
      if (src == null) {
        return;
      }
      CopyFrom(src);
    }

    /// <summary>
    /// Overwrites every field. The argument list keeps its own object, and each source argument is
    /// replaced by a new GenericArgument built from it, so later edits to the list do not reach the
    /// source's list.
    /// </summary>
    private void CopyFrom(ValType src) {
      if (src == null) {
        return;
      }
      BaseName = src.BaseName;
      Real = src.Real;
      RealGenParam = src.RealGenParam;
      ArrayDim = src.ArrayDim;
      IsEvent = src.IsEvent;
      IsNullable = src.IsNullable;
      SourceEnum = src.SourceEnum;
      PriorityInterface = src.PriorityInterface;
      RustTyp = src.RustTyp;
      RustObjectName = src.RustObjectName;
      GenArgs.Clear();
      foreach (GenericArgument genarg in src.GenArgs) {
        GenArgs.Add(new GenericArgument(genarg));
      }
    }

    public List<GenericArgument> GenArgs { 
      get {
        return m_GenArgs;
      }
    }
    public bool IsNullable {
      get { 
        return m_IsNullable;
      }
      set {
        m_IsNullable = value;
      }
    }
    /// <summary>
    /// True only for the three borrow kinds; Box, Val and Default are not references.
    /// </summary>
    public bool IsRustRef {
      get {
        return RustTyp == RustRefType.Ref || RustTyp == RustRefType.RefMut || RustTyp == RustRefType.RefStatic;
      }
    }
    /// <summary>
    /// Depends only on Real's special kind, not on RustTyp, so a type can be both a RefCell and a
    /// reference.
    /// </summary>
    public bool IsRustRefCell {
      get {
        return Real is UType && (Real as UType).SpecTyp == RustSpecType.RefCell;
      }
    }
    /// <summary>
    /// Looks only at a lone argument or at the second of two (the value of a key/value pair); three
    /// or more arguments always give false. Primitive arguments never count even when marked as
    /// references.
    /// </summary>
    public bool HasGenWithRef {
      get {
        if (GenArgs.Count == 1) {
          GenericArgument genarg = GenArgs[0];
          if (genarg.ValTyp != null && genarg.ValTyp.IsRustRef && !genarg.ValTyp.IsPrimitive) {
            return true;
          }
        } else if (GenArgs.Count == 2) {
          GenericArgument genarg = GenArgs[1];
          if (genarg.ValTyp != null && genarg.ValTyp.IsRustRef && !genarg.ValTyp.IsPrimitive) {
            return true;
          }
        }
        return false;
      }
    }
    /// <summary>
    /// Same argument choice as HasGenWithRef: the lone argument or the second of two.
    /// </summary>
    public bool HasGenWithPrim {
      get {
        if (GenArgs.Count == 1) {
          GenericArgument genarg = GenArgs[0];
          if (genarg.ValTyp != null && genarg.ValTyp.IsPrimitive) {
            return true;
          }
        } else if (GenArgs.Count == 2) {
          GenericArgument genarg = GenArgs[1];
          if (genarg.ValTyp != null && genarg.ValTyp.IsPrimitive) {
            return true;
          }
        }
        return false;
      }
    }
    /// <summary>
    /// Recurses through generic arguments at any depth, so List&lt;Map&lt;K, &amp;V&gt;&gt; reports
    /// true.
    /// </summary>
    public bool HasRustRef {
      get {
        if (IsRustRef) {
          return true;
        }
        foreach (GenericArgument genarg in GenArgs) {
          if (genarg.ValTyp != null && genarg.ValTyp.HasRustRef) {
            return true;
          }
        }
        return false;
      }
    }
    /// <summary>
    /// Enums and psevdo enums count as primitive here, unlike IsStdPrimitive.
    /// </summary>
    public bool IsPrimitive { get { return IsStdPrimitive || IsEnum || IsPsevdoEnum; } }
    /// <summary>
    /// Picks the first method member named "call" or left unnamed; non-delegate or unresolved types
    /// give null.
    /// </summary>
    public IMemberMethod DelegateMethod {
      get {
        if (Real == null || Real.Typ != TypeKind.Delegate) {
          return null;
        }
        foreach (IMember member in Real.Members) {
          if (member is IMemberMethod) {
            if ((member as IMemberMethod).Name == "call" || (member as IMemberMethod).Name == null) {
              return member as IMemberMethod;
            }
          }
        }
        return null;
      }
    }
    /// <summary>
    /// Walks only the first base entry at each level, starting at this type itself. For C : B : A,
    /// C.HasRealBasetype(A) is true, but interfaces listed after index 0 are never visited; an
    /// unresolved btyp always gives false.
    /// </summary>
    public bool HasRealBasetype(ValType btyp) {
      if (btyp.Real == null) {
        return false;
      }
      for (var t = Real; t != null; t = t.Basetypes[0].Real) {
        if (t == btyp.Real) {
          return true;
        }

        if (t.Basetypes.Count == 0) {
          break;
        }
      }
      return false;
    }


    /// <summary>
    /// Requires the same Real object, so two unresolved types are unequal even with the same name.
    /// Generic arguments are compared by count only, nullability only for arrays, and the Rust
    /// reference kind is skipped when ignoreRefs is set or either side is primitive.
    /// </summary>
    public static bool IsEquals(ValType vt1, ValType vt2, bool ignoreRefs = false) {
      if (vt1 == null || vt2 == null) {
        return false;
      }
      if (vt1 == vt2) {
        return true;
      }
      if (vt1.ArrayDim != vt2.ArrayDim) {
        return false;
      }
      if (vt1.GenArgs.Count != vt2.GenArgs.Count) {
        return false;
      }
      if (!ignoreRefs && vt1.RustTyp != vt2.RustTyp && !vt1.IsPrimitive && !vt2.IsPrimitive) {
        return false;
      }
      if (vt1.Real == null || vt2.Real == null || vt1.Real != vt2.Real) {
        return false;
      }
      if (vt1.IsEvent != vt2.IsEvent) {
        return false;
      }
      if (vt1.ArrayDim > 0 && vt1.IsNullable != vt2.IsNullable) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Tests run in a fixed order and the first match decides. In strict mode differences in
    /// nullability or reference kind fail at once, and the loose rules further down (object target,
    /// collection rank, numeric widening) are skipped.
    /// </summary>
    public static bool CanImplicitConvert(ValType from, ValType to, bool strict = false) {
      if (from == null || to == null) {
        return false;
      }
      if (from.IsNullable != to.IsNullable) {
        if (strict) {
          return false;
        }
      }
      if (from.RustTyp != to.RustTyp) {
        if (strict) {
          return false;
        }
      }
      // In loose mode a non-array object target accepts anything, including arrays and generics.
      if (to.ArrayDim == 0 && to.IsSystemName("object") && !strict) {
        return true;
      }
      // A non-primitive source never fits a non-nullable primitive target.
      if (!from.IsStdPrimitive && to.IsStdPrimitive && !to.IsNullable) {
        return false;
      }
      // Differing ranks succeed only in these cases. A collection interface may take an array one
      // rank deeper, e.g. int[] (rank 1) to IEnumerable (rank 0).
      if (from.ArrayDim != to.ArrayDim) {
        if (to.IsSystemName("ICollection") || to.IsSystemName("IEnumerable")) {
          if (!strict && to.ArrayDim + 1 == from.ArrayDim) {
            return true;
          }
        }
        // List<X> to Y[]: the target's rank is zeroed so X is compared with Y, then restored. For
        // List<int> to int[] this compares int with int and succeeds.
        if (to.ArrayDim == 1 && from.ArrayDim == 0 && from.IsSystemName("List") && from.GenArgs.Count == 1) {
          to.ArrayDim = 0;
          var res = CanImplicitConvert(from.GenArgs[0].ValTyp, to, strict);
          to.ArrayDim = 1;
          if (res) {
            return true;
          }
        }
        // The reverse, X[] to List<Y>: the source's rank is zeroed while X is compared with Y.
        if (from.ArrayDim == 1 && to.ArrayDim == 0 && to.IsSystemName("List") && to.GenArgs.Count == 1) {
          from.ArrayDim = 0;
          var res = CanImplicitConvert(from, to.GenArgs[0].ValTyp, strict);
          from.ArrayDim = 1;
          if (res) {
            return true;
          }
        }
        return false;
      }
      // With differing argument counts, a collection interface may take a source with one more
      // argument. Otherwise each base type of the source is tried recursively, so a subclass with
      // fewer arguments can still reach a generic base.
      if (from.GenArgs.Count != to.GenArgs.Count) {
        if (to.IsSystemName("ICollection") || to.IsSystemName("IEnumerable")) {
          if (to.GenArgs.Count + 1 == from.GenArgs.Count && !strict) {
            return true;
          }
        } 
        if (from.Real != null) {
          foreach (ValType bt in from.Real.Basetypes) {
            if (CanImplicitConvert(bt, to, strict)) {
              return true;
            }
          }
        }
        return false;
      }
      // The same resolved type passes here, whatever the generic argument contents are.
      if (from.Real == to.Real) {
        if (from.ArrayDim > 0 && from.IsNullable != to.IsNullable) {
          if (strict) {
            return false;
          }
        }
        return true;
      } 
      // With one side unresolved, the where constraints of a placeholder are tried in both
      // directions. In loose mode an unresolved target placeholder accepts anything, and otherwise
      // only matching names pass.
      if (from.Real == null || to.Real == null) {
        if (from.Real == null && from.RealGenParam != null) {
          foreach (ValType where in from.RealGenParam.Wheres) {
            if (CanImplicitConvert(where, to, strict)) {
              return true;
            }
          }
        }
        if (to.Real == null && to.RealGenParam != null) {
          foreach (ValType where in to.RealGenParam.Wheres) {
            if (CanImplicitConvert(from, where, strict)) {
              return true;
            }
          }
        }
        if (to.Real == null && to.RealGenParam != null && !strict) {
          return true;
        }
        return from.BaseName == to.BaseName;
      } 
      if (to.Real.Name == "Type" && to.Real.IsSystem) {
        return true; // any type could be Type - so start any typeof when need Type.
      }
      // Past this point only the loose rules remain.
      if (strict) {
        return false;
      }
      if (TypeHelper.Contains(from.Real, to.Real, 0)) {
        return true;
      }
      
      // test for numeric with enum type
      if (from.IsNumeric) {
        if (to.IsRealNumeric) {
          return true;
        } else if (to.IsNumeric) {
          return true;
        } else if (to.IsEnum) {
          return true;
        }
      }
      // float widens to double only, not the reverse.
      if (from.IsRealNumeric && from.Real.Name == "float" && to.IsRealNumeric && to.Real.Name == "double") {
        return true;
      }
      // Distinct type objects with the same name count as convertible.
      if (from.Real.Name == to.Real.Name) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Arrays yield a copy with one rank less (int[][] gives int[]); the copy does not carry
    /// RustTyp or IsEvent. Non-array types look for an ICollection, then an IEnumerable parent,
    /// then the type's ArrayItemType, then collection base types. Scalars that fit none of these
    /// give null.
    /// </summary>
    public ValType GetArrayItemType() {
      if (ArrayDim > 0) {
        var res = new ValType();
        res.BaseName = this.BaseName;
        res.ArrayDim = ArrayDim - 1;
        res.IsNullable = IsNullable;
        foreach (var genarg in this.GenArgs) {
          res.GenArgs.Add(new GenericArgument(genarg));
        }
        res.Real = Real;
        res.RealGenParam = RealGenParam;
        return res;
      }
      if (Real != null) {
        var icol = TypeHelper.FindInParent(this, "ICollection", 0);
        if (icol == null) {
          icol = TypeHelper.FindInParent(this, "IEnumerable", 0);
        }
        if (icol != null) {
          if (icol.GenArgs.Count == 1 && icol.GenArgs[0].ValTyp != null && icol.GenArgs[0].ValTyp.Real != null) {
            // Collection<T>, T -> int
            var arg = new ValType(icol.GenArgs[0].ValTyp);
            // The parent's element type may still name T, so it is bound from this type's own
            // arguments.
            arg.AttachGens(this);
            return arg;
          }
          if (icol.GenArgs.Count == 1 && icol.GenArgs[0].ValTyp != null && icol.GenArgs[0].ValTyp.RealGenParam != null) {
            // Collection<T>, T -> int
            var arg = new ValType(icol.GenArgs[0].ValTyp);
            arg.AttachGens(this);
            return arg;
          }
          // Returns the argument object itself, not a copy, so changes to the result change this
          // type.
          if (GenArgs.Count == 1 && GenArgs[0].ValTyp != null && GenArgs[0].ValTyp.Real != null) {
            // Collection<int>, -> int
            return GenArgs[0].ValTyp;
          }
        }
        
        // Fallback when no collection parent gave an element: the type's own item type, else the
        // first collection base type that yields one.
        var validet = Real.ArrayItemType;
        if (validet == null) {
          foreach (ValType bval in Real.Basetypes) {
            if (bval.IsSystemName("IEnumerable") || bval.IsSystemName("ICollection")) {
              validet = bval.GetArrayItemType();
              if (validet != null) {
                break;
              }
            }
          }
        }
        if (validet == null) {
          return null;
        }
        var res = new ValType(validet);
        res.AttachGens(this);
        return res;
      }
      return null;
    }
    /// <summary>
    /// True for rank 1, or for a non-array type with exactly one argument whose definition is named
    /// ICollection, Collection, IList or List; the system flag is not checked.
    /// </summary>
    public bool IsOneDimArray {
      get {
        if (ArrayDim == 1) {
          return true;
        }
        if (ArrayDim > 0) {
          return false;
        }
        if (GenArgs.Count != 1) {
          return false;
        }
        SType st = Real as SType;
        if (st == null) {
          return false;
        }
        if (st.Name == "ICollection" || st.Name == "Collection"
          || st.Name == "IList" || st.Name == "List") { 
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Fills unbound parts of this type from vt and reports whether anything changed. Unbound
    /// arguments are matched by name first, then a placeholder is replaced by its binding, then
    /// vt's base types are tried recursively, and last arguments are bound by position when this
    /// type has a parent named like vt with the same count.
    /// </summary>
    public bool AttachGens(ValType vt) {
      if (vt == null) {
        return false;
      }
      bool changed = false;
      foreach (GenericArgument garg in GenArgs) {
        if (!garg.IsRealValType) {
          foreach (var garg2 in vt.GenArgs) {
            // Only the first bound argument with a matching name is used, and it is copied so this
            // type does not share it with vt.
            if (garg2.IsRealValType && garg.CheckName(garg2.Name)) {
              garg.ValTyp = new ValType(garg2.ValTyp);
              changed = true;
              garg.RefGen = null;
              garg.Name = garg2.Name;
              break;
            }
          }
        }
      }
      if (RealGenParam != null && Real == null) {
        foreach (GenericArgument garg2 in vt.GenArgs) {
          if (garg2.Name == RealGenParam.Name) {
            if (garg2.ValTyp == null) {
              break; // might be pass method as generic value
            }
            // The placeholder's own array rank adds to the bound type's: T[] with T = int gives int[],
            // with T = int[] gives int[][].
            int dim = ArrayDim;
            CopyFrom(garg2.ValTyp);
            ArrayDim += dim;
            changed = true;
            break;
          }
        }
        // A generic vt with no arguments binds the placeholder to Object; RealGenParam stays set.
        if (!changed && vt.GenArgs.Count == 0 && vt.Real != null && vt.Real.GenParams.Count > 0) {
          // if there is no Generic Attributes, attach type by Object (if can has it)
          Real = Global.Linker.ObjectType;
          return true;
        }
      }

      // Recursion through the bases lets an argument bound on a derived type reach a placeholder
      // declared on its base.
      if (!changed && vt.Real != null) {
        foreach (ValType vb in vt.Real.Basetypes) {
          if (AttachGens(vb)) {
            changed = true;
            break;
          }
        }
      }
      // Positional binding needs equal argument counts on this type, the found parent and vt.
      if (!changed && Real != null && GenArgs.Count > 0) {
        var prnt = TypeHelper.FindInParent(this, vt.BaseName, 0);
        if (prnt != null && prnt.GenArgs.Count == GenArgs.Count && GenArgs.Count == vt.GenArgs.Count) {
          for (int gi = 0; gi < GenArgs.Count; gi++) {
            GenericArgument garg = GenArgs[gi];
            GenericArgument garg2 = vt.GenArgs[gi];
            if (!garg.IsRealValType && garg2.IsRealValType) {
              garg.ValTyp = new ValType(garg2.ValTyp);
              changed = true;
            }
          }
        }
      }
      return changed;
    }

    public bool IsUnlinked {
      get {
        return Real == null && RealGenParam == null;
      }
    }
    public bool IsSystem {
      get {
        return Real != null && Real.IsSystem;
      }
    }
    /// <summary>
    /// Only system types match, so a user type named "List" gives false.
    /// </summary>
    public bool IsSystemName(string name) {
      if (Real == null || !Real.IsSystem) {
        return false;
      }
      return Real.Name == name;
    }
    public bool IsEnum { 
      get { 
        return IsScalar && Real != null && Real.Typ == TypeKind.Enum; 
      } 
    }
    public bool IsPsevdoEnum {
      get {
        return IsScalar && Real is UType && (Real as UType).SpecTyp == RustSpecType.PsevdoEnum;
      }
    }
    /// <summary>
    /// For an enum the first base entry serves as its number type; with no bases the result is
    /// null.
    /// </summary>
    public ValType EnumNumType {
      get {
        if (Real == null || Real.Basetypes.Count == 0) {
          return null;
        }
        return Real.Basetypes[0];
      }
    }
    public bool IsIgnorable(TargetLang lng) {
      SType st = Real as SType;
      if (st == null) {
        return false;
      }
      if (st.IsIgnorable(lng)) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Generic types are not scalar, so every Is...-type check that requires IsScalar is false for
    /// List&lt;int&gt;.
    /// </summary>
    public bool IsScalar { 
      get { 
        return ArrayDim == 0 && GenArgs.Count == 0; 
      } 
    }
    /// <summary>
    /// Compares BaseName, not Real.Name, but still requires a resolved type.
    /// </summary>
    public bool IsStdObject { 
      get { 
        return Real != null && BaseName == "object" && IsScalar; 
      } 
    }
    public bool IsStdString { 
      get { 
        return IsScalar && (Real != null && Real.IsSystem && Real.Name == "string"); 
      } 
    }
    public bool IsStdChar { 
      get { 
        return IsScalar && (Real != null && Real.IsSystem && Real.Name == "char"); 
      } 
    }
    public bool IsStdByte { 
      get { 
        return IsScalar && (Real != null && Real.IsSystem && Real.Name == "byte"); 
      } 
    }
    /// <summary>
    /// Integer types, float, double, char and bool only; string and DateTime are not included.
    /// </summary>
    public bool IsStdPrimitive {
      get {
        if (!IsScalar) {
          return false;
        }
        if (!IsSystem) {
          return false;
        }
        if (Real.Name == "int" || Real.Name == "uint" || 
            Real.Name == "short" || Real.Name == "ushort" || 
            Real.Name == "long" || Real.Name == "ulong" || 
            Real.Name == "byte" || Real.Name == "sbyte") {
          return true;
        }
        if (Real.Name == "float" || Real.Name == "double") {
          return true;
        }
        if (Real.Name == "char" || Real.Name == "bool") {
          return true;
        }
        return false;
      }
    }
    public bool IsDateTime { 
      get { 
        return IsScalar && (Real != null && Real.IsSystem && Real.Name == "DateTime"); 
      } 
    }
    public bool IsTimeSpan { 
      get { 
        return IsScalar && (Real != null && Real.IsSystem && Real.Name == "TimeSpan"); 
      } 
    }
    public bool IsGuid { 
      get { 
        return IsScalar && (Real != null && Real.IsSystem && Real.Name == "Guid"); 
      } 
    }
    public bool IsUri { 
      get { 
        return IsScalar && (Real != null && Real.IsSystem && Real.Name == "Uri"); 
      } 
    }
    /// <summary>
    /// No scalar check, so an array of a system exception type also counts.
    /// </summary>
    public bool IsException {
      get {
        return Real != null && Real.IsSystem && Real.Name.EndsWith("Exception");
      }
    }


    public bool IsBoolean { 
      get { 
        return Real != null && IsScalar && IsSystem && Real.Name == "bool"; 
      } 
    }
    public bool IsChar { 
      get { 
        return Real != null && IsScalar && IsSystem && Real.Name == "char"; 
      } 
    }
    /// <summary>
    /// Integer types only; float and double are covered by IsRealNumeric.
    /// </summary>
    public bool IsNumeric { 
      get { 
        return Real != null && IsScalar && IsSystem && (
            Real.Name == "int" || Real.Name == "uint" || 
            Real.Name == "short" || Real.Name == "ushort" || 
            Real.Name == "long" || Real.Name == "ulong" || 
            Real.Name == "byte" || Real.Name == "sbyte"
          ); 
      } 
    }
    public bool IsSignedNumeric { 
      get { 
        return Real != null && IsScalar && IsSystem && (
            Real.Name == "int" || Real.Name == "short" || 
            Real.Name == "long" || Real.Name == "sbyte"
          );
      } 
    }
    public bool IsUnsignedNumeric { 
      get { 
        return Real != null && IsScalar && IsSystem && (
            Real.Name == "uint" || Real.Name == "ushort" ||
            Real.Name == "ulong" || Real.Name == "byte"
          );
      } 
    }
    public bool IsRealNumeric { 
      get { 
        return Real != null && IsScalar && IsSystem && (Real.Name == "float" || Real.Name == "double"); 
      } 
    }
    public bool IsReferenceForPhp {
      get {
        return false;
      }
    }

    /// <summary>
    /// Links generic arguments first, then rewrites Rust arrays, then resolves this type itself and
    /// binds argument parameters. The early returns keep already linked types and placeholders from
    /// going to the linker again.
    /// </summary>
    public void Link(object cur = null, bool test = false) {
      foreach (GenericArgument garg in GenArgs) {
        // The self check stops endless recursion when a type lists itself as an argument.
        if (garg.ValTyp != null && garg.ValTyp != this) {
          garg.ValTyp.Link(cur, test);
          // A Rust collection holds class values boxed, so that an item may be of a subclass.
          if (cur is IStructNode && (cur as IStructNode).Lang == TargetLang.Rust && garg.ValTyp.Real is UType
            && garg.ValTyp.Real.Typ == TypeKind.Class && garg.ValTyp.ArrayDim == 0 && garg.ValTyp.RustTyp == RustRefType.Default) {
            garg.ValTyp.RustTyp = RustRefType.Box;
          }
          if (garg.ValTyp.RealGenParam != null) {
            garg.RefGen = garg.ValTyp.RealGenParam;
          }
        }
      }
      // For Rust an array becomes List of its element type in place, keeping this type's reference
      // kind: int[] turns into List<int>. The element clone loses every rank, so int[][] also ends
      // up as a single-level List<int> beside the error.
      if (ArrayDim > 0 && cur is IStructNode && (cur as IStructNode).Lang == TargetLang.Rust) {
        if (ArrayDim > 1) {
          (cur as IStructNode).AddError("We are not support arrays by dim > 1 in Rust now.");
        }
        var clone = new ValType(this);
        clone.ArrayDim = 0;
        var nval = new ValType("List");
        nval.GenArgs.Add(new GenericArgument() { Name = "T", ValTyp = clone });
        nval.Link(cur, test);
        nval.RustTyp = this.RustTyp;
        this.CopyFrom(nval);
      }
      // Linked types go on only if they carry arguments their definition does not declare, or if
      // they are the system object type with a Rust object name.
      if (!IsUnlinked) {
        if (GenArgs.Count > 0 && Real != null && Real.GenParams.Count == 0) {
        } else if (Real != null) {
          if (!Real.IsSystem || !IsStdObject || RustObjectName == null) {
            return;
          }
        }
      }
      if (RealGenParam != null) {
        return;
      }
      Global.Linker.LinkValType(this, cur, test);
      // A redirected definition replaces all of this type's fields with the linked redirect
      // target.
      if (Real is SType && (Real as SType).RedirectToType != null) {
        (Real as SType).RedirectToType.Link(null, test);
        CopyFrom((Real as SType).RedirectToType);
        return;
      }
      // Parameters are bound by position only when the counts match, and only where none is set
      // yet. A primitive argument is made nullable for every target except C#, so a linked
      // List<int> holds a nullable int for Java.
      if (Real != null && Real.GenParams.Count == GenArgs.Count && GenArgs.Count > 0) {
        for (int gi = 0; gi < GenArgs.Count; gi++) {
          GenericArgument garg = GenArgs[gi];
          if (garg.RefGen == null) {
            garg.RefGen = Real.GenParams[gi];
            if (garg.ValTyp != null && garg.ValTyp.ArrayDim == 0
              && garg.ValTyp.IsStdPrimitive) {
              if (!(cur is IStructNode) || (cur as IStructNode).Lang != TargetLang.CSharp) {
                garg.ValTyp.IsNullable = true;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Debug text in a fixed order: reference prefix, "event ", name, arguments, [] per rank, "?".
    /// An unresolved nullable RefMut Foo of rank 1 prints "&amp;mut (?)Foo[]?". Arguments are
    /// dropped once the text reaches 100 characters.
    /// </summary>
    public override string ToString() {
      StringBuilder res = new StringBuilder();
      if (RustTyp == RustRefType.Ref) {
        res.Append("&");
      } else if (RustTyp == RustRefType.RefStatic) {
        res.Append("&(static)");
      } else if (RustTyp == RustRefType.RefMut) {
        res.Append("&mut ");
      } else if (RustTyp == RustRefType.Val) {
        res.Append("*");
      }
      if (this.IsEvent) {
        res.Append("event ");
      }
      if (RealGenParam != null) {
        res.Append(RealGenParam);
      } else {
        if (Real == null) {
          res.Append("(?)");
        }
        res.Append(BaseName);
        if (GenArgs.Count > 0 && res.Length < 100) {
          res.Append('<');
          for (int gi = 0; gi < GenArgs.Count; gi++) {
            if (gi > 0) {
              res.Append(", ");
            }
            res.Append(GenArgs[gi].ToString());
          }
          res.Append('>');
        }
      }
      for (int ai = 0; ai < ArrayDim; ai++) {
        res.Append("[]");
      }
      if (this.IsNullable) {
        res.Append("?");
      }
      return res.ToString();
    }

    /// <summary>
    /// Reports undefined types and system types that the target language cannot express.
    /// Interfaces without an error for the language, ignorable types and void are exempt, and only
    /// the first problem is reported.
    /// </summary>
    public void CheckCorrect(IStructNode it) {
      if (this.IsUnlinked) {
        it.AddError(string.Format("Type {0} not defined", this));
        return;
      }
      // The rank error does not stop the checks below.
      if (it.Lang == TargetLang.Rust && ArrayDim > 1) {
        it.AddError("We are not support arrays by dim > 1 in Rust now.");
      }
      SType st = Real as SType;
      if (st == null) {
        return;
      }
      // Interfaces are exempt unless they carry an error for the target language.
      if (st.Typ == TypeKind.Interface && st.GetTargetError(it.Lang) == null) {
        return;
      }
      if (st.IsIgnorable(it.Lang) || st.Name == "void") {
        return;
      }
      if (st.GetTargetError(it.Lang) != null) {
        it.AddError(st.GetTargetError(it.Lang));
        return;
      }
      if (st.GetTargetWarning(it.Lang) != null) {
        it.AddWarning(st.GetTargetWarning(it.Lang));
        return;
      }
      // A type with no name in the target language is an error.
      if (st.GetTargetName(it.Lang, true) == null) {
        it.AddError(string.Format("System type '{0}' not supported in {1}", st.Name, it.Lang));
        return;
      }
    }

    /// <summary>
    /// C# shares the Java writer, and JS and PHP share the Python writer; an undefined language
    /// writes nothing.
    /// </summary>
    public void Generate(StringBuilder res, GenParams pars) {
      if(pars.Lang == TargetLang.Undefined) {
          return;
      }
      if (pars.Lang == TargetLang.Java || pars.Lang == TargetLang.CSharp) {
        _generateJava(res, pars);
      } else if (pars.Lang == TargetLang.Rust) {
        _generateRust(res, pars);
      } else if (pars.Lang == TargetLang.Python || pars.Lang == TargetLang.JS || pars.Lang == TargetLang.PHP) {
        _generatePython(res, pars);
      } else {
        res.AppendFormat("ERROR: gen ValType in {0}", pars.Lang);
      }
    }

    private void _generateRust(StringBuilder res, GenParams pars) {

      // Records each user type written, once.
      if (Real is UType && !pars.UsedTypes.Contains(Real)) {
        pars.UsedTypes.Add(Real);
      }
      // Wrappers and borrow signs are skipped when only the bare type is wanted.
      if (!pars.OutRustPureType) {
        // RefCell types become Rc<RefCell<...>>, also wrapped in Option<...> when marked as a
        // reference. Primitives never get a & sign.
        if (IsRustRefCell) {
          if (IsRustRef) {
            res.Append("Option<");
          }
          res.Append("Rc<RefCell<");
        } else if (RustTyp == RustRefType.Ref || RustTyp == RustRefType.RefStatic) {
          if (!IsPrimitive) {
            if (pars.RustLifetime != null) {
              res.AppendFormat("&'{0} ", pars.RustLifetime);
            } else {
              res.Append("&");
            }
          }
        } else if (RustTyp == RustRefType.RefMut) {
          if (!IsPrimitive) {
            if (pars.RustLifetime != null) {
              res.AppendFormat("&'{0} mut ", pars.RustLifetime);
            } else {
              res.Append("&mut ");
            }
          }
        }
      }
      // ArrayDim is zeroed before the list choice so IsPrimitive and IsRustRef judge the element
      // rather than the array. The element is written by recursion and the rank is restored
      // afterwards. The early return means the RefCell brackets must be closed inside this branch.
      if (ArrayDim > 0) {
        int dim = ArrayDim;
        ArrayDim = 0;
        if (IsPrimitive) {
          res.Append("NListPrim<");
        } else if (IsRustRef) {
          res.Append("NListRef<");
        } else {
          res.Append("NList<");
        }
        Generate(res, pars);
        res.Append(">");
        ArrayDim = dim;
        if (IsRustRefCell) {
          res.Append(IsRustRef ? ">>>" : ">>");
        }
        return;
      } else {
        // Lifetimes b and c are narrowed to a for the name and its arguments, then restored.
        string oldlt = pars.RustLifetime;
        if (oldlt == "b" || oldlt == "c") {
          pars.RustLifetime = "a";
        }
        if (Real != null) {
          Real.GenerateRefFromValType(this, res, pars);
        } else {
          res.Append(BaseName);
        }
        if (GenArgs.Count > 0) {
          res.Append("<");
          for (int gi = 0; gi < GenArgs.Count; gi++) {
            if (gi > 0) {
              res.Append(", ");
            }
            GenArgs[gi].Generate(res, pars);
          }
          res.Append(">");
        }
        pars.RustLifetime = oldlt;
      }
      if (!pars.OutRustPureType && IsRustRefCell) {
        res.Append(IsRustRef ? ">>>" : ">>");
      }
    }

    private void _generateJava(StringBuilder res, GenParams pars) {
      // Outside InExpends, a Java event is written as a list of its handler type; a type that
      // always takes generic arguments gets <Object>.
      if (IsEvent && !pars.InExpends && pars.Lang == TargetLang.Java) {
        pars.OutHilightString(res, "java.util.ArrayList");
        res.Append("<");
        if (Real != null) {
          Real.GenerateRefFromValType(this, res, pars);
          if (Real is SType && (Real as SType).AlwaysGenericCount > 0) {
            pars.OutHilightString(res, "<Object>");
          }
        } else {
          res.Append(BaseName);
        }
        res.Append(">");
        return;
      }
      if (IsEvent && pars.Lang == TargetLang.CSharp) {
        res.Append("event ");
      }
      if (Real != null) {
        Real.GenerateRefFromValType(this, res, pars);
      } else {
        res.Append(BaseName);
      }
      // The C# "?" comes right after the name, ahead of any generic arguments and [] suffixes.
      if (pars.Lang == TargetLang.CSharp && IsNullable) {
        res.Append("?");
      }

      if (GenArgs.Count > 0) {
        // When DocIdentity is set the angle brackets are written as HTML entities.
        res.Append(pars.DocIdentity != null ? "&lt;" : "<");
        bool anyConst = false;
        if (anyConst) {
          res.Append(" ");
        } else {
          for (int gi = 0; gi < GenArgs.Count; gi++) {
            if (gi > 0) {
              res.Append(", ");
            }
            GenArgs[gi].Generate(res, pars);
          }
        }
        res.Append(pars.DocIdentity != null ? "&gt;" : ">");
      }
      for (int ai = 0; ai < ArrayDim; ai++) {
        res.Append("[]");
      }
    }
    private void _generatePython(StringBuilder res, GenParams pars) {
      if (IsEvent && pars.Lang == TargetLang.Java) {
        res.Append("java.util.ArrayList<");
        if (Real != null) {
          Real.GenerateRefFromValType(this, res, pars);
          if (Real is SType && (Real as SType).AlwaysGenericCount > 0) {
            res.Append("<Object>");
          }
        } else {
          res.Append(BaseName);
        }
        res.Append(">");
        return;
      }
      // Arrays drop their element type. Python writes bytearray for bytes and list for everything
      // else. JS writes a typed array for seven element types and plain Array for others such as
      // uint or long. PHP writes " ??? ".
      if (ArrayDim > 0) {
        ValType item = this.GetArrayItemType();
        if (pars.Lang == TargetLang.Python) {
          if (item != null && item.IsStdByte) {
            pars.OutHilightString(res, "bytearray");
            return;
          }
          pars.OutHilightString(res, "list");
        } else if (pars.Lang == TargetLang.JS) {
          if (item != null && item.ArrayDim == 0) {
            if (item.IsSystemName("byte")) {
              pars.OutHilightString(res, "Uint8Array");
              return;
            } else if (item.IsSystemName("sbyte")) {
              pars.OutHilightString(res, "Int8Array");
              return;
            } else if (item.IsSystemName("short")) {
              pars.OutHilightString(res, "Int16Array");
              return;
            } else if (item.IsSystemName("ushort")) {
              pars.OutHilightString(res, "Uint16Array");
              return;
            } else if (item.IsSystemName("int")) {
              pars.OutHilightString(res, "Int32Array");
              return;
            } else if (item.IsSystemName("float")) {
              pars.OutHilightString(res, "Float32Array");
              return;
            } else if (item.IsSystemName("double")) {
              pars.OutHilightString(res, "Float64Array");
              return;
            }
          }
          pars.OutHilightString(res, "Array");
        } else {
          res.Append(" ??? ");
        }
        return;
      }
      if (Real != null) {
        // StringBuilder adds the io library before the name is written.
        if (IsSystemName("StringBuilder")) {
          pars.AddLib("io");
        }
        Real.GenerateRefFromValType(this, res, pars);
      } else {
        res.Append(BaseName);
      }
    }

    /// <summary>
    /// Writes the zero or null value for this type in the target language.
    /// </summary>
    public void GenerateDefaultValue(StringBuilder res, GenParams pars) {
      if (pars.Lang == TargetLang.Rust) {
        if (ArrayDim > 0) {
          res.Append("??? ERROR NULL ARRAY ??? ");
        } else if (IsStdString) {
          // Borrowed strings point at a shared null constant; owned strings call NString::null().
          res.Append(RustTyp == RustRefType.Ref || RustTyp == RustRefType.RefMut ? "&nstring::NULL" : "NString::null()");
        } else if (Real is UType && (Real as UType).SpecTyp == RustSpecType.PsevdoEnum) {
          res.Append("0");
        } else if (IsEnum) {
          res.Append("0");
        } else if (!IsStdPrimitive) {
          if (IsRustRefCell) {
            res.Append("None");
          } else if ((RustTyp == RustRefType.Ref || RustTyp == RustRefType.RefMut) && Real is UType) {
            StringBuilder tmp = new StringBuilder();
            Generate(tmp, pars);
            if (tmp.ToString().Contains("dyn ")) {
              res.AppendFormat("{0}_NULL.as_{1}()", (Real as UType).Name.ToUpper(), (Real as UType).Name.ToLower());
            } else {
              res.AppendFormat("&{0}_NULL", (Real as UType).Name.ToUpper());
            }
          } else {
            Generate(res, pars);
            // Strips the outermost generic argument list before "::null()". For "A<B<C>>" the
            // backward scan counts '>' up and '<' down and cuts where the count goes below zero,
            // leaving "A::null()".
            if (res[res.Length - 1] == '>') {
              int gendeth = 0;
              for (int ri = res.Length - 2; ri >= 0; ri--) {
                if (res[ri] == '>') {
                  gendeth += 1;
                } else if (res[ri] == '<') {
                  gendeth -= 1;
                  if (gendeth < 0) {
                    res.Length = ri;
                    break;
                  }
                }
              }
            }
            res.Append("::null()");
          }

        } else if (IsBoolean) {
          pars.OutHilightString(res, "false");
        } else if (IsChar) {
          res.Append("'\\u{0000}'");
        } else if (IsRealNumeric) {
          res.Append("0.0");
        } else {
          res.Append("0");
        }
      } else {
        // Only non-array numbers, bools and chars get a value literal. Everything else, including
        // strings, arrays and a C# char, falls through to the language's null.
        if (ArrayDim == 0) {
          if (IsNumeric || IsRealNumeric) {
            // Java short and ushort need a cast, giving (short)0.
            if (pars.Lang == TargetLang.Java && (IsSystemName("short") || IsSystemName("ushort"))) {
              res.Append("(short)0");
            } else {
              res.Append("0");
            }
            return;
          }
          if (IsBoolean) {
            pars.OutHilightString(res, pars.Lang == TargetLang.Python ? "False" : "false");
            return;
          }
          if (IsSystemName("char")) {
            if (pars.Lang == TargetLang.Java) {
              res.Append("(char)0");
              return;
            } else if (pars.Lang == TargetLang.JS) {
              res.Append("'\\0'");
              return;
            } else if (pars.Lang == TargetLang.Python) {
              res.Append("'\\x00'");
              return;
            }
          }
        }
        if (pars.Lang == TargetLang.Python) {
          pars.OutHilightString(res, "None");
        } else if (pars.Lang == TargetLang.PHP) {
          pars.OutHilightString(res, "NULL");
        } else {
          pars.OutHilightString(res, "null");
        }
      }
    }

    
  }
}
