using System;
using System.Text;
using System.Collections.Generic;

namespace VelraVex.Hardcode
{
  internal class ConvertTo : SysHardcodeTarget
  {
    public ConvertTo(SysMethod own, TargetLang lang) : base(own, lang) { }

    public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
    {
      if (((IHasValueType)args[0]).ValTyp == null)
      {
        it.AddError(String.Format("Convert.{0}(arg) - type of argument not defined", Owner.Name));
      }
    }

    public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
    {
      lval.Rollback(res);
      ValType inTyp = ((IHasValueType)args[0]).ValTyp;
      if (inTyp == null)
      {
        res.AppendFormat("ERROR Convert.{0}", Owner.Name);
        return;
      }
      string toTyp = null;
      // Each supported method name maps to a primitive type name; any other name writes the ERROR
      // marker and stops before anything else is emitted.
      switch (Owner.Name)
      {
        case "ToInt16":   toTyp = "short"; break;
        case "ToUInt16":  toTyp = "ushort"; break;
        case "ToInt32":   toTyp = "int"; break;
        case "ToUInt32":  toTyp = "uint"; break;
        case "ToInt64":   toTyp = "long"; break;
        case "ToUInt64":  toTyp = "ulong"; break;
        case "ToSingle":  toTyp = "float"; break;
        case "ToDouble":  toTyp = "double"; break;
        default:
          res.AppendFormat("ERROR Convert.{0}", Owner.Name);
          return;
      }
      if (inTyp.IsStdString)
      {
        res.AppendFormat("{0}.Utils.parse", pars.StdNsTargetName);
        // Unsigned targets share the signed parser, so ToUInt32 on a string emits the namespace
        // prefix followed by Utils.parseInteger(arg, 0, null).
        switch (toTyp)
        {
          case "short":
          case "ushort": res.Append("Short"); break;
          case "int":
          case "uint":   res.Append("Integer"); break;
          case "long":
          case "ulong":  res.Append("Long"); break;
          case "float":  res.Append("Float"); break;
          case "double": res.Append("Double"); break;
          default:
            res.AppendFormat("ERROR Convert.{0}", Owner.Name);
            return;
        }
        res.Append("(");
        ((IGenerable)args[0]).Generate(res, pars);
        res.Append(", 0, null)");
      }
      else
      {
        if (args[0] is ExpressionNull)
        {
          res.Append("0");  // there is no better solution than to return zero
          return;
        }
        // C# rounds a real to the nearest integer, halves to even, as Math.rint does; a cast alone
        // would cut the fraction off.
        if (inTyp.IsRealNumeric && toTyp != "float" && toTyp != "double")
        {
          // Trimming the leading 'u' casts unsigned targets to their signed counterpart, so
          // ToUInt64 on a double emits (long)Math.rint(x).
          res.AppendFormat("({0})Math.rint(", toTyp.TrimStart('u'));
          ((IGenerable)args[0]).Generate(res, pars);
          res.Append(")");
          return;
        }
        // Any other argument becomes a plain cast, so Convert.ToDouble on an int emits a cast to double.
        var eCast = new ExpressionTotype(new ValType(toTyp, (GenericParameter)null), null);
        eCast.Arg = args[0] as Expression;
        eCast.Generate(res, pars);
      }
    }
  }
}
