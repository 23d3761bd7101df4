using System.Collections.Generic;
using System.Text;

namespace VelraVex.Hardcode
{
	internal class DictTryGetValueRust:SysHardcodeTarget
	{
		public DictTryGetValueRust(SysMethod own):
			base(own,TargetLang.Rust)
		{
			HtmlComment="{!}.try_get_value({0}, NULL)";
		}
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			res.AppendFormat("try_get_value(");
			System.Text.StringBuilder sb=new System.Text.StringBuilder();
			IExpression arg0=args[0];
			ValType vt=new ValType(args[0].ValTyp);
			vt.RustTyp=RustRefType.Val;
			ExpressionTotype.GenerateWithConversion(arg0,vt,sb,pars);
			// A primitive key is passed by reference; the ampersand is added only if conversion
			// did not already give one.
			if(args[0].ValTyp.IsPrimitive && sb[0]!='&') sb.Insert(0,"&");
			res.AppendFormat("{0}, ",sb.ToString());
			ValType vtg;
			// The out argument is replaced by the default value of its type; an out
			// parameter passed on from the enclosing method (no type here) is passed by name.
			if(((IHasValueType)args[1]).ValTyp == null) args[1].Generate(res,pars);
			else 
			{
				vtg=new ValType(args[1].ValTyp);vtg.RustTyp=RustRefType.Val;
				vtg.GenerateDefaultValue(res,pars);
			}
			res.Append(")");
		}
	}
}
