/*
 * Wraps a nested user type as a member of its enclosing type, forwarding the processing steps to
 * it and generating it in place. In the second step, for targets other than Python and PHP, the
 * first static constructor found in the nested type is taken out, and its body, when present, is
 * appended to the enclosing type's static constructor. Generation sets pars.CurType to the nested
 * type while writing it and then restores it to the owner.
 */
using System.Text;
using System.Collections.Generic;

namespace VelraVex
{
	public class UserSubtype : UserMember,
		IMemberSubtype
	{
		public UserType Typ;

		public UserSubtype (StructNode own)
			: base (own)
		{
		}

        public IType SubType {
            get { 
                return Typ;
            }
        }

        public override string ToString ()
		{
			return string.Format ("SubClassMember: {0}", Typ == null ? "Null" : Typ.ToString ());
		}

        public override void DoBeforeSecondStep ()
		{
			// The nested type runs both preparation steps in this order before any second step.
			Typ.DoBeforeBeforeSecondStep ();
			Typ.DoBeforeSecondStep ();
		}

		public override void DoSecondStep ()
		{
			Typ.DoSecondStep ();
			if (Lang == TargetLang.Python) {
				return;
			}
			var ust = OwnerType as UserType;
			if (ust == null) {
				return;
			}
			if (Lang != TargetLang.PHP) {
				// Stops after the first static constructor found, which also keeps Remove from
				// disturbing the loop.
				foreach (IMember memb in Typ.Members) {
					if (memb is UserMethod && memb.IsStatic &&
						(memb as UserMethod).IsConstructor
					) {
						if ((memb as UserMethod).Body != null) {
							ust.AddToStaticConstructor ((memb as UserMethod).Body);
						}
						Typ.Members.Remove (memb);
						break;
					}
				}
			}
		}

        public override void ParseThrows ()
		{
			Typ.ParseThrows ();
		}

		public override string TargetName {
			get {
				return Typ == null ? "?" : Typ.TargetName;
			}
			set {
				if (Typ != null)
					Typ.TargetName = value;
			}
		}

        public override void Generate (StringBuilder res, GenParams pars)
		{
			// Member references inside the nested type resolve against it; CurType is reset to the
			// owner at the end.
			pars.CurType = this.Typ;
			if (pars.Lang == TargetLang.Java ||
				pars.Lang == TargetLang.CSharp) {
				if (Typ != null) {
					Typ.Generate (res, pars);
				} else {
					res.Append ("ERROR: bad inner subclass ");
				}
			} else if (pars.Lang == TargetLang.Python) {
				pars.OutNewline (res);
				if (Typ != null) {
					Typ.Generate (res, pars);
				} else {
					res.Append ("ERROR: bad inner subclass ");
				}
			} else {
                res.AppendFormat ("[subclass] not supported in {0}! ", pars.Lang);
            }
			pars.CurType = OwnerType;
		}
	}
}
