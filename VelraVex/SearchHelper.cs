using System.Collections.Generic;
using VelraVex;

namespace VelraVex {

	/// <summary>
	/// The name searches behind RealLinker: types, generic parameters, variables, methods,
	/// namespaces and resources, as seen from a node of the parsed tree. A failed search returns
	/// null and reports nothing; the callers report.
	/// </summary>
	public static class SearchHelper {

		/// <summary>
		/// gen below zero matches any generic parameter count. The name may be dotted or
		/// "alias::Name". Searched in turn: nested types of the enclosing types, the enclosing
		/// namespaces from the innermost out, the using aliases, the whole solution, the usings,
		/// the system types, and at last a nested type of the type that the dotted prefix names.
		/// Without cur only the system types are searched.
		/// </summary>
		public static IType SearchType(string name, int gen, StructNode cur) {
			if(name == null) return null;
			if(cur == null) return SystemHelper.FindType(name, gen, null);
			var orig = name;
			var aliases = cur.Aliases;
			string al;
			int k = name.IndexOf("::");
			if(k > 0 && aliases != null && aliases.TryGetValue(name.Substring(0, k), out al))
				name = al + "." + name.Substring(k + 2);

			for(var t = cur.OwnerType; t != null; t = t.Parent == null ? null : t.Parent.OwnerType) {
				var r = TypeHelper.FindSubtype(t, name, gen);
				if(r != null) return r;
			}
			var segs = name.Split('.');
			for(IStructNode p = cur; p != null; p = p.Parent) {
				if(p is Namespace) {
					var r = _findInNamespace(p as Namespace, segs, 0, gen);
					if(r != null) return r;
				}
			}
			// An alias stands for the whole name or for its first segment.
			k = name.IndexOf('.');
			if(aliases != null && aliases.TryGetValue(k > 0 ? name.Substring(0, k) : name, out al)) {
				name = k > 0 ? al + name.Substring(k) : al;
				segs = name.Split('.');
			}
			var usings = cur.Usings;
			var sol = cur.Sol;
			if(sol != null) {
				var r = _findInNamespaces(sol.Namesps, segs, 0, gen);
				if(r != null) return r;
				if(usings != null) {
					foreach(var us in usings) {
						r = _findInNamespaces(sol.Namesps, (us + "." + name).Split('.'), 0, gen);
						if(r != null) return r;
					}
				}
			}
			var st = SystemHelper.FindType(name, gen, usings);
			if(st != null) return st;
			// The prefix of the name as written, so that an alias such as "using X = X.Y;" cannot
			// recurse for ever.
			k = orig.LastIndexOf('.');
			if(k > 0) {
				var outer = SearchType(orig.Substring(0, k), -1, cur);
				if(outer != null) return TypeHelper.FindSubtype(outer, orig.Substring(k + 1), gen);
			}
			return null;
		}

		/// <summary>
		/// segs[i] names a namespace in nsps; the segments after it lead to a type.
		/// </summary>
		static IType _findInNamespaces(List<Namespace> nsps, string[] segs, int i, int gen) {
			if(i + 1 >= segs.Length) return null;
			foreach(var ns in nsps) {
				if(ns.Name == segs[i]) {
					var r = _findInNamespace(ns, segs, i + 1, gen);
					if(r != null) return r;
				}
			}
			return null;
		}

		/// <summary>
		/// segs from i on name a type inside ns, through child namespaces when more than one is
		/// left.
		/// </summary>
		static IType _findInNamespace(Namespace ns, string[] segs, int i, int gen) {
			if(i + 1 < segs.Length) return _findInNamespaces(ns.Namesps, segs, i, gen);
			foreach(var t in ns.Types) {
				if(t.Name == segs[i] && (gen < 0 || t.GenParams.Count == gen)) return t;
			}
			return null;
		}

		/// <summary>
		/// A generic parameter declared by cur or by any node above it.
		/// </summary>
		public static GenericParameter SearchGenParam(string name, StructNode cur) {
			for(IStructNode p = cur; p != null; p = p.Parent) {
				if(p is ICanHasGenericParams) {
					var gp = (p as ICanHasGenericParams).FindGenParam(name);
					if(gp != null) return gp;
				}
			}
			return null;
		}

