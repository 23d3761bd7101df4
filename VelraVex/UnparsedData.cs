using System;
using System.Collections.Generic;

namespace VelraVex
{
    /// <summary>
    /// Tokens of a body or initializer kept by the first parsing step. Parsing reads Tokens without
    /// removing them, so the same data can be parsed again, as lambda clones do.
    /// </summary>
    public class UnparsedData : IUnparsedData
    {
        public List<CSharpToken> Tokens = new List<CSharpToken>();

        /// <summary>
        /// Parses the statements into res. Tokens starting with "=" ">" are an expression body: a
        /// return of the expression when the method returns a value, else one statement.
        /// </summary>
        public void ParseBlock(Block res)
        {
            // From here on the block counts as parsed (UserMethod.CalcModify, ExpressionLambda.Correct).
            res.UnparsedData = null;
            int i = 0;
            if (Tokens.Count > 2 && Tokens[0].IsToken('=') && Tokens[1].IsToken('>'))
            {
                i = 2;
                if (_returnsValue(res) && Tokens[i].Val != "throw")
                {
                    OperatorReturn ret = new OperatorReturn(res);
                    ret.Loc = new MFilePos(Tokens[i]);
                    ret.RetVal = ParseExpressionHelper.Parse(Tokens, ref i, ret, null);
                    if (ret.RetVal == null || i + 1 >= Tokens.Count || !Tokens[i + 1].IsToken(';'))
                        res.AddError("Bad expression body", Tokens[2]);
                    else
                        res.Add(ret);
                    res.PostParse();
                    return;
                }
            }
            for (; i < Tokens.Count; i++)
            {
                if (Tokens[i].IsToken(';'))
                    continue;
                int start = i, errors = res.ErrorsCount;
                List<Operator> ops = ParseOperatorHelper.Parse(Tokens, ref i, res);
                if (ops == null)
                {
                    if (res.ErrorsCount == errors)
                        res.AddError("Unknown operator", Tokens[start]);
                    break;
                }
                foreach (Operator op in ops)
                    res.Add(op);
            }
            res.PostParse();
        }

        /// <summary>
        /// False for constructors, void methods and set accessors (which carry the property type).
        /// </summary>
        static bool _returnsValue(Block res)
        {
            UserMethod um = res.Parent as UserMethod;
            if (um == null || um.ValTyp == null || um.ValTyp.BaseName == "void")
                return false;
            return um.GetSetParent == null || (object)um.GetSetParent.SetMethod != um;
        }

        public Expression ParseExpression(StructNode own)
        {
            int i = 0;
            return ParseExpressionHelper.Parse(Tokens, ref i, own, null);
        }

        /// <summary>
        /// As ParseExpression, but a leading '{' is an array initializer of valTyp, as in
        /// "int[] a = { 1, 2 };".
        /// </summary>
        public Expression ParseExpressionDefault(StructNode own, ValType valTyp)
        {
            if (Tokens.Count == 0 || !Tokens[0].IsToken('{'))
                return ParseExpression(own);
            ExpressionNew eNew = new ExpressionNew();
            eNew.IsArray = true;
            eNew.ValTyp = new ValType(valTyp);
            int i = 0;
            if (!ParseExpressionHelper.ParseNewInit(eNew, Tokens, ref i, own))
                return null;
            return eNew;
        }

        /// <summary>
        /// The key of a Resources getter, "Key" in ResourceManager.GetString("Key", ...) (or
        /// GetObject), or null.
        /// </summary>
        public String FindResourceName()
        {
            for (int i = 0; i + 2 < Tokens.Count; i++)
            {
                string name = Tokens[i].Val.Substring(Tokens[i].Val.LastIndexOf('.') + 1);
                if (Tokens[i].Typ == CSharpTokenTyp.Name && (name == "GetString" || name == "GetObject")
                    && Tokens[i + 1].IsToken('(') && Tokens[i + 2].Typ == CSharpTokenTyp.String)
                    return Tokens[i + 2].Val;
            }
            return null;
        }

        public bool IsEmpty
        {
            get { return Tokens.Count == 0; }
        }
    }
}
