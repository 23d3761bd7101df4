using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace VelraVex
{
  ///<summary>Operation that converts a value to a given type. It is used to cast, to check that the value belongs to the type and to
  ///convert (under control of the type of the value that is being casting) a value to another type.</summary>

  public class ExpressionTotype : Expression
  {
    ///<summary>Type of conversion.</summary>
    public enum TTOper
    {
      Undefined = 0,
      ///<summary>Using cast. Example: (int32)x</summary>
      Cast = 1,
      ///<summary>Check is a value belongs to a type. Example: if (x is Car) ...</summary>
      Is = 2,
      ///<summary>Try to convert a value to the casting type. This operation is able to convert simple types. </summary>
      ///<example>
      ///  Convert int (or any numeric* type) to bool.
      /// <code>
      ///   bool e = (bool)res.ConvertFrom(args[0]);  // C#
      ///   $e = Utils::asObjectBool($res->convertFrom($args[0])); // PHP
      ///   e = e instanceof Boolean ? (Boolean)e : Boolean.valueOf(null != e && !"0".equals(e) && !"false".equals(e)); // Java
      /// </code>
      ///  Convert int 1,2,3 to true and 0,4 to false. Another will be error.
      /// <code>
      ///   bool e = res.ConvertFrom(args[0]) as bool? ?? false; // C#
      ///   $e = Utils::asObjectBool($res->convertFrom($args[0]), true, false, true); // PHP
      ///   e = e instanceof Boolean ? (Boolean)e : Boolean.valueOf(null != e && !"0".equals(e) && !"false".equals(e)); // Java
      /// </code>
      ///  Convert class to string.
      /// <code>
      ///   string e2 = Form1.ConvertFrom(args[0]) as string ?? ""; // C#
      ///   $e2 = Utils::asString($x->convertFrom($args[0])); // PHP
      ///   e2 = Utils.asString(e2); // Java
      /// </code>
      /// 
      ///  Convert int to enum item.
      /// <code>
      ///   Align a = (Align)(args[0]); // C#
      ///   $a = $args[0]->value(); // PHP
      ///   a = Align.valueOf((int) args[0]); // Java
      /// </code>
      /// </example>
      As = 3
    }

    ///<summary>Argument of casting.
    ///<para>It can be any expression that returns a value.</para>
    ///</summary>

    Expression m_Arg;

    ///<summary>Type of operation.</summary>
    public TTOper Oper = TTOper.Cast;

    ///<summary>The type that need to cast, convert or check. The type defines algorithm of the operation.
    ///<para>The type can be simple type or class in program. If we cast to class type, the value must belong to the type or to one of
    ///his descendants. It will be error if the value is instance of another class and exception in run time if the value is Null.</para>
    ///For example:
    ///<code>
    ///  string st;
    ///  double d;
    ///  st = d as string;  // error in runtime as string
    ///  st = d.ToString(); // C#
    ///  st = (string)d;    // as string for runtime or run string()
    ///  st = (string)d;    // string with conversion
    ///</code>
    ///  Additional example
    ///<code>
    ///  int i;
    ///  double d;
    ///  i = (int)d;        // = Math.Truncate(d), toward zero also when d &lt;0
    ///</code>
    ///</summary>
    public ValType ToType;

    ///<summary>Source language code for booleand flag that casting will check overflow.</summary>
    public int IsChecked;

    public bool IsImplicit;

    ///<summary>Create new Totype expression.</summary>
    ///<param name="tot">Type that is the result of the operation.</param>
    ///<param name="arg">Argument of the operation.</param>
    public ExpressionTotype(ValType tot, Expression arg = null)
    {
      ToType = tot;
      if (arg != null) Arg = arg;
    }

    ///<summary>Argument of the operation. It can be null.
    ///<para>Warning! It is private field.</para>
    ///</summary>
    public Expression Arg
    {
      get { return m_Arg; }
      set
      {
        m_Arg = value;
        if (m_Arg != null) m_Arg.Owner = this;
      }
    }

    public override Expression Clone()
    {
      // ToType is copied so that later changes made to it during generation, such as RustTyp or
      // IsNullable, do not reach the clone. IsImplicit is not copied.
      ExpressionTotype ee = new ExpressionTotype(new ValType(ToType), null);
      if (Arg != null) ee.Arg = Arg.Clone();
      ee.Oper = Oper;
      ee.IsChecked = IsChecked;
      return ee;
    }

    public override IMemberMethod GetSetMethod(bool get, TargetLang lng)
    {
      if (Arg != null)
        return Arg.GetSetMethod(get, lng);

      return null;
    }

    public override void GetAllExpressions(System.Collections.Generic.List<Expression> res)
    {
      res.Add(this);
      if (Arg != null) Arg.GetAllExpressions(res);
    }

    public override void GetLvalExpressions(List<ExpressionOper> res, IStructNode it)
    {
      if (Arg != null) Arg.GetLvalExpressions(res, it);
    }

    public override void GetScriptImportTypes(System.Collections.Generic.List<UType> res, IStructNode it)
    {
      base.GetScriptImportTypes(res, it);
      if (Arg != null)
        Arg.GetScriptImportTypes(res, it);

      // A null argument needs no import of the target type. Inside a "new" expression the owner
      // handles the import itself.
      if (Arg is ExpressionNull) return;

      if (ToType != null && ToType.Real is UType)
      {
        if (Owner is ExpressionNew) return;
        if (!res.Contains(ToType.Real as UType))
          res.Add(ToType.Real as UType);
      }
    }

    public override void  GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
    {
      base.GetTypesAndMembers(res);
      if (Arg != null)
        Arg.GetTypesAndMembers(res);

      if (ToType != null && ToType.Real != null && !res.ContainsKey(ToType.Real))
        res.Add(ToType.Real, new List<IMember>());
    }

    public override bool IsSimple(GenParams pars)
    {
      // Only Rust treats a cast as simple, so no brackets are put around it there. In the other
      // languages it is bracketed when it is the operand of another expression.
      return (pars.Lang == TargetLang.Rust);
    }

    /// <summary>
    /// Return sets ToType as a value type in operations of the expression.
    /// </summary>
    public override ValType ValTyp
    {
      get
      {
        // "is" always yields bool. The bool type is created once and kept in the base. Assignments
        // to ValTyp are ignored, so the result type always comes from ToType or Oper.
        if (Oper == TTOper.Is)
        {
          if (base.ValTyp == null) base.ValTyp = new ValType("bool");
          return base.ValTyp;
        }

        return ToType;
      }

      set
      {
      }
    }

    public override Expression Correct(IStructNode it, bool left = false)
    {
      if (Arg != null)
        Arg = Arg.Correct(it, false);

      if (ToType == null) return this;

      ToType.Link(it, false);
      if (ToType.Real == null && ToType.RealGenParam == null)
      {
        it.AddError("Type " + ToType + " not linked");
        return this;
      }

      if (Arg == null || Arg.ValTyp == null) return this;
      if (it.Lang == TargetLang.CSharp)
      {
        // The C# output keeps every cast written out. IsImplicit makes the C#-style
        // generator print it even when the two types are equal.
        IsImplicit = true;
        return this;
      }

      if (Arg.ValTyp.IsSystemName("void"))
        it.AddError("Can't convert from void to " + ToType);
      // A class that defines a conversion operator to a simple type is rewritten as an explicit
      // static call, Type.op(arg). The cast node is kept around that call.
      if (Oper == TTOper.Cast && Arg.ValTyp.Real is UType && Arg.ValTyp.ArrayDim == 0 && ToType.Real is SType)
      {
        IMemberMethod mm = (Arg.ValTyp.Real as UType).FindOverlayMethod(ToType);  // implicit or explicit "operator VT(S v)"
        if (mm != null)
        {
          ExpressionMethod em = new ExpressionMethod() { Real = mm, ValTyp = mm.ValTyp };
          em[0] = new MethodArgument(Arg);
          Arg = new ExpressionPoint() { Left = new ExpressionType() { ValTyp = new ValType(Arg.ValTyp) }, Right = em };
        }
      }
      // For Rust, a cast wrapped directly around another cast to the same type is flattened so the
      // nested conversion is not generated twice.
      if (it.Lang == TargetLang.Rust && Arg is ExpressionTotype && ValType.IsEquals(ToType, Arg.ValTyp, true))
        Arg = (Arg as ExpressionTotype).Arg;

      return this;
    }  // Correct()

    public override Expression Replace(Expression old, Expression ne)
    {
      if (Arg != null)
        Arg = Arg.Replace(old, ne);
      return base.Replace(old, ne);
    }

    public override void GetMethodsWithRefOutArguments(List<ExpressionMethod> res)
    {
      if (Arg != null)
        Arg.GetMethodsWithRefOutArguments(res);
    }

    public override void GetExceptions(List<IType> ex, List<IMemberMethod> mem)
    {
      if (Arg != null) Arg.GetExceptions(ex, mem);
    }

    public override string ToString()
    {
      return Arg + " " + Oper + " " + ToType;
    }

    public static void GenerateWithConversion(IExpression arg, ValType typ, StringBuilder res, GenParams pars)
    {
      if (!(arg is Expression)) { res.Append("ERROR CONV (NULL)"); return; }
      // With no type information, or for C#, the argument is written as it is.
      if (((IHasValueType)arg).ValTyp == null || typ == null || pars.Lang == TargetLang.CSharp)
      {
        ((IGenerable)arg).Generate(res, pars);
        return;
      }
      if (ValType.IsEquals(typ, ((IHasValueType)arg).ValTyp, false))
      {
        // In Rust, equal types still go through a conversion node for strings and RefCell values,
        // so clones and references are added. Both empty branches fall through to that conversion.
        if (pars.Lang == TargetLang.Rust && typ.IsStdString && (arg is ExpressionConstant || !typ.IsRustRef))
        { }
        else if (pars.Lang == TargetLang.Rust && typ.IsRustRefCell && !(arg is ExpressionNew)) 
        { }
        else
        {
          ((IGenerable)arg).Generate(res, pars);
          return;
        }
      }
      // A clone is wrapped, so the new node's Correct and Generate do not take ownership of arg or
      // change it.
      ExpressionTotype act = new ExpressionTotype(typ, (arg as Expression).Clone());
      act.Generate(res, pars);
    }

    public override void Generate(StringBuilder res, GenParams pars)
    {
      // A bool made a string reads as bool's ToString() says; Rust does this where it converts
      // other values to strings, after the borrow it may need.
      if (pars.Lang != TargetLang.CSharp && pars.Lang != TargetLang.Rust && _generateBoolToString(res, pars))
        return;
      if (pars.Lang == TargetLang.Java)
      {
        _generateJava(res, pars);
        return;
      }
      if (pars.Lang == TargetLang.CSharp)
      {
        _generateCSharp(res, pars);
        return;
      }
      if (pars.Lang == TargetLang.Python)
      {
        _generatePython(res, pars);
        return;
      }
      if (pars.Lang == TargetLang.JS)
      {
        _generateJS(res, pars);
        return;
      }
      if (pars.Lang == TargetLang.PHP)
      {
        _generatePHP(res, pars);
        return;
      }
      if (pars.Lang == TargetLang.Rust)
      {
        _generateRust(res, pars);
        return;
      }
      res.AppendFormat("[totype] not supported in {0}", pars.Lang);
    }

    /// <summary>
    /// A bool made a string goes through bool's ToString() description, so it reads True/False as
    /// in C#; false when this node is no such conversion.
    /// </summary>
    bool _generateBoolToString(StringBuilder res, GenParams pars)
    {
      if (Oper == TTOper.Is || Oper == TTOper.As || ToType == null || !ToType.IsStdString || Arg == null || Arg.ValTyp == null || !Arg.ValTyp.IsBoolean)
        return false;
      m_StartOfGenPos = res.Length;
      (Arg.ValTyp.Real as SysType).FindMethod("ToString", 0).GetTarget(pars.Lang).GenerateCall(res, pars, Arg, new List<IExpression>(), null);
      return true;
    }

    void _outArgInBr(IExpression expr, StringBuilder res, GenParams pars)
    {
      // Complex arguments are put in brackets so that a suffix like ".clone()" or " as T" binds to
      // the whole expression; so is a Rust cast, which counts as simple elsewhere.
      bool br = !expr.IsSimple(pars) || (pars.Lang == TargetLang.Rust && expr is ExpressionTotype);
      if (br) { res.Append("("); }
      expr.Generate(res, pars);
      if (br) { res.Append(")"); }
    }

    void _generateCSharp(StringBuilder res, GenParams pars)
    {
      // (arg) as vt
      // arg is vt
      m_StartOfGenPos = res.Length;
      if (Oper == TTOper.Is || Oper == TTOper.As)
      {
        _outArgInBr(Arg, res, pars);
        res.Append(Oper == TTOper.As ? " as " : " is ");
        ToType.Generate(res, pars);
        return;
      }
      if (ToType != null && (IsImplicit || !ValType.IsEquals(Arg.ValTyp, ToType, false)) && !(Arg is ExpressionNull))
      {
        res.Append("("); ToType.Generate(res, pars); res.Append(")");
        _outArgInBr(Arg, res, pars);
      }
      else
      {
        Arg.Generate(res, pars);
      }
    }  // _generateCSharp()

    void _generateRust(StringBuilder res, GenParams pars)
    {
      m_StartOfGenPos = res.Length;
      if (Arg == null) return;
      // A nested cast to the same type is dropped. This assigns Arg, so it changes the tree during
      // generation, not only the output.
      if (Arg is ExpressionTotype && ValType.IsEquals(ToType, Arg.ValTyp, true))
        Arg = (Arg as ExpressionTotype).Arg;
      if (ToType == null || Arg.ValTyp == null)
      {
        Arg.Generate(res, pars);
        return;
      }
      if (Arg is ExpressionNull)
      {
        ToType.GenerateDefaultValue(res, pars);
        return;
      }
      // A class value put into a collection: boxed as a trait object when the class has
      // subclasses (see UserType.GenerateRefFromValType), else as it is.
      if (ToType.RustTyp == RustRefType.Box && ToType.Real is UserType && Arg.ValTyp.RustTyp != RustRefType.Box)
      {
        bool boxed = (ToType.Real as UserType).RustChildClasses.Count > 0;
        if (boxed) res.Append("Box::new(");
        Arg.Generate(res, pars);
        if (boxed) res.Append(")");
        return;
      }

      if (Oper == TTOper.Is)
      {
        if (Arg.ValTyp.IsStdObject)
        {
          _outArgInBr(Arg, res, pars);
          res.AppendFormat(".is_class(\"");
          pars.OutRustPureType = true;
          ToType.Generate(res, pars);
          pars.OutRustPureType = false;
          res.Append("\")");
          return;
        }
        if (ToType.Real is UType && Arg.ValTyp.Real is UType)
        {
          _outArgInBr(Arg, res, pars);
          res.AppendFormat(".is_class(\"{0}\")", (ToType.Real as ITargetNameable).TargetName);
          return;
        }
      }

      if (Arg is ExpressionOper && (Arg as ExpressionOper).Typ == NOpers.QQ)
      {
        ExpressionOper oo = Arg as ExpressionOper;
        // "a ?? b ?? c" becomes a chain of Rust if/else blocks. Each operand but the last is
        // tested with is_null(), and the last one is the final else. Example: 3 operands give two
        // tests and one final else.
        for (int i = 0; i < oo.ArgsCount - 1; i++)
        {   // a ?? b ?? c
          res.Append("if !");
          _outArgInBr(oo[i], res, pars);
          res.Append(".is_null() { ");
          GenerateWithConversion(oo[i], ToType, res, pars);
          // The final else branch is written only on the second-to-last pass, when i + 2 equals
          // ArgsCount.
          if (i + 2 == oo.ArgsCount)
          {
            res.Append(" } else { ");
            GenerateWithConversion(oo[i + 1], ToType, res, pars);
            res.Append(" }");
          }
          else
            res.Append(" } else ");
        }
        return;
      }
      // For a conditional expression, each branch is converted to the target type on its own,
      // because a cast cannot be put around a Rust if expression.
      if (Arg is ExpressionQuestion)
      {
        ExpressionQuestion qq = Arg as ExpressionQuestion;
        res.Append("if ");
        qq.Cond.Generate(res, pars);
        res.Append(" { ");
        GenerateWithConversion(qq.Var1, ToType, res, pars);
        res.Append(" } else { ");
        GenerateWithConversion(qq.Var2, ToType, res, pars);
        res.Append(" }");
        return;
      }
      // not ? is new value
      // &str to &str
      if (ToType.IsStdString && Arg.ValTyp.IsStdString)
      {
        if (!ToType.IsRustRef)
        {
          _outArgInBr(Arg, res, pars);
          // NString -> &str
          if (res[res.Length - 1] == ')' && res.ToString().EndsWith(".to_nstring()")) return;
          // Rc<&str> -> &str
          if (res[res.Length - 1] == ')' && res.ToString().EndsWith(".clone()")) return;
          // An owned string returned by a method call or an operator is a fresh value and needs no
          // clone.
          if (!Arg.ValTyp.IsRustRef) {
            if (Arg is ExpressionMethod) return;
            if (Arg is ExpressionOper) return;
          }
          if (!pars.NoRustClone) res.Append(".clone()");
        }
        else 
        {
          if (Arg.ValTyp.RustTyp != RustRefType.Ref && Arg.ValTyp.RustTyp != RustRefType.RefMut)
          {
            // Rc<&str> -> &RefCell<str>
            ExpressionTotype tt = Arg as ExpressionTotype;
            if (tt != null && tt.Arg.ValTyp.IsStdString)
            {
              if (tt.Arg.ValTyp.RustTyp == RustRefType.Ref || tt.Arg.ValTyp.RustTyp == RustRefType.RefMut)
              {
                tt.Arg.Generate(res, pars);
                return;
              }
            }
            // OutRustRef asks the argument's generator to write a reference. It is cleared by
            // whichever generator uses it, for example at the "&" output for string conversion
            // below.
            pars.OutRustRef = true;
            Arg.Generate(res, pars);
          }
          else
            Arg.Generate(res, pars);
        }
        return;
      }
      // TYPE to &str
      if (ToType.IsStdString)
      {
        // Either the target is a reference or an outer caller asked for one. In both cases the
        // flag is used up here so it does not leak into the nested argument.
        if (ToType.IsRustRef || pars.OutRustRef) {
          res.Append("&");
          pars.OutRustRef = false;
        }
        if (_generateBoolToString(res, pars))
          return;
        if (Arg.ValTyp.IsEnum)
        {
          pars.IsEnumItem = true;
          Arg.ValTyp.Generate(res, pars);
          pars.IsEnumItem = false;
          res.Append("::to_nstring(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
        if (Arg.ValTyp.IsPsevdoEnum)
        {
          // The pseudo-enum type is recorded in UsedTypes, without duplicates, so the helper that
          // supplies its to_nstring function is imported.
          if (!pars.UsedTypes.Contains(Arg.ValTyp.Real)) pars.UsedTypes.Add(Arg.ValTyp.Real); ;
          res.AppendFormat("{0}::to_nstring(", (Arg.ValTyp.Real as ITargetNameable).TargetName.ToLower());
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
        if (Arg.ValTyp.IsStdPrimitive)
        {
          res.Append("NString::from_string(&");
          _outArgInBr(Arg, res, pars);
          res.Append(".to_string())");
          return;
        }
        _outArgInBr(Arg, res, pars);
        res.Append(".to_nstring()");
        return;
      }
      // Class1 as ClassBase
      if (ToType.IsStdObject && ToType.Real is UType)
      {
        // Object upcasts use a from_<field> constructor on the target. The first field of the
        // target whose type equals the argument type is picked. If no field matches, the argument
        // is written as it is.
        foreach (IMember mem in (ToType.Real as UType).Members)
          if (mem is UMemberField)
          {
            UMemberField mf = mem as UMemberField;
            if (ValType.IsEquals(Arg.ValTyp, mf.ValTyp, true))
            {   // class of;  None if class of is null
              res.AppendFormat("{0}::from_{1}(", (ToType.Real as ITargetNameable).TargetName, (mf as ITargetNameable).TargetName);
              GenerateWithConversion(Arg, mf.ValTyp, res, pars);
              res.Append(")");
              return;
            }
          }
        Arg.Generate(res, pars);
        return;  // can't compile
      }
      // class where is typecast to class { class1: Option<Rc<RefCell<Class1>>> }
      if (Arg.ValTyp.IsStdObject && Arg.ValTyp.Real is UType)
      {
        // A downcast from an object reads the first field of the argument class whose type equals
        // the target type. If no field matches, the argument is written unchanged.
        foreach (IMember mem in (Arg.ValTyp.Real as UType).Members)
          if (mem is UMemberField)
          {
            UMemberField mf = mem as UMemberField;
            if (ValType.IsEquals(ToType, mf.ValTyp, true))
            {   // arg.class1 .clone() : if is null None else clone
              ExpressionPoint ee = new ExpressionPoint() { Left = Arg.Clone(), Right = new ExpressionVar() { Real = mf, ValTyp = new ValType(mf.ValTyp) } };
              if (mf.ValTyp.IsRustRefCell)
              {
                // The target takes the field's reference kind when it is not already a reference.
                // This changes ToType itself, so later generation of this node will see the new
                // kind.
                if (!ToType.IsRustRef)
                  ToType.RustTyp = mf.ValTyp.RustTyp;
                ee.Generate(res, pars);
              } else
                 GenerateWithConversion(ee, mf.ValTyp, res, pars); // MyNode -> result node
              return;
            }
          }
        Arg.Generate(res, pars);
        return;  // can't compile
      }
      // MyClass to value
      if (ToType.IsEnum || ToType.IsPsevdoEnum)
      {
        // An enum whose numeric storage type equals the argument's type, or the reverse case
        // below, is written without any conversion.
        if (ValType.IsEquals(ToType.EnumNumType, Arg.ValTyp, false)) {
          Arg.Generate(res, pars);
          return;
        }
      }
      if (Arg.ValTyp.IsEnum || Arg.ValTyp.IsPsevdoEnum)
      {
        if (ValType.IsEquals(ToType, Arg.ValTyp.EnumNumType, false))
        {
          Arg.Generate(res, pars);
          return;
        }
      }

      if (ToType.BaseName == "IEnumerable" || ToType.BaseName == "ICollection")
      {
        if (Arg.ValTyp.Real != null && Arg.ValTyp.Real.ArrayItemType != null)
        {
          if (ToType.RustTyp == RustRefType.Ref && Arg.ValTyp.RustTyp != RustRefType.Ref)
            pars.OutRustRef = true;
          else if(ToType.RustTyp == RustRefType.Val)
          {
            if (Arg.ValTyp.RustTyp == RustRefType.Ref || Arg.ValTyp.RustTyp == RustRefType.RefMut)
              res.Append("*");
          }
          Arg.Generate(res, pars);
          return;
        }
      }
      // A Rust char cannot be cast from every integer, so the value is widened to i32 and passed
      // to a helper.
      if (ToType.IsStdChar && Arg.ValTyp.IsNumeric)
      {
        res.Append("utils::int_to_char(");
        _outArgInBr(Arg, res, pars);
        res.Append(" as i32)");
        return;
      }
      if (ToType.IsPrimitive && ValType.IsEquals(ToType, Arg.ValTyp, true))
      {
        Arg.Generate(res, pars);
        return;
      }

      if (ToType.IsOneDimArray && Arg.ValTyp.IsOneDimArray && ValType.IsEquals(ToType.GetArrayItemType(), Arg.ValTyp.GetArrayItemType(), false))
      {
        if (!ToType.IsRustRef) { // Rc<&[String]> -> Vec<String>
          if (Arg is ExpressionNew || Arg is ExpressionNull || !Arg.ValTyp.IsRustRef)
            Arg.Generate(res, pars);
          else {
            _outArgInBr(Arg, res, pars);
            res.Append(".clone()");
          }
        } else {
          if (!Arg.ValTyp.IsRustRef) {
            res.Append("&");
            if (ToType.RustTyp == RustRefType.RefMut) res.Append("mut ");
            _outArgInBr(Arg, res, pars);
            return;
          }
          else
            Arg.Generate(res, pars);
        }
        return;
      }

      // "this" is left out because self must not be given an extra borrow or clone. Stream targets
      // also accept any argument whose base type includes Stream.
      if (Arg.ToString() != "this" && (ValType.IsEquals(ToType, Arg.ValTyp, true) || (ToType.BaseName == "Stream" && Arg.ValTyp.HasRealBasetype(ToType))))
      {
        if (ToType.RustTyp == RustRefType.Ref && Arg.ValTyp.RustTyp == RustRefType.RefMut)
        {
          Arg.Generate(res, pars);
          return;
        }
        if (!Arg.ValTyp.IsRustRef && ToType.RustTyp == RustRefType.Ref)
        {
          if (Arg.ValTyp.IsRustRefCell)
          {
            // A RefCell handle passed by reference is copied with Rc::clone and wrapped in Some,
            // not borrowed with "&".
            res.Append("Some(Rc::clone(&");
            _outArgInBr(Arg, res, pars);
            res.Append("))");
            return;
          }
          res.Append("&");
          _outArgInBr(Arg, res, pars);
          return;
        }
        if (!Arg.ValTyp.IsRustRef && ToType.RustTyp == RustRefType.RefMut)
        {
          res.Append("&mut ");
          _outArgInBr(Arg, res, pars);
          return;
        }
        if (ValType.IsEquals(ToType, Arg.ValTyp, false))
        {
          if (ToType.IsRustRefCell) // Field1(Option<Rc<RefCell<TypeXml>>>)
          {
            // Inside a return statement the field is borrowed. In other places it is copied
            // through utils::clone_opt_ref.
            if (pars.InReturn)      // Some(Rc::clone(self.Field1.as_ref().unwrap()));
            {
              res.Append("&");
              _outArgInBr(Arg, res, pars);
            }
            else
            {
              res.Append("utils::clone_opt_ref(&");
              _outArgInBr(Arg, res, pars);
              res.Append(")");
            }
          }
          else
            Arg.Generate(res, pars);
          return;
        }
        if (!ToType.IsPrimitive && ToType.RustTyp == RustRefType.RefMut)
          pars.RustGetMut = true;
        Arg.Generate(res, pars);
        pars.RustGetMut = false;
        return;
      }
      // ExpressionArray2D  ToType = Vec<&[&str]>
      // ExpressionArray1D  ToType = Vec<&str>
      if (ToType.Real is UType && ToType.RustTyp != RustRefType.Val && Arg.ValTyp.Real is UType)
      {
        _outArgInBr(Arg, res, pars);
        if (ToType.IsRustRefCell)
        {   // Rc<Element> -> Rc<Node>         (((t1 as &mut Type1).type as &mut Rc<RefCell<dyn Type>>).borrow()
          return;
        }
        // Rc<Element> -> &Node
        if (ToType.RustTyp == RustRefType.RefMut)
          res.AppendFormat(".as_mut_{0}()", (ToType.Real as UType).Name.ToLower());
        else
          res.AppendFormat(".as_{0}()", (ToType.Real as UType).Name.ToLower());
        return;
      }
      // A numeric constant takes the target type as a suffix. Example: 5 cast to u8 becomes "5u8".
      if (ToType.IsNumeric && Arg.ValTyp.IsNumeric && Arg is ExpressionConstant)
      {
        _outArgInBr(Arg, res, pars);
        ToType.Generate(res, pars);
        return;
      }

      // When the Rust spellings of the two types are the same, the "as" cast is left out, because
      // the types match in the output even if they differ in the model. A value given as object,
      // which has no Rust type (Console.WriteLine(object) formats it with "{}"), is written as it is.
      StringBuilder ta = new StringBuilder();
      Arg.ValTyp.Generate(ta, pars);
      StringBuilder bb = new StringBuilder();
      ToType.Generate(bb, pars);
      if (ta.ToString() == bb.ToString() || ToType.IsStdObject)
      {
        Arg.Generate(res, pars);
        return;
      }
      Arg.Generate(res, pars);
      res.Append(" as ");
      ToType.Generate(res, pars);
    } // _generateRust()

    void _generatePHP(StringBuilder res, GenParams pars)
    {
      // (arg) as vt
      // arg is vt
      m_StartOfGenPos = res.Length;
      if (Oper == TTOper.Is)
      {
        if (ToType.IsStdString)
        {
          res.Append("is_string(");
          Arg.Generate(res, pars);
          res.Append(')');
        }
        else if (ToType.IsNumeric && ToType.ArrayDim == 0)
        {
          res.Append("is_int(");
          Arg.Generate(res, pars);
          res.Append(')');
        }
        else if (ToType.IsRealNumeric && ToType.ArrayDim == 0)
        {
          res.Append("is_float(");
          Arg.Generate(res, pars);
          res.Append(')');
        }
        else if (ToType.IsSystemName("bool") && ToType.ArrayDim == 0)
        {
          res.Append("is_bool(");
          Arg.Generate(res, pars);
          res.Append(')');
        }
        else
        {
          if (Arg != null)
            Arg.Generate(res, pars);
          res.Append(" instanceof ");
          ToType.Generate(res, pars);
        }
        return;
      }
      if (Oper == TTOper.As)
      {   // Bad code in return number;
        // Inside member access the "as" is left out. The helper call would break the chain because
        // it returns a plain value.
        if (Owner is ExpressionPoint)
          Arg.Generate(res, pars);
        else if (Owner is ExpressionOper && (Owner as ExpressionOper).Typ == NOpers.Bracket && Owner.Owner is ExpressionPoint)
          Arg.Generate(res, pars);
        else if (ToType.IsStdString)
        {
          res.Append("Utils::asObjectString(");
          Arg.Generate(res, pars);
          res.Append(')');
        }
        else if (ToType.IsNumeric && ToType.ArrayDim == 0)
        {
          res.Append("Utils::asObjectInt(");
          Arg.Generate(res, pars);
          res.Append(')');
        }
        else if (ToType.IsRealNumeric && ToType.ArrayDim == 0)
        {
          res.Append("Utils::asObjectFloat(");
          Arg.Generate(res, pars);
          res.Append(')');
        }
        else if (ToType.IsSystemName("bool") && ToType.ArrayDim == 0)
        {
          res.Append("Utils::asObjectBool(");
          Arg.Generate(res, pars);
          res.Append(')');
        }
        else
        {
          res.Append("Utils::asObjectOrNull(");
          Arg.Generate(res, pars);
          res.Append(", '");
          ToType.Generate(res, pars);
          res.Append("')");
        }
        return;
      }
      if (Arg == null) return;

      if (ToType == null)
      {
        Arg.Generate(res, pars);
        return;
      }
      // Results of Enum.Parse are already enum values and are not converted again.
      if (Arg.ValTyp != null && ToType.IsEnum  && ToType.ArrayDim == 0 && !Arg.ValTyp.IsEnum && !Arg.ToString().StartsWith("[Enum].[Parse"))
      {
        _convertToEnum(ToType.Real as UType, Arg, res, pars);
        return;
      }
      if (ToType.IsNumeric && Arg.ValTyp != null)
      {
        if (Arg.ValTyp.IsEnum)
        {
          Arg.Generate(res, pars);
          res.Append("->value()");
          return;
        }
        if (Arg.ValTyp.IsStdChar)
        {
          res.Append("Utils::CharToCode(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
        if (Arg.ValTyp.IsRealNumeric)
        {
          // An integer cast truncates toward zero in C#, as intval() does.
          res.Append("intval(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
      }
      if (ToType.IsStdChar || ToType.IsStdString)
        if (Arg.ValTyp != null && Arg.ValTyp.IsNumeric && ToType.IsStdChar)
        {
          res.Append("Utils::CodeToChar(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
      // Operands of a string are bracketed, since "." binds tighter than comparisons and the
      // ternary.
      if (ToType.IsStdString)
        _outArgInBr(Arg, res, pars);
      else
        Arg.Generate(res, pars);
    } // _generatePHP()

    void _generateJS(StringBuilder res, GenParams pars)
    {
      m_StartOfGenPos = res.Length;
      if (Oper == TTOper.Is)
      {
        if (ToType.IsStdString)
        {
          res.Append("(typeof ");
          if (Arg != null) Arg.Generate(res, pars);
          res.Append(" === 'string' || ");
          if (Arg != null) Arg.Generate(res, pars);
          res.Append(" instanceof String)");
          return;
        }
        if (ToType.IsBoolean)
        {
          res.Append("(typeof ");
          if (Arg != null) Arg.Generate(res, pars);
          res.Append(" === 'boolean' || ");
          if (Arg != null) Arg.Generate(res, pars);
          res.Append(" instanceof Boolean)");
          return;
        }
        if (ToType.IsNumeric || ToType.IsRealNumeric)
        {
          res.Append("(typeof ");
          if (Arg != null) Arg.Generate(res, pars);
          res.Append(" === 'number' || ");
          if (Arg != null) Arg.Generate(res, pars);
          res.Append(" instanceof Number)");
          return;
        }
        if (Arg != null)
          Arg.Generate(res, pars);
        res.Append(" instanceof ");
        ToType.Generate(res, pars);
        return;
      }
      if (Oper == TTOper.As)
      {   // Bad code in return number;
        if (Owner is ExpressionPoint)
          Arg.Generate(res, pars);
        else if (Owner is ExpressionOper && (Owner as ExpressionOper).Typ == NOpers.Bracket && Owner.Owner is ExpressionPoint)
          Arg.Generate(res, pars);
        else if (ToType.IsStdString)
        {
          res.Append("Utils.asString(");
          Arg.Generate(res, pars);
          res.Append(')');
        }
        else if (ToType.IsNumeric || ToType.IsRealNumeric)
        {
          res.Append("Utils.asNumber(");
          Arg.Generate(res, pars);
          res.Append(')');
        }
        else if (ToType.IsBoolean)
        {
          res.Append("Utils.asBoolean(");
          Arg.Generate(res, pars);
          res.Append(')');
        }
        else if (ToType.ArrayDim > 0)
        {
          res.Append("Utils.asArray(");
          Arg.Generate(res, pars);
          res.Append(')');
        }
        else
        {
          res.Append("Utils.as(");
          Arg.Generate(res, pars);
          res.Append(", ");
          ToType.Generate(res, pars);
          res.Append(')');
        }
        return;
      }
      if (Arg == null) return;

      if (ToType == null)
      {
        Arg.Generate(res, pars);
        return;
      }
      if (Arg.ValTyp != null && ToType.IsEnum && ToType.ArrayDim == 0 && !Arg.ValTyp.IsEnum && !Arg.ToString().StartsWith("[Enum].[Parse"))
      {
        _convertToEnum(ToType.Real as UType, Arg, res, pars);
        return;
      }
      if (ToType.IsNumeric && Arg.ValTyp != null)
      {
        if (Arg.ValTyp.IsEnum)
        {
          Arg.Generate(res, pars);
          res.Append(".value()");
          return;
        }

        if (Arg.ValTyp.IsStdChar)
        {
          if (Arg is ExpressionPoint)
          {   // str.get_item(1)
            // A char cast to a number and read by index from a string is written as
            // str.charCodeAt(i), so no single-character string is built first.
            ExpressionPoint ep = Arg as ExpressionPoint;
            if (ep.Left.ValTyp.IsStdString && ep.Right is ExpressionMethod)
            {
              ExpressionMethod em = ep.Right as ExpressionMethod;
              if (em.ArgsCount == 1 && em.ToString().StartsWith("GetIndexer("))
              {
                ep.Left.Generate(res, pars);
                res.Append(".charCodeAt(");
                em[0].Generate(res, pars);
                res.Append(")");
                return;
              }
            }
          }
          Arg.Generate(res, pars);
          res.Append(".charCodeAt(0)");
          return;
        }
        if (Arg.ValTyp.IsRealNumeric)
        {
          res.Append("Math.trunc(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
      }
      if (ToType.IsStdChar || ToType.IsStdString)
        if (Arg.ValTyp != null)
        {
          if (Arg.ValTyp.IsNumeric && ToType.IsStdChar)
          {
            res.Append("String.fromCharCode(");
            Arg.Generate(res, pars);
            res.Append(")");
            return;
          }
          if (!Arg.ValTyp.IsStdString && !Arg.ValTyp.IsStdChar && !(Arg is ExpressionNull))
          {
            res.Append("String(");
            Arg.Generate(res, pars);
            res.Append(")");
            return;
          }
        }
      Arg.Generate(res, pars);
    } // _generateJS()

    void _generatePython(StringBuilder res, GenParams pars)
    {
      // (arg) as vt
      // arg is vt
      m_StartOfGenPos = res.Length;
      if (Oper == TTOper.Is)
      {
        res.Append("isinstance(");
        if (Arg != null) Arg.Generate(res, pars);
        res.Append(", ");
        ToType.Generate(res, pars);
        res.Append(")");
        return;
      }
      if (Oper == TTOper.As)
      {   // Bad code in return number;
        if (Owner is ExpressionPoint)
          Arg.Generate(res, pars);
        else if (Owner is ExpressionOper && (Owner as ExpressionOper).Typ == NOpers.Bracket && Owner.Owner is ExpressionPoint)
          Arg.Generate(res, pars);
        else
        {
          res.Append("Utils.asObjectOrNull(");
          Arg.Generate(res, pars);
          res.Append(", ");
          ToType.Generate(res, pars);
          res.Append(')');
        }
        return;
      }
      if (Arg == null) return;

      if (Arg.ValTyp != null && ToType != null && ToType.IsEnum && !Arg.ValTyp.IsEnum)
      {
        // An Enum.Parse call already gives back the enum value, so no valToEnum wrapper is added.
        if (Arg.ToString().StartsWith("[Enum].[Parse"))
        { // String.[Parse(String, Type)](o1, Class1)
          Arg.Generate(res, pars);
          return;
        }
        res.AppendFormat("Utils.valToEnum(");
        Arg.Generate(res, pars);
        res.Append(", ");
        ToType.Generate(res, pars);
        res.Append(")");
        return;
      }
      if (ToType == null)
      {
        Arg.Generate(res, pars);
        return;
      }

      if (ToType.IsNumeric && Arg.ValTyp != null)
      {
        if (Arg.ValTyp.IsStdChar)
        {
          res.Append("ord(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
        if (Arg.ValTyp.IsRealNumeric)
        {
          res.Append("math.trunc(");
          Arg.Generate(res, pars);
          res.Append(")");
          // Adds the math module to the imports, which math.trunc needs.
          pars.AddLib("math");
          return;
        }
      }
      if (ToType.IsStdChar || ToType.IsStdString)
        if (Arg.ValTyp != null && (Arg.ValTyp.IsNumeric || Arg.ValTyp.IsRealNumeric || Arg.ValTyp.IsBoolean || Arg.ValTyp.IsEnum))
        {
          res.Append(Arg.ValTyp.IsEnum ? "Utils.enumToString(" : ToType.IsStdChar ? "chr(" : "str(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
      Arg.Generate(res, pars);
    } // _generatePython()

    void _generateJava(StringBuilder res, GenParams pars)
    {
      m_StartOfGenPos = res.Length;
      if (Oper == TTOper.Is)
      {
        Arg.Generate(res, pars);
        res.Append(" instanceof ");
        if (ToType.Real == null) ToType.Generate(res, pars);
        else
        {
          // A nullable copy of the type is generated so that a primitive target prints as its
          // boxed form, which instanceof needs; an array keeps its dimensions and its primitive items.
          ValType tt = new ValType() { Real = ToType.Real, IsNullable = ToType.ArrayDim == 0, ArrayDim = ToType.ArrayDim };
          tt.Generate(res, pars);
        }
        // Java's instanceof cannot take type arguments, so a trailing generic list such as "<T>"
        // is cut back to its matching '<'. Example: "instanceof List<List<String>>" becomes
        // "instanceof List".
        if (res[res.Length - 1] == '>')
          for (int i = res.Length - 1, depth = 0; i >= 0; i--)
            if (res[i] == '>') depth++;
            else if (res[i] == '<' && --depth == 0) { res.Length = i; break; }
        return;
      }
      if (Oper == TTOper.As)
      {
        res.Append("(");
        ToType.Generate(res, pars);
        res.AppendFormat("){0}.Utils.cast(", pars.StdNsTargetName);
        Arg.Generate(res, pars);
        res.Append(", ");
        if (ToType.Real == null) ToType.Generate(res, pars);
        else
        {
          ValType tt = new ValType() { Real = ToType.Real, IsNullable = ToType.IsNullable, ArrayDim = ToType.ArrayDim };
          tt.Generate(res, pars);
        }
        // The class literal must be raw, so generic arguments are stripped here too before
        // ".class" is appended. Example: "Map<K,V>" becomes "Map.class".
        if (res[res.Length - 1] == '>')
          for (int i = res.Length - 1, depth = 0; i >= 0; i--)
            if (res[i] == '>') depth++;
            else if (res[i] == '<' && --depth == 0) { res.Length = i; break; }
        res.Append(".class)");
        return;
      }
      if (Arg == null)
      {
        res.Append(" ERROR! (null arg) !!! ");
        return;
      }
      ValType at = Arg.ValTyp;
      if (ToType == null || at == null || ValType.IsEquals(ToType, at, false) || Arg is ExpressionNull || ToType.Real == null || at.Real == null
        || ToType.IsEvent)
      { Arg.Generate(res, pars); return; }

      if (ToType.IsScalar && ToType.Real.Name == "object")
      {
        // Boxing an enum-backed number to object turns it back into the enum value, so the object
        // holds the enum and not a bare number.
        if ((at.SourceEnum as UType) != null && !at.IsEnum)
        {
          _convertToEnum(at.SourceEnum as UType, Arg, res, pars);
          return;
        }
        Arg.Generate(res, pars);
        return;
      }
      if (at.ArrayDim == 1)
      {   // Array to List
        if (ToType.IsSystemName("ICollection") || ToType.IsSystemName("IEnumerable"))
        {
          res.Append("java.util.Arrays.asList(");
        // Primitive arrays that are not nullable are boxed first, because Arrays.asList on a
        // primitive array would give a list with one element.
        ValType ats0 = new ValType(at); ats0.ArrayDim = 0;
          if (!at.IsNullable && ats0.IsStdPrimitive)
            res.AppendFormat("{0}.Utils.to{1}sArrayObj(", pars.StdNsTargetName, (at.Real as SType).GetTargetName(TargetLang.Java, true));
          Arg.Generate(res, pars);
          if (!at.IsNullable && ats0.IsStdPrimitive)
            res.Append(")");
          res.Append(")");
          return;
        }
        at.ArrayDim = 0;
        // ArrayDim is set to 0 only for a moment to test the element type, then set back to 1. At
        // is the argument's own ValType, so this order must stay.
        bool canBeEmpltyString = at.IsNumeric || at.IsRealNumeric;  // from "" to int[] value must be String(0) !!
        at.ArrayDim = 1;
        if (canBeEmpltyString && at.IsNullable && !ToType.IsNullable && ToType.Real == at.Real)
        {   // Array with null to array without null
          res.AppendFormat("{0}.Utils.to{1}sArray(", pars.StdNsTargetName, (at.Real as SType).GetTargetName(TargetLang.Java, true));
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
      }
      if (at.IsSystemName("IEnumerable") && !ToType.IsSystemName("IEnumerable"))
      {
        res.AppendFormat("{0}.Utils.toArrayList(", pars.StdNsTargetName);
        Arg.Generate(res, pars);
        res.Append(")");
        return;
      }
      if (!ToType.IsScalar || !at.IsScalar)
      {
        Arg.Generate(res, pars);
        return;
      }

      if (ToType.IsStdString)
      {
        // If the boxed and unboxed Java names differ, the value is a primitive. It must be boxed
        // or passed to String.valueOf, because it has no toString().
        if (Arg.ValTyp.Real is SType && (Arg.ValTyp.Real as SType).GetTargetName(TargetLang.Java, true) != (Arg.ValTyp.Real as SType).GetTargetName(TargetLang.Java, false))
        {   // (String)(int)x -> String.valueOf((int)x)
          if (Arg.ValTyp.IsSystemName("char"))
          {
            res.Append("String.valueOf(");
            Arg.Generate(res, pars);
            res.Append(")");
            return;
          }
          // Java's short is signed: a ushort is written through its unsigned int value.
          if (Arg.ValTyp.IsSystemName("ushort"))
          {
            res.Append("String.valueOf(Short.toUnsignedInt(");
            Arg.Generate(res, pars);
            res.Append("))");
            return;
          }
          res.AppendFormat("(({0})", (Arg.ValTyp.Real as SType).GetTargetName(TargetLang.Java, true));
          if (!Arg.IsSimple(pars)) res.Append("(");
          Arg.Generate(res, pars);
          if (!Arg.IsSimple(pars)) res.Append(")");
          res.Append(").toString()");
          return;
        }
        if (!Arg.IsSimple(pars)) res.Append("(");
        Arg.Generate(res, pars);
        if (!Arg.IsSimple(pars)) res.Append(")");
        res.Append(".toString()");
        return;
      }
      if (ToType.Real.Typ == TypeKind.Enum && (Oper == TTOper.Undefined || at.IsNumeric)) { _convertToEnum(ToType.Real as UType, Arg, res, pars); return; }

      if (ToType.IsScalar && ToType.IsSystemName("int") && at.IsScalar)
      {
        if (at.Real.Name == "byte")
        {
          // Java's byte is signed. toUnsignedInt keeps C# byte values from 128 to 255. Example:
          // byte 200 stays 200, not -56.
          res.Append("Byte.toUnsignedInt(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
        if (at.Real.Name == "ushort")
        {
          res.Append("Short.toUnsignedInt(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
        if (at.Real.Name == "long" && !ToType.IsNullable && !at.IsNullable)
        {
          res.Append("(int)");
          if (!Arg.IsSimple(pars)) res.Append("(");
          Arg.Generate(res, pars);
          if (!Arg.IsSimple(pars)) res.Append(")");
          return;
        }
        if (at.IsEnum)
        {
          if (!at.EnumNumType.IsSystemName("int")) res.Append("(int)");
          if (!Arg.IsSimple(pars)) res.Append("(");
          Arg.Generate(res, pars);
          if (!Arg.IsSimple(pars)) res.Append(")");
          if (at.IsSystem) res.Append(".getValue()");
          else res.Append(".value()");
          return;
        }
      }

      if (ToType.IsScalar && ToType.Real.Name == "uint" && at.IsScalar)
      {
        if (at.Real.Name == "byte")
        {
          res.Append("Byte.toUnsignedInt(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
        if (at.Real.Name == "short" || at.Real.Name == "ushort")
        {
          res.Append("Short.toUnsignedInt(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
        if (at.IsEnum && at.Real.Typ == TypeKind.Enum)
        {
          if (!at.EnumNumType.IsSystemName("int")) res.Append("(int)");
          if (!Arg.IsSimple(pars)) res.Append("(");
          Arg.Generate(res, pars);
          if (!Arg.IsSimple(pars)) res.Append(")");
          res.Append(".value()");
          return;
        }
      }

      if (ToType.IsScalar && ToType.Real.Name == "short" && at.IsScalar)
      {
        if (at.Real.Name == "byte")
        {
          res.Append("(short)Byte.toUnsignedInt(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
        if (at.IsEnum && at.Real.Typ == TypeKind.Enum)
        {
          if (!at.EnumNumType.IsSystemName("short")) res.Append("(short)");
          if (!Arg.IsSimple(pars)) res.Append("(");
          Arg.Generate(res, pars);
          if (!Arg.IsSimple(pars)) res.Append(")");
          res.Append(".value()");
          return;
        }
      }

      if (Arg is ExpressionConstant && at.IsNumeric && at.IsScalar && ToType.IsScalar && !ToType.IsNullable)
      {   // ok if ToType= long float double from simple constant
        if (ToType.Real.Name == "long" || ToType.Real.Name == "ulong" || ToType.Real.Name == "float" || ToType.Real.Name == "double")
        {
          Arg.Generate(res, pars);
          string ac = (Arg as ExpressionConstant).Val;
          if (ToType.Real.Name == "float" || ToType.Real.Name == "double")
          { // 2.5.00000 -> error in Java Convertor
            // A whole-number constant cast to float or double gets ".0", and for float also an "F"
            // suffix. Example: 3 becomes "3.0F". A long gets "L".
            if (ac.IndexOf('.') < 0 && ac.IndexOf('e') < 0 && ac.IndexOf('E') < 0)
              res.Append(".0");   // Add .0 to constant
            if (ToType.Real.Name == "float" && res[res.Length - 1] != 'f' && res[res.Length - 1] != 'F')
              res.Append('F');
          }
          else
          {
            if (res[res.Length - 1] != 'L' && res[res.Length - 1] != 'l') res.Append('L');
          }
          return;
        }
      }

      if (ToType.IsScalar && ToType.Real.Name == "long" && at.IsScalar)
      {
        if (at.Real.Name == "byte")
        {
          res.Append("Byte.toUnsignedLong(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
        if (at.Real.Name == "ushort")
        {
          res.Append("Short.toUnsignedLong(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
        if (at.Real.Name == "uint")
        {
          res.Append("Integer.toUnsignedLong(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
        if (at.IsEnum && at.Real.Typ == TypeKind.Enum)
        {
          if (!at.EnumNumType.IsSystemName("long")) res.Append("(long)");
          if (!Arg.IsSimple(pars)) res.Append("(");
          Arg.Generate(res, pars);
          if (!Arg.IsSimple(pars)) res.Append(")");
          res.Append(".value()");
          return;
        }
      }

      if (ToType.IsScalar && ToType.Real.Name == "ulong" && at.IsScalar)
      {
        if (at.Real.Name == "byte")
        {
          res.Append("Byte.toUnsignedLong(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
        if (at.Real.Name == "ushort" || at.Real.Name == "short")
        {
          res.Append("Short.toUnsignedLong(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
        if (at.Real.Name == "uint" || at.Real.Name == "int")
        {
          res.Append("Integer.toUnsignedLong(");
          Arg.Generate(res, pars);
          res.Append(")");
          return;
        }
        if (at.IsEnum && at.Real.Typ == TypeKind.Enum)
        {
          if (!at.EnumNumType.IsSystemName("long")) res.Append("(long)");
          if (!Arg.IsSimple(pars)) res.Append("(");
          Arg.Generate(res, pars);
          if (!Arg.IsSimple(pars)) res.Append(")");
          res.Append(".value()");
          return;
        }
      }

      if (ToType.IsScalar && (ToType.Real.Name == "byte" || ToType.Real.Name == "sbyte"))
      {
        if (at.IsScalar && at.IsEnum && at.Real.Typ == TypeKind.Enum)
        {
          if (!at.EnumNumType.IsSystemName("byte")) res.Append("(byte)");
          if (!Arg.IsSimple(pars)) res.Append("(");
          Arg.Generate(res, pars);
          if (!Arg.IsSimple(pars)) res.Append(")");
          res.Append(".value()");
          return;
        }
      }
      if (!at.IsStdPrimitive)
        if (TypeHelper.Contains(at.Real, ToType.Real) || ToType.IsSystemName("object"))  // ToType must be nullable if not scalar
        {
          Arg.Generate(res, pars);
          return;
        }
      if (ToType.IsScalar && at.IsScalar)
      {
        if (ToType.IsRealNumeric || ToType.IsNumeric)
        {
          if (at.IsNumeric)
          {
            if (!at.IsNullable && ToType.IsNullable)
            {
              // ToType's nullability is turned off only while the cast is written, so the
              // primitive keyword is printed, and then it is turned back on.
              ToType.IsNullable = false;
              res.Append("(");
              ToType.Generate(res, pars);
              ToType.IsNullable = true;
              res.Append(")");
              if (!Arg.IsSimple(pars)) res.Append("(");
              Arg.Generate(res, pars);
              if (!Arg.IsSimple(pars)) res.Append(")");
              return;
            }
            if (at.Real.Name == ToType.Real.Name)
            {
              Arg.Generate(res, pars);
              return;
            }
          }
        }
      }
      if (ToType.IsStdPrimitive && at.IsStdPrimitive && !ToType.IsNullable && at.IsNullable)
      {   // Java error converse from Double? to double!
        res.Append("(");
        ToType.Generate(res, pars);
        res.Append(")");
        // A nullable primitive is first cast to its own unboxed type and then to the target.
        // Example: Double? to int becomes "(int)(double)(x)". At's flag is set back afterwards.
        at.IsNullable = false;
        res.Append("(");
        at.Generate(res, pars);
        res.Append(")");
        at.IsNullable = true;
        if (!Arg.IsSimple(pars)) res.Append("(");
        Arg.Generate(res, pars);
        if (!Arg.IsSimple(pars)) res.Append(")");
        return;
      }
      res.Append("(");
      ToType.Generate(res, pars);
      res.Append(")");
      if (!Arg.IsSimple(pars)) res.Append("(");
      Arg.Generate(res, pars);
      if (!Arg.IsSimple(pars)) res.Append(")");
    } // _generateJava()

    /// <summary>
    /// Convert int to enum variable. All languages support enums but need custom conversation between int and enums.
    /// </summary>
    /// <param name="enumTyp">Enum type for convert</param>
    /// <param name="e">Expression to convert to enum value</param>
    /// <param name="res">Generated source code</param>
    /// <param name="pars">Current generation parameters</param>
    public static void _convertToEnum(UType enumTyp, Expression e, StringBuilder res, GenParams pars)
    {
      enumTyp.GenerateRef(res, pars);
      // PHP uses "::" for static calls and the other languages use ".". The argument is first
      // converted to the enum's first base type, which is its numeric type.
      res.AppendFormat("{0}of(", (pars.Lang == TargetLang.PHP ? "::" : "."));
      if (enumTyp.Basetypes.Count == 0)
        res.Append("ERROR ENUM BASETYPE");
      else
        new ExpressionTotype(enumTyp.Basetypes[0], e.Clone()).Generate(res, pars);
      res.Append(")");
    }
  }
}
