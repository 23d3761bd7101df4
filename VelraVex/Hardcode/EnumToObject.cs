/*
 * Translates Enum.ToObject and Enum.IsDefined into calls on a generated wrapper class for the
 * enum, with the call picked by the owning method's name. CheckCall requires the first argument to
 * be a typeof of an enum type and warns when the second is neither numeric nor an enum.
 * GenerateCall repeats the enum test and writes an error marker if it fails. For Rust, ToObject
 * emits the bare value and IsDefined becomes Type::is_defined(value). Other languages call
 * isDefined or of, through :: for PHP and a dot otherwise.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex.Hardcode
{
	internal class EnumToObject:SysHardcodeTarget
	{
		public EnumToObject(SysMethod own, TargetLang lng):
			base(own,lng)
		{
			HtmlComment=string.Format("static method '{0}' in generated wrapper class for enum",IsDefined?"isDefined":"of");
		}
		bool IsDefined{get {return this.Owner.Name=="IsDefined";}}

		public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
		{
			if(args.Count<2) it.AddError("Bad Enum.ToObject args");
			else
			{
				if(!(args[0] is ExpressionTypeof) ||
						((args[0] as ExpressionTypeof).SrcType==null) ||
						!((args[0] as ExpressionTypeof).SrcType.Real is UType) ||
						(((args[0] as ExpressionTypeof).SrcType.Real as UType).Typ!=TypeKind.Enum)
					)
						it.AddError(string.Format("First parameter of Enum.{0} must be enum type",IsDefined?"IsDefined":"ToObject"));
				else if (!(args[1] is ExpressionNull))
				{
					if( (args[1].ValTyp==null) ||
						(!args[1].ValTyp.IsNumeric && !args[1].ValTyp.IsEnum)
					)
						it.AddWarning(string.Format("Second parameter of Enum.{0} must be numeric",IsDefined?"IsDefined":"ToObject"));
				}
			}
			base.CheckCall (it, lval, args);
		}
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			if( (lval==null) || (args.Count<2)
			   || !(args[0] is ExpressionTypeof) ||
					((args[0] as ExpressionTypeof).SrcType==null) ||
					!((args[0] as ExpressionTypeof).SrcType.Real is UType) ||
					(((args[0] as ExpressionTypeof).SrcType.Real as UType).Typ!=TypeKind.Enum)
				)
			{
				res.Append(" ERROR Enum.ToObject ");
				return;
			}
			lval.Rollback(res);
			var nm=((args[0] as ExpressionTypeof).SrcType.Real as UType);
			// A Rust enum is its base value, so ToObject keeps the value as it is.
			if(pars.Lang==TargetLang.Rust && !IsDefined) { args[1].Generate(res,pars); return; }
			// IsEnumItem is set only around GenerateRef so the enum type is written in its item
			// form. It is cleared before the argument is generated.
			if(pars.Lang==TargetLang.Rust) pars.IsEnumItem=true;
			nm.GenerateRef(res,pars);
			if(pars.Lang==TargetLang.Rust) {pars.IsEnumItem=false; res.Append("::is_defined(");}
			else if(Lang==TargetLang.PHP) res.AppendFormat("::{0}(",IsDefined?"isDefined":"of");
			else res.AppendFormat(".{0}(",IsDefined?"isDefined":"of");
			// When the enum declares a base type and the value cannot be implicitly converted to
			// it, a cloned value is wrapped in an explicit conversion to that base type.
			if(nm.Basetypes.Count>0 && !ValType.CanImplicitConvert(args[1].ValTyp,nm.Basetypes[0],true))
			{
				Expression expr=new ExpressionTotype(nm.Basetypes[0],args[1].CloneValue() as Expression);
				expr.Generate(res,pars);
			}
			else args[1].Generate(res,pars);
			res.Append(")");
		}
	}
}
