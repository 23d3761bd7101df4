/*
 * Maps Encoding.GetBytes onto Python's str.encode. CheckCall reports an error when there is no
 * encoding receiver and warns unless its text names UTF8. GenerateCall rolls back the receiver,
 * then writes the argument followed by .encode(receiver, 'ignore').
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex.Hardcode
{
	internal class EncodingGetBytesPython:SysHardcodeTarget
	{
		public EncodingGetBytesPython(SysMethod own):
			base(own,TargetLang.Python)
		{
			HtmlComment="modeled by 'encode', support only utf-8";
		}

		public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
		{
			base.CheckCall (it, lval, args);
			if(lval==null) {it.AddError("Encoding not supported");return;}
			// The test is on the upper-cased expression text, so any spelling that contains UTF8,
			// such as Encoding.UTF8, passes without a warning.
			var s=lval.ToString().ToUpper();
			if(s.Contains("UTF8")) return;
			it.AddWarning("Support only UTF-8 encoding");
		}
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			if( (lval==null) || (args.Count<1))
			{
				res.Append(" ERROR ... ");
				return;
			}
			lval.Rollback(res);
			args[0].Generate(res,pars);
			res.Append(".encode(");
			lval.Generate(res,pars);
			res.Append(", 'ignore')");
		}
	}
}
