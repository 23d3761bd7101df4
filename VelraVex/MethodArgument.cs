/*
 * Holds one argument of a method call: an expression value, optionally passed by ref or out, or a
 * bound variable in RealArg. SetRealValType reconciles the argument with its parameter type, and
 * for non-C# targets it can wrap the value in a conversion expression. CreateValue and Generate
 * render the argument per target, with RealArg taking precedence over Value. The static CheckArgs
 * tests whether an argument list fits a method's parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace VelraVex
{
	public class MethodArgument: IGenerable
	{
		public Expression Value;
		public Boolean IsRef;
		public Boolean IsOut;
		public IVariable RealArg;
		/// <summary>
		/// Explicit type override; while it is null, ValTyp falls back to Value.ValTyp.
		/// </summary>
		private ValType m_ValTyp;
        
		public MethodArgument (IExpression val = null)
		{
			this.Value = val as Expression;
		}
		public override string ToString() {
			if (this.Value != null) {
				if (this.IsRef) {
					return "ref " + this.Value.ToString ();
				}
				if (this.IsOut) {
					return "out " + this.Value.ToString ();
				}
				return this.Value.ToString ();
			}
			if (this.RealArg != null) {
				return this.RealArg.ToString ();
			}
			return "?";
		}
		public  MethodArgument Clone() {
			MethodArgument res = new MethodArgument (null);
			res.IsRef = this.IsRef;
			res.IsOut = this.IsOut;
			res.RealArg = this.RealArg;
			res.m_ValTyp = this.m_ValTyp;
			if (this.Value != null) {
				res.Value = this.Value.Clone ();
			}
			return res;
		}
		public void SetRealValType(IStructNode it, ValType vt) {
			// Ref and out arguments, and a null parameter type, leave the argument unchanged.
			if (this.IsRef || this.IsOut || vt == null) {
				return;
			}
			if (vt.DelegateMethod != null) {
				// For a delegate parameter, the type is set only when neither the override nor the
				// value already supplies one.
				if (this.m_ValTyp == null && (this.Value == null || this.Value.ValTyp == null)) {
					this.ValTyp = new ValType (vt);
				}
			} else {
				// With no value, a null literal or a C# target, the parameter type is only
				// recorded and no conversion is inserted.
				if (this.Value is ExpressionNull || this.Value == null || it.Lang == TargetLang.CSharp) {
					this.m_ValTyp = new ValType (vt);
					return;
				}
				if (!ValType.IsEquals (vt, this.Value.ValTyp, false) && !(this.Value is ExpressionNull)) {
					// When the types differ, the value is wrapped in an ExpressionTotype to the
					// parameter type, with generic arguments taken from the value's type. The
					// override is cleared so that ValTyp reads the wrapped value. Unlinked
					// parameter types are left alone.
					if (vt.IsUnlinked) {
						return;
					}
					vt = new ValType (vt);
					vt.AttachGens (this.Value.ValTyp);
					var nn = vt.GenArgs.Count;
					ExpressionTotype q = new ExpressionTotype (vt, this.Value);
					this.Value = q.Correct (it, false);
					this.m_ValTyp = null;
					
				}
			}
		}
		public IExpression CreateValue(TargetLang lng) {
			if (this.RealArg != null) {
				var vv = new ExpressionVar ();
				vv.Real = this.RealArg;
				return vv;
			}
			// A ref or out parameter passed on from the enclosing method is referenced by its
			// target name; PHP, whose target name already carries the '$', is excluded.
			if ((this.IsRef || this.IsOut) && lng != TargetLang.PHP && this.Value is ExpressionVar && (this.Value as ExpressionVar).Real is IMethodParameter) {
				var x = (this.Value as ExpressionVar).Real as IMethodParameter;
				if (x.IsOut || x.IsRef) {
					if (x != null) {
						var v = new ExpressionVar ();
						v.Name = x.TargetName;
						return v;
					}
				}
			}
			return this.Value;
		}
		public void Generate(StringBuilder res, GenParams pars) {
			if (pars.Lang == TargetLang.Java) {
				if (this.RealArg != null) {
					this.RealArg.GenerateRef (res, pars, this.Value);
					return;
				}
				if (this.IsRef || this.IsOut) {
					if (this.Value is ExpressionVar && (this.Value as ExpressionVar).Real is IMethodParameter) {
						var x = (this.Value as ExpressionVar).Real as IMethodParameter;
						if (x.IsOut || x.IsRef) {
							if (x is INameable) {
								res.Append ((x as INameable).Name);
								return;
							}
						}
					}
					res.Append ("out /* ERROR !!! */");
				}
				if (this.Value == null) {
					res.Append (" ERROR!!! Value == null ");
					return;
				}
				this.Value.Generate (res, pars);
				return;
			}
			if (pars.Lang == TargetLang.CSharp) {
				if (this.IsOut) {
					res.Append ("out ");
				} else if (this.IsRef) {
					res.Append ("ref ");
				}
				if (this.RealArg != null) {
					this.RealArg.GenerateRef (res, pars, this.Value);
					return;
				}
				if (this.Value == null) {
					res.Append (" ERROR!!! Value == null ");
					return;
				}
				this.Value.Generate (res, pars);
				return;
			}
			// These targets forward ref/out parameters by name without a marker. A null Value
			// writes nothing, and targets not handled here produce no output.
			if (pars.Lang == TargetLang.Python || pars.Lang == TargetLang.PHP || pars.Lang == TargetLang.JS) {
				if (this.RealArg != null) {
					this.RealArg.GenerateRef (res, pars, this.Value);
					return;
				}
				if (this.Value != null) {
					var x = this.Value as ExpressionVar;
					if (x != null && x.Real is IMethodParameter) {
						var mp = x.Real as IMethodParameter;
						if (mp.IsOut || mp.IsRef) {
							if (mp is INameable) {
								res.Append ((mp as INameable).Name);
								return;
							}
						}
					}
					this.Value.Generate (res, pars);
				}
			}
		}
		public ValType ValTyp {
			get {
				if (this.m_ValTyp != null) {
					return this.m_ValTyp;
				}
				return this.Value.ValTyp;
			}
			set {
				this.m_ValTyp = value;
			}
		}


		#region перенесенные

		/// <summary>
		/// Walks the parameters in order, and any mismatch stops the loop early. Success requires
		/// reaching the end with no more arguments than parameters. For example, with (int a, int b
		/// = 0) and args [1], step 1 passes on the default, i ends at 2 and 1 &lt; 2 returns true,
		/// while three arguments return false.
		/// </summary>
		public static Boolean CheckArgs(IMemberMethod plist, List<IExpression> args, Boolean strict, Boolean isLambdaArg) {
			int i = 0;
			for (; i < plist.ParamsCount; i++) {
				var P = plist.GetParam(i);
				if ( P == null ) {
					break;
				}
				if (P.IsAny) {
					return true;
				}
				if (i >= args.Count) {
					if (isLambdaArg) {
						return true;
					}
					if (P.DefaultVal == null) {
						if (P.IsParams) {
							return true;
						}
						break;
					}
				}
				else {
					if (P.IsAnyOne) {
						continue;
					}
					if (P.IsParams && !strict) {
						return true;
					}
					var pt = P.ValTyp;
					ValType vt;
					// A check is made only when both types are known and the parameter is not a
					// generic parameter.
					if (args[i].ValTyp != null && pt != null) if (pt.RealGenParam == null) {
						vt = args[i].ValTyp;
						
							if (args[i] is ExpressionNull) {
								// ничего проверять не нужно, null совместим со всем, кроме примитивных типов!
								if (pt.IsStdPrimitive && !pt.IsNullable) break;
								continue;
							}
						// A lambda passed to a delegate parameter is accepted without a convert
						// check.
						if (!(args[i] is IExpressionLambda && pt != null && pt.DelegateMethod != null) && !ValType.CanImplicitConvert( vt, pt, strict)) {
							// Tolerates a nullable scalar passed to the same non-nullable
							// primitive, such as int? to int.
							if (vt.IsNullable && vt.BaseName == pt.BaseName && vt.IsScalar && pt.IsScalar && !(pt.IsNullable) && pt.IsStdPrimitive) {
							} else {
								var flag2 = false;
								// For params T[], the array dimension is dropped for a moment so
								// that a single element can be tested against T, then restored.
								if (P.IsParams && pt != null && pt.ArrayDim == 1) {
									pt.ArrayDim = 0;
									flag2 = ValType.CanImplicitConvert (args[i].ValTyp, pt, strict);
									pt.ArrayDim = 1;
									if (flag2) {
										continue;
									}
								}
								// In non-strict mode, an argument typed by an unresolved generic
								// parameter is still accepted.
								if ((strict || args[i].ValTyp == null || args[i].ValTyp.Real != null || args[i].ValTyp.RealGenParam == null) && !flag2) {
									break;
								}
							}
						}
					}
				}
			}
			if (i == plist.ParamsCount) {
				if (args.Count == i) {
					return true;
				}
				// Fewer arguments than parameters are accepted: the loop checked that the missing ones have defaults.
				if (args.Count < i) { 
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// A null list gives an empty result, and argument order is preserved.
		/// </summary>
		public static List<IExpression> ConvertToValues(List<MethodArgument> pars, TargetLang lng) {
			var res = new List<IExpression>();
			if (pars != null) {
				foreach (var P in pars) {
					res.Add(P.CreateValue(lng));
				}
			}
			return res;
		}
		#endregion
	}
}
