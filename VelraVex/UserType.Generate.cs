/*
 * Builds synthetic members for a user-defined type and writes the type's source text for each
 * target language. CreateNewInitialsMethod turns an object creation with field initialisers into a
 * helper method that constructs the object and assigns the fields. AddMemberwiseClone builds a
 * clone method on top of a MemberwiseCopy method from _addMemberwiseCopy, which recurses up the
 * first base type. Generate sets pars.CurType and then dispatches to a per-language generator.
 * OutImport and GenerateRefFromValType read pars.CurType to choose relative paths and
 * qualification, and they record referenced types in pars.UsedTypes.
 */
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
	public partial class UserType : StructNode, PType, UType, IType, IStructNode, IParsingFirstStep, IGenerable, IHasDocumentation, INameable, ITargetNameable, ICanHasGenericParams, ICanHasNameables, ICanHasVariables
	{
		/// <summary>
		/// JS method templates appended to every enum class, each used as a format string with {0}
		/// set to the class name, qualified for nested types; literal braces are doubled for
		/// string.Format. of(val) returns an instance unchanged, looks up strings upper-cased and
		/// returns null when they are absent, and caches a new instance for an unknown number,
		/// using the number's text as its string.
		/// </summary>
		static readonly string[] m_JsEnumLines = new string[] {
			"constructor(val, str) {{",
			"    this.m_val = val;",
			"    this.m_str = str;",
			"}}",
			"toString() {{",
			"    return this.m_str;",
			"}}",
			"value() {{",
			"    return this.m_val;",
			"}}",
			"static of(val) {{",
			"    if(val instanceof {0}) ",
			"        return val;",
			"    if(typeof val === 'string' || val instanceof String) {{",
			"        val = val.toUpperCase();",
			"        if({0}.mapStringToEnum.containsKey(val))",
			"            return {0}.mapStringToEnum.get(val);",
			"        return null;",
			"    }}",
			"    if({0}.mapIntToEnum.containsKey(val))",
			"        return {0}.mapIntToEnum.get(val);",
			"    let it = new {0}(val, val.toString());",
			"    {0}.mapIntToEnum.put(val, it);",
			"    {0}.mapStringToEnum.put(val.toString(), it);",
			"    return it;",
			"}}",
			"static isDefined(val) {{",
			"    return {0}.m_Keys.indexOf(val) >= 0;",
			"}}",
			"static getValues() {{",
			"    return {0}.m_Values;",
			"}}"
		};

		/// <summary>
		/// Builds a public helper that constructs the object with the constructor arguments of
		/// ne0, assigns each initialiser field from an extra parameter and returns it. Returns null
		/// for C# output, where no helper is made.
		/// </summary>
		public IMemberMethod CreateNewInitialsMethod(IType realType, IExpression ne0, string nam, IStructNode it)
		{
			// For C#, callers get null and no helper is built.
			if (Lang == TargetLang.CSharp)
				return null;
			// Precondition: ne0 must be an ExpressionNew, because ne is dereferenced on the next
			// lines without a null check.
			ExpressionNew ne = ne0 as ExpressionNew;
			UserMethod meth = new UserMethod(this);
			meth.Name = meth.TargetName = nam;
			meth.ValTyp = ne.ValTyp;
			meth.Modifs = MemberModifier.Public;
			// The helper is static for Python or when it constructs this type itself; otherwise it
			// takes the static flag of the nearest enclosing UserMember of it.
			if (Lang == TargetLang.Python || ne.ValTyp.Real == this)
				meth.Modifs |= MemberModifier.Static;
			else
			{
				// The walk stops at the first UserMember found; if there is none, the helper stays
				// an instance method.
				for (IStructNode p = it; p != null; p = p.Parent)
				{
					if (p is UserMember)
					{
						if ((p as UserMember).IsStatic)
							meth.Modifs |= MemberModifier.Static;
						break;
					}
				}
			}

			// The body begins by declaring res as a new instance of the created type.
			meth.Body = new Block(meth, "Body");
			OperatorVar resVar = new OperatorVar(meth.Body);
			meth.Body.Add(resVar);
			resVar.ValTyp = new ValType(ne.ValTyp);
			resVar.Name = "res";

			ExpressionNew newExpr = new ExpressionNew();
			newExpr.ValTyp = resVar.ValTyp;
			// Each constructor argument becomes a parameter _argN, where N is the 1-based
			// parameter count after adding; two constructor arguments give _arg1 and _arg2, and
			// the first initialiser field then gets _arg3.
			for (int i = 0; i < ne.ParamsCount; i++)
			{
				MethodParameter par = new MethodParameter();
				par.ValTyp = ne[i].ValTyp;
				meth.Params.Add(par);
				par.Name = string.Format("_arg{0}", meth.Params.Count);
				ExpressionVar parRef = new ExpressionVar();
				parRef.Real = par;
				MethodArgument arg = new MethodArgument(parRef);
				arg.SetRealValType(it, par.ValTyp);
				newExpr[newExpr.ParamsCount] = arg;
			}
			// Correct resolves the rebuilt creation expression against it, which includes choosing
			// the constructor.
			resVar.Initial = newExpr.Correct(it, false);

			// ne.Initials is replaced by values converted to the field types, with the same keys
			// and in the same order as the extra parameters added here.
			Dictionary<string, Expression> newInitials = new Dictionary<string, Expression>();
			foreach (KeyValuePair<string, Expression> kp in ne.Initials)
			{
				ExpressionVar fld = new ExpressionVar();
				fld.Name = kp.Key;
				fld.Real = TypeHelper.FindVar(realType, kp.Key);
				// A name that is not a typed member of realType adds an error and is skipped, so
				// it gets no parameter and is dropped from the rebuilt Initials.
				if (!(fld.Real is IHasValueType))
				{
					it.AddError(string.Format("Can't find field '{0}' in '{1}'", kp.Key, realType.Name));
					continue;
				}
				fld.ValTyp = (fld.Real as IHasValueType).ValTyp;

				MethodParameter par = new MethodParameter();
				par.ValTyp = new ValType(fld.ValTyp);
				meth.Params.Add(par);
				par.Name = string.Format("_arg{0}", meth.Params.Count);

				// Emits the statement res.field = _argN for this initialiser.
				OperatorExpression oper = new OperatorExpression(meth.Body);
				meth.Body.Add(oper);
				ExpressionOper assign = new ExpressionOper();
				assign.Typ = NOpers.OperatorEq;
				ExpressionPoint target = new ExpressionPoint();
				assign[0] = target;
				ExpressionVar resRef = new ExpressionVar();
				resRef.Name = resVar.Name;
				resRef.Real = resVar;
				target.Left = resRef;
				target.Right = fld;
				ExpressionVar parRef = new ExpressionVar();
				parRef.Real = par;
				assign[1] = parRef;
				oper.Expr = assign.Correct(oper, false);
				oper.PostParse();

				ExpressionTotype conv = new ExpressionTotype(par.ValTyp, kp.Value);
				conv.Owner = ne;
				newInitials.Add(kp.Key, conv);
			}
			ne.Initials = newInitials;

			OperatorReturn ret = new OperatorReturn(meth.Body);
			// The returned res already has the method's declared type.
			ret.NoConvert = true;
			meth.Body.Add(ret);
			ExpressionVar retVar = new ExpressionVar();
			retVar.Real = resVar;
			ret.RetVal = retVar;
			// For types ignorable in this language, the helper is returned without being cached or
			// added to Members.
			if (ne.ValTyp.IsIgnorable(Lang))
				return meth;

			// Cache key is the base name, then each constructor argument type, then each
			// initialiser field name, e.g. "Point,int,int,Label". A later creation with the same
			// key reuses the stored helper, and the method just built is discarded.
			StringBuilder key = new StringBuilder();
			key.Append(ne.ValTyp.BaseName);
			for (int i = 0; i < ne.ParamsCount; i++)
				key.AppendFormat(",{0}", ne[i].ValTyp);
			foreach (KeyValuePair<string, Expression> kp in ne.Initials)
				key.AppendFormat(",{0}", kp.Key);
			string keyStr = key.ToString();
			if (m_ServiceMethods.ContainsKey(keyStr))
				return m_ServiceMethods[keyStr];
			m_ServiceMethods.Add(keyStr, meth);
			Members.Add(meth);
			return meth;
		}

		/// <summary>
		/// Returns the existing one-parameter MemberwiseCopy, or builds public void
		/// MemberwiseCopy(object obj), which casts obj to this type and copies each instance field
		/// of this object into it. The method is added to Members before its body is built, so a
		/// repeated call finds it through the search loop.
		/// </summary>
		private IMemberMethod _addMemberwiseCopy()
		{
			foreach (IMember m in Members)
			{
				if (m is IMemberMethod && (m as IMemberMethod).Name == "MemberwiseCopy" && (m as IMemberMethod).ParamsCount == 1)
					return m as IMemberMethod;
			}

			UserMethod meth = new UserMethod(this);
			meth.Name = "MemberwiseCopy";
			meth.ValTyp = new ValType("void", (GenericParameter)null);
			MethodParameter obj = new MethodParameter();
			obj.Name = "obj";
			obj.ValTyp = new ValType("object", (GenericParameter)null);
			meth.Params.Add(obj);
			meth.Modifs |= MemberModifier.Public;
			Members.Add(meth);
			Block body = new Block(meth, "body");
			meth.Body = body;

			IMemberMethod baseCopy = null;
			// Only the first base type is followed, and only when it is a user class or struct;
			// its MemberwiseCopy is built first, recursively.
			if (Basetypes.Count > 0 && Basetypes[0].Real is UserType)
			{
				if (Basetypes[0].Real.Typ == TypeKind.Class || Basetypes[0].Real.Typ == TypeKind.Struct)
					baseCopy = (Basetypes[0].Real as UserType)._addMemberwiseCopy();
			}

			// With a base copy, the method overrides it and starts with base.MemberwiseCopy(obj),
			// which copies the inherited fields; otherwise it is declared virtual.
			if (baseCopy != null)
			{
				meth.Modifs |= MemberModifier.Override;
				meth.Overrided = baseCopy;
				OperatorExpression callBase = new OperatorExpression(body);
				ExpressionPoint pnt = new ExpressionPoint();
				ExpressionVar baseVar = new ExpressionVar();
				baseVar.Name = "base";
				pnt.Left = baseVar;
				ExpressionMethod call = new ExpressionMethod();
				call.Name = "MemberwiseCopy";
				call.Real = baseCopy;
				pnt.Right = call;
				ExpressionVar objRef = new ExpressionVar();
				objRef.Real = meth.Params[0];
				(pnt.Right as ExpressionMethod)[0] = new MethodArgument(objRef);
				callBase.Expr = pnt.Correct(body, false);
				body.Add(callBase);
			}
			else
				meth.Modifs |= MemberModifier.Virtual;

			OperatorVar resVar = new OperatorVar(body);
			resVar.Name = "res";
			resVar.ValTyp = new ValType((IType)this);
			ValType convTyp = new ValType((IType)this);
			ExpressionVar srcRef = new ExpressionVar();
			srcRef.Real = meth.Params[0];
			// res = (ThisType)obj, so the field assignments write into the caller's object.
			resVar.Initial = new ExpressionTotype(convTyp, srcRef);
			body.Add(resVar);

			// Only non-static fields declared in this type's own Members are copied, each as
			// res.field = field; the new method is a UserMethod and is skipped here.
			foreach (IMember mem in Members)
			{
				UserField fld = mem as UserField;
				if (fld == null || fld.IsStatic)
					continue;
				OperatorExpression oper = new OperatorExpression(body);
				body.Add(oper);
				ExpressionOper assign = new ExpressionOper();
				assign.Typ = NOpers.OperatorEq;
				oper.Expr = assign;
				ExpressionPoint target = new ExpressionPoint();
				(oper.Expr as ExpressionOper)[0] = target;
				ExpressionVar resRef = new ExpressionVar();
				resRef.Real = resVar;
				resRef.ValTyp = resVar.ValTyp;
				target.Left = resRef;
				ExpressionVar fldRef = new ExpressionVar();
				fldRef.Real = fld;
				fldRef.ValTyp = fld.ValTyp;
				target.Right = fldRef;
				ExpressionVar valRef = new ExpressionVar();
				valRef.Real = fld;
				(oper.Expr as ExpressionOper)[1] = valRef;
			}
			return meth;
		}

		/// <summary>
		/// Returns the existing parameterless MemberwiseClone, or builds object MemberwiseClone()
		/// as: res = new ThisType(...); MemberwiseCopy(res); return res.
		/// </summary>
		public IMemberMethod AddMemberwiseClone()
		{
			foreach (IMember m in Members)
			{
				if (m is IMemberMethod && (m as IMemberMethod).Name == "MemberwiseClone" && (m as IMemberMethod).ParamsCount == 0)
					return m as IMemberMethod;
			}

			UserMethod meth = new UserMethod(this);
			meth.Name = "MemberwiseClone";
			meth.ValTyp = new ValType("object", (GenericParameter)null);
			meth.Modifs |= MemberModifier.Public;
			Members.Add(meth);
			Block body = new Block(meth, "body");
			meth.Body = body;
			IMemberMethod copy = _addMemberwiseCopy();

			OperatorVar resVar = new OperatorVar(body);
			resVar.Name = "res";
			resVar.ValTyp = new ValType((IType)this);
			ExpressionNew newExpr = new ExpressionNew();
			newExpr.ValTyp = resVar.ValTyp;
			resVar.Initial = newExpr;
			// Correct tries to resolve a constructor. When none matches, the first non-static
			// constructor is used, and its leading parameters get default-value constants until a
			// parameter has its own default or lacks a type; for (int a, string b, int c = 0) only
			// a and b get arguments.
			resVar.Initial = resVar.Initial.Correct(body, false);
			ExpressionNew newRes = resVar.Initial as ExpressionNew;
			if (newRes.RealConstr == null)
			{
				foreach (IMember mem in Members)
				{
					UserMethod constr = mem as UserMethod;
					if (mem.IsStatic || constr == null || !constr.IsConstructor)
						continue;
					newRes.RealConstr = constr;
					for (int i = 0; i < constr.Params.Count; i++)
					{
						if (constr.Params[i].Default != null || constr.Params[i].ValTyp == null)
							break;
						StringBuilder val = new StringBuilder();
						// The default value is rendered as text for this type's language and
						// wrapped as a constant argument.
						constr.Params[i].ValTyp.GenerateDefaultValue(val, new GenParams(Lang));
						MethodArgument arg = new MethodArgument((IExpression)null);
						arg.Value = new ExpressionConstant(val.ToString(), (string)null);
						newRes[i] = arg;
					}
					break;
				}
			}
			body.Add(resVar);

			// Calls MemberwiseCopy on this object with res as the target, filling the new instance
			// before it is returned.
			OperatorExpression callCopy = new OperatorExpression(body);
			ExpressionMethod call = new ExpressionMethod();
			call.Real = copy;
			callCopy.Expr = call;
			ExpressionVar resRef = new ExpressionVar();
			resRef.Real = resVar;
			(callCopy.Expr as ExpressionMethod)[0] = new MethodArgument(resRef);
			body.Add(callCopy);

			OperatorReturn ret = new OperatorReturn(body);
			ExpressionVar retVar = new ExpressionVar();
			retVar.Real = resVar;
			ret.RetVal = retVar;
			body.Add(ret);
			return meth;
		}

		public override void Generate(StringBuilder res, GenParams pars)
		{
			// CurType is set first because OutImport and GenerateRefFromValType read it while the
			// type is written.
			pars.CurType = this;
			// Import lines go out before the type, one per line with a trailing newline, except
			// for Java and documentation output.
			if (pars.Lang != TargetLang.Java && pars.DocIdentity == null)
			{
				foreach (UType imp in ImportTypes)
				{
					pars.OutNewline(res);
					(imp as UserType).OutImport(res, pars);
				}
				if (ImportTypes.Count > 0)
					pars.OutNewline(res);
			}
			if (pars.Lang == TargetLang.Java)
			{
				_generateJava(res, pars);
				return;
			}
			if (pars.Lang == TargetLang.PHP)
			{
				_generatePHP(res, pars);
				return;
			}
			if (pars.Lang == TargetLang.Python)
			{
				_generatePython(res, pars);
				return;
			}
			if (pars.Lang == TargetLang.JS)
			{
				_generateJS(res, pars);
				return;
			}
			if (pars.Lang == TargetLang.CSharp)
			{
				_generateCSharp(res, pars);
				return;
			}
			if (pars.Lang == TargetLang.Rust)
			{
				_generateRust(res, pars);
				return;
			}
			// Any language without a generator gets a marker text instead of code.
			res.AppendFormat("[class] not supported in {0}! ", pars.Lang);
		}

		public bool OutImport(StringBuilder res, GenParams pars)
		{
			// Enclosing namespaces are collected outermost first; with none, nothing is written
			// and false is returned.
			List<Namespace> nss = new List<Namespace>();
			for (IStructNode p = Parent; p != null; p = p.Parent)
			{
				if (p is Namespace)
					nss.Insert(0, p as Namespace);
			}
			if (nss.Count == 0)
				return false;

			// Python form: "from A.B.Name import Name" for a type Name in namespace A.B.
			if (pars.Lang == TargetLang.Python)
			{
				res.Append("from ");
				for (int i = 0; i < nss.Count; i++)
				{
					if (i > 0)
						res.Append(".");
					res.Append(nss[i].TargetName);
				}
				res.AppendFormat(".{0} import {1}", TargetName, TargetName);
				return true;
			}

			// JS and PHP use relative paths. Namespace names are split on dots, and the leading
			// segments shared by the current type's path and this type's path are dropped. Each
			// remaining current segment adds "../", then the remaining target segments follow;
			// current A.B and target A.C give require("./../C/Name") in JS and
			// require_once(__DIR__ . '/../C/Name.php') in PHP.
			if (pars.Lang == TargetLang.JS || pars.Lang == TargetLang.PHP)
			{
				List<string> curPath = new List<string>();
				if (pars.CurType is UserType)
				{
					for (IStructNode cp = (pars.CurType as UserType).Parent; cp != null; cp = cp.Parent)
					{
						if (cp is Namespace)
							curPath.InsertRange(0, (cp as Namespace).TargetName.Split('.'));
					}
				}
				List<string> myPath = new List<string>();
				for (IStructNode mp = Parent; mp != null; mp = mp.Parent)
				{
					if (mp is Namespace)
						myPath.InsertRange(0, (mp as Namespace).TargetName.Split('.'));
				}
				while (curPath.Count > 0 && myPath.Count > 0)
				{
					if (curPath[0] != myPath[0])
						break;
					curPath.RemoveAt(0);
					myPath.RemoveAt(0);
				}

				if (pars.Lang == TargetLang.JS)
					res.AppendFormat("const {0} = require(\"./", TargetName);
				else
					res.Append("require_once(__DIR__ . '/");
				for (int i = 0; i < curPath.Count; i++)
					res.Append("../");
				for (int i = 0; i < myPath.Count; i++)
					res.AppendFormat("{0}/", myPath[i]);
				if (pars.Lang == TargetLang.JS)
					res.AppendFormat("{0}\");", TargetName);
				else
					res.AppendFormat("{0}.php');", TargetName);
				return true;
			}
			return false;
		}

		public void GenerateRef(StringBuilder res, GenParams pars)
		{
			GenerateRefFromValType(null, res, pars);
		}

		public void GenerateRefFromValType(ValType vt, StringBuilder res, GenParams pars)
		{
			UserType cur = pars.CurType as UserType;
			// In documentation output, a reference to another type with a string Tag becomes a
			// link to its topic page, and UsedTypes is not updated.
			if (pars.DocIdentity != null && cur != this && Tag is string)
			{
				res.AppendFormat("<a target=\"_top\" href=\"topic_{0}_{1}.html\" onclick=\"this.target='';return true;\">{2}</a>", pars.DocIdentity, Tag, TargetName);
				return;
			}

			// A prefix is considered unless, in Java or C#, the current type shares this type's
			// parent or this type is nested directly in the current type.
			if (cur == null || (pars.Lang != TargetLang.Java && pars.Lang != TargetLang.CSharp)
				|| (cur.Parent != Parent && (!(Parent is UserSubtype) || cur != Parent.OwnerType)))
			{
				if (Parent is Namespace)
				{
					// Rust includes write crate:: followed by each namespace and then the
					// lowercased type name. For enums that path ends the reference and UsedTypes
					// is not updated; other types continue with "::" and the imported names below.
					if (pars.Lang == TargetLang.Rust && pars.InInclude)
					{
						List<string> path = new List<string>();
						for (Namespace ns = Parent as Namespace; ns != null; ns = ((StructNode)ns).Parent as Namespace)
							path.Insert(0, ns.TargetName);
						res.Append("crate::");
						foreach (string s in path)
							res.AppendFormat("{0}::", s);
						if (Typ == TypeKind.Enum)
						{
							res.Append(TargetName.ToLower());
							return;
						}
						res.AppendFormat("{0}::", TargetName.ToLower());
					}
					else if (pars.Lang != TargetLang.Python && pars.Lang != TargetLang.JS && pars.Lang != TargetLang.PHP && pars.Lang != TargetLang.Rust)
					{
						(Parent as Namespace).OutPath(res, ".");
						res.Append('.');
					}
				}
				else if (Parent is UserSubtype && Parent.Parent is UserType)
				{
					if ((pars.Lang != TargetLang.Python && pars.Lang != TargetLang.JS) || !pars.InDefault || cur != ParentType)
					{
						(Parent.Parent as UserType).GenerateRef(res, pars);
						res.Append('.');
					}
				}
			}

			// In Rust, an enum with a base type is written as its lowercased name for enum items
			// and otherwise as the base SType's name. Inside includes, the names to import are
			// trait, type unless RustIgnore, null class, then static type plus GS_ name or, for
			// resources, just the GS_ name. One name is written bare and several in braces, e.g.
			// "{IFoo, Foo, GS_FOO}". References to trait types become dyn Trait, and boxed ones
			// with child classes become Box<dyn Trait>.
			if (pars.Lang == TargetLang.Rust && Typ == TypeKind.Enum && Basetypes.Count > 0)
			{
				if (pars.IsEnumItem)
					res.Append(TargetName.ToLower());
				else
					res.Append(Basetypes[0].Real is SType ? (Basetypes[0].Real as SType).GetTargetName(Lang, false) : "???");
			}
			else if (pars.Lang == TargetLang.Rust && pars.InInclude)
			{
				List<string> names = new List<string>();
				if (RustTraitName != null)
					names.Add(RustTraitName);
				if (!RustIgnore)
					names.Add(TargetName);
				if (RustClassNullName != null)
					names.Add(RustClassNullName);
				if (RustStaticType != null)
				{
					names.Add(RustStaticType.TargetName);
					names.Add("GS_" + TargetName.ToUpper());
				}
				else if (IsResource)
					names.Add("GS_" + TargetName.ToUpper());

				if (names.Count == 1)
					res.Append(names[0]);
				else
				{
					res.Append("{");
					for (int i = 0; i < names.Count; i++)
					{
						if (i > 0)
							res.Append(", ");
						res.Append(names[i]);
					}
					res.Append("}");
				}
			}
			else if (pars.Lang == TargetLang.Rust && vt != null && (vt.IsRustRef || vt.IsRustRefCell)
				&& RustTraitName != null && !pars.OutRustPureType)
				res.AppendFormat("dyn {0}", RustTraitName);
			else if (pars.Lang == TargetLang.Rust && vt != null && vt.RustTyp == RustRefType.Box
				&& RustTraitName != null && RustChildClasses.Count > 0 && !pars.OutRustPureType)
				res.AppendFormat("Box<dyn {0}>", RustTraitName);
			// A value of an interface type is a reference to its trait object.
			else if (pars.Lang == TargetLang.Rust && vt != null && Typ == TypeKind.Interface && !pars.OutRustPureType)
				res.AppendFormat("{0}dyn {1}", vt.IsRustRef ? "" : "&", TargetName);
			else
				res.Append(TargetName);

			// Each non-system type is recorded once in UsedTypes after its reference is written.
			if (!IsSystem && !pars.UsedTypes.Contains(this))
				pars.UsedTypes.Add(this);
		}

		public void GenerateTypeWithRustLifetime(ValType vt, StringBuilder tmp, GenParams pars)
		{
			// A null value type writes nothing; otherwise output comes from the value type itself,
			// without lifetimes.
			if (vt == null)
				return;
			vt.Generate(tmp, pars);
		}

		private void _generateJS(StringBuilder res, GenParams pars)
		{
			if (DocComments != null && pars.DocIdentity == null)
				DocumentationComment.Generate(DocComments, res, pars, this);
			if (pars.DocIdentity == null)
				pars.OutNewline(res);

			string prefix = null;
			// A nested type is written as an assignment "Outer.Mid.Inner = class", where the
			// prefix lists the owner UserTypes outermost first and stops at the first owner that
			// is not a UserType.
			if (Parent.OwnerType != null)
			{
				StringBuilder tmp = new StringBuilder();
				for (UType ot = Parent.OwnerType; ot != null; ot = ((IStructNode)ot).Parent.OwnerType)
				{
					if (!(ot is UserType))
						break;
					if (tmp.Length > 0)
						tmp.Insert(0, '.');
					tmp.Insert(0, (ot as UserType).TargetName);
				}
				prefix = tmp.ToString();
				res.AppendFormat("{0}.{1} = class ", prefix, TargetName);
			}
			else
			{
				if (Typ == TypeKind.Class || Typ == TypeKind.Struct || Typ == TypeKind.Enum
					|| Typ == TypeKind.Interface || Typ == TypeKind.Delegate)
					pars.OutHilightString(res, "class ");
				else
					res.Append("UNKNOWN ");
				res.Append(TargetName);
			}

			bool extended = false;
			// Unresolved base types leave a comment and ignorable ones a note, priority interfaces
			// and system interfaces are omitted, and the rest are recorded in UsedTypes. Only the
			// first remaining base becomes extends, and enums never extend.
			foreach (ValType bt in Basetypes)
			{
				if (bt.Real == null)
				{
					res.AppendFormat(" /* error link {0} */ ", bt.BaseName);
					continue;
				}
				if (bt.PriorityInterface != null)
					continue;
				if (bt.IsIgnorable(pars.Lang))
					res.AppendFormat(" /* extends class '{0}' ignored */ ", bt.Real.Name);
				else if (!bt.IsSystem || bt.Real.Typ != TypeKind.Interface)
				{
					if (bt.Real is UserType && !pars.UsedTypes.Contains(bt.Real as UserType))
						pars.UsedTypes.Add(bt.Real as UserType);
					if (!extended && Typ != TypeKind.Enum)
					{
						pars.OutHilightString(res, " extends ");
						extended = true;
						bt.Generate(res, pars);
					}
				}
			}
			// Documentation output stops after the class header.
			if (pars.DocIdentity != null)
				return;

			res.Append(" {");
			GenParams next = pars.CreateNext();
			List<UserType> subTypes = new List<UserType>();
			// Nested types are collected and written after the class body, and static constructors
			// are skipped because their body goes into static_constructor. Every other member must
			// be a UserMember, or um is null.
			foreach (IMember mem in Members)
			{
				if (mem is UserSubtype)
				{
					subTypes.Add((mem as UserSubtype).Typ);
					continue;
				}
				UserMember um = mem as UserMember;
				if (um is UserMethod && (um as UserMethod).IsConstructor && um.IsStatic)
					continue;
				um.Generate(res, next);
			}

			// Enums get the template methods, with {0} set to the qualified name, e.g.
			// "Outer.Color".
			if (Typ == TypeKind.Enum)
			{
				pars.OutNewline(res);
				next = pars.CreateNext();
				foreach (string line in m_JsEnumLines)
				{
					next.OutNewline(res);
					res.AppendFormat(line, prefix != null ? prefix + "." + TargetName : TargetName);
				}
			}

			// The trailing dot lets later lines write prefix + name, e.g. "Outer.Color".
			if (prefix != null)
				prefix += ".";

			// Static fields are collected only for non-enums; enum statics are set up by
			// _outEnumInitsJs.
			List<UserField> statics = new List<UserField>();
			if (Typ != TypeKind.Enum)
			{
				foreach (IMember mem in Members)
				{
					if (mem is UserField && mem.IsStatic)
						statics.Add(mem as UserField);
				}
			}

			// static_constructor is emitted for every enum, and for other types only when there is
			// static-constructor code, static fields or internal handles. Fields get their Default
			// or their type's default value, then the static-constructor statements follow, then
			// the internal-handle assignments.
			bool hasStatic = false;
			if (Typ == TypeKind.Enum)
			{
				hasStatic = true;
				next.OutNewline(res);
				res.Append("static static_constructor() {");
				GenParams inner = next.CreateNext();
				if (StaticConstructor != null)
				{
					foreach (UType imp in StaticConstructor.LocalImportTypes)
					{
						inner.OutNewline(res);
						(imp as UserType).OutImport(res, next);
					}
				}
				_outEnumInitsJs(res, inner);
				next.OutNewline(res);
				res.Append("}");
			}
			else if ((StaticConstructor != null && StaticConstructor.Body != null && StaticConstructor.Body.Count > 0)
				|| statics.Count > 0 || InternalHandles.Count > 0)
			{
				hasStatic = true;
				next.OutNewline(res);
				next.OutNewline(res);
				res.Append("static static_constructor() {");
				GenParams inner = next.CreateNext();
				if (StaticConstructor != null)
				{
					foreach (UType imp in StaticConstructor.LocalImportTypes)
					{
						inner.OutNewline(res);
						(imp as UserType).OutImport(res, next);
					}
				}
				foreach (UserField fld in statics)
				{
					inner.OutNewline(res);
					res.AppendFormat("{0}{1}.{2} = ", prefix ?? "", TargetName, fld.TargetName);
					if (fld.Default != null)
						fld.Default.Generate(res, inner);
					else
						fld.ValTyp.GenerateDefaultValue(res, pars);
					res.Append(";");
				}
				if (StaticConstructor != null && StaticConstructor.Body != null)
				{
					Block body = StaticConstructor.Body;
					for (int i = 0; i < body.Count; i++)
						((StructNode)body[i]).Generate(res, inner);
				}
				foreach (KeyValuePair<UserField, Expression> kv in InternalHandles)
				{
					pars.OutNewline(res);
					res.Append(prefix ?? "");
					kv.Key.GenerateOwner(res, pars);
					res.AppendFormat("{0} = ", kv.Key.TargetName);
					kv.Value.Generate(res, pars);
					res.Append(';');
				}
				next.OutNewline(res);
				res.Append("}");
			}

			if (IsResource)
				_outResourcesJS(res, pars.CreateNext());
			pars.OutNewline(res);
			res.Append("}\r\n");

			// Nested classes are written after the closing brace, with CurType switched to each
			// one and then restored.
			foreach (UserType st in subTypes)
			{
				pars.OutNewline(res);
				pars.CurType = st;
				st._generateJS(res, pars);
			}
			pars.CurType = this;

			// The static_constructor call is written after the class and its nested types, so
			// static setup runs when that code is loaded.
			if (hasStatic)
			{
				pars.OutNewline(res);
				pars.OutNewline(res);
				res.AppendFormat("{0}{1}.static_constructor();", prefix ?? "", TargetName);
				HasStaticConstrForOut = true;
			}

			// Resources get Name.names, an array of file names without directories from the parent
			// namespace's resources. The array is empty when the parent is not a namespace or has
			// no resources, and the "path" library is registered.
			if (IsResource)
			{
				pars.OutNewline(res);
				res.AppendFormat("{0}.names = [", TargetName);
				if (Parent is Namespace && (Parent as Namespace).Resources.Count > 0)
				{
					bool first = true;
					foreach (KeyValuePair<string, Resource> kv in (Parent as Namespace).Resources)
					{
						if (!first)
							res.Append(", ");
						else
							first = false;
						res.AppendFormat("\"{0}\"", System.IO.Path.GetFileName(kv.Value.FileName));
					}
				}
				res.Append("]; ");
				pars.AddLib("path");
			}
		}
	}
}
