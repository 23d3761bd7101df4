/*
 * A structure node that owns a list of variables and finds them by name. ToString joins the
 * variables' texts with "; ".
 */
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
    public class VariableContainer : StructNode, ICanHasVariables
    {
        public List<IVariable> Vars = new List<IVariable>();
        public VariableContainer(StructNode own) : base(own)
        {
        }

        public override string ToString()
        {
            StringBuilder res = new StringBuilder();

            foreach (IVariable v in Vars)
            {
                if (res.Length > 0)
                    res.Append("; ");
                res.Append(v);
            }

            return res.ToString();
        }

        /// <summary>
        /// A linear scan with an exact name comparison. It returns the first match in list order,
        /// so an earlier duplicate hides a later one, and it returns null when nothing matches.
        /// </summary>
        public IVariable FindVar(string name)
        {
            foreach (IVariable v in Vars)
            {
                if (v.Name == name)
                    return v;
            }
            return null;
        }

    }
}
