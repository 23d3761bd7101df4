/*
 * Emits a Java java.util.ArrayList construction from a collection argument. The type argument is
 * the first argument's array item type. It is left out when generating inside a new expression
 * whose lval is an ExpressionNew with no Owner. When there is no item type, the owner type and '<
 * >' are written instead. Array arguments are passed through java.util.Arrays.asList, and the last
 * argument is the one that gets generated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelraVex.Hardcode
{
    class ListCtorCollectionJava : SysHardcodeTarget
    {
        public ListCtorCollectionJava(SysMethod own) : base(own, TargetLang.Java) {
            HtmlComment = "modeled by ArrayList";
        }
        public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
        {
            // Nothing at all is written when there are no arguments or the first one has no type.
            if (args.Count < 1 || args[0].ValTyp == null) {
                return;
            }
            var tmp = args[0].ValTyp != null ? args[0].ValTyp.GetArrayItemType() : null;
            if (tmp != null) {
                res.Append("java.util.ArrayList");
                bool flNeedGen = pars.InNew;
                if(flNeedGen) {
                    flNeedGen = false;
                    if (lval is ExpressionNew && lval.Owner == null) {
                        flNeedGen = true;
                    }
                }
                if(!flNeedGen) {
                    res.Append("<");
                    tmp.IsNullable = true;
                    tmp.Generate(res, pars);
                    res.Append(">");
                }
                
            } else {
                Owner.OwnerType.GenerateRef(res, pars);
                res.Append("< >");
            }
            res.Append("(");
            if(args[0].ValTyp != null && args[0].ValTyp.ArrayDim > 0) {
                res.Append("java.util.Arrays.asList(");
                // Nullable is set on the first argument's type only while the last argument is
                // generated, then restored to its saved value.
                bool was = args[0].ValTyp.IsNullable;
                args[0].ValTyp.IsNullable = true;
                args[args.Count - 1].Generate(res, pars);
                args[0].ValTyp.IsNullable = was;
                res.Append(")");
            } else {
                args[args.Count - 1].Generate(res, pars);
            }
            res.Append(")");
        }
    }
}
