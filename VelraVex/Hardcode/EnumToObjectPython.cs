/*
 * Translates Enum.IsDefined and Enum.ToObject calls to Python, told apart by the owning method's
 * name. CheckCall reports an error unless there are two or more arguments, the first a typeof of
 * an enum type and the second numeric or enum-typed, then always runs the base check. GenerateCall
 * repeats the shape test, drops the receiver and writes the enum's reference followed by a call.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex.Hardcode
{
	internal class EnumToObjectPython:SysHardcodeTarget
	{
		public EnumToObjectPython(SysMethod own):
			base(own,TargetLang.Python)
		{
			HtmlComment="enum(v)";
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
						it.AddError("First parameter of Enum.ToObject must be enum type");
				else
				{
					// Stricter than the general target: a value neither numeric nor enum-typed is
					// an error, not a warning.
					if( (args[1].ValTyp==null) ||
						(!args[1].ValTyp.IsNumeric && !args[1].ValTyp.IsEnum)
					)
						it.AddError("Second parameter of Enum.ToObject must be numeric");
				}
			}
			base.CheckCall (it, lval, args);
		}
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			// An invalid shape writes an ERROR marker instead of throwing; the second argument's
			// type is not tested again.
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
			// IsDefined becomes the class method has_value; ToObject calls the enum class itself,
			// as in Enum(v).
			if(nm==null) res.Append("????");else nm.GenerateRef(res,pars);
			if(IsDefined) res.Append(".has_value");
			res.Append("(");
			// The value goes in unconverted, so IsDefined(typeof(E), 3) gives E.has_value(3).
			args[1].Generate(res,pars);
			res.Append(")");
		}
	}
}
