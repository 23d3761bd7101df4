/*
 * Emits to-string conversions for Python and Rust, choosing the form by the value's type. In
 * Python, enums and string builders get library helpers and other values use str(...). In Rust,
 * enums and pseudo-enums get a type-level call and other values use .to_nstring().
 */
using System.Text;
using System.Collections.Generic;

namespace VelraVex.Hardcode
{
    /// <summary>Object to string</summary>
	class ObjectToStringPython : SysHardcodeTarget
	{
		public ObjectToStringPython(SysMethod own) : base(own, TargetLang.Python)
		{
			TargetName = "__str__";
		}
		
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
            // Rollback is called first because the value is written inside the wrapping call
            // rather than before it.
            lval.Rollback(res);
            if (lval.ValTyp != null && lval.ValTyp.IsEnum) 
            {
				res.AppendFormat("Utils.enumToString(");
				lval.Generate(res, pars);
				res.Append(")");
				return;
            }
            if (lval.ValTyp != null && lval.ValTyp.IsSystemName("StringBuilder"))
            {
				res.Append("Utils.toStringStringIO(");
				lval.Generate(res, pars);
				res.Append(")");
				return;
            }
			res.Append("str(");
			lval.Generate(res, pars);
			res.Append(')');
		}
	}
	
  /// <summary>Object to string</summary>
	class ObjectToStringRust : SysHardcodeTarget
	{
		public ObjectToStringRust(SysMethod own) : base(own, TargetLang.Rust)
		{
			TargetName = "to_string";
		}
		
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
            lval.Rollback(res);
            if (lval.ValTyp != null)
            {
                if (lval.ValTyp.IsEnum || lval.ValTyp.IsPsevdoEnum)
                {
                    // IsEnumItem is set only while the enum type is written, giving a call such as
                    // Color::to_nstring(c). It is cleared before the value itself is generated.
                    pars.IsEnumItem = true;
                    lval.ValTyp.Generate(res, pars);
                    pars.IsEnumItem = false;
                    res.Append("::to_nstring(");
                    lval.Generate(res, pars);
                    res.Append(")");
                    return;
                }
            }
			lval.Generate(res, pars);
			res.Append(".to_nstring()");
		}
	}	
}
