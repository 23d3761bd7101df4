/*
 * Translates Enum.Parse calls to Python. CheckCall reports at most one argument error: fewer than
 * two arguments, a first argument that is not a typeof of an enum, or a second argument that is
 * not a string. It then always runs the base check. GenerateCall writes an error marker when the
 * call shape is bad. Otherwise it calls lval.Rollback on the buffer and emits
 * Utils.valToEnum(text, EnumType).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelraVex.Hardcode
{
    class EnumParsePython : SysHardcodeTarget
    {
        public EnumParsePython(SysMethod own) : base(own, TargetLang.Python) {
            HtmlComment = "model by Unit.valToEnum(...)";
        }
        public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
        {
            if (args.Count < 2) {
                it.AddError("Bad Enum.Parse args");
            } else if (!( args[0] is ExpressionTypeof) || (args[0] as ExpressionTypeof).SrcType == null || !(args[0] as ExpressionTypeof).SrcType.IsEnum) {
                it.AddError("First parameter of Enum.Parse must be enum type");
            } else if(args[1].ValTyp == null || !args[1].ValTyp.IsStdString) {
                it.AddError("Second parameter of Enum.Parse must be string");
            }
            base.CheckCall(it, lval, args);
        }
        public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
        {
            // Besides the enum shape that CheckCall tests, lval must also be present here.
            if (lval == null || args.Count < 2 || !(args[0] is ExpressionTypeof) || (args[0] as ExpressionTypeof).SrcType == null || !(args[0] as ExpressionTypeof).SrcType.IsEnum) {
                res.Append("ERROR Enum.Parse ");
                return;
            }

            lval.Rollback(res);
            res.AppendFormat("Utils.valToEnum(");
            args[1].Generate(res, pars);
            res.Append(", ");
            var tmp = (args[0] as ExpressionTypeof).SrcType.Real;
            // When Real is null the call still gets two arguments, with '????' in place of the
            // type.
            if (tmp == null) {
                res.Append("????");
            } else {
                tmp.GenerateRef(res, pars);
            }
            res.Append(")");
        }
    }
}
