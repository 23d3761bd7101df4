/*
 * Defines statement nodes of a syntax tree that is translated into several target languages: a
 * lock statement, an ordered statement list (Block), a statement wrapping a block, and an error
 * placeholder. Block owns its statements and sets each added statement's Parent to itself. The
 * wrapper statements pass most tree queries (children, exceptions, expressions, import types,
 * types and members, break/continue, target naming) to their Body when it is non-null.
 * Block.PostParse rewrites statements whose calls take ref/out arguments for targets other than
 * C#, inserting wrapper declarations and write-back assignments into the same list, and Generate
 * writes whatever list is present using GenParams.Lang.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
    /// <summary>
    /// Lock statement holding a lock expression (Var) and a guarded Body; depending on the target
    /// it becomes lock, synchronized, a Python with-statement, an explanatory comment, or only the
    /// body.
    /// </summary>
    public class OperatorLock : Operator
    {
        /// <summary>
        /// Lock target expression; it may be null, and Generate then writes an error marker for C#,
        /// Java and Python.
        /// </summary>
        public Expression Var;

        private Block m_Body;
        /// <summary>
        /// The setter stores the value first and sets Parent only when it is non-null, so Body can
        /// be cleared by assigning null.
        /// </summary>
        public Block Body
        {
            get { return m_Body; }
            set {
                if ((m_Body = value) != null)
                    m_Body.Parent = this;
            }
        }

        public OperatorLock(StructNode own) : base(own) {}

        #region ToString
        public override string ToString()
        {
            // A missing body is shown as "?", so a lock with Var x and no body prints "x: ?".
            return string.Format("{0}: {1}", Var, Body == null ? "?" : Body.ToString());
        } // ToString
        #endregion

        /// <summary>
        /// Only the lock expression is consulted; statements in the body are not asked about size
        /// changes.
        /// </summary>
        public override bool CanChangeSizeOf(Expression e)
        {
            if (Var != null && Var.CanChangeSizeOf(e))
                return true;
            return false;
        } // CanChangeSizeOf

        /// <summary>
        /// True when either the lock expression or any statement in the body can change e; the same
        /// stack list is passed to both checks.
        /// </summary>
        public override bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
        {
            if (Var != null && Var.CanChangeValueOf(e, stack))
                return true;
            if (Body != null && Body.CanChangeValueOf(e, stack))
                return true;
            return false;
        } // CanChangeValueOf

        #region GetAllOperators
        /// <summary>
        /// The base implementation runs first, so its entries come before the operators collected
        /// from the body.
        /// </summary>
        public override void GetAllOperators(List<Operator> ops)
        {
            base.GetAllOperators(ops);
            if (Body != null)
                Body.GetAllOperators(ops);
        }
        #endregion

        public override List<StructNode> GetChildren()
        {
            List<StructNode> res = new List<StructNode>();
            if (Body != null)
                res.Add(Body);
            return res;
        } // GetChildren

        #region GetExceptions
        /// <summary>
        /// Exceptions come only from the body; the lock expression is not inspected.
        /// </summary>
        public override void GetExceptions(List<IType> res, List<IMemberMethod> mem)
        {
            if (Body != null)
                Body.GetExceptions(res, mem);
        }
        #endregion

        #region GetAllExpressions
        /// <summary>
        /// Only the body's expressions are collected; Var itself is not added to res.
        /// </summary>
        public override void GetAllExpressions(List<Expression> res)
        {
            if (Body != null)
                Body.GetAllExpressions(res);
        }
        #endregion

        #region GetScriptImportTypes
        /// <summary>
        /// Visits the lock expression first and then the body, adding both results to the same
        /// list.
        /// </summary>
        public override void GetScriptImportTypes(List<UType> res, IStructNode it)
        {
            if (Var != null)
                Var.GetScriptImportTypes(res, it);
            if (Body != null)
                Body.GetScriptImportTypes(res, it);
        }
        #endregion

        #region GetTypesAndMembers
        /// <summary>
        /// Fills the shared dictionary from the lock expression first and then from the body.
        /// </summary>
        public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
        {
            if (Var != null)
                Var.GetTypesAndMembers(res);
            if (Body != null)
                Body.GetTypesAndMembers(res);
        }
        #endregion

        /// <summary>
        /// Defers to the body and is false when there is no body.
        /// </summary>
        public override bool HasContinue
        {
            get {
                if (Body != null && Body.HasContinue)
                    return true;
                return false;
            }
        } // HasContinue

        public override bool HasBreak
        {
            get {
                if (Body != null && Body.HasBreak)
                    return true;
                return false;
            }
        } // HasBreak

        #region SetTargetNames
        /// <summary>
        /// Only the body has target names to assign here.
        /// </summary>
        public override void SetTargetNames()
        {
            if (Body != null)
                Body.SetTargetNames();
        }
        #endregion

        #region Generate
        /// <summary>
        /// Writes a newline and any attached comments, then branches on the target language. For
        /// Var "obj", C# gives "lock (obj) " followed by the body and Java gives "synchronized
        /// (obj) ", while Python gives "with obj: ". JS and PHP keep only a comment that names the
        /// lock, Rust emits only the body, and any other target gets marker text.
        /// </summary>
        public override void Generate(StringBuilder res, GenParams pars)
        {
            pars.OutNewline(res);
            OutComments(res, pars);

            // C# and Java share one form; only the keyword differs.
            if (pars.Lang == TargetLang.CSharp || pars.Lang == TargetLang.Java)
            {
                if (pars.Lang == TargetLang.Java)
                    res.Append("synchronized (");
                else
                    res.Append("lock (");

                if (Var != null)
                    Var.Generate(res, pars);
                else
                    res.Append(" ERROR - null ... ");
                res.Append(") ");

                // Empty braces keep the lock statement complete when there is no body.
                if (Body == null)
                    res.Append("{ } ");
                else
                    Body.Generate(res, pars);
            }
            else if (pars.Lang == TargetLang.JS
                || pars.Lang == TargetLang.PHP)
            {
                // JS and PHP mention the lock expression only inside a comment and run the body
                // unguarded; with a null Var, nothing follows "by" in the comment.
                res.Append("/* this is synchronized block by ");
                if (Var != null)
                    Var.Generate(res, pars);
                res.AppendFormat(", but this feature isn't supported in {0} */ ", pars.Lang);

                if (Body != null)
                    Body.Generate(res, pars);
            }
            else if (pars.Lang == TargetLang.Python)
            {
                // Python form is "with <expr>: " followed by the body.
                res.Append("with ");
                if (Var != null)
                    Var.Generate(res, pars);
                else
                    res.Append(" ERROR - null ... ");
                res.Append(": ");

                // "pass " keeps the Python suite non-empty when there is no body.
                if (Body == null)
                    res.Append("pass ");
                else
                    Body.Generate(res, pars);
            }
            else if (pars.Lang == TargetLang.Rust)
            {
                // we don't lock here, generate just body
                if (Body != null)
                    Body.Generate(res, pars);
            }
            else
            {
                // Unsupported targets get inline marker text instead of an exception.
                res.AppendFormat("[lock] not supported in {0}", pars.Lang);
            }
        } // Generate
        #endregion
    } // OperatorLock

    /// <summary>
    /// Ordered list of statements that acts as a scope for variable lookup. Its contents can be
    /// given directly or parsed later from UnparsedData. PostParse may insert and replace
    /// statements in place, and Generate chooses bracing from Name, Parent and the target.
    /// </summary>
    public class Block : StructNode, ICanHasVariables, IParsingFirstStep, ICanThrowExceptions
    {
        /// <summary>
        /// Generate compares Name with "Then" and "Else" to decide whether a single statement may
        /// drop its braces; ToString shows "Block" when it is null.
        /// </summary>
        public string Name;
        /// <summary>
        /// Statements in execution order; PostParse changes this list in place.
        /// </summary>
        private List<Operator> m_Opers = new List<Operator>();
        /// <summary>
        /// Pending source for this block, parsed by DoSecondStep only while the block is still
        /// empty.
        /// </summary>
        public IUnparsedData UnparsedData;

        public Block(StructNode own, string name) : base(own)
        {
            Name = name;
        } // Block

        #region public int Count
        public int Count
        {
            get {
                return m_Opers.Count;
            }
        } // Count
        #endregion

        #region public void Add(Operator o)
        /// <summary>
        /// Appends at the end and makes this block the operator's Parent.
        /// </summary>
        public void Add(Operator o)
        {
            m_Opers.Add(o);
            o.Parent = this;
        } // Add
        #endregion

        /// <summary>
        /// Removes by position only; the removed operator keeps its Parent, and an index outside
        /// the list makes List.RemoveAt throw.
        /// </summary>
        public void Remove(int i)
        {
            m_Opers.RemoveAt(i);
        } // Remove

        #region public void Insert(int i, Operator o)
        /// <summary>
        /// Later statements shift up by one; the inserted operator gets this block as its Parent.
        /// </summary>
        public void Insert(int i, Operator o)
        {
            m_Opers.Insert(i, o);
            o.Parent = this;
        } // Insert
        #endregion

        #region public Operator this[int i]
        /// <summary>
        /// The getter returns null for any index outside the list instead of throwing. The setter
        /// appends when the index is at or past the end: with 3 statements, this[10] = x puts x at
        /// position 3. A negative index reaches the list indexer and throws.
        /// </summary>
        public Operator this[int i]
        {
            get {
                if (i < 0 || i >= m_Opers.Count) return null;
                return m_Opers[i];
            }
            set {
                if (i >= m_Opers.Count) {
                    i = m_Opers.Count;
                    m_Opers.Add(value);
                }
                else {
                    m_Opers[i] = value;
                }
                // Parent is set both when appending and when replacing; a replaced operator keeps
                // its old Parent.
                value.Parent = this;
            }
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            // An unnamed block with three statements prints "Block (3 opers)".
            return string.Format("{0} ({1} opers)", Name ?? "Block", m_Opers.Count);
        } // ToString
        #endregion

        /// <summary>
        /// Returns a new list, so callers can change it without touching the block's own
        /// statements.
        /// </summary>
        public override List<StructNode> GetChildren()
        {
            List<StructNode> res = new List<StructNode>();
            foreach (Operator o in m_Opers)
                res.Add(o);
            return res;
        } // GetChildren

        #region GetScriptImportTypes
        /// <summary>
        /// This method and the collectors after it visit every statement in order and append to the
        /// caller's list or dictionary.
        /// </summary>
        public void GetScriptImportTypes(List<UType> res, IStructNode it)
        {
            foreach (Operator o in m_Opers)
                o.GetScriptImportTypes(res, it);
        } // GetScriptImportTypes
        #endregion

        #region GetExceptions
        public void GetExceptions(List<IType> res, List<IMemberMethod> mem)
        {
            foreach (Operator o in m_Opers)
                o.GetExceptions(res, mem);
        } // GetExceptions
        #endregion

        #region GetAllExpressions
        public void GetAllExpressions(List<Expression> res)
        {
            foreach (Operator o in m_Opers)
                o.GetAllExpressions(res);
        }
        #endregion

        #region GetTypesAndMembers
        public void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
        {
            foreach (Operator o in m_Opers)
                o.GetTypesAndMembers(res);
        }
        #endregion

        /// <summary>
        /// Stops at the first statement that can change e; an empty block gives false.
        /// </summary>
        public bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
        {
            foreach (Operator o in m_Opers)
                if (o.CanChangeValueOf(e, stack))
                    return true;
            return false;
        }

        #region first and second step parsing
        /// <summary>
        /// The parsing-step hooks are empty except DoSecondStep.
        /// </summary>
        public void DoBeforeSecondStep()
        {
        }

        /// <summary>
        /// Parses only when unparsed data is pending and no statements exist yet, so a block
        /// already filled by hand or by an earlier call is not parsed twice.
        /// </summary>
        public void DoSecondStep()
        {
            if (UnparsedData != null && m_Opers.Count == 0)
                UnparsedData.ParseBlock(this);
        }

        /// <summary>
        /// Blocks declare no throws, so there is nothing to parse here.
        /// </summary>
        public void ParseThrows() {}

        public void DoBeforeBeforeSecondStep()
        {
        }

        public void DoAfterSecondStep()
        {
        }
        #endregion

        #region SetTargetNames
        public void SetTargetNames()
        {
            foreach (Operator o in m_Opers)
                o.SetTargetNames();
        }
        #endregion

        #region GetAllOperators
        public void GetAllOperators(List<Operator> ops)
        {
            foreach (Operator o in m_Opers)
                o.GetAllOperators(ops);
        }
        #endregion

        /// <summary>
        /// True as soon as any statement reports a continue; an empty block gives false.
        /// </summary>
        public bool HasContinue
        {
            get {
                foreach (Operator o in m_Opers)
                    if (o.HasContinue)
                        return true;
                return false;
            }
        } // HasContinue

        /// <summary>
        /// True as soon as any statement reports a break; an empty block gives false.
        /// </summary>
        public bool HasBreak
        {
            get {
                foreach (Operator o in m_Opers)
                    if (o.HasBreak)
                        return true;
                return false;
            }
        } // HasBreak

        #region PostParse
        /// <summary>
        /// Rewrites calls with ref/out arguments into forms the target language can express. Each
        /// candidate statement's main expression is searched for such calls. For targets other than
        /// C#, wrapper variables are declared before the statement and assignments copying
        /// wrapper.value back into the original variables are added. For Rust, the affected
        /// variables are recorded on a declaration instead. Errors are attached to the statement
        /// and do not stop the rewrite.
        /// </summary>
        public void PostParse()
        {
            // Поиск ref\out аргументов и их замена в if и return, upd: default
            List<ExpressionMethod> meths = new List<ExpressionMethod>();
            // Walks backwards because all inserts happen at position n or later; statements still
            // to be visited sit at lower indexes, and their positions do not move.
            for (int n = m_Opers.Count - 1; n >= 0; n--)
            {
                Expression exr = null;
                var ope = m_Opers[n];
                // Only if-conditions, expression statements, variable initialisers and return
                // values are examined; for any other statement exr stays null and it is left
                // unchanged.
                if (ope is OperatorIfThenElse) exr = (ope as OperatorIfThenElse).Condition;
                else if (ope is OperatorExpression) exr = (ope as OperatorExpression).Expr;
                else if (ope is OperatorVar) exr = (ope as OperatorVar).Initial;
                else if (ope is OperatorReturn) exr = (ope as OperatorReturn).RetVal;
                if (exr != null)
                {
                    // The list is reused for each statement, so calls from the previous statement
                    // are cleared first.
                    meths.Clear();
                    // PHP is skipped entirely, so its ref/out calls are never collected and
                    // the expression is left as written.
                    if (Lang != TargetLang.PHP) // нелья в КуМире обрабатывать, там процедуры аргументы имеют копированные
                        exr.GetMethodsWithRefOutArguments(meths);
                    if (meths.Count != 0)
                    {
                        if (Lang == TargetLang.Rust)
                        {
                            // Rust accepts one such call per expression; for example, two ref/out
                            // calls joined by && are reported as an error.
                            if (meths.Count > 1)
                            {
                                ope.AddError("Not allowed two or more methods with ref\\out args in one expression, rewrite C# code.");
                            }
                            else if (exr != null) // если null, значит наверное отлавливается выше
                            {
                                // For Rust the rewritten expression must be a bare call, a member
                                // access, a logical not or an assignment; any other shape is only
                                // reported as an error and the rewrite below still runs.
                                if (!(exr is ExpressionMethod)
                                    && !(exr is ExpressionPoint)
                                    && !((exr is ExpressionOper) && (exr as ExpressionOper).Typ == NOpers.Not)
                                    && !((exr is ExpressionOper) && (exr as ExpressionOper).Typ == NOpers.OperatorEq)
                                    )
                                {
                                    ope.AddError("Allowed only pure call ref\\out args method in expression, rewrite C# code.");
                                }
                            } // if exr != null
                        }

                        // исправляем исходный код
                        List<Operator> ovs = new List<Operator>();
                        List<Operator> opers = new List<Operator>();
                        List<ITargetNameable> rs = new List<ITargetNameable>();
                        foreach (ExpressionMethod em in meths)
                        {
                            // For C#, none of the three lists is filled, so the insertions at the
                            // end add nothing and ref/out calls are left untouched.
                            if (Lang != TargetLang.CSharp)
                            {
                                var ovars = new List<OperatorVar>();
                                for (int i = 0; i < em.ArgsCount; i++)
                                {
                                    MethodArgument ma = em[i];
                                    if (ma.IsOut || ma.IsRef)
                                    {
                                        // System methods flagged IgnoreRefOutParams keep their
                                        // ref/out arguments as written, and no wrapper is made for
                                        // them.
                                        if (em.Real != null && em.Real.IsSystem && em.Real.IgnoreRefOutParams)
                                            continue;
                                        var vr = ma.Value as ExpressionVar;
                                        // Each ref/out argument must be a plain variable with a
                                        // resolved type; otherwise an error is recorded and only
                                        // that argument is skipped.
                                        if (vr == null) ope.AddError(String.Format("Argument {0} must by variable", ma.Value));
                                        else if (vr.ValTyp == null || vr.ValTyp.Real == null) ope.AddError(String.Format("Type of {0} not defined", ma.Value));
                                        else
                                        {
                                            var rmp = vr.Real as IMethodParameter;
                                            // If parameter is ref or out itself, we don't need new var
                                            if (rmp == null || (!rmp.IsRef && !rmp.IsOut) || Lang == TargetLang.Rust)
                                            {
                                                // соберём все операторы
                                                var exprs = new List<Expression>();
                                                // Expressions are scanned in GetAllExpressions
                                                // order. Once the argument node itself is seen, any
                                                // later reference to the same variable in that
                                                // expression is reported once, and the break ends
                                                // the scan.
                                                exr.GetAllExpressions(exprs);
                                                bool fnd = false;
                                                foreach (var qe in exprs)
                                                {
                                                    // сначала должен быть ref\out метод, а потом этот объект.
                                                    if (qe == vr)
                                                        fnd = true;
                                                    else
                                                        if (fnd && qe is ExpressionVar && (qe as ExpressionVar).Real == vr.Real)
                                                    {
                                                        ope.AddError(String.Format("Ref\\out argument {0} can't be used in expression with method, rewrite code.", vr.Name));
                                                        break;
                                                    }
                                                }

                                                // Rust needs no wrapper object. The variable is only
                                                // remembered in rs and later attached to the
                                                // OperatorVar through RefOutParams. When a variable
                                                // can't be named this way, the break stops the scan
                                                // of the remaining arguments.
                                                if (Lang == TargetLang.Rust)
                                                {
                                                    if (vr.Real is ITargetNameable)
                                                        rs.Add(vr.Real as ITargetNameable);
                                                    else
                                                    {
                                                        ope.AddError(String.Format("Bad ref\\out parameter {0}", vr.Name));
                                                        break;
                                                    }

                                                    continue;
                                                }

                                                // Wrapper variable named "wrap" plus the variable
                                                // name plus GetRandVal(), so variable count gives
                                                // "wrapcount" followed by that value. Its type comes
                                                // from the linker for the variable's type and target
                                                // language.
                                                var var1 = new OperatorVar(this);
                                                var1.Name = string.Format("wrap{0}{1}", vr.Name, GetRandVal());
                                                var1.ValTyp = Global.Linker.CreateWrapperType(vr.ValTyp, Lang);
                                                // Without a wrapper type, the argument gets an error
                                                // and no declaration or write-back.
                                                if (var1.ValTyp == null)
                                                {
                                                    ope.AddError(String.Format("Can't find wrapper for {0}", vr.ValTyp));
                                                    continue;
                                                }

                                                // The wrapper starts as a new instance; for ref the
                                                // current value is its first constructor argument,
                                                // so the callee sees it.
                                                var nvar = new ExpressionNew();
                                                nvar.ValTyp = var1.ValTyp;
                                                var1.Initial = nvar;
                                                if (!ma.IsOut) nvar[0] = new MethodArgument(ma.Value);
                                                else
                                                {
                                                    // For out, only Python, Java and JS supply a
                                                    // starting value; on other targets the constructor
                                                    // gets no argument.
                                                    if (Lang == TargetLang.Python)
                                                    {
                                                        // init new wrapper (it isn't really needed)
                                                        Expression cval = new ExpressionNull();

                                                        // Only non-array system types get 0 or False; any
                                                        // other type keeps the null expression.
                                                        if (vr.ValTyp.IsSystem && vr.ValTyp.ArrayDim == 0)
                                                        {
                                                            if (vr.ValTyp.IsNumeric || vr.ValTyp.IsRealNumeric)
                                                                cval = new ExpressionConstant("0", "int"); // Vars wrapper created as 'int' type
                                                            else if (vr.ValTyp.IsBoolean)
                                                                cval = new ExpressionConstant("False", "bool");
                                                        }
                                                        nvar[0] = new MethodArgument(cval);
                                                    }
                                                    else if (Lang == TargetLang.Java || Lang == TargetLang.JS)
                                                    {
                                                        // Java and JS enums start from the first field whose
                                                        // default is null or prints as "0", written as
                                                        // Type.Field; if no field matches, no argument is
                                                        // set.
                                                        if (vr.ValTyp.IsEnum && vr.ValTyp.Real != null && vr.ValTyp.Real.Typ == TypeKind.Enum)
                                                        {
                                                            foreach (var em1 in vr.ValTyp.Real.Members)
                                                            {
                                                                if (em1 is UMemberField)
                                                                {
                                                                    var fi = em1 as UMemberField;
                                                                    // "0" value .ToString()
                                                                    if (fi.DefaultVal == null || fi.DefaultVal.ToString() == "0")
                                                                    {
                                                                        nvar[0] = new MethodArgument(new ExpressionPoint() { Left = new ExpressionType() { ValTyp = vr.ValTyp }, Right = new ExpressionVar() { Real = fi } });
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // The call argument is redirected to the wrapper
                                                // through RealArg, while ma.Value still refers to
                                                // the original variable used below.
                                                ma.RealArg = var1;
                                                ovars.Add(var1);
                                                ovs.Add(var1);

                                                // Builds the write-back statement "variable =
                                                // wrapper.value".
                                                var aop = new OperatorExpression(this);
                                                var oper2 = new ExpressionOper() { Typ = NOpers.OperatorEq };
                                                aop.Expr = oper2;
                                                oper2[0] = vr;
                                                var ep = new ExpressionPoint();
                                                ep.Left = new ExpressionVar() { Real = var1 };
                                                ep.Right = new ExpressionVar() { Name = "value" };
                                                // For non-nullable Java primitives the copy is
                                                // guarded: x = wrap.value != null ? wrap.value : 0,
                                                // with false for booleans. The condition uses a
                                                // clone so the same node is not placed twice in the
                                                // tree.
                                                if (Lang == TargetLang.Java && vr.ValTyp.IsStdPrimitive && !vr.ValTyp.IsNullable)
                                                {
                                                    if (vr.ValTyp.IsBoolean || vr.ValTyp.IsNumeric || vr.ValTyp.IsRealNumeric || vr.ValTyp.IsChar)
                                                    {
                                                        var eq3 = new ExpressionQuestion();
                                                        var equal1 = new ExpressionOper() { Typ = NOpers.Noteq };
                                                        equal1[0] = ep.Clone();
                                                        equal1[1] = new ExpressionNull();
                                                        eq3.Cond = equal1;
                                                        equal1.ValTyp = new ValType("bool", null);
                                                        eq3.Var1 = ep;
                                                        if (vr.ValTyp.IsBoolean)
                                                            eq3.Var2 = new ExpressionConstant("false", "bool");
                                                        else
                                                            eq3.Var2 = new ExpressionConstant("0", null) { ValTyp = vr.ValTyp };
                                                        oper2[1] = eq3;
                                                    }
                                                    else
                                                        oper2[1] = ep;
                                                }
                                                else
                                                    oper2[1] = ep;

                                                opers.Add(aop);
                                            } // else <= rmp is ref or out
                                        } // else <= vr.ValTyp != null
                                    } // if (ma.IsOut || ma.IsRef)
                                } // foreach MethodArgument
                                // An if-condition or a return value cannot be followed by
                                // write-backs inside itself. The call result is therefore moved
                                // into a temporary named "inoutres" plus GetRandVal(), declared
                                // before the statement and typed with the call's own ValTyp.
                                if (ope is OperatorIfThenElse || ope is OperatorReturn)
                                {
                                    var var2 = new OperatorVar(this);
                                    var2.ValTyp = em.ValTyp;
                                    var2.Name = string.Format("inoutres{0}", GetRandVal()); // auto name, not saved!
                                    ovs.Add(var2);
                                    var2.RefOutParams.AddRange(rs); // as refs
                                    var2.Initial = em;
                                    var next  = em.Owner;
                                    // Extends the temporary's initialiser up through member
                                    // accesses in which the call is the right side, so in
                                    // a.b.Find(out i) the whole chain moves into the temporary
                                    // rather than only Find(out i).
                                    while (next != null)
                                    {
                                        if (!(next is ExpressionPoint) || var2.Initial != (next as ExpressionPoint).Right)
                                            break;
                                        var2.Initial = next as ExpressionPoint;
                                        next = next.Owner;
                                    }
                                    // новый тип variable, например IndexOf<char> вместо IndexOf<T>
                                    ExpressionVar expresson = new ExpressionVar() { ValTyp = em.ValTyp };
                                    expresson.Real = var2;
                                    // The moved part of the condition or return value is replaced
                                    // by a reference to the temporary.
                                    if (ope is OperatorIfThenElse)
                                    {
                                        (ope as OperatorIfThenElse).Condition = (ope as OperatorIfThenElse).Condition.Replace(var2.Initial, expresson);
                                    }
                                    else if (ope is OperatorReturn)
                                        (ope as OperatorReturn).RetVal = (ope as OperatorReturn).RetVal.Replace(var2.Initial, expresson);
                                }
                                else if (ope is OperatorVar && Lang == TargetLang.Rust)
                                {
                                    (ope as OperatorVar).RefOutParams.AddRange(rs);
                                }
                                else if (ope is OperatorExpression && Lang == TargetLang.Rust)
                                {
                                    // A Rust expression statement is replaced by a declaration
                                    // whose RefOutParams carry the by-reference variables. The
                                    // branches below choose that declaration's name and initial
                                    // value.
                                    var ov = new OperatorVar(this);
                                    // the hack to change the operator expression like "variable = anymethod(variable1, *args*)"
                                    // replace it with "return-value var = anymethod(*args*);" added before operator expression and after replacements
                                    // may add unneeded space for functions with void return type, but that something like wrapper
                                    if (exr is ExpressionOper && (exr as ExpressionOper).Typ == NOpers.OperatorEq)
                                    {
                                        // if left is var already, do nothing
                                        var oow = exr as ExpressionOper;
                                        // When the left side already refers to a declared
                                        // variable, the declaration reuses its name and type and
                                        // no extra assignment is needed.
                                        if (oow[0] is ExpressionVar && (oow[0] as ExpressionVar).Real is OperatorVar)
                                        {
                                            ov.Name = (oow[0] as ExpressionVar).Name;
                                            ov.ValTyp = oow[0].ValTyp;
                                        }
                                        else
                                        {
                                            // Otherwise the right side goes into a temporary, and
                                            // "left = temporary" is inserted just after the
                                            // statement.
                                            ov.Name = ov.TargetName = string.Format("inoutres{0}", GetRandVal()); // not saved name, so use ov.TTN
                                            var assign = new ExpressionOper() { Typ = NOpers.OperatorEq };
                                            assign[0] = oow[0];
                                            assign[1] = new ExpressionVar() { Real = ov, Name = ov.Name };

                                            m_Opers.Insert(n + 1, new OperatorExpression(this) { Expr = assign });
                                        }
                                        // In both assignment cases, the declaration is initialised
                                        // with the right side of the original assignment.
                                        ov.Initial = (exr as ExpressionOper)[1];
                                    } // ExpressionOper && AnyAssign
                                    else if (exr is ExpressionPoint && (exr as ExpressionPoint).Right is ExpressionMethod
                                        && ((exr as ExpressionPoint).Right as ExpressionMethod).Real != null
                                        && ((exr as ExpressionPoint).Right as ExpressionMethod).Real.GetSetParent != null
                                        && ((exr as ExpressionPoint).Right as ExpressionMethod).ArgsCount == 1)
                                    {
                                        // For a one-argument call whose target has a GetSetParent,
                                        // the argument is moved into a temporary declared at n.
                                        // The call statement is re-added after it, now using the
                                        // temporary; for a type conversion, only the converted
                                        // inner value is moved.
                                        var meth = (exr as ExpressionPoint).Right as ExpressionMethod;
                                        ov.Name = ov.TargetName = string.Format("inoutres{0}", GetRandVal());
                                        if (meth[0].Value is ExpressionTotype)
                                        {
                                            var tos = meth[0].Value as ExpressionTotype;
                                            ov.Initial = tos.Arg;
                                            ov.ValTyp = tos.Arg.ValTyp;
                                            tos.Arg = new ExpressionVar() { Real = ov, Name = ov.Name };
                                        }
                                        else
                                        {
                                            ov.Initial = meth[0].Value;
                                            ov.ValTyp = meth[0].ValTyp;
                                            meth[0].Value = new ExpressionVar() { Real = ov, Name = ov.Name };
                                        }
                                        m_Opers.Insert(n + 1, new OperatorExpression(this) { Expr = exr });
                                    }
                                    else
                                    {
                                        // Any other expression becomes the initial value; it is
                                        // given a name only when the first ref/out call's result
                                        // is known and not void.
                                        if (meths[0].ValTyp != null && !meths[0].ValTyp.IsSystemName("void"))
                                            ov.Name = ov.TargetName = string.Format("inoutres{0}", GetRandVal()); // not saved name, so use ov.TTN
                                        ov.Initial = exr;
                                    } // in other cases result of expr does not matter, so may stay anonymous
                                    // The original statement at n is replaced by the declaration
                                    // that carries RefOutParams; Rust emits the call in that form.
                                    m_Opers[n] = ov;
                                    ov.RefOutParams.AddRange(rs); // as refs
                                } // OperatorExpression && Rust
                            } // if (Lang != TargetLang.CSharp)

                        } // foreach (ExpressionMethod em in meths)
                        // For if and return, both lists go before the statement; inserting opers
                        // and then ovs at n gives [declarations, write-backs, statement].
                        // Otherwise write-backs are inserted after the statement first, so n still
                        // points at it, and then declarations before it: [declarations, statement,
                        // write-backs].
                        if (ope is OperatorIfThenElse || ope is OperatorReturn)
                        {
                            m_Opers.InsertRange(n, opers);
                            m_Opers.InsertRange(n, ovs);
                        }
                        else
                        {
                            m_Opers.InsertRange(n + 1, opers);
                            m_Opers.InsertRange(n, ovs);
                        }
                    } // if (meths.Count != 0)
                } // if (exr != null)
            } // for (int n = m_Opers.Count - 1; n >= 0; n--)
        } // PostParse
        #endregion

        #region Generate
        /// <summary>
        /// Brace-style targets share one path with shortcuts for single statements under Then and
        /// Else; Python writes statements only, using "pass" when empty; any other target gets
        /// marker text.
        /// </summary>
        public override void Generate(StringBuilder res, GenParams pars)
        {
            // One deeper parameter set is shared by all statements in the loop, so per-statement
            // fields such as RustGetMut are reset before each one.
            GenParams pn = pars.CreateNext();

            if (pars.Lang == TargetLang.CSharp || pars.Lang == TargetLang.Java
                || pars.Lang == TargetLang.JS || pars.Lang == TargetLang.PHP
                || pars.Lang == TargetLang.Rust)
            {
                if (m_Opers.Count == 1)
                {
                    var oper = m_Opers[0];
                    // check if-then-need_brackets or else-if Other block. Но с точкой с запятой есть проблема...
                    if (Name == "Else" && (pars.Lang != TargetLang.Rust || oper is OperatorIfThenElse))
                        if (!(oper is OperatorUsing) && !(oper is OperatorVar)) // нельзя убирать скобки... но всё же не уверен, из-за атрибута
                        {
                            // check if-else-if? (maybe more, but it's hack anyway!)
                            GenParams pt;
                            // A nested if stays at the current level with IgnoreNextNewline set;
                            // other statements go one level deeper.
                            if (oper is OperatorIfThenElse)
                            {
                                pt = new GenParams(pars);
                                pt.IgnoreNextNewline = true;
                            }
                            else
                            {
                                pt = pars.CreateNext();
                            }

                            pt.CurOperator = oper;
                            oper.Generate(res, pt);
                            return;
                        }
                    // A single simple statement under Then is emitted without braces, except for
                    // Rust.
                    if (Name == "Then" && pars.Lang != TargetLang.Rust)
                        if (oper is OperatorExpression || oper is OperatorReturn
                            || oper is OperatorThrow || oper is OperatorMisc)
                        {
                            GenParams pt = pars.CreateNext();
                            pt.CurOperator = oper;
                            oper.Generate(res, pt);
                            return;
                        }
                } // if (m_Opers.Count == 1)

                // Braces are left out when NoBlockBrackets is set, and for a block directly under
                // a switch in C# or Java. In C# the opening brace goes on its own line.
                if (!pars.NoBlockBrackets)
                    if (!(Parent is OperatorSwitch) || (pars.Lang != TargetLang.CSharp && pars.Lang != TargetLang.Java))
                    {
                        if (pars.Lang == TargetLang.CSharp)
                            pars.OutNewline(res);
                        res.Append('{');
                    }

                for (int i = 0; i < m_Opers.Count; i++)
                {
                    Operator oper = m_Opers[i];
                    pn.CurOperator = oper;
                    // reset message for new operator
                    pn.RustGetMut = false;
                    oper.Generate(res, pn);
                }

                // With NoBlockBrackets there is no closing newline or brace either.
                if (pars.NoBlockBrackets)
                    return;

                if (!(Parent is OperatorSwitch) || (pars.Lang != TargetLang.CSharp && pars.Lang != TargetLang.Java))
                {
                    pars.OutNewline(res);
                    res.Append('}');
                }
            }
            else if (pars.Lang == TargetLang.Python)
            {
                // An empty Python block still needs a statement, so "pass" is written at the inner
                // indentation.
                if (m_Opers.Count == 0)
                {
                    pn.OutNewline(res);
                    res.Append("pass");
                    return;
                }
                foreach (Operator oper in m_Opers)
                {
                    pn.CurOperator = oper;
                    oper.Generate(res, pn);
                }
            }
            else
            {
                res.AppendFormat("[if-then-else] not supported in {0}", pars.Lang);
            }
        } // Generate
        #endregion

        #region FindVar
        /// <summary>
        /// Only statements that themselves implement ICanHasVariables are searched, in order, and
        /// the first match wins; null means no statement declares the name.
        /// </summary>
        public IVariable FindVar(string name)
        {
            foreach (Operator op in m_Opers)
            {
                if (op is ICanHasVariables)
                {
                    IVariable res = (op as ICanHasVariables).FindVar(name);
                    if (res != null)
                        return res;
                }
            }
            return null;
        }
        #endregion
    } // Block

    /// <summary>
    /// Statement that wraps a nested Block and passes tree queries to it; Generate adjusts
    /// indentation and braces for each target.
    /// </summary>
    public class OperatorBlock : Operator
    {
        private Block m_Body;
        public Block Body
        {
            get { return m_Body; }
            // The setter sets Parent without a null check, so the assigned block must be non-null.
            set {
                m_Body = value;
                m_Body.Parent = this;
            }
        }

        public OperatorBlock(StructNode own) : base(own) {}

        #region ToString
        public override string ToString()
        {
            // Shows the body's own text, or "?" when there is no body.
            return string.Format("{0}", Body == null ? "?" : Body.ToString());
        } // ToString
        #endregion

        #region SetTargetNames
        public override void SetTargetNames()
        {
            if (Body != null)
                Body.SetTargetNames();
        }
        #endregion

        public override bool HasContinue
        {
            get {
                return Body != null && Body.HasContinue;
            }
        } // HasContinue

        public override bool HasBreak
        {
            get {
                return Body != null && Body.HasBreak;
            }
        } // HasBreak

        #region GetAllOperators
        /// <summary>
        /// The base implementation runs first, then the body's operators are appended.
        /// </summary>
        public override void GetAllOperators(List<Operator> ops)
        {
            base.GetAllOperators(ops);
            if (Body != null)
                Body.GetAllOperators(ops);
        }
        #endregion

        public override List<StructNode> GetChildren()
        {
            List<StructNode> res = new List<StructNode>();
            if (Body != null)
                res.Add(Body);
            return res;
        } // GetChildren

        #region GetExceptions
        public override void GetExceptions(List<IType> res, List<IMemberMethod> mem)
        {
            if (Body != null)
                Body.GetExceptions(res, mem);
        }
        #endregion

        #region GetAllExpressions
        public override void GetAllExpressions(List<Expression> res)
        {
            if (Body != null)
                Body.GetAllExpressions(res);
        }
        #endregion

        #region GetScriptImportTypes
        public override void GetScriptImportTypes(List<UType> res, IStructNode it)
        {
            if (Body != null)
                Body.GetScriptImportTypes(res, it);
        }
        #endregion

        #region GetTypesAndMembers
        public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
        {
            if (Body != null)
                Body.GetTypesAndMembers(res);
        }
        #endregion

        #region Generate
        /// <summary>
        /// C#, JS, Rust and Java write the body one level deeper. Python writes it at the enclosing
        /// level by lowering Level around the call and raising it again afterwards. PHP uses a copy
        /// two levels shallower with NoBlockBrackets set. Other targets get marker text.
        /// </summary>
        public override void Generate(StringBuilder res, GenParams pars)
        {
            if (pars.Lang == TargetLang.CSharp || pars.Lang == TargetLang.JS
                || pars.Lang == TargetLang.Rust || pars.Lang == TargetLang.Java)
            {
                if (Body != null)
                    Body.Generate(res, pars.CreateNext());
            }
            else if (pars.Lang == TargetLang.Python)
            {
                if (Body != null)
                {
                    // Level is restored after the call, because Python shares the caller's
                    // parameter object here.
                    pars.Level--;
                    Body.Generate(res, pars);
                    pars.Level++;
                }
            }
            else if (pars.Lang == TargetLang.PHP)
            {
                GenParams np = pars.CreateNext();
                // PHP emits the body without braces and two levels shallower.
                np.Level -= 2;
                np.NoBlockBrackets = true;
                if (Body != null)
                    Body.Generate(res, np);
            }
            else
            {
                res.AppendFormat("[block] not supported in {0}", pars.Lang);
            }
        } // Generate
        #endregion

        /// <summary>
        /// Writes several Python statements on one line, separated by semicolons. The first is
        /// written as generated; each later one is generated into a scratch buffer, trimmed and
        /// appended after "; ". For example, outputs "\n  a = 1" and "\n  b = 2" become "\n  a = 1;
        /// b = 2".
        /// </summary>
        public static void GeneratePyWithCommas(List<Operator> opers, StringBuilder res, GenParams pars)
        {
            if (opers.Count == 0)
                return;

            // first without dexorating
            opers[0].Generate(res, pars);
            if (opers.Count == 1)
                return;

            var sb = new StringBuilder();
            // add semicolons
            for (int i = 1; i < opers.Count; ++i)
            {
                // The scratch buffer is emptied so each statement is trimmed on its own.
                sb.Length = 0;
                opers[i].Generate(sb, pars);
                // A semicolon is added only when the output does not already end with one.
                if (res[res.Length - 1] != ';')
                    res.Append(';');
                res.AppendFormat(" {0}", sb.ToString().Trim());
            }
        } // GeneratePyWithCommas
    } // OperatorBlock

    /// <summary>
    /// Placeholder statement whose Text is written as "ERROR: &lt;text&gt;" on a new line for every
    /// target and is also its ToString.
    /// </summary>
    public class ErrorOperator : Operator
    {
        public string Text;

        public ErrorOperator(StructNode own) : base(own) {}

        #region ToString
        public override string ToString()
        {
            return Text;
        }
        #endregion

        #region Generate
        public override void Generate(StringBuilder res, GenParams pars)
        {
            pars.OutNewline(res);
            res.AppendFormat("ERROR: {0}", Text);
        }
        #endregion
    } // ErrorOperator
} // VelraVex
