/*
 * Translates calls to Assembly.GetTypes(): CheckCall reports an error when the receiver text lacks
 * GetExecutingAssembly, and GenerateCall rolls back the receiver chain already written, then emits
 * the linker's types for the current type as an array literal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelraVex.Hardcode
{
    /// <summary>
    ///   Assembly.GetTypes()
    /// </summary>
    class AssemblyGetTypes : SysHardcodeTarget
    {
        public AssemblyGetTypes(SysMethod own, TargetLang lang)
            : base(own, lang)
        {
        }

        public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
        {
            string who = lval.ToString();

            if (!who.Contains("GetExecutingAssembly"))
            {
                it.AddError("Now support only GetExecutingAssembly in Assembly");
            }
        }

        public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
        {
            //Rollback lvals...
            IExpression del = lval;
            // Rolls back the receiver and each sibling lvalue so their text does not sit in front
            // of the array literal.
            while (del != null)
            {
                del.Rollback(res);
                del = del.SiblingLVal;
            }

            List<IType> types = Global.Linker.GetAssemblyTypes(pars.CurType);
            // A null or empty list emits a marker text instead of an array.
            if (types == null || types.Count == 0)
            {
                res.Append("ERROR Assembly.GetTypes() ");
                return;
            }

            // Only Java gets an array; other languages get nothing after the rollback.
            if (pars.Lang == TargetLang.Java)
            {
                res.Append("new Class[] { ");

                // Types A and B give new Class[] { A.class, B.class }.
                for (int num = 0; num < types.Count; num++)
                {
                    if (num > 0)
                    {
                        res.Append(", ");
                    }

                    types[num].GenerateRef(res, pars);
                    res.Append(".class");
                }

                res.Append(" }");
            }
        }
    }
}
