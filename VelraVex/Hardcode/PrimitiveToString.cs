/*
 * Emits numeric to-string calls that take one constant .NET-style format such as "X4" or "D3", for
 * Java, Python, PHP, JS and Rust. CheckCall rejects formats that are not constant strings or that
 * _convertFormat cannot translate. GenerateCall converts the same format into the target's own
 * syntax. It then wraps the value in String.format, str.format, sprintf or format!, or, for JS, in
 * an expression built around toString(radix).
 */
using System.Text;
using System.Collections.Generic;

namespace VelraVex.Hardcode
{
	/// <summary>To string()</summary>
	class PrimitiveToString : SysHardcodeTarget
	{
		public PrimitiveToString(SysMethod own, TargetLang lng) : base(own, lng)
		{
			if (lng == TargetLang.Java) HtmlComment = "model by String.format(format, val), format must be string lexem";
			else if (lng == TargetLang.Python) HtmlComment = "model by 'format', format must be string lexem";
			else if (lng == TargetLang.PHP) HtmlComment = "model by 'sprintf', format must be string lexem";
			else if (lng == TargetLang.JS || lng == TargetLang.Rust) HtmlComment = "model by code, format must be string lexem";
		}
		
		public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
		{
			// Calls with any other argument count are neither checked here nor passed to the base
			// check.
			if (args.Count != 1) return;
			string frm = args[0].ConstantString;
			if (frm == null)
			{
				it.AddError("Format of int must be constant string");
				return;
			}
			string cl = _convertFormat(frm, it.Lang);
			if (cl == null) it.AddError(string.Format("Format of '{0}' now not supported", frm));
			base.CheckCall(it, lval, args);
		}
		
		private string _convertFormat(string frm, TargetLang lang)
		{
			// The format arrives with its quotes, so the shortest accepted one is a quote, a
			// letter and a quote; anything shorter, or not starting with a quote, returns null.
			if (frm.Length < 3 || frm[0] != '"') return null;
			
			StringBuilder sb = new StringBuilder();
			// Output is a Python or Rust "{:...}" spec or a printf-style "%..." spec; e.g. "X04" gives
			// "{:04X}" or "%04X".
			if (lang == TargetLang.Python || lang == TargetLang.Rust) sb.Append("\"{:");
			else sb.Append("\"%");
			
			char form = 'd';
			// D and d both map to 'd', while x keeps its case because the case picks lower- or
			// upper-case hex digits.
			if (frm[1] == 'D' || frm[1] == 'd') form = 'd';
			else if (frm[1] == 'X' || frm[1] == 'x') form = frm[1];
			else return null;
			
			int pos = 2;
			bool have0 = false;
			int len = 0;
			// The digits are the least count of digits, so the value is padded with zeros: "X4" gives "%04X".
			if (frm[pos] == '0') pos++;
			if (char.IsDigit(frm[pos])) {sb.Append('0'); have0 = true; }
			for (; char.IsDigit(frm[pos]); pos++) {sb.Append(frm[pos]); len = len*10 + frm[pos] - '0'; }
			
			if (lang == TargetLang.JS)
			{
				// JS has no format spec, so the result is a template in which "<!>" stands for the
				// value: "x8" gives Utils.correctToString((<!>).toString(16).toLowerCase(), 8,
				// true).
				string rc = string.Format("(<!>).toString({0})", form == 'd' ? 10 : 16);
				if (form == 'X') rc += ".toUpperCase()";
				else if (form == 'x') rc += ".toLowerCase()";
				if (len > 0)
					rc = string.Format("Utils.correctToString({0}, {1}, {2})", rc, len, have0 ? "true" : "false");
				return rc;
			}

			if (lang == TargetLang.Python) sb.AppendFormat("{0}{1}\"", form, '}');
			// Rust writes decimal with no type letter: "D3" gives "{:03}".
			else if (lang == TargetLang.Rust) sb.AppendFormat("{0}{1}\"", form == 'd' ? "" : form.ToString(), '}');
			else sb.AppendFormat("{0}\"", form);
			return sb.ToString();
		}
		
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			string frm = args[0].ConstantString;
			if (lval == null || frm == null)
			{
				res.Append(" ERROR ");
				return;
			}
			
			if (Lang == TargetLang.Java)
			{
				lval.Rollback(res);
				// If the format cannot be converted, the raw format literal is emitted unchanged.
				string rfrm = _convertFormat(frm, TargetLang.Java) ?? frm;
				res.AppendFormat("String.format({0}, ", rfrm);
				lval.Generate(res, pars);
				res.Append(")");
				return;
			}
			
			if (Lang == TargetLang.Python)
			{				
				lval.Rollback(res);
				string rfrm = _convertFormat(frm, TargetLang.Python) ?? frm;
				res.AppendFormat("{0}.format(", rfrm);
				lval.Generate(res, pars);
				res.Append(")");
				return;
			}
			if (Lang == TargetLang.PHP)
			{
				lval.Rollback(res);
				string rfrm = _convertFormat(frm, TargetLang.PHP) ?? frm;
				res.AppendFormat("sprintf({0}", rfrm);
				res.Append(", ");
				lval.Generate(res, pars);
				res.Append(")");
				return;
			}
			if (Lang == TargetLang.JS)
			{
				// JS has no raw fallback. The value is generated into its own builder so that its
				// text can replace "<!>" in the template.
				string rfrm = _convertFormat(frm, TargetLang.JS);
				if (rfrm == null)
				{
					res.Append(" ERROR toString(...) ");
					return;
				}
				lval.Rollback(res);
				StringBuilder sb = new StringBuilder();
				lval.Generate(sb, pars);
				res.Append(rfrm.Replace("<!>", sb.ToString()));
				return;
			}
			if (Lang == TargetLang.Rust)
			{
				lval.Rollback(res);
				string rfrm = _convertFormat(frm, TargetLang.Rust) ?? frm;
				res.AppendFormat("NString::from_string(&format!({0}, ", rfrm);
				lval.Generate(res, pars);
				res.Append("))");
				return;
			}
		}
	}
}
