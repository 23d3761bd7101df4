using System.Collections.Generic;
namespace VelraVex
{
    internal static class ParseBlockHelper
    {
        /// <summary>
        /// First step: keeps a method, accessor or lambda body unparsed for Block.DoSecondStep. At
        /// '{' the tokens inside the braces are kept and i ends on the matching '}'. At the '=' of
        /// "=>" the tokens from '=' up to the ';' are kept and i ends on the ';'. At ';' (no body)
        /// the block is empty. Null after an error.
        /// </summary>
        public static Block Parse1(List<CSharpToken> li, ref int i, StructNode own)
        {
            if (i >= li.Count)
            {
                own.AddError("Unexpected end of code");
                return null;
            }
            Block res = new Block(own, null);
            if (li[i].IsToken(';'))
                return res;
            UnparsedData ud = new UnparsedData();
            int j = i;
            if (li[i].IsToken('{'))
            {
                if (!ParseTokenHelper.GotoCloseToken(li, ref j))
                {
                    own.AddError("No close '}'", li[i]);
                    return null;
                }
                for (int k = i + 1; k < j; k++)
                    ud.Tokens.Add(li[k]);
            }
            else if (li[i].IsToken('=') && i + 1 < li.Count && li[i + 1].IsToken('>'))
            {
                // The "=" ">" pair stays in front, so UnparsedData.ParseBlock knows an expression
                // body.
                int depth = 0;
                for (; j < li.Count; j++)
                {
                    if (li[j].IsToken("([{"))
                        depth++;
                    else if (li[j].IsToken(")]}"))
                        depth--;
                    else if (li[j].IsToken(';') && depth == 0)
                        break;
                    if (depth < 0)
                        break;
                }
                if (j >= li.Count || !li[j].IsToken(';'))
                {
                    own.AddError("No ';' after expression body", li[i]);
                    return null;
                }
                for (int k = i; k <= j; k++)
                    ud.Tokens.Add(li[k]);
            }
            else
            {
                own.AddError("Bad body", li[i]);
                return null;
            }
            res.UnparsedData = ud;
            i = j;
            return res;
        }

        /// <summary>
        /// Parses at once the body of if, else, loops, using, lock, try, catch and finally: a
        /// braced block, leaving i on its '}', or else one statement, leaving i on its last token.
        /// Null after an error.
        /// </summary>
        public static Block Parse2(List<CSharpToken> li, ref int i, StructNode own)
        {
            if (i >= li.Count)
            {
                own.AddError("Unexpected end of code");
                return null;
            }
            Block res = new Block(own, null);
            if (li[i].IsToken('{'))
            {
                int start = i;
                // Each statement ends on its last token, so the step lands on the next one or on
                // the closing '}'.
                for (i++; i < li.Count && !li[i].IsToken('}'); i++)
                {
                    if (!_parseOperator(li, ref i, res))
                        return null;
                }
                if (i >= li.Count)
                {
                    own.AddError("No close '}'", li[start]);
                    return null;
                }
            }
            else if (!_parseOperator(li, ref i, res))
                return null;
            res.PostParse();
            return res;
        }

        /// <summary>
        /// Parses the statements of one switch section, up to the next "case", "default :",
        /// "goto case" (read by the switch itself) or the closing '}', and leaves i on the last
        /// token of the section.
        /// </summary>
        public static Block ParseSwitchCase(List<CSharpToken> li, ref int i, OperatorSwitch own)
        {
            Block res = new Block(own, null);
            for (; i < li.Count; i++)
            {
                if (li[i].IsToken('}') || li[i].Val == "case")
                    break;
                if (i + 1 < li.Count && ((li[i].Val == "default" && li[i + 1].IsToken(':'))
                    || (li[i].Val == "goto" && li[i + 1].Val == "case")))
                    break;
                if (!_parseOperator(li, ref i, res))
                    return null;
            }
            i--;
            res.PostParse();
            return res;
        }

        /// <summary>
        /// Adds the statement at li[i] to res, skipping an empty ';'. i ends on its last token.
        /// </summary>
        static bool _parseOperator(List<CSharpToken> li, ref int i, Block res)
        {
            if (li[i].IsToken(';'))
                return true;
            List<Operator> ops = ParseOperatorHelper.Parse(li, ref i, res);
            if (ops == null)
                return false;
            foreach (Operator op in ops)
                res.Add(op);
            return true;
        }
    }
}
