/*
 * Holds the state passed down while generating target-language text, mostly Rust judging by its
 * helpers, or HTML documentation. Each nested level gets a copy made by CreateNext, which raises
 * Level by one. The copy keeps the context and shares the UsedTypes, Libs and RustLexemNames
 * collections, so libraries and lexem names recorded at any depth are visible to every level. The
 * output helpers write into a caller-supplied StringBuilder. They switch to HTML (line breaks and
 * blue spans) whenever DocIdentity is set.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
    public class GenParams
    {
        /// <summary>
        /// Nesting depth; OutNewline indents four spaces per level.
        /// </summary>
        public int Level;
        public bool InNew;
        public bool InDefault;
        public bool InExpends;
        public List<IType> UsedTypes = new List<IType>();
        public List<String> Libs = new List<String>();
        public String StdNsTargetName;
        public bool InReturn;
        public bool OutOnlyLval;
        public bool NoBlockBrackets;
        public bool InInclude;
        public bool IsEnumItem;
        public int StackLev;
        public String DocIdentity;
        public bool IgnoreNextNewline;
        public TargetLang Lang;
        public bool OutRustRef;
        public bool NoRustClone;
        public bool RustGetMut;
        public bool OutRustPureType;
        public IType CurType;
        public IOperator CurOperator;
        public IExpression CurExpression;
        public String RustLifetime;
        /// <summary>
        /// Maps each source lexem to its generated constant name; GetRustLexemName both reads and
        /// fills it.
        /// </summary>
        public Dictionary<String, String> RustLexemNames = new Dictionary<string, string>();

        public GenParams(TargetLang lang)
        {
            Lang = lang;
            StdNsTargetName = "velravex";
        }

        /// <summary>
        /// The three collections are assigned by reference and stay shared with src. InNew,
        /// InDefault, InExpends, InReturn, OutOnlyLval, NoBlockBrackets, IgnoreNextNewline,
        /// OutRustRef and NoRustClone are not copied, so they start false in the copy.
        /// </summary>
        public GenParams(GenParams src)
        {
            this.Lang = src.Lang;
            this.Level = src.Level;
            this.StackLev = src.StackLev;
            this.DocIdentity = src.DocIdentity;
            this.UsedTypes = src.UsedTypes;
            this.Libs = src.Libs;
            this.StdNsTargetName = src.StdNsTargetName;
            this.CurType = src.CurType;
            this.CurOperator = src.CurOperator;
            this.InInclude = src.InInclude;
            this.CurExpression = src.CurExpression;
            this.RustLexemNames = src.RustLexemNames;
            this.IsEnumItem = src.IsEnumItem;
            this.RustLifetime = src.RustLifetime;
            this.RustGetMut = src.RustGetMut;
            this.OutRustPureType = src.OutRustPureType;
        }

        public GenParams CreateNext()
        {
            var ret = new GenParams(this);
            ret.Level = this.Level + 1;
            return ret;
        }

        /// <summary>
        /// Adds each library name once; a repeated add is ignored.
        /// </summary>
        public void AddLib(String lib)
        {
            if (!Libs.Contains(lib))
                Libs.Add(lib);
        }

        /// <summary>
        /// Returns a cached name for a known lexem; otherwise builds one from "STR_" plus the
        /// uppercased characters, stores it and returns it. For example, "ab" gives "STR_AB", and a
        /// later "AB" also yields "STR_AB", which is taken, so it becomes "STR_AB1".
        /// </summary>
        public String GetRustLexemName(String lexem)
        {
            if (RustLexemNames.ContainsKey(lexem))
                return RustLexemNames[lexem];
            var sb = new StringBuilder();
            sb.Append("STR_");
            for (int i = 0; i < lexem.Length; i++)
            {
                var ch = lexem[i];
                var ch2 = Char.ToUpper(ch);
                // When the lexem starts or ends with a double quote, every double quote in it is
                // dropped.
                if (ch == '"' && (ch == lexem[0] || ch == lexem[lexem.Length - 1]))
                    continue;
                switch (ch2)
                {
                    // Uppercase Cyrillic letters are transliterated to one or more Latin letters,
                    // or to an underscore.
                    case 'А':
                        sb.Append('A'); break;
                    case 'Б':
                        sb.Append('B'); break;
                    case 'В':
                        sb.Append('V'); break;
                    case 'Г':
                        sb.Append('G'); break;
                    case 'Д':
                        sb.Append('D'); break;
                    case 'Е':
                        sb.Append('E'); break;
                    case 'Ё':
                        sb.Append("YO"); break;
                    case 'Ж':
                        sb.Append('J'); break;
                    case 'З':
                        sb.Append('Z'); break;
                    case 'И':
                        sb.Append('I'); break;
                    case 'Й':
                        sb.Append("YI"); break;
                    case 'К':
                        sb.Append('K'); break;
                    case 'Л':
                        sb.Append('L'); break;
                    case 'М':
                        sb.Append('M'); break;
                    case 'Н':
                        sb.Append('N'); break;
                    case 'О':
                        sb.Append('O'); break;
                    case 'П':
                        sb.Append('P'); break;
                    case 'Р':
                        sb.Append('R'); break;
                    case 'С':
                        sb.Append('S'); break;
                    case 'Т':
                        sb.Append('T'); break;
                    case 'У':
                        sb.Append('U'); break;
                    case 'Ф':
                        sb.Append('F'); break;
                    case 'Х':
                        sb.Append('X'); break;
                    case 'Ц':
                        sb.Append('C'); break;
                    case 'Ч':
                        sb.Append("CH"); break;
                    case 'Ш':
                        sb.Append("SH"); break;
                    case 'Щ':
                        sb.Append("SCH"); break;
                    case 'Ъ':
                        sb.Append("_"); break;
                    case 'Ы':
                        sb.Append("YI"); break;
                    case 'Ь':
                        sb.Append("_"); break;
                    case 'Э':
                        sb.Append("YE"); break;
                    case 'Ю':
                        sb.Append("YU"); break;
                    case 'Я':
                        sb.Append("YA"); break;
                    default:
                        // Digits and ASCII letters are kept; every other character becomes an
                        // underscore.
                        if (Char.IsDigit(ch2))
                            sb.Append(ch2);
                        else if (char.IsLetter(ch2) && (ch2 >= '0' && ch2 < 128))
                            sb.Append(ch2);
                        else sb.Append("_"); break;
                }
                // Building stops once the name passes 15 characters, unless that text is already a
                // key in the map.
                if (sb.Length > 15 && !RustLexemNames.ContainsKey(sb.ToString()))
                    break;
            }
            // An empty lexem skips the loop and becomes "STR_NULL".
            if (lexem == "")
                sb.Append("NULL");
            // Appends "1" until the name differs from every stored name, so different lexems never
            // share one.
            while (RustLexemNames.ContainsValue(sb.ToString()))
                sb.Append("1");
            RustLexemNames.Add(lexem, sb.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// IgnoreNextNewline suppresses one newline and then resets. Otherwise it writes CRLF, then
        /// either "&lt;br/&gt;" in documentation mode or the indent, e.g. eight spaces at Level 2.
        /// </summary>
        public void OutNewline(StringBuilder res)
        {
            if (this.IgnoreNextNewline)
            {
                this.IgnoreNextNewline = false;
                return;
            }
            res.Append("\r\n");
            if (this.DocIdentity != null)
            {
                res.Append("<br/>");
                return;
            }

            for (int i = 0; i < this.Level; i++)
                res.Append("    ");
        }

        public void OutHilightSpan(StringBuilder res)
        {
            res.Append("<span style=\"color:blue\">");
        }

        /// <summary>
        /// Outside documentation mode the value is written plain, with no markup.
        /// </summary>
        public void OutHilightString(StringBuilder res, String val)
        {
            if (this.DocIdentity == null)
            {
                res.Append(val);
                return;
            }
            this.OutHilightSpan(res);
            res.AppendFormat("{0}</span>", val);
        }

        /// <summary>
        /// Scans back past trailing whitespace. If the last non-space characters are "new", it
        /// truncates the buffer to just before them, so "x = new  " becomes "x = ". It stops at the
        /// first non-space character and never inspects indexes 0 to 3.
        /// </summary>
        public void RemoveNewOperator(StringBuilder res)
        {
            for (int i = res.Length - 1; i > 3; i--)
            {
                if (Char.IsWhiteSpace(res[i]))
                    continue;
                if (res[i] == 'w' && res[i - 1] == 'e' && res[i - 2] == 'n')
                    res.Length = i - 2;
                break;
            }
        }
    }
}
