/*
 * Tests the C# tokenizer by reading a whole string into tokens and checking each token's type,
 * decoded value, source text, modifier and operator kind. The cases cover keywords, numbers,
 * chars, strings, comments, preprocessor lines, operators and unreadable input.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace VelraVex.Tests
{
    /// <summary>The C# tokenizer, read the way its callers read it: each token from TryParse at EndChar + 1.</summary>
    public class LexerTests
    {
        static List<CSharpToken> Tokens(string code)
        {
            var res = new List<CSharpToken>();
            // Each token is read starting right after the previous one's EndChar, and the loop
            // ends when TryParse returns null at the end of the text.
            for (var t = CSharpToken.TryParse(code, 0); t != null; t = CSharpToken.TryParse(code, t.EndChar + 1))
            {
                res.Add(t);
                // The list stops at the first Error token, so that token is always the last one
                // returned.
                if (t.Typ == CSharpTokenTyp.Error)
                    break;
            }
            return res;
        }

        static CSharpToken One(string code)
        {
            return Assert.Single(Tokens(code));
        }

        [Fact]
        public void WordsAreKeywordsOrNames()
        {
            // @class is a Name whose Val drops the @, and var is a Name rather than a keyword. get
            // is a Keyword but, unlike public, carries no member modifier.
            var t = Tokens("return var @class public get");
            Assert.Equal(new[] { CSharpTokenTyp.Keyword, CSharpTokenTyp.Name, CSharpTokenTyp.Name, CSharpTokenTyp.Keyword, CSharpTokenTyp.Keyword },
                         t.Select(x => x.Typ));
            Assert.Equal("class", t[2].Val);
            Assert.Equal(MemberModifier.Public, t[3].Modif);
            Assert.Equal((MemberModifier)0, t[4].Modif);
            Assert.True(One("null").IsConstant);
        }

        [Fact]
        public void NumbersKeepTheirSuffixes()
        {
            // SourceVal keeps the hex digits and the UL suffix exactly as written.
            var i = One("0x1FUL");
            Assert.Equal(CSharpTokenTyp.Int, i.Typ);
            Assert.Equal("0x1FUL", i.SourceVal);
            Assert.Equal(CSharpTokenTyp.Real, One("1.5e3f").Typ);
            // A method call on an integer is Int, '.', Name.
            Assert.Equal(new[] { CSharpTokenTyp.Int, CSharpTokenTyp.Delim, CSharpTokenTyp.Name }, Tokens("1.ToString").Select(x => x.Typ));
        }

        [Fact]
        public void CharsAndStringsAreDecodedAndKeepTheirSource()
        {
            // Val holds the decoded text and SourceVal the literal as typed. In a regular string
            // \" becomes one quote, and in a verbatim string "" does.
            var c = One(@"'\n'");
            Assert.Equal(CSharpTokenTyp.Char, c.Typ);
            Assert.Equal("\n", c.Val);
            Assert.Equal(@"'\n'", c.SourceVal);

            var s = One("\"a\\\"b\"");
            Assert.Equal("a\"b", s.Val);
            Assert.Equal("\"a\\\"b\"", s.SourceVal);

            var v = One("@\"c:\\x\"\"y\"");
            Assert.Equal("c:\\x\"y", v.Val);

            // An interpolated string is a '$' followed by a string that keeps its holes, even with quotes inside.
            var d = Tokens("$\"n={f(\"x\")}\"");
            Assert.True(d[0].IsToken('$'));
            Assert.Equal("\"n={f(\"x\")}\"", d[1].SourceVal);
            Assert.Equal(2, d.Count);
        }

        [Fact]
        public void CommentsAndPreprocessorLines()
        {
            // A /// line is a Comment2 whose Val starts after two slashes, so one slash remains.
            // Comments are ignored, but a preprocessor line is not, and its Val drops the #, the
            // surrounding spaces and the trailing comment.
            var t = Tokens("/// doc\n// plain\n/* block */\n  #  if DEBUG && !X // why\nx");
            Assert.Equal(new[] { CSharpTokenTyp.Comment2, CSharpTokenTyp.Comment2, CSharpTokenTyp.Comment3, CSharpTokenTyp.Preprocessor, CSharpTokenTyp.Name },
                         t.Select(x => x.Typ));
            Assert.Equal("/ doc", t[0].Val);
            Assert.True(t[0].IsIgnored && t[1].IsIgnored && t[2].IsIgnored);
            Assert.Equal("if DEBUG && !X", t[3].Val);
            Assert.False(t[3].IsIgnored);
        }

        [Fact]
        public void OperatorsCarryTheirKind()
        {
            // A compound assignment is its operator's flag combined with OperatorEq, so += is Plus
            // | OperatorEq.
            var t = Tokens("= += >>= && & => :: ++ ?? <=");
            Assert.Equal(NOpers.OperatorEq, t[0].Oper);
            Assert.Equal(NOpers.Plus | NOpers.OperatorEq, t[1].Oper);
            Assert.Equal(NOpers.Rshift | NOpers.OperatorEq, t[2].Oper);
            Assert.Equal(NOpers.And, t[3].Oper);
            Assert.Equal(NOpers.Bitand, t[4].Oper);
            // '=>' and '::' are two tokens each.
            Assert.Equal(new[] { "=", ">", ":", ":" }, t.Skip(5).Take(4).Select(x => x.Val));
            Assert.Equal(NOpers.Undefined, t[5].Oper);
            // Read with no operand before it, ++ gets the prefix kind.
            Assert.Equal(NOpers.PlusPlusBefore, t[9].Oper);
            Assert.True(t[10].IsToken('?'));
            Assert.False(t[11].IsToken('<'));
            // A lone >> is a single token, yet IsToken('>') still accepts it.
            Assert.True(One(">>").IsToken('>'));
        }

        [Fact]
        public void UnreadableTextGivesOneErrorToken()
        {
            // The unclosed string gives one Error token after a and =, and tokenizing stops there.
            var t = Tokens("a = \"open");
            Assert.Equal(CSharpTokenTyp.Error, t.Last().Typ);
            Assert.Equal(3, t.Count);
        }
    }
}
