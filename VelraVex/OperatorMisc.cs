/*
 * Represents a statement that is either a bare keyword or a keyword wrapping a block, and renders
 * it as text for several target languages. The Body setter re-parents the block so that tree walks
 * reach it. GetChildren, GetAllOperators, GetExceptions and GetAllExpressions forward only to the
 * body. HasBreak and HasContinue combine the mnemonic with the body's answer. Generate writes a
 * newline and comments, then branches on the target language: C#, Java, JS, Rust and PHP share one
 * path, Python has its own, and any other language gets a placeholder message.
 */
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
    /// <summary>
    /// A keyword-only statement such as break or continue, or a checked/unchecked block when Body
    /// is set.
    /// </summary>
    public class OperatorMisc : Operator
    {
        /// <summary>
        /// Compared exactly against "break", "continue", "checked" and "unchecked", returned by
        /// ToString, and written verbatim when there is no body.
        /// </summary>
        public string Mnem;
        private Block m_Body;

        public OperatorMisc(StructNode own)
            : base(own)
        {
        }

        public Block Body
        {
            get
            {
                return m_Body;
            }
            set
            {
                // Assigns and tests in one step; a null value clears the body without resetting
                // the Parent of any previously held block.
                if ((m_Body = value) != null)
                    m_Body.Parent = this;
            }
        }


        public override string ToString()
        {
            return Mnem;
        }

        public override List<StructNode> GetChildren()
        {
            var res = new List<StructNode>();
            if (Body != null)
                res.Add(Body);
            return res;
        }

        public override bool HasContinue
        {
            get
            {
                // A bare continue or break is recognised only by the exact lower-case mnemonic.
                if (Mnem == "continue")
                    return true;
                if (Body != null && Body.HasContinue)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Mirrors HasContinue: for example, a checked block whose body contains a break reports
        /// true through the body.
        /// </summary>
        public override bool HasBreak
        {
            get
            {
                if (Mnem == "break")
                    return true;
                if (Body != null && Body.HasBreak)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// The base call runs before the body walk, so whatever it adds comes before the body's
        /// operators in ops.
        /// </summary>
        public override void GetAllOperators(List<Operator> ops)
        {
            base.GetAllOperators(ops);
            if (Body != null)
                Body.GetAllOperators(ops);
        }

        /// <summary>
        /// The mnemonic itself adds no exceptions; only the body's exceptions and methods are
        /// collected.
        /// </summary>
        public override void GetExceptions(List<IType> res, List<IMemberMethod> mem)
        {
            if (Body != null)
                Body.GetExceptions(res, mem);
        }
        public override void GetAllExpressions(List<Expression> res)
        {
            if (Body != null)
                Body.GetAllExpressions(res);
        }

        public override void Generate(StringBuilder res, GenParams pars)
        {
            pars.OutNewline(res);
            OutComments(res, pars);

            if (pars.Lang == TargetLang.CSharp || pars.Lang == TargetLang.Java || pars.Lang == TargetLang.JS || pars.Lang == TargetLang.Rust || pars.Lang == TargetLang.PHP)
            {
                #region Generate C#/Java
                // With no body the mnemonic is emitted as a plain statement, for example "break;".
                if (Body == null)
                    res.AppendFormat("{0};", Mnem);
                else
                {
                    // Only checked and unchecked blocks are emitted; a body with any other
                    // mnemonic produces no output at all.
                    if (Mnem == "unchecked")
                    {
                        // Only C# has these keywords; for the other languages a marker comment
                        // replaces the keyword and the body is written as an ordinary block.
                        if (pars.Lang == TargetLang.CSharp)
                            res.Append("unchecked ");
                        else
                            res.Append("/* unchecked C# block !!! */ ");
                        Body.Generate(res, pars);
                    }
                    // A separate if rather than else-if, but Mnem cannot equal both strings, so at
                    // most one of the two branches runs.
                    if (Mnem == "checked")
                    {
                        if (pars.Lang == TargetLang.CSharp)
                            res.Append("checked ");
                        else
                            res.Append("/* checked C# block !!! */ ");
                        Body.Generate(res, pars);
                    }
                }
                #endregion
            }
            else if (pars.Lang == TargetLang.Python)
            {
                #region Generate Python
                // Python needs no semicolon, so a bare keyword such as continue is written as-is.
                if (Body == null)
                    res.AppendFormat("{0}", Mnem);
                else
                {
                    if (Mnem == "unchecked")
                    {
                        // Python has no checked block, so the body is framed by comment lines; the
                        // newlines keep each marker on its own line.
                        res.Append("#begin unchecked C# block !!! ");
                        pars.OutNewline(res);
                        // Lowered so that the body, which adds its own level, lines up with the
                        // surrounding Python statements; it is restored afterwards.
                        pars.Level--;
                        Body.Generate(res, pars);
                        pars.Level++;
                        pars.OutNewline(res);
                        res.Append("#res unchecked C# block !!! ");
                    }
                    if (Mnem == "checked")
                    {
                        res.Append("#begin checked C# block !!! ");
                        pars.OutNewline(res);
                        pars.Level--;
                        Body.Generate(res, pars);
                        pars.Level++;
                        pars.OutNewline(res);
                        res.Append("#res checked C# block !!! ");
                    }
                }
                #endregion
            }
            else
                res.AppendFormat("[misc] not supported in {0}", pars.Lang);
        }
    }
}
