/*
 * Emits code for format-style calls whose first argument is a format string with {n} placeholders,
 * such as string formatting, print, println, append and insert. CheckCall validates the
 * placeholders against the argument count. GenerateCall picks a generator by target language:
 * Python keeps the format and calls .format on it, and Rust uses its macros or the
 * utils::format_strN and format_stringN helpers. Java, JS and PHP split the format into literal
 * pieces and arguments, joined by concatenation or by chained append calls.
 */
using System.Text;
using System.Collections.Generic;

namespace VelraVex
{
	/// <summary>Format to string hardcode</summary>
	class SysFormatTarget : SysHardcodeTarget
	{
		/// <summary>
		/// True when the target name starts with "append" in any case. Pieces are then written as
		/// consecutive append calls instead of one concatenated expression.
		/// </summary>
		public bool AppendsRegime;
		public bool IsUser;
		/// <summary>
		/// A to-string conversion expression, created on first use and reused for every
		/// placeholder; only its Arg is reassigned before each Generate.
		/// </summary>
		private ExpressionTotype m_ToStr;
		
		public SysFormatTarget(SysMethod own, TargetLang lng, string targetName) : base(own, lng)
		{
			TargetName = targetName;
			HtmlComment = "Model constant format string by operators";
			if (targetName.StartsWith("APPEND", System.StringComparison.OrdinalIgnoreCase))
				AppendsRegime = true;
		}
		
		public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
		{			
			// Rust accepts a non-constant format, while other targets report an error for it. With
			// one argument or none there is no format to check.
			if (args.Count > 1 && args[0].ConstantString == null)
			{
				if (it.Lang != TargetLang.Rust)
					it.AddError( string.Format("Первый параметр функции {0} должен быть константной строкой", Owner.Name) );
			}
			else if (args.Count > 1)
			{
				string frm = args[0].ConstantString;
				string err = null;
				// The scan starts and ends one character inside the string, skipping its quotes,
				// and a doubled "{{" is a literal brace.
				for (int i=1; i<frm.Length-1; i++)
				{
					if (frm[i] == '{')
					{
						if (i+1 < frm.Length && frm[i+1] == '{')
						{
							i++;
							continue;
						}
						
						int val = 0;
						i++;
						for (; i+1<frm.Length-1; i++)
						{
							if (! char.IsDigit(frm[i])) break;
							val = val*10 + (frm[i] - '0');
						}
						// A placeholder must be digits followed by '}'. Because args[0] is the
						// format, {n} needs n+1 < args.Count, so "{2}" with two values after the
						// format fails. Only the last error found is reported.
						if (frm[i] != '}')
						{
							if (frm[i] == ':') err = "Support only {n}";
							else err = "No close bracket {...}";
						}
						else if (val+1 >= args.Count)
							err = string.Format("Number {0}{1}{2} is too big", '{', val, '}');
					}
				}
				// Rust also allows at most four values after the format.
				if (it.Lang == TargetLang.Rust && args.Count > 5) 
					err = "Too march items of format arguments {...}";

				if (err != null) it.AddError( string.Format("Bad format of '{0}': {1}", frm, err) );
			}
		}
		
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			if (Lang == TargetLang.Python) _generateCallPython(res, pars, lval, args, gens);
			else if (Lang == TargetLang.Rust) _generateCallRust(res, pars, lval, args, gens);
			else if (Lang == TargetLang.Java || Lang == TargetLang.JS || Lang == TargetLang.PHP || Lang == TargetLang.Rust) _generateCallJava(res, pars, lval, args, gens);
			else res.Append(" FORMAT NOT SUPPORTED ");
		}
		
