/*
 * Compares method signatures, finds members by target name and builds this type's static
 * constructor. It also collects the script types this type imports, lists its inheritable methods,
 * writes a C# declaration, and creates handler wrapper types. CalcScriptImportTypes fills
 * m_ScriptUsedTypes through _addScriptType, which drops this type and, outside Rust, replaces a
 * type with its root type. Only base types and constructor-used types that were kept are promoted
 * to m_ScriptUsedTypes1. RegisterHandler and RegisterRunnableHandler each add a nested wrapper
 * type whose method forwards to a handler, plus a field holding one instance. The field is cached
 * in m_Handlers by a derived name, so repeat calls return the same field.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
	public partial class UserType:StructNode,PType,UType
	{
		/// <summary>
		/// Returns false when m1 and m2 must not be treated as clashing signatures. That happens
		/// when names differ, either is a static constructor, their operators differ, or one is
		/// found on the other's Overrided chain. It also happens when the language-specific checks
		/// below find a difference.
		/// </summary>
		private static bool IsMethodSignEquals(UserMethod m1, UserMethod m2, TargetLang lang)
		{
			// The third argument is ignoreCase, so under Java and Rust "Run" and "run" compare
			// equal, while under C# they differ.
			if (string.Compare(m1.Name, m2.Name, lang == TargetLang.Java || lang == TargetLang.Rust) != 0) 
				return false; // different names
			if (m1.IsStatic && m1.IsConstructor) 
				return false;
			if (m2.IsStatic && m2.IsConstructor) 
				return false;
			// The operator test runs only when at least one method overloads an operator; two
			// plain methods skip it.
			if (m1.OverlayOperator != NOpers.Undefined || m2.OverlayOperator != NOpers.Undefined)
			{
				if (m1.OverlayOperator != m2.OverlayOperator)
					return false; // different operators
			}
			// For Java, Rust and JS, parameter lists are never compared: only target names and
			// whether each method is an accessor. Two overloads differing only in parameters
			// therefore count as equal here.
			if (lang == TargetLang.Java || lang == TargetLang.Rust || lang == TargetLang.JS)
			{
				// Target names are compared only when both are set; if either is null, this test
				// passes.
				if (m1.TargetName != null && m2.TargetName != null)
				{
					if (string.Compare(m1.TargetName, m2.TargetName, lang == TargetLang.Java || lang == TargetLang.Rust) != 0)
						return false; // different javaNames
				}
				if (m1.GetSetParent != null && m2.GetSetParent == null)
					return false;
				if (m1.GetSetParent == null && m2.GetSetParent != null)
					return false;
			}
			else
			{
				if (m1.Params.Count != m2.Params.Count) 
					return false; // different param counts
				// Parameter types are compared only when neither method is a property accessor.
				if (m1.GetSetParent == null && m2.GetSetParent == null && lang != TargetLang.Rust)
				{
					for (int i = 0; i < m1.Params.Count; i++)
					{
						ValType v1 = m1.Params[i].ValTyp, v2 = m2.Params[i].ValTyp;
						if (v1.ArrayDim != v2.ArrayDim)
							return false; // different param dimension
						// Types differ only if both are resolved, are different objects and have
						// different names. An unresolved parameter type (null Real) matches
						// anything.
						if (v1.Real != v2.Real && v1.Real != null && v2.Real != null && v1.Real.Name != v2.Real.Name)
							return false; // different param types
					}
				}
			}
			
			// Check overriding and overlaying
			// Overriding
			if (m1.Overrided != null)
			{
				// If m2 is an ancestor of m1, the pair is an override rather than a duplicate. The
				// walk stops at the first Overrided that is not a UserMethod.
				for (UserMethod func = m1.Overrided as UserMethod; func != null; func = func.Overrided as UserMethod)
				{
					if (func == m2)
						return false;
				}
			}
			// And another variant
			if (m2.Overrided != null)
			{
				for (UserMethod func = m2.Overrided as UserMethod; func != null; func = func.Overrided as UserMethod)
				{
					if (func == m1)
						return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Search order is this type's own TargetName, then its members, then each user base type
		/// recursively in list order. The first match wins; null if nothing matches, and
		/// non-UserType bases are skipped.
		/// </summary>
		public ITargetNameable FindByTargetName(string javaName)
		{
			if (TargetName == javaName) return this;
			foreach (IMember memb in this.Members)
			{
				if (memb is ITargetNameable && (memb as ITargetNameable).TargetName == javaName)
					return memb as ITargetNameable;
			}
			foreach (ValType typ in Basetypes)
			{
				if (typ.Real is UserType)
				{
					ITargetNameable memb1 = (typ.Real as UserType).FindByTargetName(javaName);
					if (memb1 != null)
						return memb1;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Returns the first member that is a static constructor, or null if there is none.
		/// </summary>
		public UserMethod StaticConstructor
		{
			get
			{
				foreach (IMember memb in this.Members)
				{
					if (memb is UserMethod && memb.IsStatic && (memb as UserMethod).IsConstructor)
						return memb as UserMethod;
				}
				return null;
			}
		}
		
		/// <summary>
		/// Creates the static constructor if it is missing, even when blk is null. Then it appends
		/// each statement of blk to its body and points that statement's Parent at the body. blk
		/// itself is not cleared here.
		/// </summary>
		internal void AddToStaticConstructor(Block blk)
		{
			UserMethod constr = StaticConstructor;
			if (constr == null)
			{
				constr = new UserMethod(this);
				// The name ".ctor" together with the Static modifier is what makes
				// StaticConstructor find this method later.
				constr.Name = ".ctor";
				constr.Modifs = MemberModifier.Static;
				Members.Add(constr);
			}
			if (blk != null)
			{
				for (int i = 0; i < blk.Count; i++)
				{
					// The body is created lazily, so an empty blk leaves Body null on a new
					// constructor.
					if (constr.Body == null)
						constr.Body = new Block(constr, "Body");
					constr.Body.Add(blk[i]);
					blk[i].Parent = constr.Body;
				}
			}
		}

		/// <summary>
		/// Walks all members once and feeds every found type through _addScriptType. Types used by
		/// constructors are kept in rel so they can be promoted to m_ScriptUsedTypes1 at the end.
		/// </summary>
		private void CalcScriptImportTypes()
		{
			// types2 is created once and shared by all methods without being cleared. Later
			// methods re-add earlier defaults' types, which _addScriptType ignores as duplicates.
			List<UType> types2 = null;
			List<UType> rel = new List<UType>();
			foreach (IMember memb in Members)
			{
				UserMethod methd = memb as UserMethod;
				if (methd != null)
				{
					if (methd.IsConstructor)
						rel.AddRange(methd.AllUsedScriptTypes);
					foreach(UType scrpTyp in methd.AllUsedScriptTypes)
						_addScriptType(scrpTyp);
					methd.SetTargetNames();
					foreach (MethodParameter param in methd.Params)
					{
						if (param.Default != null)
						{
							if (types2 == null) types2 = new List<UType>();
							param.Default.GetScriptImportTypes(types2, this);
						}
					}
					methd.LocalImportTypes.AddRange(methd.AllUsedScriptTypes);
					if (types2 != null)
					{
						foreach (UType type in types2)
							_addScriptType(type);
					}
				}
				else
				{
					UserSubtype subt = memb as UserSubtype;
					if (subt != null)
					{
						// A nested type's collected types are merged into this type and then
						// cleared below, so the nested type keeps none of them.
						foreach (UType type in subt.Typ.ScriptUsedTypes)
							_addScriptType(type);
						foreach (UType type in subt.Typ.ScriptUsedTypes1)
						{
							if (!m_ScriptUsedTypes1.Contains(type))
								m_ScriptUsedTypes1.Add(type);
						}
						subt.Typ.ScriptUsedTypes.Clear();
						subt.Typ.ScriptUsedTypes1.Clear();
					}
					else
					{
						UserField field = memb as UserField;
						// Only fields whose type is a user enum add an import; fields of other
						// user types do not.
						if (field != null && field.ValTyp.Real is UserType && field.ValTyp.Real != null
							&& field.ValTyp.Real.Typ == TypeKind.Enum)
							_addScriptType(field.ValTyp.Real as UserType);
					}
				}
			}
			// Each user base type is imported. It goes into ScriptUsedTypes1 only if
			// _addScriptType kept it.
			foreach (ValType b in Basetypes)
			{
				if (!(b.Real is UserType)) continue;
				UType bas = b.Real as UserType;
				_addScriptType(bas);
				if (m_ScriptUsedTypes.Contains(bas) && !m_ScriptUsedTypes1.Contains(bas))
					m_ScriptUsedTypes1.Add(bas);
			}
			// Constructor-used types enter m_ScriptUsedTypes1 only if _addScriptType kept them in
			// m_ScriptUsedTypes.
			foreach (UType r in rel)
			{
				if (m_ScriptUsedTypes.Contains(r) && !m_ScriptUsedTypes1.Contains(r))
						m_ScriptUsedTypes1.Add(r);
			}
		}
		
		/// <summary>
		/// Base methods from RustBaseType are collected first, so an override replaces its base
		/// entry in place and keeps that slot. Static methods, constructors and methods without
		/// public, protected or internal access are skipped. Example: base Foo sits at res[0], and
		/// a derived Foo whose Overrided is that base Foo overwrites res[0].
		/// </summary>
		private void GetAllMethods(List<UserMethod> res)
		{
			if (RustBaseType != null)
				RustBaseType.GetAllMethods(res);
			foreach (IMember memb in Members)
			{
				UserMethod mt = memb as UserMethod;
				if (mt == null || mt.IsStatic || mt.IsConstructor || (mt.Modifs & (MemberModifier.Public | MemberModifier.Protected | MemberModifier.Internal)) == 0)
					continue;
				if (mt.Overrided is UserMethod)
				{
					int index = res.IndexOf(mt.Overrided as UserMethod);
					if (index >= 0)
					{
						res[index] = mt;
						continue;
					}
				}
				// A parameterless ToString replaces an earlier one even when Overrided is not set,
				// and is linked to it as its override.
				if (mt.Name == "ToString" && mt.ParamsCount == 0)
				{
					int i = 0;
					for (; i < res.Count; i++)
					{
						if (res[i].Name == "ToString" && res[i].ParamsCount == 0)
						{
							mt.Overrided = res[i];
							res[i] = mt;
							break;
						}
					}
					// Reaching here with i < res.Count means a ToString was found and replaced, so
					// the method is not appended again.
					if (i < res.Count)
						continue;
				}
				res.Add(mt);
			}
		}

		/// <summary>
		/// Adds ut to ScriptUsedTypes at most once and never adds this type. Outside Rust, ut is
		/// first replaced by its root type, and any type sharing this type's root is skipped.
		/// Example: a nested N inside Outer is skipped when this type is also inside Outer;
		/// otherwise Outer is added.
		/// </summary>
		private void _addScriptType(UType ut)
		{
			if (ut == this) return;
			if (Lang != TargetLang.Rust)
			{
				if (RootType == ut.RootType) return;
				if(ut.RootType != ut)
				{
					ut = ut.RootType;
					if (ut == null) return;
				}
			}
			// Checked again because mapping to the root type can yield this type.
			if (ut == this) return;
			if (!ScriptUsedTypes.Contains(ut))
				ScriptUsedTypes.Add(ut);
		}
		
		public List<UType> ScriptUsedTypes{get{return m_ScriptUsedTypes;}}
		public List<UType> ScriptUsedTypes1{get{return m_ScriptUsedTypes1;}}
		public List<UType> ImportTypes{get{return m_ImportTypes;}}

		/// <summary>
		/// In documentation mode (pars.DocIdentity set), only the header is written: the name in
		/// bold and escaped angle brackets, then it returns before the body. Otherwise doc
		/// comments, modifiers, kind, name, generics, base list, constraints and members are
		/// written.
		/// </summary>
		private void _generateCSharp(StringBuilder res, GenParams pars)
		{
			if (DocComments != null && pars.DocIdentity == null)
				DocumentationComment.Generate(DocComments,res, pars, this);
			if (pars.DocIdentity != null)
				pars.OutHilightSpan(res);
			else
				pars.OutNewline(res);
			// At most one access modifier is written, with public before internal before private;
			// protected is never written. Static excludes abstract.
			if ((Modifs & MemberModifier.Public) != 0)
				res.Append("public ");
			else if ((Modifs & MemberModifier.Internal) != 0)
				res.Append("internal ");
			else if ((Modifs & MemberModifier.Private) != 0)
				res.Append("private ");
			if ((Modifs & MemberModifier.Static) != 0)
				res.Append("static ");
			else if ((Modifs & MemberModifier.Abstract) != 0)
				res.Append("abstract ");
			if (Typ == TypeKind.Class)
				res.Append("class ");
			else if (Typ == TypeKind.Struct)
				res.Append("struct ");
			else if (Typ == TypeKind.Enum)
				res.Append("enum ");
			else if (Typ == TypeKind.Interface)
				res.Append("interface ");
			else if (Typ == TypeKind.Delegate)
			{
				res.Append("delegate ");
				// A delegate holding exactly one UserMethod is written by that method after
				// "delegate " and ends with ";"; no name, base list or body follows.
				if (Members.Count == 1 && Members[0] is UserMethod)
				{
					UserMethod meth = Members[0] as UserMethod;
					meth.Generate(res, pars);
					res.Append(";\r\n");
					return;
				}
			}
			else
				res.Append("UNKNOWN ");
			if (pars.DocIdentity != null)
				res.AppendFormat("</span><b>{0}</b>", TargetName);
			else
				res.Append(TargetName);
			if (GenParams.Count > 0)
			{
				res.Append(pars.DocIdentity != null ? "&lt;" : "<");
				foreach (GenericParameter gen in GenParams)
				{
					if (gen != GenParams[0])
						res.Append(", ");
					gen.Generate(res, pars);
				}
				res.Append(pars.DocIdentity != null ? "&gt;" : ">");
			}
			// The first written base gets " : " and each later one ", ". Bases with a
			// PriorityInterface are skipped entirely, ignorable ones become comments, and
			// unresolved ones become error comments.
			bool isExtendsFirst = false;
			foreach (ValType type in Basetypes)
			{
				if (type.Real != null)
				{
					if (type.PriorityInterface == null)
					{
						if (type.IsIgnorable(pars.Lang))
							res.AppendFormat(" /* extends class '{0}' ignored */ ", type.Real.Name);
						else
						{
							if (isExtendsFirst)
								res.Append(", ");
							else
								res.Append(" : ");
							isExtendsFirst = true;
							// InExpends is true only while a base type is being written.
							pars.InExpends = true;
							type.Generate(res, pars);
							pars.InExpends = false;
						}
					}
				}
				else
				res.AppendFormat(" /* error link {0} */ ", type.BaseName);

			}
			// C# writes the constraints after the base list.
			if (pars.Lang == TargetLang.CSharp)
			{
				foreach (GenericParameter gen in GenParams)
				{
					for (int i = 0; i < gen.Wheres.Count; i++)
					{
						res.Append(i == 0 ? " where " + gen.Name + " : " : ", ");
						gen.Wheres[i].Generate(res, pars);
					}
				}
			}
			UserMember memb;
			if (pars.DocIdentity != null)
				return;
			pars.OutNewline(res);
			res.Append("{");
			// Members are written with the GenParams that CreateNext derives from pars, not with
			// pars itself.
			GenParams pars1 = pars.CreateNext();
			foreach (IMember memb1 in Members)
			{
				memb = memb1 as UserMember;
				memb.Generate(res, pars1);
			}
			pars.OutNewline(res);
			res.Append("}\r\n");
		}

		/// <summary>
		/// Returns null if the delegate type is unresolved, the handler is not a UserMethod, or the
		/// language is C#. Otherwise it returns the field holding a wrapper that subclasses the
		/// delegate type and forwards "call" to the handler.
		/// </summary>
		public IMemberField RegisterHandler(ValType deleg, IMemberMethod handl0)
		{
			UserMethod handl = handl0 as UserMethod;
			if (deleg.Real == null || handl == null)
				return null;
			if (Lang == TargetLang.CSharp)
				return null;
			// Example: delegate Action, handler OnClick and generic argument int give
			// "Action_OnClick_int", with the field named "_Action_OnClick_int".
			string handlName = String.Format("{0}_{1}", deleg.Real.Name, handl.Name);
			foreach (GenericArgument gen in deleg.GenArgs)
			{
				if (gen.ValTyp != null)
					handlName = String.Format("{0}_{1}", handlName, gen.ValTyp.BaseName);
			}
			// Looking for an existing Handler
			UserField res;
			// A repeat registration returns the cached field and builds nothing new.
			if (m_Handlers.TryGetValue(handlName, out res))
				return res;
			// #1 Create base
			UserSubtype subt = new UserSubtype(this);
			Members.Add(subt);
			// #2.Create Wrapper Class
			subt.Typ = new UserType(subt);
			subt.Typ.Name = subt.Typ.TargetName = handlName;
			ValType bval = new ValType(deleg);
			subt.Typ.Basetypes.Add(bval);
			UserField m_Source = null;
			// An instance handler needs a private m_Source of this type and a constructor that
			// stores src into it. A static handler gets neither and is created without arguments.
			if (!handl.IsStatic)
			{
				// a) Create field
				m_Source = new UserField(subt.Typ);
				m_Source.ValTyp = new ValType(this);
				m_Source.Name = "m_Source";
				m_Source.Modifs = MemberModifier.Private;
				subt.Typ.Members.Add(m_Source);
				// b) Create constructor
				UserMethod ctor = new UserMethod(subt.Typ);
				ctor.Name = ".ctor";
				ctor.Params.Add(new MethodParameter { ValTyp = new ValType(this), Name = "src" });
				ctor.Body = new Block(ctor, "Body");
				OperatorExpression opr = new OperatorExpression(ctor.Body);
				ctor.Body.Add(opr);
				ExpressionOper assign = new ExpressionOper { Typ = NOpers.OperatorEq };
				assign[0] = new ExpressionVar() { Name = m_Source.Name, Real = m_Source , ValTyp = new ValType(this)};
				assign[1] = new ExpressionVar() { Name = "src", Real = ctor.Params[0], ValTyp = new ValType(this) };
				opr.Expr = assign;
				subt.Typ.Members.Add(ctor);
			}
			// c) Create Method itself
			UserMethod meth = new UserMethod(subt.Typ);
			subt.Typ.Members.Add(meth);
			meth.Modifs = MemberModifier.Public | MemberModifier.Override;
			meth.ValTyp = handl.ValTyp;
			meth.Name = meth.TargetName = "call";
			// The "call" override copies the handler's return type and parameters, and passes each
			// parameter through in order.
			foreach (MethodParameter par in handl.Params)
			{
				meth.Params.Add(new MethodParameter() { Name = par.Name, ValTyp = par.ValTyp });
			}
			meth.Body = new Block(meth, "Body");
			OperatorExpression innerMeth = new OperatorExpression(meth.Body);
			innerMeth.Expr = new ExpressionMethod { Name = handl.Name, Real = handl };
			for (int i = 0; i < meth.Params.Count; i++)
				(innerMeth.Expr as ExpressionMethod)[i] = new MethodArgument(null) { RealArg = meth.Params[i] };
			// For an instance handler the call becomes m_Source.Handler(...).
			if (!handl.IsStatic)
			{
				ExpressionPoint pnt = new ExpressionPoint();
				pnt.Left = new ExpressionVar() { Name = m_Source.Name, Real = m_Source };
				pnt.Right = innerMeth.Expr;
				innerMeth.Expr = pnt;
			}
			// A void handler is called as a statement; any other return type, including a null
			// ValTyp, is returned.
			if (meth.ValTyp != null && meth.ValTyp.IsSystemName("void"))
				meth.Body.Add(innerMeth);
			else
				meth.Body.Add(new OperatorReturn(meth.Body) { RetVal = innerMeth.Expr });
			// Apply Optimization
			subt.DoBeforeSecondStep();
			subt.DoSecondStep();
			// #3 Create member
			UserField field = new UserField(this);
			Members.Add(field);
			if (handl.IsStatic)
				field.Modifs = MemberModifier.Static;
			field.Name = field.TargetName = "_" + handlName;
			field.ValTyp = new ValType(subt.Typ);
			// The field starts as new Wrapper(this) for an instance handler, and as a static field
			// holding new Wrapper() for a static one.
			field.Default = new ExpressionNew { ValTyp = field.ValTyp };
			if (!handl.IsStatic)
				(field.Default as ExpressionNew)[0] = new MethodArgument(new ExpressionVar() { Name = "this" });
			m_Handlers.Add(handlName, field);
			return field;
		}
		
		/// <summary>
		/// Builds "Runnable_&lt;handler&gt;", based on ThreadStart. Its members are added in a
		/// fixed order: Param (only if the handler has parameters), Owner (only for instance
		/// handlers), run, start and the constructor. The member indexes used below depend on that
		/// order.
		/// </summary>
		public IMemberField RegisterRunnableHandler(IMemberMethod handl0)
		{
			UserMethod handl = handl0 as UserMethod;
			string handlName = String.Format("{0}_{1}", "Runnable", handl.Name);
			UserField res;
			if (m_Handlers.TryGetValue(handlName, out res))
				return res;
			// #1 Create base
			UserSubtype subt = new UserSubtype(this);
			Members.Add(subt);
			// #2.Create Wrapper Class
			subt.Typ = new UserType(subt);
			subt.Typ.Name = subt.Typ.TargetName = handlName;
			// a) Base class
			ValType bval = new ValType("ThreadStart", null);
			bval.Link(this);
			subt.Typ.Basetypes.Add(bval);
			// a.1 Parameter
			if (handl.Params.Count > 0)
			{
				subt.Typ.Members.Add(new UserField(subt.Typ)
				{
					Name = "Param",
					ValTyp = new ValType("object", null), 
					Modifs = MemberModifier.Public
				});
			}
			// a.1 Fields to adopt variables
			if (!handl.IsStatic)
			{
				subt.Typ.Members.Add(new UserField(subt.Typ) { 
					Name = "Owner", 
					ValTyp = new ValType(this),
					Modifs = MemberModifier.Public
				});
			}
			// b) Create Method itself
			UserMethod meth = new UserMethod(subt.Typ);
			subt.Typ.Members.Add(meth);
			meth.Modifs = MemberModifier.Public | MemberModifier.Override;
			meth.ValTyp = handl.ValTyp;
			meth.Name = meth.TargetName = "run";
			// Warns on any static parameterless Run method of this type.
			foreach (IMember memb in Members)
			{
				UserMethod meth1 = memb as UserMethod;
				if (meth1 != null && meth1.Name == "Run" && meth1.Params.Count == 0 && meth1.IsStatic)
					meth1.AddWarning("Rename method 'Run()' - it's conflict with Java method in Runnable");
			}
			meth.Body = new Block(meth, "Body");
			// The handler call is placed in a try block with a catch of Exception ex whose body is
			// null.
			OperatorTryCatch trcat = new OperatorTryCatch(meth.Body);
			trcat.AddCatch(new OperatorVar(trcat) { 
				ValTyp = new ValType("Exception", null), Name = "ex" 
			}, null);
			trcat.Body = new Block(trcat.Body, "try");
			meth.Body.Add(trcat);
			OperatorExpression innerMeth = new OperatorExpression(trcat.Body);
			innerMeth.Expr = new ExpressionMethod { Name = handl.Name, Real = handl };
			// Only the first handler parameter is supplied, taken from the object-typed Param
			// field at index 0.
			if (handl.Params.Count > 0)
				(innerMeth.Expr as ExpressionMethod)[0] = 
					new MethodArgument(new ExpressionVar() { Real = subt.Typ.Members[0] as UserField, Name = "Param" });
			if (!handl.IsStatic)
			{
				ExpressionPoint pnt = new ExpressionPoint();
				// Owner sits at index 1 when Param exists, otherwise at index 0.
				pnt.Left = new ExpressionVar() { Name = "Owner", Real = subt.Typ.Members[handl.Params.Count > 0 ? 1 : 0] as UserField, ValTyp = new ValType(this) };
				pnt.Right = innerMeth.Expr;
				innerMeth.Expr = pnt;
			}
			trcat.Body.Add(innerMeth);
			// Let's add Start() method
			UserMethod startg = new UserMethod(subt.Typ)
			{
				Name = "start", 
				ValTyp = new ValType("void", null),
			};
			// start(thr, par) stores par in Param when the handler takes parameters, then calls
			// thr.Start(). Start is looked up with zero parameters on the resolved Thread system
			// type.
			subt.Typ.Members.Add(startg);
			startg.Params.Add(new MethodParameter() { Name = "thr", ValTyp = new ValType("System.Threading.Thread", null) });
			startg.Params.Add(new MethodParameter() { 
				Name = "par" , ValTyp = new ValType("object", null)
			});
			startg.Body = new Block(null, "Body");
			// Param takes the argument, then the thread's own Start is called.
			if (handl.Params.Count > 0)
				startg.Body.Add(new OperatorExpression(startg.Body) { Expr = new ExpressionOper() { Typ = NOpers.OperatorEq,
					Operands = { new ExpressionVar() { Name = "Param", Real = subt.Typ.Members[0] as UserField }, new ExpressionVar() { Name = "par", Real = startg.Params[1] } } } });
			ValType thrtyp = new ValType("System.Threading.Thread", null);
			thrtyp.Link(this);
			startg.Body.Add(new OperatorExpression(startg.Body) { Expr =
				new ExpressionPoint() { 
					Left = new ExpressionVar() { Name = "thr", Real = startg.Params[0], ValTyp = thrtyp },
					Right = new ExpressionMethod() { Name = "Start", Real = (thrtyp.Real as SysType).FindMethod("Start", 0) } } });
			// Let's create constructor
			UserMethod constr = new UserMethod(subt.Typ) { Name = ".ctor" };
			subt.Typ.Members.Add(constr);
			// Only an instance handler's constructor takes "own" and stores it in Owner; a static
			// handler's constructor has no parameters and no body.
			if (!handl.IsStatic)
			{
				constr.Params.Add(new MethodParameter() { Name = "own", ValTyp = new ValType(this) });
				constr.Body = new Block(constr, "body");
				constr.Body.Add(new OperatorExpression(constr.Body) { Expr = new ExpressionOper()
				{
					Typ = NOpers.OperatorEq,
					Operands =
					{
						new ExpressionVar() { Name = "Owner", Real = subt.Typ.Members[handl.Params.Count > 0 ? 1 : 0] as UserField, ValTyp = new ValType(this)},
						new ExpressionVar() { Name = "own", Real = constr.Params[0]},
					}
				} });
			}
			// Apply Optimization
			subt.DoBeforeSecondStep();
			subt.DoSecondStep();
			// #3 Create member
			UserField field = new UserField(this);
			Members.Add(field);
			if (handl.IsStatic)
				field.Modifs = MemberModifier.Static;
			field.Name = field.TargetName = "_" + handlName;
			field.ValTyp = new ValType(subt.Typ);
			field.Default = new ExpressionNew { ValTyp = field.ValTyp };
			// As in RegisterHandler, an instance handler's field is created with this as its
			// constructor argument.
			if (!handl.IsStatic)
				(field.Default as ExpressionNew).Add(new MethodArgument(new ExpressionVar() { Name = "this" }));
			m_Handlers.Add(handlName, field);
			return field;
		}
		
	}
}
