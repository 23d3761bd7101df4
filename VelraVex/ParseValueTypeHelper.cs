using System;
using System.Collections.Generic;
using System.Linq;

#if W_LIB
#else
using VelraVex;
#endif
namespace VelraVex
{
    /// <summary>
    /// Парсинг типов
    /// </summary>
    static class ParseValueTypeHelper
    {
        public enum Param
            {
            First,
            Second, // вторая попытка, опции поумнее
            Test
            }

        /// <summary>
        /// Запарсить тип переменной
        /// </summary>
        /// <param name="li"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        public static ValType Parse(List<CSharpToken> li, ref int i, StructNode own, Param p)
            {
            if (i >= li.Count)
                return null;

            int ii00 = i;

            #region event то
            if (li[i].Val == "event")
                {
                int ii = i + 1;
                var pre = Parse(li, ref ii, own, p);
                if (pre != null)
                    {
                    i = ii;
                    pre.IsEvent = true;
                    return pre;
                    }
                }
            #endregion

            #region В виде полного имени
            if (p != Param.First && li[i].Val != null)
                {
                string val = li[i].Val;
                for (int j = val.Length - 1; j >= 0; j--)
                    {
                    if (val[j] == '.')
                        {
                        string resName = val.Substring(0, j);
                        var r = Global.Linker.SearchType(resName, -1, own);
                        if (r != null)
                            {
                            // возможно дальше есть . пространство имен
                            
                            int jn = resName.LastIndexOf('.');
                            if (jn > 0)
                                {
                                resName = resName.Substring(0, jn);
                                // другой тип
                                var ty = Global.Linker.SearchType(resName, -1, own);
                                if (ty != null)
                                    {
                                    IVariable nami = TypeHelper.FindVar(ty, r.Name);
                                    if (nami != null)
                                        { // найшли!
                                        ParseTokenHelper.SplitPoint(li, i, jn);
                                        var rez = new ValType();
                                        rez.Real = ty;
                                        return rez;
                                        }
                                    }
                                }


                            for (int jj = j + 1; jj < val.Length; jj++)
                                {
                                if (val[jj] == '.')
                                    {
                                    string pat = val.Substring(j + 1, jj - j - 1);
                                    var ntype = TypeHelper.FindSubtype(r, pat, 0, 0);
                                    if (ntype == null)
                                        break;
                                    r = ntype;
                                    j = jj;
                                    }
                                }

                            if (j < val.Length)
                                {
                                string pat = val.Substring(j + 1);
                                var ntype = TypeHelper.FindSubtype(r, pat, 0, 0);
                                if (ntype != null)
                                    {
                                    i++;

                                    ValType rz = new ValType();
                                    rz.Real = ntype;
                                    return _parseRest(rz, li, ii00, ref i, own, p);
                                    }
                                }


                            ParseTokenHelper.SplitPoint(li, i, j);
                            return new ValType(r);
                            }
                        }
                    }
                }
            #endregion

            #region По имени
            ValType res = new ValType();

            if (li[i].Typ == CSharpTokenTyp.Keyword)
                {
                string val = li[i].Val;
                if (val == "void" || val == "int" || val == "bool" || val == "short" || val == "long" || val == "uint"
                    || val == "ushort" || val == "ulong" || val == "float" || val == "double" || val == "object" || val == "string"
                    || val == "decimal" || val == "char" || val == "byte" || val == "sbyte" || val == "bool")
                    {
                    res.BaseName = val;
                    i++;
                    }
                else
                if (val == "unsigned" && i + 1 < li.Count && li[i + 1].Typ == CSharpTokenTyp.Keyword)
                    {
                    if (li[i + 1].Val == "int")
                        {
                        res.BaseName = "uint";
                        i += 2;
                        }
                    else
                    if (li[i + 1].Val == "short")
                        {
                        res.BaseName = "ushort";
                        i += 2;
                        }
                    else
                    if (li[i + 1].Val == "long")
                        {
                        res.BaseName = "ulong";
                        i += 2;
                        }
                    }
                else
                    if (val == "signed" && i + 1 < li.Count && li[i + 1].Typ == CSharpTokenTyp.Keyword)
                    {
                    if (li[i + 1].Val == "byte")
                        {
                        res.BaseName = "sbyte";
                        i += 2;
                        }
                    else
                    if (li[i + 1].Val == "int")
                        {
                        res.BaseName = "int";
                        i += 2;
                        }
                    else
                    if (li[i + 1].Val == "short")
                        {
                        res.BaseName = "short";
                        i += 2;
                        }
                    else
                    if (li[i + 1].Val == "long")
                        {
                        res.BaseName = "long";
                        i += 2;
                        }
                    }
                }
            else if (li[i].Typ == CSharpTokenTyp.Name)
                {
                res.BaseName = li[i].Val;
                i++;
                }

            if (res.BaseName == null)
                return null;

            // может это namespace::type
            if (i + 3 < li.Count && li[i].IsToken(':') && li[i + 1].IsToken(':') && li[i + 2].Typ == CSharpTokenTyp.Name && own != null && own.Aliases.ContainsKey(res.BaseName))
                {
                res.BaseName = string.Format("{0}::{1}", res.BaseName, li[i + 2].Val);
                i = i + 3;
                }

            if (p != Param.First && i + 1 < li.Count && li[i].IsToken('.'))
                {
                res.Link(own, true);

                if (res.IsUnlinked)
                    {
                    // проверим да это xxx.xxx.xxx.Yyy - namespace
                    Namespace nn = Global.Linker.SearchNamespace(res.BaseName, own) as Namespace;
                    if (nn != null)
                        {
                        for (int ij = i + 1; ij + 1 < li.Count; ij++)
                            {
                            if (li[ij].Typ != CSharpTokenTyp.Name && li[ij].Typ != CSharpTokenTyp.Keyword)
                                break;

                            Namespace name = null;
                            foreach (var x in nn.Namesps)
                                if (x.Name == li[ij].Val)
                                    {
                                    name = x;
                                    break;
                                    }

                            if (name != null && ij + 2 < li.Count && li[ij + 1].IsToken('.'))
                                {
                                ij++;
                                nn = name;
                                continue;
                                }

                            UType name2 = null;
                            foreach (var x in nn.Types)
                                if (x.Name == li[ij].Val)
                                    {
                                    name2 = x;
                                    break;
                                    }

                            if (name2 == null)
                                break;

                            res.BaseName = name2.Name;
                            res.Real = name2;
                            i = ij + 1;
                            break;
                            }
                        }
                    }
                }
            #endregion





            return _parseRest(res, li, ii00, ref i, own, p);
            }

