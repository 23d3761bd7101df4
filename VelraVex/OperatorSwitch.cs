/*
 * Models a switch statement as a selector expression plus an ordered list of case items. Each item
 * holds zero or more label values, where none means default, and may have a body and a goto-case
 * target. The parser feeds labels through Add, and PostParse then resolves goto targets, reports
 * goto cycles and reshapes bodies for the target language. Generate writes a native switch for
 * Java, C#, JavaScript and PHP, an if/elif chain for Python, or a match for Rust, and inlines goto
 * chains where needed. Most analysis overrides pass their query on to the selector and the
 * non-null case bodies.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;


namespace VelraVex
{
    /// <summary>
	/// </summary>
	public class OperatorSwitch: Operator
    {
		/// <summary>
		/// The generators use the selector without a null check, so it must be set before Generate;
		/// the analysis methods accept null.
		/// </summary>
		public Expression Expr;
		/// <summary>
		/// Items keep label order, which the output follows; in Python the first labelled item
		/// becomes "if" and later ones "elif".
		/// </summary>
		public List<SwitchItem> Cases = new List<SwitchItem>();

		public OperatorSwitch(StructNode own) : base(own) { }

        /// <summary>
        /// One group of labels that share a body; an empty Values list marks the default item.
        /// </summary>
        public class SwitchItem
        {
            public OperatorSwitch Owner;
            Block m_Body; 

            public SwitchItem(OperatorSwitch own) { Owner = own; }
		    public List<Expression> Values = new List<Expression>();
		    public Block Body { 
				get { return m_Body;}
				// A body assigned here is reparented to the switch itself, not to the item.
				set { if ((m_Body = value) != null) m_Body.Parent = Owner; }
			}
            /// <summary>
            /// CaseGoto is the label expression of a trailing "goto case"; Goto is the item that
            /// PostParse resolves it to, or stays null.
            /// </summary>
            public Expression CaseGoto;
            public SwitchItem Goto;

            public override string ToString()
            {
                StringBuilder res = new StringBuilder();
                res.Append("case ");
                for (int i = 0; i < Values.Count; i++ )
                {
                    if (i > 0) res.Append(" || ");
                    res.Append(Values[i].ToString());
                }
                res.Append(": ");
                if (m_Body != null) res.Append(m_Body.ToString());
                if (CaseGoto != null)
                    res.AppendFormat(", casegoto {0}", CaseGoto.ToString());
                return res.ToString();
            }
        }

        /// <summary>
        /// An empty body counts as no body. A label with no body is a fall-through label, so the
        /// next label is merged into that same item: "case 1: case 2: body" becomes one item with
        /// values 1 and 2. A default with no body keeps its own item and falls through to the next.
        /// </summary>
        public void Add(Expression cas, Block body)
		{
            if (body != null && body.Count == 0) body = null;
			if (cas == null)
			{
				// A null value is a default label, and it always starts a new item, even after a
				// preceding item that has no body.
				Cases.Add(new SwitchItem(this) { Body = body });
				return;
			}
			// Only a previous item that has values and no body absorbs the label; a previous
			// default has no values, so a case after a bodiless default starts its own item.
			if (Cases.Count > 0 && Cases[Cases.Count-1].Body == null && Cases[Cases.Count-1].Values.Count > 0)
			{
				Cases[Cases.Count-1].Values.Add(cas);
				// The merged item takes the new body, which may itself be null, so a third label
				// can still join the same item.
				Cases[Cases.Count-1].Body = body;
				return;
			}
			var it = new SwitchItem(this) { Body = body };
			it.Values.Add(cas);
			Cases.Add(it);
		}
		public override string ToString()
		{
			return string.Format("switch({0}) : {1} cases", Expr, Cases.Count);
		}

		public override bool CanChangeSizeOf(Expression e)
		{
			// Only the selector is asked here; the case bodies are not consulted.
			if (Expr != null && Expr.CanChangeSizeOf(e))
				return true;
			return false;
		}
		public override bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
		{
			if (Expr != null && Expr.CanChangeValueOf(e, stack))
				return true;
			foreach (var it in Cases)
			{
				if (it.Body != null && it.Body.CanChangeValueOf(e, stack))
					return true;
            }
			return false;
		}

		public override void GetExceptions(List<IType> res, List<IMemberMethod> mem)
		{
			if (Expr != null) Expr.GetExceptions(res, mem);
			foreach (var it in Cases)
			{
				if (it.Body != null)
					it.Body.GetExceptions(res, mem);
			}
		}

		public override void GetScriptImportTypes(List<UType> res, IStructNode it)
		{
			if (Expr != null) Expr.GetScriptImportTypes(res, it);
			foreach (var itb in Cases)
			{
				if (itb.Body != null)
					itb.Body.GetScriptImportTypes(res, it);
				// Unlike the other walkers, this one also visits every case value.
				if (itb.Values != null)
				foreach (var itv in itb.Values)
					itv.GetScriptImportTypes(res, it);
			}
		}
		public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
		{
			if (Expr != null) Expr.GetTypesAndMembers(res);
			foreach (var it in Cases)
			{
				if (it.Body != null)
					it.Body.GetTypesAndMembers(res);
			}
		}
		public override void GetAllExpressions(List<Expression> res)
		{
			if (Expr != null) Expr.GetAllExpressions(res);
			foreach (var it in Cases)
			{
				if (it.Body != null)
					it.Body.GetAllExpressions(res);
			}
		}
		public override void GetAllOperators(List<Operator> ops)
		{
			base.GetAllOperators(ops);
			foreach (var it in Cases)
			{
				if (it.Body != null)
					it.Body.GetAllOperators(ops);
			}
		}

		public override void SetTargetNames()
		{
			foreach (var it in Cases)
			{
				if (it.Body != null)
					it.Body.SetTargetNames();
			}
		}
			
		public override List<StructNode> GetChildren()
		{
			// The children are only the non-null case bodies.
			List<StructNode> res = new List<StructNode>();
			foreach (var it in Cases)
				if (it.Body != null)
					res.Add(it.Body);
			return res;
		}
			
		public void PostParse()
		{
			foreach (var it in Cases)
			{
				if (it.CaseGoto != null)
				{
					// Targets are matched by comparing the ToString text of the goto expression
					// with each case value, and the first match in case order wins. "goto case 2"
					// binds to the item whose values print as "2".
					foreach (var itt in Cases)
					{
						foreach (var itv in itt.Values)
						{
							if (itv.ToString() == it.CaseGoto.ToString())
							{
								it.Goto = itt;
								break;
							}
						}
						if (it.Goto != null) break;
					}
					if (it.Goto == null)
					{
						// When nothing matches, Goto stays null, so the generators write that case
						// without any inlined or emitted jump.
						AddError(string.Format("Case goto '{0}' not found in switch cases", it.CaseGoto));
					}
				}
			}
			// Each chain is followed while the items seen so far are listed. For A→B→A the list is
			// [A], B is added, and A is found again, so an error is reported. Every item that
			// starts a chain running into the cycle reports it, so here both A and B do.
			foreach (var it in Cases)
			{
				if (it.Goto != null)
				{
					List<SwitchItem> list = new List<SwitchItem>();
					list.Add(it);
					for (var p = it.Goto; p != null; p = p.Goto)
					{
						if (list.Contains(p))
						{
							AddError(string.Format("Goto case cycle around switch case '{0}'", it.CaseGoto));
							break;
						}
						list.Add(p);
					}
				}
			}
			// Python has no switch, so each case becomes an if/elif branch, and a Rust match arm has
			// no break: the closing break must go. Cases that jump elsewhere with goto keep their body as it is.
			if (Lang == TargetLang.Python || Lang == TargetLang.Rust)
			{
				foreach (var it in Cases)
				{
					// Only bodies that do not jump elsewhere are trimmed, because an inlined chain
					// is appended after the body.
					if (it.Body != null && it.Goto == null)
					{
						it.Body = _removeBreak(it.Body);
                    }
				}
			}
			else if (Lang == TargetLang.Java)
			{
				foreach (var it in Cases)
				{
					// In Java a case label that names an enum field is written as that field's
					// initializer, so each field reached by the label is checked here. The field
					// may be a bare name under an enum selector, a cast of a name, or the right
					// side of a member access under an enum selector.
					if (it.Values.Count > 0 && Expr != null)
					foreach (var itv in it.Values)
					{
						IMemberField f = null;
                        if (Expr.ValTyp != null && Expr.ValTyp.IsEnum && itv is ExpressionVar)
						{
							f = (itv as ExpressionVar).Real as IMemberField;
						}
						else if (itv is ExpressionTotype && (itv as ExpressionTotype).Arg is ExpressionVar)
						{
							f = ((itv as ExpressionTotype).Arg as ExpressionVar).Real as IMemberField;
						}
						else
						if (Expr.ValTyp != null && Expr.ValTyp.IsEnum && itv is ExpressionPoint && (itv as ExpressionPoint).Right is ExpressionVar)
						{
							f = ((itv as ExpressionPoint).Right as ExpressionVar).Real as IMemberField;
                        }
                        // An initializer that is neither a constant nor a cast of a constant is
                        // reported. It passes only when no initializer is given or when the enum's
                        // numeric type is int.
                        if (f != null && f.ValTyp != null && f.ValTyp.IsEnum)
                        {
                            if (!(f.DefaultVal is ExpressionConstant))
                            {
                                if (f.DefaultVal is ExpressionTotype && (f.DefaultVal as ExpressionTotype).Arg is ExpressionConstant)
                                {
                                    // OK
                                }
                                else
                                {
                                    if (f.DefaultVal != null && !f.ValTyp.EnumNumType.IsSystemName("int"))
                                    {
                                        var s = string.Format("Bad case value {0} (must be constant, not expression): {1} ", f.Name, f.DefaultVal.ToString());
                                        // The error is attached to the case body when there is
                                        // one, otherwise to the switch.
                                        if (it.Body != null) it.Body.AddError(s);
                                        else AddError(s);
                                    }
                                }
                            }
                        }
					}
				}
			}
		}
		/// <summary>
		/// Removes the closing break of a case body for Python and Rust. If a break also sits earlier in the
		/// body, the body is wrapped in "while true" so that break still leaves the case. For Python, a body
		/// ending in anything but break, throw or return is reported, because fall-through cannot
		/// be expressed.
		/// </summary>
		private Block _removeBreak(Block blk)
		{
			// A null or empty body is returned unchanged, with no fall-through report.
			if (blk == null || blk.Count == 0) return blk;
			if (Lang == TargetLang.Python)
			{
				// Only the first statement that contains continue is reported.
				for (int i = 0; i < blk.Count; i++)
					if (blk[i].HasContinue)
					{
						blk[i].AddError("Switch block can't contains 'continue', use 'break' instead."); 
						break;
					}
			}
			{
				Operator o = blk[blk.Count-1];
				// A body that is one nested block is handled by its inner block, and the result
				// replaces the outer wrapper. So "{ { a; break; } }" is trimmed as "{ a; break;
				// }".
				if (o is OperatorBlock && blk.Count == 1)
					return _removeBreak((o as OperatorBlock).Body);
				// This reads as (break statement) or throw or return; each of these ends the case,
				// so there is no fall-through.
				if (o is OperatorMisc && o.HasBreak || o is OperatorThrow || o is OperatorReturn)
				{
					bool b = false;
					// Every statement except the last is scanned for a break nested inside it.
					for (int i = 0; i < blk.Count-1; i++)
					{
						if (blk[i].HasBreak)
						{
							b = true;
							break;
						}
					}
					if (b) 
					{
						// The new block keeps the original name and holds one "while true" loop
						// whose body is the original block, renamed "Body". The trailing break is
						// kept, so the loop runs once, and earlier breaks still leave it.
						var o2 = new OperatorWhile(this);
						o2.Cond = new ExpressionConstant("true", "bool");
						var o3 = new Block(this, blk.Name);
						o2.Body = blk;
						blk.Name = "Body";
						o3.Add(o2);
						return o3;
					}
					// Only a trailing break is dropped; a trailing throw or return stays.
					if (o is OperatorMisc && o.HasBreak)
						blk.Remove(blk.Count-1);
					return blk;
				}
			}
			// This is reached when the last statement is not break, throw or return; Rust keeps
			// such a body without an error.
			if (Lang == TargetLang.Python)
				blk.AddError("Block 'Case' without last break can't supported in Python, rewrite C# code.");
			return blk;
		}
			
		public override void Generate(StringBuilder res, GenParams pars)
		{
			// Java and C# share one writer, and so do JavaScript and PHP; any other language gets
			// a placeholder text in the output.
			if (pars.Lang == TargetLang.Java || pars.Lang == TargetLang.CSharp)
				_generateJava(res, pars);
			else if (pars.Lang == TargetLang.JS || pars.Lang == TargetLang.PHP)
				_generateJS(res, pars);
			else if (pars.Lang == TargetLang.Python)
				_generatePython(res, pars);
            else if (pars.Lang == TargetLang.Rust)
                _generateRust(res, pars);
            else
				res.AppendFormat("[switch] not supported in {0}", pars.Lang);
		}
		private void _generateJava(StringBuilder res, GenParams pars)
		{
			pars.OutNewline(res);
			if (Comments != null) OutComments(res, pars);
            res.Append("switch (");
            // For Java, a selector of a non-system enum type is written as "(expr).value()". The
            // switch then runs on that value, which lines up with labels written from the fields'
            // initializers below; C# switches on the enum directly.
            if (pars.Lang != TargetLang.CSharp && Expr.ValTyp != null && Expr.ValTyp.IsEnum && !Expr.ValTyp.IsSystem)
                res.Append('(');
			Expr.Generate(res, pars);
            if (pars.Lang != TargetLang.CSharp && Expr.ValTyp != null && Expr.ValTyp.IsEnum && !Expr.ValTyp.IsSystem)
                res.Append(").value()");
			res.Append(") { ");
			foreach (var it in Cases)
			{
				pars.OutNewline(res);
				// Marks that at least one label of this item was written as a field initializer,
				// so the original names are echoed in a comment before the body.
				bool defEnum = false;
				if (it.Values.Count == 0)
					res.Append("default: ");
				else
				for (int i = 0; i < it.Values.Count; i++)
				{
					var v = it.Values[i];
					if (i > 0) pars.OutNewline(res);
					res.Append("case ");
					IMemberField f = null;
                    if (Expr.ValTyp != null && Expr.ValTyp.IsEnum && v is ExpressionVar)
					{
						f = (v as ExpressionVar).Real as IMemberField;
					}
					else if (v is ExpressionTotype && (v as ExpressionTotype).Arg is ExpressionVar)
					{
						f = ((v as ExpressionTotype).Arg as ExpressionVar).Real as IMemberField;
					}
					else
					if (Expr.ValTyp != null && Expr.ValTyp.IsEnum && v is ExpressionPoint && (v as ExpressionPoint).Right is ExpressionVar)
					{
						f = ((v as ExpressionPoint).Right as ExpressionVar).Real as IMemberField; 
					}
					// Only Java substitutes the initializer; C# and non-enum values are generated
					// as they are. A field without an initializer is written as a reference
					// instead.
					if (f != null && f.ValTyp != null && f.ValTyp.IsEnum && pars.Lang == TargetLang.Java)
					{
						if (f.DefaultVal is ExpressionConstant || f.DefaultVal is ExpressionTotype && (f.DefaultVal as ExpressionTotype).Arg is ExpressionConstant)
						{
							f.DefaultVal.Generate(res, pars);
							defEnum = true;
						}	
						else if (f.DefaultVal != null)
						{
							f.DefaultVal.Generate(res, pars); // else error - will be in script module
							defEnum = true;
						}
						else f.GenerateRef(res, pars, v);
					}
					else v.Generate(res, pars);
					res.Append(':');
				}
				if (it.Body != null)
				{
					if (defEnum && it.Values.Count > 0)
					{
						res.Append(" // ");
						foreach (var itv in it.Values)
						{
                            itv.Generate(res, pars);
							res.Append(" ");
						}
					}
					it.Body.Generate(res, pars);
				}
				// C# writes goto case as itself. Java inlines it by appending each target body
				// along the chain. The list stops at a repeated case, so a cycle cannot loop forever here.
				if (it.Goto != null && pars.Lang == TargetLang.CSharp)
				{
					pars.CreateNext().OutNewline(res);
					res.Append("goto case ");
					it.CaseGoto.Generate(res, pars);
					res.Append(';');
				}
				else if (it.Goto != null)
				{
					var list = new List<SwitchItem>();
					list.Add(it);
					for (var p = it.Goto; p != null; p = p.Goto)
					{
						if (list.Contains(p)) break;
						list.Add(p);
						if (p.Body != null)
						{
							p.Body.Generate(res, pars);
						}
					}
				}
            }
			pars.OutNewline(res);
            res.Append('}');
		}
		private void _generateJS(StringBuilder res, GenParams pars)
		{
			pars.OutNewline(res);
			if (Comments != null) OutComments(res, pars);
			res.Append("switch (");
			Expr.Generate(res, pars);
			res.Append(") { ");
			foreach (var it in Cases)
			{
				pars.OutNewline(res);
				if (it.Values.Count == 0)
					res.Append("default: ");
				else
				for (int i = 0; i < it.Values.Count; i++)
				{
					var v = it.Values[i];
					if (i > 0) pars.OutNewline(res);
					res.Append("case ");
					v.Generate(res, pars);
					res.Append(": ");
				}
				if (it.Body != null)
				{
					it.Body.Generate(res, pars);
				}
				if (it.Goto != null)
				{
					// JavaScript and PHP also get each target body inlined along the chain,
					// stopping at a repeated case as in Java.
					var list = new List<SwitchItem>();
					list.Add(it);
					for (var p = it.Goto; p != null; p = p.Goto)
					{
						if (list.Contains(p)) break;
						list.Add(p);
						if (p.Body != null)
						{
							p.Body.Generate(res, pars);
						}
					}
				}
			}
			pars.OutNewline(res);
			res.Append('}');
		}
		private void _generatePython(StringBuilder res, GenParams pars)
		{
			pars.OutNewline(res);
			if (Comments != null) OutComments(res, pars);
			List<ExpressionOper> listlval = new List<ExpressionOper>();
			// Assignments and increments inside the selector are gathered so the prefix ones and
			// assignments can be written as statements before the saved value.
			Expr.GetLvalExpressions(listlval, this);
			if (listlval.Count > 0)
				_outLvalsOpersBefore(listlval, res, pars);
			// The selector is evaluated once into a variable, and each branch compares against it,
			// so side effects are not repeated per case.
			res.Append("swichVal = ");
			pars.InReturn = true;
			Expr.Generate(res, pars);
			// Both flags are cleared here, including OutOnlyLval left set by _outLvalsOpersBefore.
			pars.OutOnlyLval = pars.InReturn = false;
            // Postfix increments and decrements in the switch expression are emitted right after the
            // value is saved, and prefix ones before it.
            foreach (var itl in listlval)
				if (itl.ArgsCount > 0)
				{
					if (itl.Typ == NOpers.PlusPlusAfter || itl.Typ == NOpers.MinusMinusAfter)
					{
						pars.OutNewline(res);
						itl.GeneratePy1(res, pars);
					}
				}
			pars.CreateNext();
			bool first = true;
			foreach (var it in Cases)
			{
				pars.OutNewline(res);
				if (it.Values.Count == 0)
					res.Append("else");
				else if (first)
				{
					res.Append("if ");
					first = false;
				}
				else
						res.Append("elif ");
				if (it.Values.Count > 0)
				{
					res.Append('(');
					// Several values are joined with "or". Values 1 and 2 give "if (swichVal == 1
					// or swichVal == 2): ".
					for (int i = 0; i < it.Values.Count; i++)
					{
						if (i > 0) res.Append(" or ");
						res.Append("swichVal == ");
						it.Values[i].Generate(res, pars);
					}
					res.Append(')');
				}
				res.Append(": ");
				if (it.Body == null)
					res.Append("pass");
				else
				{
					it.Body.Generate(res, pars);
					// Goto chains are inlined only after a non-empty body.
					if (it.Goto != null)
					{
						var list = new List<SwitchItem>();
						list.Add(it);
						for (var p = it.Goto; p != null; p = p.Goto)
						{
							if (list.Contains(p)) break;
							list.Add(p);
							if (p.Body != null)
							{
                                p.Body.Generate(res, pars);
							}
						}
					}
				}
			}
		}
		private void _generateRust(StringBuilder res, GenParams pars)
		{
			pars.OutNewline(res);
			if (Comments != null) OutComments(res, pars);
			List<ExpressionOper> listlval = new List<ExpressionOper>();
			Expr.GetLvalExpressions(listlval, this);
			if (listlval.Count > 0)
				_outLvalsOpersBefore(listlval, res, pars);
			// With a postfix increment or decrement the value is saved, the operation applied, and
			// the saved value matched, so the cases see the changed variable.
			bool post = listlval.Exists(l => l.ArgsCount > 0 && (l.Typ == NOpers.PlusPlusAfter || l.Typ == NOpers.MinusMinusAfter));
			// Without a postfix operation, the selector is placed directly after "match".
			res.Append(post ? "let swich_val = " : "match ");
			pars.InReturn = true;
			Expr.Generate(res, pars);
			pars.OutOnlyLval = pars.InReturn = false;
			if (post) res.Append(';');
			foreach (var itl in listlval)
				if (itl.ArgsCount > 0)
				{
					if (itl.Typ == NOpers.PlusPlusAfter || itl.Typ == NOpers.MinusMinusAfter)
					{
						pars.OutNewline(res);
						itl.GeneratePy1(res, pars);
					}
				}
			if (post)
			{
				pars.OutNewline(res);
				res.Append("match swich_val");
			}
			res.Append(" {");
			pars.CreateNext();
			bool def = false;
			foreach (var it in Cases)
			{
				// A comma goes before every arm except the first, separating the arms.
				if (it != Cases[0]) res.Append(", ");
				pars.OutNewline(res);
				if (it.Values.Count == 0)
                {
                    // The default arm is "_", and the flag records that it was written.
                    res.Append('_');
                    def = true;
                }
                else
				{
					for (int i = 0; i < it.Values.Count; i++)
					{
						// Several values form one "|" pattern in a single arm.
						if (i > 0) res.Append(" | ");
						it.Values[i].Generate(res, pars);
					}
				}
				res.Append(" => ");
				if (it.Body == null)
					res.Append("{ }");
				else
				{
					it.Body.Generate(res, pars);
					if (it.Goto != null)
					{
						var list = new List<SwitchItem>();
						list.Add(it);
						for (var p = it.Goto; p != null; p = p.Goto)
						{
							if (list.Contains(p)) break;
							list.Add(p);
							if (p.Body != null)
							{
                                p.Body.Generate(res, pars);
							}
						}
					}
                }
			}
            // A Rust match must be exhaustive, so an empty "_" arm is added when no default was
            // written.
            if (!def)
            {
                // The comma is needed only when arms came before.
                if (Cases.Count > 0) res.Append(", ");
                pars.OutNewline(res);
                res.Append("_ => { }");
            }
            pars.OutNewline(res);
            res.Append('}');
		}
	}
}
