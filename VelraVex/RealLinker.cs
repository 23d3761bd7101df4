/*
 * Resolves type names, methods, namespaces and resources against the parsed structure tree for the
 * Linker interface, mostly by forwarding to SearchHelper, SystemHelper and ParseMiscHelper.
 * LinkValType binds a ValType first to an enclosing generic parameter, then to a real type, and
 * then checks the generic argument count. FindMethod searches a type's own members, then extension
 * methods registered on the enclosing Solution, then base types, then the object type. The
 * remaining members create fields and types, adjust Program/Main modifiers, write Python type
 * hints and forward per-language save calls.
 */
using System.Collections.Generic;
using VelraVex;

namespace VelraVex {
	using System.Text;

	public class RealLinker : Linker {

		/// <summary>
		/// Cached object type, filled on the first read of ObjectType; a failed lookup leaves it
		/// null, so the lookup is repeated on the next read.
		/// </summary>
		private IType m_Object;
		public string GetEngineVersion() {
			return Engine.Version;
		}
		public IType ObjectType {
			get {
				if(m_Object == null) m_Object = SystemHelper.FindType("object", 0, null);
				return m_Object;
			}
		}
		/// <summary>
		/// The owner goes through an as-cast, so a node that is not a StructNode reaches UserField
		/// as null.
		/// </summary>
		public IMemberField CreateMemberField(IStructNode own, ValType vt, string name, string targetName) {
			var res = new UserField(own as StructNode);
			res.ValTyp = vt;
			res.Name = name;

			res.TargetName = targetName;
			return res;
		}
		public ValType CreateWrapperType(ValType wt, TargetLang lang) {
			return SystemHelper.CreateWrapperType(wt, lang);
		}
		public IExpression ParseDollarString(IStructNode own, string Val) {
			return ParseMiscHelper.ParseDollarString(own, Val);
		}
		/// <summary>
		/// 只Link自己用到的类型，不链接成员变量的类型
		/// </summary>
		public void LinkValType(ValType vt, object cur0, bool test = false) {
			var cur = cur0 as StructNode;
			
			var p = cur as IStructNode;
			// Walks from cur up the Parent chain, and the first enclosing node that declares a
			// generic parameter named vt.BaseName wins. For example, T inside a class declared
			// with parameter T returns here without setting Real or reporting an error.
			while(p != null) {
				if(p is ICanHasGenericParams) {
					vt.RealGenParam = (p as ICanHasGenericParams).FindGenParam(vt.BaseName);
					if(vt.RealGenParam != null) return;
				}
				p = p.Parent;
			}
			
			// A ValType that already holds Real but has no name only gets its name filled in here;
			// the generic count check below still runs.
			if(vt.Real != null && vt.BaseName == null) {
				vt.BaseName = vt.Real.Name; //给初始类型赋BaseName
			}
			else {
				// RustObjectName takes priority over BaseName as the search key, and the arity
				// passed is GenArgs.Count.
				if(vt.RustObjectName != null) {
					vt.Real = SearchHelper.SearchType(vt.RustObjectName, vt.GenArgs.Count, cur);
				}
				else {
					vt.Real = SearchHelper.SearchType(vt.BaseName, vt.GenArgs.Count, cur);
				}
				if(vt.Real == null) {
					vt.RealGenParam = SearchHelper.SearchGenParam(vt.BaseName, cur);
					if(vt.RealGenParam != null) return;
				}
			}
			// In test mode, or when there is no StructNode to report on, the error is suppressed.
			if(vt.Real == null && !test && cur != null)
				cur.AddError(string.Format("Can't link type '{0}'", vt.BaseName ?? "null"));
			if(vt.GenArgs.Count == 0 || vt.Real == null) return;
			// On a mismatch Real is cleared, so callers see the type as unlinked. For example, one
			// argument against a two-parameter type.
			if(vt.Real.GenParams.Count != vt.GenArgs.Count) {
				if(!test && cur != null)
					cur.AddError("Generics count not equal");
				vt.Real = null;
			}
		}
		
		public IType SearchType(string name, int gen, IStructNode cur) {
			return SearchHelper.SearchType(name, gen, cur as StructNode);
		}

