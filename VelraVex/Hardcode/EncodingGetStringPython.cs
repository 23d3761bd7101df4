/*
 * Translates a .NET encoding call on bytes into Python. CheckCall screens the encoding receiver
 * for Python targets. GenerateCall writes the bytes argument, an optional slice and a decode call
 * that ignores errors, and wraps GetChars results in list().
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex.Hardcode
{
    class EncodingGetStringPython : SysHardcodeTarget
    {
        public EncodingGetStringPython(SysMethod own) : base(own, TargetLang.Python)
        {
            HtmlComment = "modeled by 'decode', support only utf-8";
        }

        public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
        {
            base.CheckCall(it, lval, args);

            if (it.Lang == TargetLang.Python)
            {
                // Without an encoding receiver nothing can be translated, so this is an error.
                if (lval == null)
                {
                    it.AddError("Encoding not supported");
                    return;
                }

                // Any receiver whose uppercased text contains UTF8 passes silently, while any
                // other receiver still generates code but gets a warning.
                String enc = lval.ToString().ToUpper();
                if (enc.Contains("UTF8"))
                    return;

                it.AddWarning("Support only UTF-8 encoding");
            }
        }

        public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
        {
            if (lval == null || args.Count < 1)
            {
                res.Append(" ERROR ... "); return;
            }

            lval.Rollback(res);
            if (Owner.Name == "GetChars")
                res.Append("list(");

            args[0].Generate(res, pars);
            // With arguments (buf, 2, 5) this emits buf[2:2+5], and with only (buf, 2) it emits
            // buf[2:], the rest of the buffer.
            if (args.Count > 1)
            {
                res.Append("["); args[1].Generate(res, pars);
                res.Append(":");
                if (args.Count > 2)
                {
                    args[1].Generate(res, pars); res.Append("+");
                    args[2].Generate(res, pars);
                }
                res.Append("]");
            }

            res.Append(".decode(");
            lval.Generate(res, pars);
            res.Append(", 'ignore')");
            if (Owner.Name == "GetChars")
                res.Append(")");
        }

    }
}