		private void _generateCallRust(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			// APPEND FORMAT STRING
			if (TargetName == "append" || TargetName == "insert")
			{
				// append(str, "output {}", args ...)	-> str + format!
				res.AppendFormat("{0}(", TargetName);
				// For insert, the first argument is the position. It is written before the rest
				// and removed from the list the caller passed, so the remaining arguments start
				// with the format.
				if (TargetName == "insert" && args.Count > 0) 
				{
					args[0].Generate(res, pars);
					res.Append(", ");
					args.RemoveAt(0);
				}
			}
			else
			{
				// STRING FORMAT FORMAT!
				lval.Rollback(res);
				// For "string" no macro is opened, and the final closing parenthesis is skipped to
				// match.
				if (TargetName != "string") res.AppendFormat("{0}!(", TargetName);
			}

			if (args.Count != 0)
			{
				if (args.Count == 1)
				{
					if (TargetName != "string" && TargetName != "append" && TargetName != "insert")
					{
						// A lone argument to a macro is printed through "{}". A constant is
						// written as it stands, and the call is closed here.
						res.Append("\"{}\", ");
						if (args[0] is ExpressionConstant)
						{
							res.AppendFormat("{0})", (args[0] as ExpressionConstant).Val);
							return;
						}
					}
					ExpressionTotype.GenerateWithConversion(args[0], new ValType("string") { RustTyp = RustRefType.Val }, res, pars);
				}
				else
				{
					if (TargetName != "string" && TargetName != "append" && TargetName != "insert")
					{
						res.Append("\"{}\", &");
					}
					if (TargetName == "append" || TargetName == "insert")
					{
						res.Append("&");
					}
					// FORMAT MULTI
					if (args[0] is ExpressionConstant)
					{
						// With a constant format, the helper name carries the count of values:
						// format "{0}-{1}" with a and b gives utils::format_str2("{0}-{1}", a, b).
						// Each value is converted to a string with OutRustRef set.
						res.Append("utils::format_str");
						res.AppendFormat("{0}(", args.Count - 1);
						res.Append(((ExpressionConstant)args[0]).Val);
						for (int i=1; i<args.Count; i++)
						{
							if (i > 0) res.Append(", ");
							pars.OutRustRef = true;
							ExpressionTotype.GenerateWithConversion(args[i], new ValType("string") { RustTyp = RustRefType.Val }, res, pars);
						}
					}
					else
					{
						// A non-constant format is passed as the first of the converted arguments
						// to utils::format_stringN, where N still counts only the values.
						res.Append("utils::format_string");
						res.AppendFormat("{0}(", args.Count - 1);
						for (int i=0; i<args.Count; i++)
						{
							if (i > 0) res.Append(", ");
							pars.OutRustRef = true;
							ExpressionTotype.GenerateWithConversion(args[i], new ValType("string") { RustTyp = RustRefType.Val }, res, pars);
						}
					}
					pars.OutRustRef = false;
					res.Append(")");
				}
			}

			if (TargetName != "string") res.Append(")");
		}
		
		private void _generateCallPython(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			if (args.Count <= 1)
			{
				if (TargetName == "string" && args.Count == 1)
				{
					lval.Rollback(res);
					args[0].Generate(res, pars);
					return;
				}
				if (TargetName == "print" || TargetName == "println")
				{
					lval.Rollback(res);
					res.Append("print(");
					if (args.Count == 0) res.Append("\"\"");
					else
					{
						// Strings and chars are printed as they are, enums through
						// Utils.enumToString and other values through str(...). For print, end=""
						// suppresses the newline, while println keeps print's default newline.
						if (args[0].ValTyp != null && (args[0].ValTyp.IsStdString || args[0].ValTyp.IsStdChar) )
							args[0].Generate(res, pars);
						else if (args[0].ValTyp != null && args[0].ValTyp.IsEnum)
						{
							res.AppendFormat("Utils.enumToString(");
							args[0].Generate(res, pars);
							res.Append(")");
						}
						else
						{
							res.Append("str(");
							args[0].Generate(res, pars);
							res.Append(")");
						}
					}
					
					if (TargetName == "print")
						res.Append(", end=\"\"");
					else if (TargetName == "append")
					{
						res.Append(", end=\"\", file=");
						lval.Generate(res, pars);
						pars.AddLib("io");
					}
					res.Append(", flush=True)");
					return;
				}
			}
			
			// Python's str.format uses the same {n} placeholders, so the format is emitted
			// unchanged and the values follow it in order.
			if (TargetName == "print" || TargetName == "println" || TargetName == "append" || TargetName == "string")
			{
				lval.Rollback(res);
				if (TargetName != "string") res.Append("print(");
				args[0].Generate(res, pars);
				res.Append(".format(");
				for (int i=1; i<args.Count; i++)
				{
					if (i > 1) res.Append(", ");
					if (args[i].ValTyp != null && args[i].ValTyp.IsEnum)
					{
						res.AppendFormat("Utils.enumToString(");
						args[i].Generate(res, pars);
						res.Append(")");
					}
					else
					{
						args[i].Generate(res, pars);
					}
				}
				res.Append(")");
				if (TargetName == "print")
					res.Append(", end=\"\"");
				else if (TargetName == "append")
				{
					// For append, print writes to the receiver through its file= parameter, and
					// the io library is registered.
					res.Append(", end=\"\", file=");
					lval.Generate(res, pars);
					pars.AddLib("io");
				}
				if (TargetName != "string") res.Append(", flush=True)");
				return;
			}
			
			res.Append(" ERROR !!! ");
		}
		