		public IStructNode SearchResource(string name, IStructNode cur) {
			return SearchHelper.SearchResource(name, cur as StructNode);
		}
		/// <summary>
		/// Collects the file names of every resource in the namespace that directly contains the
		/// type, skipping entries without a file name. Returns null when the type is not a
		/// UserType, its parent is not a Namespace, or that namespace has no resources.
		/// </summary>
		public List<string> GetResourceTypeFileNames(IType rsTyp) {
			var rst = rsTyp as UserType;
			if(rst == null) return null;
			var rsnsp = rst.Parent as Namespace;
			if(rsnsp == null || rsnsp.Resources == null) return null;
			var res = new List<string>();
			foreach(var kv in rsnsp.Resources) {
				if(kv.Value.FileName != null)
					res.Add(kv.Value.FileName);
			}
			return res;
		}
		
		public IVariable SearchVar(string name, IExpression cur, IStructNode it) {
			return SearchHelper.SearchVar(name, cur, it);
		}
		
		public IMemberMethod FindMethod(IType typ, string name, List<IExpression> args, object cur0, bool ignoreBase = false, int lev = 0, bool isLambdaArg = false) {
			if(typ == null) return null;
			var cur = cur0 as StructNode;
			// Caps the recursion through base types at 100 levels.
			if(lev > 100) return null;
			// The first pass passes true to the argument check and the second pass passes false. A
			// method matched in pass 0 therefore wins over one that matches only in pass 1,
			// whatever the member order.
			for(int pass = 0; pass < 2; ++pass) {
				foreach(var mem in typ.Members) {
					if(mem is IMemberMethod && (mem as IMemberMethod).CheckName(name)) {
						var im = mem as IMemberMethod;
						// A null argument list means a lookup by name only, and the first method
						// with that name is returned.
						if(args == null) {
							return im;
						}
						// Static constructors are never matched by arguments; the empty branch
						// skips them.
						if(mem.IsStatic && mem is UserMethod && (mem as UserMethod).IsConstructor) {
						}
						else if(MethodArgument.CheckArgs(im, args, pass == 0, isLambdaArg)) {
							return im;
						}
					}
				}
			}
			// A zero-argument MemberwiseClone on a user type is created on demand when no such
			// member exists.
			if(name == "MemberwiseClone" && args.Count == 0 && typ is UserType) {
				return (typ as UserType).AddMemberwiseClone();
			}
			
			//找扩展方法
			for(var own = cur as IStructNode; own != null; own = own.Parent) {
				// Only the first Solution found while walking up from cur is consulted. If it has
				// no extension list for typ, the break ends the extension search.
				if(!(own is Solution)) continue;
				if(!(own as Solution).Extensions.TryGetValue(typ, out var flds)) break;
				for(var pass = 0; pass < 2; ++pass) {
					foreach(var im in flds) {
						if(im.CheckName(name)) {
							if(args == null) return im;
							int i = 0;
							// Parameter 0 of an extension method is the extended instance, so
							// parameter i+1 is compared with args[i].
							for(; i < im.ParamsCount - 1; ++i) {
								var par = im.GetParam(i + 1);
								if(par == null) break;
								// A parameter marked IsAny accepts the call at once, whatever
								// arguments follow.
								if(par.IsAny) {
									return im;
								}
								// A missing argument is accepted for a lambda argument; otherwise
								// it needs a default value, and the loop goes on checking.
								if(i >= args.Count) {
									if(isLambdaArg) { return im; }
									if(par.DefaultVal == null) break;
								}
								else if(!par.IsAnyOne && args[i].ValTyp != null && par.ValTyp != null)
								{
									// A null literal fits only non-primitive parameter types.
									if(args[i] is ExpressionNull) {
										if(!par.ValTyp.IsStdPrimitive) continue;
										break;
									}
									
									if(!ValType.CanImplicitConvert(args[i].ValTyp, par.ValTyp, pass == 0)) {
										break;
									}
								}
							}
							// A match requires every parameter to have been checked. An exact
							// count matches in either pass, while fewer arguments relying on
							// defaults match only in pass 1. Example: ParamsCount 3 with the last
							// parameter defaulted and 1 argument gives i = 2 and args.Count 1 < 2,
							// so it is accepted in pass 1. Extra arguments never match.
							if(i == im.ParamsCount - 1) {
								if(args.Count == i) return im;
								if(pass == 1 && args.Count < i) return im;
							}
						}
					}
				}
			}
			
			// With ignoreBase set, base types and the object fallback are skipped.
			if(ignoreBase) return null;
			// Base types are searched depth-first in declaration order, with lev increased by one.
			foreach(var bt in typ.Basetypes) {
				if(bt.Real != null) {
					var m = FindMethod(bt.Real, name, args, cur, false, lev + 1, isLambdaArg);
					if(m != null) return m;
				}
			}
			// Non-system types fall back to object members, then to RustStaticType, both with
			// ignoreBase set so neither recurses further.
			if(!typ.IsSystem) {
				var m = FindMethod(ObjectType, name, args, cur, true, lev, isLambdaArg);
				if(m != null) return m;
				if(typ is UserType && (typ as UserType).RustStaticType != null) {
					return FindMethod((typ as UserType).RustStaticType, name, args, cur, true, lev, isLambdaArg);
				}
			}
			return null;
		}
		
