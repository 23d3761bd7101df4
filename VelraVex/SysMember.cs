using System;
using System.Text;

namespace VelraVex
{
	/// <summary>
	/// Base of the members of a system type: methods, properties, fields, indexers and subtypes.
	/// </summary>
	class SysMember : IMember
	{
		public SysMember(SysType own)
		{
			OwnerType = own;
		}

		public SysType OwnerType { get; set; }
		public IType Owner { get { return OwnerType; } }
		public ValType ValTyp { get; set; }
		public bool IsStatic { get; set; }
		public bool IsSystem { get { return true; } }
		public bool IsPrivate { get { return false; } }

		/// <summary>
		/// A member without a value type (a constructor or a subtype) has nothing to link here.
		/// </summary>
		public virtual void Link()
		{
			if (ValTyp != null)
			{
				ValTyp.Link();
				if (ValTyp.IsUnlinked)
					throw new Exception(String.Format("Can't link '{0}'", ValTyp.BaseName));
			}
		}

		/// <summary>
		/// Writes the owner type and separator before the member name when the caller has not
		/// already written a qualifier; an inherited instance member gets the self reference.
		/// </summary>
		public void GenerateOwner(StringBuilder res, GenParams pars)
		{
			bool inherited = TypeHelper.Contains(pars.CurType, OwnerType, 0);
			if (pars.Lang == TargetLang.CSharp || pars.Lang == TargetLang.Java)
			{
				if (res.Length > 0 && res[res.Length-1] == '.')
					return;
				if (!IsStatic || inherited)
					return;
				OwnerType.GenerateRef(res, pars);
				res.Append(".");
			}
			else if (pars.Lang == TargetLang.Rust)
			{
				// After a dot, a static member needs the path separator, so "a." becomes "a::".
				if (res.Length > 0 && res[res.Length-1] == '.')
				{
					if (IsStatic)
					{
						res.Length -= 1;
						res.Append("::");
					}
					return;
				}
				if (IsStatic)
				{
					OwnerType.GenerateRef(res, pars);
					res.Append("::");
				}
				else if (inherited)
					res.Append("self.");
			}
			else if (pars.Lang == TargetLang.Python || pars.Lang == TargetLang.JS)
			{
				if (res.Length > 0 && res[res.Length-1] == '.')
					return;
				if (IsStatic)
				{
					OwnerType.GenerateRef(res, pars);
					res.Append(".");
				}
				else if (inherited)
					res.Append(pars.Lang == TargetLang.JS ? "this." : "self.");
			}
			else if (pars.Lang == TargetLang.PHP)
			{
				if (!IsStatic)
				{
					// A trailing "->" or "::" (as in "parent::") already qualifies an instance member.
					if (res.Length > 1 && ((res[res.Length-1] == '>' && res[res.Length-2] == '-') || (res[res.Length-1] == ':' && res[res.Length-2] == ':')))
						return;
					if (inherited)
						res.Append("$this->");
				}
				else
				{
					if (res.Length > 1 && res[res.Length-1] == ':' && res[res.Length-2] == ':')
						return;
					// A static member reached through "->" has the arrow rewritten in place to "::".
					if (res.Length > 1 && res[res.Length-1] == '>' && res[res.Length-2] == '-')
					{
						res[res.Length-2] = ':';
						res[res.Length-1] = ':';
						return;
					}
					OwnerType.GenerateRef(res, pars);
					res.Append("::");
				}
			}
			else
				res.AppendFormat("[error generate owner {0} in {1}]", this.ToString(), pars.Lang);
		}
	}
}
