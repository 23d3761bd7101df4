/*
 * Represents one generic argument: a name that may be bound to a declared generic parameter
 * (RefGen) and to a concrete value type (ValTyp). When the name is unset, it is taken from RefGen.
 * CheckName compares a name against the argument's own name, its parameter and its value type, and
 * Generate emits the value type's code through GenParams.
 */
using System;
using System.Text;

namespace VelraVex
{
    public class GenericArgument
    {
        String m_Name;
        GenericParameter m_RefGen;
        ValType m_ValTyp;

        /// <summary>
        /// Built from a GenericParameter, it takes that parameter's name. Built from another
        /// GenericArgument, it gets a new ValType made from the source's instead of sharing the
        /// reference. Any other input, including null, leaves it empty.
        /// </summary>
        public GenericArgument(Object own = null)
        {
            if (own is GenericParameter)
            {
                this.RefGen = own as GenericParameter;
                this.Name = this.RefGen.Name;
                return;
            }
            var src = own as GenericArgument;
            if (src == null)
                return;
            this.m_Name = src.m_Name;
            this.RefGen = src.RefGen;
            if (src.ValTyp != null)
                this.ValTyp = new ValType(src.ValTyp);
        }

        /// <summary>
        /// Falls back to the referenced parameter's name, then to "?".
        /// </summary>
        public String Name
        {
            get
            {
                if (this.m_Name != null)
                    return this.m_Name;
                if (this.RefGen != null)
                    return this.RefGen.Name;
                return "?";
            }
            set
            {
                this.m_Name = value;
            }
        }

        public GenericParameter RefGen
        {
            get
            {
                return this.m_RefGen;
            }
            set
            {
                // The parameter's name is adopted only when no name is already set, so an explicit
                // name is never overwritten.
                m_RefGen = value;
                if (this.m_Name == null && this.m_RefGen != null)
                    this.m_Name = this.m_RefGen.Name;
            }
        }

        public ValType ValTyp
        {
            get
            {
                return this.m_ValTyp;
            }
            set
            {
                this.m_ValTyp = value;
            }
        }

        public bool IsRealValType
        {
            get
            {
                if (this.m_ValTyp == null)
                    return false;
                if (this.m_ValTyp.Real == null)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Matches a plain base name on ValTyp only when the type has no Real resolution.
        /// </summary>
        public bool CheckName(String name)
        {
            if (this.Name == name)
                return true;
            if (this.RefGen != null && this.RefGen.Name == name)
                return true;
            if (this.ValTyp != null)
            {
                if (this.ValTyp.RealGenParam != null && this.ValTyp.RealGenParam.Name == name)
                    return true;
                if (this.ValTyp.Real == null && this.ValTyp.BaseName == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Produces forms such as "T?" when nothing is bound, or "T-&gt;U = …" when the parameter
        /// name differs.
        /// </summary>
        public override String ToString()
        {
            var sb = new StringBuilder();
            sb.Append(this.Name);
            if (this.RefGen == null && this.ValTyp == null)
                sb.Append("?");
            else if (this.RefGen != null && this.RefGen.Name != this.Name)
                sb.AppendFormat("->{0}", this.RefGen.Name);
            if (this.ValTyp != null)
                sb.AppendFormat(" = {0}", this.ValTyp);
            return sb.ToString();
        }

        public void Generate(StringBuilder res, GenParams pars)
        {
            // A missing type is written into the output as an error message instead of being
            // thrown.
            if (this.ValTyp == null)
            {
                res.AppendFormat("ERROR: type for {0} not defined", this.Name);
                return;
            }
            this.ValTyp.Generate(res, pars);
        }
    }
}
