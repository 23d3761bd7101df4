/*
 * Emits target code that turns a list into an array. Java passes a newly built array to toArray,
 * sized by the list's size(). Python wraps the list in list(...), or in bytearray(...) when the
 * items are bytes.
 */
using System.Text;
using System.Collections.Generic;

namespace VelraVex.Hardcode
{
	/// <summary>From list to array</summary>
	class ListToArrayJava : SysHardcodeTarget
	{
		public ListToArrayJava(SysMethod own) : base(own, TargetLang.Java)
		{
			HtmlComment = "modeled by toArray";
		}
		
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			// The result type must be an array, because its item type becomes the element type of
			// the new Java array; any other result yields an inline error marker.
			ValType itm = lval.ValTyp.GetArrayItemType();
			if (itm == null) { res.Append(" ERROR TYPE !!! "); return; }
			res.Append("toArray(");
			ExpressionNew arr = new ExpressionNew() { ValTyp = new ValType(itm){ArrayDim = 1, IsNullable=true}, IsArray = true };
			ExpressionPoint pnt = new ExpressionPoint();
			// The new array's only size argument is lval.size(), built on a clone of lval, so the
			// list expression appears a second time inside the call.
			arr[0] = new MethodArgument(pnt);
			pnt.Left = lval.CloneValue() as Expression;
			pnt.Right = new ExpressionMethod() { Name = "size", IgnoreReal = true, ValTyp = new ValType("int") };
			arr.Generate(res, pars);
			res.Append(")");
		}
	}
	
	/// <summary>From list to array</summary>
	class ListToArrayPython : SysHardcodeTarget
	{
		public ListToArrayPython(SysMethod own) : base(own, TargetLang.Python)
		{
			HtmlComment = "modeled by toArray";
		}
		
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			if (lval == null) { res.Append(" ERROR !!! "); return; }
			lval.Rollback(res);
			ValType itm = lval.ValTyp.GetArrayItemType();
			if (itm != null && itm.IsStdByte) res.Append("bytearray(");
			 else res.Append("list(");
			lval.Generate(res, pars);
			res.Append(")");
		}
	}
}
