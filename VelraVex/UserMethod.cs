/*
 * Represents one parsed method, constructor, finalizer or operator overload, with its parameters,
 * generic parameters and body, and carries it from linking to target code. DoBeforeSecondStep
 * links constraint and parameter types and registers extension methods. DoSecondStep runs once: it
 * finds the overridden base member, adjusts modifiers and inserts base-constructor calls, guards
 * and return statements into Body for each target language. SetTargetNames chooses emitted names;
 * the CalcThrows methods merge exception types across called and overriding methods; CalcModify
 * and CalcModifyParam decide Rust mutability. Generate and GenerateCall dispatch by language to
 * per-language writers that read the state these passes leave in Body, Overrided and Modifs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VelraVex
{
	/// <summary>
	/// This class represents methods, constructors and destructors in VelraVex language
	/// </summary>
	public class UserMethod : UserMember, UMemberMethod, ICanHasVariables, ICanHasNameables
	{
		#region Fields
		/// <summary>
		/// This is one from psevdo operators of enum, like 'bool enum& operator|(enum a, enum b)'
		/// Other enum items must have Target attribute with code
		/// </summary>
		public bool IsPsevdoEnumItem;

		/// <summary>
		/// Type of overlay - result type of operators + or - or = 
		/// </summary>
		public ValType OverlayType;

		/// <summary>
		/// For overlay operator: +, ==, [] ...
		/// </summary>
		public NOpers OverlayOperator;

		/// <summary>
		/// For null operator
		/// </summary>
		public ValType OverlayOperatorType;

		/// <summary>
		/// Ordered parameter list; when the first entry has IsThis it is the extension receiver,
		/// and the call generators shift argument indexes by one to skip it.
		/// </summary>
		List<MethodParameter> m_Params = new List<MethodParameter>();
		List<GenericParameter> m_GenParams = new List<GenericParameter>();
		/// <summary>
		/// All types, which are used (in params or in body)
		/// </summary>
		List<UType> m_AllUsedScriptTypes = new List<UType>();
		/// <summary>
		/// Types written as import lines at the top of PHP, Python and JS bodies; this class only
		/// reads the list.
		/// </summary>
		List<UType> m_LocalImportTypes = new List<UType>();
		/// <summary>
		/// Methods that override this one; a derived method adds itself here during its own
		/// DoSecondStep, checking Contains first, and CalcThrowsPrepare walks the list
		/// transitively.
		/// </summary>
		List<UMemberMethod> m_Overrides = new List<UMemberMethod>();

		/// <summary>
		/// Backing field for Body; assign through the property so the block's Parent is set to this
		/// method.
		/// </summary>
		Block m_Body;
		/// <summary>
		/// Body text - lines, which are inserted to the body instead of generated code
		/// </summary>
		public List<string> BodyText;
		/// <summary>
		/// If it used, then for Rust all text from BodyText is inserted to the body,
		/// and all occurences of &lt;&lt;FIELD&gt;&gt; replaced
		/// to .TargetName of this member
		/// </summary>
		public ITargetNameable BodyTextField;

		/// <summary>
		/// If it used, then for Rust all text from BodyText is inserted to the body,
		/// and all occurences of &lt;&lt;FIELD2&gt;&gt; 
		/// replaced to .TargetName of this member
		/// </summary>
		public ITargetNameable BodyTextField2;

		/// <summary>
		/// If this method is finalizer
		/// </summary>
		public bool IsFinalizer;

		/// <summary>
		/// JS has generator (yield in body)
		/// </summary>
		public bool IsYield;

		/// <summary>
		/// In Rust forces &amp;mut self
		/// </summary>
		public bool RustSelfMut;

		/// <summary>
		/// If this method is a constructor and parent class
		/// needs in parameters but derived class has default constructor without parameters - 
		/// we must parse method (for type resolve) and generate the code.
		/// So we store unparsed data here
		/// </summary>
		public IUnparsedData UnparsedBaseConstructorData;
		/// <summary>
		/// Set only for C# in DoSecondStep and written after the parameter list as a constructor
		/// initializer; other languages insert the same call as the first body statement instead.
		/// </summary>
		ExpressionPoint ParsedBaseConstructor;

		/// <summary>
		/// If this function has this file reference - its content (for now text) replaces body
		/// </summary>
		public Resource ResourceFile;
		#endregion

		/// <summary>
		/// Base or interface method this one overrides, found during DoSecondStep; left null when
		/// no match was found or when the override link was dropped.
		/// </summary>
		IMemberMethod m_Overrided;
		// This is temp var
		public bool Outed;
		/// <summary>
		/// Set on the first entry to DoSecondStep so that later calls, for example from
		/// AddReturnValue, return at once.
		/// </summary>
		bool sec;
		/// <summary>
		/// Cached Rust mutability of the receiver; Undefined until CalcModify stores a result, and
		/// ModifyInstance computes it on first read.
		/// </summary>
		ModifyMode m_Modif;

		/// <summary>
		/// Only the owning node is passed on; every other field starts at its default and is filled
		/// by the parser and the linking passes.
		/// </summary>
		public UserMethod(StructNode own)
			: base(own)
		{
		}

		/// <summary>
		/// Used in code generation
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool CheckName(string name)
		{
			// Exact, case-sensitive comparison with Name.
			if (name == Name) return true;
			return false;
		}

		/// <summary>
		/// If this value has reference to value
		/// </summary>
		public RustRefType RefTyp
		{
			get
			{
				// Mirrors the Rust reference kind of the return type; constructors and finalizers,
				// which have no ValTyp, report Default.
				if (ValTyp != null) return ValTyp.RustTyp;
				return RustRefType.Default;
			}
		}

		public override string TargetName
		{
			get
			{
				// Outside Rust, an instance constructor is always emitted under the owner type's
				// name, as Java, C#, PHP and JS constructors need; static constructors fall
				// through to the rules below.
				if( IsConstructor && !IsStatic
					&& Lang != TargetLang.Rust)
					return ((UserType)OwnerType).TargetName;

				// An override reuses the emitted name of its base so that it really overrides in
				// the target; the self-check stops a method linked to itself from recursing.
				if (Overrided is UserMethod && Overrided != this)
				{
					string s = ((UserMethod)Overrided).TargetName;
					if (s != null) return s;
				}
				// A system base member supplies its mapped target name when it has one; Rust
				// ignores this mapping.
				if (Overrided is SMemberMethod && Lang != TargetLang.Rust)
				{
					ITargetMethod tm = ((SMemberMethod)Overrided).GetTarget(Lang);
					if (tm != null && !string.IsNullOrEmpty(tm.TargetName))
						return tm.TargetName;
				}
				// Last fallbacks: a name stored by SetTargetNames, then the source name unchanged.
				if( base.TargetName != null) return base.TargetName;
				return Name;
			}
			set
			{
				// Writes are ignored while a base member provides the name, so the getter's
				// inherited name wins; in Rust only a user-method base blocks the write, elsewhere
				// any overridden member does.
				if (Lang == TargetLang.Rust)
				{
					if (Overrided is UserMethod && Overrided != this)
						return;
					base.TargetName = value;
				}
				else
				{
					if (Overrided != null) return;
					base.TargetName = value;
				}
			}
		}

		#region Params
		public List<MethodParameter> Params { get { return m_Params; } }
		public int ParamsCount { get { return m_Params.Count; } }
		public IMethodParameter GetParam(int i)
		{
			// An index outside the list yields null instead of throwing.
			if (i >= 0 && i < m_Params.Count) return m_Params[i];
			return null;
		}

		/// <summary>
		/// If this function/method has generic parameters
		/// </summary>
		public List<GenericParameter> GenParams { get { return m_GenParams; } }
		#endregion
		/// <summary>
		/// Main code part
		/// </summary>
		public Block Body
		{
			get { return m_Body; }
			// Setting the body re-parents it to this method; null is allowed and leaves nothing to
			// re-parent.
			set { m_Body = value; if (m_Body != null) m_Body.Parent = this; }
		}

		/// <summary>
		/// If not null - this property is pair to this method (childs class PropertyGet and PropertySet)
		/// </summary>
		public IHasGetSetMethods GetSetParent { get; set; }


		/// <summary>
		/// If this method is constructor
		/// </summary>
		public bool IsConstructor { get { return ValTyp == null && !IsFinalizer; } }

		public bool IsToString
		{
			get
			{
				// Only a parameterless ToString counts; CalcModify treats it as never mutating and
				// the PHP, Python and JS writers map it to __toString, __str__ and toString.
				return Name == "ToString" && ParamsCount == 0;
			}
		}
		/// <summary>
		/// If this method uses ArrayList methods, which can change list length
		/// like .Add(), .insert() and so on - can be needed to code generation
		/// </summary>
		public bool ChangeListLength { get { return false; } }

		/// <summary>
		/// If this method uses '.out' marked parameters - can be ignored or need some error
		/// </summary>
		public bool IgnoreRefOutParams { get { return false; } }

		/// <summary>
		/// If in this method are used resources
		/// </summary>
		public bool UseResources { get { return false; } }

		/// <summary>
		/// If this is unit test
		/// </summary>
		public bool IsUnitTest
		{
			get
			{
				// True when the Unittest bit is present in Modifs, whatever other bits are set.
				if ((Modifs & MemberModifier.Unittest) != 0) return true;
				return false;
			}
		}

		/// <summary>
		/// This list created after link step 3
		/// </summary>
		public List<IType> AllThrowedExceptions { get; set; }

		/// <summary>
		/// All used types from scripting classes (in .Default and body)
		/// </summary>
		public List<UType> AllUsedScriptTypes { get { return m_AllUsedScriptTypes; } }

		/// <summary>
		/// Contains Types which used inside body
		/// </summary>
		public List<UType> LocalImportTypes { get { return m_LocalImportTypes; } }

		public List<UMemberMethod> Overrides { get { return m_Overrides; } }

		public IMemberMethod Overrided
		{
			get { return m_Overrided; }
			set { m_Overrided = value; }
		}

		public bool IsOveridedOf(IMemberMethod m)
		{
			// Walks the Overrided chain upward; the loop compares each ancestor with m before
			// checking its type and stops at the first one that is not a UserMethod, so the cast
			// in the step only ever sees UserMethod instances.
			for (IMemberMethod i = Overrided; i != null; i = ((UserMethod)i).Overrided)
			{
				if (i == m) return true;
				if (!(i is UserMethod)) break;
			}
			return false;
		}

		public object Tag { get; set; }

		#region IStructNode implementation
		public override List<StructNode> GetChildren()
		{
			// Returns a new empty list each time: parameters and body are not reported as children
			// through this method.
			List<StructNode> l = new List<StructNode>();
			return l;
		}

		public void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
		{
			// Adds the real return type and each real parameter type as keys with empty member
			// lists, never replacing an existing entry, then lets the body add what it uses.
			if (ValTyp != null && ValTyp.Real != null
				&& !res.ContainsKey(ValTyp.Real))
				res.Add(ValTyp.Real, new List<IMember>());

			for (int i = 0; i < ParamsCount; i++)
			{
				IMethodParameter p = GetParam(i);
				if (p.ValTyp != null && p.ValTyp.Real != null
					&& !res.ContainsKey(p.ValTyp.Real))
				{
					res.Add(p.ValTyp.Real, new List<IMember>());
				}
			}
			if (Body != null) Body.GetTypesAndMembers(res);
		}

		#endregion
		public GenericParameter FindGenParam(string name)
		{
			// Linear search by exact name; the first match wins and null means no such generic
			// parameter.
			foreach (GenericParameter g in m_GenParams)
			{
				if (g.Name == name) return g;
			}
			return null;
		}

		public override void AddError(string msg)
		{
			// Diagnostics raised on a property accessor are reported on the owning property
			// instead, so they appear under the property; GetSetParent is cast to UserMember for
			// this.
			if (GetSetParent != null)
				((UserMember)GetSetParent).AddError(msg);
			else base.AddError(msg);
		}
		/// <summary>
		/// Same redirection as AddError, for warnings.
		/// </summary>
		public override void AddWarning(string msg)
		{
			if (GetSetParent != null)
				((UserMember)GetSetParent).AddWarning(msg);
			else base.AddWarning(msg);
		}

		public override string ToString()
		{
			StringBuilder res = new StringBuilder();
			// Builds a readable signature such as "int Add(a, b)", where each parameter prints
			// through its own ToString.
			if (ValTyp != null) res.AppendFormat("{0} ", ValTyp);
			// A method named ".ctor" inside a type prints under the type's name, e.g. "Point(x,
			// y)".
			if (Name == ".ctor" && Parent is IType)
				res.Append(((IType)Parent).Name);
			else
				res.AppendFormat("{0}", Name);
			// Generic arguments are appended only while the text is under 100 characters, e.g. "T
			// Max<T>(a, b)".
			if (GenParams.Count > 0 && res.Length < 100)
			{
				res.Append('<');
				for (int i = 0; i < GenParams.Count; i++)
				{
					if (i > 0) res.Append(", ");
					res.Append(GenParams[i].ToString());
				}
				res.Append('>');
			}
			res.Append("(");
			foreach (MethodParameter mp in Params)
			{
				// The separator test compares each parameter with the first by reference, so a
				// comma precedes every parameter except the first.
				if (mp != Params[0]) res.Append(", ");
				res.Append(mp);
			}
			res.Append(")");
			return res.ToString();
		}

		public override void DoBeforeSecondStep()
		{
			// Base processing runs first; then constraint types of generic parameters and
			// parameter types are linked before DoSecondStep needs them.
			base.DoBeforeSecondStep();

			foreach (GenericParameter g in GenParams)
			{
				foreach (ValType v in g.Wheres)
					v.Link(this, false);
			}
			foreach (MethodParameter mp in Params)
				mp.DoBeforeSecondStep(this);

			// register extension method in solution
			if (Params.Count > 0 && Params[0].IsThis && Params[0].ValTyp != null && Params[0].ValTyp.Real != null)
			{
				// Walks every ancestor; each Solution found records this method under the
				// receiver's real type, creating the list on first use, and the Contains check
				// keeps a repeated pass from adding it twice.
				for (IStructNode sn = Parent; sn != null; sn = sn.Parent)
				{
					Solution sol = sn as Solution;
					if (sol == null) continue;
					IType et = Params[0].ValTyp.Real;
					List<IMemberMethod> ext;
					if (!sol.Extensions.TryGetValue(et, out ext))
						sol.Extensions.Add(et, ext = new List<IMemberMethod>());
					if (!ext.Contains(this))
						ext.Add(this);
				}
			}
			// A static Main with one parameter in a type named Program is forced public so the
			// entry point is visible in the generated code.
			if (Name == "Main" && Params.Count == 1 && OwnerType.Name == "Program" && IsStatic)
				Modifs |= MemberModifier.Public;
		}

		/// <summary>
		/// In this stage we need find all used types (CorrectedTo), namely - all child
		/// expressions in each body
		/// </summary>
		public override void DoSecondStep()
		{
			// Guard makes the whole pass idempotent; later calls leave Body and Modifs as the
			// first call set them.
			if (sec) return;
			sec = true;

			base.DoSecondStep();

			// Unsafe and async members are reported as errors, but processing continues so more
			// diagnostics can follow.
			if ((Modifs & MemberModifier.Unsafe) != 0)
				AddError("Unsafe member not allowed!");
			if ((Modifs & MemberModifier.Async) != 0)
				AddError("Async not yet realized (but in plan)!");

			int p;
			string owner = null;
			// A qualified name marks an explicit interface implementation: "IComparable.CompareTo"
			// gives owner "IComparable" and Name "CompareTo", and the method becomes public; owner
			// then limits the base search below to a base with that name. A leading dot (index 0)
			// is not split.
			if (this.Name != null && (p = this.Name.IndexOf('.')) > 0)
			{
				owner = this.Name.Substring(0, p);
				this.Name = this.Name.Substring(p + 1);
				this.Modifs = this.Modifs | MemberModifier.Public;
			}

			// OverlayType is linked here because, when set, it replaces every base type in the
			// override search below.
			if (OverlayType != null) OverlayType.Link(this, false);

			foreach (GenericParameter g in GenParams)
			{
				foreach (ValType v in g.Wheres)
					v.Link(this, false);
			}

			// Records whether any parameter is out or ref; only the Rust branch reads it.
			bool hasOutRef = false;
			foreach (MethodParameter mp in Params)
			{
				mp.DoSecondStep(this);
				if (mp.IsOut || mp.IsRef) hasOutRef = true;
			}

			if (Body != null) Body.DoSecondStep();

			if (Lang == TargetLang.Rust)
			{
				// For a non-primitive Rust return type still at Default, property accessors get
				// RefCell and other methods get Ref; a standard string is left at Default.
				if (ValTyp != null && !ValTyp.IsPrimitive)
				{
					// calculate type of value; a string is returned by value, since a method
					// mostly builds the string it returns
					if (ValTyp.RustTyp == RustRefType.Default)
					{
						if( GetSetParent != null ) ValTyp.RustTyp = RustRefType.RefCell;
						else if (!ValTyp.IsStdString) ValTyp.RustTyp = RustRefType.Ref;
					}
					// A property setter whose property type is not a Rust reference takes its
					// single value parameter as a Ref.
					if (GetSetParent is UserProperty && ((UserProperty)GetSetParent).SetMethod == this
						&& ParamsCount == 1 && !((UserProperty)GetSetParent).ValTyp.IsRustRef)
						Params[0].ValTyp.RustTyp = RustRefType.Ref;
				}

				// Rust returns out and ref values together with the result as a tuple, so the body
				// must end in a return that the generator can extend; one is appended unless
				// GetAllOperators reports a return as the last operator, creating an empty body if
				// needed.
				if (hasOutRef)
				{
					if (Body == null) Body = new Block(this, "Body");
					List<Operator> res = new List<Operator>();
					Body.GetAllOperators(res);
					if (res.Count == 0 || !(res[res.Count - 1] is OperatorReturn))
						Body.Add(new OperatorReturn(Body));
				}
			}

			int inserted = 0;
			if (UnparsedBaseConstructorData != null)
			{
				// Explicit base-constructor data is parsed; a call such as Base(x) is rewritten
				// into a point expression whose left side names the called type and whose right
				// side is the same call renamed ".ctor", then corrected against this method. If
				// correction fails, nothing is inserted.
				IExpression exp = UnparsedBaseConstructorData.ParseExpression(this);
				if (exp is ExpressionMethod)
				{
					ExpressionPoint p1 = new ExpressionPoint {
						Left = new ExpressionVar { Name = ((ExpressionMethod)exp).Name},
						Right = (Expression)exp
					};
					((ExpressionMethod)exp).Name = ".ctor";
					p1 = p1.Correct(this, false) as ExpressionPoint;
					if (p1 != null)
					{
						// C# keeps the call for the initializer after the signature; other
						// languages prepend it to the body and count it in inserted so later
						// insertions go after it.
						if (Lang == TargetLang.CSharp) ParsedBaseConstructor = p1;
						else	// JS etc..
						{
							// add call constructor in body
							if (Body == null) Body = new Block(this, "Body");
							Body.Insert(0, new OperatorExpression(this) { Expr = p1 });
							inserted++;
						}
					}
				}
			}
			else
			// if base constructor exists then we insert mandatory calling of it in body
			if (Lang != TargetLang.CSharp && _insertCallBaseConstr())
				inserted++;

			// if main construcror - test all fields for constant initializer
			if (Lang != TargetLang.CSharp && Params.Count == 0 && IsConstructor && Body != null
				&& ((UserType)OwnerType).GlobalInst != null && !IsStatic)
			{
				// For a non-static parameterless constructor of a type with a global instance,
				// outside C#, the guard "if (GlobalInst == null) return;" is inserted at index
				// inserted, after any base call; e.g. with one base call it lands at index 1.
				OperatorIfThenElse ie = new OperatorIfThenElse(Body);
				Body.Insert(inserted, ie);
				ie.Condition = new ExpressionOper { Typ = NOpers.Eq };
				((ExpressionOper)ie.Condition)[0] = new ExpressionVar { Name = ((UserType)OwnerType).GlobalInst.Name,
					Real = ((UserType)OwnerType).GlobalInst
				};
				((ExpressionOper)ie.Condition)[1] = new ExpressionNull();
				ie.Condition = ie.Condition.Correct(this, false);
				ie.Then = new Block(ie, "Then");
				ie.Then.Add(new OperatorReturn(ie.Then));
			}
			if (!IsStatic)
			{
				// Searches base types from the last declared to the first; when OverlayType is
				// set, every iteration searches it instead, and an explicit interface owner skips
				// bases with other names.
				for (int i = OwnerType.Basetypes.Count - 1; i >= 0; i--)
				{
					ValType t = OwnerType.Basetypes[i];
					if (OverlayType != null) t = OverlayType;
					if (t.Real != null)
					{
						if (owner == null || t.Real.Name == owner)
						{
							// Looks for a method with this name whose parameters match this
							// method's in the current base type.
							IMemberMethod overrided = TypeHelper.FindMethodByParams(t.Real, Name, this, true, 0);
							if (overrided != null)
							{
								// correct overriding of IComparable.CompareTo method
								if (t.PriorityInterface != null && Body != null && Params.Count == 1 && Lang == TargetLang.Java)
								{
									_correctIComparableBody(overrided);
									break;
								}
								// Links both directions, checking Overrides first so a repeated
								// pass adds no duplicate.
								Overrided = overrided;
								if (overrided is UserMethod && ((UserMethod)overrided).Overrides.Contains(this) == false)
									((UserMethod)overrided).Overrides.Add(this);
								// When an interface is generic, a primitive parameter that
								// corresponds to a generic parameter of the base method is made
								// nullable, except in C#. Example: int becomes int? when the
								// interface method takes T.
								if (t.GenArgs.Count > 0 && t.Real.Typ == TypeKind.Interface && Lang != TargetLang.CSharp)
								{
									// Autocorrect: add '?' if generic argument need and is int and double and etc.
									for (int p1 = 0; p1 < overrided.ParamsCount && p1 < Params.Count; p1++)
									{
										IMethodParameter ip1 = overrided.GetParam(p1);
										if (ip1.ValTyp != null && ip1.ValTyp.RealGenParam != null
											&& Params[p1].ValTyp != null
											&& Params[p1].ValTyp.IsStdPrimitive && !Params[p1].ValTyp.IsNullable)
										{
											Params[p1].ValTyp.IsNullable = true;
										}
									}
								}
								if (!IsConstructor)
								{
									// Overriding a system member outside C# forces this method
									// public, and the owning property too when this is an
									// accessor.
									if (Overrided is SMemberMethod && Lang != TargetLang.CSharp)
									{
										this.Modifs |= MemberModifier.Public;
										if (this.GetSetParent is UserMember)
										{
											UserMember m1 = (UserMember)this.GetSetParent;
											m1.Modifs |= MemberModifier.Public;

											// IEnumerator<> может переопределять метод object GetObject в разных интерфейсах 
											// с разным аргументом типа
											if (this.Name == "GetCurrent" && this.ValTyp != null && this.ValTyp.IsSystemName("object"))
											{
												// Example: GetCurrent returning object in a type
												// that also implements a generic IEnumerator becomes
												// GetCurrent_0, its property gets the same suffix,
												// and the override link and flag are dropped so it
												// no longer claims the generic member's name.
												bool f1 = false;
												foreach (ValType v in this.OwnerType.Basetypes)
												{
													if (v.IsSystemName("IEnumerator") && v.GenArgs.Count > 0)
													{
														f1 = true;
													}
												}
												if (f1)
												{
													this.Overrided = null;
													this.Modifs = this.Modifs & (~MemberModifier.Override);
													this.Name += "_0";
													((UserMember)this.GetSetParent).Name += "_0";
												}
											}
										}
										// Without a target name for the system member nothing can
										// be overridden in the output, so the link, the Override
										// flag and OverlayType are cleared and the search stops;
										// this also happens after the rename above, since
										// Overrided is then null.
										ITargetMethod tm = Overrided == null ? null : ((SMemberMethod)Overrided).GetTarget(Lang);
										if (tm == null || tm.TargetName == null)
										{
											// no target name, can't override
											Overrided = null;
											Modifs &= ~MemberModifier.Override;
											OverlayType = null;
											break;
										}
									}
									// Outside C# the method is marked Override and takes its
									// visibility from the base: public or internal gives public,
									// protected gives protected with public cleared.
									if (Lang != TargetLang.CSharp)
									{
										Modifs |= MemberModifier.Override;
										MemberModifier om = MemberModifier.No;
										if (overrided is UserMember)
											om = ((UserMember)overrided).Modifs;
										if ((om & (MemberModifier.Public | MemberModifier.Internal)) != 0)
											Modifs |= MemberModifier.Public;
										else if ((om & MemberModifier.Protected) != 0)
										{
											// protected in base - protected here
											Modifs |= MemberModifier.Protected;
											Modifs &= ~MemberModifier.Public;
										}
										// if implement interface - then need force make it public
										if (Overrided.Owner.Typ == TypeKind.Interface)
										{
											// Interface members are implemented as public, so
											// protected and private are removed whatever the base
											// had.
											Modifs |= MemberModifier.Public;
											Modifs &= ~MemberModifier.Protected;
											Modifs &= ~MemberModifier.Private;
										}
									}

									// need correct default parameters values (if this is method from other assembly)
									if (Lang == TargetLang.PHP && ParamsCount == Overrided.ParamsCount)
									{
										// PHP checks defaults position by position when counts
										// match: a default here that the base lacks is an error,
										// and a base default missing here is copied; e.g. base f(x
										// = 5) with f(x) here makes this f(x = 5).
										for (int p1 = 0; p1 < m_Params.Count; p1++)
										{
											MethodParameter mp = m_Params[p1];
											IMethodParameter mp1 = Overrided.GetParam(p1);
											if (mp.Default != null && mp1.DefaultVal == null)
												AddError(string.Format("Parameter {0}={1} hasn't default value in overrided method (class {2})",
													mp.Name, mp.Default, Overrided.Owner.Name));
											else
												if (mp.Default == null && mp1.DefaultVal != null)
													mp.Default = mp1.DefaultVal.CloneValue() as Expression;
										}
									}
								}


							}
						}
					}
				}
			}
			// Outside Rust and C#, instance methods are also matched against the root object type;
			// a match replaces any link found above. MemberwiseClone is excluded by name.
			if (!IsStatic && Name != "MemberwiseClone" && Lang != TargetLang.Rust && Lang != TargetLang.CSharp)
			{
				IMemberMethod m = TypeHelper.FindMethodByParams(Global.Linker.ObjectType, Name, this, false, 0);
				if (m != null)
				{
					Overrided = m;
					Modifs |= MemberModifier.Override;
					if( m is UserMethod && !((UserMethod)m).Overrides.Contains(this) )
						((UserMethod)m).Overrides.Add(this);
				}
			}
			// A set OverlayType means an override was required, so finding none is an error.
			if (Overrided == null && OverlayType != null)
				AddError(string.Format("Can't find method '{0}' for override", Name));

			if (Lang == TargetLang.Java && Overrided != null)
			{
				// Java: overriding Dispose adds IDisposable to the owner's bases if it is not
				// inherited already.
				if (Overrided.Name == "Dispose" &&
					TypeHelper.FindInParent(new ValType(OwnerType), "IDisposable", 0) == null)
				{
					OwnerType.Basetypes.Add(new ValType("IDisposable", null));
				}

				// autocorrect enume Current nullable
				if (Overrided.Name == "GetCurrent" && TypeHelper.FindInParent(new ValType(OwnerType), "IEnumerator", 0) != null)
					ValTyp.IsNullable = true;
			}
			// IEnumerator<T> в iterator содержит доп свойство с тем же именем, но без аргументов
			if (Overrided != null && Overrided.IsSystem && Overrided.Name == "GetEnumerator" && ValTyp != null && ValTyp.GenArgs.Count == 0)
			{
				// A non-generic GetEnumerator overriding the system member in a type with a
				// generic IEnumerable, IDictionary, ICollection or IList base is renamed with "_0"
				// and unlinked, e.g. GetEnumerator becomes GetEnumerator_0.
				bool f1 = false;
				foreach (ValType v in this.OwnerType.Basetypes)
				{
					if (v.IsSystemName("IEnumerable") || v.IsSystemName("IDictionary") || v.IsSystemName("ICollection") || v.IsSystemName("IList"))
					{
						if (v.GenArgs.Count > 0) f1 = true;
					}
				}
				if (f1)
				{
					this.Overrided = null;
					this.Modifs = this.Modifs & (~MemberModifier.Override);
					this.Name += "_0";
				}
			}
			if (Lang == TargetLang.JS && Body != null)
			{
				// calculate IsYield
				List<Operator> ops = new List<Operator>();
				// Any yield return anywhere in the body marks the method as a generator; the JS
				// writer then emits "*" before its name.
				Body.GetAllOperators(ops);
				foreach (Operator w in ops)
				{
					if (w is OperatorReturn && ((OperatorReturn)w).isYield)
						IsYield = true;
				}
			}

			// if this is PHP and need static initialize and this method can
			// be bound to more then one class - show error where it used (in other classes)
			if (Lang == TargetLang.PHP && IsStatic && IsConstructor)
			{
				// The PHP static constructor is generated into a scratch buffer only to fill
				// pars.UsedTypes; the text is discarded, and one warning is raised if any type
				// other than the owner appears.
				GenParams pars = new GenParams(Lang);
				pars.CurType = OwnerType;
				System.Text.StringBuilder res = new System.Text.StringBuilder();
				_generatePHP(res, pars);
				foreach (IType t in pars.UsedTypes)
				{
					if (t != OwnerType)
					{
						AddWarning("It is better not to use this static constructor in PHP (can be circular dependencies on 'requre_once(...)')");
						break;
					}
				}
			}
			// проверка что нет никаких методов с таким же именем и параметрами, 
			// как в базовом классе
			if (Lang == TargetLang.PHP && Overrided == null && !IsConstructor)
			{
				// PHP: a non-overriding, non-constructor method whose name matches a user-defined
				// base member case-insensitively is an error, since PHP method names ignore case;
				// at most one error per base type.
				foreach (ValType vt in OwnerType.Basetypes)
				{
					if (vt.Real is UserType)
					{
						foreach (IMember m in vt.Real.Members)
						{
							if (m is UserMethod && string.Compare(Name, ((UserMethod)m).Name, true) == 0)
							{
								AddError(string.Format("Base class {0} contains method with same signature '{1}'", vt.Real.Name, ((UserMethod)m).Name));
								break;
							}
						}
					}
				}
			}
		}

		private void _correctIComparableBody(IMemberMethod mm)
		{
			// Runs only for one parameter typed as the owner itself, with a body, outside C#, when
			// the first base type resolves; otherwise nothing is added.
			if (Params.Count != 1 || Params[0].ValTyp == null || Params[0].ValTyp.Real != OwnerType)
				return;
			if (Body == null) return;
			if (Lang == TargetLang.CSharp) return;
			if (OwnerType.Basetypes.Count == 0 || OwnerType.Basetypes[0].Real == null) return;
			// Builds a companion override taking the first base type, roughly: R CompareTo(Base
			// other) { Item other1 = other as Item; if (other1 == null) return
			// base.CompareTo(other); else return CompareTo(other1); }, with Item the owner and the
			// names depending on this method.
			UserMethod um = new UserMethod(OwnerType as UserType) { Name = Name };
			um.ValTyp = new ValType(ValTyp);
			um.Params.Add(new MethodParameter { Name = Params[0].Name,
				ValTyp = new ValType { Real = OwnerType.Basetypes[0].Real }
			});
			um.Modifs = Modifs | MemberModifier.Override;
			um.Overrided = mm;
			// The companion, not this method, is linked as the override of mm.
			if (mm is UserMethod) ((UserMethod)mm).Overrides.Add(um);
			// The companion is placed right after this method in the owner's members; if this
			// method is not found there, it is not added.
			int p = OwnerType.Members.IndexOf(this);
			if (p >= 0) OwnerType.Members.Insert(p + 1, um);
			um.Body = new Block(um, "Body");
			// add two operators into body
			string var = um.Params[0].Name + "1";
			OperatorVar ov = new OperatorVar(um.Body)
			{
				Name = var,
				ValTyp = new ValType(OwnerType),
				Initial = new ExpressionTotype(new ValType(OwnerType), null)
				{
					Oper = ExpressionTotype.TTOper.As,
					// our generated method will be method of class param type
					Arg = new ExpressionVar { Name = Params[0].Name, Real = Params[0] }
				}
			};
			OperatorIfThenElse oif = new OperatorIfThenElse(um.Body)
			{
				Condition = new ExpressionOper { Typ = NOpers.Eq,
					ValTyp = new ValType("bool", null)
				}
			};
			oif.Then = new Block(oif, "Then");
			((ExpressionOper)oif.Condition)[0] = new ExpressionVar {Name = var, Real = ov };
			((ExpressionOper)oif.Condition)[1] = new ExpressionNull();
			OperatorReturn or = new OperatorReturn(oif.Then);
			oif.Then.Add(or);
			or.RetVal = new ExpressionPoint {
				Left = new ExpressionVar { Name = "base" },
				Right = new ExpressionMethod { Real = mm, Name = this.Name }
			};
			((ExpressionMethod)((ExpressionPoint)or.RetVal).Right)[0]
				= new MethodArgument(new ExpressionVar { Name = um.Params[0].Name, Real = um.Params[0] });
			oif.Else = new Block(oif, "Else");
			or = new OperatorReturn(oif.Else);
			oif.Else.Add(or);
			or.RetVal = new ExpressionMethod { Real = this, Name = Name };
			((ExpressionMethod)or.RetVal)[0] = new MethodArgument(
				new ExpressionVar { Name = var, Real = ov });

			// The declaration is inserted at index 0 and the if at index 1, so the variable exists
			// before it is tested.
			um.Body.Insert(0, ov);
			um.Body.Insert(1, oif);
		}

		/// <summary>
		/// if function body hasn't return statement - makes it
		/// </summary>
		public void AddReturnValue()
		{
			// The last parameter serves as the return value, so a method with no parameters is
			// left unchanged; DoSecondStep runs first if it has not yet.
			if (Params.Count < 1) return;
			if (!sec) DoSecondStep();

			// last param is returned
			MethodParameter mp = Params[Params.Count - 1];
			List<Operator> res = new List<Operator>();
			if (Body != null) Body.GetAllOperators(res);
			// Every bare "return;" anywhere in the body is given the last parameter as its value.
			foreach (Operator op in res)
			{
				if (op is OperatorReturn && (((OperatorReturn)op).RetVal == null))
					((OperatorReturn)op).RetVal = new ExpressionVar { Real = mp };
			}
			// check last operator in body
			if (Body != null && Body.Count > 0)
			{
				// A body that already ends in a return or a throw needs no trailing return.
				if (Body[Body.Count - 1] is OperatorReturn) return;
				// if last statements is throw statement
				if (Body[Body.Count - 1] is OperatorThrow) return;
			}
			// Otherwise a trailing return is appended; e.g. Set(int v) { x = v; } becomes Set(int
			// v) { x = v; return v; }.
			if (Body == null) Body = new Block(this, "Body");
			OperatorReturn or = new OperatorReturn(Body);
			Body.Add(or);
			// if this need return property value
			if (Lang == TargetLang.Rust && GetSetParent is UserProperty
				&& ((UserProperty)GetSetParent).SetMethod == this
				&& ((UserProperty)GetSetParent).GetMethod != null)
			{
				// A Rust property setter whose property also has a getter returns the getter's
				// result instead of the parameter.
				or.RetVal = new ExpressionMethod {
					Real = ((UserProperty)GetSetParent).GetMethod
				};
			}
			else
				or.RetVal = new ExpressionVar { Real = mp };
		}

		
		#region Exceptions

		/// <summary>
		/// Used for remove unneed declarations of throwned exceptions; this list
		/// is modifiable with every iteration while unused exceptions will not found
		/// </summary>
		public List<UMemberMethod> CalledMethods { get; set; }

		public void CalcThrowsPrepare()
		{
			// Both lists are recreated on each call, so a repeated prepare starts from scratch.
			AllThrowedExceptions = new List<IType>();
			CalledMethods = new List<UMemberMethod>();

			List<IMemberMethod> res = new List<IMemberMethod>();

			// The body reports thrown exception types and the methods it calls.
			if (Body != null) Body.GetExceptions(AllThrowedExceptions, res);

			// All overriding methods, transitively, are treated like called methods, so their
			// exceptions end up declared here; the method itself is removed so it never waits on
			// itself.
			_addOverrides(res, Overrides);
			if (res.Contains(this)) res.Remove(this);

			foreach (IMemberMethod mm in res)
			{
				// User methods are deferred to CalledMethods because their own lists may still
				// change; other methods contribute their known exceptions at once, without
				// duplicates.
				if (mm is UMemberMethod)
				{
					if (!CalledMethods.Contains((UMemberMethod)mm))
						CalledMethods.Add((UMemberMethod)mm);
					continue;
				}
				if (mm != null && mm.AllThrowedExceptions != null)
				{
					foreach (IType t in mm.AllThrowedExceptions)
					{
						if (!AllThrowedExceptions.Contains(t))
							AllThrowedExceptions.Add(t);
					}
				}
			}
		}

		/// <summary>
		/// uses in CalcExceptions step
		/// </summary>
		/// <param name="res"></param>
		/// <param name="overrides"></param>
		static void _addOverrides(List<IMemberMethod> res, List<UMemberMethod> overrides, int lev = 0)
		{
			// Depth is capped at 20 and already-collected methods are skipped, which ends the walk
			// even when override links form a cycle.
			if (overrides == null || lev > 20) return;
			foreach (UMemberMethod m in overrides)
			{
				if (res.Contains(m)) continue;
				res.Add( m );
				if (m != null) _addOverrides(res, m.Overrides, lev + 1);
			}
		}

		/// <summary>
		/// Remove exceptions
		/// </summary>
		public void CalcThrowsProcess(bool remove)
		{
			// delete all where no exceptions
			for (int i = 0; i < CalledMethods.Count; i++)
			{
				// A called method whose own CalledMethods list is empty is finished: its
				// exceptions are merged here and it is removed, i-- keeping the index on the next
				// entry. With remove set, the i == 0 test keeps matching after each removal at
				// index 0, so leading entries are merged one after another until one with a null
				// list stands first.
				if (CalledMethods[i].CalledMethods != null)
				{
					if (CalledMethods[i].CalledMethods.Count == 0
						|| (remove && i == 0)
						)
					{
						foreach (IType t2 in CalledMethods[i].AllThrowedExceptions)
						{
							if (!AllThrowedExceptions.Contains(t2))
								AllThrowedExceptions.Add(t2);
						}
						CalledMethods.RemoveAt(i--);
					}
				}
			}
			// While calls remain unresolved the override check is postponed; with remove set the
			// body is wrapped in a catch-all instead and both lists are cleared.
			if (CalledMethods.Count > 0)
			{
				if (remove && _wrapTryCatchBody())
				{
					CalledMethods.Clear(); AllThrowedExceptions.Clear();
				}
				return;
			}

			// Only once every called method is resolved is the exception set compared with the
			// overridden method.
			_checkThrowOverrides();
		}
		
		/// <summary>
		/// Check that overridden method calls method, which throws in derived method
		/// </summary>
		public void CalcThrowsPost()
		{
			// Final check after all CalcThrowsProcess rounds.
			_checkThrowOverrides();
		}

		private void _checkThrowOverrides()
		{
			// Every exception thrown here must be in the overridden method's list, a null list
			// counting as empty; the first missing one either wraps the body and clears both
			// lists, or, without a body, is reported, and the loop stops after it.
			if (Overrided != null && AllThrowedExceptions.Count > 0)
			{
				List<IType> om = Overrided.AllThrowedExceptions; // override method
				foreach (IType et in AllThrowedExceptions)
				{
					if ((om != null && om.Contains(et)) == false)
					{
						if (_wrapTryCatchBody())
						{
							CalledMethods.Clear(); AllThrowedExceptions.Clear();
						}
						else
							AddError(string.Format("Exception '{0}' can't be throws here, because it isn't in overloaded method", et.Name));
						break;
					}
				}
			}
		}

		private bool _wrapTryCatchBody()
		{
			// Returns false when there is no body to wrap.
			if (Body == null) return false;
			// The whole current body becomes the try block of a new try/catch whose single catch
			// takes Exception.
			OperatorTryCatch otc = new OperatorTryCatch(Body.Parent as StructNode);
			Block b = new Block(otc, "catch");
			otc.AddCatch(new OperatorVar(otc)
				{ ValTyp = new ValType("Exception", null) }, b);
			otc.Body = Body;
			((StructNode)Body).Parent = otc;

			OperatorExpression oePar = null;
			// A constructor's leading base call, detected by its "[base]" text, is kept outside
			// the try as the first statement; if it is the only statement, false is returned.
			if (Body.Count > 0 && Body[0] is OperatorExpression && IsConstructor)
			{
				OperatorExpression oe = (OperatorExpression)Body[0];
				if (oe.Expr != null && oe.Expr.ToString().StartsWith("[base]"))
				{
					if (Body.Count == 1) return false;
					oePar = oe;
					Body.Remove(0);
				}
			}

			// The new body holds the kept base call, if any, followed by the try/catch.
			Body = new Block(this, "body");
			if (oePar != null) Body.Add(oePar);
			Body.Add(otc);

			// For non-void methods the catch returns a default so every path still returns: 0 for
			// numeric, real or char types, false for booleans, null otherwise.
			if (ValTyp != null && !ValTyp.IsSystemName("void"))
			{
				OperatorReturn bf = new OperatorReturn(b);
				if (ValTyp.IsNumeric || ValTyp.IsRealNumeric || ValTyp.IsChar)
					bf.RetVal = new ExpressionConstant("0", null);
				else if (ValTyp.IsBoolean)
					bf.RetVal = new ExpressionConstant("false", null);
				else bf.RetVal = new ExpressionNull();

				b.Add(bf);
			}
			return true;
		}

		#endregion


		#region Javascript/Rust generator
		public void DoAfterSecondStep()
		{
			// Computes receiver mutability, then each parameter's, each with a fresh recursion
			// stack.
			CalcModify(null);

			foreach (MethodParameter mp in Params)
			{
				CalcModifyParam(mp, null);
			}
		}

		public override void SetTargetNames()
		{
			// Rust constructors are named "new"; when the owner has more than one instance
			// constructor, each gets its 1-based position, e.g. the second of three becomes "new2"
			// and the first "new1".
			if (IsConstructor && Lang == TargetLang.Rust)
			{
				TargetName = "new";
				List<UserMethod> l = new List<UserMethod>();
				foreach (IMember v in ((UserType)Parent).Members)
				{
					if (v is UserMethod && ((UserMethod)v).IsConstructor && !v.IsStatic)
						l.Add(v as UserMethod);
				}
				if (l.Count > 1)
				{
					int i = l.IndexOf(this);
					TargetName += (i + 1).ToString();
				}
			}
			else if (IsFinalizer)
			{
				// A finalizer is emitted as a protected void override named "finalize".
				TargetName = "finalize";
				Modifs |= MemberModifier.Protected | MemberModifier.Override;
				ValTyp = new ValType("void", null);
			}
			else if (OverlayOperator != NOpers.Undefined && Lang != TargetLang.CSharp)
			{
				// Python operator overloads take the name from the operator map.
				if (Lang == TargetLang.Python)
					TargetName = ExpressionOper._getPythonOverlayName(OverlayOperator);
				// Operators without a usable name become "oo"/"Oo" plus "Eq" when the OperatorEq flag
				// is set, plus the operator name. Example: "ooEqAdd".
				if(TargetName == null || string.Compare(TargetName, "operator", true) == 0)
					TargetName = string.Format("{0}{1}{2}",
						Lang != TargetLang.PHP ? "oo" : "Oo",
						(OverlayOperator & NOpers.OperatorEq) == NOpers.OperatorEq ? "Eq" : "",
						(OverlayOperator & ~NOpers.OperatorEq)
						.ToString());
			}
			else if (OverlayOperatorType != null && Lang != TargetLang.CSharp)
			{
				// Conversion operators are named "oo" plus the type text with its first letter
				// upper-cased, e.g. type text "int" gives "ooInt".
				string s = OverlayOperatorType.ToString();
				TargetName = string.Format("oo{0}{1}",
					char.ToUpper(s[0]), s.Substring(1));
			}
			foreach (MethodParameter mp in Params)
			{
				// For a Python dunder operator the first parameter becomes self and Static is
				// removed, so the operator is an instance method.
				if (mp == Params[0] && Lang == TargetLang.Python && OverlayOperator != NOpers.Undefined && TargetName != null && TargetName.StartsWith("__"))
				{
					// for overlay operators first param must be 'self'
					Modifs &= ~MemberModifier.Static;
					// Every other parameter gets a name corrected for the target language.
					mp.TargetName = "self";
				}
				else
					mp.TargetName = Global.LangSupport.CorrectMethodParam(mp.Name, this);
			}
			if (Body != null) Body.SetTargetNames();

			// Script targets rebuild the import list from the body through _addScriptType's
			// filtering.
			if (Lang != TargetLang.Java && Lang != TargetLang.CSharp && Body != null)
			{
				List<UType> l = new List<UType>();
				Body.GetScriptImportTypes(l, this);
				m_AllUsedScriptTypes.Clear();
				foreach (UType ut in l)
					_addScriptType(ut);
			}
			// Constructors also import types used by field initializers, which the script writers
			// emit inside the constructor; enum owners take every field, other owners only fields
			// whose static flag matches this constructor's.
			if (Lang != TargetLang.Java && Lang != TargetLang.CSharp
				&& IsConstructor)
			{
				// process inits in constructor
				foreach (IMember v in OwnerType.Members)
				{
					UserField f = v as UserField;
					if (f != null)
					{
						if (Owner.Typ == TypeKind.Enum || f.IsStatic == this.IsStatic)
						{
							if (f.Default != null)
							{
								List<UType> l = new List<UType>();
								f.Default.GetScriptImportTypes(l, this);
								foreach (UType ut in l)
									_addScriptType(ut);
							}
						}
					}
				}
			}

		}

		private void _addScriptType(UType ut)
		{
			// Skips null and the owner itself; outside PHP also any type sharing the owner's root,
			// and a nested type is recorded as its root type. PHP keeps nested types as they are.
			if (ut == null) return;
			if (ut == OwnerType) return;
			if (Lang != TargetLang.PHP)
			{
				if (((UType)OwnerType).RootType == ((UType)ut).RootType) return;
				if (ut.RootType != ut)
				{
					ut = ut.RootType;
					if (ut == null) return;
				}
			}
			if (ut == OwnerType) return;
			// Each type is listed once.
			if (!m_AllUsedScriptTypes.Contains(ut))
				m_AllUsedScriptTypes.Add(ut);
		}

		public IVariable FindVar(string name)
		{
			// Looks only at parameters, by exact source name; null when none matches.
			foreach (MethodParameter p in Params)
			{
				if (p.Name == name) return p;
			}
			return null;
		}

		public ITargetNameable FindByTargetName(string javaName)
		{
			// Same search by emitted name, used after SetTargetNames has run.
			foreach (MethodParameter p in Params)
			{
				if (p.TargetName == javaName)
					return p;
			}
			return null;
		}

		/// <summary>
		/// Returns - if parameter object is modifyable
		/// </summary>
		/// <param name="p"></param>
		public ModifyMode CalcModifyParam(IMethodParameter p, List<UMemberMethod> stack)
		{
			// no need for value (and link) types - may be ignored
			if (p.ValTyp == null || p.ValTyp.IsPrimitive || p.ValTyp.IsStdString) return ModifyMode.NotModif;

			// Parameters already decided, or typed RcRefMut, skip the body scan. The stack
			// prevents infinite recursion on mutually calling methods, which yields Undefined.
			if (p.ValTyp.RustTyp == RustRefType.RcRefMut) return ModifyMode.Modif;
			// A decided result is reused; only Undefined is computed.
			if (p.ModifyInstance != ModifyMode.Undefined) return p.ModifyInstance;

			// if no body - value may be changeable? or not?
			if (Body == null) return ModifyMode.NotModif;

			// if body has unparse data
			if (Body.UnparsedData != null) return ModifyMode.Undefined;

			// The stack holds methods under analysis along the current call chain; meeting this
			// method again returns Undefined without caching anything.
			if (stack == null) stack = new List<UMemberMethod>();
			if (stack.Contains(this)) return ModifyMode.Undefined; // checked yet
			stack.Add(this);

			// The body decides whether the parameter can be changed; the answer is stored in the
			// parameter, and a modifiable RefCell parameter is upgraded to RcRefMut.
			if (Body.CanChangeValueOf(p as IVariable, stack))
			{
				((MethodParameter)p).ModifyInstance = ModifyMode.Modif;
				if (p.ValTyp.RustTyp == RustRefType.RefCell) p.ValTyp.RustTyp = RustRefType.RcRefMut;
			}
			else ((MethodParameter)p).ModifyInstance = ModifyMode.NotModif;

			// Popped after the scan so a later sibling call may analyse this method again.
			stack.RemoveAt(stack.Count - 1);

			return p.ModifyInstance;
		}

		/// <summary>
		/// Calculates, if this function can change outer object
		/// </summary>
		public ModifyMode CalcModify(List<UMemberMethod> stack)
		{
			// Order of decision: "readonly" and "mut" target attributes, an RcRefMut return type,
			// parameterless ToString, an overridden user method that already mutates, then a body
			// scan; with BodyText set and no earlier rule, the cached value is kept.
			if (ContainsTargetLangAttrs("readonly")) m_Modif = ModifyMode.NotModif;
			else if (ContainsTargetLangAttrs("mut")) m_Modif = ModifyMode.Modif;
			else if (ValTyp != null && ValTyp.RustTyp == RustRefType.RcRefMut)
				m_Modif = ModifyMode.Modif;
			else if (IsToString) m_Modif = ModifyMode.NotModif;
			else if (Overrided is UserMethod && ((UserMethod)Overrided).ModifyInstance == ModifyMode.Modif)
				m_Modif = ModifyMode.Modif;
			else if (BodyText == null)
			{
				// if no body - default - no modify
				if (Body == null) m_Modif = ModifyMode.NotModif;
				else if (Body.UnparsedData == null && BodyText == null)
				{
					if (stack == null) stack = new List<UMemberMethod>();
					// Re-entry returns Undefined and leaves m_Modif unchanged, so the outer call
					// decides.
					if (stack.Contains(this)) return ModifyMode.Undefined; // checked yet
					stack.Add(this);

					if (Body.CanChangeValueOf(null, stack)) m_Modif = ModifyMode.Modif;
					else m_Modif = ModifyMode.NotModif;

					stack.RemoveAt(stack.Count - 1);
				}
			}
			// A mutating override marks its base mutating too, so both get &mut self in Rust.
			if (m_Modif == ModifyMode.Modif && Overrided is UserMethod && ((UserMethod)Overrided).ModifyInstance != ModifyMode.Modif)
				((UserMethod)Overrided).m_Modif = ModifyMode.Modif;
			return m_Modif;
		}
		/// <summary>
		/// Modifyable external object - for Rust
		/// </summary>
		public ModifyMode ModifyInstance
		{
			// Computed lazily on the first read; Undefined means not yet known.
			get { if (m_Modif == ModifyMode.Undefined) CalcModify(null); return m_Modif; }
			// Writing the property replaces the cached value without any scan.
			set { m_Modif = value; }
		}
		#endregion

		#region Code generation
		public override void Generate(StringBuilder res, GenParams pars)
		{
			// Static constructors produce nothing here except in Rust, or in C# when they have a
			// body; CurType defaults to the owner.
			if (IsStatic && IsConstructor && Lang != TargetLang.Rust && (Lang != TargetLang.CSharp || Body == null))
				return;
			if (pars.CurType == null) pars.CurType = OwnerType;
			if (pars.Lang == TargetLang.Java || pars.Lang == TargetLang.CSharp)
			{
				_generateJava(res, pars);
				return;
			}
			if (pars.Lang == TargetLang.PHP)
			{
				_generatePHP(res, pars);
				return;
			}
			if (pars.Lang == TargetLang.Rust)
			{
				_generateRust(res, pars, false, false);
				return;
			}
			if (pars.Lang == TargetLang.Python || pars.Lang == TargetLang.JS)
			{
				_generatePythonOrJS(res, pars);
				return;
			}
			res.AppendFormat("[method] not supported in {0}! ", pars.Lang);
		}

		public void _generateRust(StringBuilder res, GenParams pars, bool onlyTitle, bool ignorePub)
		{
			// Marks the method as written.
			Outed = true;
			if (DocComments != null)
				DocumentationComment.Generate(DocComments, res, pars, this);
			else if (GetSetParent != null && (GetSetParent as UserMember).DocComments != null)
				DocumentationComment.Generate((GetSetParent as UserMember).DocComments, res, pars, this);

			// psevdo enum item - function over integer value
			if (IsPsevdoEnumItem && OwnerType.Basetypes.Count > 0 && TargetLangAttrs != null && TargetLangAttrs[0].StartsWith("val"))
			{
				// The first target attribute holds "val MASK" or "val MASK;VALUE"; without the
				// semicolon the value equals the mask. E.g. "val 4" gives mask and value "4".
				string mask = TargetLangAttrs[0].Substring(3).Trim();
				string val = null;
				int semi = mask.IndexOf(';');
				if (semi > 0)
				{
					val = mask.Substring(semi + 1).Trim();
					mask = mask.Substring(0, semi).Trim();
				}
				else
					val = mask;
				string typName = OwnerType.Basetypes[0].Real is SType ? (OwnerType.Basetypes[0].Real as SType).GetTargetName(Lang, false) : null;
				if (typName == null) typName = "???";
				pars.OutNewline(res);
				res.AppendFormat("pub fn {0}(ivalue : {1}", TargetName, typName);
				// Names starting with "is_" become tests, e.g. "pub fn is_x(ivalue : T) -> bool {
				// (ivalue & 4) != 0 }"; a mask of "0" tests for zero instead.
				if (TargetName.StartsWith("is_"))
				{
					if (mask == "0")
					{
						res.Append(") -> bool { ivalue == 0 }");
						return;
					}
					res.Append(") -> bool { (ivalue & ");
					res.Append(mask);
					res.Append(") != 0 }");
					return;
				}
				// Other items become setters taking bvalue that OR the value in or clear it; a
				// mask of "0" makes the function return 0.
				res.AppendFormat(", bvalue : bool) -> {0} {1}", typName, '{');
				if (mask == "0")
				{
					res.Append(" 0 }");
					return;
				}
				pars.OutNewline(res);
				res.AppendFormat("    if bvalue {0} ivalue | ({1} as {2})", '{', val, typName);
				res.Append(" } else { ivalue & !(");
				res.AppendFormat("{0} as {1}) {2}", val, typName, '}');
				pars.OutNewline(res);
				res.Append("}");
				return;
			}

			pars.OutNewline(res);
			if (!ignorePub) res.Append("pub ");
			pars.RustLifetime = null;
			res.AppendFormat("fn {0}", TargetName);
			res.Append("(");
			// Constructors and names starting with "_new" take no self; otherwise RustSelfMut
			// forces &mut self, and a method that does not mutate, or is static, gets &self.
			if (!IsConstructor && (Name == null || !Name.StartsWith("_new")))
			{
				if (RustSelfMut) res.Append("&mut self");
				else if (ModifyInstance == ModifyMode.NotModif || (Modifs & MemberModifier.Static) == MemberModifier.Static)
					res.Append("&self");
				else res.Append("&mut self");
				if (Params.Count > 0) res.Append(", ");
			}

			List<MethodParameter> outs = new List<MethodParameter>();
			StringBuilder tmp = new StringBuilder();
			for (int i = 0; i < Params.Count; i++)
			{
				MethodParameter mp = Params[i];
				// A parameter named "*" ends the list; it and any after it are not written.
				if (mp.Name == "*") break;
				tmp.Length = 0;
				mp.Generate(tmp, pars);
				string str = tmp.ToString();
				// A signature-only output drops a leading "mut " from parameter text.
				if (onlyTitle && str.StartsWith("mut ")) str = str.Substring(4);
				bool isRef = false;
				if (mp.ValTyp != null && (mp.IsOut || mp.IsRef) && mp.ValTyp.IsRustRef)
					isRef = true;
				else if (GetSetParent is UserProperty && (GetSetParent as UserProperty).ValTyp.IsRustRef
					&& (GetSetParent as UserProperty).SetMethod == this)
					isRef = true;
				else if (mp.ValTyp.IsRustRef && mp.ValTyp.Real is UType)
					isRef = true;
				// Reference parameters of property setters are written as shared borrows, e.g. "x
				// : &mut Foo" becomes "x : &Foo" and "x : &'a mut Foo" becomes "x : &'a Foo".
				if (isRef)
				{
					int colon = str.IndexOf(':');
					string typ = str.Substring(colon + 1).Trim();
					if (GetSetParent is UserProperty)
					{
						if (typ.StartsWith("&mut ")) typ = "&" + typ.Substring(5);
						else if (typ.StartsWith("&'a mut")) typ = "&'a" + typ.Substring(7);
						else if (typ.StartsWith("&'b mut")) typ = "&'b" + typ.Substring(7);
						else if (typ.StartsWith("&'c mut")) typ = "&'c" + typ.Substring(7);
					}
					str = string.Format("{0} {1}", str.Substring(0, colon + 1), typ);
				}
				res.Append(str);
				if (i + 1 < Params.Count) res.Append(", ");
				// Out and ref parameters are collected to be returned as extra tuple elements.
				if (mp.IsRef || mp.IsOut) outs.Add(mp);
			}
			res.Append(")");

			// Constructors return the owner type; a non-void result with out parameters becomes a
			// tuple such as " -> (R, O1, O2)", with R the return type and O1, O2 the out parameter
			// types.
			if (IsConstructor)
				res.AppendFormat(" -> {0}", (OwnerType as UserType).TargetName);
			else if (ValTyp != null && ValTyp.Real != null && !ValTyp.IsIgnorable(TargetLang.Rust) && ValTyp.Real.Name != "void")
			{
				res.Append(" -> ");
				if (outs.Count > 0) res.Append('(');
				StringBuilder retBuf = new StringBuilder();
				(OwnerType as UserType).GenerateTypeWithRustLifetime(ValTyp, retBuf, pars);
				string retTyp = retBuf.ToString();
				UserProperty up = GetSetParent as UserProperty;
				if (up != null && (up.ValTyp.IsRustRef || up.GetMethod == this))
				{
					if (up.GetMethod == this)
					{
						// A getter returns Option by reference and downgrades &mut, including the
						// 'a and 'b lifetime forms, to a shared borrow.
						if (retTyp.StartsWith("Option")) retTyp = "&" + retTyp;
						else if (retTyp.StartsWith("&mut ")) retTyp = "&" + retTyp.Substring(5);
						else if (retTyp.StartsWith("&'a mut ")) retTyp = "&'a " + retTyp.Substring(8);
						else if (retTyp.StartsWith("&'b mut ")) retTyp = "&'b " + retTyp.Substring(8);
					}
					else if (retTyp.StartsWith("Option")) retTyp = "&" + retTyp;
				}
				res.Append(retTyp);
				if (outs.Count > 0)
				{
					foreach (MethodParameter op in outs)
					{
						if (op.ValTyp != null)
						{
							res.Append(", ");
							op.ValTyp.Generate(res, pars);
						}
					}
					res.Append(')');
				}
			}
			else if (outs.Count > 0)
			{
				res.Append(" -> (");
				for (int j = 0; j < outs.Count; j++)
				{
					if (j > 0) res.Append(", ");
					outs[j].ValTyp.Generate(res, pars);
				}
				res.Append(')');
			}
			pars.RustLifetime = null;
			if (onlyTitle) return;

			res.Append(" {");
			GenParams pars1 = pars.CreateNext();
			// A Rust constructor builds a struct literal named self_result, giving each field its
			// default value or its type's default, and runs the body against it.
			if (IsConstructor)
			{
				UserType ut = OwnerType as UserType;
				pars1.OutNewline(res);
				res.AppendFormat("let mut self_result = {0} ", ut.TargetName);
				res.Append("{ ");
				bool first = true;
				int start = 0;
				// When the owner has a Rust base and the body starts with a base-constructor call,
				// that call fills the base field and the body loop starts at 1.
				if (ut.RustBaseType != null && Body != null && Body.Count > 0 && Body[0].ToString().StartsWith("[base].[.ctor")
					&& Body[0] is OperatorExpression)
				{
					start = 1;
					first = false;
					pars1.OutNewline(res);
					res.Append("    base : ");
					StringBuilder baseBuf = new StringBuilder();
					(Body[0] as OperatorExpression).Expr.Generate(baseBuf, pars);
					baseBuf.Remove(0, 10);
					res.Append(baseBuf.ToString());
				}
				foreach (IMember m in ut.Members)
				{
					UserField f = m as UserField;
					if (f == null || f.ValTyp == null) continue;
					if (first) first = false;
					else res.Append(", ");
					pars1.OutNewline(res);
					res.AppendFormat("    {0} : ", f.TargetName);
					if (f.Default != null)
					{
						ExpressionTotype tt = new ExpressionTotype(new ValType(f.ValTyp), f.Default);
						tt.Generate(res, pars1);
					}
					else if (f.ValTyp.IsRustRef && !f.ValTyp.IsRustRefCell)
					{
						res.AppendFormat("None, {0}_null : ", f.TargetName);
						ValType vt = new ValType(f.ValTyp);
						vt.RustTyp = RustRefType.Ref;
						vt.GenerateDefaultValue(res, pars);
					}
					else
						f.ValTyp.GenerateDefaultValue(res, pars);
				}
				// Types without a global instance carry an _is_null flag, which a
				// real constructor sets to false.
				if (ut.RustGlobalName == null)
				{
					if (!first) res.Append(", ");
					pars1.OutNewline(res);
					res.Append("    _is_null : false");
				}
				pars1.OutNewline(res);
				res.Append("};");
				StringBuilder bodyBuf = new StringBuilder();
				if (Body != null)
				{
					for (int i = start; i < Body.Count; i++)
						Body[i].Generate(bodyBuf, pars1);
				}
				// The body text is redirected to the local value, e.g. "self.x = 1;" becomes
				// "self_result.x = 1;" and "return;" becomes "return self_result;"; owner-name and
				// global-reference prefixes are redirected the same way.
				bodyBuf.Replace("self.", "self_result.");
				bodyBuf.Replace("return;", "return self_result;");
				bodyBuf.Replace("self)", "self_result)");
				bodyBuf.Replace(ut.TargetName + ".", "self_result.");
				if (ut.RustGlobalName != null)
					bodyBuf.Replace(ut.RustGlobalRef, "self_result");
				res.Append(bodyBuf.ToString());
				pars1.OutNewline(res);
				res.Append("self_result");
			}
			else if (ContainsTargetLangAttrs("staticinit"))
			{
				// A "staticinit" method writes its body with references through the global
				// instance rewritten to self.
				StringBuilder initBuf = new StringBuilder();
				for (int i = 0; i < Body.Count; i++)
					Body[i].Generate(initBuf, pars1);
				if ((OwnerType as UserType).RustGlobalName != null)
					initBuf.Replace((OwnerType as UserType).RustGlobalRef + ".", "self.");
				res.Append(initBuf.ToString());
			}
			else if (BodyText != null && GetSetParent is UserProperty)
			{
				// Property bodies given as text are written line by line, replacing <<TYPE>> with
				// the return type as a Ref, and <<FIELD>> and <<FIELD2>> with target names when
				// those fields are set.
				foreach (string line in BodyText)
				{
					pars.OutNewline(res);
					string txt = line;
					if (txt.Contains("<<TYPE>>"))
					{
						StringBuilder typBuf = new StringBuilder();
						ValType rt = new ValType(ValTyp);
						rt.RustTyp = RustRefType.Ref;
						rt.Generate(typBuf, pars);
						txt = txt.Replace("<<TYPE>>", typBuf.ToString());
					}
					if (txt.Contains("<<FIELD>>") && BodyTextField != null)
						txt = txt.Replace("<<FIELD>>", BodyTextField.TargetName);
					if (txt.Contains("<<FIELD2>>") && BodyTextField2 != null)
						txt = txt.Replace("<<FIELD2>>", BodyTextField2.TargetName);
					res.Append(txt);
				}
			}
			else
			{
				// Ordinary methods write each body statement in turn.
				for (int i = 0; i < Body.Count; i++)
					Body[i].Generate(res, pars1);
			}
			pars.OutNewline(res);
			res.Append("}");
		}

		private void _generatePHP(StringBuilder res, GenParams pars)
		{
			// A non-null DocIdentity means documentation output: no doc comment, and only the
			// header up to ")".
			if (pars.DocIdentity == null)
			{
				if (DocComments != null)
					DocumentationComment.Generate(DocComments, res, pars, this);
				else if (GetSetParent != null && (GetSetParent as UserMember).DocComments != null)
					DocumentationComment.Generate((GetSetParent as UserMember).DocComments, res, pars, this);
				pars.OutNewline(res);
			}
			if (IsConstructor)
				res.Append("public function __construct(");
			else
			{
				if (OwnerType.Typ != TypeKind.Interface && OwnerType.Typ != TypeKind.Delegate)
					_outModifs(res, pars);
				if ((Modifs & MemberModifier.Abstract) != 0 && OwnerType.Typ != TypeKind.Interface)
					res.Append("abstract ");
				string name = TargetName;
				// Parameterless ToString is written as __toString; a return type that
				// IsReferenceForPhp adds "&" to return by reference.
				if (Params.Count == 0 && Name == "ToString") name = "__toString";
				bool byRef = false;
				if (ValTyp != null && ValTyp.IsReferenceForPhp) byRef = true;
				res.AppendFormat("function {1}{0}(", name ?? "???", byRef ? "&" : "");
			}
			foreach (MethodParameter mp in Params)
			{
				if (mp != Params[0]) res.Append(", ");
				mp.Generate(res, pars);
			}
			res.Append(")");
			if (pars.DocIdentity != null) return;

			GenParams pars1 = pars.CreateNext();
			// A resource method's body reads the resource's bytes; a string result is decoded as
			// UTF-8.
			if (ResourceFile != null)
			{
				pars.OutNewline(res);
				res.Append("{");
				pars1.OutNewline(res);
				res.AppendFormat("$fname = {0}::GetResourceInfo(\"{1}\");", (OwnerType as UserType).TargetName, Path.GetFileName(ResourceFile.FileName));
				pars1.OutNewline(res);
				res.Append("$buf = Utils::ReadAllBytes($fname);");
				pars1.OutNewline(res);
				if (!ValTyp.IsStdString)
					res.Append("return $buf;");
				else
				{
					res.Append("$str = Utils::DecodeString('UTF-8', $buf);");
					pars1.OutNewline(res);
					res.Append("return $str;");
				}
				pars.OutNewline(res);
				res.Append("}");
				return;
			}
			if (!IsConstructor)
			{
				// Interface, delegate, abstract and bodiless methods end with ";"; constructors
				// always get a body.
				if (OwnerType.Typ == TypeKind.Interface || OwnerType.Typ == TypeKind.Delegate || Body == null
					|| (Modifs & MemberModifier.Abstract) != 0)
				{
					res.Append(";");
					return;
				}
			}
			pars.OutNewline(res);
			res.Append("{");
			foreach (UType it in LocalImportTypes)
			{
				pars1.OutNewline(res);
				(it as UserType).OutImport(res, pars1);
			}
			foreach (MethodParameter dp in Params)
			{
				// Defaults that are not constants or casts are applied at the top of the body when
				// the argument is NULL, e.g. "if($p === NULL) $p = ...;".
				if (dp.Default != null && !(dp.Default is ExpressionConstant) && !(dp.Default is ExpressionTotype))
				{
					pars1.OutNewline(res);
					res.AppendFormat("if({0} === NULL) {0} = ", dp.TargetName);
					dp.Default.Generate(res, pars);
					res.Append(';');
				}
				// A params parameter arrives as a plain PHP array; arrays are MyList objects.
				if (dp.IsParams)
				{
					pars1.OutNewline(res);
					res.AppendFormat("{0} = MyList::WrapArray({0});", dp.TargetName);
				}
			}
			if (IsConstructor)
			{
				// fields initialization
				foreach (IMember m in OwnerType.Members)
				{
					// Constructors initialize instance fields: non-constant defaults are assigned,
					// a non-nullable enum field gets the enum's first field, and a struct field
					// gets a new instance; fields with constant defaults are skipped here.
					if (!(m is UserField) || m.IsStatic) continue;
					UserField f = m as UserField;
					if (f.Default is ExpressionConstant) continue;
					if (f.Default != null)
					{
						pars1.OutNewline(res);
						res.AppendFormat("$this->{0} = ", f.TargetName);
						f.Default.Generate(res, pars1);
						res.Append(";");
					}
					else if (f.ValTyp != null && f.ValTyp.Real is UserType && !f.ValTyp.IsNullable && f.ValTyp.ArrayDim == 0)
					{
						if (f.ValTyp.Real.Typ == TypeKind.Enum)
						{
							foreach (IMember ei in f.ValTyp.Real.Members)
							{
								if (ei is UserField)
								{
									pars1.OutNewline(res);
									res.AppendFormat("$this->{0} = ", f.TargetName);
									(ei as UserField).GenerateRef(res, pars, null);
									res.Append(";");
									break;
								}
							}
						}
						else if (f.ValTyp.Real.Typ == TypeKind.Struct)
						{
							pars1.OutNewline(res);
							res.AppendFormat("$this->{0} = new ", f.TargetName);
							f.ValTyp.Generate(res, pars);
							res.Append("();");
						}
					}
				}
			}
			if (Body != null)
			{
				for (int i = 0; i < Body.Count; i++)
					Body[i].Generate(res, pars1);
			}
			pars.OutNewline(res);
			res.Append("}");
		}

		private void _generateJava(StringBuilder res, GenParams pars)
		{
			// C# property accessors produce no output here.
			if (pars.Lang == TargetLang.CSharp && GetSetParent != null) return;
			if (DocComments != null && pars.DocIdentity == null)
				DocumentationComment.Generate(DocComments, res, pars, this);
			else if (GetSetParent != null && (GetSetParent as UserMember).DocComments != null && pars.DocIdentity == null)
				DocumentationComment.Generate((GetSetParent as UserMember).DocComments, res, pars, this);
			if (pars.Lang != TargetLang.CSharp || OwnerType.Typ != TypeKind.Delegate)
				pars.OutNewline(res);

			if (IsConstructor)
			{
				// Constructors drop Virtual and Override from Modifs permanently before the
				// modifiers are written.
				if ((Modifs & MemberModifier.Virtual) == MemberModifier.Virtual) Modifs &= ~MemberModifier.Virtual;
				if ((Modifs & MemberModifier.Override) == MemberModifier.Override) Modifs &= ~MemberModifier.Override;
				_outModifs(res, pars);
				if (pars.DocIdentity != null)
					res.AppendFormat("<b>{0}</b>(", (OwnerType as UserType).TargetName);
				else
					res.AppendFormat("{0}(", (OwnerType as UserType).TargetName);
			}
			else if (Name == ".final" && pars.Lang == TargetLang.CSharp)
				res.AppendFormat("~{0}(", OwnerType.Name);
			else
			{
				if (ValTyp != null && ValTyp.IsUnlinked)
					res.AppendFormat(" /* error value type '{0}' of method {1} */ \r\n", ValTyp.BaseName, Name);
				if (OwnerType.Typ != TypeKind.Interface && OwnerType.Typ != TypeKind.Delegate)
				{
					_outModifs(res, pars);
					if ((Modifs & MemberModifier.Abstract) != 0) res.Append("abstract ");
				}
				// C# writes the type parameters after the name (below), Java before the return type.
				if (GenParams.Count > 0 && pars.Lang != TargetLang.CSharp)
				{
					res.Append(pars.DocIdentity != null ? "&lt;" : "<");
					foreach (GenericParameter gp in GenParams)
					{
						if (gp != GenParams[0]) res.Append(", ");
						gp.Generate(res, pars);
					}
					res.Append(pars.DocIdentity != null ? "&gt; " : "> ");
				}
				// C# operator overloads are written as "R operator +"; conversion operators as
				// "implicit operator T" or "operator T".
				if (OverlayOperator != NOpers.Undefined && pars.Lang == TargetLang.CSharp)
				{
					if (ValTyp != null) ValTyp.Generate(res, pars);
					res.AppendFormat(" operator {0}", ExpressionOper._getOperMnem(OverlayOperator, TargetLang.CSharp));
				}
				else if (OverlayOperatorType != null && pars.Lang == TargetLang.CSharp)
				{
					if ((Modifs & MemberModifier.Implicit) == MemberModifier.Implicit) res.Append("implicit ");
					res.Append("operator ");
					OverlayOperatorType.Generate(res, pars);
				}
				else
				{
					if (ValTyp != null) ValTyp.Generate(res, pars);
					string name = TargetName;
					// A C# delegate's invoke method is written under the delegate's name.
					if (OwnerType.Typ == TypeKind.Delegate && pars.Lang == TargetLang.CSharp)
						name = OwnerType.Name;
					if (pars.DocIdentity != null)
						res.AppendFormat(" <b>{0}</b>", name);
					else
						res.AppendFormat(" {0}", name);
					if (GenParams.Count > 0 && pars.Lang == TargetLang.CSharp)
						res.AppendFormat(pars.DocIdentity != null ? "&lt;{0}&gt;" : "<{0}>", string.Join(", ", GenParams.ConvertAll(gp => gp.Name)));
				}
				res.Append("(");
			}
			foreach (MethodParameter mp in Params)
			{
				if (mp.Name == "*") break;
				if (mp != Params[0]) res.Append(", ");
				mp.Generate(res, pars);
			}
			res.Append(")");

			// Java declares AllThrowedExceptions in a throws clause; a finalizer without that list
			// declares Throwable, as Object.finalize does.
			if (AllThrowedExceptions != null && AllThrowedExceptions.Count > 0 && pars.Lang == TargetLang.Java)
			{
				if (pars.DocIdentity != null) pars.OutHilightSpan(res);
				res.Append(" throws ");
				if (pars.DocIdentity != null) res.Append("</span>");
				for (int i = 0; i < AllThrowedExceptions.Count; i++)
				{
					if (i > 0) res.Append(", ");
					AllThrowedExceptions[i].GenerateRef(res, pars);
				}
			}
			else if (IsFinalizer && pars.Lang == TargetLang.Java)
				res.Append(" throws Throwable");
			if (pars.DocIdentity != null) return;
			if (pars.Lang == TargetLang.CSharp && OwnerType.Typ == TypeKind.Delegate) return;
			// C# writes the type parameters' constraint types after the parameter list.
			if (pars.Lang == TargetLang.CSharp)
				foreach (GenericParameter gp in GenParams)
					for (int i = 0; i < gp.Wheres.Count; i++)
					{
						// Constraints are written one clause per parameter, e.g. " where T : IFoo,
						// IBar".
						res.Append(i == 0 ? " where " + gp.Name + " : " : ", ");
						gp.Wheres[i].Generate(res, pars);
					}
			// The C# constructor initializer from DoSecondStep follows the signature.
			if (pars.Lang == TargetLang.CSharp && ParsedBaseConstructor != null)
			{
				res.Append(" : ");
				ParsedBaseConstructor.Generate(res, pars);
			}

			// A Java resource method reads the class resource into bytes and returns them, or a
			// UTF-8 decoded string for a string result; if an exception is raised, the method
			// falls through to return null.
			if (ResourceFile != null && pars.Lang == TargetLang.Java)
			{
				res.Append(" {");
				GenParams parsRes = pars.CreateNext();
				parsRes.OutNewline(res);
				res.Append("try {");
				parsRes.OutNewline(res);
				res.AppendFormat("    java.io.InputStream istr = {0}.class.getResourceAsStream(\"{1}\");", (OwnerType as UserType).TargetName, Path.GetFileName(ResourceFile.FileName));
				parsRes.OutNewline(res);
				res.AppendFormat("    byte[] dat = {0}.Utils.readAllBytes(istr); ", pars.StdNsTargetName);
				parsRes.OutNewline(res);
				res.Append("    istr.close();");
				parsRes.OutNewline(res);
				if (ValTyp.BaseName == "string")
					res.AppendFormat("    return {0}.Utils.decodeCharset(java.nio.charset.StandardCharsets.UTF_8, dat, 0, dat.length);", pars.StdNsTargetName);
				else
					res.Append("    return dat; ");
				parsRes.OutNewline(res);
				res.Append("} catch(Exception ee) { ");
				parsRes.OutNewline(res);
				res.Append("} ");
				parsRes.OutNewline(res);
				res.Append("return null;");
				pars.OutNewline(res);
				res.Append("}");
				return;
			}
			// Interface, delegate, abstract and bodiless members end with ";".
			if (OwnerType.Typ == TypeKind.Interface || OwnerType.Typ == TypeKind.Delegate || Body == null
				|| (Modifs & MemberModifier.Abstract) != 0)
			{
				res.Append(";");
				return;
			}
			if (pars.Lang == TargetLang.CSharp)
			{
				pars.OutNewline(res);
				res.Append("{");
			}
			else res.Append(" {");

			GenParams pars1 = pars.CreateNext();
			int ind = 0;
			// call of base or this constructor must be first
			if (Body.Count > 0 && Body[0] is OperatorExpression)
			{
				OperatorExpression oe = Body[0] as OperatorExpression;
				if (oe.Expr is ExpressionPoint)
				{
					string left = (oe.Expr as ExpressionPoint).Left.ToString();
					if (left == "base" || left == "this")
					{
						Body[ind].Generate(res, pars1);
						ind++;
					}
				}
			}
			// Non-C# constructors then write the global-instance guard, the owner's field
			// initializers and calls to property setters for property defaults.
			if (IsConstructor && pars.Lang != TargetLang.CSharp)
			{
				UserType ut = OwnerType as UserType;
				if (ut.GlobalInst != null)
				{
					pars1.OutNewline(res);
					res.AppendFormat("if({0} == null) return;", ut.GlobalInst.TargetName);
				}
				foreach (OperatorExpression fi in ut.ConstrFieldsInits)
					fi.Generate(res, pars1);
				foreach (IMember m in OwnerType.Members)
				{
					UserProperty up = m as UserProperty;
					if (up != null && up.Default != null && !m.IsStatic && up.SetMethod is ITargetMethod)
					{
						pars1.OutNewline(res);
						List<IExpression> args = new List<IExpression>();
						args.Add(up.Default);
						(up.SetMethod as ITargetMethod).GenerateCall(res, pars, null, args, null);
						res.Append(";");
					}
				}
			}
			for (; ind < Body.Count; ind++)
				Body[ind].Generate(res, pars1);
			// A Java finalizer chains to super.finalize() when the first base type is a class.
			if (IsFinalizer && OwnerType != null && OwnerType.Basetypes.Count > 0 && OwnerType.Basetypes[0].Real != null
				&& OwnerType.Basetypes[0].Real.Typ != TypeKind.Interface)
			{
				pars1.OutNewline(res);
				res.Append("super.finalize();");
			}
			pars.OutNewline(res);
			res.Append("}");
		}

		private void _generatePythonOrJS(StringBuilder res, GenParams pars)
		{
			UserProperty prop = GetSetParent as UserProperty;
			// Setters skip the leading blank line so they follow the getter directly.
			bool isSetter = prop != null && prop.SetMethod == this;
			if (pars.DocIdentity == null)
			{
				if (!isSetter) pars.OutNewline(res);
				if (pars.Lang == TargetLang.JS)
				{
					if (DocComments != null)
						DocumentationComment.Generate(DocComments, res, pars, this);
					else if (GetSetParent != null && (GetSetParent as UserMember).DocComments != null)
						DocumentationComment.Generate((GetSetParent as UserMember).DocComments, res, pars, this);
				}
				pars.OutNewline(res);
			}
			if (IsStatic && pars.Lang == TargetLang.Python)
			{
				pars.OutHilightString(res, "@staticmethod");
				pars.OutNewline(res);
			}

			if (prop != null && !IsStatic)
			{
				if (pars.Lang == TargetLang.Python)
				{
					if (prop.GetMethod == this)
						pars.OutHilightString(res, "@property");
					else
					{
						// A Python setter needs the property declared first; if the previous
						// member is not this property's getter and the setter overrides, a getter
						// returning super()'s value is written first, then "@name.setter".
						int ind = OwnerType.Members.IndexOf(this);
						bool hasGetter = false;
						if (ind > 0 && OwnerType.Members[ind - 1] is UserMethod)
						{
							UserMethod prev = OwnerType.Members[ind - 1] as UserMethod;
							if (prev.GetSetParent == prop) hasGetter = true;
						}
						if (!hasGetter && (Modifs & MemberModifier.Override) != 0)
						{
							// getter from base class
							pars.OutHilightString(res, "@property");
							pars.OutNewline(res);
							pars.OutHilightString(res, "def");
							if (pars.DocIdentity != null)
							{
								res.AppendFormat("<b>{0}</b>(", prop.TargetName);
								pars.OutHilightString(res, "self");
								res.Append(")");
							}
							else
							{
								res.AppendFormat(" {0}(self):", prop.TargetName);
								pars.OutNewline(res);
								res.AppendFormat("    return super().{0}", prop.TargetName);
							}
							pars.OutNewline(res);
						}
						res.AppendFormat("@{0}.", prop.TargetName);
						pars.OutHilightString(res, "setter");
						isSetter = true;
					}
					pars.OutNewline(res);
					pars.OutHilightString(res, "def");
					if (pars.DocIdentity != null)
					{
						res.AppendFormat(" <b>{0}</b>(", prop.TargetName);
						pars.OutHilightString(res, "self");
					}
					else
						res.AppendFormat(" {0}(self", prop.TargetName);
					// The setter's value parameter follows self.
					if (Params.Count > 0)
						res.AppendFormat(", {0}", Params[0].TargetName);
				}
				else if (pars.Lang == TargetLang.JS)
				{
					if (pars.DocIdentity != null)
					{
						pars.OutHilightString(res, prop.GetMethod == this ? "get" : "set");
						res.AppendFormat(" <b>{0}</b>(", prop.TargetName);
					}
					else
						res.AppendFormat("{0} {1}(", prop.GetMethod == this ? "get" : "set", prop.TargetName);
					// JS accessors are written as "get name(" or "set name(" with the value
					// parameter, if any.
					if (Params.Count > 0)
						res.Append(Params[0].TargetName);
				}
			}
			else if (pars.Lang == TargetLang.JS)
			{
				if (IsConstructor)
					pars.OutHilightString(res, "constructor");
				else if (Params.Count == 0 && Name == "ToString")
					pars.OutHilightString(res, "toString");
				else
				{
					if (IsStatic) pars.OutHilightString(res, "static ");
					// Generators get "*" before the name.
					if (IsYield) res.Append("*");
					if (pars.DocIdentity != null)
						res.AppendFormat("<b>{0}</b>", TargetName ?? Name);
					else
						res.Append(TargetName ?? Name);
				}
				res.Append("(");
				foreach (MethodParameter mp in m_Params)
				{
					if (mp != m_Params[0]) res.Append(", ");
					mp.Generate(res, pars);
				}
			}
			else
			{
				string name = TargetName;
				if (IsConstructor) name = "__init__";
				else if (Params.Count == 0 && Name == "ToString") name = "__str__";
				else if (Params.Count == 0 && Name == "GetHashCode") name = "__hash__";
				pars.OutHilightString(res, "def");
				if (pars.DocIdentity != null)
					res.AppendFormat(" <b>{0}</b>(", name);
				else
					res.AppendFormat(" {0}(", name);
				bool addSelf = false;
				// Python adds self unless the first parameter already carries that name, as
				// operator overloads do.
				if (!IsStatic && (Params.Count <= 0 || Params[0].TargetName != "self"))
				{
					addSelf = true;
					pars.OutHilightString(res, "self");
				}
				foreach (MethodParameter mp in Params)
				{
					if (addSelf || mp != Params[0]) res.Append(", ");
					// params parameters are written as *name; types that are not ignorable become
					// annotations.
					if (mp.IsParams) res.Append("*");
					res.Append(mp.TargetName);
					if (mp.ValTyp != null && mp.ValTyp.Real != null && !mp.ValTyp.IsIgnorable(TargetLang.Python))
					{
						res.Append(" : ");
						Global.Linker.GeneratePyDoc(mp.ValTyp, res, pars, false);
					}
					if (mp.Default != null)
					{
						// The flags are set only while a default is written, then cleared.
						pars.InDefault = true;
						pars.IsEnumItem = true;
						res.Append("=");
						mp.Default.Generate(res, pars);
						pars.InDefault = false;
						pars.IsEnumItem = false;
					}
				}
				// A unittest class constructor without parameters accepts methodName='runTest',
				// matching unittest.TestCase, and passes it on below.
				if (IsConstructor && ((OwnerType as UserType).Modifs & MemberModifier.Unittest) != 0 && Params.Count == 0)
					res.Append(", methodName='runTest'");
			}

			GenParams pars1 = pars.CreateNext();
			if (pars.Lang == TargetLang.JS)
			{
				if (pars.DocIdentity != null)
				{
					res.Append(")");
					return;
				}
				res.Append(") {");
			}
			else
			{
				res.Append(")");
				// A void or missing return type is annotated "-> None"; documentation output stops
				// before the colon.
				if (ValTyp == null || ValTyp.BaseName == "void")
					pars.OutHilightString(res, " -> None");
				else if (ValTyp.Real != null && !ValTyp.IsIgnorable(TargetLang.Python))
				{
					res.Append(" -> ");
					Global.Linker.GeneratePyDoc(ValTyp, res, pars, false);
				}
				if (pars.DocIdentity != null) return;
				res.Append(":");
				// The docstring comes after the colon, preferring the property's comments; setters
				// get none.
				if (!isSetter)
				{
					if (prop != null && prop.DocComments != null)
						DocumentationComment.Generate(prop.DocComments, res, pars1, prop);
					else if (DocComments != null)
						DocumentationComment.Generate(DocComments, res, pars1, this);
				}
			}

			int start = 0;
			foreach (UType it in LocalImportTypes)
			{
				pars1.OutNewline(res);
				(it as UserType).OutImport(res, pars1);
			}
			bool empty = true;
			string nullStr = pars.Lang == TargetLang.JS ? "null" : "None";
			if (IsConstructor)
			{
				if (pars.Lang == TargetLang.Python && ((OwnerType as UserType).Modifs & MemberModifier.Unittest) != 0)
				{
					empty = false;
					pars1.OutNewline(res);
					res.Append("super().__init__(methodName)");
				}
				bool superCalled = false;
				// In JS, a first base that is a non-system interface gets a super() call.
				if (pars.Lang == TargetLang.JS && OwnerType.Basetypes.Count > 0)
				{
					IType bt = OwnerType.Basetypes[0].Real;
					if (bt != null && bt.Typ == TypeKind.Interface && !bt.IsSystem)
					{
						empty = false;
						superCalled = true;
						pars1.OutNewline(res);
						res.Append("super();");
					}
				}
				// An empty constructor whose first base is a class, or in JS a non-system
				// interface, still calls the base constructor.
				if ((Body == null || Body.Count == 0) && empty && OwnerType.Basetypes.Count > 0 && !superCalled)
				{
					IType bt0 = OwnerType.Basetypes[0].Real;
					if (bt0 != null && (bt0.Typ != TypeKind.Interface || (pars.Lang == TargetLang.JS && !bt0.IsSystem)))
					{
						empty = false;
						pars1.OutNewline(res);
						res.Append(pars.Lang == TargetLang.JS ? "super();" : "super().__init__()");
					}
				}
				// An explicit base-constructor statement is written first, and start skips it in
				// the body loop.
				if (Body != null && Body.Count > 0 && Body[0].ToString().StartsWith("[base].[.ctor("))
				{
					Body[0].Generate(res, pars1);
					start = 1;
				}
				// fields initialization
				foreach (IMember m in OwnerType.Members)
				{
					UserField f = m as UserField;
					if (f == null || m.IsStatic) continue;
					empty = false;
					pars1.OutNewline(res);
					res.AppendFormat("{0}.{1} = ", pars.Lang == TargetLang.JS ? "this" : "self", f.TargetName);
					if (f.IsLockObj && pars.Lang == TargetLang.Python)
					{
						res.Append("threading.Lock()");
						pars.AddLib("threading");
						continue;
					}
					if (f.Default != null)
					{
						f.Default.Generate(res, pars1);
						if (pars.Lang == TargetLang.JS) res.Append(";");
						continue;
					}
					ValType vt = f.ValTyp;
					if (vt != null && (vt.IsNumeric || vt.IsRealNumeric))
						res.Append(vt.IsNullable ? nullStr : "0");
					else if (vt != null && vt.IsChar)
						res.Append(vt.IsNullable ? nullStr : (pars.Lang == TargetLang.JS ? "'\\0'" : "'\\x00'"));
					else if (vt != null && vt.IsBoolean)
						res.Append(vt.IsNullable ? nullStr : (pars.Lang == TargetLang.JS ? "false" : "False"));
					else if (vt != null && vt.Real != null && (vt.Real.Typ == TypeKind.Struct || vt.Real.Typ == TypeKind.Enum))
					{
						if (vt.Real.Typ == TypeKind.Enum && vt.Real.Members.Count > 0 && vt.Real.Members[0] is UserMember)
						{
							vt.Real.GenerateRef(res, pars);
							res.AppendFormat(".{0}", (vt.Real.Members[0] as UserMember).TargetName);
						}
						else
						{
							if (pars.Lang == TargetLang.JS) res.Append("new ");
							vt.Real.GenerateRef(res, pars);
							res.Append("()");
						}
						// Struct and enum types used here are recorded in pars.UsedTypes once.
						if (vt.Real is UserType && !pars.UsedTypes.Contains(vt.Real))
							pars.UsedTypes.Add(vt.Real);
					}
					else
					{
						res.AppendFormat("{0};", nullStr);
						continue;
					}
					if (pars.Lang == TargetLang.JS) res.Append(";");
				}
			}
			// An otherwise empty body still gets a statement: JS returns null for non-void, Python
			// writes pass or return None.
			if (empty && (Body == null || Body.Count == 0) && ResourceFile == null)
			{
				pars1.OutNewline(res);
				if (pars.Lang == TargetLang.JS)
				{
					if (ValTyp != null && ValTyp.BaseName != "void")
						res.Append("return null;");
				}
				else if (ValTyp == null || ValTyp.BaseName == "void")
					res.Append("pass");
				else
					res.Append("return None");
			}
			else if (Body != null)
			{
				for (int i = start; i < Body.Count; i++)
					Body[i].Generate(res, pars1);
			}
			if (pars.Lang == TargetLang.JS)
			{
				// A JS resource method reads the bytes and returns them, or a UTF-8 decoded string
				// for a string result.
				if (ResourceFile != null)
				{
					pars1.OutNewline(res);
					res.AppendFormat("let buf = Utils.readAllBytes(this.getResourceInfo(\"{0}\"));", Path.GetFileName(ResourceFile.FileName));
					pars1.OutNewline(res);
					if (ValTyp.IsStdString)
						res.Append("return Utils.decodeStringUtf8(buf, 0, buf.length);");
					else
						res.Append("return buf;");
				}
				pars.OutNewline(res);
				res.Append("}");
			}
			// iterator protocol for Python
			if (pars.Lang == TargetLang.Python && Overrided != null && Overrided.Owner.IsSystem
				&& Overrided.Owner.Name == "IEnumerator" && Name == "MoveNext")
			{
				pars.OutNewline(res);
				pars.OutNewline(res);
				res.Append("def __next__(self):");
				pars1 = pars.CreateNext();
				pars1.OutNewline(res);
				res.Append("if not self.move_next(): raise StopIteration()");
				pars1.OutNewline(res);
				res.Append("return self.current");
			}
		}

		internal void _outName(StringBuilder res, GenParams pars)
		{
			// Python mangles a private __name by the class it is written in, so another (nested)
			// class calls it by the owner's mangled name _Owner__name.
			if (pars.Lang == TargetLang.Python && TargetName.StartsWith("__") && !TargetName.EndsWith("__") && pars.CurType != OwnerType)
				res.Append("_" + (OwnerType as ITargetNameable).TargetName.TrimStart('_'));
			// Calls from another class get the owner's mangled prefix, e.g. __name in Outer is
			// called as _Outer__name.
			res.Append(TargetName);
		}

		/// <summary>
		/// Inserts call of base constructor into body
		/// </summary>
		internal bool _insertCallBaseConstr()
		{
			// Only instance constructors whose first base resolves to a non-interface type get a
			// call.
			if (!IsConstructor || IsStatic) return false;
			if (OwnerType.Basetypes.Count == 0 || OwnerType.Basetypes[0].Real == null) return false;
			if (OwnerType.Basetypes[0].Real.Typ == TypeKind.Interface) return false;
			ExpressionPoint ep = new ExpressionPoint {
				Left = new ExpressionVar { Name = "base" },
				Right = new ExpressionMethod { Name = ".ctor" }
			};
			// The call is base..ctor() with no arguments; if correction against this method fails,
			// nothing is inserted.
			ep = ep.Correct(this, false) as ExpressionPoint;
			if (ep == null) return false;
			if (Body == null) Body = new Block(this, "Body");
			// The call becomes the first statement, creating an empty body if needed.
			Body.Insert(0, new OperatorExpression(this) { Expr = ep });
			return true;
		}

		public void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
		{
		}

		public void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			// Java and C# share one call writer; Python, JS, PHP and Rust share the other.
			if (pars.Lang == TargetLang.Java || pars.Lang == TargetLang.CSharp)
			{
				_generateCallJava(res, pars, lval, args, gens);
				return;
			}
			if (pars.Lang == TargetLang.Python || pars.Lang == TargetLang.JS || pars.Lang == TargetLang.PHP || pars.Lang == TargetLang.Rust)
			{
				_generateCallPythonJs(res, pars, lval, args, gens);
				return;
			}
			res.AppendFormat("[method] not supported in {0}! ", pars.Lang);
		}

		private void _generateCallJava(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			bool isExt = false;
			// Extension calls remove the receiver text already written and pass it as the first
			// argument, e.g. x.Ext(1) becomes Ext(x, 1).
			if (Params.Count > 0 && Params[0].IsThis)
			{
				isExt = true;
				lval.Rollback(res);
			}
			if (IsConstructor)
			{
				// Constructor calls drop a trailing "." already written, otherwise write the owner
				// type.
				if (res.Length > 0 && res[res.Length - 1] == '.')
					res.Length -= 1;
				else
					OwnerType.GenerateRef(res, pars);
			}
			else
			{
				// Static methods are prefixed with their owner.
				if (IsStatic) GenerateOwner(res, pars);
				_outName(res, pars);
				// C# keeps the call's explicit type arguments.
				if (pars.Lang == TargetLang.CSharp && gens != null && gens.Count > 0)
				{
					res.Append('<');
					foreach (GenericArgument g in gens) { if (g != gens[0]) res.Append(", "); g.Generate(res, pars); }
					res.Append('>');
				}
			}
			res.Append('(');
			if (isExt) lval.Generate(res, pars);
			int shift = isExt ? 1 : 0;
			for (int i = 0; i < args.Count; i++)
			{
				if (i > 0 || isExt) res.Append(", ");
				if (args[i] == null)
				{
					res.Append(" ERROR NULL ARG!!! ");
					continue;
				}
				// C# repeats out and ref at the call site, using shift to skip the extension
				// receiver.
				if (pars.Lang == TargetLang.CSharp && i + shift < ParamsCount)
				{
					MethodParameter mp = Params[i + shift];
					if (mp.IsOut) res.Append("out ");
					else if (mp.IsRef) res.Append("ref ");
				}
				args[i].Generate(res, pars);
			}
			// default values of missing arguments
			if (Params.Count - shift > args.Count && pars.Lang != TargetLang.CSharp)
			{
				for (int i = args.Count; i < Params.Count - shift; i++)
				{
					MethodParameter mp = Params[i + shift];
					if (mp.Name == "*" || mp.IsParams) break;
					if (i > 0 || isExt) res.Append(", ");
					if (mp.Default == null)
						res.AppendFormat(" ERROR - arg {0} not defined ", mp.Name);
					else
					{
						Expression def = mp.Default.Clone();
						def.Generate(res, pars);
					}
				}
			}
			res.Append(")");
		}

		private void _generateCallPythonJs(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			// A system return type may require its library in the output.
			if (ValTyp != null && ValTyp.Real is SType)
				(ValTyp.Real as SType).AddLib(pars);
			UserProperty prop = GetSetParent as UserProperty;
			// Instance property accessors in Python and JS become property access, and a setter
			// call becomes "obj.prop = value" unless inside a return.
			if (prop != null && !IsSystem && !IsStatic && pars.Lang != TargetLang.PHP && pars.Lang != TargetLang.Rust)
			{
				prop.GenerateRef(res, pars, lval);
				if (prop.SetMethod == this && args.Count == 1 && !pars.InReturn)
				{
					res.Append(" = ");
					args[0].Generate(res, pars);
				}
				return;
			}
			// Rust pseudo-enum items become calls to the integer functions, e.g.
			// owner::name(value) with the owner's lower-cased target name from other types; a
			// setter assigns the result back and passes the flag argument.
			if (IsPsevdoEnumItem && pars.Lang == TargetLang.Rust)
			{
				if (!pars.UsedTypes.Contains(OwnerType)) pars.UsedTypes.Add(OwnerType);
				bool useLval = false;
				if (!(lval is ExpressionMethod))
				{
					lval.Rollback(res);
					useLval = true;
				}
				else if (lval.Owner is ExpressionPoint)
				{
					lval.Rollback(res);
					useLval = true;
				}
				if (prop != null && prop.SetMethod == this)
				{
					lval.Generate(res, pars);
					res.Append(" = ");
				}
				if (OwnerType == pars.CurType)
					res.AppendFormat("{0}(", TargetName);
				else if (OwnerType != null)
					res.AppendFormat("{0}::{1}(", (OwnerType as ITargetNameable).TargetName.ToLower(), TargetName);
				if (useLval) lval.Generate(res, pars);
				else res.Append("ivalue");
				if (prop != null && prop.SetMethod == this && args.Count == 1)
				{
					res.Append(", ");
					args[0].Generate(res, pars);
				}
				res.Append(")");
				return;
			}

			bool isExt = false;
			if (Params.Count > 0 && Params[0].IsThis)
			{
				isExt = true;
				lval.Rollback(res);
			}
			if (IsConstructor)
			{
				// Rust constructors are called as Type::new; a base constructor call in Python or
				// PHP appends __init__ or __construct, while JS removes the last character
				// written.
				if (pars.Lang == TargetLang.Rust)
				{
					OwnerType.GenerateRef(res, pars);
					res.AppendFormat("::{0}", TargetName);
				}
				else if (lval.ToString() == "base")
				{
					if (pars.Lang == TargetLang.JS) res.Length -= 1;
					else res.Append(pars.Lang == TargetLang.PHP ? "__construct" : "__init__");
				}
				else if (res.Length > 0 && res[res.Length - 1] == '.' && pars.Lang != TargetLang.PHP)
					res.Length -= 1;
				else if (res.Length > 1 && res[res.Length - 2] == '-' && res[res.Length - 1] == '>' && pars.Lang == TargetLang.PHP)
					res.Length -= 2;
				else
					OwnerType.GenerateRef(res, pars);
			}
			else if (lval is ExpressionMethod && (lval as ExpressionMethod).Real == this)
			{
				GenerateOwner(res, pars);
				_outName(res, pars);
			}
			else
			{
				// Python writes ToString() as str(x), enums through Utils.enumToString(x), and
				// base.ToString() as __str__().
				if (pars.Lang == TargetLang.Python && Params.Count == 0 && Name == "ToString" && args.Count == 0)
				{
					if (lval.ToString() == "base")
					{
						res.Append("__str__()");
						return;
					}
					lval.Rollback(res);
					if (lval.ValTyp != null && lval.ValTyp.IsEnum)
						res.Append("Utils.enumToString(");
					else
						res.Append("str(");
					pars.StackLev++;
					lval.Generate(res, pars);
					pars.StackLev--;
					res.Append(")");
					return;
				}
				UserType ut = OwnerType as UserType;
				// Rust calls on a type with a global instance go through its global reference;
				// RefCell receivers are wrapped in borrow or borrow_mut according to CalcModify;
				// calls on a new-expression inside the same type use Type::.
				if (pars.Lang == TargetLang.Rust && ut != null && ut.RustGlobalName != null)
				{
					if (lval != null) lval.Rollback(res);
					res.AppendFormat("{0}.", ut.RustGlobalRef);
				}
				else if (pars.Lang == TargetLang.Rust && ut != null && lval != null && lval.ValTyp.IsRustRefCell && lval.ToString() != "this")
				{
					ModifyMode mm = CalcModify(null);
					if (lval.ValTyp.IsRustRef)
					{
						lval.Rollback(res);
						res.AppendFormat("utils::borrow{0}(&", mm == ModifyMode.Modif ? "_mut" : "");
						lval.Generate(res, pars);
					}
					else
						res.AppendFormat("borrow{0}(", mm == ModifyMode.Modif ? "_mut" : "");
					res.Append(").");
				}
				else if (pars.Lang == TargetLang.Rust && ut != null && lval is ExpressionNew
					&& (pars.CurType == ut.RustStaticType || pars.CurType == ut))
					res.AppendFormat("{0}::", ut.TargetName);
				else
					GenerateOwner(res, pars);
				_outName(res, pars);
			}
			res.Append('(');
			if (isExt) lval.Generate(res, pars);
			int i = 0;
			for (; i < args.Count; i++)
			{
				if (i > 0 || isExt) res.Append(", ");
				// array passed to params argument - unpack it
				if (i == m_Params.Count - 1 && m_Params[i].IsParams && i == args.Count - 1 && args[i].ValTyp != null
					&& args[i].ValTyp.GetArrayItemType() != null && m_Params[i].ValTyp != null)
				{
					ValType argItem = args[i].ValTyp.GetArrayItemType();
					ValType parItem = m_Params[i].ValTyp.GetArrayItemType();
					if (ValType.CanImplicitConvert(argItem, parItem, true))
					{
						res.Append(pars.Lang == TargetLang.Python ? "*(" : "...(");
						args[i].Generate(res, pars);
						res.Append(pars.Lang == TargetLang.PHP ? ")->items" : ")");
						break;
					}
				}
				// Rust converts arguments whose type differs from the parameter's.
				if (pars.Lang == TargetLang.Rust && i < m_Params.Count && m_Params[i].ValTyp != null && args[i].ValTyp != null
					&& !ValType.IsEquals(m_Params[i].ValTyp, args[i].ValTyp, false))
					ExpressionTotype.GenerateWithConversion(args[i], m_Params[i].ValTyp, res, pars);
				else
					args[i].Generate(res, pars);
			}
			// i becomes a parameter index by counting the receiver; Rust then fills each missing
			// parameter with its type's default value.
			if (isExt) i++;
			if (i < m_Params.Count && pars.Lang == TargetLang.Rust)
			{
				for (; i < m_Params.Count; i++)
				{
					if (i > 0 || isExt) res.Append(", ");
					if (m_Params[i].ValTyp != null)
						m_Params[i].ValTyp.GenerateDefaultValue(res, pars);
				}
			}
			res.Append(")");
		}
		#endregion
	}
}