		public IType CreateDefResourceType() {
			var res = new UserType(null);
			res.IsResource = true;
			res.Name = "Resources";
			res.TargetName = "Resources";
			res.Modifs = MemberModifier.Public;
			return res;
		}
		
		public IType CreateUserType(IStructNode own, string name, string targetname) {
			var res = new UserType(own as StructNode);
			res.Name = name;
			res.TargetName = targetname;
			return res;
		}
		
		public IStructNode SearchNamespace(string name, IStructNode cur) {
			return SearchHelper.SearchNamespace(name, cur as StructNode);
		}
		public object ParseNamespace(object file0, List<string> ignoredNs, IStructNode own) {
			return ParseMiscHelper.ParseNamespace(file0, ignoredNs, own);
		}
		/// <summary>
		/// Types whose name ends in "Program" become public, and each Main becomes public static,
		/// except for Rust. The type is marked IsProgramMain and every enclosing Namespace gets
		/// ContainsExe. Other non-Rust types with no access modifier default to Protected.
		/// </summary>
		public void CorrectExe(UType typ0, IStructNode nsp) {
			var typ = typ0 as UserType;
			if(typ.Name.EndsWith("Program")) {
				if(typ.Lang != TargetLang.Rust) {
					typ.Modifs &= ~MemberModifier.Protected;
					typ.Modifs &= ~MemberModifier.Private;
					typ.Modifs |= MemberModifier.Public;
				}
				foreach(var mb in typ.Members) {
					if(mb is UserMethod && (mb as UserMethod).Name == "Main") {
						var mm = mb as UserMethod;
						if(typ.Lang != TargetLang.Rust) {
							mm.Modifs &= ~MemberModifier.Protected;
							mm.Modifs &= ~MemberModifier.Private;
							mm.Modifs |= MemberModifier.Public;
							mm.Modifs |= MemberModifier.Static;
						}
						typ.IsProgramMain = true;
						// The walk stops at the first parent that is not a Namespace.
						for(var nmsp = nsp as Namespace; nmsp != null; nmsp = nmsp.Parent as Namespace)
							nmsp.ContainsExe = true;
					}
				}
			}
			else {
				if(typ.Lang != TargetLang.Rust && (typ.Modifs & (MemberModifier.Public | MemberModifier.Private | MemberModifier.Protected)) == 0) typ.Modifs |= MemberModifier.Protected;
			}
		}

		public void SaveAllPy(string basePath, List<string> outFiles, string stdns) {
			SystemHelper.SaveAllPython(basePath, outFiles, stdns);
		}
		public void SaveAllJava(string basePath, List<string> outFiles, string stdns, bool outBom) {
			SystemHelper.SaveAllJava(basePath, outFiles, stdns, outBom);
		}
		public void SaveAllPHP(string basePath, List<string> outFiles, string stdns) {
			SystemHelper.SaveAllPHP(basePath, outFiles, stdns);
		}
		public void SaveAllJS(string basePath, List<string> outFiles, string stdns) {
			SystemHelper.SaveAllJS(basePath, outFiles, stdns);
		}
		public void SaveAllRust(string basePath, List<string> outFiles, string stdns) {
			SystemHelper.SaveAllRust(basePath, outFiles, stdns);
		}

