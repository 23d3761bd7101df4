/*
 * Represents a `new` expression. It holds constructor arguments in a private list, named member
 * initializers in Initials and element initializers in ArrInit. Correct works out the type and
 * rewrites `default` forms into simpler expressions. It also binds delegate handlers, finds the
 * constructor and builds an initializer method, storing the results in RealConstr, RealHandler and
 * RealMethodWithInits. Generate then branches on the target language and reads those resolved
 * fields, so Correct must run first for the constructor, handler and initializer paths to be
 * taken. The traversal methods walk the arguments and both initializer collections, and reset
 * Owner on each child they replace.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
	///*** new operator

	public class ExpressionNew : Expression
	{
		/// <summary>
		/// Each argument stored through the indexer gets its Value's Owner pointed at this
		/// expression.
		/// </summary>
		private List<MethodArgument> m_Params = new List<MethodArgument>();
		public int ParamsCount { get { return m_Params.Count; } }
		/// <summary>
		/// A read outside the range returns null instead of throwing. A write at or past the end
		/// appends, so writing index 5 into a two-item list adds a third item and leaves no gaps.
		/// The value written must not be null, since its Value is read.
		/// </summary>
		public MethodArgument this[int i]
		{
			get
			{
				if (i < 0 || i >= m_Params.Count)
					return null;
				return m_Params[i];
			}
			set
			{
				if (i >= m_Params.Count)
				{
					i = m_Params.Count;
					m_Params.Add(value);
				}
				else
					m_Params[i] = value;
				if (value.Value != null)
					value.Value.Owner = this;
			}
		}
		/// <summary>
		/// Appends through the indexer so the argument's owner is set.
		/// </summary>
		public void Add(MethodArgument arg) { this[ParamsCount] = arg; }
		/// <summary>
		/// Named member initializers, keyed by member name. When this is not empty, Correct builds
		/// RealMethodWithInits from it.
		/// </summary>
		public Dictionary<string, Expression> Initials = new Dictionary<string, Expression>();
		/// <summary>
		/// Element initializers. They are used for arrays and, on non-array types, are written as a
		/// collection initializer in C# output.
		/// </summary>
		public List<Expression> ArrInit = new List<Expression>();
		/// <summary>
		/// When set, Correct returns a default-value expression in place of this one.
		/// </summary>
		public bool IsDefault;
		/// <summary>
		/// When set and arguments exist, the arguments are array sizes rather than constructor
		/// arguments.
		/// </summary>
		public bool IsArray;

		/// <summary>
		/// Constructor found by Correct through Global.Linker. It is not looked up for array types.
		/// </summary>
		public IMemberMethod RealConstr;
		/// <summary>
		/// Generated method that applies Initials. The Java, Rust, Python, JS and PHP generators
		/// call it with the constructor arguments followed by the initializer values. Clone copies
		/// the reference, so a clone shares the same method.
		/// </summary>
		private IMemberMethod RealMethodWithInits;
		/// <summary>
		/// Delegate handler bound by Correct. Java writes a reference to it in place of a `new`
		/// call.
		/// </summary>
		public IVariable RealHandler;

		public override bool IsSimple(GenParams pars)
		{
			// Returns true whatever the arguments or initializers contain.
			return true;
		}

		/// <summary>
		/// Copies arguments and both initializer collections deeply and points the copies' owners
		/// at the new node. The resolved constructor and initializer method are shared by
		/// reference, while RealHandler is not copied and stays null in the clone.
		/// </summary>
		public override Expression Clone()
		{
			ExpressionNew exp = new ExpressionNew();
			exp.ValTyp = new ValType(this.ValTyp);
			exp.IsArray = IsArray;
			exp.IsDefault = IsDefault;
			for (int i = 0; i < m_Params.Count; i++)
				exp[i] = m_Params[i].Clone();
			foreach (Expression e in ArrInit)
			{
				Expression ce = e.Clone();
				ce.Owner = exp;
				exp.ArrInit.Add(ce);
			}
			foreach (KeyValuePair<string, Expression> pair in Initials)
			{
				Expression ce = pair.Value.Clone();
				ce.Owner = exp;
				exp.Initials.Add(pair.Key, ce);
			}
			exp.RealConstr = RealConstr;
			exp.RealMethodWithInits = RealMethodWithInits;
			return exp;
		}

		/// <summary>
		/// Adds this node first, then argument values, array elements and member initializers, in
		/// pre-order.
		/// </summary>
		public override void GetAllExpressions(List<Expression> res)
		{
			res.Add(this);
			foreach (MethodArgument a in m_Params)
				if (a.Value != null)
					a.Value.GetAllExpressions(res);
			foreach (Expression a in ArrInit)
				a.GetAllExpressions(res);
			foreach (KeyValuePair<string, Expression> pair in Initials)
				pair.Value.GetAllExpressions(res);
		}

		/// <summary>
		/// Searches only the children, because the created object is never an assignment target
		/// here.
		/// </summary>
		public override void GetLvalExpressions(List<ExpressionOper> res, IStructNode it)
		{
			foreach (MethodArgument a in m_Params)
				if (a.Value != null)
					a.Value.GetLvalExpressions(res, it);
			foreach (Expression a in ArrInit)
				a.GetLvalExpressions(res, it);
			foreach (KeyValuePair<string, Expression> pair in Initials)
				pair.Value.GetLvalExpressions(res, it);
		}

		/// <summary>
		/// Adds user types that generated code must import, after the base class's types and the
		/// children's types.
		/// </summary>
		public override void GetScriptImportTypes(List<UType> res, IStructNode it)
		{
			base.GetScriptImportTypes(res, it);
			foreach (MethodArgument a in m_Params)
				if (a.Value != null)
					a.Value.GetScriptImportTypes(res, it);
			foreach (KeyValuePair<string, Expression> pair in Initials)
				pair.Value.GetScriptImportTypes(res, it);
			foreach (Expression a in ArrInit)
				a.GetScriptImportTypes(res, it);
			// default(T) of anything other than a class or struct adds no type of its own, for
			// example default(int).
			if (IsDefault && ValTyp != null)
				if (ValTyp.Real == null || (ValTyp.Real.Typ != TypeKind.Class && ValTyp.Real.Typ != TypeKind.Struct))
					return;
			// Only non-array types backed by a UType are added, without duplicates. A type named
			// List is skipped.
			if (ValTyp != null && ValTyp.Real is UType && ValTyp.ArrayDim <= 0)
			{
				if (ValTyp.IsSystemName("List"))
					return;
				if (!res.Contains(ValTyp.Real as UType))
					res.Add(ValTyp.Real as UType);
			}
		}

		/// <summary>
		/// Base class contribution first, then arguments, member initializers and elements.
		/// </summary>
		public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
		{
			base.GetTypesAndMembers(res);
			foreach (MethodArgument a in m_Params)
				if (a.Value != null)
					a.Value.GetTypesAndMembers(res);
			foreach (KeyValuePair<string, Expression> pair in Initials)
				pair.Value.GetTypesAndMembers(res);
			foreach (Expression a in ArrInit)
				a.GetTypesAndMembers(res);
		}

		/// <summary>
		/// Text form such as "new Foo(a, b) X = e". Array elements are not shown.
		/// </summary>
		public override string ToString()
		{
			StringBuilder b = new StringBuilder();
			b.AppendFormat("new {0}", ValTyp);
			if (m_Params.Count > 0)
			{
				b.Append('(');
				foreach (MethodArgument ma in m_Params)
				{
					if (ma != m_Params[0])
						b.Append(", ");
					b.Append(ma.ToString());
				}
				b.Append(')');
			}
			foreach (KeyValuePair<string, Expression> pair in Initials)
				b.AppendFormat(" {0} = {1}", pair.Key, pair.Value);
			return b.ToString();
		}

		/// <summary>
		/// Replaces old with ne inside every child. Owner is reset each time because Replace can
		/// return a different node.
		/// </summary>
		public override Expression Replace(Expression old, Expression ne)
		{
			for (int i = 0; i < m_Params.Count; i++)
				if (m_Params[i].Value != null)
				{
					m_Params[i].Value = m_Params[i].Value.Replace(old, ne);
					m_Params[i].Value.Owner = this;
				}
			for (int i = 0; i < ArrInit.Count; i++)
			{
				ArrInit[i] = ArrInit[i].Replace(old, ne);
				ArrInit[i].Owner = this;
			}
			// The keys are copied first so the dictionary is not changed while it is being
			// enumerated.
			List<string> keys = new List<string>(Initials.Keys);
			foreach (string k in keys)
			{
				Initials[k] = Initials[k].Replace(old, ne);
				Initials[k].Owner = this;
			}
			return base.Replace(old, ne);
		}

		/// <summary>
		/// Records the constructor as a called method so the exceptions it can raise are collected,
		/// then visits the arguments and array elements.
		/// </summary>
		public override void GetExceptions(List<IType> ex, List<IMemberMethod> mem)
		{
			if (RealConstr != null && !mem.Contains(RealConstr))
				mem.Add(RealConstr);
			foreach (MethodArgument arg in m_Params)
				if (arg.Value != null)
					arg.Value.GetExceptions(ex, mem);
			foreach (Expression e in ArrInit)
				e.GetExceptions(ex, mem);
		}

		/// <summary>
		/// Only an out or ref argument that is exactly the variable e counts as a change.
		/// </summary>
		public override bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
		{
			foreach (MethodArgument arg in m_Params)
				if (arg.IsOut || arg.IsRef)
					if (arg.Value != null && arg.Value.IsVariable(e))
						return true;
			return false;
		}

		public override Expression Correct(IStructNode it, bool left)
		{
			List<string> keys = new List<string>(Initials.Keys);
			foreach (string init in keys)
			{
				// Member initializers are corrected as values (left is false).
				Initials[init] = Initials[init].Correct(it, false);
				Initials[init].Owner = this;
			}
			for (int i = 0; i < ArrInit.Count; i++)
			{
				// Owner is set before Correct so the child can reach its parent while it is
				// corrected. It is set again afterwards because Correct may return a new node.
				ArrInit[i].Owner = this;
				ArrInit[i] = ArrInit[i].Correct(it, false);
				ArrInit[i].Owner = this;
			}
			// With no written type, the type comes from the first element plus one array level.
			// For example, elements of type int give int with ArrayDim 1.
			if (ValTyp == null)
			{
				if (ValTyp == null && ArrInit.Count > 0 && ArrInit[0].ValTyp != null)
				{
					ValTyp = new ValType(ArrInit[0].ValTyp);
					ValTyp.ArrayDim++;
					return this;
				}
				it.AddError("Type of operator 'new' not defined");
				return this;
			}
			// Rust arrays are linked against the structure node. Other types are linked only when
			// still unlinked, with this node as context.
			if (ValTyp.ArrayDim > 0 && it.Lang == TargetLang.Rust)
				ValTyp.Link(it, true);
			else if (ValTyp.IsUnlinked)
				ValTyp.Link(this, true);
			ValTyp.CheckCorrect(it);
			// default(T): an array or nullable type becomes null. A struct becomes a variable
			// naming its first field and typed as the struct, or null if it has no field. A
			// numeric scalar becomes the constant 0 typed as T. Anything else becomes null.
			if (IsDefault)
			{
				if (ValTyp.ArrayDim > 0 || ValTyp.IsNullable)
					return new ExpressionNull();
				if (ValTyp.Real != null && ValTyp.Real.Typ == TypeKind.Struct)
				{
					foreach (IMember imm in ValTyp.Real.Members)
						if (imm is IMemberField)
						{
							ExpressionVar ev1 = new ExpressionVar();
							ev1.ValTyp = new ValType(ValTyp.Real);
							ev1.Real = imm as IMemberField;
							ev1.Name = (imm as IMemberField).Name;
							return ev1;
						}
					return new ExpressionNull();
				}
				else if (ValTyp.IsNumeric && ValTyp.IsScalar)	// Rust initialization problems
				{
					ExpressionConstant ec = new ExpressionConstant("0");
					ec.ValTyp = new ValType(ValTyp.Real);
					return ec;
				}
				return new ExpressionNull();
			}
			// Delegate creation with one variable argument. A variable already typed as a resolved
			// delegate becomes the handler directly. Otherwise the name is looked up as a method
			// of the owner type that matches the delegate's signature. Targets other than C# then
			// register a handler field.
			if (ValTyp.DelegateMethod != null && m_Params.Count == 1 && m_Params[0].Value is ExpressionVar)
			{
				ExpressionVar ev = m_Params[0].Value as ExpressionVar;
				if (ev.ValTyp != null && ev.ValTyp.DelegateMethod != null && ev.ValTyp.Real != null)
				{
					RealHandler = (m_Params[0].Value as ExpressionVar).Real;
					return this;
				}
				IMemberMethod m;
				if ((m = TypeHelper.FindMethodByParams(it.OwnerType, (m_Params[0].Value as ExpressionVar).Name, ValTyp.DelegateMethod, false, 0)) == null)
				{
					it.AddError(string.Format("Can't find handler {0}", (m_Params[0].Value as ExpressionVar).Name));
					return this;
				}
				if (it.Lang != TargetLang.CSharp)
				{
					RealHandler = it.OwnerType.RegisterHandler(ValTyp, m);
					if (RealHandler == null)
						it.AddError("Can't create delegate handler");
				}
				return this;
			}
			// Non-array types look up ".ctor" using the argument values as converted for the
			// target language.
			if (ValTyp == null || ValTyp.ArrayDim <= 0)
				RealConstr = ValTyp.Real == null ? null : Global.Linker.FindMethod(ValTyp.Real, ".ctor",
					MethodArgument.ConvertToValues(m_Params, it.Lang),
					this, true, 0, false);
			// A missing constructor is reported only when there are arguments, the type is not a
			// system exception type and this is not a sized array. For example, new Foo() with no
			// matching constructor raises no error.
			if (RealConstr == null)
			{
				if ((ValTyp == null || ValTyp.Real == null || !ValTyp.Real.IsSystem || !ValTyp.Real.Name.Contains("Exception")) &&
					!(IsArray && m_Params.Count > 0) && m_Params.Count > 0)
					it.AddError(string.Format("Constructor of type {0} not found", ValTyp));
			}
			else
			{
				// Gives each argument its parameter's type, with the created type's generic
				// arguments attached. The loop stops at a missing parameter or one marked IsAny.
				for (int i = 0; i < m_Params.Count && i < RealConstr.ParamsCount; i++)
				{
					IMethodParameter par = RealConstr.GetParam(i);
					if (par == null || par.IsAny) break;
					if (!par.IsAnyOne && par.ValTyp != null)
					{
						ValType vt1 = new ValType(par.ValTyp);
						vt1.AttachGens(ValTyp);
						// For a params array parameter, the element type (one array level fewer)
						// is applied to this argument and every remaining one.
						if (par.IsParams && vt1.ArrayDim > 0)
						{
							vt1.ArrayDim--;
							for (; i < m_Params.Count; i++)
								m_Params[i].SetRealValType(it, vt1);
							break;
						}
						m_Params[i].SetRealValType(it, vt1);
						// When a delegate-typed parameter receives a bare method name (Handler
						// set, Real null), the name is bound to a registered handler field and
						// takes the delegate type.
						if (par.ValTyp.DelegateMethod != null && m_Params[i].Value is ExpressionVar &&
							(m_Params[i].Value as ExpressionVar).Real == null && (m_Params[i].Value as ExpressionVar).Handler != null)
						{
							IMemberField mf = it.OwnerType.RegisterHandler(par.ValTyp, (m_Params[i].Value as ExpressionVar).Handler);
							if (mf != null)
							{
								(m_Params[i].Value as ExpressionVar).Real = mf;
								m_Params[i].Value.ValTyp = new ValType(par.ValTyp);
							}
						}
					}
				}
				// Не только подклассы
				if (RealConstr is SMemberMethod)
				{
					// System constructors need a mapping for the target language. Rust first tries
					// the variant for generics with primitive arguments or with reference
					// arguments, then falls back to plain Rust.
					ITargetMethod tm = null;
					if (it.Lang == TargetLang.Rust)
					{
						if (ValTyp.HasGenWithPrim)
							tm = (RealConstr as SMemberMethod).GetTarget(TargetLang.Rustprim);
						else if (ValTyp.HasGenWithRef)
							tm = (RealConstr as SMemberMethod).GetTarget(TargetLang.Rustref);
						if (tm == null)
							tm = (RealConstr as SMemberMethod).GetTarget(it.Lang);
					}
					else
						tm = (RealConstr as SMemberMethod).GetTarget(it.Lang);
					if (tm == null)
						it.AddError(string.Format("Constructor {0} not supported in {1}", this, it.Lang));
					else
					{
						// Lets the target mapping check the call against arguments built for the
						// language.
						List<IExpression> args = new List<IExpression>();
						foreach (MethodArgument am in m_Params)
							args.Add(am.CreateValue(it.Lang));
						tm.CheckCall(it,this, args);
					}
				}
			}
			// The null check makes the initializer method get created once, even if Correct runs
			// again.
			if (Initials.Count > 0 && RealMethodWithInits == null && ValTyp.Real != null)
			{
				UType ut;
				string name;
				// For a system type the method goes into the current owner type, and its name
				// includes the type name. For a user type it goes into that type. Both names end
				// with a value from GetRandVal.
				if (ValTyp.IsSystem)
				{
					ut = it.OwnerType;
					name = string.Format("_new{0}_{1}", ValTyp.Real.Name, it.GetRandVal());
				}
				else
				{
					ut = ValTyp.Real as UType;
					name = string.Format("_new{0}", it.GetRandVal());
				}
				if (ut != null)
				{
					// The error is reported, but the method is still created.
					if (ValTyp.IsPsevdoEnum)
						it.AddError("Constructor of Bit-enum class not supports bracket {...} initialization.");
					RealMethodWithInits = ut.CreateNewInitialsMethod(ValTyp.Real, this, name, it);
				}
			}
			return this;
		}

		/// <summary>
		/// Branches on the target language. Languages with no branch get a marker text written into
		/// the output.
		/// </summary>
		public override void Generate(StringBuilder res, GenParams pars)
		{
			if (pars.Lang == TargetLang.Java)
				_generateJava(res, pars);
			else if (pars.Lang == TargetLang.CSharp)
				_generateCSharp(res, pars);
			else if (pars.Lang == TargetLang.Python)
				_generatePython(res, pars);
			else if (pars.Lang == TargetLang.Rust)
				_generateRust(res, pars);
			else if (pars.Lang == TargetLang.PHP ||
				pars.Lang == TargetLang.JS)
				_generateJS_PHP(res, pars);
			else
				res.AppendFormat("[new] not supported in {0}", pars.Lang);
		}

		/// <summary>
		/// C# output keeps the source form.
		/// </summary>
		private void _generateCSharp(StringBuilder res, GenParams pars)
		{
			res.AppendFormat("new ");
			if (ValTyp == null)
				res.Append('?');
			else
			{
				// For a sized array such as new int[n], the type is written with ArrayDim set to
				// 0, so the brackets come from the arguments. ArrayDim is then restored. For
				// example, int with ArrayDim 1 and argument n gives "new int[n]".
				int d = ValTyp.ArrayDim;
				if (IsArray && m_Params.Count > 0)
					ValTyp.ArrayDim = 0;
				ValTyp.Generate(res, pars);
				ValTyp.ArrayDim = d;
			}
			if (IsArray)
			{
				foreach (MethodArgument a in m_Params)
				{
					res.Append('[');
					// With elements present the brackets stay empty, as in "new int[] {1, 2}".
					if (ArrInit.Count == 0)
						a.Generate(res, pars);
					res.Append(']');
				}
				if (ArrInit.Count > 0)
				{
					res.Append(" {");
					for (int i = 0; i < ArrInit.Count; i++)
					{
						if (i > 0)
							res.Append(", ");
						ArrInit[i].Generate(res, pars);
					}
					res.Append("}");
				}
			}
			else
			{
				res.Append('(');
				foreach (MethodArgument a in m_Params)
				{
					if (a != m_Params[0])
						res.Append(", ");
					a.Generate(res, pars);
				}
				res.Append(")");
				if (Initials.Count > 0)
				{
					res.Append(" { ");
					bool f = true;
					foreach (KeyValuePair<string, Expression> pair in Initials)
					{
						if (f)
							f = false;
						else
							res.Append(", ");
						res.AppendFormat("{0} = ", pair.Key);
						pair.Value.Generate(res, pars);
					}
					res.Append(" }");
				}
				// Collection initializer: new List<int>() { 1, 2 }.
				for (int i = 0; i < ArrInit.Count; i++)
				{
					res.Append(i == 0 ? " { " : ", ");
					ArrInit[i].Generate(res, pars);
				}
				if (ArrInit.Count > 0)
					res.Append(" }");
			}
		}

		private void _generateJava(StringBuilder res, GenParams pars)
		{
			// A bound delegate handler is written as a reference to the handler.
			if (RealHandler != null)
			{
				RealHandler.GenerateRef(res, pars, this);
				return;
			}
			// A List with only element initializers becomes an ArrayList wrapping Arrays.asList of
			// the elements.
			if (ValTyp != null)
				if (ValTyp.BaseName == "List" && ArrInit.Count > 0 && m_Params.Count == 0)
				{
					res.Append("new java.util.ArrayList< >(java.util.Arrays.asList(");
					for (int i = 0; i < ArrInit.Count; i++)
					{
						if (i > 0)
							res.Append(", ");
						ArrInit[i].Generate(res, pars);
					}
					res.Append("))");
					return;
				}
			// Enums declared in source, without initializers, are created through a static
			// of(...) on the root type, taking at most the first argument.
			if (RealMethodWithInits == null && ValTyp != null &&
				ValTyp.Real is UType && ValTyp.ArrayDim == 0 &&
				ValTyp.Real.Typ == TypeKind.Enum)
			{
				(ValTyp.Real as UType).RootType.GenerateRef(res, pars);
				res.Append(".of(");
				if (m_Params.Count > 0)
					m_Params[0].Generate(res, pars);
				res.Append(")");
				return;
			}
			// Initializers are applied by calling the generated method with the constructor
			// arguments followed by the initializer values.
			if (RealMethodWithInits is UMemberMethod)
			{
				List<IExpression> pars2 = new List<IExpression>();
				foreach (MethodArgument a in m_Params)
					pars2.Add(a.CreateValue(pars.Lang));
				foreach (KeyValuePair<string, Expression> pair in Initials)
					pars2.Add(pair.Value);
				(RealMethodWithInits as UMemberMethod).GenerateCall(res, pars, this, pars2);
				return;
			}
			res.AppendFormat("new ");
			// A non-generic, non-array type is written through the constructor's target mapping.
			// InNew stays set only while that call is generated.
			if (RealConstr != null && (ValTyp.ArrayDim == 0))
			{
				if (ValTyp.GenArgs == null || ValTyp.GenArgs.Count == 0)
				{
					ITargetMethod tm = RealConstr as ITargetMethod;
					if (RealConstr is SMemberMethod)
						tm = (RealConstr as SMemberMethod).GetTarget(pars.Lang);
					if (tm == null)
					{
						res.AppendFormat("ERROR: Constructor {0} not supported in {1}", RealConstr, pars.Lang);
						return;
					}
					pars.InNew = true;
					List<IExpression> pars2 = new List<IExpression>();
					foreach (MethodArgument a in m_Params)
						pars2.Add(a.CreateValue(pars.Lang));
					tm.GenerateCall(res, pars, this, pars2);
					pars.InNew = false;
					return;
				}
			}
			if (ValTyp == null)
				res.Append('?');
			else
			{
				// The generic arguments are copied. For arrays they are cleared before the type is
				// written, because Java does not allow creating arrays of a generic type, and they
				// are restored afterwards.
				List<GenericArgument> genArgs = new List<GenericArgument>(ValTyp.GenArgs);
				if (genArgs.Count >= 0 && ValTyp.ArrayDim > 0)
					ValTyp.GenArgs.Clear();
				pars.InNew = true;
				// KeyValuePair is written as java.util.AbstractMap.SimpleEntry.
				if (ValTyp.Real != null && ValTyp.Real.Name == "KeyValuePair" &&
					ValTyp.ArrayDim == 0 && genArgs.Count > 0)
					res.Append("java.util.AbstractMap.SimpleEntry");
				else
					ValTyp.Generate(res, pars);
				pars.InNew = false;
				if (genArgs.Count > 0)
				{
					if (ValTyp.GenArgs.Count == 0)
						ValTyp.GenArgs.AddRange(genArgs);
					// If the written type did not end with '>', angle brackets are added.
					// KeyValuePair gets its arguments written out. Other types get an empty
					// diamond, such as "new HashMap<>" before the argument list.
					if (res[res.Length - 1] != '>' && ValTyp.ArrayDim == 0)
					{
						res.Append("<");
						if (ValTyp.Real != null && ValTyp.Real.Name == "KeyValuePair")
							for (int i = 0; i < genArgs.Count; i++)
							{
								if (i > 0)
									res.Append(", ");
								genArgs[i].Generate(res, pars);
							}
						res.Append(">");
					}
				}
				else if (ValTyp.Real is SType && (ValTyp.Real as SType).AlwaysGenericCount > 0 &&
					res[res.Length - 1] != '>')
					res.Append("< >");
			}
			if (IsArray)
			{
				// With sizes, the "[]" pairs the type wrote are cut, two characters per dimension.
				// For example, "new int[][]" with sizes a and b becomes "new int[a][b]". With
				// neither sizes nor elements, " { }" gives an empty array literal.
				if (ValTyp != null && ValTyp.ArrayDim > 0)
					if (m_Params.Count > 0)
						res.Length -= 2 * ValTyp.ArrayDim;
					else if (ArrInit.Count == 0)
						res.Append(" { }");
				foreach (MethodArgument a in m_Params)
				{
					res.Append('[');
					if (ArrInit.Count == 0)
						a.Generate(res, pars);
					res.Append(']');
				}
				if (ArrInit.Count > 0)
				{
					res.Append(" {");
					for (int i = 0; i < ArrInit.Count; i++)
					{
						if (i > 0)
							res.Append(", ");
						ArrInit[i].Generate(res, pars);
					}
					res.Append("}");
				}
			}
			else
			{
				res.Append('(');
				// An exception built from a value and a string gets one message that joins them
				// with a space.
				if (ValTyp != null && ValTyp.IsException && m_Params.Count == 2 &&
					m_Params[1].ValTyp != null && m_Params[1].ValTyp.IsStdString)
				{
					m_Params[0].Generate(res, pars);
					res.Append(" + \" \" + ");
					m_Params[1].Generate(res, pars);
				}
				else
				{
					foreach (MethodArgument a in m_Params)
					{
						if (a != m_Params[0])
							res.Append(", ");
						a.Generate(res, pars);
					}
				}
				res.Append(")");
			}
		}

		private void _generateRust(StringBuilder res, GenParams pars)
		{
			// Without a type nothing is written.
			if (ValTyp == null)
				return;
			if (RealMethodWithInits is UMemberMethod)
			{
				List<IExpression> pars2 = new List<IExpression>();
				foreach (MethodArgument a in m_Params)
					pars2.Add(a.CreateValue(pars.Lang));
				foreach (KeyValuePair<string, Expression> pair in Initials)
					pars2.Add(pair.Value);
				(RealMethodWithInits as UMemberMethod).GenerateCall(res, pars, this, pars2);
				return;
			}
			// A bit-enum type is created as the default value of its numeric type.
			if (ValTyp.IsPsevdoEnum && ValTyp.EnumNumType != null)
			{
				ValTyp.EnumNumType.GenerateDefaultValue(res, pars);
				return;
			}
			// A user constructor call is wrapped in Rc::new(RefCell::new(...)) when the type is
			// held in a RefCell.
			if (RealConstr is UMemberMethod)
			{
				List<IExpression> pars2 = new List<IExpression>();
				foreach (MethodArgument a in m_Params)
					pars2.Add(a.CreateValue(pars.Lang));
				foreach (KeyValuePair<string, Expression> pair in Initials)
					pars2.Add(pair.Value);
				if (ValTyp.IsRustRefCell)
					res.Append("Rc::new(RefCell::new(");
				(RealConstr as UMemberMethod).GenerateCall(res, pars, this, pars2);
				if (ValTyp.IsRustRefCell)
					res.Append("))");
				return;
			}
			if (RealConstr is SMemberMethod)
			{
				ITargetMethod tm = RealConstr as ITargetMethod;
				if (RealConstr is SMemberMethod)
				{
					if (pars.Lang == TargetLang.Rust && ValTyp != null)
					{
						if (ValTyp.HasGenWithPrim)
							tm = (RealConstr as SMemberMethod).GetTarget(TargetLang.Rustprim);
						else if (ValTyp.HasGenWithRef)
							tm = (RealConstr as SMemberMethod).GetTarget(TargetLang.Rustref);
						if (tm == null)
							tm = (RealConstr as SMemberMethod).GetTarget(pars.Lang);
					}
					else
						tm = (RealConstr as SMemberMethod).GetTarget(pars.Lang);
					// A system target containing with_len(, or the ::new( of a sized array of
					// primitives, is emitted as with_len( with the element default value and the
					// length converted to int, giving a sized vector.
					if (tm != null && (tm.ToString().Contains("with_len(") || IsArray && ValTyp.HasGenWithPrim) && ValTyp.GetArrayItemType() != null &&
						ParamsCount == 1 && ArrInit.Count == 0)
					{
						// Example: a target starting "Vec::new(" is cut after '(' and renamed to
						// "Vec::with_len(". It is followed by the element default and the length
						// converted to int.
						int p = tm.ToString().IndexOf('(');
						res.Append(tm.ToString().Substring(0, p + 1).Replace("::new(", "::with_len("));
						ValType ivt = ValTyp.GetArrayItemType();
						ivt.GenerateDefaultValue(res, pars);
						res.Append(", ");
						IExpression ie = m_Params[0].CreateValue(TargetLang.Rust);
						ExpressionTotype.GenerateWithConversion(ie,
							new ValType("int", null), res, pars);
						res.Append(")");
						return;
					}
				}
				if (tm == null)
				{
					res.AppendFormat("ERROR: Constructor {0} not supported in {1}", RealConstr, pars.Lang);
					return;
				}
				List<IExpression> pars2 = new List<IExpression>();
				foreach (MethodArgument a in m_Params)
					pars2.Add(a.CreateValue(pars.Lang));
				tm.GenerateCall(res, pars, this, pars2);
				if (ValTyp != null && !ValTyp.IsSystem && !pars.UsedTypes.Contains(ValTyp.Real))
					pars.UsedTypes.Add(ValTyp.Real);
				// When the call ends in "::new()" and elements exist, the five characters "new()"
				// are replaced. For example, "Vec::new()" becomes "Vec::from_vec(vec![a, b])".
				if (ArrInit.Count > 0 && res.ToString().EndsWith("::new()"))
				{
					res.Length -= 5;
					res.Append("from_vec(vec![");
					ValType vt = ValTyp.GetArrayItemType();
					bool mutRef = false;
					// For string-reference elements, a copy of the item type is switched to a
					// mutable reference and each element is prefixed with &.
					if (vt.IsRustRef && vt.IsStdString)
					{
						vt = new ValType(vt);
						vt.RustTyp = RustRefType.RefMut; // create new refType before &
						mutRef = true;
					}
					for (int i = 0; i < ArrInit.Count; i++)
					{
						if (i > 0)
							res.Append(", ");
						if (mutRef)
							res.Append("&");
						ExpressionTotype.GenerateWithConversion(ArrInit[i], vt, res, pars);
					}
					res.Append("])");
				}
				return;
			}
			// No constructor but elements exist: the type is written and then turned into a
			// from_vec call.
			if (ArrInit.Count > 0 && ValTyp.GetArrayItemType() != null)
			{
				ValTyp.Generate(res, pars);
				// Generic arguments are stripped back to the '<' matching the final '>' so the
				// call reads Type::from_vec.
				if (res[res.Length - 1] == '>')
				{
					// Example: for "Vec<Option<i32>>", the two '>' raise depth to 2. The inner '<'
					// lowers it to 1 and the outer '<' to 0, which cuts the text back to "Vec".
					int depth = 0;
					for (int i = res.Length - 1; i > 0; i--)
						if (res[i] == '>')
							depth++;
						else if (res[i] == '<' && --depth == 0)
						{
							res.Length = i;
							break;
						}
				}
				res.Append("::from_vec(vec![");
				ValType vt = ValTyp.GetArrayItemType();
				bool mutRef = false;
				if (vt.IsRustRef && vt.IsStdString)
				{
					vt = new ValType(vt);
					vt.RustTyp = RustRefType.RefMut; // create new refType before &
					mutRef = true;
				}
				for (int i = 0; i < ArrInit.Count; i++)
				{
					if (i > 0)
						res.Append(", ");
					if (mutRef)
						res.Append("&");
					ExpressionTotype.GenerateWithConversion(ArrInit[i], vt, res, pars);
				}
				res.Append("])");
				return;
			}
			// Fallback: an empty struct literal such as "Foo { }".
			ValTyp.Generate(res, pars);
			res.Append(" {");
			res.Append(" }");
		}

		private void _generatePython(StringBuilder res, GenParams pars)
		{
			// XmlDocument becomes None, with a trailing Python comment.
			if (ValTyp != null && ValTyp.IsSystemName("XmlDocument"))
			{
				res.Append("None # new XmlDocument");
				return;
			}
			// Delegate creation writes the handler argument itself.
			if (ValTyp != null && ValTyp.DelegateMethod != null && m_Params.Count == 1)
			{
				m_Params[0].Generate(res, pars);
				return;
			}
			// The constructor mapping is used only when there is no initializer method and there
			// are no elements.
			if (RealConstr != null && RealMethodWithInits == null && ArrInit.Count == 0)
			{
				ITargetMethod tm = RealConstr as ITargetMethod;
				if (RealConstr is SMemberMethod)
					tm = (RealConstr as SMemberMethod).GetTarget(pars.Lang);
				if (tm == null)
				{
					res.AppendFormat("ERROR: Constructor {0} not supported in {1}", RealConstr, pars.Lang);
					return;
				}
				List<IExpression> pars2 = new List<IExpression>();
				foreach (MethodArgument a in m_Params)
					pars2.Add(a.CreateValue(pars.Lang));
				tm.GenerateCall(res, pars, this, pars2);
				if (ValTyp != null && !ValTyp.IsSystem && !pars.UsedTypes.Contains(ValTyp.Real))
					pars.UsedTypes.Add(ValTyp.Real);
				return;
			}
			if (RealMethodWithInits is UMemberMethod)
			{
				List<IExpression> pars2 = new List<IExpression>();
				foreach (MethodArgument a in m_Params)
					pars2.Add(a.CreateValue(pars.Lang));
				foreach (KeyValuePair<string, Expression> pair in Initials)
					pars2.Add(pair.Value);
				(RealMethodWithInits as UMemberMethod).GenerateCall(res, pars, this, pars2);
				return;
			}
			// An event becomes an empty Python list.
			if (ValTyp != null && ValTyp.IsEvent)
			{
				res.Append("list()");
				return;
			}
			ValType vt = ValTyp == null ? null : ValTyp.GetArrayItemType();
			// Elements become a list literal, wrapped in bytearray when the item type is byte.
			if (ArrInit.Count > 0)
			{
				bool quit = false;
				if (vt != null && vt.IsStdByte)
				{
					res.Append("bytearray(");
					quit = true;
				}
				res.Append("[");
				for (int i = 0; i < ArrInit.Count; i++)
				{
					if (i > 0)
						res.Append(", ");
					ArrInit[i].Generate(res, pars);
				}
				res.Append("]");
				if (quit)
					res.Append(")");
				return;
			}
			// A one-dimensional array with a numeric size becomes Utils.newArray(n, fill), or
			// newArrayOfBytes for bytes. The fill is 0 for numbers, False for bool and None
			// otherwise.
			if (ValTyp != null)
				if (ValTyp.ArrayDim > 0 && m_Params.Count == ValTyp.ArrayDim)
				{
					ValType vt2 = new ValType(ValTyp);
					vt2.ArrayDim = 0;
					if (ValTyp.ArrayDim == 1 && m_Params[0].ValTyp != null &&
						m_Params[0].ValTyp.IsNumeric)
					{
						res.Append("Utils.newArray");
						if (vt2.IsStdByte)
							res.Append("OfBytes");
						res.Append('(');
						m_Params[0].Generate(res, pars);
						if (vt2.IsNumeric || vt2.IsRealNumeric)
						{
							res.Append(", 0)");
							return;
						}
						if (vt2.IsBoolean)
						{
							res.Append(", False)");
							return;
						}
						res.Append(", None)");
						return;
					}
				}
			// Fallback: a call of the type with the arguments, as in "Foo(a, b)".
			if (ValTyp != null)
			{
				ValTyp.Generate(res, pars);
				res.Append("(");
				for (int i = 0; i < m_Params.Count; i++)
				{
					if (i > 0)
						res.Append(", ");
					m_Params[i].Generate(res, pars);
				}
				res.Append(")");
			}
		}

		private void _generateJS_PHP(StringBuilder res, GenParams pars)
		{
			// Delegate creation writes the handler argument itself.
			if (ValTyp != null && ValTyp.DelegateMethod != null && m_Params.Count == 1)
			{
				m_Params[0].Generate(res, pars);
				return;
			}
			if (RealConstr != null && RealMethodWithInits == null && ArrInit.Count == 0)
			{
				ITargetMethod tm = RealConstr as ITargetMethod;
				if (RealConstr is SMemberMethod)
					tm = (RealConstr as SMemberMethod).GetTarget(pars.Lang);
				if (tm == null)
				{
					res.AppendFormat("ERROR: Constructor {0} not supported in {1}", RealConstr, pars.Lang);
					return;
				}
				List<IExpression> pars2 = new List<IExpression>();
				foreach (MethodArgument a in m_Params)
					pars2.Add(a.CreateValue(pars.Lang));
				// "new " is added unless the target text already starts with it, or, in JS, starts
				// with Array.from.
				if (pars.Lang != TargetLang.JS ||
					!tm.ToString().StartsWith("Array.from"))
					if (!tm.ToString().StartsWith("new "))
						res.Append("new ");
				tm.GenerateCall(res, pars, this, pars2);
				if (ValTyp != null && !ValTyp.IsSystem && !pars.UsedTypes.Contains(ValTyp.Real))
					pars.UsedTypes.Add(ValTyp.Real);
				return;
			}
			if (RealMethodWithInits is UMemberMethod)
			{
				List<IExpression> pars2 = new List<IExpression>();
				foreach (MethodArgument a in m_Params)
					pars2.Add(a.CreateValue(pars.Lang));
				foreach (KeyValuePair<string, Expression> pair in Initials)
					pars2.Add(pair.Value);
				(RealMethodWithInits as UMemberMethod).GenerateCall(res, pars, this, pars2);
				return;
			}
			if (ValTyp != null && ValTyp.IsEvent)
			{
				// PHP events use MyList, and JS events use an Array.
				res.Append(pars.Lang == TargetLang.PHP ? "new MyList()" : "new Array()");
				return;
			}
			ValType vt = ValTyp == null ? null : ValTyp.GetArrayItemType();
			string topt = null;
			// In JS, one-dimensional arrays of these primitive item types use the matching typed
			// array.
			if (pars.Lang == TargetLang.JS && vt != null && vt.ArrayDim == 0)
			{
				if (vt.IsSystemName("byte"))
					topt = "Uint8Array";
				else if (vt.IsSystemName("sbyte"))
					topt = "Int8Array";
				else if (vt.IsSystemName("short"))
					topt = "Int16Array";
				else if (vt.IsSystemName("ushort"))
					topt = "Uint16Array";
				else if (vt.IsSystemName("int"))
					topt = "Int32Array";
				else if (vt.IsSystemName("float"))
					topt = "Float32Array";
				else if (vt.IsSystemName("double"))
					topt = "Float64Array";
			}
			// Elements: PHP wraps the literal in MyList::WrapArrayConst, and JS wraps it in the
			// typed array when one applies.
			if (ArrInit.Count > 0)
			{
				bool quit = false;
				if (pars.Lang == TargetLang.PHP)
				{
					res.Append("MyList::WrapArrayConst(");
					quit = true;
				}
				else if (topt != null)
				{
					res.AppendFormat("new {0}(", topt);
					quit = true;
				}
				res.Append("[");
				for (int i = 0; i < ArrInit.Count; i++)
				{
					if (i > 0)
						res.Append(", ");
					ArrInit[i].Generate(res, pars);
				}
				res.Append("]");
				if (quit)
					res.Append(")");
				return;
			}
			if (ValTyp != null)
				if (ValTyp.ArrayDim > 0 && m_Params.Count == ValTyp.ArrayDim)
				{
					// One size only. A JS typed array takes the length, a plain JS Array is filled
					// with the item default, and PHP calls MyList::CreateArray(n, default). More
					// than one size writes an ERROR marker.
					if (ParamsCount == 1)
					{
						if (topt != null)	// JS
						{
							res.AppendFormat("new {0}(", topt);
							m_Params[0].Generate(res, pars);
							res.Append(")");
							return;
						}
						else if (pars.Lang == TargetLang.JS)
						{
							res.Append("Array(");
							m_Params[0].Generate(res, pars);
							res.Append(")");
							if (vt != null)
							{
								res.Append(".fill(");
								vt.GenerateDefaultValue(res, pars);
								res.Append(")");
							}
						}
						else
						{
							res.Append("MyList::CreateArray(");
							m_Params[0].Generate(res, pars);
							if (vt != null)
							{
								res.AppendFormat(", ");
								vt.GenerateDefaultValue(res, pars);
							}
							res.Append(")");
						}
						return;
					}
					res.AppendFormat(" ERROR: {0} ", ToString());
					return;
				}
			// Fallback: "new Foo(a, b)".
			if (ValTyp != null)
			{
				res.Append("new ");
				ValTyp.Generate(res, pars);
				res.Append("(");
				for (int i = 0; i < m_Params.Count; i++)
				{
					if (i > 0)
						res.Append(", ");
					m_Params[i].Generate(res, pars);
				}
				res.Append(")");
			}
		}
	}
	
}
