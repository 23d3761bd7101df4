/*
 * Models a field of a user-defined type and turns it into a declaration or a reference in one of
 * several target languages. DoSecondStep must run before Generate: it turns the deferred
 * UnparsedData into Default, marks Rust pseudo-enum items and wraps or corrects the default value.
 * Generate then branches per language on Modifs, IsEnumItem and Default, and GenerateRef writes
 * accesses to the field. Both set shared flags on GenParams (IsEnumItem, RustLifetime) only around
 * the nested calls that read them and clear them afterwards.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace VelraVex
{
	public class UserField : UserMember,
		UMemberField
	{
		/// <summary>
		/// Initial value expression; DoSecondStep may replace it with a parsed, constant or
		/// type-converted expression.
		/// </summary>
		public Expression Default;
		/// <summary>
		/// Set only by DoSecondStep for Rust pseudo-enum items; fields of real enum types are
		/// detected through the owner instead.
		/// </summary>
		bool m_IsEnumItem;

		public UserField (StructNode own)
			: base (own)
		{
		}

		public bool IsLockObj {get; set;}

		public IExpression DefaultVal {
		    get {return Default;}
		}

		public bool IsEnumItem {
			get {
				return m_IsEnumItem ||
					(this.OwnerType != null && this.OwnerType.Typ == TypeKind.Enum);
			}
		}

		public override string ToString ()
		{
			var res = string.Format ("{0} {1}", this.ValTyp, this.Name);
			if (Default != null) {
				res = string.Format ("{0} = {1}", res, Default);
			}
            return res;
        }

        public bool CanSignedOverflow { get; set; }
        /// <summary>
        /// Deferred default text; DoSecondStep parses it into Default once and then clears it, so a
        /// second pass does not reparse it.
        /// </summary>
        public IUnparsedData UnparsedData;

        public bool IsReadOnly {
			get{ return (this.Modifs & MemberModifier.Readonly) != 0;}
		}

        public object Tag {
			get;
			set;
		}

        /// <summary>
        /// Adds the field's resolved type with an empty member list only when the key is absent, so
        /// repeated fields of one type do not throw on Add, then lets the default expression add
        /// its own types.
        /// </summary>
        public void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
        {
            if (ValTyp != null && ValTyp.Real != null && !res.ContainsKey(ValTyp.Real))
            {
                res.Add(ValTyp.Real, new List<IMember>());
            }

            if (Default != null)
            {
                Default.GetTypesAndMembers(res);
            }
        }

        /// <summary>
        /// Non-C# paths go on to convert or correct Default after it has been settled.
        /// </summary>
        public override void DoSecondStep ()
		{
			base.DoSecondStep();
            // For an attribute such as "val 5", the first three characters are dropped and the
            // rest trimmed, giving the constant "5" typed as the owner's first base type.
            if (this.OwnerType.SpecTyp == RustSpecType.PsevdoEnum &&
                this.Lang == TargetLang.Rust &&
                TargetLangAttrs != null && TargetLangAttrs[0].StartsWith ("val"))
            {
                UnparsedData = null;
                m_IsEnumItem = true;
                string szVal = TargetLangAttrs[0].Substring(3).Trim();
                Default = new ExpressionConstant(szVal, null);
                Default.ValTyp = new ValType(OwnerType.Basetypes[0]);
            }
			else if (UnparsedData != null) {
				Default = UnparsedData.ParseExpressionDefault (this, this.ValTyp);
				UnparsedData = null;
			}
			// C# output keeps the default exactly as parsed.
			if (Lang == TargetLang.CSharp) {
				return;
			}
			if (IsEnumItem) {
				// Wraps the value in a conversion only when its type matches neither the base type
				// nor the enum's numeric type.
				if (Default != null && Default.ValTyp != null && Default.ValTyp.Real != null &&
					OwnerType.Basetypes.Count > 0) {
					if (!ValType.IsEquals (Default.ValTyp, OwnerType.Basetypes [0]) &&
						!ValType.IsEquals (Default.ValTyp.EnumNumType, OwnerType.Basetypes [0])) {
						Default = new ExpressionTotype (OwnerType.Basetypes [0], Default);
					}
				}
				if (Lang == TargetLang.Python && Default != null) {
					return;
				}
			} else {
				// A property cannot be passed by ref, so the flag goes through a local that
				// _correctDefault may update and is then written back.
				bool CanSignedOverflow = this.CanSignedOverflow;
				Default = _correctDefault (Default, ref CanSignedOverflow);
				this.CanSignedOverflow = CanSignedOverflow;
				// A non-public static Python field becomes public as soon as the owner contains
				// any nested subtype.
				if (Lang == TargetLang.Python && IsStatic &&
					(Modifs & MemberModifier.Public) != MemberModifier.Public) {
					foreach (IMember memb in OwnerType.Members) {
						if (memb is UserSubtype) {
							Modifs |= MemberModifier.Public;
							break;
						}
					}
				}
			}
		}

        public override void Generate (StringBuilder res, GenParams pars)
		{
			// No field declaration is written for JavaScript.
			if (pars.Lang == TargetLang.JS) {
				return;
			}
            if (pars.Lang == TargetLang.Rust)
            {
                if (DocComments != null)
                    DocumentationComment.Generate(DocComments, res, pars, this);

                pars.OutNewline(res);
                // Fields of a class with subclasses are public too: the subclasses' modules write
                // inherited method bodies again, which reach them.
                if ((Modifs & MemberModifier.Private) != MemberModifier.Private || (OwnerType is UserType && (OwnerType as UserType).RustChildClasses.Count > 0))
                    res.Append("pub ");
                // Rust enum items become constants of the owner's base type, with "???" when that
                // base is not an SType.
                if (IsEnumItem)
                {
                    string szType = OwnerType.Basetypes[0].Real is SType ? (OwnerType.Basetypes[0].Real as SType).GetTargetName(Lang, false) : "???";
                    res.AppendFormat("const {0} : {1} = ", TargetName, szType);
                    if (Default != null)
                        Default.Generate(res, pars);
					res.Append ("; ");
					return;
                }
                res.AppendFormat("{0} : ", TargetName);
                StringBuilder sb = new StringBuilder();
                // Owners with a global instance get 'static references; all others use lifetime
                // 'a.
                if ((OwnerType as UserType).RustGlobalName != null)
                    pars.RustLifetime = "static";
                else
                    pars.RustLifetime = "a";
                (OwnerType as UserType).GenerateTypeWithRustLifetime(ValTyp, sb, pars);
                string szTyp = sb.ToString();
                // A non-RefCell reference is split into two fields: for a field x, "x : Option<T>"
                // followed by "x_null" holding the RefCell form of the same type.
                if (ValTyp.IsRustRef && !ValTyp.IsRustRefCell)
                {
                    res.AppendFormat("Option<{0}>, ", szTyp);
                    pars.OutNewline(res);
                    res.AppendFormat("{0}_null : ", TargetName);
                    new ValType(ValTyp) { RustTyp = RustRefType.RefCell }.Generate(res, pars);
                }
                else
                {
                    res.Append(szTyp);
                }
                res.Append(", ");
				// Clears the lifetime so later type output does not inherit it.
				pars.RustLifetime = null;
				return;
            }
			// PHP treats protected internal as public; only plain protected stays protected.
			if (pars.Lang == TargetLang.PHP) {
				if (DocComments != null) {
					DocumentationComment.Generate (DocComments, res, pars, this);
				}
				pars.OutNewline (res);
                if (IsStatic)
                    res.Append ("static ");
				if ((Modifs & MemberModifier.Private) == MemberModifier.Private) {
					res.Append ("private ");
				} else if ((Modifs & MemberModifier.Protected) == MemberModifier.Protected &&
					(Modifs & MemberModifier.Internal) != MemberModifier.Internal) {
					res.Append ("protected ");
				} else {
					res.Append ("public ");
				}
				res.AppendFormat ("${0}", TargetName);
                // Only constant defaults are written inline; other initial values are not emitted
                // here.
                if (Default is ExpressionConstant)
                {
                    res.Append(" = ");
                    Default.Generate(res, pars);
                }
                res.Append (";");
				return;
			}
			if (pars.Lang == TargetLang.CSharp) {
				if (DocComments != null) {
					DocumentationComment.Generate (DocComments, res, pars, this);
				}
				pars.OutNewline (res);
				// C# enum items are written by Name and end with a comma, not a semicolon.
				if (!IsEnumItem) {
					_outModifs (res, pars);
					ValTyp.Generate (res, pars);
					res.AppendFormat (" {0}", TargetName);
				} else {
					res.Append (Name);
				}
				if (Default != null) {
					res.Append (" = ");
					Default.Generate (res, pars);
				}
				res.Append (IsEnumItem ? "," : ";");
				return;
			}
			if (pars.Lang == TargetLang.Python) {
				// Python output here covers only static fields and enum items, as class
				// attributes; instance fields produce nothing.
				if (IsStatic || IsEnumItem) {
					pars.OutNewline (res);
					// Keeps pars.IsEnumItem set while the value is generated and resets it right
					// after.
					pars.IsEnumItem = true;
					if (IsEnumItem) {
						res.AppendFormat ("{0} = ", TargetName);
						if (Default == null) {
							res.Append ("???");
						} else
							Default.Generate (res, pars);
					} else {
						pars.OutNewline (res);
						res.AppendFormat ("{0} = ", TargetName);
						// Lock objects and "new" expressions start as None, so no object is
						// constructed at class level; a field without a value gets its type's default.
						if (!IsLockObj && Default != null && !(Default is ExpressionNew))
							Default.Generate (res, pars);
						else if (!IsLockObj && Default == null)
							ValTyp.GenerateDefaultValue (res, pars);
						else
							res.Append ("None");
					}
                    pars.IsEnumItem = false;
					// Documentation comes after the assignment in Python output.
					if (this.DocComments != null) {
						DocumentationComment.Generate (this.DocComments, res, pars, this);
						return;
					}
				}
				return;
			}
			if (pars.Lang == TargetLang.Java) {
				if (DocComments != null) {
					DocumentationComment.Generate (DocComments, res, pars, this);
				}
				pars.OutNewline (res);
				// The item is declared as a public static final of its enum type; its value
				// appears only in a trailing line comment.
				if (IsEnumItem){
					res.Append ("public static final ");
                    this.ValTyp.Real.GenerateRef(res, pars);
                    res.AppendFormat (" {0}; // ", TargetName);
					if (Default != null) {
						Default.Generate (res, pars);
					} else {
						res.Append ("NULL!!!");
					}
					return;
				}
                // An unresolved type still produces a declaration, preceded by an inline error
                // comment.
                if (ValTyp.IsUnlinked)
                        res.AppendFormat (" /* error value type '{0}' of field {1} */ \r\n   ", ValTyp.BaseName, this.Name);
                _outModifs (res, pars);
				// Const fields get "static final", adding "static" only if _outModifs did not
				// already write it.
				if ((Modifs & MemberModifier.Const) != 0) {
					if ((Modifs & MemberModifier.Static) != MemberModifier.Static)
						res.Append ("static ");
					res.Append ("final ");
				}
				ValTyp.Generate (res, pars);
				res.AppendFormat (" {0}", TargetName);
				if (Default != null) {
					// Constants and conversions of constants are always written inline; any other
					// expression is skipped only for a static field whose owner has a static
					// constructor.
					bool hasVal = false;
					if (Default is ExpressionConstant)
						hasVal = true;
					else if (Default is ExpressionTotype && (Default as ExpressionTotype).Arg is ExpressionConstant)
						hasVal = true;
					else if (!IsStatic || !(OwnerType as UserType).HasStaticConstructor)
						hasVal = true;
					if (hasVal){
						res.Append (" = ");
						Default.Generate (res, pars);
					}
				} else if (ValTyp != null && ValTyp.IsEnum && ValTyp.Real.Members.Count > 0 && !IsStatic) {
					res.Append (" = ");
					var uf = ValTyp.Real.Members [0] as UserField;
					ValTyp.Real.GenerateRef (res, pars);
					res.Append ('.');
					uf.GenerateRef (res, pars, null);
				}
				res.Append(";");
                return;
			}
            // Languages with no branch above get a visible marker in the output.
            res.AppendFormat ("[field] not supported in {0}! ", pars.Lang);
        }

        public void GenerateRef (StringBuilder res, GenParams pars, IExpression lval)
		{
			if (pars.Lang == TargetLang.Rust &&
				OwnerType is UserType) {
				UserType ut = OwnerType as UserType;
                // For an owner with a global instance, any lval text already written is rolled
                // back and replaced by a reference through that global.
                if (ut.RustGlobalName != null)
                {
                    if (lval != null)
                        lval.Rollback(res);
                    res.AppendFormat("{0}.{1}", ut.RustGlobalRef, TargetName);
					StringBuilder sb = new StringBuilder ();
					GenerateOwner (sb, pars);
					return;
                }
                if (ut.SpecTyp == RustSpecType.PsevdoEnum)
                {
                    // The member named "value" maps to the pseudo-enum itself, so a trailing dot
                    // is removed and nothing is appended.
                    if (TargetName == "value")
                    {
                        if (res[res.Length - 1] == '.')
							res.Length -= 1;
                        return;
                    }
                    // Outside its own type the item is qualified with the lowercased owner name,
                    // and the owner is recorded as used.
                    if (OwnerType != pars.CurType)
                    {
                        if (!pars.UsedTypes.Contains(OwnerType))
                            pars.UsedTypes.Add(OwnerType);
                        res.AppendFormat("{0}::", (OwnerType as ITargetNameable).TargetName.ToLower() );
                    }
                    res.Append(TargetName);
                    return;
                }
                // When the sibling lval is a RefCell, access goes through a borrow, mutable if the
                // sibling expression is modified; a reference sibling is rolled back and passed to
                // utils::borrow.
                if (ut != null && lval != null && lval.SiblingLVal != null &&
                    (lval.SiblingLVal as IHasValueType).ValTyp.IsRustRefCell)
                {
                    if ((lval.SiblingLVal as IHasValueType).ValTyp.IsRustRef)
                    {
                        lval.Rollback(res);
                        res.AppendFormat("utils::borrow{0}(&",
                                (lval.SiblingLVal as Expression).Modified ? "_mut" : "");
                        lval.SiblingLVal.Generate(res, pars);
                    }
                    else
                    {
                        res.AppendFormat("borrow{0}(",
                                (lval.SiblingLVal as Expression).Modified ? "_mut" : "");
                    }
                    res.AppendFormat(").{0}", TargetName);
                    return;
				}
            }
			if (pars.Lang == TargetLang.CSharp ||
				pars.Lang == TargetLang.Python ||
				pars.Lang == TargetLang.JS ||
				pars.Lang == TargetLang.PHP ||
                pars.Lang == TargetLang.Rust)
            {
                // Marks Rust enum items only while the owner prefix is generated.
                if (pars.Lang == TargetLang.Rust && IsEnumItem)
                    pars.IsEnumItem = true;
                GenerateOwner (res, pars);
				if (pars.Lang == TargetLang.Rust && IsEnumItem)
					pars.IsEnumItem = false;
				// PHP static access needs "$" before the name.
				if (pars.Lang == TargetLang.PHP && IsStatic)
					res.Append ('$');
				res.Append (TargetName);
				return;
			}
			// Remaining languages qualify a static field by its owner type only when it is
			// referenced from another type.
			if (IsStatic && OwnerType != null && pars.CurType != OwnerType) {
				OwnerType.GenerateRef (res, pars);
				res.Append ('.');
			}
			res.Append (TargetName);
		}
	}
}
