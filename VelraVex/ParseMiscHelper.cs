using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

#if W_LIB
#else
using VelraVex;
#endif

namespace VelraVex
    {
    public class ParseMiscHelper
        {
        /// <summary>
        /// Получить целевые языки под которые компилится код (//CSharp: #win32)
        /// </summary>
        /// <param name="comments"></param>
        /// <returns></returns>
        internal static List<string> ParseTargetLangAttrs(List<CSharpToken> comments, TargetLang lang)
            {
            List<string> res = null;

            foreach (CSharpToken com in comments)
                {
                if (com.Typ == CSharpTokenTyp.Comment2 && !string.IsNullOrEmpty(com.Val) && com.Val[0] != '/')
                    {
                    if (com.Val.StartsWith(lang.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                        string sLang = com.Val.Substring(lang.ToString().Length).Trim();
                        if (sLang.Length > 0 && sLang[0] == ':')
                            sLang = sLang.Substring(1).Trim();
                        if (res == null)
                            res = new List<string>();
                        res.Add(sLang);
                        }
                    }
                }

            return res;
            }

        /// <summary>
        /// Специальная разбивка комментариев на ///
        /// </summary>
        /// <param name="comments"></param>
        /// <returns></returns>
        internal static List<DocumentationComment> ParseDocComments(List<CSharpToken> comments)
            {
            if (comments == null || comments.Count == 0)
                return null;

            StringBuilder sb = new StringBuilder();
            foreach (CSharpToken co in comments)
                {
                if (co.Typ == CSharpTokenTyp.Comment2 && !string.IsNullOrEmpty(co.Val) && co.Val[0] == '/')
                    {
                    if (co.Val.Length <= 2 || co.Val[1] != '/')
                        {
                        if (sb.Length > 0)
                            sb.Append("\r\n");
                        sb.Append(co.Val.Substring(1).Trim());
                        }
                    }
                }

            if (sb.Length == 0)
                return null;

            string str = sb.ToString();

            bool asIs = str.Contains("<summary>");

            var www = new List<DocumentationComment>();

            for (int i = 0; i < str.Length; i++)
                {
                if (!asIs && !char.IsWhiteSpace(str[i]))
                    { // просто добавить строку целиком как есть
                    int j = i + 1;
                    for (; j < str.Length; j++)
                        if (str[j] == '\n' || str[j] == '\r')
                            break;

                    var comm = new DocumentationComment() { Typ = DocumentationCommentType.PureComment, 
                        Text = str.Substring(i, j - i).Trim()
                        };
                    www.Add(comm);
                    i = j;
                    }
                else if (str[i] == '<')
                    {
                    var comm = new DocumentationComment();
                    string strEnd = null;

                    if (eqStr(str, i, "<summary>"))
                        {
                        comm.Typ = DocumentationCommentType.Summary;
                        i += "<summary>".Length;
                        strEnd = "</summary>";
                        }
                    else if (eqStr(str, i, "<param "))
                        {
                        comm.Typ = DocumentationCommentType.Param;
                        i += "<param ".Length;
                        strEnd = "</param>";
                        if (eqStr(str, i, "name=\""))
                            {
                            i += "name=\"".Length;
                            int j = str.IndexOf('\"', i + 1);
                            if (j < 0)
                                break;
                            comm.Param = str.Substring(i, j - i);
                            i = j + 2;
                            }
                        }
                    else
                    if (eqStr(str, i, "<returns>"))
                        {
                        comm.Typ = DocumentationCommentType.Return;
                        i += "<returns>".Length;
                        strEnd = "</returns>";
                        }
                    else
                    if (eqStr(str, i, "<mark>"))
                        {
                        comm.Typ = DocumentationCommentType.Mark;
                        i += "<mark>".Length;
                        strEnd = "</mark>";
                        }
                    else if (eqStr(str, i, "<brief>"))
                        {
                        comm.Typ = DocumentationCommentType.Brief;
                        i += "<brief>".Length;
                        strEnd = "</brief>";
                        }
                    else if (eqStr(str, i, "<default>"))
                        {
                        comm.Typ = DocumentationCommentType.Default;
                        i += "<default>".Length;
                        strEnd = "</default>";
                        }

                    if (strEnd != null)
                        {
                        int j = i;
                        for (; j < str.Length; j++)
                            if (eqStr(str, j, strEnd))
                                break;

                        if (j < str.Length)
                            {
                            comm.Text = str.Substring(i, j - i).Trim();
                            if (comm.Text.Contains(@"*/")) // вот такой прикол пришлось добавить, не буду же я мучатся парся <summary>//comentar</summary>
                                comm.Text = comm.Text.Replace(@"*/", @"* /");
                            if (comm.Text.Contains(@"/*"))
                                comm.Text = comm.Text.Replace(@"/*", @"/ *");
                            www.Add(comm);
                            i = j;
                            }
                        }
                    }
                }

            if (www.Count == 0)
                return null;
            return www;
            }

        static bool eqStr(string txt, int i, string substr)
            {
            for (int j = 0; j < substr.Length; j++)
                if (i + j >= txt.Length || txt[i + j] != substr[j])
                    return false;
            return true;
            }

        /// <summary>
        /// Записать строку со знаком доллара
        /// </summary>
        /// <param name="own"></param>
        /// <param name="Val"></param>
        /// <returns></returns>
        public static IExpression ParseDollarString(IStructNode own, string Val)
            {
            // короче мы получаем значение Val, надо перебрать его по { } скобкам в нем
            // и записать в виде string.Format( { } }
            StringBuilder sb = new StringBuilder();
            StringBuilder sbKey = new StringBuilder();
            sb.Append("string.Format(");


            List<string> pars = new List<string>();
            for (int i = 0; i < Val.Length; i++)
                {
                if (Val[i] != '{')
                    {
                    sb.Append(Val[i]);
                    continue;
                    }
                if (i + 1 < Val.Length && Val[i + 1] == '{')
                    {
                    sb.Append("{{");
                    i++;
                    continue;
                    }

                sbKey.Length = 0;
                string spec = "";
                int depth = 0;
                i++;
                for (; i < Val.Length; i++)
                    {
                    if (Val[i] == '}' && depth == 0)
                        break;
                    if (depth == 0 && (Val[i] == ':' || Val[i] == ','))
                        {
                        int e = Val.IndexOf('}', i);
                        if (e < 0)
                            e = Val.Length;
                        spec = Val.Substring(i, e - i);
                        i = e;
                        break;
                        }
                    if (Val[i] == '(' || Val[i] == '[' || Val[i] == '{')
                        depth++;
                    else if (Val[i] == ')' || Val[i] == ']' || Val[i] == '}')
                        depth--;
                    sbKey.Append(Val[i]);
                    }

                string key = sbKey.ToString();

                if (!pars.Contains(key))
                    pars.Add(key);

                sb.AppendFormat("{0}{1}{2}{3}", '{', pars.IndexOf(key), spec, '}');
                }

            foreach (var zz in pars)
                sb.AppendFormat(", {0}", zz);

            sb.Append(')');

            string z = sb.ToString();
            int ii = 0;
            // получим токены из z
            List<CSharpToken> li = new List<CSharpToken>();
            while (ii < z.Length)
                {
                CSharpToken t = CSharpToken.TryParse(z, ii);
                if (t == null)
                    break;
                li.Add(t);
                if (t.EndChar < t.BeginChar)
                    t.EndChar = t.BeginChar;
                if (t.Typ == CSharpTokenTyp.Error)
                    break;
                ii = t.EndChar + 1;
                }

            ii = 0;
            var xx = ParseExpressionHelper.Parse(li, ref ii, own as StructNode, null);
            if (xx != null)
                return xx;

            return null;
            }


        /// <summary>
        /// Парсинг файла
        /// </summary>
        /// <param name="file0"></param>
        /// <param name="ignoredNs"></param>
        /// <param name="own"></param>
        /// <returns></returns>
        public static object ParseNamespace(object file0, List<string> ignoredNs, IStructNode own)
            {
            var file = file0 as ProjectFile;

            // получим все токены
            List<CSharpToken> li = ParseTokenHelper.GetTokens(file);
            int i = 0;
            for (; i < li.Count; i++)
                {
                if (li[i].Typ == CSharpTokenTyp.Error)
                    {
                    (own as StructNode).AddError(li[i].Val, li[i]);
                    return null;
                    }
                }



            #region Препроцессор

            if (!PreprocessorHelper.Correct(li, own as StructNode))
                return null;
            #endregion

            file.Usings.Clear();
            file.Aliases.Clear();

            // ищем namespace
            i = 0;
            Namespace own2 = own as Namespace;
            List<DocumentationComment> DocComments = null;

            for (; i < li.Count; i++)
                {
                if (li[i].Typ == CSharpTokenTyp.Keyword && li[i].Val == "namespace"
                    && i + 1 < li.Count && li[i + 1].Typ == CSharpTokenTyp.Name)
                    {
                    if (li[i].Comments.Count > 0)
                        {
                        DocComments = ParseDocComments(li[i].Comments);
                        }

                    i++;

                    string val = li[i].Val;

                    if (ignoredNs.Contains(val))
                        {
                        return new Namespace(null) { Ignored = true };
                        }
                    else
                        {
                        foreach (string ii in ignoredNs)
                            {
                            if (string.Compare(ii, val, true) == 0)
                                {
                                return new Namespace(null) { Ignored = true };
                                }

                            if (val.StartsWith(ii + ".", StringComparison.OrdinalIgnoreCase))
                                {
                                return new Namespace(null) { Ignored = true };
                                }
                            }
                        }


                    string[] names = val.Split(new[] { '.' });
                    // заполняем namespace (древовидный)
                    for (int j = 0; j < names.Length; j++)
                        {
                        if (j == 0)
                            (own as Namespace).Name = names[j];
                        else
                            {
                            Namespace nsp2 = new Namespace(own2);
                            nsp2.Name = names[j];
                            own2.Namesps.Add(nsp2);
                            own2 = nsp2;
                            }
                        }
                    if (DocComments != null)
                        {
                        own2.DocComments.AddRange(DocComments);
                        }

                    i++;
                    if (i >= li.Count || !li[i].IsToken('{'))
                        {
                        (own as StructNode).AddError("Bad namespace", i < li.Count ? li[i] : li[li.Count - 1]);
                        return null;
                        }
                    i++;

                    break;
                    }

                if (li[i].Val == "using" && i + 1 < li.Count && li[i + 1].Typ == CSharpTokenTyp.Name)
                    {
                    if (i + 3 < li.Count && li[i + 2].IsToken('=') && li[i + 3].Typ == CSharpTokenTyp.Name)
                        {
                        if (!file.Aliases.ContainsKey(li[i + 1].Val))
                            {
                            file.Aliases.Add(li[i + 1].Val, li[i + 3].Val);
                            }
                        else
                            (own as StructNode).AddError(string.Format("Bad using alias '{0}'", li[i + 1].Val), li[i]);
                        i += 3;
                        }
                    else
                        {
                        file.Usings.Add(li[i + 1].Val);
                        i++;
                        }
                    }
                // не используется разрешение пространства имен
                else if (li[i].Val == "public" || li[i].Val == "class" || li[i].Val == "struct" || li[i].Val == "enum" || li[i].Val == "static")
                    {
                    if (own2.Name == null)
                        own2.Name = "NoName";
                    if (file.Usings.Count == 0)
                        file.Usings.Add("System");
                    break;
                    }
                }

            if (i >= li.Count)
                return null;


            // теперь надо распознать все вложенные структуры
            int i0 = 0;

            for (; i < li.Count; i++)
                {
                if (li[i].IsIgnored) continue;

                if (li[i].IsToken('}'))
                    {
                    i++;
                    i0 = i;
                    break;
                    }
                else
                    {
                    int i2 = i;
                    i = i2;
                    PType type = ParseTypeHelper.Parse(li, ref i, own2, file);
                    if (type != null)
                        {
                        i0 = i + 1;
                        own2.Types.Add(type);
                        ((IStructNode)type).Parent = own2;
                        }
                    }
                }

            i = i0;
            for (; i < li.Count; i++)
                {
                if (li[i].IsIgnored) continue;

                (own as StructNode).AddError("Unknown construction ", li[i]);
                break;
                }

            return own2;
            }
        }
    }
