/*
 * Wraps one argument expression under an await. The exception, lvalue, import-type,
 * type-and-member and ref/out method walks are forwarded to that argument and skipped when it is
 * null. The Arg setter makes this node the argument's Owner, so searches that climb Owner links
 * from the argument pass through it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
    public class AwaitExpression : Expression
    {
        private Expression m_Arg;
        public Expression Arg
        {
            get { return m_Arg; }
            set
            {
                m_Arg = value;
                if (m_Arg != null)
                {
                    m_Arg.Owner = this;
                }
            }
        }
        public override string ToString()
        {
            return String.Format("await: {0}", m_Arg.ToString());
        }

        public override Expression Clone()
        {
            AwaitExpression e = new AwaitExpression();
            e.m_Arg = m_Arg.Clone();
            return e;
        }

        /// <summary>
        /// Adds the argument node itself, not its own sub-expressions, and then runs the base walk.
        /// </summary>
        public override void GetAllExpressions(List<Expression> res)
        {
            res.Add(m_Arg);
            base.GetAllExpressions(res);
        }

        public override void GetExceptions(List<IType> ex, List<IMemberMethod> mem)
        {
            if (m_Arg != null)
            {
                m_Arg.GetExceptions(ex, mem);
            }
        }

        public override void GetLvalExpressions(List<ExpressionOper> res, IStructNode it)
        {
            if (m_Arg != null)
            {
                m_Arg.GetLvalExpressions(res, it);
            }
        }

        public override void GetScriptImportTypes(List<UType> res, IStructNode it)
        {
            if (m_Arg != null)
            {
                m_Arg.GetScriptImportTypes(res, it);
            }
        }

        public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
        {
            if (m_Arg != null)
            {
                m_Arg.GetTypesAndMembers(res);
            }
        }

        public override void GetMethodsWithRefOutArguments(List<ExpressionMethod> res)
        {
            if (m_Arg != null)
            {
                m_Arg.GetMethodsWithRefOutArguments(res);
            }

        }

        /// <summary>
        /// Assigns through the Arg property so the replacement gets this node as its Owner. The
        /// await node itself stays in the tree and is returned.
        /// </summary>
        public override Expression Replace(Expression old, Expression ne)
        {
            Arg = m_Arg.Replace(old, ne);
            return this;
        }

        public override bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
        {
            if (m_Arg != null)
            {
                m_Arg.CanChangeValueOf(e, stack);
            }
            return false;
        }

        /// <summary>
        /// Writes the same fixed marker text for every target language. An await therefore reaches
        /// the output as that text instead of as code for its argument.
        /// </summary>
        public override void Generate(StringBuilder res, GenParams pars)
        {
            res.AppendFormat("ERROR: AWAIT NOT SUPPORTED NOW ");
        }
    }
}
