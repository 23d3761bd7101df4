/*
 * Turns a project file's text into a token list, and provides bracket and dotted-name helpers over
 * such lists plus conditional-compilation handling. GetTokens scans with CSharpToken.TryParse and
 * folds ignored tokens into the Comments of the token after them. It then joins dotted names and
 * `x::Name` forms into single Name tokens, and SplitPoint can break a dotted Name apart again.
 * GotoCloseToken finds matching brackets, and the preprocessor's condition evaluator also uses it.
 * PreprocessorHelper.Correct drops directive tokens and the tokens of inactive #if branches, using
 * symbols from enclosing Solution nodes plus each #define and #undef met in order.
 */
using System.Collections.Generic;
namespace VelraVex
{
    internal static class ParseTokenHelper
    {
        /// <summary>
        /// Returns an empty list when GetText gives null. The three passes after scanning run in a
        /// fixed order: comments first, dotted names next, `::` forms last. So the tokens global,
        /// ':', ':', System, '.', Text end as one token System.Text with IsGlobal set.
        /// </summary>
        public static List<CSharpToken> GetTokens(ProjectFile file)
        {
            string code = file.GetText();
            List<CSharpToken> li
                = new List<CSharpToken>();
            if (code == null) return li;
            int i = 0;
            CSharpToken res;
            for (; i < code.Length; )
            {
                res = CSharpToken.TryParse(code, i);
                if (res == null) break;
                res.File = file;
                li.Add(res);
                // Raising EndChar to at least BeginChar keeps i = EndChar + 1 moving forward even
                // for a token reported with no width.
                if (res.EndChar < res.BeginChar)
                    res.EndChar = res.BeginChar;
                // An Error token stays in the list but ends the scan, so no tokens after it
                // are produced.
                if (res.Typ == CSharpTokenTyp.Error) break;
                i = res.EndChar + 1;
            }

            // Walking backward, last is the nearest non-ignored token after position i. Each
            // ignored token is inserted at the front of that token's Comments, which keeps the
            // source order. Ignored tokens after the final real token have no owner and stay in
            // the list.
            CSharpToken last = null;
            for (i = li.Count - 1; i >= 0; i--)
            {
                if (li[i].IsIgnored)
                {
                    if (last != null) 
                    {
                        last.Comments.Insert(0, li[i]);
                        li.RemoveAt(i);
                    }
                }
                else
                    last = li[i];
            }
            // Name '.' Name collapses into one Name token that spans all three. i-- makes the
            // merged token be tested again, so A . B . C becomes A.B and then A.B.C.
            for (i = 0; i < li.Count; i++)
            {
                if (li[i].Typ != CSharpTokenTyp.Name)
                    continue;
                if (i + 2 >= li.Count) break;
                if (li[i + 1].IsToken('.') &&
                    li[i + 2].Typ == CSharpTokenTyp.Name)
                {
                    li[i].Val = string.Format("{0}.{1}", li[i].Val, li[i + 2].Val);
                    li[i].EndChar = li[i + 2].EndChar;
                    li.RemoveAt(i + 1);
                    li.RemoveAt(i + 1);
                    i--;
                }
            }
            // A name or keyword followed by ':', ':' and a name is folded into that last name, and
            // its BeginChar moves back to the prefix. global only sets IsGlobal; any other prefix
            // stays in the text as alias::Name. The loop bound guarantees three tokens after i.
            for (i = 0; i < li.Count - 3; i++)
            {
                if (li[i].Typ != CSharpTokenTyp.Name &&
                    li[i].Typ != CSharpTokenTyp.Keyword)
                    continue;
                if (li[i + 1].IsToken(':') &&
                    li[i + 2].IsToken(':') &&
                    li[i + 3].Typ == CSharpTokenTyp.Name)
                { 
                    if (li[i].Val == "global")
                        li[i + 3].IsGlobal = true;
                    else // For class member delimiter ":"
                        li[i + 3].Val = string.Format("{0}::{1}", li[i].Val, li[i + 3].Val);
                    li[i + 3].BeginChar = li[i].BeginChar;
                    li.RemoveRange(i, 3);
                }
            }
            return li;
        }
        /// <summary>
        /// Linear search for the first token matching ch at or after i, with no regard for nesting.
        /// Returns -1 when none is found, including when i is already past the end.
        /// </summary>
        public static int FindNearToken(char ch, List<CSharpToken> li, int i)
        {
            for (; i < li.Count; i++)
            {
                if (li[i].IsToken(ch))
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Splits a dotted Name token at i back into Name, '.' and Name tokens in place. Only dots
        /// at or after index pointFrom split: A.B.C with pointFrom 2 gives A.B, '.', C, and with 0
        /// gives A, '.', B, '.', C. Nothing changes when the first dot is at index 0 or absent, or
        /// when fewer than two parts result.
        /// </summary>
        public static void SplitPoint(List<CSharpToken> li, int i, int pointFrom)
        {
            if (i >= li.Count) return;
            if (li[i].Val.IndexOf('.') <= 0) return;
            List<string> sli = new List<string>();
            int j = 0;
            int start = 0;
            string val = li[i].Val;
            for (j = pointFrom < 0 ? 0 : pointFrom; j < val.Length; j++)
            {
                if (val[j] != '.') continue;
                sli.Add(val.Substring(start, j - start));
                start = j + 1;
            }
            if (start < val.Length)
                sli.Add(val.Substring(start));
            if (sli.Count < 2) return;
            // The first piece is a new token that keeps the original's comments and start
            // position. Positions of the rest are counted from BeginChar as if the name had no
            // spaces, one character per dot.
            CSharpToken first = new CSharpToken()
                {
                    File = li[i].File,
                    Comments = li[i].Comments,
                    BeginChar = li[i].BeginChar,
                    EndChar = li[i].EndChar,
                    Typ = CSharpTokenTyp.Name,
                    Val = sli[0]
                };
            li[i] = first;
            int beginChar = li[i].BeginChar + sli[0].Length;
            li[i].EndChar = beginChar - 1;
            List<CSharpToken> ins = new List<CSharpToken>();
            for (j = 1; j < sli.Count; j++)
            {
                CSharpToken delim = new CSharpToken()
                    {
                        File = li[i].File,
                        BeginChar = beginChar,
                        EndChar = beginChar,
                        Typ = CSharpTokenTyp.Delim,
                        Val = "."
                    };
                beginChar++;
                CSharpToken name = new CSharpToken()
                    {
                        File = li[i].File,
                        BeginChar = beginChar,
                        Typ = CSharpTokenTyp.Name,
                        Val = sli[j]
                    };
                beginChar += sli[j].Length;
                name.EndChar = beginChar - 1;
                ins.Add(delim);
                ins.Add(name);
            }
            li.InsertRange(i + 1, ins);
        }
        /// <summary>
        /// On a match, i moves to the closer and the result is true. Otherwise i is unchanged and
        /// the result is false, also when the token at i is not '{', '(', '[' or '&lt;'. ct counts
        /// openers nested inside the one at i, and the closer that takes it below zero is the
        /// match, so in ( a ( b ) ) the outer ')' is chosen.
        /// </summary>
        public static bool GotoCloseToken(List<CSharpToken> li, ref int i)
        {
            // Go to close token '}' or ']' or ')' from open token '{' '[' '('
            if (i >= li.Count) return false;
            int ct = 0;
            if (li[i].IsToken('{'))
            {
                for (int j = i + 1; j < li.Count; j++)
                {
                    if (li[j].IsToken('{'))
                        ct++;
                    else if (li[j].IsToken('}'))
                    {
                        if (--ct < 0)
                        {
                            i = j;
                            return true;
                        }
                    }
                }
                return false;
            }
            else if (li[i].IsToken('('))
            {
                for (int j = i + 1; j < li.Count; j++)
                {
                    if (li[j].IsToken('('))
                        ct++;
                    else if (li[j].IsToken(')'))
                    {
                        if (--ct < 0)
                        {
                            i = j;
                            return true;
                        }
                    }
                }
                return false;
            }
            else if (li[i].IsToken('['))
            {
                for (int j = i + 1; j < li.Count; j++)
                {
                    if (li[j].IsToken('['))
                        ct++;
                    else if (li[j].IsToken(']'))
                    {
                        if (--ct < 0)
                        {
                            i = j;
                            return true;
                        }
                    }
                }
            }
            else if (li[i].IsToken('<'))
            {
                for (int j = i + 1; j < li.Count; j++)
                {
                    // Shift operators can arrive as single tokens, so << counts as two openers, >>
                    // as two closers and >>> as three. In List<List<int>>, the >> takes ct from 1
                    // to -1 and matches the first '<'.
                    if (li[j].IsToken('<'))
                    {
                        ct++;
                        if (li[j].Val == "<<")
                            ct++;
                    }
                    else if (li[j].IsToken('>'))
                    {
                        ct--;
                        if (li[j].Val == ">>")
                            ct--;
                        else if (li[j].Val == ">>>")
                            ct -= 2;
                        if (ct < 0)
                        {
                            i = j;
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
    // For pre-processor DEFINE, UNDEF
    class PreprocessorHelper
    {
        /// <summary>
        /// Returns false after reporting an error when an #if or #elif condition cannot be
        /// evaluated; the list may already be partly edited then. Initial symbols come from the
        /// Conditions of each Solution found among own and its ancestors.
        /// </summary>
        public static bool Correct(List<CSharpToken> li, StructNode own)
        {
            List<string> syms = new List<string>();
            for (IStructNode sn = own; sn != null; sn = sn.Parent)
            {
                Solution sol;
                if (sn is Solution)
                {
                    sol = (sn as Solution);
                    syms.AddRange(sol.Conditions);
                }
            }
            // skiplevel counts #if blocks opened inside a skipped region, whose own #elif, #else
            // and #endif are discarded without evaluation. skip marks the current tokens as part
            // of an inactive branch. lastIf records that a branch of the innermost block has
            // already been taken.
            int skiplevel = 0;
            bool skip = false, lastIf = false;
            Stack<bool> outerIf = new Stack<bool>();
            for (int i = 0; i < li.Count; i++)
            {
                CSharpToken t = li[i];
                if (t.Typ != CSharpTokenTyp.Preprocessor)
                {
                    if (skip)
                    {
                        li.RemoveAt(i);
                        i--;
                    }
                    continue;
                }
                // #define and #undef take effect only outside skipped branches, and in order, so a
                // later #if sees them. Substring(7) and Substring(6) drop the directive word and
                // the character after it.
                if (t.Val.StartsWith("define") && !skip)
                {
                    string sym = t.Val.Substring(7).Trim();
                    if (!syms.Contains(sym))
                        syms.Add(sym);
                    li.RemoveAt(i);
                    i--;
                    continue;
                }
                if (t.Val.StartsWith("undef") && !skip)
                {
                    string sym = t.Val.Substring(6).Trim();
                    if (syms.Contains(sym))
                        syms.Remove(sym);
                    li.RemoveAt(i);
                    i--;
                    continue;
                }
                // Inside a skipped branch, a nested #if only raises skiplevel and its #endif
                // lowers it. With skiplevel at zero, #elif, #else and #endif fall through to the
                // handlers below, because they belong to the block whose branch is being skipped.
                if (skip || skiplevel > 0)
                {
                    if (t.Val.StartsWith("if "))
                    {
                        skiplevel++;
                        li.RemoveAt(i);
                        i--;
                        continue;
                    }
                    if (t.Val == "endif" && skiplevel > 0)
                    {
                        skiplevel--;
                        li.RemoveAt(i);
                        i--;
                        continue;
                    }
                    if (skiplevel > 0)
                    {
                        if (t.Val.StartsWith("elif ") || t.Val.StartsWith("else"))
                        {
                            li.RemoveAt(i);
                            i--;
                            continue;
                        }
                    }
                }
                // skip and lastIf describe the innermost #if block. An #if saves the enclosing
                // lastIf, and its #endif clears skip and restores that lastIf.
                if (t.Val.StartsWith("if "))
                {
                    // Substring(3) drops "if ". An #if that reaches this point always starts with
                    // skip false and skiplevel zero, which is why its #endif can simply clear
                    // skip.
                    int res = _calcCondition(t.Val.Substring(3), syms);
                    if (res < 0)
                    {
                        own.AddError("Bad preprocessor command: " + t.Val);
                        return false;
                    }
                    outerIf.Push(lastIf);
                    lastIf = false;
                    if (res == 0)
                        skip = true;
                    else
                        lastIf = true;
                    li.RemoveAt(i);
                    i--;
                    continue;
                }
                if (t.Val.StartsWith("elif "))
                {
                    int res = _calcCondition(t.Val.Substring(5), syms);
                    if (res < 0)
                    {
                        own.AddError("Bad preprocessor command: " + t.Val);
                        return false;
                    }
                    // An #elif is taken only if its condition holds and no earlier branch of the
                    // block was taken. For #if A, #elif B, #else with only B defined, the #if
                    // skips, the #elif runs and the #else skips.
                    if (res == 0 || lastIf)
                        skip = true;
                    else
                    {
                        skip = false;
                        lastIf = true;
                    }
                    li.RemoveAt(i);
                    i--;
                    continue;
                }
                if (t.Val.StartsWith("else"))
                {
                    if (lastIf)
                        skip = true;
                    else
                        skip = false;
                    li.RemoveAt(i);
                    i--;
                    continue;
                }
                if (t.Val.StartsWith("endif"))
                {
                    skip = false;
                    lastIf = outerIf.Count > 0 ? outerIf.Pop() : false;
                    li.RemoveAt(i);
                    i--;
                    continue;
                }
                // Any other preprocessor token is dropped without effect.
                li.RemoveAt(i);
                i--;
            }
            return true;
        }
        // 0 false
        // 1 true
        // -1 error
        private static int _calcCondition(string cond, List<string> symbols)
        {
            List<CSharpToken> li = new List<CSharpToken>();
            for (int i = 0; i < cond.Length; )
            {
                CSharpToken res = CSharpToken.TryParse(cond, i);
                if (res == null) break;
                li.Add(res);
                if (res.EndChar < res.BeginChar)
                    res.EndChar = res.BeginChar;
                if (res.Typ == CSharpTokenTyp.Error)
                    return -1;
                i = res.EndChar + 1;
            }
            if (li.Count == 0) 
                return -1;
            if (!_calc(li, symbols))
                return -1;
            if (li.Count == 1)
            {
                if (li[0].Val == "true")
                    return 1;
                if (li[0].Val == "false")
                    return 0;
            }
            return -1;
        }
        private static bool _isBoolean(CSharpToken t)
        {
            if (t.Val == "true" || t.Val == "false")
                return true;
            return false;
        }
        /// <summary>
        /// Reduces li in place to one "true" or "false" Keyword token. Each parenthesized group is
        /// worked out first by recursion and replaced with its result. Names are checked against
        /// symbols without regard to case.
        /// </summary>
        private static bool _calc(List<CSharpToken> li, List<string> symbols)
        {
            for (int i = 0; i < li.Count; i++)
            {
                // A '(' is matched with GotoCloseToken and the inner tokens are reduced by
                // recursion. The span from '(' to ')' is then replaced by the single result token,
                // and i-- rechecks that position. An empty pair () fails because the recursion
                // sees no tokens.
                if (li[i].IsToken('(')) 
                {
                    int j = i;
                    if (!ParseTokenHelper.GotoCloseToken(li, ref j))
                        return false;
                    List<CSharpToken> tmp = new List<CSharpToken>();
                    for (int z = i + 1; z < j; z++)
                        tmp.Add(li[z]);
                    if (!_calc(tmp, symbols))
                        return false;
                    li.RemoveRange(i + 1, j - i);
                    li[i] = tmp[0];
                    i--;
                }
            }
            if (li.Count < 1)
                return false;
            bool res = false, before = false;
            bool first = true;
            bool cond = false;
            // && binds tighter than ||, as in C#: res holds the current && group and before the
            // groups already joined by ||. For example, "true || false && false" gives true. A
            // '!' negates only the operand right after it.
            for (int i = 0; i < li.Count; i++)
            {
                if (li[i].IsToken('!')) 
                {
                    cond = true;
                    continue;
                }
                if (li[i].Oper == NOpers.And)
                {
                    cond = false;
                    continue;
                }
                if (li[i].Oper == NOpers.Or)
                {
                    before |= res;
                    first = true;
                    cond = false;
                    continue;
                }
                CSharpToken t = li[i];
                bool get = false;
                if (_isBoolean(t))
                {
                    get = (t.Val == "true");
                }
                else if (t.Typ == CSharpTokenTyp.Name)
                {
                    get = symbols.Exists(s => s.ToUpper() == t.Val.ToUpper());
                }
                else
                {
                    // Any other operand token, such as a number or ==, fails the evaluation.
                    return false;
                }
                if (cond)
                    get = !get;
                cond = false;
                if (first)
                {
                    res = get;
                    first = false;
                    continue;
                }
                res &= get;
            }
            // first is still true when no operand followed the last || or there were no operands
            // at all, as in "A ||", so the condition fails. With symbols {DEBUG}, "DEBUG &&
            // !TRACE" sets res true, then ! turns the missing TRACE into true, leaving true.
            if (first)
                return false;
            li.Clear();
            // Replacing the list contents is how the recursion hands a group's value back to the
            // caller.
            li.Add(new CSharpToken()
            {
                Val = (res || before ? "true" : "false"),
                Typ = CSharpTokenTyp.Keyword
            });
            return true;
        }
    }
}
