/*
 * Parses a member's mapping text into an ordered list of items (literal text, receiver, arguments,
 * owner type, constructor, generic default and `Utils` prefix) and replays them to generate a call
 * or field access in the target language. The constructor accepts three forms: "ignored"/"ignore",
 * an "=Name" shorthand that builds the items itself, and a general template with `{…}`
 * placeholders plus an optional Rust return-reference suffix. `GenerateCall` registers libraries,
 * trims the receiver or separator already written for the call, then lets each item append its
 * text. `ToString` and `GetHtml` render the items back as a template or as HTML. The `HtmlComment`
 * setter routes WARNING:/ERROR: texts to `CheckCall`.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
	/// <summary>
	/// TARGET TEMPLATE
	/// </summary>
	class SysTemplateTarget : ITargetMethod, ITargetField, ITargetNameable
	{
		/// <summary>
		/// The member being mapped; its `IsStatic` decides how `GenerateCall` treats the receiver
		/// text.
		/// </summary>
		public SysMember Owner;
		public TargetLang Lang;

		public string EqualName;
		/// <summary>
		/// Set by the "=" form, or taken from the text after a leading receiver placeholder.
		/// </summary>
		public string MethodName;
		/// <summary>
		/// `Lib` may be inherited from the owner type's target; both libraries are registered on
		/// every generated call.
		/// </summary>
		public string Lib = null, Lib2 = null;
		/// <summary>
		/// Set only when the template ends with "return&amp;" or "return*".
		/// </summary>
		public RustRefType RefTyp { get; set;}

		string m_HtmlComment = null;

		/// <summary>
		/// Ordered pieces of the output, built once by the constructor and replayed by
		/// `GenerateCall`.
		/// </summary>
		public List<Item> Items = new List<Item>();

		public virtual string TargetName
		{
			get
			{
				return MethodName;
			}
			set
			{
				MethodName = value;
			}
		}

		public SysTemplateTarget(SysMember own, TargetLang lng, string txt)
		{
			Owner = own;
			Lang = lng;

			// An ignored mapping builds no items.
			if (txt == "ignored" || txt == "ignore")
			{
				Ignored = true;
				return;
			}

			if (String.IsNullOrEmpty(txt))
				return;

			// The owner type's target name falls back to its C# name.
			string ownTypName = own.OwnerType.GetTargetName(lng, true);
			if (ownTypName == null)
				ownTypName = own.OwnerType.Name;

			bool  isOwnerService    = false;
			SysTypeTarget tgOwner = own.OwnerType.GetTarget(lng);
			if (tgOwner != null)
			{
				// `Lib` is still null here, so any library of the owner type's target is taken
				// over.
				if (tgOwner.Lib != null && Lib == null)
					Lib = tgOwner.Lib;
				isOwnerService = tgOwner.IsServiceClass;
			}

			// An ignorable owner type lets the "=" form proceed without a type name.
			bool ignoreOwnType = own.OwnerType.IsIgnorable(lng);

			// For example, "=Foo" on a static method with two parameters yields the items Type,
			// ".", "Foo", "(", {0}, ", ", {1}, ")", producing "T.Foo(a, b)", or "T::Foo(a, b)" in
			// PHP.
			if (txt.StartsWith("="))
			{
				EqualName = MethodName = txt.Substring(1).Trim();
				if (own is SysMethod)
				{
					SysMethod met = own as SysMethod;
					if (met.IsStatic)
					{
						if (ownTypName == null && !ignoreOwnType)
							throw new Exception("Type name not defined");
						Items.Add(new TypeItem(ownTypName, Lib, isOwnerService));
						Items.Add(new TextItem(Lang == TargetLang.PHP ? "::" : "."));
						Items.Add(new TextItem(MethodName) { IsMethodName = true });
						Items.Add(new TextItem("("));
					}
					else
					{
						// An empty name or ".ctor" on an instance method produces a constructor
						// call on the owner type instead of a method on the receiver.
						if (MethodName.Length > 0 && MethodName != ".ctor")
						{
							Items.Add(new LeftItem());
							Items.Add(new TextItem(Lang == TargetLang.PHP ? "->" : "."));
							Items.Add(new TextItem(MethodName) { IsMethodName = true });
							Items.Add(new TextItem("("));
						}
						else
						{
							if (ownTypName == null && !ignoreOwnType)
								throw new Exception("Type name not defined");
							Items.Add(new ConstrItem(ownTypName, Lib, isOwnerService));
							Items.Add(new TextItem("("));
						}
					}
					for (int ind = 0; ind < met.ParamsCount; ind++)
					{
						if (ind > 0)
							Items.Add(new TextItem(", "));
						Items.Add(new ArgItem() { ArgNum = ind });
					}
					Items.Add(new TextItem(")"));
				}
				else if (own is SysField)
				{
					// Fields get the same prefixes as methods, but no parentheses or arguments.
					if (own.IsStatic)
					{
						if (ownTypName == null && !ignoreOwnType)
							throw new Exception("Type name not defined");
						Items.Add(new TypeItem(ownTypName, Lib, isOwnerService));
						Items.Add(new TextItem(Lang == TargetLang.PHP ? "::" : "."));
						Items.Add(new TextItem(MethodName) { IsMethodName = true });
					}
					else
					{
						Items.Add(new LeftItem());
						Items.Add(new TextItem(Lang == TargetLang.PHP ? "->" : "."));
						Items.Add(new TextItem(MethodName) { IsMethodName = true });
					}
				}
				else
					throw new Exception("Unsupported member");
			}
			else
			{
				txt = txt.Trim();
				// Both suffixes are seven characters long and are removed before the template is
				// parsed.
				if (txt.EndsWith("return&")) {
					RefTyp = RustRefType.Ref; txt = txt.Substring(0, txt.Length - 7).Trim();
				}
				else if (txt.EndsWith("return*")) {
					RefTyp = RustRefType.Val; txt = txt.Substring(0, txt.Length - 7).Trim();
				}

				for (int ind = 0; ind < txt.Length; ind++)
				{
					char ch = txt[ind];
					// A backslash that starts a run before '{' is skipped so the run begins at the
					// escaped brace; escapes inside a run are kept and undone by `TextItem`.
					if (ch == '\\' && ind + 1 < txt.Length && txt[ind + 1] == '{')
						continue;
					// A literal run extends up to the next unescaped '{' or the end of the text.
					if (ch != '{' || (ind > 0 && txt[ind - 1] == '\\'))
					{
						int i = 0;
						for (i = ind; i < txt.Length; i++)
							if (txt[i] == '{' && (i == 0 || txt[i - 1] != '\\'))
								break;
						Items.Add(new TextItem(txt.Substring(ind, i - ind)));
						if ((ind = i) >= txt.Length)
							break;
					}

					// The character after '{' selects the placeholder kind.
					ind++;
					ch = txt[ind];
					if (ch == '*')
					{
						if (ownTypName == null)
							throw new Exception("Type name not defined");
						Items.Add(new TypeItem(ownTypName, Lib, isOwnerService));
						ind++;
					}
					else if (ch == '!')
					{
						var top = new LeftItem();
						Items.Add(top);
						ind++;
						// An optional "*", "&" or "&mut" after "!" sets the receiver's Rust
						// reference kind; "&mut" is accepted only when a character, the closing
						// brace, follows it.
						if (ind < txt.Length && txt[ind] == '*') {
							top.RustTyp = RustRefType.Val;
							ind++;
						}
						if (ind < txt.Length && txt[ind] == '&') {
							top.RustTyp = RustRefType.Ref;
							ind++;
							if (ind + 3 < txt.Length && txt[ind] == 'm' && txt[ind+1] == 'u' && txt[ind+2] == 't') {
								top.RustTyp = RustRefType.RefMut;
								ind += 3;
							}
						}
					}
					else if (Char.IsDigit(ch))
					{
						var ai = new ArgItem();
						ai.ArgNum = ch - '0';
						Items.Add(ai);
						ind++;
						if (ind < txt.Length && txt[ind] == '*') {
							ai.RustTyp = RustRefType.Val;
							ind++;
						}
						if (ind < txt.Length && txt[ind] == '&') {
							ai.RustTyp = RustRefType.Ref;
							ind++;
							if (ind + 3 < txt.Length && txt[ind] == 'm' && txt[ind+1] == 'u' && txt[ind+2] == 't') {
								ai.RustTyp = RustRefType.RefMut;
								ind += 3;
							}
						}

						// For example, "{1=0}" refers to argument 1 and emits "0" when the call
						// has fewer than two arguments.
						if (txt[ind] == '=')
						{
							ind++;
							int i = ind;
							for (i = ind; i < txt.Length; i++)
								if (txt[i] == '}')
									break;
							ai.Default = txt.Substring(ind, i - ind);
							ind = i;
						}
					}
					else if (ch == 'd' && ind + 4 < txt.Length && txt[ind + 1] == 'e' && txt[ind + 2] == 'f' && txt[ind + 3] == '(')
					{
						ind += 4;
						int i = ind;
						for (i = ind; i < txt.Length; i++)
							if (txt[i] == ')')
								break;

						var it = new DefaultValItem();
						it.Typ = new ValType() { BaseName = txt.Substring(ind, i - ind) };
						foreach (var genp in own.OwnerType.GenParams)
							if (genp.Name == it.Typ.BaseName)
							{
								it.Typ.RealGenParam = genp;
								break;
							}
						Items.Add(it);

						ind = i + 1;
					}
					else
						throw new Exception("Bad arg value");

					if (txt[ind] != '}')
						throw new Exception("No close bracket");

					// An argument placeholder directly followed by ',' or ')' is marked as a
					// function parameter, which stops `ArgItem.Generate` from setting
					// `NoRustClone`.
					if (ind + 1 < txt.Length)
					{
						if (txt[ind+1] == ',' || txt[ind+1] == ')')
						{
							if (Items.Count > 0 && Items[Items.Count-1] is ArgItem)
							{
								(Items[Items.Count-1] as ArgItem).IsFuncParam = true;
							}
						}
					}
				}

				// Text containing "Utils." (or "Utils::" in PHP) is split around it. For example,
				// "x + Utils.Max(" becomes "x + ", a `UtilsItem` and "Max(", so the prefix is
				// rendered per language.
				for (int ind = Items.Count-1; ind >= 0; ind--)
				{
					if (Items[ind] is TextItem)
					{
						TextItem item = Items[ind] as TextItem;
						int iut = item.Text.IndexOf("Utils.");
						int ul = 6;
						if (iut < 0 && Lang == TargetLang.PHP && (iut = item.Text.IndexOf("Utils::")) >= 0)
							ul = 7;
						if (iut >= 0)
						{
							if (iut + ul < item.Text.Length)
							{
								var rit = new TextItem(item.Text.Substring(iut+ul));
								Items.Insert(ind+1, rit);
								item.Text = item.Text.Substring(0, iut+ul);
							}
							if (iut > 0)
							{
								var lit = new TextItem(item.Text.Substring(0, iut));
								Items.Insert(ind, lit);
								ind++;
							}
							Items[ind] = new UtilsItem();
							ind++;
						}
					}
				}

				// For example, "{!}.Add({0})" sets `MethodName` to "Add".
				if (Items.Count > 0 && Items[0] is LeftItem && Items.Count > 1 && Items[1] is TextItem)
				{
					string st = (Items[1] as TextItem).Text;
					if (st.StartsWith("."))
						st = st.Substring(1);
					int ind = st.IndexOf('(');
					if (ind > 0)
						MethodName = st.Substring(0, ind).Trim();
				}
			}
		}

		/// <summary>
		/// Rebuilds the template text, with each item in its placeholder form.
		/// </summary>
		public override string ToString()
		{
			StringBuilder res = new StringBuilder();
			foreach (Item it in Items)
				res.Append(it);
			return res.ToString();
		}

		/// <summary>
		/// Only literal text items are changed; placeholders are untouched.
		/// </summary>
		public void Replace(string otxt, string ntxt)
		{
			foreach (Item it in Items)
				if (it is TextItem && (it as TextItem).Text.Contains(otxt))
					(it as TextItem).Text = (it as TextItem).Text.Replace(otxt, ntxt);
		}

		public void GetHtml(StringBuilder res)
		{
			int len0 = res.Length;
			foreach (Item it in Items)
			{
				// Once more than 30 characters have been written since the last break, a space is
				// added after ',', '.' or ')', so long templates can wrap in HTML.
				if (res.Length - len0 > 30) {
					if (res[res.Length-1] == ',' || res[res.Length-1] == '.' || res[res.Length-1] == ')') {
						res.Append(" "); 
						len0 = res.Length;
					}
				}
				it.GetHtml(res);
			}
		}

		public class Item
		{
			public RustRefType RustTyp = RustRefType.Default;
			public virtual void Generate(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens) {}
			public virtual void GetHtml(StringBuilder res) { }
		}

		public class TextItem : Item
		{
			public string Text;
			public bool IsMethodName = false;
			public TextItem(string txt) { Text = txt.Replace("\\{", "{"); }

			public override string ToString() { return Text; }

			public override void Generate(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
			{
				string tt = Text;
				// In Rust, while `RustGetMut` is set, ".get(" is emitted as ".get_mut(".
				if (pars.Lang == TargetLang.Rust && tt.Contains(".get(") && pars.RustGetMut)
					tt = tt.Replace(".get(", ".get_mut(");
				res.Append(tt);
			}

			public override void GetHtml(StringBuilder res)
			{
				// Method names are shown bold; other text is HTML-escaped.
				if (IsMethodName)
					res.AppendFormat("<b>{0}</b>", Text);
				else
				{
					foreach (char ch in Text)
						if (ch == '<') 
							res.Append("&lt;");
						else if (ch == '&')
							res.Append("&amp;");
						else if (ch == '>')
							res.Append("&gt;");
						else
							res.Append(ch);
				}
			}
		}

		public class ArgItem : Item
		{
			public int ArgNum;
			public string Default = null;
			public bool   IsFuncParam = false;

			public override string ToString()
			{
				StringBuilder res = new StringBuilder();
				res.Append('{');
				res.Append(ArgNum);
				if (RustTyp == RustRefType.Ref)
					res.Append("&");
				else if (RustTyp == RustRefType.Val)
					res.Append("*");
				if (Default != null)
					res.AppendFormat("={0}", Default);
				res.Append('}');
				return res.ToString();
			}
			public override void GetHtml(StringBuilder res)
			{
				res.Append('{');
				res.Append(ArgNum);
				if (RustTyp == RustRefType.Ref)
					res.Append("&");
				else if (RustTyp == RustRefType.Val)
					res.Append("*");
				if (Default != null)
					res.AppendFormat("={0}", Default);
				res.Append('}');
			}
			public override void Generate(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
			{
				// `RustGetMut` is cleared while the argument generates and restored afterwards, so
				// it applies only to the surrounding text.
				bool getMut = pars.RustGetMut;
				pars.RustGetMut = false;
				if (args != null && ArgNum < args.Count)
				{
					// Plain arguments with no reference suffix that are not function parameters
					// are generated with `NoRustClone` set, which is cleared again after the
					// argument.
					if (!IsFuncParam && RustTyp == RustRefType.Default)
						pars.NoRustClone = true;
					if (pars.Lang == TargetLang.Rust)
					{
						StringBuilder sb = new StringBuilder();
						var 	  texpr =             args[ArgNum];
						// A copy of the argument's type carries the requested reference kind into
						// the conversion.
						ValType ttype = new ValType(((IHasValueType) args[ArgNum]).ValTyp);
						// A value boxed for a collection keeps its kind.
						if (RustTyp != RustRefType.Default || ttype.RustTyp != RustRefType.Box) ttype.RustTyp = RustTyp;
						
						ExpressionTotype.GenerateWithConversion(texpr, ttype, sb, pars);
						// A primitive passed by reference gets "&" when the conversion did not
						// already produce one.
						if (RustTyp == RustRefType.Ref || RustTyp == RustRefType.RefMut) {
							if (((IHasValueType) args[ArgNum]).ValTyp.IsPrimitive && sb[0] != '&')
								sb.Insert(0, "&");
						}
						res.Append(sb.ToString());
					}
					else
					{
						ExpressionTotype.GenerateWithConversion(args[ArgNum], new ValType(((IHasValueType) args[ArgNum]).ValTyp) { RustTyp = RustTyp }, res, pars);
					}
					pars.NoRustClone = false;
				}
				else if(Default != null)
					res.Append(Default);
				else
					res.Append("????");
				
				pars.RustGetMut = getMut;
			}

		}
		public class DefaultValItem : Item
		{
			public ValType Typ;

			public override string ToString()
			{
				return String.Format("default({0})", Typ.ToString());
			}
			public override void GetHtml(StringBuilder res)
			{
				res.AppendFormat("default({0})", Typ.ToString());
			}
			public override void Generate(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
			{
				// The generic parameter name is looked up among the receiver type's generic
				// arguments; with no match "null" is emitted.
				if (lval != null && lval.ValTyp != null)
					foreach (var ga in lval.ValTyp.GenArgs)
						if (ga.Name == Typ.BaseName && ga.ValTyp != null)
						{
							ga.ValTyp.GenerateDefaultValue(res, pars);
							return;
						}
				res.Append("null");
			}
		}
		public class UtilsItem : Item
		{
			public override string ToString() { return "Utils."; }
			public override void GetHtml(StringBuilder res) { res.AppendFormat("<u>Utils</u>."); }
			public override void Generate(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
			{
				// Java qualifies `Utils` with the standard namespace, and PHP uses static-call
				// syntax.
				if (pars.Lang == TargetLang.Java) {
					res.AppendFormat("{0}.Utils.", pars.StdNsTargetName);
				}
				else if (pars.Lang == TargetLang.PHP) {
					res.AppendFormat("Utils::");
				}
				else {
					res.AppendFormat("Utils.");
				}
			}
		}
		public class LeftItem : Item
		{
			public override string ToString()
			{
				if (RustTyp == RustRefType.Ref)
					return "{!&}";
				else if (RustTyp == RustRefType.Val)
					return "{!*}";
				return "{!}";
			}
			public override void Generate(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
			{
				// A missing receiver leaves a visible marker in the output.
				if (lval == null) {
					res.Append("NULL LVAL !!!");
				}
				else
					lval.Generate(res, pars);
			}
			public override void GetHtml(StringBuilder res) { res.Append("{!}"); }
		}
		public class TypeItem : Item
		{
			public string Typ;
			public string Lib;
			public bool   IsService;
			public TypeItem(string typ, string lib, bool issrv) { Typ = typ; Lib = lib; IsService = issrv; }
			public override string ToString() { return Typ; }
			public override void GetHtml(StringBuilder res)
			{
				if (IsService)
					res.AppendFormat("<u title=\"Our service class\">{0}</u>", Typ);
				else
					res.AppendFormat(Typ);
			}
			public override void Generate(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
			{
				// Service classes are qualified with the standard namespace in Java; other
				// languages register it as a library instead.
				if (IsService)
				{
					if (pars.Lang == TargetLang.Java) {
						res.AppendFormat("{0}.{1}", pars.StdNsTargetName, Typ);
					}
					else {
						pars.AddLib(pars.StdNsTargetName);
						res.Append(Typ);
					}
				}
				else
				{
					res.Append(Typ);
					// In Python a dotted type name such as "a.b.C" registers "a.b" as a library.
					if (Typ.IndexOf('.') > 0 && pars.Lang == TargetLang.Python)
					{
						int ind = Typ.LastIndexOf('.');
						pars.AddLib(Typ.Substring(0, ind));
					}
					else if (Lib != null) {
						pars.AddLib(Lib);
					}
				}
			}
		}
		public class ConstrItem : TypeItem
		{
			public ConstrItem(string typ, string lib, bool isSrv) : base(typ, lib, isSrv ) {}
			public override string ToString() { return String.Format("new {0}", Typ); }
			public override void GetHtml(StringBuilder res) { res.Append(".ctor"); }
			public override void Generate(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
			{
				// Python constructs objects without a `new` keyword.
				if (pars.Lang != TargetLang.Python)
					res.Append("new ");
				base.Generate(res, pars, lval, args, gens);
			}
		}

		public bool Ignored { get; set; }
		public bool UseResources { get { return false; } }
		
		public string HtmlComment
		{
			get { return m_HtmlComment; }
			// A value such as "WARNING: text" stores "text" as `WarningText` and leaves the HTML
			// comment unchanged; null is ignored.
			set 
			{
				if (value == null)
					return;
				if (value.StartsWith("WARNING:", StringComparison.OrdinalIgnoreCase))
				{
					WarningText = value.Substring(8).Trim();
				}
				else if (value.StartsWith("ERROR:", StringComparison.OrdinalIgnoreCase))
				{
					ErrorText = value.Substring(6).Trim();
				}
				else
					m_HtmlComment = value;
			}
		}
		public string WarningText = null, ErrorText = null;
		public bool CallOwner = false;

		public virtual void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
		{
			if (WarningText != null)
				it.AddWarning(WarningText);
			if (ErrorText != null)
				it.AddError(ErrorText);
		}

		public void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			if (Lib != null)
				pars.AddLib(Lib);
			if (Lib2 != null)
				pars.AddLib(Lib2);
			int itemsFrom = 0;
			// A static call drops the receiver text. If the template starts with the receiver, the
			// receiver already written stays in place, the trailing "." (or "->" in PHP) is
			// removed because the template supplies it, and the leading receiver item is skipped.
			if (Owner.IsStatic)
				lval.Rollback(res);
			else if (Items.Count > 0 && Items[0] is LeftItem)
			{
				if (res.Length > 0 && res[res.Length-1] == '.' && pars.Lang != TargetLang.PHP)
					res.Length -= 1;
				else if (res.Length > 1 && res[res.Length-1] == '>' && res[res.Length-2] == '-' && pars.Lang == TargetLang.PHP)
					res.Length -= 2;
				itemsFrom = 1;
			}
			else if (Owner is SysMethod && ((SysMethod) Owner).Name == ".ctor")
			{
				// For a base constructor call, Java and JavaScript replace the last character with
				// the argument list. PHP appends "__construct(...)", Python "__init__(...)".
				if (lval != null && lval.ToString() == "base")
				{
					if (pars.Lang == TargetLang.Java || pars.Lang == TargetLang.JS)
					{
						res.Length -= 1;
						res.Append("(");
						for (int ai = 0; ai < args.Count; ai++)
						{
							if (ai > 0)
								res.Append(", ");
							args[ai].Generate(res, pars);
						}
						res.Append(")");
						return;
					}
					else if (pars.Lang == TargetLang.PHP || pars.Lang == TargetLang.Python)
					{
						res.Append(pars.Lang == TargetLang.PHP ? "__construct(" : "__init__(");
						for (int ai = 0; ai < args.Count; ai++)
						{
							if (ai > 0)
								res.Append(", ");
							args[ai].Generate(res, pars);
						}
						res.Append(")");
						return;
					}
				}
				else
					pars.RemoveNewOperator(res);
			}
			else
				lval.Rollback(res);
			while (itemsFrom < Items.Count)
			{
				Items[itemsFrom].Generate(res, pars, lval, args, gens);
				itemsFrom++;
			}

			// `RustGetMut` is reset so that it does not carry over to the next generated call.
			pars.RustGetMut = false;
		}

	}
}
