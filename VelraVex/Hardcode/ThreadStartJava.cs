/*
 * Generates the Java form of starting a thread with a parameter. CheckCall records an error on the
 * node unless the call's left value resolves to a variable with a set Real. GenerateCall calls
 * Rollback on that value and then emits the field reference followed by start(value,
 * firstArgument). If Real.Tag is not a field, it emits an error marker followed by the argument
 * instead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace VelraVex.Hardcode
{
    /// <summary>
    /// хэнди-код.
    /// </summary>
    class ThreadStartJava : SysHardcodeTarget
    {
        public ThreadStartJava(SysMethod own)
            : base(own, TargetLang.Java)
        {
            this.HtmlComment = "generate special code for model start thread with parameter";
        }

        public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
        {
            Expression lve = lval as Expression;
            // A type-conversion wrapper is unwrapped, so the variable inside it is checked.
            if (lve is ExpressionTotype)
                lve = (lve as ExpressionTotype).Arg;
            ExpressionVar ev = lve as ExpressionVar;
            if (ev != null && ev.Real != null)
                return;
            it.AddError("Can't detect parameter of Thread.Start");
        }

        public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval,
            List<IExpression> args, List<GenericArgument> gens )
        {
            lval.Rollback(res);

            Expression lve = lval as Expression;
            if (lve is ExpressionTotype)
                lve = (lve as ExpressionTotype).Arg;
            ExpressionVar ev = lve as ExpressionVar;
            // This is stricter than CheckCall because Real.Tag must also be a field.
            if (ev != null && ev.Real != null && ev.Real.Tag is IMemberField)
            {
                IVariable ivar = ev.Real.Tag as IMemberField;
                ivar.GenerateRef(res, pars, lval);
                // The result has the shape ref.start(lval, arg0). args is assumed to hold at least
                // one argument.
                res.Append(".start(");
                lval.Generate(res, pars);
                res.Append(", ");
                args[0].Generate(res, pars);
                res.Append(")");
            }
            else
            {
                res.AppendFormat("ERROR!!! установка: ");
                args[0].Generate(res, pars);
            }
        }
    }
}
