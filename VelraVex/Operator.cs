/*
 * Base class for statement nodes in a syntax tree that is written out in several target languages.
 * Its virtual analysis members return nothing, false or no exceptions by default, so each
 * statement kind overrides only the queries its parts answer. GetAllOperators adds the node
 * itself, and subclasses call it before walking their bodies. OutComments and _outLvalsOpersBefore
 * are helpers that the code generators in subclasses call before writing a statement.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace VelraVex
{
    /// <summary>
	/// </summary>
	public class Operator : StructNode, ICanThrowExceptions, IOperator, IStructNode
    {
        protected Operator(StructNode own) : base(own) { }

		public List<string> Comments { get; set; }

		public void OutComments(StringBuilder res, GenParams pars)
		{
			if (Comments == null) return;
			foreach (var it in Comments)
			{
				// Only entries that begin with one slash are written, and the rest is trimmed. "/
				// note" prints as "// note" (or "# note" for Python), while "// note" is skipped
				// by the next check because a slash still leads after the first one is dropped.
				if (it == null || !it.StartsWith("/")) continue;
				string s = it.Substring(1).Trim();
				if (string.IsNullOrEmpty(s) || s.StartsWith("/")) continue;
				if (pars.Lang == TargetLang.Python)
					res.Append("# ");
				else
					res.Append("// ");
				res.Append(s);
				pars.OutNewline(res);
			}
		}

		public virtual void GetExceptions(List<IType> res, List<IMemberMethod> mem)
		{
		}
		public virtual void GetScriptImportTypes(List<UType> res, IStructNode it)
		{
		}
		public virtual void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
		{
		}
		public virtual void SetTargetNames()
		{
		}
		public virtual bool CanChangeSizeOf(Expression e)
		{
			return false;
		}
		public virtual bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
		{
			return false;
		}
		public virtual void GetAllOperators(List<Operator> ops)
		{
			ops.Add(this);
		}
		public virtual void GetAllExpressions(List<Expression> res)
		{
		}
		public virtual bool HasContinue
		{
			get { return false; }
		}
		public virtual bool HasBreak
		{
			get { return false; }
		}

		/// <summary>
		/// Emits only the prefix-increment, prefix-decrement and assignment sub-expressions of an
		/// expression as their own statements, ahead of the statement that uses the value. Postfix
		/// forms are left for the caller to emit afterwards.
		/// </summary>
		protected void _outLvalsOpersBefore(List<ExpressionOper> eqExpr, StringBuilder res, GenParams pars)
		{
			// OutOnlyLval is left set on return; the caller clears it after generating the full
			// expression, as the Python and Rust switch generators do.
			pars.OutOnlyLval = true;
			foreach (var it in eqExpr)
			{
				if (it.ArgsCount > 0 && it.Typ != NOpers.PlusPlusAfter && it.Typ != NOpers.MinusMinusAfter)
				{
					if (it.Typ == NOpers.PlusPlusBefore || it.Typ == NOpers.MinusMinusBefore || (it.Typ & NOpers.OperatorEq) == NOpers.OperatorEq)
					{
						// The sub-expression is detached from its owner only for the GeneratePy1
						// call and reattached right after, so the tree is unchanged when this
						// returns.
						IExpression own = it.Owner;
						it.Owner = null;
						it.GeneratePy1(res, pars);
						it.Owner = own;
						pars.OutNewline(res);
					}
				}
			}
		}
	}
}