		/// <summary>
		/// For the right side of "a.b" the member b of a's type (null when a's type is unknown);
		/// otherwise the nearest declaration seen from it outward: blocks, loop headers, lambda
		/// and method parameters, then the fields of the enclosing types and their bases.
		/// </summary>
		public static IVariable SearchVar(string name, IExpression cur, IStructNode it) {
			var lv = cur == null ? null : cur.SiblingLVal;
			if(lv != null) {
				var vt = lv.ValTyp;
				if(vt == null || vt.Real == null) return null;
				if(vt.Real is ICanHasVariables) return (vt.Real as ICanHasVariables).FindVar(name);
				return TypeHelper.FindVar(vt.Real, name);
			}
			for(var p = it; p != null; p = p.Parent) {
				if(p is ICanHasVariables) {
					var v = (p as ICanHasVariables).FindVar(name);
					if(v != null) return v;
				}
			}
			return null;
		}

		/// <summary>
		/// For the right side of "a.M(...)" the type of a (callers pass a user type as it, and
		/// the node in scope for a system type); a type it is searched alone; otherwise the
		/// enclosing types from the innermost out. The node goes to FindMethod as context, so
		/// extension methods of the solution are found.
		/// </summary>
		public static IMemberMethod SearchMethod(string name, List<IExpression> args, IExpression cur, IStructNode it, bool isLambdaArg) {
			if(it == null) return null;
			var lv = cur == null ? null : cur.SiblingLVal;
			if(lv != null) {
				var vt = lv.ValTyp;
				// A value typed by a generic parameter has the methods of its constraint types.
				if(vt != null && vt.Real == null && vt.RealGenParam != null)
					foreach(var w in vt.RealGenParam.Wheres) { var m = Global.Linker.FindMethod(w.Real, name, args, it, false, 0, isLambdaArg); if(m != null) return m; }
				if(vt == null || vt.Real == null) return null;
				return Global.Linker.FindMethod(vt.Real, name, args, it, false, 0, isLambdaArg);
			}
			// "base(...)" and "this(...)" of a constructor call a constructor of the base type or
			// of the own type.
			if((name == "base" || name == "this") && it.OwnerType != null) {
				var ct = name == "this" ? it.OwnerType : it.OwnerType.Basetypes.Count > 0 ? it.OwnerType.Basetypes[0].Real : null;
				return ct == null ? null : Global.Linker.FindMethod(ct, ".ctor", args, it, true, 0, isLambdaArg);
			}
			if(it is UType) return Global.Linker.FindMethod(it as UType, name, args, it, false, 0, isLambdaArg);
			for(var t = it.OwnerType; t != null; t = t.Parent == null ? null : t.Parent.OwnerType) {
				var m = Global.Linker.FindMethod(t, name, args, it, false, 0, isLambdaArg);
				if(m != null) return m;
			}
			return null;
		}

		/// <summary>
		/// The top namespace of the solution named by the first segment, then its children by the
		/// following ones.
		/// </summary>
		public static IStructNode SearchNamespace(string name, StructNode cur) {
			var sol = cur == null ? null : cur.Sol;
			if(sol == null || name == null) return null;
			var list = sol.Namesps;
			Namespace res = null;
			foreach(var seg in name.Split('.')) {
				res = null;
				foreach(var ns in list) {
					if(ns.Name == seg) { res = ns; break; }
				}
				if(res == null) return null;
				list = res.Namesps;
			}
			return res;
		}

		/// <summary>
		/// A resource of that name from the project of cur's file.
		/// </summary>
		public static IStructNode SearchResource(string name, StructNode cur) {
			var sol = cur == null ? null : cur.Sol;
			if(sol == null) return null;
			var prj = _project(cur);
			foreach(var ns in sol.Namesps) {
				var r = ns.FindResource(name, prj);
				if(r != null) return r;
			}
			return null;
		}

		/// <summary>
		/// The resources class of the project that cur belongs to.
		/// </summary>
		public static IType SearchResourcesType(IType cur) {
			var sn = cur as StructNode;
			var sol = sn == null ? null : sn.Sol;
			if(sol == null) return null;
			var prj = _project(sn);
			foreach(var ns in sol.Namesps) {
				var t = ns.FindResourceType(prj);
				if(t != null) return t;
			}
			return null;
		}

		/// <summary>
		/// The project of the nearest node, from cur up, that knows its file.
		/// </summary>
		static Project _project(StructNode cur) {
			for(IStructNode s = cur; s != null; s = s.Parent) {
				var loc = (s as StructNode) == null ? null : (s as StructNode).Loc;
				if(loc != null && loc.File != null) return loc.File.Project;
			}
			return null;
		}
	}
}
