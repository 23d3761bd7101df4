/*
 * Represents a throw statement with an optional thrown expression in RetVal. For exception
 * analysis it records the thrown value's type, and the other traversals are passed on to RetVal.
 * Generate writes throw syntax for C-like targets, raise for Python, and panic! for Rust.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelraVex
{
	public class OperatorThrow : Operator {

        /// <summary>
        /// When null, the statement is a bare throw.
        /// </summary>
        public Expression RetVal;

        public OperatorThrow(StructNode own)
            : base(own)
        {
        }

        public override string ToString()
        {
            if (this.RetVal == null) {
                return "throw";
            }
            else {
                return string.Format("throw {0}", this.RetVal);
            }
        }

        public override void GetExceptions(List<IType> res, List<IMemberMethod> mem)
        {
            // Adds the thrown value's real type once, and only when it is known; the method list
            // is not changed.
            if ((this.RetVal != null) && (this.RetVal.ValTyp != null) && (this.RetVal.ValTyp.Real != null) && !res.Contains(this.RetVal.ValTyp.Real)) {
                res.Add(this.RetVal.ValTyp.Real);
            }
        }

        public override void GetScriptImportTypes(List<UType> res, IStructNode it)
        {
            if (this.RetVal != null) {
                this.RetVal.GetScriptImportTypes(res, it);
            }
        }

        public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
        {
            if (this.RetVal != null) {
                this.RetVal.GetTypesAndMembers(res);
            }
        }

        public override void GetAllExpressions(List<Expression> res)
        {
            if (this.RetVal != null) {
                this.RetVal.GetAllExpressions(res);
            }
        }

        public override void Generate(StringBuilder res, GenParams pars)
        {
            // Starts a new line and writes attached comments before the statement itself.
            pars.OutNewline(res);
            this.OutComments(res, pars);
            // These four targets share the same throw syntax, ending with a semicolon.
            if (pars.Lang == TargetLang.CSharp || pars.Lang == TargetLang.Java || pars.Lang == TargetLang.JS || pars.Lang == TargetLang.PHP) {
                res.Append("throw");
                if (this.RetVal != null) {
                    res.Append(' ');
                    this.RetVal.Generate(res, pars);
                }
                res.Append(';');
            }
            else if (pars.Lang == TargetLang.Python) {
                res.Append("raise");
                if (this.RetVal != null) {
                    res.Append(' ');
                    this.RetVal.Generate(res, pars);
                }
                else {
                    // A bare throw becomes a raise of a generic Exception, with no semicolon.
                    res.Append(" Exception()");
                }
            }
            else if (pars.Lang == TargetLang.Rust) {
                res.Append("panic!(");
                ExpressionNew newObj = this.RetVal as ExpressionNew;
                if (this.RetVal == null) {
                    // A bare throw panics with an empty message.
                    res.Append("\"\"");
                }
                else if (newObj != null && newObj.ParamsCount == 1 && newObj[0].Value is ExpressionConstant) {
                    // The single constant argument is generated as C#, and the language is then
                    // restored to Rust, so the constant itself becomes the panic message.
                    pars.Lang = TargetLang.CSharp;
                    newObj[0].Value.Generate(res, pars);
                    pars.Lang = TargetLang.Rust;
                }
                else {
                    // Any other thrown value is converted to a string for panic!.
                    this.RetVal.Generate(res, pars);
                    res.Append(".to_string()");
                }
                res.Append(");");
            }
            else {
                res.AppendFormat("[throw] not supported in {0}", pars.Lang);
            }
        }

	}
}
