/*
 * Represents a bare name inside an expression tree, such as this, base, a local, field, property,
 * or a method used as a delegate, and turns it into text for each target language. Correct
 * resolves the name against the linker and the owning type. It fills Real, Handler and the stored
 * type, and can replace the node with a method expression for a list length or a property getter.
 * Generate then writes the reference per language, mostly through Real.GenerateRef, with special
 * text for this, base and array length. ValTyp falls back to Real's type, so Correct has to run
 * before Generate for type-dependent output.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
	public class ExpressionVar : Expression
	{
		/// <summary>
		/// Source name as written; "this", "base", "Length" and "HasValue" get special handling in
		/// Correct and Generate.
		/// </summary>
		public string Name;
		/// <summary>
		/// Resolved target of the name, set by Correct through linker search, delegate or Runnable
		/// handler registration, or a synthetic Length field; null while unresolved.
		/// </summary>
		public IVariable Real;
		public IMemberMethod Handler; // Handler делегата

		/// <summary>
		/// Explicitly assigned type; when null, ValTyp reports the type of Real instead.
		/// </summary>
		private ValType m_ValTyp;

		/// <summary>
		/// When set, Correct returns the node at once without any lookup.
		/// </summary>
		public bool IsUtils;

		public override ValType ValTyp
		{
			get
			{
				ValType real = Real is IHasValueType ? (Real as IHasValueType).ValTyp : null;
				// Real's type wins only when both types exist, differ in Rust reference kind, and
				// ValType.IsEquals with the flag set still counts them as equal.
				if (real != null && m_ValTyp != null && real.RustTyp != m_ValTyp.RustTyp && ValType.IsEquals(real, m_ValTyp, true))
					return real; // Вернем конкретный тип если m_ValTyp гибкий
				// Для детектора типов Rust вернем тип конкретно, т.к. иначе в ExpressionPoint.GetValTyp() не правильно вернется расширяемый тип Vec вместо типа переменной
				return m_ValTyp ?? real;
			}
			set
			{
				m_ValTyp = value;
			}
		}

		public override Expression Clone()
		{
			// Name, Real and Handler are shared with the clone, while a new ValType is built from
			// m_ValTyp so the clone's type can be changed separately.
			ExpressionVar ret = new ExpressionVar();
			ret.Name = this.Name;
			ret.Real = this.Real;
			ret.Handler = this.Handler;
			if (m_ValTyp != null)
				ret.m_ValTyp = new ValType(m_ValTyp);
			ret.IsUtils = IsUtils;
			return ret;
		}

		public override bool CanSignedOverflow
		{
			get
			{
				// Only a field can report signed overflow; properties, locals and unresolved names
				// give false.
				if (Real is IMemberField && (Real as IMemberField).CanSignedOverflow)
					return true;
				return false;
			}
		}

		public override bool IsSimple(GenParams pars)
		{
			// Reports simple for every name, whatever Real resolves to.
			return true;
		}

		public override void GetScriptImportTypes(System.Collections.Generic.List<UType> res, IStructNode it)
		{
			// A static or enum-item field also pulls in its owner type, so the script output
			// imports it; a type already in res is not added twice.
			base.GetScriptImportTypes(res, it);
			// если ScriptPath внутренней константы отличается от типа - добавляем его, чтобы был import
			if (Real is UMemberField && ((Real as UMemberField).IsStatic || (Real as UMemberField).IsEnumItem))
			{
				UType typ = (Real as UMemberField).Owner as UType;
				if (typ != null && !res.Contains(typ))
					res.Add(typ);
			}
		}

		public override void GetTypesAndMembers(System.Collections.Generic.Dictionary<IType, System.Collections.Generic.List<IMember>> res)
		{
			base.GetTypesAndMembers(res);
			// Groups the referenced field or property under its owner type, creating the list on
			// first use and skipping members already listed; a member without an owner is not
			// recorded.
			if (Real is IMemberField && (Real as IMemberField).Owner != null)
			{
				List<IMember> par;
				if (!res.TryGetValue((Real as IMemberField).Owner, out par))
				{
					res.Add((Real as IMemberField).Owner, par = new List<IMember>());
				}
				if (!par.Contains((Real as IMemberField)))
					par.Add((Real as IMemberField));
			}
			if (Real is IMemberProperty && (Real as IMemberProperty).Owner != null)
			{
				List<IMember> par;
				if (!res.TryGetValue((Real as IMemberProperty).Owner, out par))
				{
					res.Add((Real as IMemberProperty).Owner, par = new List<IMember>());
				}
				if (!par.Contains((Real as IMemberProperty)))
					par.Add((Real as IMemberProperty));
			}
		}

		/// <summary>
		/// C# gets no getter or setter here, so C# property access goes through the member
		/// reference.
		/// </summary>
		public override IMemberMethod GetSetMethod(bool get, TargetLang lng)
		{
			// Non-C# targets reach a property through its getter or setter; every other case
			// returns null.
			if (Real is IMemberProperty && lng != TargetLang.CSharp)
			{
				if (get)
					return (Real as IMemberProperty).GetMethod;
				return (Real as IMemberProperty).SetMethod;
			}
			return null;
		}

		public override String ToString()
		{
			return Name ?? "?";
		}

		public override Expression Correct(IStructNode it, Boolean left)
		{
			// For this and base the type is taken from the owner type (or its first base type) if
			// not already set, an error is reported if it is still missing or unlinked, and no
			// name lookup happens.
			if (Name == "this")
			{
				if(ValTyp == null && it.OwnerType != null)
					ValTyp = new ValType(it.OwnerType);
				if (ValTyp == null || ValTyp.IsUnlinked)
					it.AddError("Type for 'this' not defined");
				return this;
			}
			if (Name == "base")
			{
				if (ValTyp == null && it.OwnerType != null && it.OwnerType.Basetypes.Count > 0 && it.OwnerType.Basetypes[0].Real != null)
					ValTyp = new ValType(it.OwnerType.Basetypes[0].Real);
				if (ValTyp == null || ValTyp.IsUnlinked)
					it.AddError("Type for 'base' not defined");
				return this;
			}
			if (IsUtils)
				return this;

			// Массив закончился. Вынимаем длину
			if (Real == null && Name == "Length" && Owner is ExpressionPoint && (Owner as ExpressionPoint).Right == this)
			{
				// Length after a dot on an array: Python and PHP only get an int type and stay
				// unresolved so Generate can write len() or count(); other languages get a
				// synthetic int field.
				ValType otyp = (Owner as ExpressionPoint).Left.ValTyp;
				if (otyp != null && otyp.ArrayDim > 0)
				{
					if (it.Lang == TargetLang.Python || it.Lang == TargetLang.PHP)
					{
						m_ValTyp = new ValType("int");
						return this;
					}
					// C# keeps the name Length, every other language reads the field as length.
					Real = Global.Linker.CreateMemberField(it, new ValType("int"), "Length", it.Lang == TargetLang.CSharp ? "Length" : "length");
				}
				// Возможно это List
				else if (otyp != null && otyp.BaseName == "List")
				{
					// Length on a List is replaced by a method expression named len with an int
					// type, and the list node takes the place of this one.
					var ret = new ExpressionMethod();
					ret.Name = "len";
					ret.ValTyp = new ValType("int");
					ret.IgnoreReal = true;
					return ret;
				}
			}
			// General lookup runs only if nothing above resolved the name.
			if (Real == null)
				Real = Global.Linker.SearchVar(Name, this, it);

			// Не нашли. Смотрим делегат, что это сам класс
			if (Real == null && it.OwnerType != null && it.Lang != TargetLang.CSharp)
			{
				// Delegate detection for non-C# targets uses three contexts: new of a delegate
				// type, += or -= onto a delegate-typed operand, or a dot whose right side is
				// delegate-typed and whose left side has a resolved type.
				ValType dlg = null;
				bool maybethread = false;
				if (Owner is ExpressionNew)
				{
					if ((Owner as ExpressionNew).ValTyp.DelegateMethod != null)
						dlg = (Owner as ExpressionNew).ValTyp;
					else if ((Owner as ExpressionNew).ValTyp.IsSystemName("Thread"))
						maybethread = true;
				}
				else if (Owner is ExpressionOper && ((Owner as ExpressionOper).Typ == (NOpers.Plus | NOpers.OperatorEq) || (Owner as ExpressionOper).Typ == (NOpers.Minus | NOpers.OperatorEq)) && (Owner as ExpressionOper)[0].ValTyp != null && (Owner as ExpressionOper)[0].ValTyp.DelegateMethod != null)
					dlg = (Owner as ExpressionOper)[0].ValTyp;
				// Пошла x => this.method(..)
				else if (Owner is ExpressionPoint && (Owner as ExpressionPoint).Right.ValTyp != null && (Owner as ExpressionPoint).Right.ValTyp.DelegateMethod != null && (Owner as ExpressionPoint).Left.ValTyp != null && (Owner as ExpressionPoint).Left.ValTyp.Real != null)
					dlg = (Owner as ExpressionPoint).Right.ValTyp;

				if(dlg != null)
				{
					// The method must match the name and the delegate signature; registering it
					// yields Real, while Handler keeps the method itself.
					IMemberMethod meth = TypeHelper.FindMethodByParams(it.OwnerType, Name, dlg.DelegateMethod, false);
					if(meth != null)
					{
						Real = it.OwnerType.RegisterHandler(dlg, meth);
						if (Real == null)
							it.AddError("Can't create delegate handler");
						else
							Handler = meth;
					}
					// x -> someobj.method(..)
					else if (meth == null && Owner is ExpressionPoint)
					{
						// If the owner type has no match, the type on the left of the dot is
						// searched the same way.
						UType uobj = (Owner as ExpressionPoint).Left.ValTyp.Real as UType;
						if (uobj != null)
						{
							meth = TypeHelper.FindMethodByParams(uobj, Name, dlg.DelegateMethod, false);
							if (meth != null)
							{
								Real = uobj.RegisterHandler(dlg, meth);
								if (Real == null)
									it.AddError("Can't create delegate handler");
								else
									Handler = meth;
							}
						}
					}
				}
				else
				{
					// Возможно это делегат метода
					foreach (IMember mem in it.OwnerType.Members)
					{
						// With no delegate context, the first owner method with this name becomes
						// Handler; inside new Thread(...) a method with zero or one parameter is
						// also registered as a Runnable handler and becomes Real.
						if (mem is IMemberMethod && (mem as IMemberMethod).Name == Name)
						{
							Handler = mem as IMemberMethod;
							if (maybethread && (Handler.ParamsCount == 0 || Handler.ParamsCount == 1))
							{
								Real = it.OwnerType.RegisterRunnableHandler(Handler);
								if (Real == null)
									it.AddError("Can't create Runnable handler");
							}
							break;
						}
					}
				}
			}

			if (Real == null && Handler == null && it.Lang != TargetLang.CSharp && Name == "HasValue" && Owner is ExpressionPoint)
			{
				ValType otyp = (Owner as ExpressionPoint).Left.ValTyp;
				// HasValue on a nullable left side is typed bool and returns before the not-found
				// error, staying unresolved.
				if (otyp != null && otyp.IsNullable)
				{
					ValTyp = new ValType("bool");
					return this;
				}
			}

			// C# output keeps unresolved names silently; other languages report them.
			if (Real == null && Handler == null && it.Lang != TargetLang.CSharp)
			{
				it.AddError($"Variable {Name} not found");
			}

			if (Real is IHasValueType && (Real as IHasValueType).ValTyp != null)
			{
				// The type is rebuilt from Real's type; generic parameters are attached from the
				// left side of a dot, otherwise from the owner's base types, stopping at the first
				// one that attaches.
				m_ValTyp = new ValType((Real as IHasValueType).ValTyp);
				if (m_ValTyp != null && m_ValTyp.RealGenParam != null)
				{
					
					if (Owner is ExpressionPoint && (Owner as ExpressionPoint).Right == this)
					{
						m_ValTyp.AttachGens((Owner as ExpressionPoint).Left.ValTyp);
					}
					else
					{
						// Почему-то простые обращения к полям из своего класса не привязываются. В остальных случаях работает универсально.
						// Попробуем перебрать хотя бы базовые потребности
						bool attached = false;
						UType typ = it.OwnerType;
						if (typ != null)
						{
							// пройдемся по базовым типам
							foreach (ValType basetyp in typ.Basetypes)
							{
								if (m_ValTyp.AttachGens(basetyp))
								{
									attached = true;
									break;
								}
							}
						}
					}
				}
			}


			// A property read (not an assignment target) is rewritten as a call to its getter for
			// non-C# targets. The variable is kept only if no method expression could be built.
			if (Real is IMemberProperty && !left && it.Lang != TargetLang.CSharp)
			{
				IMemberMethod met = (Real as IMemberProperty).GetMethod;
				ITargetMethod tmg = null;
				// A getter declared as SMemberMethod needs its per-language target; anything else
				// is used directly if it is an ITargetMethod.
				if (met is SMemberMethod)
					tmg = (met as SMemberMethod).GetTarget(it.Lang);
				else
					tmg = met as ITargetMethod;
				if (tmg == null)
					it.AddError(string.Format("Can't find 'get' method of property {0}", Real));
				else
				{
					// если это не Real.get(), a get Real(). В таком случае мы передаем Get(Set) метод в ExpressionMethod
					var inst = ExpressionMethod.CreateMethod(it, this, met, null);
					// If no method expression can be built, the code falls through and keeps this
					// node.
					if (inst != null)
						return inst;
				}
			}

			if (Real is SMemberField)
			{
				// A field without a target for the current language is reported, but the node is
				// still returned.
				var tmg = (Real as SMemberField).GetTarget(it.Lang);
				if (tmg == null)
					it.AddError(string.Format("Field '{0}' not supported in {1}", Real.ToString(), it.Lang));
			}

			return this;
		}

		public override void Generate(StringBuilder res, GenParams pars)
		{
			// The Rust reference flag is consumed here. Primitives, Box types, and
			// self are emitted without a leading &.
			if (pars.Lang == TargetLang.Rust && pars.OutRustRef)
			{
				// The flag is cleared even when no & is written, so it affects only this node.
				pars.OutRustRef = false;
				if (ValTyp == null || !(ValTyp.IsPrimitive || ValTyp.RustTyp == RustRefType.Box))
				{
					if (Name != "this")
						res.Append("&");
				}
			}

			if (pars.Lang == TargetLang.Java)
			{
				if (Real != null)
				{
					// CurExpression is set only for the duration of GenerateRef so the member can
					// see the referencing node.
					pars.CurExpression = this;
					Real.GenerateRef(res, pars, this);
					pars.CurExpression = null;
				}
				else
					res.Append(Name == "base" ? "super" : Name);
			}
			else if(pars.Lang == TargetLang.CSharp || pars.Lang == TargetLang.JS || pars.Lang == TargetLang.Rust) {
				if (Name == "this")
					res.Append(pars.Lang == TargetLang.Rust ? $"self" : Name);
				else if (Name == "base")
					res.Append(pars.Lang == TargetLang.Rust ? "self.base" : pars.Lang == TargetLang.CSharp ? Name : "super");
				else if (Real != null)
				{
					if (pars.Lang == TargetLang.Rust && SiblingLVal is IHasValueType && (SiblingLVal as IHasValueType).ValTyp != null && (SiblingLVal as IHasValueType).ValTyp.BaseName == "KeyValuePair")
					{
						// Next to a KeyValuePair value in Rust, a trailing dot is removed and the
						// member is written as an underscore plus its lower-cased name, so Key
						// becomes _key.
						if (res[res.Length - 1] == '.')
							res.Length--;
						res.AppendFormat("_{0}", (Real as INameable).Name.ToLower());
					}
					else
					{
						pars.CurExpression = this;
						Real.GenerateRef(res, pars, this);
						pars.CurExpression = null;
					}
				}
				else
					res.Append(Name);
			}
			else if (pars.Lang == TargetLang.PHP)
			{
				if (Name == "this")
					res.Append("$this");
				else if (Name == "base")
					res.Append("parent");
				// Массив закончился. Вынимаем длину
				else if (Real == null && Name == "Length" && Owner is ExpressionPoint && (Owner as ExpressionPoint).Right == this && (Owner as ExpressionPoint).Left.ValTyp != null && (Owner as ExpressionPoint).Left.ValTyp.ArrayDim > 0)
				{
					// Arrays are MyList objects: "left->" is rolled back and rewritten as count(left->items).
					Rollback(res);
					// The left operand is generated a second time inside count(...).
					res.Append("count(");
					(Owner as ExpressionPoint).Left.Generate(res, pars);
					res.Append("->items)");
				}
				else if (Real != null)
					Real.GenerateRef(res, pars, this);
				else
				{
					// PHP writes unresolved names as variables with a $ prefix.
					res.Append("$"+Name);
				}
			}
			else if(pars.Lang == TargetLang.Python)
			{
				if (Name == "this")
					res.Append("self");
				else if (Name == "base")
					res.Append("super()");
				else if (Real != null)
					Real.GenerateRef(res, pars, this);
				// Массив закончился. Вынимаем длину
				else if (Real == null && Name == "Length" && Owner is ExpressionPoint && (Owner as ExpressionPoint).Right == this && (Owner as ExpressionPoint).Left.ValTyp != null && (Owner as ExpressionPoint).Left.ValTyp.ArrayDim > 0)
				{
					// As in PHP, the emitted prefix is rolled back and the array is wrapped in
					// len(...).
					Rollback(res);
					res.Append("len(");
					(Owner as ExpressionPoint).Left.Generate(res, pars);
					res.Append(")");
				}
				else
				{
					// Unresolved names are written exactly as in the source.
					res.Append(Name);
				}
			}
			else
				res.AppendFormat("[var] not supported in {0}", pars.Lang);
		}
	}


}
