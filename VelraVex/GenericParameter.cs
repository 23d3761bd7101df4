/*
 * Models a named generic parameter with a list of constraint types, renders it as text for
 * display, and emits its declaration for Java or C# output.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelraVex
{
    public class GenericParameter
    {
        public string Name;
        public List<ValType> Wheres = new List<ValType>();
        /// <summary>
        /// Set while ToString runs, so a constraint that prints this parameter again gets a marker
        /// instead of endless recursion.
        /// </summary>
        private bool m_Recurse;

        public GenericParameter(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            if (Wheres.Count == 0) return Name;
            if (m_Recurse) return string.Format("{0} (+RESURSE!!!)", Name);
            m_Recurse = true;
            var sb = new StringBuilder();
            sb.AppendFormat("{0} where", Name);
            foreach (var w in Wheres)
            {
                sb.AppendFormat(" {0}", w.ToString());
            }
            m_Recurse = false;
            return sb.ToString();
        }

        /// <summary>
        /// Java gets the name, then "extends" and the constraints joined by " &amp; "; C# gets only
        /// the name; other languages get nothing appended.
        /// </summary>
        public void Generate(StringBuilder res, GenParams pars)
        {
            if (pars.Lang == TargetLang.Java)
            {
                res.Append(Name);
                if (Wheres.Count > 0)
                {
                    res.Append(" extends ");
                    foreach (var w in Wheres)
                    {
                        if (w != Wheres[0]) res.Append(" & ");
                        w.Generate(res, pars);
                    }
                }
            }
            else if (pars.Lang == TargetLang.CSharp)
            {
                res.Append(Name);
            }
        }
    }
}
