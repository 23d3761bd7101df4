/*
 * Splits definition text into a flat list of tokens. Whitespace is skipped, but a token still
 * records whether whitespace came just before it. A token is one of three kinds: a comment
 * starting with three slashes, a single punctuation character, or a run of letters, digits, dots
 * and underscores. Such a run is a Keyword if it is in the fixed list and a Word otherwise.
 * GetLang maps a token's value to a target language.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraVex
{
    class Token
    {
        public TokenType Typ;
        public string Value;
        public bool IsWhitespaceBefore;
        public int Pos;

        public override string ToString()
        {
            return String.Format("{0}: {1}", Typ, Value);
        }

        /// <summary>
        /// ".ctor" fits in this list because dots count as word characters. For the same reason
        /// "System.Int32" stays one Word.
        /// </summary>
        static List<string> m_Keywords = 
            new List<string> { 
                "static", "class", "delegate", "interface", "enum", "struct",
                "java", "python", "php", "js", "rust", "rustref", "rustprim",
                "method", ".ctor", "field", "property", "indexer", "subclass" 
            };

        public TargetLang GetLang()
        {
            if (Value == "java") return TargetLang.Java;
            if (Value == "python") return TargetLang.Python;
            if (Value == "php") return TargetLang.PHP;
            if (Value == "js") return TargetLang.JS;
            if (Value == "rust") return TargetLang.Rust;
            if (Value == "rustref") return TargetLang.Rustref;
            if (Value == "rustprim") return TargetLang.Rustprim;
            // Any other value, including non-language keywords, gives Undefined.
            return TargetLang.Undefined;
        }

        public static List<Token> Parse(string txt)
        {
            int i = 0;
            List<Token> lst = new List<Token>();
            while (i < txt.Length)
            {
                char c = txt[i];
                if (Char.IsWhiteSpace(c)) { i++; continue; }
                Token cur = new Token(); lst.Add(cur);
                cur.Pos = i;
                // This is true at the very start of the text.
                cur.IsWhitespaceBefore = (i == 0 || Char.IsWhiteSpace(txt[i - 1]));
                // Exactly three slashes are needed, so "//" yields two Char tokens.
                if (c == '/' && i + 2 < txt.Length && txt[i + 1] == '/' && txt[i + 2] == '/')
                {
                    cur.Typ = TokenType.Comment;
                    int j = i + 3;
                    for (; j < txt.Length; j++)
                        if (txt[j] == '\n' || txt[j] == '\r') break;
                    // For "/// hi\n" at 0, the loop stops at 6, and Substring(3,3) gives " hi",
                    // which is trimmed to "hi". Setting i to j leaves the newline for the final
                    // i++ to skip.
                    cur.Value = txt.Substring(i + 3, j - i - 3).Trim();
                    i = j;
                }
                else if (!Char.IsLetterOrDigit(c) && c != '.' && c != '_')
                {
                    cur.Typ = TokenType.Char;
                    cur.Value = txt.Substring(i, 1);
                }
                else
                {
                    int j = i + 1;
                    for (; j < txt.Length; j++)
                        if (!Char.IsLetterOrDigit(txt[j]) && txt[j] != '.' && txt[j] != '_') break;
                    cur.Value = txt.Substring(i, j - i);
                    if (m_Keywords.Contains(cur.Value))
                        cur.Typ = TokenType.Keyword;
                    else
                        cur.Typ = TokenType.Word;
                    // j - 1 lets the shared i++ land on the first character after the word.
                    i = j - 1;
                }
                i++;
            }
            return lst;
        }
    }
}
