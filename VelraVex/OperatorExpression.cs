/*
 * Represents a statement made of one expression, held in Expr, and writes it as target-language
 * source. Each analysis override forwards to Expr, and does nothing or answers false when Expr is
 * null. PostParse replaces Expr with its corrected form and, for Python, rejects repeated lvalue
 * subexpressions. Generate then writes the statement. Python and Rust share a path that also emits
 * lvalue subexpressions before the statement and postfix updates after it. Java, JS, PHP and C#
 * share a simpler path.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
    public class OperatorExpression : Operator
    {
        /// <summary>
        /// The wrapped expression. When it is null, ToString returns "?" and the Java/JS/PHP/C#
        /// branch of Generate writes an error marker instead of code.
        /// </summary>
        public Expression Expr;
        public OperatorExpression( StructNode own ) : base(own)
        {
        }

        /// <summary>
        /// The statement adds no effect of its own, so the answer is true only when Expr exists and
        /// reports that it can change e's size.
        /// </summary>
        public override bool CanChangeSizeOf(Expression e)
        {
            if (Expr != null && Expr.CanChangeSizeOf(e))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Like CanChangeSizeOf, this delegates to Expr and passes on the same stack list.
        /// </summary>
        public override bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
        {
            if (Expr != null && Expr.CanChangeValueOf(e, stack))
            {
                return true;
            }
            return false;
        }
        public override void GetScriptImportTypes(List<UType> res, IStructNode it)
        {
            if (Expr != null)
                Expr.GetScriptImportTypes(res, it);
        }
        public override void GetExceptions(List<IType> res, List<IMemberMethod> mem)
        {
            if (Expr != null)
                Expr.GetExceptions(res, mem);
        }
        public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
        {
            if (Expr != null)
                Expr.GetTypesAndMembers(res);
        }
        public override void GetAllExpressions(List<Expression> res)
        {
            if (Expr != null)
                Expr.GetAllExpressions(res);
        }

        public override string ToString()
        {
            if( Expr == null ) {
                return "?";
            }
            return Expr.ToString() + ";";
        }

        /// <summary>
        /// For Python targets, one statement may not hold two lvalue subexpressions with identical
        /// text. A violation is reported through AddError rather than through the return value,
        /// which is true on every path shown.
        /// </summary>
        public bool PostParse()
        {
            // Correct may return a different node, so its result replaces Expr. The lvalue scan
            // below and Generate then both work on the corrected tree.
            Expr = Expr.Correct(this, false);
            if (Lang == TargetLang.Python)
            {
                List<ExpressionOper> arr = new List<ExpressionOper>();
                Expr.GetLvalExpressions(arr, this);
                
                // With one or no lvalue subexpression there can be no duplicate. For example, if
                // two items both print as "i++", the second adds one error and the scan stops.
                if (arr.Count > 1)
                {
                    List<string> strused = new List<string>();
                    foreach (ExpressionOper item in arr)
                    {
                        string itstr = item.ToString();
                        if( !strused.Contains(itstr) )
                            strused.Add(itstr);
                        else
                        {
                            AddError(string.Format("Two expressions {0} not allowed in on expression", itstr));
                            break;
                        }
                    }
                }
            }            
            return true;
        }
        
        public override void Generate(StringBuilder res, GenParams pars)
        {
            // Recorded in pars before any output, for the expressions generated below.
            pars.CurOperator = this;

            if (pars.Lang == TargetLang.Python || pars.Lang == TargetLang.Rust)
            {
                pars.OutNewline(res);

                OutComments(res, pars);                

                // Collects lvalue-producing subexpressions. If Expr itself is such an operator, it
                // is removed from the list so it is written once, by the statement itself, and not
                // again in the pre-statement pass.
                List<ExpressionOper> pyioarr = new List<ExpressionOper>();
                Expr.GetLvalExpressions(pyioarr, this);
                if ((Expr is ExpressionOper) && pyioarr.Contains((Expr as ExpressionOper)))
                {
                    pyioarr.Remove((Expr as ExpressionOper));
                }

                // Any remaining lvalue operators go to _outLvalsOpersBefore ahead of the statement
                // text.
                if (pyioarr.Count > 0)
                {
                    this._outLvalsOpersBefore(pyioarr, res, pars);
                }

                if ( Expr == null ) {
                    res.Append(" ERROR (null expression)");
                }
                else
                {
                    // An ignorable value type ends generation here. Only the newline, comments and
                    // pre-statement output have been written, and in this case neither the Rust
                    // ';' nor the postfix updates are written.
                    if (Expr.ValTyp != null && Expr.ValTyp.IsIgnorable(pars.Lang))
                    {
                        return;
                    }
                    // The same ignorable check applies to the left side of a point expression,
                    // either directly or as the first argument of an operator.
                    if (Expr is ExpressionPoint)
                    {
                        ValType vt = (Expr as ExpressionPoint).Left.ValTyp;
                        if (vt != null && vt.IsIgnorable(pars.Lang))
                            return;
                    }
                    else if (Expr is ExpressionOper && (Expr as ExpressionOper).ArgsCount > 0)
                    {
                        Expression fst = (Expr as ExpressionOper)[0];
                        if (fst is ExpressionPoint)
                        {
                            ValType vt = (fst as ExpressionPoint).Left.ValTyp;
                            if (vt != null && vt.IsIgnorable(pars.Lang))
                                return;                            
                        }
                    }

                    // This handles a Rust assignment to a variable that is both RefCell and ref,
                    // where the right side's text contains the variable's text, such as x = x + 1.
                    // The right side is first evaluated, converted to the target type, into a
                    // temporary, and the variable is assigned from it on the next line.
                    if (pars.Lang == TargetLang.Rust && Expr is ExpressionOper && (Expr as ExpressionOper).Typ == NOpers.OperatorEq && (Expr as ExpressionOper)[0].ValTyp.IsRustRefCell && (Expr as ExpressionOper)[0].ValTyp.IsRustRef && (Expr as ExpressionOper)[0] is ExpressionVar
                        && (Expr as ExpressionOper)[1].ToString().Contains((Expr as ExpressionOper)[0].ToString()))
                    {
                        ExpressionOper op = Expr as ExpressionOper;
                        ExpressionVar v = (Expr as ExpressionOper)[0] as ExpressionVar;
                        // The temporary is named from the lowercased variable name. A variable
                        // named Count gives "let count_temp = ...;" followed by "Count =
                        // count_temp".
                        res.AppendFormat("let {0}_temp = ", v.Name.ToLower());
                        ExpressionTotype.GenerateWithConversion(op[1], op[0].ValTyp, res, pars);
                        res.Append(";");
                        pars.OutNewline(res);
                        op[0].Generate(res, pars);
                        res.AppendFormat(" = {0}_temp", v.Name.ToLower());
                    }
                    else
                        Expr.Generate(res, pars);
                    // Rust statements, including the temporary form above, end with ';'. Python
                    // gets none.
                    if (pars.Lang == TargetLang.Rust)
                    {
                        res.Append(';');
                    }
                }

                // The flag is cleared here, and postfix increments and decrements (as += 1 and
                // -= 1) are written after the statement so they take effect after its value is used.
                if (pars.OutOnlyLval)
                {
                    pars.OutOnlyLval = false;                    

                    foreach (ExpressionOper eop in pyioarr)
                    {
                        // Only postfix ++ and -- operators that have arguments are written here,
                        // each on its own line through GeneratePy1. Other collected operators are
                        // handled only by the pre-statement pass.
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

                return;
            }
            else
            if (pars.Lang == TargetLang.Java || pars.Lang == TargetLang.JS || pars.Lang == TargetLang.PHP || pars.Lang == TargetLang.CSharp )
            {
                // No lvalue subexpressions are split out in this path. The expression is written
                // whole and closed with ';', even after the null marker, unless it was skipped as
                // ignorable.
                pars.OutNewline(res);

                OutComments(res, pars);

                if ( Expr == null ) {
                    res.Append(" ERROR (null expression)");
                }
                else
                {
                    if (Expr.ValTyp != null && Expr.ValTyp.IsIgnorable(pars.Lang))
                    {
                        return;
                    }
                    if (Expr is ExpressionPoint)
                    {
                        ValType vt = (Expr as ExpressionPoint).Left.ValTyp;
                        if (vt != null && vt.IsIgnorable(pars.Lang))
                            return;
                    }
                    else if (Expr is ExpressionOper && (Expr as ExpressionOper).ArgsCount > 0)
                    {
                        Expression fst = (Expr as ExpressionOper)[0];
                        if (fst is ExpressionPoint)
                        {
                            ValType vt = (fst as ExpressionPoint).Left.ValTyp;
                            if (vt != null && vt.IsIgnorable(pars.Lang))
                                return;
                        }
                    }

                    Expr.Generate(res, pars);
                }
                res.Append(';');
                return;
            }

            // An unsupported language produces a visible placeholder in the output rather than an
            // exception.
            res.AppendFormat("[expression] not supported in {0}", pars.Lang);
        }
    }
}