        public static ValType _parseRest(ValType res, List<CSharpToken> li, int i0, ref int i, StructNode own, Param p)
            {
            if (i >= li.Count)
                {
                if (p != Param.First)
                    if (res.IsUnlinked)
                        res.Link(own, p == Param.Test);

                i--;
                return res;
                }

            // nullable
            if (li[i].IsToken('?') && li[i].Oper != NOpers.QQ)
                {
                if (i0 > 0 && li[i0 - 1].Val == "is")
                    {
                    i--;
                    return res;
                    }
                else
                    {
                    res.IsNullable = true;
                    if (i + 1 >= li.Count)
                        {
                        if (p != Param.First)
                            if (res.IsUnlinked)
                                res.Link(own, p == Param.Test);
                        return res;
                        }
                    i++;
                    }
                }



            #region Generics
            if (li[i].IsToken('<') && li[i].Oper != NOpers.Lshift)
                {
                i0 = i;
                i++;
                for (; i < li.Count; )
                    {
                    int i2 = i;
                    var pre = Parse(li, ref i2, own, p);
                    if (pre == null)
                        break;
                    i = i2;

                    res.GenArgs.Add(new GenericArgument(null) { ValTyp = pre });
                    i++;
                    if (i >= li.Count || !li[i].IsToken(','))
                        break;
                    i++;
                    }


                // Часто пишут type<type<type>>, тогда токен >> считается одним
                // а тут это два токена >
                if (i < li.Count && (li[i].Val == ">>" || li[i].Val == ">>>"))
                    {
                    CSharpToken t0 = new CSharpToken()
                        {
                        Typ = CSharpTokenTyp.Delim,
                        File = li[i].File,
                        BeginChar = li[i].BeginChar + 1,
                        EndChar = li[i].EndChar,
                        Val = li[i].Val.Substring(1)
                        };
                    li[i].Val = ">";
                    li[i].EndChar = li[i].BeginChar;
                    li.Insert(i + 1, t0);
                    }
                else if (i >= li.Count || li[i].Val != ">")
                    {
                    i = i0;
                    res.GenArgs.Clear();
                    }

                if (p != Param.First)
                    if (res.IsUnlinked)
                        {
                        res.Link(own, true);
                        if (res.IsUnlinked)
                            {
                            i--;
                            return res;
                            }
                        }

                if (i >= li.Count || !li[i].IsToken('>'))
                    {
                    own.AddError("Bad generation type", li[i0]);
                    return null;
                    }
                i++;

                // nullable
                if (i < li.Count && li[i].IsToken('?') && li[i].Oper != NOpers.QQ)
                    {
                    res.IsNullable = true;
                    i++;
                    }
                }
            #endregion

            #region Массив
            if (p != Param.First)
                if (res.IsUnlinked)
                    res.Link(own, p == Param.Test);

            while (i + 1 < li.Count)
                {
                if (li[i].IsToken('[') && li[i + 1].IsToken(']'))
                    {
                    res.ArrayDim++;
                    i += 2;
                    }
                else if (i + 2 < li.Count && li[i].IsToken('[') && li[i + 1].IsToken(',') && li[i + 2].IsToken(']'))
                    {
                    res.ArrayDim += 2;
                    i += 3;
                    }
                else
                    break;
                }

            i--;
            #endregion

            #region Rust parameters
            if (i + 1 < li.Count && li[i + 1].StrComments != null && li[i + 1].StrComments.Count > 0 && own.Lang == TargetLang.Rust)
                {
                string str = li[i + 1].StrComments[0].Trim();
                if (str == "&")
                    res.RustTyp = RustRefType.Ref;
                else if (str == "&mut")
                    res.RustTyp = RustRefType.RefMut;
                else if (str == "&static")
                    res.RustTyp = RustRefType.RefStatic;
                else if (str == "*")
                    res.RustTyp = RustRefType.Val;
                else if (str.StartsWith("=") && res.BaseName == "object")
                    res.RustObjectName = str.Substring(1).Trim();
                }
            #endregion
            
            // namespace routines.Archive
            if (res.ArrayDim == 0 && res.Real != null && i + 2 < li.Count && li[i + 1].IsToken('.') && (li[i + 2].Typ == CSharpTokenTyp.Name ||
                li[i + 2].Typ == CSharpTokenTyp.Keyword))
                {
                // a=2, .Typ = CSharpTokenTyp.Keyword, проверим
                IType nam0 = TypeHelper.FindSubtype(res.Real, li[i + 2].Val, -1, 0);
                if (nam0 != null)
                    {
                    ValType nam = new ValType() { Real = nam0, BaseName = li[i + 2].Val };
                    nam.AttachGens(res);
                    i += 3;

                    // может это приведение сразу можно?
                    if (nam0 is SType && (nam0 as SType).RedirectToType != null)
                        {
                        var res2 = new ValType((nam0 as SType).RedirectToType);
                        res2.AttachGens(res);
                        return _parseRest(res2, li, i0, ref i, own, p);
                        }

                    return _parseRest(nam, li, i0, ref i, own, p);
                    }
                }
            // Pointer
            if (i + 1 < li.Count && li[i + 1].Typ == CSharpTokenTyp.Delim && li[i + 1].Oper == NOpers.Mult)
                {
                i++;
                if (p != Param.Test && own != null)
                    own.AddError("Type pointers not allowed", li[i]);
                }

            return res;
            }
        }
    }
