/*
 * Represents a return statement with an optional value in RetVal. The analysis overrides forward
 * to RetVal when it is set, and otherwise add nothing or answer false. Generate only picks a
 * language-specific writer. Java, C#, PHP and JS share one writer, and Python and Rust each have
 * their own. Any other language gets a placeholder text in the output instead of an exception.
 */
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{

    public partial class OperatorReturn : Operator
    {
        public Expression RetVal;
        public bool isYield;
        public bool NoConvert;
        public OperatorReturn( StructNode own ) : base(own)
        {
        }
        /// <summary>
        /// Without a value this prints a bare "return". With one, "return " is followed by RetVal's
        /// own text.
        /// </summary>
        public override string ToString()
        {
            if( RetVal == null ) {
                return "return";
            }
            return string.Format("return {0}", RetVal);
        }
        public override void GetExceptions(List<IType> res, List<IMemberMethod> mem)
        {
            if (RetVal != null)
                RetVal.GetExceptions(res, mem);
        }
        public override void GetScriptImportTypes( List<UType> res, IStructNode it )
        {
            if (RetVal != null)
                RetVal.GetScriptImportTypes(res, it);
        }

        public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
        {
            if (RetVal != null)
                RetVal.GetTypesAndMembers(res);
        }
        public override void GetAllExpressions(List<Expression> res)
        {
            if (RetVal != null)
                RetVal.GetAllExpressions(res);
        }
        public override bool CanChangeSizeOf(Expression e)
        {
            if( RetVal != null && RetVal.CanChangeSizeOf(e) ) {
                return true;
            }
            return false;
        }
        public override bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
        {
            if (RetVal != null && RetVal.CanChangeValueOf(e, stack))
            {
                return true;
            }
            return false;
        }

        public override void Generate(StringBuilder res, GenParams pars)
        {
            // These four languages share one writer because their return syntax is handled alike
            // by _generateJava.
            if (pars.Lang == TargetLang.Java || pars.Lang == TargetLang.CSharp || pars.Lang == TargetLang.PHP || pars.Lang == TargetLang.JS)
            {
                _generateJava(res, pars);
            }
            else if (pars.Lang == TargetLang.Python)
            {
                _generatePython(res, pars);
            }
            else if (pars.Lang == TargetLang.Rust)
            {
                _generateRust(res, pars);
            }
            else {
                res.AppendFormat("[return] not supported in {0}", pars.Lang);
            }
        }
    }
}
