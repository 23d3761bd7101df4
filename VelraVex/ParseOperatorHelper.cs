/*
 * Turns a flat list of C# tokens into statement nodes for a translator whose target language
 * (Java, Python, PHP, C#, among others) changes what is accepted. The one public entry point,
 * Parse, looks at the token under the cursor and tries statement forms in a fixed order: var
 * declarations, rejected forms, typed declarations, assignment or call expressions, keyword
 * statements, anonymous blocks, then bare calls and bare new. Each branch builds an Operator under
 * the owner node and hands sub-parts to ParseExpressionHelper, ParseBlockHelper and
 * ParseValueTypeHelper, recursing into Parse for nested declarations such as for initialisers,
 * foreach variables and using resources. The cursor moves by ref and is generally left on the last
 * token the statement used; on failure null is returned, usually after an error is added to a
 * node.
 */
using System;
using System.Collections.Generic;

namespace VelraVex
{
    /// <summary>
    /// Holds no state of its own: all context reaches Parse through the token list, the cursor and
    /// the owner node.
    /// </summary>
    internal static class ParseOperatorHelper
    {
        /// <summary>
        /// Copies a token's position into a node and, for Operator nodes only, attaches the token's
        /// comment text; comments are assigned only when the token has some, so a node keeps any
        /// earlier value when the token has none. A null token changes nothing.
        /// </summary>
        static void _setLoc(StructNode n, CSharpToken t)
        {
            if (t == null)
                return;
            if (t.Comments.Count > 0 && n is Operator)
            {
                (n as Operator).Comments = t.StrComments;
            }
            n.Loc = new MFilePos(t);
        }

