/*
 * Models a while or do-while loop, with a condition and an optional body. For Python, JavaScript
 * and Java, PostParse may move a condition that it cannot write in place into the top of the body
 * and replace it with a constant true. Generate then writes the loop in the target syntax. Python
 * and Rust have no do-while, so a first_pass flag forces the first run there, and Rust writes a
 * literal true condition as "loop". Most analysis overrides pass their query on to Cond and Body.
 */
using System.Text;
using System.Collections.Generic;

namespace VelraVex
{
    /// <summary>
	/// </summary>
	public class OperatorWhile: Operator
    {
        public OperatorWhile(StructNode own) : base(own) { }
		/// <summary>
		/// When set, the body runs once before the condition is first tested.
		/// </summary>
		public bool DoWhile;
		public Expression Cond;
		Block m_Body; 
		public Block Body { 
				get { return m_Body;}
				// A body assigned here is reparented to this loop.
				set { if ((m_Body = value) != null) m_Body.Parent = this; }
		}
		public override List<StructNode> GetChildren()
		{
			List<StructNode> res = new List<StructNode>(); 
			if (Body != null) res.Add(Body);
			return res;
		}
		public override void GetAllOperators(List<Operator> ops)
		{
			base.GetAllOperators(ops); 
			if (Body != null) Body.GetAllOperators(ops);
		}

		public override bool CanChangeSizeOf(Expression e)
		{
			// Only the condition is asked here; the body is not consulted.
			if (Cond != null && Cond.CanChangeSizeOf(e))
				return true;
			return false;
		}
		public override bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
		{
			if (Cond != null && Cond.CanChangeValueOf(e, stack))
				return true;
			if (Body != null && Body.CanChangeValueOf(e, stack))
				return true;
            return false;
		}

		public override void GetScriptImportTypes(List<UType> res, IStructNode it)
		{
			if (Cond != null) Cond.GetScriptImportTypes(res, it);
			if (Body != null) Body.GetScriptImportTypes(res, it);
		}
		public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
		{
			if (Cond != null) Cond.GetTypesAndMembers(res);
			if (Body != null) Body.GetTypesAndMembers(res);
		}
		public override void GetAllExpressions(List<Expression> res)
		{
			if (Cond != null) Cond.GetAllExpressions(res);
			if (Body != null) Body.GetAllExpressions(res);
		}

		public override void GetExceptions(List<IType> res, List<IMemberMethod> mem)
		{
			if (Cond != null) Cond.GetExceptions(res, mem);
			if (Body != null) Body.GetExceptions(res, mem);
		}

		public override void SetTargetNames()
		{
			// Only the body has names to set; the condition is not visited.
			if (Body != null) Body.SetTargetNames();
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0}({1}) ", DoWhile ? "DoWhile" : "While", Cond);
			if (Body != null) sb.Append(Body);
			return sb.ToString();
		}

		/// <summary>
		/// Python has no assignment inside a while condition. A condition that contains assignments
		/// or increments (Python), or calls with ref/out arguments (Python, JavaScript, Java), is
		/// moved to the top of the body as "if cond: ... else: break", and the loop runs on
		/// "while True".
		/// </summary>
		public void PostParse()
		{
			if (Lang == TargetLang.Python || Lang == TargetLang.JS || Lang == TargetLang.Java)
			{
				if (Cond != null)
				{
					var list = new List<ExpressionOper>();
					// Assignments and increments are gathered only for Python; ref/out calls are
					// checked for all three languages.
					if (Lang == TargetLang.Python)
						Cond.GetLvalExpressions(list, this);
					var meths = new List<ExpressionMethod>();
					Cond.GetMethodsWithRefOutArguments(meths);
					if (list.Count > 0 || meths.Count > 0)
					{
						Body = TestOnTop(Cond, Body, Parent as StructNode);
						// The constant true replaces the test, and the moved "if cond ... else
						// break" now ends the loop.
						Cond = new ExpressionConstant("true", null) { ValTyp = new ValType("bool", null)};
					}
				}
			}
		}