		private void _generateCallJava(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			bool isSimple;

			if (args.Count == 1)
			{
				// In Java, printing a lone exception becomes e.printStackTrace().
				if (args[0].ValTyp != null && args[0].ValTyp.IsException && pars.Lang == TargetLang.Java)
				{
					if (TargetName == "print" || TargetName == "println")
					{
						lval.Rollback(res);
						args[0].Generate(res, pars);
						res.Append(".printStackTrace()");
						return;
					}
				}
				
				if (pars.Lang == TargetLang.JS)
				{
					if ((Owner.Name == "Write" || Owner.Name == "WriteLine") )
					{
						lval.Rollback(res);
						// JS writes through process.stdout.write, wrapping values that are not
						// strings or chars in String(...) and adding "\r\n" for WriteLine.
						res.Append("process.stdout.write(");
						
						isSimple = false;
						if (args[0].ValTyp.IsStdString || args[0].ValTyp.IsStdChar)
							isSimple = true;
						if (! isSimple)
							res.Append("String(");
						args[0].Generate(res, pars);
						if (! isSimple)
							res.Append(")");
						
						if (Owner.Name == "WriteLine")
							res.Append(" + \"\\r\\n\"");
						res.Append(')');
						return;
					}
				}
				
				if (TargetName != "string")
				{
					res.AppendFormat("{0}(", TargetName);
					args[0].Generate(res, pars);
					res.Append(')');
				}
				else
				{
					lval.Rollback(res);
					args[0].Generate(res, pars);				
				}

				return;
			}

			// Without a constant format there is nothing to split, so the base generator handles
			// the call.
			if (args.Count < 2 || args[0].ConstantString == null)
			{
				base.GenerateCall(res, pars, lval, args, gens);
				return;
			}

			// STRING FORMAT
			bool isString = false;
			if (TargetName != "string")
			{
				// Java calls, and Append in JS or PHP, keep the target name as the call. Otherwise
				// Write and WriteLine map to the language's print function.
				if (pars.Lang == TargetLang.Java || ((pars.Lang == TargetLang.JS || pars.Lang == TargetLang.PHP) && string.Compare(TargetName, "Append", true) == 0) )
					res.AppendFormat("{0}(", TargetName);
				else
				{
					lval.Rollback(res);
					if (Lang == TargetLang.Rust && Owner.Name == "Write") res.Append("print!(");
					else if (Lang == TargetLang.Rust && Owner.Name == "WriteLine") res.Append("println!(");
					else if (Owner.Name == "Write" || Owner.Name == "WriteLine") res.Append(Lang == TargetLang.PHP ? "print(" : "process.stdout.write(");
					else res.Append("????? ");
				}
			}
			else
			{
				lval.Rollback(res);
				// Output for "string" is wrapped in parentheses so that the whole concatenation
				// stays a single operand where it is used.
				res.Append("(");
				isString = true;
			}

			if (m_ToStr == null) m_ToStr = new ExpressionTotype(null, null) { ToType = new ValType("string") };
				
			string frm = ((ExpressionConstant)args[0]).Val;
			bool inest = false;
			bool isFirst = true;
			string err = null;
			// Builds the output piece by piece: runs of literal characters become quoted strings
			// and placeholders become arguments. Each piece after the first is preceded by " + ",
			// by " . " in PHP, or by a closing and reopening append call. For example, a target
			// named println with "a{0}b" and x gives println("a" + x + "b").
			for (int i=1; i<frm.Length-1; i++)
			{
				if (frm[i] != '{' || (i+1 < frm.Length && frm[i+1] == '{'))
				{
					if (! inest)
					{
						if (! isFirst)
						{
							if (AppendsRegime)
								res.AppendFormat("){0}{1}(", (Lang == TargetLang.PHP ? "->" : "."), TargetName);
							else
								res.Append(Lang == TargetLang.PHP ? " . " : " + ");
						}
						else isFirst = false;
						res.Append('"');

						inest = true;
					}
					// A backslash escape is copied as a pair, except "\{", which becomes a plain
					// brace.
					if (frm[i] == '\\' && i+1 < frm.Length)
					{
						if (frm[i+1] == '{')
						{
							res.Append('{');
							i++;
						}
						else
						{
							res.Append(frm[i]);
							res.Append(frm[i+1]);
							i++;
						}
					}
					else
					{
						// In PHP a '$' is escaped so that the double-quoted string does not
						// interpolate a variable.
						if (frm[i] == '$' && Lang == TargetLang.PHP) res.Append('\\');
						res.Append(frm[i]);
						if ((i+1 < frm.Length && frm[i] == frm[i+1] && (frm[i] == '{' || frm[i] == '}'))) i++;
					}
					continue;
				}

				// ARG LEX
				if (inest)
				{
					res.Append('"');
					inest = false;
				}
				
				if (! isFirst)
				{
					if (AppendsRegime)
						res.AppendFormat("){0}{1}(", (Lang == TargetLang.PHP ? "->" : "."), TargetName);
					else
						res.Append(Lang == TargetLang.PHP ? " . " : " + ");
				}
				else isFirst = false;
				
				int pos = i;
				int val = 0;
				i++;
				for (; i+1<frm.Length-1; i++)
				{
					if (! char.IsDigit(frm[i])) break;
					val = val*10 + (frm[i] - '0');
				}
				if (frm[i] != '}')
					err = "No close bracket {...}";
				else if (val+1 >= args.Count)
					err = string.Format("Number {0}{1}{2} is too big", '{', val, '}');
				else
				{
					// Arguments that are not simple are parenthesized so that the surrounding + or
					// . does not split them.
					if (args[val+1] == null || ! args[val+1].IsSimple(pars))  res.Append('(');
					// Enums and booleans always go through the string conversion. When pieces are
					// concatenated and the format starts with a placeholder (pos is 1, just after
					// the quote), that value is converted too. This way "{0}{1}" with two ints
					// joins text instead of adding numbers.
					if (args[val+1].ValTyp != null && (args[val+1].ValTyp.IsEnum || args[val+1].ValTyp.IsBoolean))
					{
						m_ToStr.Arg = args[val+1] as Expression;
						m_ToStr.Generate(res, pars);
					}
					else if (! AppendsRegime && pos == 1)
					{
						if (args[val+1] == null) res.Append(" ERROR (null arg)");
						else
						{
							m_ToStr.Arg = args[val+1] as Expression;
							m_ToStr.Generate(res, pars);
						}
					}
					else
					{
						args[val+1].Generate(res, pars);
					}
					if (args[val+1] == null || ! args[val+1].IsSimple(pars)) res.Append(')');
				}
			}
			if (inest)
			{
				res.Append('"');
				inest = false;
			}

			if (TargetName != "string")
			{				
				// WriteLine adds its newline as one more concatenated piece before the call
				// closes.
				if (Lang == TargetLang.PHP && Owner.Name == "WriteLine")
					res.Append(" . \"\\n\"");
				if (Lang == TargetLang.JS && Owner.Name == "WriteLine")
					res.Append(" + \"\\r\\n\"");

				res.Append(")");
			}
			
			if (isString)
				res.Append(")");

			// A bad placeholder does not stop generation; the error is appended after the emitted
			// code.
			if (err != null)
				res.Append(" <- ERROR: " + err);
		}
	}
}