        /// <summary>
        /// Парсинг списка операторов (до \0)
        /// </summary>
        /// <param name="li">Список для разбора</param>
        /// <param name="i">Номер позиции в списке</param>
        /// <param name="own">Объект-владелец создаваемых операторов</param>
        /// <returns>Список созданных операторов</returns>
        public static List<Operator> Parse(List<CSharpToken> li, ref int i, StructNode own)
        {
            // A cursor already past the end returns null without adding any error.
            if (i >= li.Count)
                return null;

            // pi keeps the statement's first position for error reports after i has moved; ti is a
            // scratch cursor, so most branches move i only once a part has parsed.
            int pi = i, ti;
            List<Operator> li2 = new List<Operator>();

            // var ? =
            if(li[i].Val == "var" || li[i].Val == "dynamic")
            {
                // At least four tokens must follow "var", as in "var x = 1 ;" at i..i+4; a shorter
                // tail falls through to the general paths below.
                if (i + 4 < li.Count)
                {
                    // A keyword is accepted as the variable name as well as a plain name.
                    if(li[i + 1].Typ == CSharpTokenTyp.Name || li[i + 1].Typ == CSharpTokenTyp.Keyword)
                    {
                        // The "in" form comes from a foreach header: the variable is built with no
                        // initializer and no type, and the foreach branch below assigns its type
                        // from the collection.
                        if (li[i +2].IsToken('=') || li[i + 2].Val == "in")
                        {
                            // ti points at "=" or "in"; for the "in" form it stays there, and i is
                            // set to it below, which is the token the foreach branch checks for.
                            ti = i + 2;
                            OperatorVar op = new OperatorVar(own);
                            _setLoc(op, li[i]);
                            op.Name = li[i + 1].Val;
                            if (li[ti].IsToken('='))
                            {
                                ti++;
                                // The initializer is parsed with the new variable as its parent;
                                // ti ends on the initializer's last token.
                                op.Initial = ParseExpressionHelper.Parse(li, ref ti, op, null);
                                if (op.Initial == null)
                                    return null;

                                op.PostParse();
                            }
                            li2.Add(op);
                            // ValTyp is only read after PostParse has run. For an enum-typed
                            // variable the initializer is wrapped in an explicit conversion to a
                            // copy of that type, e.g. "var c = Color.Red;" gets Initial =
                            // ExpressionTotype(Color, Color.Red).
                            if(op.ValTyp != null && op.ValTyp.IsEnum)
                            {
                                op.Initial = new ExpressionTotype(new ValType(op.ValTyp), op.Initial);
                            }
                            i = ti;
                            // A following ';' is consumed so i ends on it; the for branch relies
                            // on this when it checks that its init part ends on ';'.
                            if(i + 1 < li.Count && li[i + 1].IsToken(';'))
                            {
                                i++;
                            }
                            return li2;
                        }
                    }
                }
            }
            // yield поддерживается не во всех языках
            if (li[i].Val == "yield")
            {
                // For Java the statement is rejected below; for every other language "yield" is
                // dropped and the rest is parsed as a statement of its own, so "yield return x;"
                // becomes a return.
                if (own.Lang != TargetLang.Java)
                {
                    i++;
                    li2 = Parse(li, ref i, own);
                    // A lone OperatorReturn is marked; the break of "yield break" is written as
                    // "yield break" in C# and as a plain return elsewhere.
                    if (li2 != null && li2.Count == 1 && li2[0] is OperatorReturn)
                        (li2[0] as OperatorReturn).isYield = true;
                    else if (li2 != null && li2.Count == 1 && li2[0] is OperatorMisc && (li2[0] as OperatorMisc).Mnem == "break")
                        (li2[0] as OperatorMisc).Mnem = own.Lang == TargetLang.CSharp ? "yield break" : "return";
                    return li2;
                }

                // After the error the cursor jumps to the nearby ';' so the next call starts after
                // the statement; the result is used only when the search gives a positive index.
                own.AddError(string.Format("Operator 'yield' not supported in {0}, rewrite C# code to avoid it", own.Lang), li[i]);
                var ni = ParseTokenHelper.FindNearToken(';', li, i);
                if (ni > 0)
                    i = ni;
                // A non-empty list holding an ErrorOperator is returned rather than null, so
                // callers that stop on null carry on with the following statements.
                li2.Add(new ErrorOperator(own) { Text = "Operator 'yield' not supported" });
                return li2;
            }
            // goto не поддерживаются
            if (li[i].Val == "goto")
            {
                // Handled like the Java yield case: error, skip to the nearby ';', placeholder
                // operator.
                own.AddError("Operator 'goto' not supported", li[i]);
                var ni = ParseTokenHelper.FindNearToken(';', li, i);
                if (ni > 0)
                    i = ni;
                li2.Add(new ErrorOperator(own) { Text = "Operator 'goto' not supported" });
                return li2;
            }
            // fixed не поддерживаются
            if (li[i].Val == "fixed")
            {
                // The "fixed" header in parentheses and, when a '{' follows, its whole block are
                // skipped with GotoCloseToken, so the body is never parsed; i ends on the last
                // skipped token.
                own.AddError("Unsafe operator 'fixed' not allowed, rewrite C# code to avoid it", li[i]);
                i++;
                if (i < li.Count && li[i].IsToken('('))
                    ParseTokenHelper.GotoCloseToken(li, ref i);
                if (i + 1 < li.Count && li[i + 1].IsToken('{'))
                {
                    i++;
                    ParseTokenHelper.GotoCloseToken(li, ref i);
                }
                li2.Add(new ErrorOperator(own) { Text = "Operator 'fixed' not supported" });
                return li2;
            }
            // labels
            if (li[i].Typ == CSharpTokenTyp.Name
                && i + 1 < li.Count && li[i + 1].IsToken(':'))
            {
                // A "name :" pair is a label; only the cursor moves onto ':', so the statement
                // after the label is parsed by the next call.
                own.AddError("Labels for goto not supported", li[i]);
                li2.Add(new ErrorOperator(own) { Text = string.Format("Label '{0}' not supported", li[i].Val) });
                i++;
                return li2;
            }
            // Typed declarations: "const" is stepped over, then the type is read starting at ti.
            ti = i;
            // Объявление с инициализацией
            if (li[i].Typ == CSharpTokenTyp.Keyword && li[i].Val == "const")
                ti++;
            // "this" and "base" are kept out of type parsing so "this.x = 1;" or "base.M();" reach
            // the expression path. A declaration needs a name or keyword right after the type, as
            // in "List<int> a"; "a.b = c" fails that test because '=' follows.
            ValType pars = (li[i].Val == "this" || li[i].Val == "base") ? null : ParseValueTypeHelper.Parse(li, ref ti, own, ParseValueTypeHelper.Param.Test);
            if (pars != null && ti + 1 < li.Count && (li[ti + 1].Typ == CSharpTokenTyp.Name || li[ti + 1].Typ == CSharpTokenTyp.Keyword))
            {
                i = ti + 1;
                // All names of one declaration, e.g. "int a = 1, b;", become OperatorVars parented
                // to one VariableContainer, whose owner is own, and each is given the same pars
                // type object.
                VariableContainer container = new VariableContainer(own);
                while (i < li.Count && (li[i].Typ == CSharpTokenTyp.Name || li[i].Typ == CSharpTokenTyp.Keyword))
                {
                    OperatorVar opVar = new OperatorVar(container) { Name = li[i].Val, ValTyp = pars };
                    _setLoc(opVar, li[i]);
                    pars.Link(opVar, false);
                    pars.CheckCorrect(opVar);
                    li2.Add(opVar);
                    // PostParse is called once here, before any initializer, and again after one
                    // has been attached.
                    opVar.PostParse();

                    container.Vars.Add(opVar);

                    i++;
                    if (i >= li.Count)
                        break;
                    // инициализация
                    if (li[i].IsToken('='))
                    {
                        ti = i + 1;
                        // "int[] a = {1, 2};" is read as an array creation: an ExpressionNew
                        // marked as array with a copy of the variable's type, filled by
                        // ParseNewInit.
                        if (li[ti].IsToken('{')) // Возможна инициализация как для нового массива {0,3...}
                        {
                            ExpressionNew eNew = new ExpressionNew();
                            eNew.IsArray = true;
                            eNew.ValTyp = new ValType(opVar.ValTyp);
                            if (!ParseExpressionHelper.ParseNewInit(eNew, li, ref ti, opVar))
                            {
                                return null;
                            }
                            opVar.Initial = eNew;
                        }
                        else
                        {
                            opVar.Initial = ParseExpressionHelper.Parse(li, ref ti, opVar, null);
                        }

                        if(opVar.Initial == null)
                            return null;
                        // For an array variable whose initializer has an equal type that is
                        // nullable, the declared type is made nullable as well.
                        if (opVar.ValTyp.ArrayDim > 0 && ValType.IsEquals(opVar.ValTyp, opVar.Initial.ValTyp, false) && opVar.Initial.ValTyp.IsNullable && !opVar.ValTyp.IsNullable)
                        {
                            opVar.ValTyp.IsNullable = true;
                        }

                        opVar.PostParse();

                        // i moves to the token after the initializer, which the checks below
                        // expect to be ',', ';', ')' or "in".
                        i = ti + 1;
                        if (i >= li.Count)
                            break;
                    }
                    // ',' goes on to the next name of the same declaration.
                    if (li[i].IsToken(','))
                    {
                        i++;
                        continue;
                    }
                    // ';' ends the declaration with i left on it.
                    if (li[i].IsToken(';'))
                    {
                        return li2;
                    }
                    // ')' is left for the caller: i steps back onto the declaration's last token,
                    // which is what the for and using headers expect.
                    if (li[i].IsToken(')'))
                    {
                        i--;
                        return li2;
                    }
                    // Inside a for/foreach owner, "in" ends the declaration with i on "in", where
                    // the foreach branch checks for it.
                    if (li[i].Val == "in" && own is OperatorFor)
                    {
                        return li2;
                    }
                    // Any other token is skipped and the loop again tries to read a name there;
                    // once the token is not a name or keyword the loop ends in the error below.
                    i++;
                    continue;
                }
                // The error points at the current token, or at the statement start when the cursor
                // ran past the end.
                own.AddError("Bad initial operator", li[i < li.Count ? i : pi]);
                return null;
            }

            bool isName = li[i].Typ == CSharpTokenTyp.Name;

            IVariable va;
            // A keyword that the linker resolves as a variable in the owner's scope is treated as
            // a name, so it can start an expression statement.
            if (li[i].Typ == CSharpTokenTyp.Keyword)
            {
                va = Global.Linker.SearchVar(li[i].Val, null, own);
                if (va != null)
                    isName = true;
            }

            // Начинается как выражение ?
            if (isName || li[i].Val == "this" || li[i].Val == "value" || li[i].Val == "base" || li[i].Oper == NOpers.PlusPlusBefore || li[i].Oper == NOpers.MinusMinusBefore || li[i].IsToken('('))
            {
                // The expression is parsed with eo already created, so eo is its parent; if
                // neither test below passes, eo and the parsed expression are dropped and the
                // tokens are tried again by the later branches.
                var eo = new OperatorExpression(own);
                _setLoc(eo, li[i]);
                ti = i;
                var exp = ParseExpressionHelper.Parse(li, ref ti, eo, null);
                // A method call followed by ';', ',' or ')' is taken at once. Only ';' is
                // consumed, so ',' and ')' stay for the for-increment and using loops that check i
                // + 1.
                if (exp != null && exp.IsMethod && ti + 1 < li.Count && li[ti + 1].IsToken(";,)"))
                {
                    eo.Expr = exp;
                    i = ti;
                    if (li[ti + 1].IsToken(';')) i++;
                    li2.Add(eo);
                    return li2;
                }

                // Non-operator expressions get NOpers.Undefined so the following flag tests fail and
                // parsing continues with the other statement kinds.
                var exOp = (exp is ExpressionOper) ? (exp as ExpressionOper).Typ : NOpers.Undefined;
                if (ti + 1 < li.Count && li[ti + 1].IsToken(";,)"))
                {
                    // The first test passes for any operator whose value contains every bit of
                    // NOpers.OperatorEq; prefix and postfix ++ and -- pass by name.
                    if ((exOp & NOpers.OperatorEq) == NOpers.OperatorEq || exOp == NOpers.PlusPlusBefore || exOp == NOpers.MinusMinusBefore || exOp == NOpers.MinusMinusAfter || exOp == NOpers.PlusPlusAfter || exOp == NOpers.OperatorEq)
                    {
                        ExpressionOper exOper = exp as ExpressionOper;
                        if (exOper.OverlayOper != null)
                        {
                            eo.Expr = exOper;
                        }
                        else
                        {
                            eo.Expr = exOper;
                        }

                        // Only the assignment and increment form calls PostParse on eo here; the
                        // call form above adds eo without it.
                        eo.PostParse();
                        li2.Add(eo);
                        i = ti;
                        if (li[ti + 1].IsToken(';')) i++;
                        return li2;
                    }
                }
            }
            // Оператор return 
            if (li[i].Val == "return" && i + 1 < li.Count)
            {
                OperatorReturn oRet = new OperatorReturn(own);
                _setLoc(oRet, li[pi]);
                // A bare "return;" has no value. Otherwise ti ends on the value's last token and
                // the i++ below must land on ';': for "return x ;" i goes return -> x -> ';'.
                if (!li[i + 1].IsToken(';'))
                {
                    i = i + 1;
                    ti = i;
                    oRet.RetVal = ParseExpressionHelper.Parse(li, ref ti, oRet, null);
                    if (oRet.RetVal == null)
                        return null;
                    i = ti;
                }
                i++;
                if (i >= li.Count || !li[i].IsToken(';'))
                {
                    // Any token other than ';' after the value fails the whole statement.
                    own.AddError("Unexpected end of return", li[pi]);
                    return null;
                }
                li2.Add(oRet);
                return li2;
            }
            // Оператор throw 
            if (li[i].Val == "throw" && i + 1 < li.Count)
            {
                OperatorThrow oRet = new OperatorThrow(own);
                _setLoc(oRet, li[pi]);
                // Same shape as return: an optional value, then a ';' that i must land on.
                if (!li[i + 1].IsToken(';'))
                {
                    i = i + 1;
                    oRet.RetVal = ParseExpressionHelper.Parse(li, ref i, oRet, null);
                    if (oRet.RetVal == null)
                        return null;
                }
                i = i + 1;
                if (i >= li.Count || !li[i].IsToken(';'))
                {
                    own.AddError("Unexpected end of throw", li[pi]);
                    return null;
                }

                // A bare "throw;" rethrows the catch variable: the catch block is parsed with its
                // exception OperatorVar as parent, so walking Parent links from own reaches the
                // nearest node that is both an OperatorVar and an IVariable.
                if (oRet.RetVal == null)
                {
                    // Найти ближайший catch
                    IStructNode np = own;
                    while (np != null)
                    {
                        if (np is OperatorVar && np is IVariable)
                        {
                            oRet.RetVal = new ExpressionVar { Real = np as IVariable };
                            break;
                        }
                        np = np.Parent;
                    }
                }

                // With no variable found the error is added to the throw node, which is still
                // returned.
                if (oRet.RetVal == null)
                {
                    oRet.AddError("No throws variable found (must by in catch() { ... })");
                }
                li2.Add(oRet);
                return li2;
            }
            // if (...) {...} else {...}
            if (li[i].Val == "if" && i + 4 < li.Count && li[i + 1].IsToken('('))
            {
                // At least four tokens must follow "if", e.g. "if ( a ) ;".
                OperatorIfThenElse oif = new OperatorIfThenElse(own);
                int tempPos;
                _setLoc(oif, li[i]);
                ti = i + 2;
                // The start of the condition is kept so that the Python check can report
                // at the condition's position.
                tempPos = ti;
                oif.Condition = ParseExpressionHelper.Parse(li, ref ti, oif, null);
                if (oif.Condition == null)
                    return null;
                i = ti;
                // The condition must be followed by ')'; i += 2 then moves past it to the first
                // token of the then part.
                if (i + 1 >= li.Count || !li[i + 1].IsToken(')'))
                {
                    own.AddError("Unexpected end of condition", li[pi]);
                    return null;
                }
                i += 2;
                ti = i;
                oif.Then = ParseBlockHelper.Parse2(li, ref ti, oif);
                i = ti;
                if (oif.Then == null)
                    return null;
                oif.Then.Name = "Then";
                // i is on the then part's last token, so "else" is expected at i + 1 and its part
                // starts at i + 2.
                if (i + 1 < li.Count && (li[i + 1].Val == "else"))
                {
                    i += 2;
                    oif.Else = ParseBlockHelper.Parse2(li, ref i, oif);
                    if (oif.Else == null)
                        return null;
                    oif.Else.Name = "Else";
                }
                li2.Add(oif);
                // For Python the condition is checked by CheckLvalNullCorrect, which is given the
                // condition's first token.
                if (own.Lang == TargetLang.Python)
                    oif.CheckLvalNullCorrect(li[tempPos]);
                return li2;
            }
            // try {...} catch (...) {...}
            if (li[i].Val == "try" && i + 4 < li.Count && li[i + 1].IsToken('{'))
            {
                OperatorTryCatch tryCatch = new OperatorTryCatch(own);
                _setLoc(tryCatch, li[i]);
                // i moves onto '{' before the try block is parsed; afterwards i++ moves past its
                // last token to a possible catch or finally.
                i++;
                ti = i;
                tryCatch.Body = ParseBlockHelper.Parse2(li, ref ti, tryCatch); // Try block
                if (tryCatch.Body == null)
                    return null;
                i = ti;
                tryCatch.Body.Name = "Body";
                i++;
                // Any number of catch clauses may follow; "finally" ends the loop right after its
                // block, leaving i on that block's last token.
                while (i < li.Count)
                {
                    // finally:
                    if (li[i].Val == "finally")
                    {
                        i++;
                        tryCatch.Finally = ParseBlockHelper.Parse2(li, ref i, tryCatch);
                        if (tryCatch.Finally == null)
                            return null;
                        tryCatch.Finally.Name = "Finally";
                        break;
                    }

                    pi = i;
                    if (li[i].Val == "catch")
                    {
                        OperatorVar exc = new OperatorVar(tryCatch);
                        // "catch (Type name)" and "catch (Type)" are read here; a bare "catch
                        // {...}" goes to the else branch.
                        if (i + 2 < li.Count && li[i + 1].IsToken('('))
                        {
                            i += 2;
                            exc.ValTyp = ParseValueTypeHelper.Parse(li, ref i, tryCatch, ParseValueTypeHelper.Param.Second);
                            if (exc.ValTyp == null)
                            {
                                own.AddError("Bad catch param", li[pi]);
                                return null;
                            }
                            // Any token after the type other than ')' is taken as the variable
                            // name.
                            if (i + 1 < li.Count && !li[i + 1].IsToken(')'))
                            {
                                exc.Name = li[i + 1].Val;
                                i++;
                            }
                            // A ')' must close the clause and at least one token must follow it; i
                            // += 2 then moves onto the block start.
                            if (i + 2 >= li.Count || !li[i + 1].IsToken(')'))
                            {
                                own.AddError("Bad catch", li[pi]);
                                return null;
                            }
                            i += 2;
                        }
                        else
                        {
                            // A bare catch gets the type Exception, and i++ moves onto its '{'.
                            exc.ValTyp = new ValType("Exception");
                            i++;
                        }
                        if (exc != null)
                        {
                            // A catch without a name gets "ex" followed by the value of
                            // own.GetRandVal().
                            if (exc.Name == null)
                                exc.Name = string.Format("ex{0}", own.GetRandVal());
                        }
                        else
                        {
                            own.AddError("Bad exception", li[pi]);
                            return null;
                        }
                        // The catch block is parented to the exception variable, which lets the
                        // throw branch above find it by walking Parent links.
                        var catchBlock = ParseBlockHelper.Parse2(li, ref i, exc != null ? exc as StructNode : tryCatch);
                        if (catchBlock == null)
                            return null;
                        catchBlock.Name = "catch";

                        tryCatch.AddCatch(exc, catchBlock);
                    }
                    else
                    {
                        // On any other token i steps back, so the statement ends on the last token
                        // of the last catch block.
                        i--;
                        break;
                    }
                    // Moves from the last token of a catch block to the token after it.
                    i++;
                }
                tryCatch.PostParse();
                li2.Add(tryCatch);
                return li2;
            }
            // for (...;...;...) {...}
            if (li[i].Val == "for" && i + 1 < li.Count && li[i + 1].IsToken('('))
            {
                OperatorFor oFor = new OperatorFor(own);
                _setLoc(oFor, li[i]);
                i += 2;
                ti = i;
                // "for (;" has no init part; otherwise the init is parsed by a recursive call
                // owned by oFor, which leaves ti on the ';' that ends it.
                if (!li[i].IsToken(';')) // for (;...)
                {
                    oFor.Inits = Parse(li, ref ti, oFor);
                    if (oFor.Inits == null)
                        return null;
                }
                i = ti;
                // The init part must end on ';' with at least two more tokens after it.
                if (i + 2 >= li.Count || !li[i].IsToken(';'))
                {
                    own.AddError("Bad FOR init expression", li[pi]);
                    return null;
                }
                i++;
                // "for (...;;" has no condition; otherwise the condition must be followed by ';'.
                if (!li[i].IsToken(';')) // for (...;;)
                {
                    oFor.Cond = ParseExpressionHelper.Parse(li, ref i, oFor, null);
                    if (oFor.Cond == null)
                        return null;
                    i = i + 1;
                    if (i + 2 >= li.Count || !li[i].IsToken(';'))
                    {
                        own.AddError("Bad FOR condition expression", li[pi]);
                        return null;
                    }
                }

                // Инкременты ... = ..., ...;...)
                i = i + 1;
                // Increment parts are parsed one by one by recursive calls; those calls leave ','
                // and ')' unconsumed, so li[i + 1] says whether another part follows or the header
                // ends.
                while (i < li.Count)
                {
                    if (li[i].IsToken(')'))
                        break;
                    ti = i;
                    var li3 = Parse(li, ref ti, oFor);
                    if (li3 == null)
                        return null;
                    i = ti;
                    oFor.Incrs.AddRange(li3);
                    if (li[i + 1].IsToken(','))
                    {
                        i += 2;
                        continue;
                    }
                    if (li[i + 1].IsToken(')'))
                    {
                        i++;
                        break;
                    }
                    // Any other token after an increment ends the loop, and the check below
                    // reports the error.
                    break;
                }

                if (i >= li.Count || !li[i].IsToken(')'))
                {
                    own.AddError("Bad FOR operator", li[pi]);
                    return null;
                }

                // i moves past ')' to the body.
                i++;
                oFor.Body = ParseBlockHelper.Parse2(li, ref i, oFor); // For block
                if (oFor.Body == null)
                    return null;
                oFor.Body.Name = "For body";
                li2.Add(oFor);
                oFor.PostParse();
                return li2;
            }
            // foreach (...) {...}
            if (li[i].Val == "foreach" && i + 1 < li.Count && li[i + 1].IsToken('('))
            {
                // foreach reuses OperatorFor, holding the loop variable in Inits and the
                // collection in ForEach.
                OperatorFor oIf = new OperatorFor(own);
                _setLoc(oIf, li[i]);
                i += 2;

                // The loop variable comes from a recursive call: "var x in" through the var
                // branch, untyped, or "int x in" through the typed declaration branch, which stops
                // on "in" because the owner is an OperatorFor.
                oIf.Inits = Parse(li, ref i, oIf);
                if (oIf.Inits == null)
                    return null;
                if (oIf.Inits.Count != 1 || !(oIf.Inits[0] is OperatorVar))
                {
                    own.AddError("Bad FOREACH var", li[pi]);
                    return null;
                }
                // After the variable, i must rest on "in".
                if (i + 2 >= li.Count || li[i].Val != "in")
                {
                    own.AddError("Bad FOREACH var ... in ...", li[pi]);
                    return null;
                }
                i = i + 1;

                ti = i;
                oIf.ForEach = ParseExpressionHelper.Parse(li, ref i, oIf, null);
                if (oIf.ForEach == null)
                    return null;

                // The collection expression must be followed by ')'.
                i = i + 1;
                if (i >= li.Count || !li[i].IsToken(')'))
                {
                    own.AddError("Bad FOR operator", li[pi]);
                    return null;
                }

                OperatorVar opv = oIf.Inits[0] as OperatorVar;
                // An untyped variable takes the element type of the collection. If none can be
                // found, or it resolves to neither a class nor a generic parameter, an error is
                // added, and a missing type falls back to object.
                if (opv.ValTyp == null)
                {
                    var vt = oIf.ForEach.ValTyp;
                    if (vt != null)
                    {
                        opv.ValTyp = vt.GetArrayItemType();
                        if (opv.ValTyp == null || opv.ValTyp.Real == null && opv.ValTyp.RealGenParam == null)
                        {
                            own.AddError(string.Format("Can't define type of var {0}", opv.Name), li[pi]);
                        }
                        if (opv.ValTyp == null)
                        {
                            opv.ValTyp = new ValType("object");
                        }
                        else if (opv.ValTyp.ArrayDim == 0)
                        {
                            // Numeric and char element types of an array are copied with the
                            // nullable flag cleared, so the loop variable is a plain value; other
                            // collections keep it (List<int?> gives int?).
                            if (vt.ArrayDim > 0 && (opv.ValTyp.IsNumeric || opv.ValTyp.IsRealNumeric || opv.ValTyp.IsChar))
                            {
                                // e.g. foreach (var n in int[]) copies the int element type with
                                // IsNullable cleared, without changing the element type object
                                // itself.
                                opv.ValTyp = new ValType(opv.ValTyp);
                                opv.ValTyp.IsNullable = false;
                            }
                        }
                    }
                    else
                    {
                        oIf.AddError(string.Format("Can't define type of var {0}", opv.Name), li[pi]);
                    }
                }
                else
                {
                    // With a declared type, the collection's element type is only checked against
                    // it.
                    ValType arrItem = oIf.ForEach.ValTyp;
                    if (arrItem != null)
                    {
                        arrItem = arrItem.GetArrayItemType();
                        // An XmlNode has no element type of its own, so the collection is
                        // rewritten as node.ChildNodes and the element type is taken from that.
                        if (arrItem == null && oIf.ForEach.ValTyp.IsSystemName("XmlNode"))
                        {
                            // nodes.ChildNodes
                            oIf.ForEach = new ExpressionPoint
                            {
                                Left = oIf.ForEach,
                                Right = new ExpressionVar { Name = "ChildNodes" }
                            }.Correct(oIf, false);
                            arrItem = oIf.ForEach.ValTyp.GetArrayItemType();
                        }
                    }
                    if (arrItem == null)
                    {
                        oIf.AddWarning("foreach(...) value type of array not defined", li[pi]);
                    }
                    // An item a Rust collection holds boxed is still of its declared class.
                    else if (!ValType.IsEquals(arrItem, opv.ValTyp, arrItem.RustTyp == RustRefType.Box) && !ValType.CanImplicitConvert(arrItem, opv.ValTyp, true))
                    {
                        oIf.AddError(string.Format("Can't convert from {0} to {1} in foreach(...)", arrItem, opv.ValTyp));
                    }
                }

                // i moves past ')' to the body.
                i++;
                oIf.Body = ParseBlockHelper.Parse2(li, ref i, oIf); // For block
                if (oIf.Body == null)
                    return null;
                oIf.Body.Name = "For body";
                oIf.PostParse();
                li2.Add(oIf);
                return li2;
            }
            // do {..} while (..);
            if (li[i].Val == "do" && i + 2 < li.Count)
            {
                OperatorWhile oWhile = new OperatorWhile(own)
                {
                    DoWhile = true
                };
                _setLoc(oWhile, li[i]);

                // i moves onto the body; after it, "while (" must follow at i + 1 and i + 2, and i
                // += 3 moves onto the condition.
                i++;
                oWhile.Body = ParseBlockHelper.Parse2(li, ref i, oWhile); // For block
                if (oWhile.Body == null)
                    return null;
                oWhile.Body.Name = "Body";
                if (i + 2 >= li.Count || li[i + 1].Val != "while" || !li[i + 2].IsToken('('))
                {
                    oWhile.AddError("Bad while condition", li[pi]);
                    return null;
                }
                i += 3;
                oWhile.Cond = ParseExpressionHelper.Parse(li, ref i, oWhile, null);
                if (oWhile.Cond == null)
                    return null;

                // The condition must be followed by ')'.
                if (i + 1 > li.Count || !li[i + 1].IsToken(')'))
                {
                    oWhile.AddError("Bad while condition", li[pi]);
                    return null;
                }

                // For Python an assignment inside the do-while condition is reported as an error.
                if (own.Lang == TargetLang.Python)
                {
                    List<ExpressionOper> lvalExpressions = new List<ExpressionOper>();
                    oWhile.Cond.GetLvalExpressions(lvalExpressions, oWhile);
                    if (lvalExpressions.Count > 0)
                        oWhile.AddError("In while condition equation not allowed, rewrite code!", li[pi]);
                }

                // i ends on ')'; the ';' that follows in C# is left to the caller.
                i++;
                li2.Add(oWhile);
                return li2;
            }
            // while (...) {...}
            if (li[i].Val == "while" && i + 2 < li.Count && li[i + 1].IsToken('('))
            {
                OperatorWhile oWhile = new OperatorWhile(own);
                _setLoc(oWhile, li[i]);
                // i moves past "while (" onto the condition; after it, i += 2 skips ')' to reach
                // the body.
                i += 2;
                ti = i;
                oWhile.Cond = ParseExpressionHelper.Parse(li, ref ti, oWhile, null);
                if (oWhile.Cond == null)
                    return null;
                i = ti;
                if (i + 1 > li.Count || !li[i + 1].IsToken(')'))
                {
                    oWhile.AddError("Bad while condition", li[pi]);
                    return null;
                }
                i += 2;
                oWhile.Body = ParseBlockHelper.Parse2(li, ref i, oWhile); // While block
                if (oWhile.Body == null)
                    return null;
                oWhile.Body.Name = "Body";
                li2.Add(oWhile);
                oWhile.PostParse();
                return li2;
            }
            // switch (...) {...}
            if (li[i].Val == "switch" && i + 2 < li.Count && li[i + 1].IsToken('('))
            {
                OperatorSwitch swt = new OperatorSwitch(own);
                _setLoc(swt, li[i]);
                // The switch value must be followed by ") {"; i += 3 then moves onto the first
                // token inside the braces.
                i += 2;
                swt.Expr = ParseExpressionHelper.Parse(li, ref i, swt, null);
                if (swt.Expr == null)
                    return null;
                if (i + 2 > li.Count || !li[i + 1].IsToken(')') || !li[i + 2].IsToken('{'))
                {
                    swt.AddError("Bad switch value", li[pi]);
                    return null;
                }
                i += 3;
                while (i < li.Count)
                {
                    // A '}' ends the switch with i on it; PostParse runs before the node is
                    // returned.
                    if (li[i].IsToken('}'))
                    {
                        swt.PostParse();
                        li2.Add(swt);
                        return li2;
                    }

                    bool gotoCase = false;
                    // "goto case X;" is accepted inside a switch; any other goto fails the whole
                    // switch.
                    if (li[i].Val == "goto")
                    {
                        if (i + 1 < li.Count && li[i + 1].Val == "case")
                        {
                            gotoCase = true;
                            i++;
                        }
                        else
                        {
                            own.AddError("Operator 'goto' not supported", li[i]);
                            return null;
                        }
                    }
                    if (li[i].Val == "case")
                    {
                        
                        i++;
                        ti = i;
                        Expression e0 = ParseExpressionHelper.Parse(li, ref ti, swt, null);
                        i = ti;
                        var oper = e0 as ExpressionOper;
                        // A single-argument Bracket wrapper is removed so that the checks below see
                        // the variable or member access inside it.
                        if (oper != null && oper.Typ == NOpers.Bracket && oper.ArgsCount == 1)
                            e0 = oper[0];
                        var varE = e0 as ExpressionVar;
                        bool corr = false;
                        IMemberField field = null;
                        // A label is accepted when it is a constant, an enum item (qualified or
                        // bare), a static, readonly, numeric or char field, or a cast with a
                        // numeric result. A label failing all of these adds an error but parsing
                        // continues.
                        if (e0 is ExpressionConstant)
                            corr = true;
                        if (e0 is ExpressionPoint && (e0 as ExpressionPoint).Right is ExpressionVar)
                        {
                            var varR = (e0 as ExpressionPoint).Right as ExpressionVar;
                            if (varR.Real is IMemberField && (varR.Real as IMemberField).IsEnumItem)
                            {
                                corr = true;
                            }
                            else field = varR.Real as IMemberField;
                        }
                        if (e0 is ExpressionVar)
                        {
                            var varR = e0 as ExpressionVar;
                            if (varR.Real is IMemberField && (varR.Real as IMemberField).IsEnumItem)
                            {
                                corr = true;
                            }
                        }
                        if (varE != null && varE.Real is IMemberField)
                        {
                            field = varE.Real as IMemberField;
                        }
                        if (field != null)
                        {
                            if (field.IsStatic)
                                corr = true;
                            else if (field != null && field.IsReadOnly)
                                corr = true;
                            else if (field.ValTyp.IsNumeric || field.ValTyp.IsChar)
                                corr = true;
                        }
                        if (e0 is ExpressionTotype && e0.ValTyp.IsNumeric)
                        {
                            corr = true;
                            var eCast = (e0 as ExpressionTotype).Arg;
                            if (eCast is ExpressionPoint && (eCast as ExpressionPoint).Right is ExpressionVar)
                            {
                                var f = ((eCast as ExpressionPoint).Right as ExpressionVar).Real as IMemberField;
                                if (f != null && f.IsEnumItem)
                                {
                                    // For a cast of an enum item, e.g. "case (int)Color.Red:",
                                    // when the switch value is numeric and the item has a default
                                    // value, the cast's argument is replaced by a clone of that
                                    // value.
                                    if (swt.Expr.ValTyp != null && swt.Expr.ValTyp.IsNumeric && f.DefaultVal != null)
                                        (e0 as ExpressionTotype).Arg = (f.DefaultVal.CloneValue()) as Expression;
                                }
                            }
                        }
                        if (!corr)
                        {
                            swt.AddError("Bad case lexem", li[i]);
                        }

                        // A goto case must end with ';'. It is stored as CaseGoto of the most
                        // recently added case, the one whose body holds it, and i moves onto ';'.
                        if (gotoCase)
                        {
                            if (i + 1 >= li.Count || !li[i + 1].IsToken(';'))
                            {
                                swt.AddError("Bad goto case value", li[i]);
                                return null;
                            }
                            if (swt.Cases.Count > 0)
                                swt.Cases[swt.Cases.Count - 1].CaseGoto = e0;
                            i++;
                        }
                        else
                        {
                            // A normal label needs ':' after it; i += 2 moves onto the first
                            // statement of the case body.
                            if (i + 1 >= li.Count || !li[i + 1].IsToken(':'))
                            {
                                swt.AddError("Bad case condition", li[i]);
                                return null;
                            }
                            i += 2;
                            if (li[i].IsToken('}'))
                            {
                                swt.Add(e0, null);
                                break;
                            }
                            var b0 = ParseBlockHelper.ParseSwitchCase(li, ref i, swt);
                            swt.Add(e0, b0);
                        }
                    }
                    else if (li[i].Val == "default" && i + 1 < li.Count && li[i + 1].IsToken(':'))
                    {
                        i += 2;
                        var b0 = ParseBlockHelper.ParseSwitchCase(li, ref i, swt);
                        if (b0 == null)
                            return null;
                        b0.Name = "Default";
                        swt.Add(null, b0);
                    }
                    else
                        break;
                    // Moves from the last token of the case body or of the goto case to the next
                    // label or to '}'.
                    i++;
                }
                swt.AddError("Unknown switch construction", li[i < li.Count ? i : pi]);
                return null;
            }
            // using (...) {...}
            if (li[i].Val == "using" && i + 2 < li.Count && li[i + 1].IsToken('('))
            {
                OperatorUsing oUsing = new OperatorUsing(own);
                _setLoc(oUsing, li[i]);
                i += 2;
                // пробуем распознать выражение (new X(), new X(), ...)
                // или var X = ...
                while (true)
                {
                    // Each resource is first parsed on a trial basis under a detached StructNode
                    // that shares only the language, so the real parse under own happens only once
                    // the shape is known.
                    int ti2 = i;
                    var sn = new StructNode(null);
                    sn.Lang = own.Lang;
                    var vars2 = Parse(li, ref ti2, sn);
                    // Accepted shapes are a declaration or an expression statement followed by ')'
                    // or ','; the tokens are then parsed again with own as owner.
                    if (vars2 != null && vars2.Count > 0 && (vars2[0] is OperatorVar || vars2[0] is OperatorExpression) && (li[ti2 + 1].IsToken(')') || li[ti2 + 1].IsToken(',')))
                    {
                        ti2 = i;
                        vars2 = Parse(li, ref ti2, own);
                        i = ti2;
                        foreach (var v in vars2)
                        {
                            OperatorUsing.UsingItem item = new OperatorUsing.UsingItem();
                            var vo = v as OperatorVar;
                            if (vo != null)
                            {
                                // A declared resource is copied into a new OperatorVar parented to
                                // oUsing, keeping the location, name and type, and its initializer
                                // becomes the item's Init.
                                item.Var0 = new OperatorVar(oUsing) { Loc = vo.Loc, Name = vo.Name, ValTyp = vo.ValTyp };
                                item.Var0.Parent = oUsing;
                                item.Init = vo.Initial;
                            }
                            else
                            {
                                var exO = (v as OperatorExpression).Expr as ExpressionOper;
                                // An expression resource must be a two-argument assignment: its
                                // target becomes Var1 and its value Init. For every language
                                // except PHP an error is added even when the shape is right.
                                if (exO == null || exO.Typ != NOpers.OperatorEq || exO.ArgsCount != 2)
                                {
                                    own.AddError("Bad using expression", li[pi]);
                                    return null;
                                }
                                else
                                {
                                    item.Var1 = exO[0];
                                    item.Init = exO[1];
                                }
                                if (own.Lang != TargetLang.PHP)
                                    (oUsing as StructNode).AddError("Can't use extern variable in using(...) - use try\\finally instead");
                            }
                            oUsing.AddItem(item);
                        }
                        // A ',' at i + 1 starts another resource after it.
                        if (i + 1 < li.Count && li[i + 1].IsToken(','))
                        {
                            i += 2;
                            continue;
                        }
                        else break;
                    }
                    else
                    {
                        // When the trial parse gave nothing, the header may be a single plain
                        // expression, e.g. "using (stream) {...}", stored as Var1 without Init;
                        // this path parses the body and returns here.
                        if (vars2 == null)
                        {
                            ti2 = i;
                            var ex2 = ParseExpressionHelper.Parse(li, ref ti2, oUsing, null);
                            if (ex2 != null && ti2 + 1 < li.Count && li[ti2 + 1].IsToken(')'))
                            {
                                OperatorUsing.UsingItem item = new OperatorUsing.UsingItem();
                                item.Var1 = ex2;
                                i = ti2 + 2;
                                if ((oUsing.Body = ParseBlockHelper.Parse2(li, ref i, oUsing)) == null)
                                    return null;
                                oUsing.Body.Name = "UsingBody";
                                oUsing.AddItem(item);
                                li2.Add(oUsing);
                                return li2;
                            }
                        }
                        own.AddError("Bad using", li[pi]);
                        return null;
                    }
                }
                // The resource list must be followed by ')'; i += 2 moves past it onto the body.
                if (i + 1 < li.Count && li[i + 1].IsToken(')'))
                    i += 2;
                else
                {
                    own.AddError("Bad using expression", li[i]);
                    return null;
                }
                if ((oUsing.Body = ParseBlockHelper.Parse2(li, ref i, oUsing)) == null)
                    return null;
                oUsing.Body.Name = "UsingBody";
                li2.Add(oUsing);
                return li2;
            }
            // lock (...) {...}
            if (li[i].Val == "lock" && i + 2 < li.Count && li[i + 1].IsToken('('))
            {
                OperatorLock oLock = new OperatorLock(own);
                _setLoc(oLock, li[i]);
                i += 2;
                // The lock target is parsed with oLock as parent and must be followed by ')'.
                Expression exLock = ParseExpressionHelper.Parse(li, ref i, oLock, null);
                if (exLock == null)
                    return null;
                // A method call is never accepted as the lock object.
                if (exLock.IsMethod || i + 1 >= li.Count || !li[i + 1].IsToken(')'))
                {
                    own.AddError("Bad lock variable", li[pi]);
                    return null;
                }
                oLock.Var = exLock;
                // In Python the lock target must be a field typed object; the field is marked so it
                // can serve as a lock object.
                if(own.Lang == TargetLang.Python)
                {
                    bool isObj = false;
                    // value type = object
                    // Add var to isLock
                    if (exLock is ExpressionPoint && (exLock as ExpressionPoint).Right is ExpressionVar)
                        exLock = (exLock as ExpressionPoint).Right;
                    if(exLock is ExpressionVar)
                    {
                        var f = (exLock as ExpressionVar).Real;
                        var fld = f as IMemberField;
                        // Only a field declared as object is accepted, and it is then flagged with
                        // IsLockObj; anything else adds an error but the lock is still built.
                        if (fld != null && fld.ValTyp != null && fld.ValTyp.IsSystemName("object"))
                        {
                            isObj = true;
                            fld.IsLockObj = true;
                        }
                    }
                    if (!isObj)
                        own.AddError("Lock object must be class field with value type 'object'!", li[i]);
                }

                // i moves past ')' onto the body.
                i += 2;

                oLock.Body = ParseBlockHelper.Parse2(li, ref i, oLock); // lock block
                if (oLock.Body == null)
                    return null;
                oLock.Body.Name = "LockBody";
                li2.Add(oLock);
                return li2;
            }
            // break / continue
            if (li[i].Val == "break" || li[i].Val == "continue")
            {
                OperatorMisc opMisc = new OperatorMisc(own);
                _setLoc(opMisc, li[i]);
                opMisc.Mnem = li[i].Val;
                // break and continue must be followed directly by ';', which becomes the final
                // cursor position. The yield branch above rewrites this node's Mnem for "yield
                // break".
                if (i + 1 >= li.Count || !li[i + 1].IsToken(';'))
                {
                    own.AddError("No end ; ", li[i]);
                    return null;
                }
                i++;
                li2.Add(opMisc);
                return li2;
            }
            // unchecked {...}, checked {...}
            if ((li[i].Val == "unchecked" || li[i].Val == "checked") && i + 1 < li.Count && li[i + 1].IsToken('{'))
            {
                // Both forms become an OperatorMisc with a body; only "checked" adds a warning.
                OperatorMisc opMisc = new OperatorMisc(own);
                _setLoc(opMisc, li[i]);
                opMisc.Mnem = li[i].Val;
                if (li[i].Val == "checked")
                    own.AddWarning("Don't use checked block", li[i]);
                i++;
                opMisc.Body = ParseBlockHelper.Parse2(li, ref i, opMisc); // unchecked or checked block
                if (opMisc.Body == null)
                    return null;
                opMisc.Body.Name = opMisc.Mnem == "unchecked" ? "UncheckedBody" : "CheckedBody";
                li2.Add(opMisc);
                return li2;
            }
            if (li[i].IsToken('{'))
            {
                // A bare '{' starts an anonymous block; unlike the keyword branches, the cursor is
                // still on '{' when the block is parsed.
                var op = new OperatorBlock(own);
                _setLoc(op, li[i]);
                // э.. анонимный блок
                op.Body = ParseBlockHelper.Parse2(li, ref i, op);
                if (op.Body == null)
                {
                    own.AddError("Bad anonimouse block");
                    return null;
                }
                li2.Add(op);
                return li2;
            }
            // Выражение (возможно, что не интер)

            ti = i;
            // Reached only when no branch above returned. A method call or an await expression
            // followed by ';' becomes an expression statement, with i on ';'.
            Expression expr = ParseExpressionHelper.Parse(li, ref ti, own, null);
            if (expr != null && ti + 1 < li.Count && li[ti + 1].IsToken(';'))
            {
                if (expr.IsMethod || expr is AwaitExpression)
                {
                    var eo = new OperatorExpression(own);
                    _setLoc(eo, li[i]);
                    eo.Expr = expr;
                    li2.Add(eo);
                    i = ti + 1;
                    return li2;
                }
            }

            // new Delegate() {}
            if (li[i].Val == "new")
            {
                ti = i;
                // A "new X(...);" with no target is kept as an OperatorVar named "_emptyNullVar"
                // holding the new expression, and a warning is added; a following ';' is consumed.
                var exNew = ParseExpressionHelper.Parse(li, ref ti, own, null);
                if (exNew is ExpressionNew)
                {
                    OperatorVar opVar0 = new OperatorVar(own);
                    _setLoc(opVar0, li[i]);
                    opVar0.Initial = exNew;
                    opVar0.Name = "_emptyNullVar";
                    i = ti;
                    if (i + 1 < li.Count && li[i + 1].IsToken(';'))
                        i++;
                    li2.Add(opVar0);
                    own.AddWarning("Operator 'new' hasn't lvalue");
                    return li2;
                }
            }
            // Anything not matched by the branches above fails with this error at the current
            // token.
            own.AddError("Unknown operator", li[i]);
            return null;
        }
    }
}