		/// <summary>
		/// Puts "if cond ... else break" on top of body and returns the body (OperatorFor uses it too).
		/// </summary>
		internal static Block TestOnTop(Expression cond, Block body, StructNode parent)
		{
			var oif = new OperatorIfThenElse(parent);
			oif.Condition = cond;
			oif.Else = new Block(parent, "Else");
			oif.Else.Add(new OperatorMisc(parent){Mnem = "break"});
			// A missing body is created, so the moved test always has a block to go into.
			if (body == null) body = new Block(parent, "Body");
			// The body is parsed already, so the moved test gets the ref/out call
			// rewriting of a block of its own, whose statements then go on top.
			var top = new Block(body, "Body");
			top.Add(oif);
			top.PostParse();
			// Statements are inserted at index 0 from the last to the first, which keeps their
			// order. [s1, s2] end up as s1, s2 ahead of the original statements.
			for (int k = top.Count - 1; k >= 0; k--)
				body.Insert(0, top[k]);
			return body;
		}

		public override void Generate(StringBuilder res, GenParams pars)
		{
			pars.OutNewline(res);
			if (Comments != null) OutComments(res, pars);
			if (pars.Lang == TargetLang.Java || pars.Lang == TargetLang.CSharp||
				    pars.Lang == TargetLang.JS || pars.Lang == TargetLang.PHP)
			{
				// For these languages do-while exists natively, and a missing body is written as
				// an empty block.
				if (DoWhile)
				{
					res.Append("do"); 
					if (Body == null)
						res.Append("{ } ");
					else
						Body.Generate(res, pars);
					res.Append(" while (");
					Cond.Generate(res, pars);
					res.Append("); ");
				}
                else
                {
				    res.Append("while (");
				    Cond.Generate(res, pars);
				    res.Append(") ");
                    if (Body == null)
                        res.Append("{ } ");
                    else
                    Body.Generate(res, pars);
                }
			}
			else if (pars.Lang == TargetLang.Python)
			{
				if (DoWhile)
				{
					// first_pass is True for the first test, which lets the loop enter regardless
					// of the condition. The body's first statement then sets it to False, so later
					// passes test the condition alone.
					res.Append("first_pass = True");
					pars.OutNewline(res);
					res.Append("while first_pass or (");
				Cond.Generate(res, pars);
				res.Append("):");
				pars.CreateNext().OutNewline(res);
					res.Append("first_pass = False");
					if (Body != null && Body.Count > 0)
						Body.Generate(res, pars);
				}
				else
				{
					res.Append("while ");
					Cond.Generate(res, pars);
					res.Append(':');
					// A missing body becomes "pass", since Python needs a statement after the
					// colon.
					if (Body == null)
						res.Append(" pass ");
					else
					Body.Generate(res, pars);
				}
			}
            else if (pars.Lang == TargetLang.Rust)
            {
                // A condition that is the literal constant "true" becomes Rust's "loop" rather
                // than "while true".
                if (Cond is ExpressionConstant && (Cond as ExpressionConstant).Val == "true")
                {
                    res.Append("loop ");
                    if (Body == null)
                        res.Append(" { } ");
                    else
                        Body.Generate(res, pars);
                }
                else
                {
                    if (DoWhile)
                    {
                        res.Append("let mut first_pass = true;");
                        pars.OutNewline(res);
                        res.Append("while first_pass || (");
                        Cond.Generate(res, pars);
                        res.Append(") {");
                        pars.CreateNext().OutNewline(res);
                        res.Append("first_pass = false;");
                        // NoBlockBrackets is set only around the body call, so the body is written
                        // inside the braces opened above. It is reset before the closing brace.
                        pars.NoBlockBrackets = true;
                        if (Body != null && Body.Count > 0)
                            Body.Generate(res, pars);
                        pars.NoBlockBrackets = false;
                        pars.OutNewline(res);
                        res.Append("}");
                    }
                    else
                    {
                        // No parentheses are added around the condition, since Rust's while takes
                        // a bare expression.
                        res.Append("while ");
                        Cond.Generate(res, pars);
                        if (Body == null)
                            res.Append("{ } ");
                        else
                            Body.Generate(res, pars);
                    }
                }
            }
			else
				res.AppendFormat("[while] not supported in {0}", pars.Lang);
        }

    }
}
