/*
 * Emits Python for a list built from a collection: bytearray(...) when the target's item type is a
 * byte, list(...) otherwise, with the first argument left out when its type is unknown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelraVex.Hardcode
{
    class ListCtorCollectionPython : SysHardcodeTarget
    {
        public ListCtorCollectionPython(SysMethod own) : base(own, TargetLang.Python) {
            HtmlComment = "modeled by bytearray or list (depends on type)";
        }
        public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
        {
            // Requires a non-null lval and at least one argument.
            var tmp = lval.ValTyp != null ? lval.ValTyp.GetArrayItemType() : null;
            if (tmp != null && tmp.IsStdByte) {
                res.Append("bytearray(");
            } else {
                res.Append("list(");
            }

            if (args[0].ValTyp != null) {
                args[0].Generate(res, pars);
            }
            
            res.Append(")");
        }
    }
}
