/*
 * Answers lookup questions over a type graph: inheritance checks, finding a base reference, and
 * finding variables, nested types, methods by argument list and indexers. Most searches check the
 * type's own Members first, then recurse into base types through their resolved Real, skipping
 * unresolved ones. A depth counter stops after 100 levels, so cyclic inheritance cannot recurse
 * forever.
 */
using System.Collections.Generic;

namespace VelraVex
{
    public static class TypeHelper
    {
        /// <summary>
        /// True if typ is basetyp. When typ is an SType, it is also true if typ shares basetyp's
        /// name and matches its generic count, or if any resolved base type contains basetyp.
        /// </summary>
        public static bool Contains(IType typ, IType basetyp, int lev = 0)
        {
            if (lev > 100 || typ == null) return false;
            if (basetyp == typ) return true;
            if (basetyp.Name == typ.Name && typ is SType)
            {
                if (basetyp.GenParams.Count == ((SType)typ).AlwaysGenericCount) return true;
                if (basetyp is SType && ((SType)typ).AlwaysGenericCount == ((SType)basetyp).AlwaysGenericCount) return true;
            }
            foreach (var b in typ.Basetypes)
            {
                if (b.Real != null)
                {
                    if (Contains(b.Real, basetyp, lev + 1)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the ValType reference itself, not its resolved type, once parentName matches
        /// either the written BaseName or the resolved type's Name. Returns null if the chain is
        /// unresolved.
        /// </summary>
        public static ValType FindInParent(ValType typ, string parentName, int lev = 0)
        {
            if (lev > 100) return null;
            if (parentName == typ.BaseName) return typ;
            if (typ.Real == null) return null;
            if (parentName == typ.Real.Name) return typ;
            foreach (var b in typ.Real.Basetypes)
            {
                var x = FindInParent(b, parentName, lev + 1);
                if (x != null) return x;
            }
            return null;
        }

        public static IVariable FindVar(IType typ, string name)
        {
            return _findVar(typ, name, 0);
        }

        /// <summary>
        /// Within one type, the first member that is a variable named name or named "*" wins, so a
        /// "*" listed earlier shadows an exact match later in Members.
        /// </summary>
        private static IVariable _findVar(IType typ, string name, int lev)
        {
            if (lev > 100) return null;
            foreach (var te in typ.Members)
            {
                if (te is IVariable && ((IVariable)te).Name == name)
                {
                    return (IVariable)te;
                }
                if (te is IVariable && ((IVariable)te).Name == "*")
                {
                    return (IVariable)te;
                }
            }
            foreach (var b in typ.Basetypes)
            {
                if (b.Real != null)
                {
                    var x = _findVar(b.Real, name, lev + 1);
                    if (x != null) return x;
                }
            }
            return null;
        }

		public static IType FindSubtype(IType typ, string name, int gens, int lev = 0)
		{
            if (lev > 100) return null;
            // "this" and "base" resolve only without generic arguments; "base" means the first
            // base type, which may be null if unresolved.
            if (name == "this" && gens == 0) return typ;
            if (name == "base" && gens == 0 && typ.Basetypes.Count > 0) return typ.Basetypes[0].Real;
			foreach (var te in typ.Members)
			{
				if (te is IMemberSubtype && ((IMemberSubtype)te).SubType != null && ((IMemberSubtype)te).SubType.Name == name)
				{
                    // A negative gens accepts any generic arity.
                    if (gens < 0 || ((IMemberSubtype)te).SubType.GenParams.Count == gens) return ((IMemberSubtype)te).SubType;
				}
			}
            // Only the first base type is searched, unlike the other lookups.
            if (typ.Basetypes.Count == 0) return null;
            if (typ.Basetypes[0].Real != null)
            {
                var x = FindSubtype(typ.Basetypes[0].Real, name, gens, lev + 1);
                if (x != null) return x;
            }
            return null;
		}

        /// <summary>
        /// Walks the declared parameters: IsAny on either side accepts the rest, IsAnyOne skips
        /// that position, a missing argument needs a default, and types involving a generic
        /// parameter are not checked. For example, params (int a, int b = 0) with args (int) pass,
        /// while three args fail the final count test.
        /// </summary>
        public static bool CheckParams(IMemberMethod plist, IMemberMethod args, bool strict)
        {
            for (int i = 0; i < plist.ParamsCount; i++)
            {
                var p = plist.GetParam(i);
                if (p == null) return false;
                if (p.IsAny) return true;
                if (p.IsAnyOne) continue;
                if (i >= args.ParamsCount)
                {
                    if (p.DefaultVal == null) return false;
                    continue;
                }
                var a = args.GetParam(i);
                if (a == null) return false;
                if (a.IsAny) return true;
                if (a.IsAnyOne) continue;
                if (a.ValTyp != null && p.ValTyp != null && a.ValTyp.RealGenParam == null && p.ValTyp.RealGenParam == null)
                {
                    if (!ValType.CanImplicitConvert(a.ValTyp, p.ValTyp, strict)) return false;
                }
            }
            if (plist.ParamsCount >= args.ParamsCount) return true;
            return false;
        }

        public static IMemberMethod FindMethodByParams(IType typ, string name, IMemberMethod args, bool strict = false, int lev = 0)
        {
            if (lev > 100 || typ == null) return null;
            // Pass 0 matches with strict conversion and pass 1 retries leniently unless strict was
            // requested, so an exact overload in this type beats a looser one. Base types are
            // searched only after both passes fail.
            for (int i = 0; i < 2; i++)
            {
                if (strict && i > 0) break;
                foreach (var te in typ.Members)
                {
					if (te is IMemberMethod && ((IMemberMethod)te).CheckName(name))
					{
                        var me = (IMemberMethod)te;
                        if (CheckParams(me, args, i == 0))
                        {
                            return me;
                        }
					}
                    if (te is IMemberProperty)
                    {
                        var me = (IMemberProperty)te;
                        // A property matches by its accessor name: the getter for zero arguments,
                        // or the setter for one argument that passes the parameter check.
                        if (args.ParamsCount == 0 && me.GetMethod != null && me.GetMethod.Name == name)
                        {
                            return me.GetMethod;
                        }
                        if (args.ParamsCount == 1 && me.SetMethod != null && me.SetMethod.Name == name)
                        {
                            if (CheckParams(me.SetMethod, args, i == 0)) return me.SetMethod;
                        }
                    }
                }
            }
            foreach (var b in typ.Basetypes)
            {
                if (b.Real != null)
                {
                    var x = FindMethodByParams(b.Real, name, args, strict, lev + 1);
                    if (x != null) return x;
                }
            }
            return null;
        }

        public static IMemberIndexer FindIndexer(IType typ, List<IExpression> args, int lev = 0)
        {
            if (lev > 100) return null;
            foreach (var te in typ.Members)
            {
                var me = te as IMemberIndexer;
                // An indexer needs exactly as many arguments as parameters, each implicitly
                // convertible; the first such indexer in member order is returned.
                if (me != null && args.Count == me.ParamsCount) {
                    bool ok = true;
                    for (int i = 0; i < args.Count; i++) {
                        if (!ValType.CanImplicitConvert(args[i].ValTyp, me.GetParam(i).ValTyp)) { ok = false; break; }
                    }
                    if (ok) return me;
                }
            }
            foreach (var b in typ.Basetypes)
            {
                if (b.Real != null)
                {
                    var x = FindIndexer(b.Real, args, lev + 1);
                    if (x != null) return x;
                }
            }
            return null;
        }
	}
}
