/*
 * Builds table-of-contents entries for documented types and members. The constructor takes the
 * title, class and member names and search keywords from an IHasDocumentation source. HtmlUrl
 * gives the topic page the entry links to, and CompareTo sorts entries by title.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraVex
{
    class TocItem : IComparable<TocItem>
    {     
        public int Index;
        public string Title;
        public string DocIdentity;
        public string ClassName;
        public string TargetClassName;
        public string MemberName;
        public string TargetMemberName;

        IHasDocumentation m_Src;

        public string HtmlUrl
        {
            get
            {
                if (m_Src is UserType)
                {
                    return string.Format("topic_{0}_{1}.html", DocIdentity, (m_Src as UserType).Tag);
                }
                else if (m_Src is UserMethod)
                {
                    return string.Format("topic_{0}_{1}.html", DocIdentity, (m_Src as UserMethod).Tag);
                }
                else
                {
                    // Any source that is neither a UserType nor a UserMethod is cast to UserMember
                    // and linked to its parent type's page, with MemberName as the anchor. For
                    // example, a property "Size" whose parent has Tag 7 and DocIdentity "a" gives
                    // "topic_a_7.html#Size".
                    return string.Format("topic_{0}_{1}.html#{2}", DocIdentity, ((m_Src as UserMember).Parent as UserType).Tag, MemberName);
                }                
            }
        }


        public override string ToString()
        {
            return m_Src.ToString();
        }


        public List<string> Keywords = new List<string>();

        public TocItem(IHasDocumentation d, string docId)
        {
            m_Src = d;
            DocIdentity = docId;
            UserType ut = d as UserType;
            UserMember um = d as UserMember;

            if (um != null)
            {
                ut = um.Parent as UserType;

                string tname = um.TargetName;
                // C# operator overloads get the operator's mnemonic appended to the target name,
                // so the title shows which operator is overloaded.
                if (ut.Lang == TargetLang.CSharp && um is UserMethod && (um as UserMethod).OverlayOperator != NOpers.Undefined)
                {
                    tname = string.Format("{0}{1}", um.TargetName, ExpressionOper._getOperMnem((um as UserMethod).OverlayOperator, TargetLang.CSharp));
                }

                // The middle word is a Russian label for method, property or field, chosen by the
                // member's runtime type.
                Title = string.Format("{0} - {1} {2}", tname,
                    um is UserMethod ? "метод" : um is UserProperty ? "свойство" : "поле",
                    ut.TargetName);

                ClassName = ut.Name;
                TargetClassName = ut.TargetName;
                MemberName = um.Name;
                TargetMemberName = um.TargetName;

                Keywords.Add(um.TargetName.ToLower());
                AddComments(d.DocComments);
            }
            else if (ut != null)
            {
                Title = string.Format("{0}{1}", ut.TargetName, ut.Typ == TypeKind.Enum ? " - перечисление" : (ut.Typ == TypeKind.Interface ? " - интерфейс" : " - класс"));
                Keywords.Add(ut.TargetName.ToLower());
                AddComments(ut.DocComments);
                ClassName = ut.Name;
                TargetClassName = ut.TargetName;
            }
        }

        public void AddComments(List<DocumentationComment> comms)
        {
            // A null list adds no keywords, so the entry keeps only its name keyword.
            if (comms == null) return;

            foreach (DocumentationComment dc in comms)
            {
                if (dc.Text == null || dc.Typ == DocumentationCommentType.Undefined)
                {
                    continue;
                }

                int i;
                char ch;
                // Scans for identifier-like words: each starts with a letter or underscore and
                // goes on through letters, digits and underscores. For "Gets the_value2 x", this
                // yields "gets" and "the_value2".
                for (i = 0; i < dc.Text.Length; i++)
                {
                    ch = dc.Text[i];
                    if (char.IsLetter(ch) || ch == '_')
                    {
                        int j = i + 1;
                        for (; j < dc.Text.Length; j++)
                        {
                            ch = dc.Text[j];
                            if (!char.IsLetterOrDigit(ch) && ch != '_') break;
                        }

                        string s = dc.Text.Substring(i, j - i).ToLower();

                        // Words of two characters or fewer, such as "x" or "of", are dropped, and
                        // duplicates are skipped.
                        if (s.Length > 2 && !Keywords.Contains(s))
                        {
                            Keywords.Add(s);
                        }

                        // Setting i to j, plus the loop's increment, also skips the non-identifier
                        // character that ended the word.
                        i = j;
                    }
                }
            }
        }

        #region IComparable<TocItem> Members

        public int CompareTo(TocItem other)
        {
            // Compares titles with culture-sensitive ordering; a null Title sorts before any
            // non-null one.
            return string.Compare(Title, other.Title);
        }

        #endregion
    }
}
