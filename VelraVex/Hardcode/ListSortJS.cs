/*
 * Maps List.Sort to JavaScript sort(). Both methods look up comparison methods through
 * Global.Linker. With no arguments on a user-type item they look for CompareTo(T); with a single
 * comparer argument they look for Compare(T, T). CheckCall reports lookups that fail. GenerateCall
 * emits an arrow function calling the found method, a subtraction for numeric items, or a bare
 * sort().
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelraVex.Hardcode
{
    class ListSortJS : SysHardcodeTarget
    {
        public ListSortJS(SysMethod own) : base(own, TargetLang.JS) {
            HtmlComment = "modeled by sort()";
        }
        public override void CheckCall(IStructNode iit, IExpression lval, List<IExpression> args)
        {
            var tmp = lval.ValTyp.GetArrayItemType();
            // Only non-array user-type items are checked for CompareTo; other items sorted without
            // arguments get no error here.
            if (tmp != null && args.Count == 0 && tmp.Real is UType && tmp.ArrayDim == 0) {
                UMemberMethod methnow = Global.Linker.FindMethod(tmp.Real, "CompareTo",
                        new List<IExpression> { new ExpressionVar { ValTyp = tmp } }, iit, false, 0, false) as UMemberMethod;
                if (methnow == null) {
                    iit.AddError(string.Format("Can't find CompareTo(T) for sorting type '{0}'", tmp.Real));
                }
            }
            // When the item type is null, a comparer argument is not validated.
            if (args.Count == 1 && args[0].ValTyp != null && args[0].ValTyp.Real != null && tmp != null) {
                SMemberMethod methnow = Global.Linker.FindMethod(args[0].ValTyp.Real, "Compare",
                        new List<IExpression> { new ExpressionVar { ValTyp = tmp }, new ExpressionVar { ValTyp = tmp } }, iit, false, 0, false) as SMemberMethod;
                if (methnow == null) {
                    iit.AddError(string.Format("Can't find Compare(T, T) for comparer '{0}'", args[0].ValTyp.Real));
                }
            }
        }
        public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
        {
            var tmp = lval.ValTyp.GetArrayItemType();
            res.Append("sort(");
            if (tmp != null && tmp.Real is UType && args.Count == 0) {
                UMemberMethod methnow = Global.Linker.FindMethod(tmp.Real, "CompareTo", 
                        new List<IExpression> { new ExpressionVar { ValTyp = tmp } }, pars.CurOperator, false, 0, false) as UMemberMethod;
                if (methnow != null) {
                    // This format string also closes sort(, hence the return; with TargetName cmp
                    // the output is sort((a, b) => a.cmp(b)).
                    res.AppendFormat("(a, b) => a.{0}(b))", methnow.TargetName);
                    return;
                }
            }
            
            if (args.Count == 1 && args[0].ValTyp != null && args[0].ValTyp.Real != null && tmp != null) {
                SMemberMethod methnow = Global.Linker.FindMethod(args[0].ValTyp.Real, "Compare",
                        new List<IExpression> { new ExpressionVar { ValTyp = tmp }, new ExpressionVar { ValTyp = tmp } }, tmp, false, 0, false) as SMemberMethod;
                if(methnow != null) {
                    // Compare is called on the comparer object, so it keeps its fields.
                    res.Append("(a, b) => (");
                    args[0].Generate(res, pars);
                    // Here the method name comes from the method's JS target rather than from its
                    // own TargetName.
                    res.AppendFormat(").{0}(a, b))", methnow.GetTarget(TargetLang.JS).TargetName);
                    return;
                }
            }
            if(tmp != null) {
                // Any other item type gets sort() with no comparer, which in JavaScript orders
                // elements by their string form.
                if (tmp.IsNumeric || tmp.IsRealNumeric) {
                    res.Append("(a, b) => a - b");
                }
            }
            res.Append(")");

        }
    }
}