		public void GeneratePyDoc(ValType ty, StringBuilder res, GenParams pars, bool isDocStrings) {
			// The checks run in order and the first match wins, so string, char, bool and real
			// numerics are mapped before the IsNumeric check that yields int.
			if(ty.BaseName == "void") { pars.OutHilightString(res, "None"); return; }
			if(ty.IsEvent) { pars.OutHilightString(res, "list"); return; }
			if(ty.IsStdString) { pars.OutHilightString(res, "str"); return; }
			if(ty.IsStdChar) { pars.OutHilightString(res, "'char'"); return; }
			if(ty.IsBoolean) { pars.OutHilightString(res, "bool"); return; }
			if(ty.IsRealNumeric) { pars.OutHilightString(res, "float"); return; }
			if(ty.IsNumeric) { pars.OutHilightString(res, "int"); return; }
			var avt = ty.GetArrayItemType();
			// Arrays, types with an item type, and system types whose Python name is list are
			// handled here. Byte items give bytearray and unresolved items give list; otherwise
			// typing.List is written with the item type recursively, e.g. int[] gives
			// typing.List[int].
			if(ty.ArrayDim > 0 || avt != null || ty.Real is SType && ((ty.Real as SType).GetTargetName(TargetLang.Python, false) == "list")) {
				if(avt != null && avt.IsStdByte) {
					pars.OutHilightString(res, "bytearray"); return;
				}
				if(avt == null || avt.Real == null) {
					pars.OutHilightString(res, "list"); return;
				}
				pars.AddLib("typing");
				pars.OutHilightString(res, "typing.List"); res.Append("[");
				GeneratePyDoc(avt, res, pars, isDocStrings); res.Append("]");
				return;
			}
			// An unresolved type is written as its raw BaseName.
			if(ty.Real == null) { res.Append(ty.BaseName); return; }
			var stp = ty.Real as SType;
			if(stp != null) {
				stp.AddLib(pars);
				if(ty.IsIgnorable(TargetLang.Python) || stp.GetTargetName(TargetLang.Python, true) == null) { pars.OutHilightString(res, "object"); return; }
			}
			else if(ty.Real is UserType) {
				// User types are quoted unless isDocStrings is set. In documentation mode a user
				// type other than the current one, with a string Tag, becomes a link to its topic
				// page.
				if(!isDocStrings) res.Append('\'');
				var utp = ty.Real as UserType;
				if(pars.DocIdentity != null && pars.CurType != utp && utp.Tag is string)
					res.AppendFormat("<a target=\"_top\" href=\"topic_{0}_{1}.html\" onclick=\"this.target='';return true;\">{2}</a>", pars.DocIdentity, utp.Tag, utp.TargetName);
				else
					res.Append(utp.TargetName);
				if(!isDocStrings) res.Append('\'');
				return;
			}
			// Any other real type writes its own reference.
			ty.Real.GenerateRefFromValType(ty, res, pars);
		}
		
		public IMemberMethod SearchMethod(string name, List<IExpression> args0, IExpression cur, IStructNode it, bool isLambdaArg = false) {
			return SearchHelper.SearchMethod(name, args0, cur, it, isLambdaArg);
		}
		
		public IType SearchResourcesType(IType cur) {
			return SearchHelper.SearchResourcesType(cur);
		}

		
		/// <summary>
		/// Returns every type in the solution's namespaces whose source file belongs to the same
		/// project as curType. Returns null when curType lacks a location, file, project or
		/// solution.
		/// </summary>
		public List<IType> GetAssemblyTypes(IType curType) {
			var typ = curType as UserType;
			if(typ == null || typ.Loc == null || typ.Loc.File == null || typ.Loc.File.Project == null) return null;
			var sol = typ.Sol;
			if(sol == null) return null;
			
			var nl = new List<IType>();
			var res = new List<PType>();
			foreach(var nsp in sol.Namesps) {
				nsp.GetAllTypes(res, false);
			}
			foreach(var tp in res) {
				if((tp as UserType).Loc != null && (tp as UserType).Loc.File != null
				   && (tp as UserType).Loc.File.Project == typ.Loc.File.Project)
					nl.Add(tp as IType);
			}
			return nl;
		}
	}
}
