/*
 * Validates and emits PHP for a List sort call. CheckCall reports an error when a no-argument sort
 * of a user element type finds no CompareTo(T), or when the single comparer argument has no
 * Compare(T, T). GenerateCall then tries, in order, Usort with a closure over CompareTo, UsortComp
 * over the comparer, and plain Sort().
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelraVex.Hardcode
{
    class ListSortPHP : SysHardcodeTarget
    {
        public ListSortPHP(SysMethod own) : base(own, TargetLang.PHP) {
            HtmlComment = "modeled by Sort() or usort()";
        }
        public override void CheckCall(IStructNode iit, IExpression lval, List<IExpression> args)
        {
            // Reads lval.ValTyp without a null check. The element type is null-checked before each
            // check below, and element types that are arrays (ArrayDim above zero) skip the
            // CompareTo check.
            var tmp = lval.ValTyp.GetArrayItemType();
            if (tmp != null && args.Count == 0 && tmp.Real is UType && tmp.ArrayDim == 0) {
                UMemberMethod methnow = Global.Linker.FindMethod(tmp.Real, "CompareTo",
                        new List<IExpression> { new ExpressionVar { ValTyp = tmp } }, iit, false, 0, false) as UMemberMethod;
                if (methnow == null) {
                    iit.AddError(string.Format("Can't find CompareTo(T) for sorting type '{0}'", tmp.Real));
                }
            }
            // A comparer is checked only when its own type and the element type are both known.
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
            // A user type whose CompareTo is not found gets an ERROR marker. Output then continues
            // to the fallback branches.
            if (tmp != null && tmp.Real is UType && args.Count == 0) {
                // The lookup context here is pars.CurOperator, where CheckCall used the node it
                // reported errors on.
                UMemberMethod methnow = Global.Linker.FindMethod(tmp.Real, "CompareTo",
                        new List<IExpression> { new ExpressionVar { ValTyp = tmp } }, pars.CurOperator, false, 0, false) as UMemberMethod;
                if (methnow != null) {
                    // The braces are passed as format arguments because a literal '{' inside
                    // AppendFormat would be read as a placeholder.
                    res.AppendFormat("Usort(function ($a, $b) {1} return $a->{0}($b); {2})", methnow.TargetName, '{', '}');
                    return;
                }
                res.Append("/* ERROR */");
            }
            
            // A comparer argument is passed to UsortComp as it is; its Compare method is not
            // checked here.
            if (args.Count == 1 && args[0].ValTyp != null && args[0].ValTyp.Real != null) {
                res.Append("UsortComp(");
                args[0].Generate(res, pars);
                res.AppendFormat(")");
                return;
            }
            res.Append("Sort()");

        }
    }
}
