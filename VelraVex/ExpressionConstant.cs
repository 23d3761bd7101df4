/*
 * Models literal constants and type references as expression nodes. Correct checks a constant
 * against the target language and returns either itself or a replacement node: it expands
 * $-strings through the linker, flags L suffixes in JS and limits backslash escapes for Python.
 * Generate then writes the literal text for the target language, rewriting suffixes, leading
 * zeros, boolean spellings and escapes, and appends nothing for a language it doesn't match.
 * ExpressionType hands output to its ValType.
 */
using System;
using System.Linq;
using System.Text;

namespace VelraVex
{
	public class ExpressionConstant : Expression
	{
		public string Val;
		public bool StringWithDollar;

		/// <summary>
		/// A null systyp leaves ValTyp at its inherited value, which is why Clone and Generate test
		/// it for null; Correct and the Rust branch read it directly and expect it set.
		/// </summary>
		public ExpressionConstant(string val, string systyp = null)
		{
			this.Val = val;
			if (systyp != null)
				this.ValTyp = new ValType(systyp);
		}

		public override Expression Correct(IStructNode it, bool left = false)
		{
			if (StringWithDollar && Val != null)
			{
				// A successful parse replaces this node entirely; on failure the error is recorded
				// and the checks below still run on the raw text.
				var s = Global.Linker.ParseDollarString(it, Val) as Expression;
				if (s != null) return s;
				it.AddError("Bad $-lexem");
			}

			if (ValTyp.IsNumeric && Val != null)
			{
				var first = Val[0];
			}
			if (it.Lang == TargetLang.JS && ValTyp.IsNumeric)
			{
				if (Val.EndsWith("L") || Val.EndsWith("l"))
					it.AddError($"Long value {Val} not allowed in JS");
			}
			if (ValTyp.IsStdString && it.Lang == TargetLang.Python)
			{
				// A backslash consumes the next character too, so an escaped backslash followed by
				// n is not read as a \n escape. Only the first unsupported escape is reported
				// because of the break: a\x41 reports \x.
				for (int i = 0; i < Val.Length - 1; i++)
				{
					if (Val[i] == '\\')
					{
						i++;
						char c = this.Val[i];
						if (c != 'r' && c != 'n' && c != 't' && c != '\'' && c != '"' && c != '\\' && c != 'f')
						{
							it.AddError($"Lexeme string can't support \\{c}, rewrite string {Val}.");
							break;
						}
					}
				}
			}
			return this;

		}

		public override Expression Clone()
		{
			var ec = new ExpressionConstant(Val);
			if (ValTyp != null) ec.ValTyp = new ValType(ValTyp);
			ec.StringWithDollar = StringWithDollar;
			return ec;
		}

		public override string ToString()
		{
			return Val;
		}

		public override bool IsSimple(GenParams pars)
		{
			return true;
		}

