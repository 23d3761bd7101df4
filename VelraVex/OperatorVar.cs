/*
 * Models one local variable declaration: a source name, a target name, an optional declared type,
 * an optional initial value and any extra ref/out result variables. The analysis queries forward
 * to the initial value only. PostParse corrects the initializer and settles its type for Rust, and
 * checks repeated lvalue operators for Python. Generate writes the declaration per target language
 * using TargetName, which SetTargetNames fills from Name. For Python and Rust, lvalue operators
 * found in the initializer are written ahead of the declaration, and postfix increments and
 * decrements are written after it. FindVar and FindByTargetName let scope lookups resolve a name
 * to this node.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{

    /// <summary>
    /// A local variable declaration; it is also an IVariable so name lookups can return the
    /// declaration itself.
    /// </summary>
    public class OperatorVar : Operator, IVariable, ITargetNameable, IHasValueType, ICanHasVariables
    {
        /// <summary>
        /// Extra variables that receive ref/out results; Rust writes them as a tuple destructure.
        /// </summary>
        public List<ITargetNameable> RefOutParams = new List<ITargetNameable>();
        /// <summary>
        /// Backing field for Initial; it may hold a conversion wrapper around the assigned value
        /// rather than the value itself.
        /// </summary>
        private Expression m_Initial;
        public OperatorVar( StructNode own ) : base(own)
        {
        }
        /// <summary>
        /// Source-level name; FindVar and ToString use it, while generated code uses TargetName.
        /// </summary>
        public string Name
        {
            get; set;
        }
        public string TargetName { get; set; }
        /// <summary>
        /// The target name can differ from Name, so generation always writes TargetName.
        /// </summary>
        public override void SetTargetNames()
        {
            TargetName = Global.LangSupport.CorrectLocalVar(Name, this);
        }

        public Expression Initial
        {
            get
            {
                return this.m_Initial;
            }
            // When a declared type exists and differs from the value's type, the value is wrapped
            // in a conversion node, so Initial can return a different object than was set.
            set
            {
                this.m_Initial = value;
                // m_Initial is stored before the comparison, so the ValTyp getter can already fall
                // back to the new value's type when no declared type was set; the comparison then
                // checks the value's type against itself.
                if (value != null && this.ValTyp != null && !ValType.IsEquals(value.ValTyp, this.ValTyp, true))
                {
                    // The wrapper is built around the original value and corrected in this
                    // declaration's context. PostParse assigns Initial again after Correct, so
                    // this check runs once more on the corrected tree.
                    this.m_Initial = new ExpressionTotype(this.ValTyp, value).Correct(this, false);
                }
            }
        }
        public override void GetScriptImportTypes(List<UType> res, IStructNode it)
        {
            // Each analysis query below forwards to Initial only. A declaration without an
            // initializer adds nothing, except for the declared type in GetTypesAndMembers.
            if (Initial != null)
                Initial.GetScriptImportTypes(res, it);
        }
        public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
        {
            if( Initial != null )
                Initial.GetTypesAndMembers(res);
            // The declared type is recorded even when no member of it is used, so its type still
            // appears in the result.
            if (ValTyp != null && ValTyp.Real != null && !res.ContainsKey(ValTyp.Real))
            {
                // The ContainsKey check is needed because Dictionary.Add throws on a key that is
                // already present, for example when a member of this type was recorded earlier.
                res.Add(ValTyp.Real, new List<IMember>());
            }
        }
        public override void GetAllExpressions(List<Expression> res)
        {
            if (Initial != null)
                Initial.GetAllExpressions(res);
        }
        public override bool CanChangeSizeOf(Expression e)
        {
            if (Initial != null && Initial.CanChangeSizeOf(e))
            {
                return true;
            }
            return false;
        }
        public override bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
        {
            if (Initial != null && Initial.CanChangeValueOf(e, stack))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// In the code shown, Tag is set only when Java generation meets a Thread built from a
        /// variable; it then holds that variable's Real.
        /// </summary>
        public Object Tag { get; set; }
        /// <summary>
        /// Declared type; it can also be filled in by PostParse for Rust when the declaration had
        /// none.
        /// </summary>
        private ValType m_ValTyp;
        /// <summary>
        /// Without a declared type the type is taken from the initial value; null when neither
        /// exists.
        /// </summary>
        public ValType ValTyp {
            get
            {
                // Without a declared type, this returns the initializer's type. After the setter
                // has wrapped the initializer, that is the conversion node's type.
                if (this.m_ValTyp != null)
                    return m_ValTyp;
                else if (this.Initial != null)
                    return this.Initial.ValTyp;
                return null;
            }
            set
            {
                this.m_ValTyp = value;
            }
        }
        public override string ToString()
        {
            StringBuilder res = new StringBuilder();

            // For example, int x = 5 prints as "int x = 5", an untyped declaration without a value
            // prints as "var x", and each ref/out variable adds ", RefOut:name".
            if (ValTyp == null)
            {
                res.Append("var");
            }
            else
            {
                res.Append(ValTyp);
            }
            res.AppendFormat(" {0}", Name);
            if( Initial != null ) {
                res.AppendFormat(" = {0}", Initial.ToString() );
            }
            foreach (ITargetNameable itn in RefOutParams)
                res.AppendFormat(", RefOut:{0}", itn);
            return res.ToString();
        }
        public override void GetExceptions(List<IType> res, List<IMemberMethod> mem)
        {
            if(Initial != null)
                Initial.GetExceptions(res, mem);
        }
        public void PostParse()
        {
            // Rust copies the reference kind of the initial value when the declared type matches
            // and has none, and skips the Python check.
            if (Lang == TargetLang.Rust && Initial != null && Initial.ValTyp != null)
            {
                // Assigning through the property re-applies the setter's wrap-on-type-mismatch
                // rule to the corrected expression.
                Initial = Initial.Correct(this, false);
                if (ValTyp == null)
                    ValTyp = new ValType(Initial.ValTyp);
                else
                {
                    // Only a None reference kind is overwritten, so an explicit one is kept.
                    if (ValType.IsEquals(Initial.ValTyp, ValTyp, true) && ValTyp.RustTyp == RustRefType.Default)
                        ValTyp.RustTyp = Initial.ValTyp.RustTyp;                    
                }

                return;
            }            

            // Uses the same rule as statement expressions. For example, an initializer holding the
            // same postfix increment twice has two lvalue operators with equal text, so one error
            // is added and scanning stops. One or zero such operators pass.
            if ( Lang == TargetLang.Python && Initial != null)
            {
                List<ExpressionOper> arr = new List<ExpressionOper>();
                Initial.GetLvalExpressions(arr, this);

                if( arr.Count > 1 )
                {
                    List<string> strused = new List<string>();
                    foreach (ExpressionOper item in arr)
                    {
                        string itstr = item.ToString();
                        if (!strused.Contains(itstr))
                            strused.Add(itstr);
                        else
                        {
                            AddError(string.Format("Two expressions {0} not allowed in on expression", itstr));
                            break;
                        }
                    }
                }
            }
        }
        public override void Generate(StringBuilder res, GenParams pars)
        {
            // Declarations inside using or try/catch headers are written without newline,
            // comments, initializer or terminator, because the parent writes those.
            bool ParentIsUsingOrTryCatch = this.Parent is OperatorUsing || this.Parent is OperatorTryCatch;

            // In Java and C#, a declaration without any type is written with the "var" keyword,
            // for example "var x = f();".
            if (pars.Lang == TargetLang.Java || pars.Lang == TargetLang.CSharp )
            {
                if (!ParentIsUsingOrTryCatch)
                {
                    pars.OutNewline(res);

                    OutComments(res, pars);
                }

                ValType vt = ValTyp;
                if (vt == null)
                {
                    res.Append("var");
                }
                else
                {
                    // An ignorable declared type drops the whole declaration, after the newline
                    // and comments were written.
                    if( vt.Real != null && vt.Real is SType && (ValTyp.Real as SType).IsIgnorable(pars.Lang) ) {
                        return;
                    }
                    // The declared type is written with its own generator before the target name,
                    // for example "int count".
                    vt.Generate(res, pars);
                }
                res.AppendFormat(" {0}", TargetName);
                // Inside a using or try/catch header, only the type and the name are written, such
                // as "Stream s".
                if( ParentIsUsingOrTryCatch ) {
                    return;
                }
                if ( Initial != null ) {
                    res.Append( " = " );
                    Initial.Generate(res, pars);

                    // For a Java Thread built from one variable argument, possibly wrapped in a
                    // conversion, that variable's target is kept in Tag.
                    if (pars.Lang == TargetLang.Java && Initial is ExpressionNew && ValTyp != null && ValTyp.IsSystemName("Thread") && (Initial as ExpressionNew).ParamsCount == 1)
                    {
                        ExpressionNew newcl = Initial as ExpressionNew;
                        ExpressionVar newclvar = null;
                        // Both a plain variable argument and one wrapped in a conversion are
                        // accepted. For example, new Thread(r) and new Thread((Runnable)r) both
                        // record r's Real in Tag.
                        if (newcl[0].Value is ExpressionVar) newclvar = newcl[0].Value as ExpressionVar;
                        if (newcl[0].Value is ExpressionTotype && (newcl[0].Value as ExpressionTotype).Arg is ExpressionVar) newclvar = (newcl[0].Value as ExpressionTotype).Arg as ExpressionVar;

                        if( newclvar != null ) {
                            Tag = newclvar.Real;
                        }
                    }

                }
                res.Append(";");
                return;
            }
            else
            if( pars.Lang == TargetLang.Python)
            {
                if (!ParentIsUsingOrTryCatch)
                {
                    pars.OutNewline(res);

                    OutComments(res, pars);
                }

                if ( ValTyp != null && ValTyp.IsIgnorable(pars.Lang)) {
                    return;
                }                
                
                // Lvalue operators nested in the initializer are collected so _outLvalsOpersBefore
                // can write them as separate lines before the assignment.
                List<ExpressionOper> pyioarr = new List<ExpressionOper>();
                if (Initial != null)
                {
                    Initial.GetLvalExpressions(pyioarr, this);
                }

                if (pyioarr.Count > 0)
                {
                    this._outLvalsOpersBefore(pyioarr, res, pars);
                }

                res.AppendFormat("{0}", TargetName);

                // In a header, only the bare name is written. OutOnlyLval is still cleared here,
                // as on the normal path.
                if (ParentIsUsingOrTryCatch)
                {
                    pars.OutOnlyLval = false;                    
                    return;
                }

                if (Initial != null)
                {
                    res.Append(" = ");
                    // InReturn is set only while the initializer is written and cleared right
                    // after, along with OutOnlyLval.
                    pars.InReturn = true;

                    Initial.Generate(res, pars);

                    pars.OutOnlyLval = pars.InReturn = false;

                    // Postfix ++ and -- inside the initializer are written after the assignment,
                    // so the assigned value is the one read before the change.
                    foreach (ExpressionOper eop in pyioarr)
                    {
                        if (eop.ArgsCount > 0)
                        {
                            if (eop.Typ == NOpers.PlusPlusAfter || eop.Typ == NOpers.MinusMinusAfter)
                            {
                                pars.OutNewline(res);                                

                                eop.GeneratePy1(res, pars);
                            }
                        }
                    }
                }
                else if (!(Parent is OperatorFor) || (Parent as OperatorFor).ForEach == null)
                {                    
                    // Uninitialized Python variables get an empty list, an empty dict or the
                    // type's default value; with no type they stay bare.
                    if (ValTyp != null && ValTyp.ArrayDim > 0)
                    {
                        // This default branch is not reached for the variable of a for loop that
                        // has a ForEach part, so such a variable is left bare. An array type such
                        // as int[] gets " = [ ]".
                        res.Append(" = [ ]");
                    }
                    else
                        if (ValTyp != null && ValTyp.Real != null && ValTyp.Real.ArrayItemType != null && !ValTyp.IsStdString)
                    {
                        // A non-array type that has an item type, such as a list class, also
                        // starts as an empty list. Standard strings are excluded here, which lets
                        // them reach the default-value branch below.
                        res.Append(" = [ ]");
                    }
                    else
                    if (ValTyp != null && ValTyp.Real is SType && (ValTyp.Real as SType).IsDictionary)
                    {
                        res.Append(" = { }");
                    }
                    else if (ValTyp != null)
                    {
                        res.Append(" = ");
                        ValTyp.GenerateDefaultValue(res, pars);
                    }
                }

                // Cleared whether or not any lvalue operators were found, so the flag does not
                // carry over to the next statement.
                pars.OutOnlyLval = false;

                return;
            }
            else
            if (pars.Lang == TargetLang.PHP || pars.Lang == TargetLang.JS)
            {
                if (!ParentIsUsingOrTryCatch)
                {
                    pars.OutNewline(res);

                    OutComments(res, pars);
                }

                if ( ValTyp != null && ValTyp.IsIgnorable(pars.Lang)) {
                    return;
                }                

                // JS declares with "let". PHP has no declaration keyword, so a PHP type is written
                // only for a caught exception variable.
                if ( pars.Lang == TargetLang.JS ) {
                    res.Append( "let " );
                }
                else if( Parent is OperatorTryCatch && pars.Lang == TargetLang.PHP && ValTyp != null ) {
                    ValTyp.Generate(res, pars);
                    res.Append(" ");
                }
                res.AppendFormat("{0}", TargetName);
                if ( Initial != null ) {
                    res.Append(" = ");                    
                    // When the initializer reports IsReferenceForPhpEqu, PHP gets a reference
                    // assignment, for example "$a = &$b".
                    if( pars.Lang == TargetLang.PHP && Initial.IsReferenceForPhpEqu ) {
                        res.Append("&");
                    }                    
                    Initial.Generate(res, pars);
                }
                else if (!(Parent is OperatorFor) || (Parent as OperatorFor).ForEach == null)
                {
                    if (ValTyp != null && ValTyp.ArrayDim > 0)
                    {
                        // PHP writes MyList and Dictionary objects where JS uses empty array and
                        // object literals.
                        res.Append(pars.Lang == TargetLang.PHP ? " = new MyList()" : " = [ ]");
                    }
                    else
                        if (ValTyp != null && ValTyp.Real != null && ValTyp.Real.ArrayItemType != null && !ValTyp.IsStdString)
                    {
                        res.Append(pars.Lang == TargetLang.PHP ? " = new MyList()" : " = [ ]");
                    }
                    else
                        if (ValTyp != null && ValTyp.Real is SType && (ValTyp.Real as SType).IsDictionary)
                    {
                        res.Append(pars.Lang == TargetLang.PHP ? " = new Dictionary()" : " = { }");
                    }
                    else
                        if (!ParentIsUsingOrTryCatch && ValTyp != null)
                    {
                        res.Append(" = ");
                        ValTyp.GenerateDefaultValue(res, pars);
                    }
                }

                if ( ! ParentIsUsingOrTryCatch )
                {
                    res.Append(';');
                }
                return;
            }
            else
            if (pars.Lang == TargetLang.Rust)
            {
                if (!ParentIsUsingOrTryCatch)
                {
                    pars.OutNewline(res);

                    OutComments(res, pars);
                }

                if (ValTyp != null && ValTyp.IsIgnorable(pars.Lang))
                {
                    return;
                }

                // Rust hoists lvalue operators from the initializer in the same way as Python.
                List<ExpressionOper> pyioarr = new List<ExpressionOper>();
                if (Initial != null)
                {
                    Initial.GetLvalExpressions(pyioarr, this);
                }

                if (pyioarr.Count > 0)
                {
                    this._outLvalsOpersBefore(pyioarr, res, pars);
                }

                // A call with ref/out results is destructured, e.g. with out params a and b: "let
                // (mut v, a_out, b_out) = f(...)", then "a = a_out;" and "b = b_out;".
                if (RefOutParams.Count > 0 && Initial != null)
                {
                    // The format argument is empty, so this writes just "let (". When TargetName
                    // is null, the tuple holds only the _out names.
                    res.AppendFormat("let ({0}", "");
                    if (TargetName != null)
                        res.AppendFormat("mut {0}, ", TargetName);
                    foreach (ITargetNameable itn in RefOutParams)
                    {
                        // The separator is skipped only for the item that is the same object as
                        // the first element, so every later item is preceded by ", ".
                        if (itn != RefOutParams[0])
                            res.Append(", ");
                        res.AppendFormat("{0}_out", itn.TargetName);
                    }
                    res.Append(") = ");
                    // InReturn stays true only while the call is written and is reset right after.
                    pars.InReturn = true;
                    Initial.Generate(res, pars);
                    pars.InReturn = false;
                }
                else
                {
                    // Every Rust local is declared mutable, with an explicit type annotation
                    // whenever a type is known, for example "let mut n : i32 = 0".
                    res.AppendFormat("let mut {0}", TargetName);

                    if (ValTyp != null)
                    {
                        res.AppendFormat(" : "); ValTyp.Generate(res, pars);
                    }
                    if (Initial != null)
                    {
                        res.Append(" = ");
                        pars.InReturn = true;

                        if (Initial.ValTyp != null)
                        {
                            // A RefCell initializer is generated with InReturn off.
                            if (Initial.ValTyp.IsRustRefCell)
                                pars.InReturn = false;

                            // The initializer is written through GenerateWithConversion, targeting
                            // the declared type.
                            ExpressionTotype.GenerateWithConversion(Initial, ValTyp, res, pars);
                        }
                        else
                            Initial.Generate(res, pars);

                        pars.InReturn = false;
                    }
                    else if (ValTyp != null)
                    {
                        res.Append(" = ");
                        // With a type but no initializer, Rust gets the type's default value, so
                        // the variable never stays uninitialized.
                        ValTyp.GenerateDefaultValue(res, pars);
                    }
                }

                if (!ParentIsUsingOrTryCatch)
                {
                    res.Append(';');
                }

                // Cleared before the copy-back lines so later output is not affected by the
                // hoisting pass.
                pars.OutOnlyLval = false;

                if (RefOutParams.Count > 0 && Initial != null)
                {
                    foreach (ITargetNameable itn in RefOutParams)
                    {
                        pars.OutNewline(res);
                        // Each copy-back reads the tuple slot named after the variable. For
                        // example, out variable a of a non-primitive, non-reference type becomes
                        // "a = a_out.clone();".
                        res.AppendFormat("{0} = {0}_out", itn.TargetName);

                        // Non-reference, non-primitive out values are cloned on copy-back.
                        if (itn is IHasValueType && !(itn as IHasValueType).ValTyp.IsRustRef && !(itn as IHasValueType).ValTyp.IsPrimitive)
                        {
                            res.Append(".clone()");
                        }
                        

                        res.Append(';');
                    }
                }

                // Postfix increments and decrements from the initializer come last, after any
                // ref/out copy-back lines.
                foreach (ExpressionOper eop in pyioarr)
                {
                    if (eop.ArgsCount > 0)
                    {
                        if (eop.Typ == NOpers.PlusPlusAfter || eop.Typ == NOpers.MinusMinusAfter)
                        {
                            pars.OutNewline(res);

                            eop.GeneratePy1(res, pars);
                        }                        
                    }
                }
                

                return;
            }

            // Any other target language gets an inline marker in the output instead of an
            // exception.
            res.AppendFormat("[var] not supported in {0}", pars.Lang);
        }

        public void GenerateRef(StringBuilder res, GenParams pars, IExpression lval)
        {
            // Both pars and lval are ignored; a reference to this variable is always just its
            // target name.
            res.Append(this.TargetName);
        }

        /// <summary>
        /// Matches Name, not TargetName, and is case sensitive.
        /// </summary>
        public IVariable FindVar(string name)
        {
            if (name == this.Name)
                return this;
            return null;
        }

        public ITargetNameable FindByTargetName(string javaName)
        {
            // Exact, case-sensitive comparison against the generated name. Null matches only while
            // TargetName is still unset.
            if (TargetName == javaName)
                return this;
            return null;
        }
    }
}
