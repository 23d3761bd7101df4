/*
 * Wraps a SysField and a SysMethod for C# output, emitting each member under its own source name.
 * The field writes its owner prefix and then its name. The method writes its name, or nothing for
 * a constructor, followed by the arguments, each with ref or out taken from the matching declared
 * parameter. Method calls are never ignored, need no resources and get no checks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelraVex
{
    class SysCSharpTargetField: ITargetField, ITargetNameable
    {
        SysField m_Source;

        public SysCSharpTargetField(SysField f)
        {
            m_Source = f;
        }

        public string TargetName {
            get {
                return m_Source.Name;
            }
        }
        public void GenerateCall(StringBuilder res, GenParams pars)
        {
            m_Source.GenerateOwner(res, pars);
            res.Append(m_Source.Name);
        }
    }

    class SysCSharpTargetMethod : ITargetMethod, ITargetNameable
    {
        SysMethod m_Source;
        public SysCSharpTargetMethod(SysMethod m)
        {
            m_Source = m;
        }

        public bool Ignored {
            get { return false; }
        }

        public VelraVex.RustRefType RefTyp {
            get { return VelraVex.RustRefType.Ref; }
        }

        public void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
        {
            if (m_Source.Name == ".ctor") {
                // For a constructor a trailing '.' is removed so the parenthesis follows directly,
                // e.g. a buffer ending X. becomes X(; the buffer must not be empty here.
                if (res[res.Length - 1] == '.')
                    res.Length -= 1;
            } else {
                res.Append(m_Source.Name);
            }
            res.Append("(");
            for (int i = 0; i < args.Count; i++) {
                if (i > 0)
                    res.Append(", ");
                var par = m_Source.GetParam(i);
                // When GetParam returns null, the argument is written without a modifier.
                if (par != null) {
                    if (par.IsRef) {
                        res.Append("ref ");
                    } else if (par.IsOut) {
                        res.Append("out ");
                    }
                }
                args[i].Generate(res, pars);
            }
            res.Append(")");
        }

        public void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
        {
        }

        public bool UseResources {
            get { return false; }
        }

        public string TargetName {
            get {
                return m_Source.Name;
            }
        }
    }
}
