/*
 * Represents a for or foreach loop in the syntax tree and writes it out as source text for several
 * target languages. The tree-walking overrides visit the initializers, increments, condition,
 * iterated expression and body, adding their results to lists the caller passes in. The CanChange*
 * queries report whether the loop may alter a collection's size or a variable. PostParse rewrites
 * the loop in place before generation, and Generate then picks one emitter for C-style languages
 * or another for Python and Rust. A non-null ForEach marks a foreach loop, whose loop variable is
 * kept in Inits[0].
 */
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{

	public class OperatorFor : Operator, ICanHasVariables
	{
		/// <summary>
		/// Initializer statements. For a foreach, Inits[0] is the loop variable and the code here
		/// reads only that element.
		/// </summary>
		public List<Operator> Inits = new List<Operator>();
		/// <summary>
		/// Loop test. When null, C-style output writes an empty test, and the Python and Rust
		/// fallbacks write True or a bare loop.
		/// </summary>
		public Expression Cond;
		/// <summary>
		/// Backing field for ForEach. A non-null value switches every method here to its foreach
		/// handling.
		/// </summary>
		Expression m_ForEach;
		/// <summary>
		/// Increment statements. C-style output joins them with commas; the Python and Rust
		/// fallbacks emit them as separate statements.
		/// </summary>
		public List<Operator> Incrs = new List<Operator>();
		/// <summary>
		/// May be null. The generators then emit "{ }" or "pass" in its place.
		/// </summary>
		public Block Body;

		public OperatorFor(StructNode own)
			: base(own)
		{ }

		public Expression ForEach
		{
			get { return m_ForEach; }
			set
			{
				// The field is assigned before the null check, so assigning null clears it. A
				// previously assigned expression keeps its flag.
				if((m_ForEach = value) != null)
				{
					// Flags the assigned expression as the collection iterated by a foreach.
					m_ForEach.IsForeachSet = true;
				}
			}
		}

		/// <summary>
		/// Children are the initializers, then the increments, then the body. Cond and ForEach are
		/// expressions, so they are not listed.
		/// </summary>
		public override List<StructNode> GetChildren()
		{
			List<StructNode> res = new List<StructNode>();
			foreach(Operator op in Inits) res.Add(op);
			foreach(Operator op in Incrs) res.Add(op);
			if(Body != null)
				res.Add(Body);
			return res;
		}

		/// <summary>
		/// Visits initializers, condition, iterated expression and body, in that order. Increments
		/// are not visited here.
		/// </summary>
		public override void GetExceptions(List<IType> res, List<IMemberMethod> mem)
		{
			foreach(Operator op in Inits) op.GetExceptions(res, mem);
			if(Cond != null)
				Cond.GetExceptions(res, mem);
			if(ForEach != null)
				ForEach.GetExceptions(res, mem);
			if(Body != null)
				Body.GetExceptions(res, mem);
		}

		/// <summary>
		/// Same traversal order as GetExceptions: increments are not visited.
		/// </summary>
		public override void GetScriptImportTypes(List<UType> res, IStructNode it)
		{
			foreach(Operator op in Inits) op.GetScriptImportTypes(res, it);
			if(Cond != null)
				Cond.GetScriptImportTypes(res, it);
			if(ForEach != null)
				ForEach.GetScriptImportTypes(res, it);
			if(Body != null)
				Body.GetScriptImportTypes(res, it);
		}

		public override void GetAllOperators(List<Operator> ops)
		{
			// The base call runs first, and then the operators nested in initializers, increments
			// and body are added depth-first.
			base.GetAllOperators(ops);
			foreach(Operator op in Inits) op.GetAllOperators(ops);
			foreach(Operator op in Incrs) op.GetAllOperators(ops);
			if(Body != null)
				Body.GetAllOperators(ops);
		}

		public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
		{
			foreach(Operator op in Inits) op.GetTypesAndMembers(res);
			foreach(Operator op in Incrs) op.GetTypesAndMembers(res);
			if(Body != null)
				Body.GetTypesAndMembers(res);
			if(ForEach != null)
				ForEach.GetTypesAndMembers(res);
		}

		public override void GetAllExpressions(List<Expression> res)
		{
			foreach(Operator op in Inits) op.GetAllExpressions(res);
			foreach(Operator op in Incrs) op.GetAllExpressions(res);
			if(Body != null)
				Body.GetAllExpressions(res);
			if(ForEach != null)
				ForEach.GetAllExpressions(res);
		}

		/// <summary>
		/// True as soon as any initializer, increment or the condition may resize e. The body is
		/// not consulted here; the range check in _generatePythonRust walks the body's operators
		/// separately.
		/// </summary>
		public override bool CanChangeSizeOf(Expression e)
		{
			foreach(Operator op in Inits)
			{
				if(op.CanChangeSizeOf(e))
				{
					return true;
				}
			}
			foreach(Operator op in Incrs)
			{
				if(op.CanChangeSizeOf(e))
				{
					return true;
				}
			}
			if(Cond != null && Cond.CanChangeSizeOf(e))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns on the first part that may change e, and passes the call stack through
		/// unchanged.
		/// </summary>
		public override bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
		{
			foreach(Operator op in Inits)
			{
				if(op.CanChangeValueOf(e, stack))
				{
					return true;
				}
			}
			foreach(Operator op in Incrs)
			{
				if(op.CanChangeValueOf(e, stack))
				{
					return true;
				}
			}
			if(Cond != null && Cond.CanChangeValueOf(e, stack))
			{
				return true;
			}
			if(Body != null && Body.CanChangeValueOf(e, stack))
			{
				return true;
			}
			// Extra foreach case: if e is the iterated collection itself, or the object to the
			// left of a member access on it, a body that writes the loop variable also counts as
			// changing e.
			if(ForEach != null && Inits[0] is IVariable && e != null)
			{
				if(ForEach.IsVariable(e) || ForEach is ExpressionPoint && (ForEach as ExpressionPoint).Left.IsVariable(e))
				{
					if(Body != null && Body.CanChangeValueOf(Inits[0] as IVariable, stack))
					{
						return true;
					}
				}
			}
			return false;
		}

		public override void SetTargetNames()
		{
			base.SetTargetNames();
			foreach(Operator op in Inits) op.SetTargetNames();
			if(Body != null)
				Body.SetTargetNames();
		}

		/// <summary>
		/// Debug text in a C#-like form. A foreach prints as "foreach(x in y)" followed by the
		/// body.
		/// </summary>
		public override string ToString()
		{
			StringBuilder res = new StringBuilder();
			if(ForEach != null)
			{
				res.AppendFormat("foreach({0} in {1})", Inits[0], ForEach);
			}
			else
			{
				res.Append("for(");
				if(Inits != null)
				{
					for(int i = 0; i < Inits.Count; i++)
					{
						if(i > 0)
							res.Append(",");
						res.Append(Inits[i]);
					}
				}
				res.Append("; ");
				if(Cond != null)
					res.Append(Cond);
				res.Append("; ");
				for(int i = 0; i < Incrs.Count; i++)
				{
					if(i > 0)
						res.Append(",");
					res.Append(Incrs[i]);
				}
				res.Append(") ");
			}
			if(Body != null)
				res.Append(Body);
			return res.ToString();
		}

		/// <summary>
		/// Rewrites Cond, Body, Inits, Incrs and ForEach in place, so Generate only ever sees the
		/// rewritten shape.
		/// </summary>
		public void PostParse()
		{
			// A call with ref/out arguments in the condition needs statements of its own (Python,
			// JavaScript, Java): the test goes on top of the body as in a while loop, and the loop
			// runs without a condition.
			var meths = new List<ExpressionMethod>();
			// Only these three languages collect ref/out calls; for any other language, meths
			// stays empty and the loop is left as is.
			if(Cond != null && (Lang == TargetLang.Python || Lang == TargetLang.JS || Lang == TargetLang.Java))
				Cond.GetMethodsWithRefOutArguments(meths);
			if(meths.Count > 0)
			{
				Body = OperatorWhile.TestOnTop(Cond, Body, this);
				// Clearing the condition makes every generator emit an untested loop, with the
				// test now carried in the body.
				Cond = null;
			}
			// PHP foreach over a plain string with a single declared loop variable becomes an
			// indexed loop. For example, foreach(c in s) turns into for($iiN = 0; $iiN <
			// mb_strlen(s); ++$iiN), with c = s[$iiN] as the first statement of the body.
			if(Lang == TargetLang.PHP && ForEach != null && ForEach.ValTyp != null
			   && ForEach.ValTyp.IsStdString && ForEach.ValTyp.ArrayDim == 0
			   && Inits.Count == 1 && Inits[0] is OperatorVar)
			{
				#region foreach string

				// A body is created so that the loop variable's declaration has a place to go.
				if(Body == null)
					Body = new Block(this, "Body");

				// The original loop-variable declaration moves to the start of the body. Its
				// initial value is replaced with the string indexed by the counter a few lines
				// below.
				Body.Insert(0, Inits[0]);

				// The counter's name is "ii" plus a GetRandVal suffix. Its target name gets PHP's
				// "$" prefix here directly.
				OperatorVar var = new OperatorVar(this) { Name = string.Format("ii{0}", GetRandVal()) };
				var.TargetName = "$" + var.Name;
				var.Initial = new ExpressionConstant("0");
				ExpressionArray initVal = new ExpressionArray() { Index = ForEach };
				initVal[0] = new ExpressionVar() { Real = var };
				(Inits[0] as OperatorVar).Initial = initVal;
				// The counter replaces the loop variable as the only initializer.
				Inits[0] = var;

				ExpressionOper incOper = new ExpressionOper() { Typ = NOpers.PlusPlusBefore };
				incOper[0] = new ExpressionVar() { Real = var };
				Incrs.Add(new OperatorExpression(this) { Expr = incOper });

				ExpressionOper condBin = new ExpressionOper() { Typ = NOpers.Lt };
				condBin[0] = new ExpressionVar() { Real = var };
				ExpressionMethod funMethod = new ExpressionMethod() {
					 IgnoreReal = true,
					 Name = "mb_strlen"
				};
				funMethod[0] = new MethodArgument(ForEach);
				// ForEach is cleared only after it has been captured in both the index expression
				// and the mb_strlen argument. From here on the loop is a plain for.
				ForEach = null;
				condBin[1] = funMethod;
				Cond = condBin;

				#endregion
			}
		}

		public override void Generate(StringBuilder res, GenParams pars)
		{
			// C#, Java, JS and PHP share _generateJava; Python and Rust share _generatePythonRust;
			// any other language gets a marker text instead of code.
			if(pars.Lang == TargetLang.Java
			   || pars.Lang == TargetLang.CSharp
			   || pars.Lang == TargetLang.JS
			   || pars.Lang == TargetLang.PHP)
			{
				_generateJava(res, pars);
			}
			else if(pars.Lang == TargetLang.Python || pars.Lang == TargetLang.Rust)
			{
				_generatePythonRust(res, pars);
			}
			else
			{
				res.AppendFormat("[for] not supported in {0}", pars.Lang);
			}
		}

		void _generateJava(StringBuilder res, GenParams pars)
		{
			pars.OutNewline(res);
			OutComments(res, pars);
			// Scratch buffer for generated statements whose trailing ';' must be cut before they
			// go into the header.
			StringBuilder cmdStr = new StringBuilder();
			res.Append("for (");
			if(ForEach != null)
			{
				if(pars.Lang == TargetLang.PHP)
				{
					// res ends with "for (". Removing two characters leaves "for", and appending
					// "each (" gives "foreach (".
					res.Length -= 2;
					res.Append("each (");
					bool isOut = false;
					// For non-array library types, the PHP mapping of GetEnumerator decides what
					// follows the collection. Target names equal to "iterator" or containing
					// "Symbol.iterator" fall through to the bare expression.
					if(ForEach.ValTyp != null && ForEach.ValTyp.IsSystem && ForEach.ValTyp.ArrayDim == 0)
					{
						SMemberMethod mem
						= Global.Linker.FindMethod(ForEach.ValTyp.Real, "GetEnumerator", new List<IExpression>()
												   , this, false, 0, false)
						   as SMemberMethod;
						if(mem != null)
						{
							ITargetMethod targ = mem.GetTarget(pars.Lang);
							if(targ != null
							   && targ.TargetName != null
							   && targ.TargetName != "iterator"
							   && !targ.TargetName.Contains("Symbol.iterator"))
							{
								ForEach.Generate(res, pars);
								targ.GenerateCall(res, pars, ForEach, new List<IExpression>(), new List<GenericArgument>());
								isOut = true;
							}
							else if(targ != null && targ.TargetName == null)
							{
								ForEach.Generate(res, pars);
								targ.GenerateCall(res, pars, ForEach, new List<IExpression>(), new List<GenericArgument>());
								isOut = true;
							}
						}
					}
					else if(ForEach.ValTyp != null && ForEach.ValTyp.ArrayDim > 0)
					{
						// Array-typed collections are iterated through their "->items" member.
						ForEach.Generate(res, pars);
						res.Append("->items");
						isOut = true;
					}
					if(!isOut)
					{
						ForEach.Generate(res, pars);
					}
					// Produces "foreach (coll as $x)". A loop variable that is not an OperatorVar
					// is written as "???".
					res.Append(" as ");
					if(Inits[0] is OperatorVar)
						res.Append((Inits[0] as OperatorVar).TargetName);
					else
						res.Append("???");
				}
				else
				{
					if(pars.Lang == TargetLang.JS)
					{
						if(Inits[0] is OperatorVar)
						{
							// JS form: "for (const x of coll)".
							res.AppendFormat("const {0} of ", (Inits[0] as OperatorVar).TargetName);
						}
						else
						{
							res.AppendFormat(" ERROR!!! initial var ");
						}
					}
					else
					{
						if(pars.Lang == TargetLang.CSharp)
						{
							// Same trick as for PHP: C# turns "for (" into "foreach (" and then
							// writes "decl in coll". Java keeps "for (" and writes "decl : coll".
							res.Length -= 2;
							res.Append("each (");
						}
						Inits[0].Generate(cmdStr, pars);
						// Statement generation ends with ';', which must not appear inside the
						// header.
						if(cmdStr[cmdStr.Length - 1] == ';')
							cmdStr.Length -= 1;
						string s = cmdStr.ToString().Trim();
						res.Append(s);
						if(pars.Lang == TargetLang.CSharp)
						{
							res.Append(" in ");
						}
						else
						{
							res.Append(" : ");
						}
					}
					ForEach.Generate(res, pars);
					// For Java and JS library types, the mapped enumerator method is appended
					// after the collection, for example ".name()".
					if((pars.Lang == TargetLang.Java || pars.Lang == TargetLang.JS)
					   && ForEach.ValTyp != null && ForEach.ValTyp.IsSystem && ForEach.ValTyp.ArrayDim == 0)
					{
						SMemberMethod mem
						= Global.Linker.FindMethod(ForEach.ValTyp.Real, "GetEnumerator", new List<IExpression>()
												   , this, false, 0, false)
						   as SMemberMethod;
						if(mem != null)
						{
							ITargetMethod targ = mem.GetTarget(pars.Lang);
							if(targ != null
							   && targ.TargetName != null
							   && targ.TargetName != "iterator"
							   && !targ.TargetName.Contains("Symbol.iterator"))
							{
								res.AppendFormat(".{0}()", targ.TargetName);
							}
							else if(targ != null && targ.TargetName == null)
							{
								targ.GenerateCall(res, pars, ForEach, new List<IExpression>(), new List<GenericArgument>());
							}
						}
					}
				}
			}
			else
			{
				// Plain C-style for: the initializers are joined with ", ".
				for(int i = 0; i < Inits.Count; i++)
				{
					cmdStr.Length = 0;
					Inits[i].Generate(cmdStr, pars);
					if(cmdStr[cmdStr.Length - 1] == ';')
						cmdStr.Length -= 1;
					string s = cmdStr.ToString().Trim();
					if(i > 0)
					{
						if(Inits[i] is OperatorVar)
						{
							if(pars.Lang == TargetLang.Java
							   || pars.Lang == TargetLang.JS
							   || pars.Lang == TargetLang.CSharp)
							{
								// For the second and later declarations, the text up to the first
								// space (the type or keyword) is dropped. For example, "int j = 0"
								// becomes "j = 0", which yields "int i = 0, j = 0".
								int pos = s.IndexOf(' ');
								if(pos > 0)
									s = s.Substring(pos).Trim();
							}
						}
						res.Append(", ");
					}
					res.Append(s);
				}
				res.Append("; ");
				if(Cond != null)
					Cond.Generate(res, pars);
				res.Append("; ");
				for(int i = 0; i < Incrs.Count; i++)
				{
					if(i > 0)
						res.Append(",");
					cmdStr.Length = 0;
					Incrs[i].Generate(cmdStr, pars);
					if(cmdStr[cmdStr.Length - 1] == ';')
						cmdStr.Length -= 1;
					string s = cmdStr.ToString().Trim();
					res.Append(s);
				}
			}
			res.Append(") ");
			// An absent body is written as an empty block so the header still has a statement.
			if(Body == null)
			{
				res.Append("{ }");
				return;
			}
			Body.Generate(res, pars);
		}

		/// <summary>
		/// Tries a foreach first, then a range-style loop for simple counters, and otherwise falls
		/// back to while or loop with the increments moved into the body.
		/// </summary>
		void _generatePythonRust(StringBuilder res, GenParams pars)
		{
			StringBuilder cmdStr = new StringBuilder();

			if(ForEach != null)
			{
				/*
				for i in a:
				   print(i)
				//*/

				pars.OutNewline(res);
				OutComments(res, pars);
				res.Append("for ");
				// pairKey and pairVal name Rust bindings that are dereferenced at the top of the
				// body. isOut marks a body that writes the loop variable. m2 records a temporary
				// change of RustTyp that is undone at the end.
				string pairKey = null;
				string pairVal = null;
				bool isOut = false;
				bool m2 = false;
				if(Inits[0] is IVariable && Inits[0] is ITargetNameable)
				{
					string s = (Inits[0] as ITargetNameable).TargetName;
					// In Rust, a KeyValuePair loop variable x becomes the tuple (x_key, x_value).
					// A part whose type is primitive or a reference gets a trailing "0", as in
					// (x_key0, x_value), and is later rebound with "let x_key = *x_key0;".
					if(pars.Lang == TargetLang.Rust
					   && Inits[0] is OperatorVar
					   && (Inits[0] as OperatorVar).ValTyp != null
					   && (Inits[0] as OperatorVar).ValTyp.BaseName == "KeyValuePair")
					{
						res.Append("(");
						res.Append(s + "_key");
						if(ForEach.ValTyp.GenArgs.Count == 2 && ForEach.ValTyp.GenArgs[0].ValTyp != null)
						{
							if(ForEach.ValTyp.GenArgs[0].ValTyp.IsPrimitive || ForEach.ValTyp.GenArgs[0].ValTyp.IsRustRef)
							{
								res.Append("0");
								pairKey = s + "_key";
							}
						}
						res.AppendFormat(", {0}_value", s);
						if(ForEach.ValTyp.GenArgs.Count == 2 && ForEach.ValTyp.GenArgs[1].ValTyp != null)
						{
							if(ForEach.ValTyp.GenArgs[1].ValTyp.IsPrimitive || ForEach.ValTyp.GenArgs[1].ValTyp.IsRustRef)
							{
								res.Append("0");
								pairVal = s + "_value";
							}
						}
						res.Append(")");
						if(Body != null && Body.CanChangeValueOf(Inits[0] as IVariable, new List<UMemberMethod>()))
						{
							isOut = true;
						}
					}
					else
					{
						res.Append(s);
						if(pars.Lang == TargetLang.Rust)
						{
							IVariable v = Inits[0] as IVariable;
							// Element type of the collection. Primitive or reference elements are
							// bound as name+"0" and dereferenced in the body. Other elements
							// switch the loop variable's Rust type to Val for the duration of
							// generation.
							ValType vt = ForEach.ValTyp.GetArrayItemType();
							if(vt != null)
							{
								if(vt.IsPrimitive || vt.IsRustRef)
								{
									res.Append("0");
									pairKey = (Inits[0] as ITargetNameable).TargetName;
								}
								else if(!(v as IHasValueType).ValTyp.IsRustRef)
								{
									(v as IHasValueType).ValTyp.RustTyp = RustRefType.Val;
									m2 = true;
								}
							}
							if(Body != null && Body.CanChangeValueOf(v, new List<UMemberMethod>()))
							{
								isOut = true;
							}
						}
					}
				}
				else
				{
					// Used when Inits[0] is not a nameable variable. It falls back to the
					// generated statement, or to the target name when nothing was generated.
					Inits[0].Generate(cmdStr, pars);
					if(cmdStr.Length == 0)
					{
						if(Inits[0] is OperatorVar)
						{
							cmdStr.Append((Inits[0] as OperatorVar).TargetName);
						}
					}
					else if(cmdStr[cmdStr.Length - 1] == ';')
						cmdStr.Length -= 1;
					string s = cmdStr.ToString().Trim();
					res.Append(s);
				}
				res.Append(" in ");
				// Python form: "for x in coll:". ".items()" is appended for KeyValuePair loop
				// variables and for collections whose Python target type is dict.
				if(pars.Lang == TargetLang.Python)
				{
					ForEach.Generate(res, pars);
					if(Inits[0] is OperatorVar
					   && (Inits[0] as OperatorVar).ValTyp != null
					   && (Inits[0] as OperatorVar).ValTyp.BaseName == "KeyValuePair")
					{
						res.Append(".items()");
					}
					else if(ForEach.ValTyp != null && ForEach.ValTyp.Real is SType
							&& (ForEach.ValTyp.Real as SType).GetTargetName(TargetLang.Python, false) == "dict")
					{
						res.Append(".items()");
					}
					res.Append(": ");
					if(Body == null)
					{
						res.Append(" pass");
						return;
					}
					Body.Generate(res, pars);
					return;
				}
				else
				{
					bool isGen = false;
					if(ForEach.ValTyp != null && ForEach.ValTyp.ArrayDim > 0)
					{
						ForEach.ValTyp.Link(this, false);
					}
					if(ForEach.ValTyp != null)
					{
						StringBuilder gtname = new StringBuilder();
						ForEach.ValTyp.Generate(gtname, pars);
					}
					if(ForEach.ValTyp != null && ForEach.ValTyp.IsSystem && ForEach.ValTyp.ArrayDim == 0)
					{
						SMemberMethod mem
						= Global.Linker.FindMethod(ForEach.ValTyp.Real, "GetEnumerator", new List<IExpression>()
												   , this, false, 0, false)
						   as SMemberMethod;
						if(mem != null)
						{
							ITargetMethod targ = mem.GetTarget(pars.Lang);
							if(targ != null
							   && targ.TargetName != null
							   && targ.TargetName != "iterator"
							   && !targ.TargetName.Contains("Symbol.iterator"))
							{
								ForEach.Generate(res, pars);
								targ.GenerateCall(res, pars, ForEach, new List<IExpression>(), new List<GenericArgument>());
								// When the body writes the loop variable and the mapped call ends
								// with ".iter()", the trailing "()" is cut and "_mut()" appended,
								// giving ".iter_mut()".
								if(isOut && res[res.Length - 1] == ')')
								{
									if(res.ToString().EndsWith(".iter()"))
									{
										res.Length -= 2;
										res.Append("_mut()");
									}
								}
								isGen = true;
							}
							else if(targ != null && targ.TargetName == null)
							{
								ForEach.Generate(res, pars);
								targ.GenerateCall(res, pars, ForEach, new List<IExpression>(), new List<GenericArgument>());
								isGen = true;
							}
						}
					}
					else if(ForEach.ValTyp != null && ForEach.ValTyp.ArrayDim > 0)
					{
						// Rust arrays are iterated through ".items".
						ForEach.Generate(res, pars);
						res.Append(".items");
						isGen = true;
					}
					if(!isGen)
					{
						// Fallback: the collection is borrowed with "&" unless it is already a
						// reference or a string. Strings iterate over ".chars.iter()" and
						// one-dimensional arrays over ".vec.items".
						if(!ForEach.ValTyp.IsRustRef && !ForEach.ValTyp.IsStdString)
							res.Append("&");
						ForEach.Generate(res, pars);
						if(ForEach.ValTyp.IsStdString)
							res.Append(".chars.iter()");
						else if(ForEach.ValTyp.IsOneDimArray)
							res.Append(".vec.items");
					}
					res.Append(" ");
					if(Body == null)
						res.Append("{ }");
					else
					{
						// The body is written inside its own braces with NoBlockBrackets set, so
						// the let rebindings share its scope. The flag is reset right after.
						if(pars.Lang == TargetLang.Rust && (pairKey != null || pairVal != null))
						{
							res.Append("{");
							if(pairKey != null)
							{
								pars.OutNewline(res);
								res.AppendFormat("    let {0} = *{0}0;", pairKey);
							}
							if(pairVal != null)
							{
								pars.OutNewline(res);
								res.AppendFormat("    let {0} = *{0}0;", pairVal);
							}
							pars.NoBlockBrackets = true;
							Body.Generate(res, pars);
							pars.NoBlockBrackets = false;
							pars.OutNewline(res);
							res.Append("}");
						}
						else
						{
							Body.Generate(res, pars);
						}
					}
				}
				// Undoes a leading "*" that code reached from here may have put on the loop
				// variable's target name, so other uses of the variable don't inherit it. Only
				// applies when Inits[0] is an OperatorVar.
				if(Inits[0] is OperatorVar && (Inits[0] as OperatorVar).TargetName.StartsWith("*"))
				{
					(Inits[0] as OperatorVar).TargetName = (Inits[0] as OperatorVar).TargetName.Substring(1);
				}
				// Restores the Ref mode that was swapped to Val earlier, so later uses of the
				// variable see its original type.
				if(m2)
				{
					(Inits[0] as IHasValueType).ValTyp.RustTyp = RustRefType.Ref;
				}
				return;
			}

			// Range-loop attempt. It needs exactly one initializer, an operator expression as the
			// condition, and one increment expression.
			if(Inits.Count == 1
			   && Cond is ExpressionOper
			   && Incrs.Count == 1
			   && (Incrs[0] as OperatorExpression).Expr is ExpressionOper)
			{
				IVariable var = Inits[0] as IVariable;
				bool use_after = false;
				// The initializer may be an assignment to an existing variable, such as "i = 0".
				// That variable outlives the loop, so use_after asks Python to set its final
				// value.
				if(var == null && Inits[0] is OperatorExpression)
				{
					ExpressionOper oper1 = (Inits[0] as OperatorExpression).Expr as ExpressionOper;
					if(oper1 != null && oper1[0] is ExpressionVar)
					{
						var = (oper1[0] as ExpressionVar).Real;
						use_after = true;
					}
				}
				if(var is ITargetNameable && var is IHasValueType
				   && (var as IHasValueType).ValTyp != null && (var as IHasValueType).ValTyp.IsNumeric)
				{
					Expression incVal = null;
					bool isDec = false;
					ExpressionOper oper = (Incrs[0] as OperatorExpression).Expr as ExpressionOper;
					// The step comes from ++i, --i, i += n or i -= n. Any other increment shape
					// leaves incVal null, and the range form is skipped.
					if(oper.Typ == NOpers.PlusPlusBefore)
					{
						incVal = new ExpressionConstant("1", "int");
					}
					else if(oper.Typ == NOpers.MinusMinusBefore)
					{
						incVal = new ExpressionConstant("1", "int");
						isDec = true;
					}
					else if(oper.Typ == (NOpers.Plus | NOpers.OperatorEq) && oper.ArgsCount == 2
							&& oper[0].IsVariable(var))
					{
						incVal = oper[1];
					}
					else if(oper.Typ == (NOpers.Minus | NOpers.OperatorEq) && oper.ArgsCount == 2
							&& oper[0].IsVariable(var))
					{
						incVal = oper[1];
						isDec = true;
					}
					Expression condVal = null;
					oper = Cond as ExpressionOper;
					// The exclusive bound is read from a condition with the counter on the left.
					// i<n gives n and i<=n gives n+1, both only when ascending. i>n gives n and
					// i>=n gives n-1, both only when descending. Integer literals are folded, so
					// i<=9 becomes 10.
					if(oper[0].IsVariable(var) && oper.ArgsCount == 2)
					{
						if(oper.Typ == NOpers.Lt && !isDec)
						{
							condVal = oper[1];
						}
						else if(oper.Typ == NOpers.Le && !isDec)
						{
							condVal = oper[1];
							int intv;
							if(condVal is ExpressionConstant
							   && int.TryParse((condVal as ExpressionConstant).Val ?? "", out intv))
							{
								condVal = new ExpressionConstant(string.Format("{0}", intv + 1), "int");
							}
							else
							{
								condVal = new ExpressionOper();
								(condVal as ExpressionOper).Typ = NOpers.Plus;
								(condVal as ExpressionOper)[0] = oper[1];
								(condVal as ExpressionOper)[1] = new ExpressionConstant("1", "int");
							}
						}
						else if(oper.Typ == NOpers.Gt && isDec != false)
						{
							condVal = oper[1];
						}
						else if(oper.Typ == NOpers.Ge)
						{
							if(isDec)
							{
								condVal = oper[1];
								int intv;
								if(condVal is ExpressionConstant
								   && int.TryParse((condVal as ExpressionConstant).Val ?? "", out intv))
								{
									condVal = new ExpressionConstant(string.Format("{0}", intv - 1), "int");
								}
								else
								{
									condVal = new ExpressionOper();
									(condVal as ExpressionOper).Typ = NOpers.Minus;
									(condVal as ExpressionOper)[0] = oper[1];
									(condVal as ExpressionOper)[1] = new ExpressionConstant("1", "int");
								}
							}
						}
					}
					// range() and Rust ranges evaluate the bound once. A non-constant bound is
					// therefore kept only if it is a library length call on an object the body
					// cannot resize, or, in Rust, a plain variable the body does not write.
					if(condVal != null && !(condVal is ExpressionConstant))
					{
						ExpressionPoint point = condVal as ExpressionPoint;
						bool isSizeof = false;
						if(point != null
						   && point.Right is ExpressionMethod
						   && (point.Right as ExpressionMethod).Real != null
						   && (point.Right as ExpressionMethod).Real.IsSystem)
						{
							// A length call is recognised by its generated text ending in
							// "__len__" for Python or "len()" otherwise.
							StringBuilder np = new StringBuilder();
							point.Right.Generate(np, pars);
							if(pars.Lang == TargetLang.Python)
							{
								if(np.ToString().EndsWith("__len__"))
								{
									isSizeof = true;
								}
							}
							else
							{
								if(np.ToString().EndsWith("len()"))
								{
									isSizeof = true;
								}
							}
						}
						if(isSizeof)
						{
							List<Operator> ops = new List<Operator>();
							if(Body != null)
								Body.GetAllOperators(ops);
							foreach(Operator op in ops)
							{
								if(op.CanChangeSizeOf(point.Left))
								{
									condVal = null;
									break;
								}
							}
						}
						else if(pars.Lang == TargetLang.Rust)
						{
							if(!(condVal is ExpressionVar)
							   || Body == null
							   || Body.CanChangeValueOf((condVal as ExpressionVar).Real, null))
							{
								condVal = null;
							}
						}
						else
						{
							condVal = null;
						}
					}
					if(var != null && condVal != null)
					{
						#region 比较valvar是不是变化了

						// Rust needs the counter to be declared by the loop. An assignment
						// initializer falls back to the while form.
						if(pars.Lang == TargetLang.Rust && !(Inits[0] is OperatorVar))
						{
							var = null;
							condVal = null;
						}
						else
						{
							// Any body operator that may write the counter cancels the range form,
							// because a range loop ignores writes to its variable.
							List<Operator> ops = new List<Operator>();
							if(Body != null)
								Body.GetAllOperators(ops);
							foreach(Operator op in ops)
							{
								if(op.CanChangeValueOf(var, null))
								{
									var = null;
									condVal = null;
									break;
								}
							}
						}

						#endregion
					}
					if(var != null && condVal != null)
					{
						#region 格式化为 for(int i=0;i<m;i++) 形式

						// The start value comes from the declaration's initializer, or from the
						// right side of an "i = start" assignment.
						Expression initVal = null;
						if(Inits[0] is OperatorVar)
						{
							initVal = (Inits[0] as OperatorVar).Initial;
						}
						else if(Inits[0] is OperatorExpression)
						{
							oper = (Inits[0] as OperatorExpression).Expr as ExpressionOper;
							if(oper != null && oper.Typ == NOpers.OperatorEq && oper.ArgsCount == 2
							   && oper[0].IsVariable(var))
							{
								initVal = oper[1];
							}
						}
						if(incVal != null && initVal != null && condVal != null)
						{
							if(pars.Lang == TargetLang.Python)
							{
								pars.OutNewline(res);
								OutComments(res, pars);
								res.AppendFormat("for {0} in range(", (var as ITargetNameable).TargetName);
								// Emits range(stop) when counting up from 0 by 1, and otherwise
								// range(start, stop, step) with the step negated when descending.
								// For example, for(i=10; i>=0; i-=2) becomes range(10, -1, -2).
								if(!isDec && initVal.ToString() == "0" && incVal.ToString() == "1")
								{
									condVal.Generate(res, pars);
								}
								else
								{
									initVal.Generate(res, pars);
									res.Append(", ");
									condVal.Generate(res, pars);
									res.Append(", ");
									if(isDec)
										res.Append("-");
									incVal.Generate(res, pars);
								}
								res.Append("):");
								if(Body == null)
									res.Append(" pass");
								else
									Body.Generate(res, pars);
								// Python's for-else gives the variable the value it would hold
								// after the C loop: start ± len(range(...)) * step. For example,
								// i=0; i<10; i+=3 gives 0 + 4*3 = 12.
								if(use_after)
								{
									pars.OutNewline(res);
									res.AppendFormat("else: {0} = (", (var as ITargetNameable).TargetName);
									initVal.Generate(res, pars);
									res.Append(isDec ? ") - len(range(" : ") + len(range(");
									initVal.Generate(res, pars);
									res.Append(", ");
									condVal.Generate(res, pars);
									res.Append(", ");
									if(isDec)
										res.Append("-");
									res.Append("(");
									incVal.Generate(res, pars);
									res.Append("))) * (");
									incVal.Generate(res, pars);
									res.Append(")");
								}
								return;
							}
							// Rust's range form covers only ascending loops with step 1: "for i in
							// start .. stop".
							if(pars.Lang == TargetLang.Rust && !isDec && incVal.ToString() == "1")
							{
								pars.OutNewline(res);
								OutComments(res, pars);
								res.AppendFormat("for {0} in ", (var as ITargetNameable).TargetName);
								initVal.Generate(res, pars);
								res.Append(" .. ");
								condVal.Generate(res, pars);
								res.Append(" ");
								if(Body == null)
									res.Append("{ }");
								else
									Body.Generate(res, pars);
								return;
							}
						}

						#endregion
					}
				}
			}
			{
				#region 翻译for(a=1,b=2;a<b;a+=2)

				// Fallback: the initializers are emitted as standalone statements before the loop.
				OperatorBlock.GeneratePyWithCommas(Inits, res, pars);

				#region 基类的基础版本

				// Without a continue in the body, or with no increments, the increments can simply
				// follow the body.
				if(Body == null || !Body.HasContinue || Incrs.Count == 0)
				{
					pars.OutNewline(res);
					OutComments(res, pars);

					// Rust form: "loop" or "while cond" followed by the body. The increments are
					// spliced in before the body's closing brace: scan back to the last '}', cut
					// it along with the whitespace before it, append the increments, then close
					// again.
					if(pars.Lang == TargetLang.Rust)
					{
						if(Cond == null)
							res.Append("loop");
						else
						{
							res.Append("while ");
							Cond.Generate(res, pars);
						}
						res.Append(" ");
						if(Body != null)
							Body.Generate(res, pars);
						else
							res.Append("{ }");
						if(Incrs.Count > 0)
						{
							int j;
							for(j = res.Length - 1; j >= 0; j--)
							{
								if(res[j] == '}')
								{
									res.Length = j;
									j--;
									for(; j >= 0; j--)
									{
										if(!char.IsWhiteSpace(res[j]))
										{
											res.Length = j + 1;
											break;
										}
									}
									break;
								}
							}
							OperatorBlock.GeneratePyWithCommas(Incrs, res, pars.CreateNext());
							pars.OutNewline(res);
							res.Append("}");
						}
						return;
					}

					// Python form: "while cond:" followed by the body, with the increments one
					// indentation level deeper via CreateNext.
					res.Append("while ");
					if(Cond == null)
						res.Append("True");
					else
						Cond.Generate(res, pars);
					res.Append(": ");
					if(Body != null)
						Body.Generate(res, pars);
					if(Incrs.Count > 0)
						OperatorBlock.GeneratePyWithCommas(Incrs, res, pars.CreateNext());
					return;
				}

				#endregion

				#region break时无论什么条件都不执行i++的情况

				// With a continue, increments placed at the end of the body would be skipped. So
				// they move to the top of the loop behind a first-pass flag: the first pass clears
				// the flag, and later passes run the increments before the condition is tested
				// with a break.
				pars.OutNewline(res);
				OutComments(res, pars);
				// The flag's name gets a GetRandVal suffix.
				string nmFirst = "first_pass" + GetRandVal();
				if(pars.Lang == TargetLang.Python)
				{
					#region python

					res.AppendFormat("{0} = True", nmFirst);
					pars.OutNewline(res);
					res.Append("while True:");
					GenParams pars1 = pars.CreateNext();
					pars1.OutNewline(res);

					// 将i++提前执行
					res.AppendFormat("if {0}: {0} = False", nmFirst);

					pars1.OutNewline(res);
					StringBuilder incStatt = new StringBuilder();
					OperatorBlock.GeneratePyWithCommas(Incrs, incStatt, pars1);
					res.AppendFormat("else: {0}", incStatt.ToString().Trim());

					if(Cond != null)
					{
						pars1.OutNewline(res);
						res.Append("if (not (");
						Cond.Generate(res, pars);
						res.Append(")): break");
					}

					// An empty body adds nothing after the condition check.
					if(Body != null && Body.Count > 0)
					{
						Body.Generate(res, pars);
					}

					#endregion
				}
				else
				{
					#region rust

					res.AppendFormat("let mut {0} = true;", nmFirst);
					pars.OutNewline(res);
					res.Append("loop {");
					GenParams pars1 = pars.CreateNext();
					pars1.OutNewline(res);

					// 将i++提前执行
					res.AppendFormat("if {0} {1} {0} = false; {2}", nmFirst, '{', '}');

					pars1.OutNewline(res);
					StringBuilder incStatt = new StringBuilder();
					OperatorBlock.GeneratePyWithCommas(Incrs, incStatt, pars1);
					res.AppendFormat("else {0} {1} {2}", '{', incStatt.ToString().Trim(), '}');

					if(Cond != null)
					{
						pars1.OutNewline(res);
						res.Append("if !(");
						Cond.Generate(res, pars);
						res.Append(") { break; }");
					}

					if(Body != null && Body.Count > 0)
					{
						// Body braces are suppressed so its statements sit inside the "loop {"
						// block that is closed just below.
						pars.NoBlockBrackets = true;
						Body.Generate(res, pars);
						pars.NoBlockBrackets = false;
					}
					pars.OutNewline(res);
					res.Append("}");

					#endregion
				}

				#endregion

				#endregion
			}
		}

		#region ICanHasVariables Members

		/// <summary>
		/// Searches only initializers that can hold variables, and returns the first match. The
		/// body is not searched.
		/// </summary>
		public IVariable FindVar(string name)
		{
			foreach(Operator op in Inits)
			{
				if(op is ICanHasVariables)
				{
					IVariable v = (op as ICanHasVariables).FindVar(name);
					if(v != null)
						return v;
				}
			}
			return null;
		}

		#endregion
	}

}
