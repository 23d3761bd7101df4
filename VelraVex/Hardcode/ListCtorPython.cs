/*
 * Emits an empty Python bytearray() or list() for a List constructor, choosing by the element type
 * of the value being assigned and ignoring any arguments.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelraVex.Hardcode
{
    /// <summary>
    /// Python for a parameterless List constructor. Only the element type picks bytearray or list.
    /// </summary>
    class ListCtorPython : SysHardcodeTarget
    {
        public ListCtorPython(SysMethod own) : base(own, TargetLang.Python) {
            HtmlComment = "modeled by bytearray or list (depends on type)";
        }
        public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
        {
            // lval itself is used without a null check; an untyped lval or a non-byte element type
            // falls through to list().
            var tmp = lval.ValTyp != null ? lval.ValTyp.GetArrayItemType() : null;
            if (tmp != null && tmp.IsStdByte) {
                res.Append("bytearray(");
            } else {
                res.Append("list(");
            }
            res.Append(")");
        }
    }
}
