/*
 * Rewrites a dictionary TryGetValue call for Python as a Utils helper call taking the dictionary,
 * key and out argument.
 */
using System.Collections.Generic;
using System.Text;

namespace VelraVex.Hardcode
{
	internal class DictTryGetValuePython:SysHardcodeTarget
	{
		public DictTryGetValuePython(SysMethod own):
			base(own,TargetLang.Python)
		{
			HtmlComment="Utils.tryGetValue({!}, {0}, {1})";
		}
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			// The receiver already written is withdrawn, since the dictionary becomes the helper's
			// first argument.
			lval.Rollback(res);
			res.AppendFormat("Utils.tryGetValue");
			// Numeric value types of the dictionary use the helper variant with a 0 suffix, tryGetValue0.
			ValType vt=(lval.ValTyp!=null && lval.ValTyp.GenArgs.Count>1) ? lval.ValTyp.GenArgs[1].ValTyp : null;
			// An unknown value type keeps the unsuffixed helper.
			if(vt!=null)
				if(vt.IsNumeric || vt.IsRealNumeric) res.Append('0');
			res.Append('(');
			lval.Generate(res,pars);
			res.Append(", ");
			args[0].Generate(res,pars);
			res.Append(", ");
			args[1].Generate(res,pars);
			res.Append(")");
		}
	}
}
