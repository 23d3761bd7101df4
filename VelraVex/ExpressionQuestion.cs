/*
 * Models the conditional "cond ? a : b" as three child expressions, each owned through a setter
 * that makes this node its Owner. Tree walks visit Cond, Var1 and Var2 in that order and skip null
 * children. Correct fixes all three and then, outside CSharp, wraps in a conversion each branch
 * whose type differs from the computed result type. Generate writes each target language's own
 * conditional form.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
    public class ExpressionQuestion : Expression
    {
        private Expression m_Cond;
        private Expression m_Var1;
        private Expression m_Var2;
        public Expression Cond
        {
            get { return m_Cond; }
            set
            {
                m_Cond = value;
                if (m_Cond != null)
                {
                    m_Cond.Owner = this;
                }
            }
        }

        public Expression Var1
        {
            get { return m_Var1; }
            set
            {
                m_Var1 = value;
                if (m_Var1 != null)
                {
                    m_Var1.Owner = this;
                }
            }
        }

        public Expression Var2
        {
            get { return m_Var2; }
            set
            {
                m_Var2 = value;
                if (m_Var2 != null)
                {
                    m_Var2.Owner = this;
                }
            }
        }

        /// <summary>
        /// All three children must be non-null. The clones are assigned through the setters, so the
        /// new node owns them.
        /// </summary>
        public override Expression Clone()
        {
            ExpressionQuestion eq = new ExpressionQuestion();
            eq.Cond = Cond.Clone();
            eq.Var1 = Var1.Clone();
            eq.Var2 = Var2.Clone();
            return eq;
        }

        public override string ToString()
        {
            return String.Format("{0} ? {1} : {2}", Cond, Var1, Var2);
        }

        public override void GetMethodsWithRefOutArguments(List<ExpressionMethod> res)
        {
            if (Cond != null)
            {
                Cond.GetMethodsWithRefOutArguments(res);
            }
            if (Var1 != null)
            {
                Var1.GetMethodsWithRefOutArguments(res);
            }
            if (Var2 != null)
            {
                Var2.GetMethodsWithRefOutArguments(res);
            }
        }
        public override void GetScriptImportTypes(List<UType> res, IStructNode it)
        {
            base.GetScriptImportTypes(res, it);
            if (Cond != null)
            {
                Cond.GetScriptImportTypes(res, it);
            }
            if (Var1 != null)
            {
                Var1.GetScriptImportTypes(res, it);
            }
            if (Var2 != null)
            {
                Var2.GetScriptImportTypes(res, it);
            }
        }

        public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
        {
            base.GetTypesAndMembers(res);
            if (Cond != null)
            {
                Cond.GetTypesAndMembers(res);
            }
            if (Var1 != null)
            {
                Var1.GetTypesAndMembers(res);
            }
            if (Var2 != null)
            {
                Var2.GetTypesAndMembers(res);
            }
        }

        public override void GetAllExpressions(List<Expression> res)
        {
            res.Add(this);
            if (Cond != null)
            {
                Cond.GetAllExpressions(res);
            }
            if (Var1 != null)
            {
                Var1.GetAllExpressions(res);
            }
            if (Var2 != null)
            {
                Var2.GetAllExpressions(res);
            }
        }

        public override void GetLvalExpressions(List<ExpressionOper> res, IStructNode it)
        {

            if (Cond != null)
            {
                Cond.GetLvalExpressions(res, it);
            }
            if (Var1 != null)
            {
                Var1.GetLvalExpressions(res, it);
            }
            if (Var2 != null)
            {
                Var2.GetLvalExpressions(res, it);
            }

        }

        public override bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
        {
            if (Cond != null && Cond.CanChangeValueOf(e, stack))
            {
                return true;
            }
            if (Var1 != null && Var1.CanChangeValueOf(e, stack))
            {
                return true;
            }
            if (Var2 != null && Var2.CanChangeValueOf(e, stack))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// All three children must be non-null. Each replacement is assigned through a setter and
        /// so is owned here, and the base then decides for this node itself.
        /// </summary>
        public override Expression Replace(Expression old, Expression ne)
        {
            Cond = Cond.Replace(old, ne);
            Var1 = Var1.Replace(old, ne);
            Var2 = Var2.Replace(old, ne);
            return base.Replace(old, ne);
        }

        public override void GetExceptions(List<IType> ex, List<IMemberMethod> mem)
        {
            if (Cond != null)
            {
                Cond.GetExceptions(ex, mem);
            }
            if (Var1 != null)
            {
                Var1.GetExceptions(ex, mem);
            }
            if (Var2 != null)
            {
                Var2.GetExceptions(ex, mem);
            }
        }

        /// <summary>
        /// Generate brackets the whole conditional itself for Java, JS, PHP, CSharp and Python, so
        /// no extra brackets are needed around it.
        /// </summary>
        public override bool IsSimple(GenParams pars)
        {
            return true;
        }

        /// <summary>
        /// Result type: a null branch takes the other branch's type. If one branch's type is
        /// contained in the other, the containing type is used, as TypeHelper.Contains decides, and
        /// an integer branch beside a real one takes the real type; otherwise Var1's type.
        /// Assignments are ignored.
        /// </summary>
        public override ValType ValTyp
        {
            get
            {
                if (Var1 is ExpressionNull)
                {
                    return Var2.ValTyp;
                }
                if (Var2 is ExpressionNull)
                {
                    return Var1.ValTyp;
                }
                if (Var1.ValTyp != null && Var2.ValTyp != null && Var1.ValTyp.Real != null && Var2.ValTyp.Real != null)
                {
                    if (TypeHelper.Contains(Var1.ValTyp.Real, Var2.ValTyp.Real))
                    {
                        return Var2.ValTyp;
                    }
                    if (TypeHelper.Contains(Var2.ValTyp.Real, Var1.ValTyp.Real))
                    {
                        return Var1.ValTyp;
                    }
                    // Only an integer Var1 beside a real Var2 reaches this case. Example: c ? 1 :
                    // 2.5 yields Var2's real type, while c ? 2.5 : 1 falls through to Var1's type,
                    // which is already real.
                    if (Var1.ValTyp.IsNumeric && Var2.ValTyp.IsRealNumeric)
                    {
                        return Var2.ValTyp;
                    }
                }
                return Var1.ValTyp;
            }
            set
            {
            }
        }

        public override Expression Correct(IStructNode it, bool left)
        {
            // An error is recorded when the conditional appears on the left of an assignment, but
            // correction still continues.
            if (left)
            {
                it.AddError("This operator can't be in left part");
            }
            Cond = Cond.Correct(it, false);
            Var1 = Var1.Correct(it, false);
            Var2 = Var2.Correct(it, false);
            // The C# source's branches already fit each other, so C# output needs no casts here.
            if (it.Lang == TargetLang.CSharp)
                return this;
            // ValTyp is recomputed from the corrected branches on each read. Example: c ? 1 : 2.5
            // wraps 1 in a conversion to the real type, and each wrapped branch is corrected in
            // turn.
            if (!ValType.IsEquals(Var1.ValTyp, ValTyp))
            {
                Var1 = new ExpressionTotype(ValTyp, Var1).Correct(it, false);
            }
            if (!ValType.IsEquals(Var2.ValTyp, ValTyp))
            {
                Var2 = new ExpressionTotype(ValTyp, Var2).Correct(it, false);
            }
            return this;
        }

        public override void Generate(StringBuilder res, GenParams pars)
        {
            if (pars.Lang == TargetLang.Java || pars.Lang == TargetLang.JS || pars.Lang == TargetLang.PHP || pars.Lang == TargetLang.CSharp)
            {
                res.Append('(');
                Cond.Generate(res, pars);
                res.Append(" ? ");
                Var1.Generate(res, pars);
                res.Append(" : ");
                Var2.Generate(res, pars);
                res.Append(')');
            }
            else if (pars.Lang == TargetLang.Python)
            {
                // Python puts the value before the test: (a if c else b).
                res.Append('(');
                Var1.Generate(res, pars);
                res.Append(" if ");
                Cond.Generate(res, pars);
                res.Append(" else ");
                Var2.Generate(res, pars);
                res.Append(')');
            }
            else if (pars.Lang == TargetLang.Rust)
            {
                // Rust writes an if-else expression. The caller's reference request must not apply
                // to the condition, so OutRustRef is cleared for Cond and restored before each
                // branch, since a branch's own output can clear it. The flag is left cleared at
                // the end.
                bool need_ref = pars.OutRustRef;
                pars.OutRustRef = false;
                res.Append("if ");
                Cond.Generate(res, pars);
                res.Append(" { ");
                pars.OutRustRef = need_ref;
                Var1.Generate(res, pars);
                res.Append(" } else { ");
                pars.OutRustRef = need_ref;
                Var2.Generate(res, pars);
                res.Append(" }");
                pars.OutRustRef = false;
            }
            else
            {
                // Any other target gets marker text naming the language instead of code.
                res.AppendFormat("[?] not supported in {0}", pars.Lang);
            }
        }
    }
}
