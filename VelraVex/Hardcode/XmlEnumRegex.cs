/*
 * Writes target-language text for a few calls straight into the output builder, without a
 * template. The XML node classes emit Java `getChildNodes`/`getAttributes` calls. When the
 * receiver, or its owner, is the set of a foreach loop, they wrap the result in a library list
 * wrapper and take its `arr`. `EnumGetValues` checks that the first argument is a `typeof` of an
 * enum type, then emits that type followed by a per-language `getValues` call. The Regex classes
 * turn a .NET constructor into `Pattern.compile` with mapped flags, and a split into a compile
 * followed by `.split`, reusing the constructor generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelraVex.Hardcode
{
	class XmlNodeGetChildNodesJava : SysHardcodeTarget
	{
		public XmlNodeGetChildNodesJava(SysMethod own) : base (own, TargetLang.Java)
		{
			HtmlComment = "modeled by method getChildNodes";
		}
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			// Without a receiver nothing is appended.
			if (lval == null)
				return;

			// The receiver is rolled back and regenerated as the wrapper's constructor argument,
			// so a foreach loop iterates the wrapper's `arr` rather than the raw node list.
			if (lval.IsForeachSet || (lval.Owner != null && lval.Owner.IsForeachSet))
			{
				lval.Rollback(res);
				res.AppendFormat("(new {0}.XmlNodeListWrapper(", pars.StdNsTargetName);
				lval.Generate(res, pars);
				res.Append(".getChildNodes())).arr");
				return;
			}
            // Otherwise only the call is appended, after the receiver text already in `res`.
            res.Append("getChildNodes()");
		}
	}
	class XmlNodeGetAttrsJava : SysHardcodeTarget
	{
		public XmlNodeGetAttrsJava(SysMethod own) : base(own, TargetLang.Java)
		{
			HtmlComment = "modeled by method getAttributes";
		}
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			if (lval == null)
				return;

			if (lval.IsForeachSet || (lval.Owner != null && lval.Owner.IsForeachSet))
			{
				lval.Rollback(res);
				res.AppendFormat("(new {0}.XmlAttrListWrapper(", pars.StdNsTargetName);
				lval.Generate(res, pars);
				res.Append(".getAttributes())).arr");
				return;
			}
            res.Append("getAttributes()");
		}
	}

	class EnumGetValues : SysHardcodeTarget
	{
		public EnumGetValues(SysMethod own, TargetLang lng) : base(own, lng)
		{
			HtmlComment = String.Format("static method '{0}' in generated wrapper class for enum", "getValues");
		}
		public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
		{
			// An error is reported when there is no argument, the first argument is not a `typeof`
			// expression, its source type is null, or that type is not an enum.
			if (args.Count == 0 || !((args[0] as ExpressionTypeof) is ExpressionTypeof) || (args[0] as ExpressionTypeof).SrcType == null || !(args[0] as ExpressionTypeof).SrcType.IsEnum)
				it.AddError("First parameter of Enum.GetValues must be enum type");
			base.CheckCall(it, lval, args);
		}
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			lval.Rollback(res);
			// If the argument is not a `typeof` expression, or its real type is not a `UType`, a
			// cast yields null and the exception is caught, leaving an error marker in the output.
			try
			{
				var atyp = (args[0] as ExpressionTypeof).SrcType.Real as UType;
				atyp.GenerateRef(res, pars);
				// PHP gets a static `::GetValues()` call, while JS and Java get `.getValues()`;
				// any other language gets only the type reference.
				if (Lang == TargetLang.PHP)
					res.AppendFormat("::{0}()", "GetValues");
				else if (Lang == TargetLang.JS)
					res.AppendFormat(".{0}()", "getValues");
				else if (Lang == TargetLang.Java)
					res.AppendFormat(".{0}()", "getValues");
			}
			catch
			{
				res.Append(" ERROR !!! ");
			}
		}
	}

	class RegexConstrJava : SysHardcodeTarget
	{
		public RegexConstrJava(SysMethod own) : base(own, TargetLang.Java) { }
		public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
		{
			bool okaz = false;
			// The check looks only for "ECMAScript" in the source text of the options argument.
			if (args.Count > 1 && args[1].ToString().Contains("ECMAScript"))
				okaz = true;
			if (!okaz)
				it.AddWarning("Regex hasn't second attribute RegexOptions.ECMAScript - result can be differ in Java and .NET");
			base.CheckCall(it, lval, args);
		}
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			// If res ends with "new ", those 4 characters are removed, because Pattern.compile
			// takes the place of the constructor.
			if (res.Length >= 4 && res.ToString(res.Length-4, 4) == "new ")
				res.Length -= 4;
			res.Append("java.util.regex.Pattern.compile(");
			args[0].Generate(res, pars);
			// Flags are chosen by searching the options argument's text for .NET option names.
			if (args.Count > 1)
			{
				string val = args[1].ToString();
				List<string> opts = new List<string>();
				// `IgnoreCase` needs two Java flags so that case folding also covers non-ASCII
				// letters.
				if (val.Contains("IgnoreCase"))
				{
					opts.Add("CASE_INSENSITIVE");
					opts.Add("UNICODE_CASE");
				}
				if (val.Contains("Multiline"))
					opts.Add("MULTILINE");
				if (val.Contains("Singleline"))
					opts.Add("DOTALL");
				// For example, "IgnoreCase | Multiline" appends ",
				// java.util.regex.Pattern.CASE_INSENSITIVE | java.util.regex.Pattern.UNICODE_CASE
				// | java.util.regex.Pattern.MULTILINE".
				if (opts.Count > 0)
					for (int ind = 0; ind < opts.Count; ind++)
						res.AppendFormat("{0} java.util.regex.Pattern.{1}", ind == 0 ? "," : " |", opts[ind]);
			}
			res.Append(')');
		}
	}

	class RegexSplitJava : SysHardcodeTarget
	{
		public RegexSplitJava(SysMethod own) : base(own, TargetLang.Java) { }
		public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
		{
			bool okaz = false;
			// In split the input is `args[0]` and the pattern is `args[1]`, so any options are the
			// third argument.
			if (args.Count > 2 && args[2].ToString().Contains("ECMAScript"))
				okaz = true;
			if (!okaz)
				it.AddWarning("Regex hasn't second attribute RegexOptions.ECMAScript - result can be differ in Java and .NET");
			base.CheckCall(it, lval, args);
		}
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			lval.Rollback(res);
			// The pattern and options are passed to a constructor generator, which emits the
			// `Pattern.compile(...)` text.
			var rc = new RegexConstrJava(Owner);
			List<IExpression> rcargs = new List<IExpression>();
			rcargs.Add(args[1]); 
			if (args.Count > 2)
				rcargs.Add(args[2]);
			rc.GenerateCall(res, pars, lval, rcargs, gens);
			// The input string becomes the argument of `split` on the compiled pattern.
			res.Append(".split(");
			args[0].Generate(res, pars);
			res.Append(')');
		}
	}

}
