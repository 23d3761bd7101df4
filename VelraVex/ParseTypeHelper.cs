/*
 * Builds a UserType from a token list for one class, struct, enum, interface or delegate
 * declaration, starting at its keyword. It first walks backward over attributes, modifiers,
 * partial and static to find where the declaration really begins, and reads doc comments from the
 * comments attached to that token. A delegate's signature is parsed as a single method renamed
 * call. The other kinds read a name, generic parameters, base types and where constraints, then
 * members through ParseMemberHelper up to the closing brace. The caller's index is advanced in
 * place, and errors are reported on the owner node.
 */
using System.Collections.Generic;
namespace VelraVex
{
    internal static class ParseTypeHelper
    {
        /// <summary>
        /// Returns null with no error when i is not on one of the five type keywords. On success i
        /// is left on the closing '}' of the body, or on the ';' that ends a delegate. Failures
        /// after the keyword go through own.AddError. Most of them return null, but a failure
        /// inside a where clause or a member returns the partly filled type.
        /// </summary>
        public static UserType Parse(List<CSharpToken> li, ref int i,
            StructNode own, ProjectFile code)
        {
            if (i >= li.Count) return null;
            CSharpToken lit = li[i];
            if (lit.Typ != CSharpTokenTyp.Keyword) return null;
            if (lit.Val != "class" && lit.Val != "struct" &&
                lit.Val != "enum" &&
                lit.Val != "interface" && lit.Val != "delegate") return null;
            UserType cla = new UserType(own)
            {
                Typ = TypeKind.Class
            };
            cla.Locs.Add(new MFilePos(li[i]));
            if (lit.Val == "interface")
                cla.Typ = TypeKind.Interface;
            else if (lit.Val == "struct")
                cla.Typ = TypeKind.Struct;
            else if (lit.Val == "delegate")
                cla.Typ = TypeKind.Delegate;
            else if (lit.Val == "enum")
                cla.Typ = TypeKind.Enum;
            // firsti and first track the earliest token that still belongs to the declaration.
            // They start on the keyword and move back as prefixes are found.
            int firsti = i;
            CSharpToken first = li[i];
            for (int j = i - 1; j >= 0; j--)
            {
                CSharpToken t = li[j];
                // An attribute is skipped as a whole by searching back to the nearest '[';
                // brackets nested inside it are not counted. With no '[' before it, the
                // declaration is rejected.
                if (t.IsToken(']'))
                {
                    j--;
                    for (; j >= 0; j--)
                    {
                        if (li[j].IsToken('['))
                            break;
                    }
                    if (j < 0)
                    {
                        own.AddError("Bad attributes", li[i]);
                        return null;
                    }
                    firsti = j;
                    first = li[firsti];
                    continue;
                }
                MemberModifier m = t.Modif;
                if (m != MemberModifier.No)
                {
                    cla.Modifs |= m;
                    firsti = j;
                    first = li[firsti];
                    continue;
                }
                // partial and static reach this test only when Modif gives No for them. They
                // extend the start of the declaration but are not recorded on the type.
                if (t.Val == "partial" || t.Val == "static")
                {
                    firsti = j;
                    first = li[firsti];
                    continue;
                }
                // Any other token ends the backward scan.
                break;
            }
            if (first != null)
            {
                // Comments are read from the first token of the whole declaration because
                // GetTokens attaches ignored tokens to the token that follows them. For
                // `[Serializable] public class A` that token is the '['.
                List<DocumentationComment> comms = ParseMiscHelper.ParseDocComments(first.Comments);
                if (comms != null)
                    cla.DocComments.AddRange(comms);
                if (cla.Lang == TargetLang.Rust)
                    cla.TargetLangAttrs = ParseMiscHelper.ParseTargetLangAttrs(first.Comments, cla.Lang);
            }

            // bi keeps the keyword position for error messages after i moves on.
            int bi = i;
            i++;
            if (cla.Typ == TypeKind.Delegate)
            {
                // With no class name given, the rest of the declaration is parsed as exactly one
                // method. For `delegate T Conv<T>(int x);` the type is named Conv, takes over
                // whatever generic parameters the method parsed, and keeps the method under the
                // name call.
                List<UserMember> methls = ParseMemberHelper.Parse(li, ref i, null, cla);
                if (methls == null || methls.Count != 1 || !(methls[0] is UserMethod))
                {
                    own.AddError("Bad delegate", li[bi]);
                    return null;
                }
                cla.Members.Add(methls[0]);
                cla.Name = (methls[0] as UserMethod).Name;
                (methls[0] as UserMethod).Name = "call";
                foreach (GenericParameter g in (methls[0] as UserMethod).GenParams)
                    cla.GenParams.Add(g);
                (methls[0] as UserMethod).GenParams.Clear();
                // The member parse must leave i on the terminating ';', and i stays there on
                // return.
                if (i >= li.Count || !li[i].IsToken(';'))
                {
                    own.AddError("Bad delegate", li[bi]);
                    return null;
                }
                return cla;
            }
            if (i >= li.Count || li[i].Typ != CSharpTokenTyp.Name)
            {
                own.AddError("Bad class", li[bi]);
                return null;
            }
            cla.Name = li[i].Val;
            i++;
            if (i >= li.Count)
            {
                own.AddError("Bad class", li[bi]);
                return null;
            }
            // Generic parameters are read only when '<' is followed by a name or by in or out. A
            // variance word is skipped when a name follows it, and each name must be followed by
            // ',' or '>'. For `<in T, out U>`, GenParams becomes T, U and i ends just past the
            // '>'.
            if (i + 2 < li.Count && li[i].IsToken('<') && (li[i + 1].Typ == CSharpTokenTyp.Name || li[i + 1].Val == "in" || li[i + 1].Val == "out"))
            {
                i++;
                while (i < li.Count - 1)
                {
                    if (li[i + 1].Typ == CSharpTokenTyp.Name)
                    {
                        if (li[i].Val == "in" || li[i].Val == "out")
                            i++;
                    }
                    if (li[i].Typ == CSharpTokenTyp.Name)
                    {
                        cla.GenParams.Add(new GenericParameter(li[i].Val));
                        i++;
                        if (li[i].IsToken('>'))
                        {
                            i++;
                            break;
                        }
                        if (!li[i].IsToken(','))
                        {
                            own.AddError("Bad generic alias", li[i]);
                            return null;
                        }
                    }
                    i++;
                }
            }
            if (i >= li.Count)
            {
                own.AddError("Bad class", li[bi]);
                return null;
            }
            // Basetypes, as `: base1, base2 <T> , base3`
            // e.g. `class Test : BaseClass<Complex>.NestedClass<int, bool>`
            if (i + 1 < li.Count && li[i].IsToken(':'))
            {
                i++;
                while (i < li.Count)
                {
                    // Each name or keyword other than where starts a base type, and commas are
                    // stepped over. Any other token, such as '{' or where, ends the list with i
                    // left on it.
                    if ((li[i].Typ == CSharpTokenTyp.Name ||
                        li[i].Typ == CSharpTokenTyp.Keyword) && li[i].Val != "where")
                    {
                        ValType tmp = ParseValueTypeHelper.Parse(li, ref i, cla, ParseValueTypeHelper.Param.First);
                        if (tmp == null) break;
                        cla.Basetypes.Add(tmp);
                    }
                    else if (!li[i].IsToken(','))
                        break;
                    i++;
                }
            }

            // nm is the type name without a dotted prefix, for example Inner from Outer.Inner, and
            // member parsing receives it as the class name. A name that starts with '.' is left
            // whole because pos must be above 0.
            string nm = cla.Name;
            int pos = nm.LastIndexOf('.');
            if (pos > 0)
                nm = nm.Substring(pos + 1);
            // Where in generic (specifying as limit of GenericParameter)
            // e.g. where T : generic
            while (i < li.Count && li[i].Val == "where" && i + 4 < li.Count && li[i + 2].IsToken(':') && (li[i + 3].Typ == CSharpTokenTyp.Name || li[i + 3].Typ == CSharpTokenTyp.Keyword))
            {
                // Each pass of the enclosing loop handles one `where T :` clause, so several
                // clauses in a row are read in turn. i moves from where to the parameter name.
                i++;
                string alias = li[i].Val;
                GenericParameter gen = cla.FindGenParam(alias);
                // A where that names a parameter the type did not declare stops parsing here. The
                // type built so far is returned, with i left inside the clause.
                if (gen == null)
                {
                    own.AddError(string.Format("Generic '{0}' not found in class", alias), li[i]);
                    return cla;
                }
                i++;
                if (!li[i].IsToken(':'))
                {
                    own.AddError("Bad generic 'where'");
                    return cla;
                }
                i++;
                while (i + 2 < li.Count)
                {
                    int last = i;
                    // new() spans three tokens and class or struct one, and none of them adds to
                    // Wheres. Any other constraint is parsed as a type into last and stored. So
                    // `where T : IComparable<T>, new()` gives T one entry.
                    if (li[i].Val == "new" && li[i + 1].IsToken('(') && li[i + 2].IsToken(')'))
                        last = i + 2;
                    else if (li[i].Val=="class"||li[i].Val=="struct")
                        last = i;
                    else
                        {
                        ValType wvt = ParseValueTypeHelper.Parse(li, ref last, cla, ParseValueTypeHelper.Param.First);

                        if (wvt == null)
                        {
                            own.AddError("Bad where value", li[i]);
                            return cla;
                        }
                        gen.Wheres.Add(wvt);
                    }
                    // i steps past the constraint. The clause goes on only when a ',' is followed
                    // by a name or keyword.
                    i = last + 1;
                    if (!li[i].IsToken(',') || (li[i + 1].Typ != CSharpTokenTyp.Name && li[i + 1].Typ != CSharpTokenTyp.Keyword))
                        break;
                    i++;
                }
            }
            // The opening brace is optional; members are read from wherever i now stands.
            if (i < li.Count && li[i].IsToken('{')) i++;
            // for enumeration
            if (cla.Typ == TypeKind.Enum && cla.Basetypes.Count == 0)
                cla.Basetypes.Add(new ValType("int"));
            for (; i < li.Count; i++)
            {
                // close curve bracket as close class declarity
                if (li[i].IsToken('}'))
                {
                    // A type named Resources whose parent is a namespace named Properties is
                    // flagged as a resource class when its body closes.
                    if (cla.Name == "Resources")
                    {
                        if (cla.Parent is Namespace)
                        {
                            if ((cla.Parent as Namespace).Name == "Properties")
                            {
                                cla.IsResource = true;
                            }
                        }
                    }
                    return cla;
                }
                if (li[i].IsIgnored)
                    continue;
                if (li[i].IsToken(';'))
                    continue;
                // Member parsing works on the copy j, and after i = j the loop's i++ moves to the
                // token after the point where it stopped. An enum body is still walked this way so
                // that i passes each entry, but the results are not added to Members.
                int j = i;
                List<UserMember> members = ParseMemberHelper.Parse(li, ref j, nm, cla);
                if (members == null)
                {
                    own.AddError("Bad class member", li[i]);
                    return cla;
                }
                i = j;
                if (cla.Typ != TypeKind.Enum)
                {
                    foreach (UserMember ui in members)
                        cla.Members.Add(ui);
                }
            }
            // Running out of tokens before a '}' is an error, reported at the declaration's first
            // token, attribute or modifier included.
            own.AddError("Bad class, no close '}'", li[firsti]);
            return null;
        }
    }
}