		public override void Generate(StringBuilder res, GenParams pars)
		{
			if (pars.Lang == TargetLang.CSharp)
			{
				var v = Val;
				if (ValTyp != null && (ValTyp.IsStdString || ValTyp.IsStdPrimitive && ValTyp.IsChar))
				{
					if (v.Contains("\\x") && !v.Contains("\\\\x"))
						v = v.Replace("\\x", "\\u");

					if (v.Contains("\\v") && !v.Contains("\\\\v"))
						v = v.Replace("\\v", "\\u000B");
				}

				if (ValTyp != null && (ValTyp.IsNumeric || ValTyp.IsRealNumeric))
				{
					// Leading zeros are dropped while hex, suffixed and fractional forms are kept: "007"
					// becomes "7", "0" stays "0", "0x1F", "0f" and "0.5" are unchanged.
					if (v.StartsWith("0") && !v.StartsWith("0x") && !v.StartsWith("0b") && !v.StartsWith("0."))
					{
						// The IsDigit check stops stripping before a suffix, so "00L" becomes
						// "0L".
						while (v.Length > 1 && v[0] == '0' && char.IsDigit(v[1]))
						{
							v = v.Substring(1);
						}
					}
				}
				res.Append(v);
				return;
			}
			if (pars.Lang == TargetLang.Java)
			{
				res.Append(Val);
				return;
			}
			if (pars.Lang == TargetLang.Rust)
			{
				if (pars.InInclude)
				{
					res.Append(Val);
					return;
				}
				// String constants aren't written inline; GetRustLexemName supplies the name to
				// emit, and a pending & is written once and then cleared so only this literal gets
				// it.
				if (this.ValTyp.IsStdString)
				{
					if (pars.OutRustRef)
					{
						res.Append("&");
						pars.OutRustRef = false;
					}
					res.Append(pars.GetRustLexemName(Val));
				}
				else
				{
					// The suffixes f and d become f32 and f64, and l is dropped; hex digits stay.
					var v = Val;
					var last = char.ToLower(v[v.Length - 1]);
					// For example "1.5f" becomes "1.5f32", "2d" becomes "2f64" and "10L" becomes
					// "10"; "0xFF" is left alone.
					if ((ValTyp.IsNumeric || ValTyp.IsRealNumeric) && !v.StartsWith("0x") && (last == 'f' || last == 'd' || last == 'l'))
						v = v.Substring(0, v.Length - 1) + (last == 'f' ? "f32" : last == 'd' ? "f64" : "");
					res.Append(v);
				}
				return;
			}
			if (pars.Lang == TargetLang.Python)
			{
				var v = Val;
				if (ValTyp != null)
				{
					if (ValTyp.IsBoolean)
					{
						if (v == "true") v = "True";
						else if (v == "false") v = "False";
					}
					else if (ValTyp.IsNumeric || ValTyp.IsRealNumeric)
					{
						if (v.EndsWith("L") || v.EndsWith("F") || v.EndsWith("D") || v.EndsWith("l")
							|| v.EndsWith("f") || v.EndsWith("d"))
						{
							// Hex literals keep their last character, since F or D may be a hex
							// digit: "0x1F" stays, while "12L" becomes "12".
							if (!v.StartsWith("0x"))
								v = v.Substring(0, v.Length - 1);
						}
						if (v.StartsWith("0") && !v.StartsWith("0x") && !v.StartsWith("0b") && !v.StartsWith("0."))
						{
							// Unlike the C# branch, this strips leading zeros without looking at
							// the next character, after any suffix is already gone: "007" becomes
							// "7", and "0" stays "0".
							while (v.Length > 1 && v[0] == '0')
							{
								v = v.Substring(1);
							}
						}
					}
				}
				res.Append(v);
				return;
			}
			if (pars.Lang == TargetLang.PHP)
			{
				var v = Val;

				if (ValTyp != null)
				{
					if (ValTyp.IsNumeric || ValTyp.IsRealNumeric)
					{
						if (v.EndsWith("L") || v.EndsWith("F") || v.EndsWith("D")
							|| v.EndsWith("l") || v.EndsWith("f") || v.EndsWith("d"))
						{
							if (!v.StartsWith("0x"))
								v = v.Substring(0, v.Length - 1);
						}
						// Integer types lose leading zeros ("010" becomes "10"); real types
						// instead gain a zero before a leading dot (".5" becomes "0.5").
						if (ValTyp.IsNumeric)
							while (v.StartsWith("0") && v.Length > 1 && !v.StartsWith("0x") && !v.StartsWith("0b") && !v.StartsWith("0."))
								v = v.Substring(1);
						else
						if (v[0] == '.')
							v = "0" + v;
					}
					else if (ValTyp.IsBoolean)
					{
						if (v == "true") v = "TRUE";
						else if (v == "false") v = "FALSE";
					}
					else if (ValTyp.IsChar && v[0] == '\'' && v[v.Length - 1] == '\'')
						v = $"\"{v.Substring(1, v.Length - 2).Replace("\\'", "'").Replace("\"", "\\\"")}\"";
					// A dollar sign in char or string literals is written escaped as "\\$" for
					// PHP.
					if (ValTyp.IsStdChar || ValTyp.IsStdString)
					{
						if (v.Contains("$"))
							v = v.Replace("$", "\\$");
					}
				}
				res.Append(v);
				return;
			}
			if (pars.Lang == TargetLang.JS)
			{
				var v = Val;
				if (ValTyp != null)
				{
					// Applies the same suffix, leading-zero and leading-dot rules as the PHP
					// branch, with no changes to booleans or strings.
					if (ValTyp.IsNumeric || ValTyp.IsRealNumeric)
					{
						if (v.EndsWith("L") || v.EndsWith("F") || v.EndsWith("D")
							|| v.EndsWith("l") || v.EndsWith("f") || v.EndsWith("d"))
						{
							if (!v.StartsWith("0x"))
								v = v.Substring(0, v.Length - 1);
						}
						if (ValTyp.IsNumeric)
							while (v.StartsWith("0") && v.Length > 1 && !v.StartsWith("0x") && !v.StartsWith("0b") && !v.StartsWith("0."))
								v = v.Substring(1);
						else
						if (v[0] == '.')
							v = "0" + v;
					}
				}
				res.Append(v);
				return;
			}
		}
	}


	public class ExpressionType : Expression
	{
		/// <summary>
		/// A type reference is treated as simple for every target, like a constant.
		/// </summary>
		public override bool IsSimple(GenParams pars)
		{
			return true;
		}

		public override Expression Clone()
		{
			var ec = new ExpressionType();
			ec.ValTyp = ValTyp;
			return ec;
		}

		public override string ToString()
		{
			return ValTyp.ToString();
		}

		public override void Generate(StringBuilder res, GenParams pars)
		{
			ValTyp.Generate(res, pars);
		}
	}
}
