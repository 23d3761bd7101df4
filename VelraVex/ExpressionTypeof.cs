/*
 * Represents a typeof operand, which names a type rather than a value and keeps that type in
 * SrcType. It reports the type to the import and type/member collectors so the generated code can
 * reference it. It renders per target language: Java gets T.class, C# gets typeof(T), JS gets the
 * bare name, and other targets get a marker.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace VelraVex
{
	public class ExpressionTypeof: Expression
	{
		public ValType SrcType;
		#region наследуется от Expression
		public override bool IsSimple(GenParams pars) {
			return true;
		}
		public override Expression Clone() {
			ExpressionTypeof result = new ExpressionTypeof();
			result.ValTyp = ValTyp;
			result.SrcType = SrcType;
			return result;
		}
		public override void GetScriptImportTypes(List<UType> res, IStructNode it) {
			base.GetScriptImportTypes (res, it);
			// Only UType types become script imports, and a type already in the list is not added
			// again.
			if (this.SrcType.Real is UType && !res.Contains (this.SrcType.Real as UType)) {
				res.Add (this.SrcType.Real as UType);
			}
		}
		public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res) {	
			base.GetTypesAndMembers (res);
			// The type is registered with an empty member list, so it is needed without any of its
			// members.
			if (this.SrcType.Real != null && !res.ContainsKey (this.SrcType.Real)) {
				res.Add (this.SrcType.Real, new List<IMember>());
			}
		}
		public override string ToString() {
			return string.Format ("typeof({0})", this.SrcType.ToString ());
		}
		/// <summary>
		/// Java emits "T.class" and JS emits the bare type name; any other target gets an inline
		/// marker in place of code.
		/// </summary>
		public override void Generate(StringBuilder res, GenParams pars) {
			if (pars.Lang == TargetLang.Java) {
				this.SrcType.Generate(res, pars);
				res.Append (".class");
				return;
			}
			// C# keeps the source form typeof(T).
			if (pars.Lang == TargetLang.CSharp) {
				res.Append ("typeof(");
				this.SrcType.Generate(res, pars);
				res.Append (")");
				return;
			}
			if (pars.Lang == TargetLang.JS) {
				this.SrcType.Generate (res, pars);
				return;
			}
			res.AppendFormat ("[typeof] not supported in {0}", pars.Lang);
		}
		#endregion

	}
}
