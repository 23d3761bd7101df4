using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
    public partial class OperatorReturn
    {
        /// <summary>
        /// Shared by Java, C#, PHP and JS. A yield is "yield return" in C# and "yield" in PHP and
        /// JS; the parser rejects yield for Java.
        /// </summary>
        private void _generateJava(StringBuilder res, GenParams pars)
        {
            pars.OutNewline(res);
            OutComments(res, pars);
            if (isYield)
                res.Append(pars.Lang == TargetLang.CSharp ? "yield return" : "yield");
            else
                res.Append("return");
            if (RetVal != null)
            {
                res.Append(' ');
                _outRetVal(res, pars, _ownerMethod());
            }
            res.Append(';');
        }

        /// <summary>
        /// Assignments and increments inside the value are written as statements before it, as
        /// for the other Python statements. Post ++/-- come after the value, which a return first
        /// keeps in "ret_val".
        /// </summary>
        private void _generatePython(StringBuilder res, GenParams pars)
        {
            pars.OutNewline(res);
            OutComments(res, pars);
            if (RetVal == null)
            {
                res.Append("return");
                return;
            }
            List<ExpressionOper> listlval = new List<ExpressionOper>();
            RetVal.GetLvalExpressions(listlval, this);
            if (listlval.Count > 0)
                _outLvalsOpersBefore(listlval, res, pars);
            var after = listlval.FindAll(o => o.ArgsCount > 0 && (o.Typ == NOpers.PlusPlusAfter || o.Typ == NOpers.MinusMinusAfter));
            res.Append(isYield ? "yield " : after.Count > 0 ? "ret_val = " : "return ");
            pars.InReturn = true;
            _outRetVal(res, pars, _ownerMethod());
            pars.OutOnlyLval = pars.InReturn = false;
            foreach (var op in after)
            {
                pars.OutNewline(res);
                op.GeneratePy1(res, pars);
            }
            if (after.Count > 0 && !isYield)
            {
                pars.OutNewline(res);
                res.Append("return ret_val");
            }
        }

        /// <summary>
        /// A method with ref/out parameters returns them after its value as a tuple, e.g.
        /// "return (v, a, b);", matching the tuple return type its header declares.
        /// </summary>
        private void _generateRust(StringBuilder res, GenParams pars)
        {
            pars.OutNewline(res);
            OutComments(res, pars);
            if (isYield)
            {
                res.AppendFormat("[yield] not supported in {0}", pars.Lang);
                return;
            }
            UserMethod meth = _ownerMethod();
            List<string> outs = new List<string>();
            if (meth != null && !meth.IsConstructor)
            {
                foreach (MethodParameter mp in meth.Params)
                {
                    if (mp.Name == "*") break;
                    if (mp.IsRef || mp.IsOut) outs.Add(mp.TargetName);
                }
            }
            List<ExpressionOper> after = new List<ExpressionOper>();
            if (RetVal != null)
            {
                List<ExpressionOper> listlval = new List<ExpressionOper>();
                RetVal.GetLvalExpressions(listlval, this);
                if (listlval.Count > 0)
                    _outLvalsOpersBefore(listlval, res, pars);
                // Post ++/-- come after the value, which is first kept in "ret_val".
                after = listlval.FindAll(o => o.ArgsCount > 0 && (o.Typ == NOpers.PlusPlusAfter || o.Typ == NOpers.MinusMinusAfter));
                if (after.Count > 0)
                {
                    res.Append("let ret_val = ");
                    pars.InReturn = true;
                    _outRetVal(res, pars, meth);
                    pars.OutOnlyLval = pars.InReturn = false;
                    res.Append(';');
                    foreach (var op in after)
                    {
                        pars.OutNewline(res);
                        op.GeneratePy1(res, pars);
                    }
                    pars.OutNewline(res);
                }
            }
            res.Append("return");
            if (RetVal != null || outs.Count > 0)
                res.Append(' ');
            if (outs.Count > 0)
                res.Append('(');
            if (RetVal != null)
            {
                pars.InReturn = true;
                if (after.Count > 0) res.Append("ret_val");
                else _outRetVal(res, pars, meth);
                pars.OutOnlyLval = pars.InReturn = false;
                if (outs.Count > 0)
                    res.Append(", ");
            }
            if (outs.Count > 0)
                res.AppendFormat("{0})", string.Join(", ", outs));
            res.Append(';');
        }

        /// <summary>
        /// The value is converted to the method's return type unless NoConvert is set; a yielded
        /// value and a return inside a lambda body are written as they are.
        /// </summary>
        private void _outRetVal(StringBuilder res, GenParams pars, UserMethod meth)
        {
            if (NoConvert || isYield || meth == null)
                RetVal.Generate(res, pars);
            else
                ExpressionTotype.GenerateWithConversion(RetVal, meth.ValTyp, res, pars);
        }

        /// <summary>
        /// Null when the return is inside a lambda body, whose result type comes from its returns.
        /// </summary>
        private UserMethod _ownerMethod()
        {
            for (IStructNode p = Parent; p != null; p = p.Parent)
            {
                if (p is LambdaStructNode)
                    return null;
                if (p is UserMethod)
                    return p as UserMethod;
            }
            return null;
        }
    }
}
