/*
 * Turns the text of one class description into a SysType model that holds the class header, its
 * per-language targets and its members, for use by code generators. ParseClass tokenizes the text
 * and hands the token list, with a shared index, to _parseClass. _parseClass reads the header,
 * then passes each member keyword to a sub-parser; a subclass recurses into _parseClass with the
 * outer type as owner. Every sub-parser advances the same ref index and returns with it on the
 * last token it consumed, so the caller's next increment reaches the first unread token. Type
 * names are linked to class and method generic parameters by _corrValType, and parse errors become
 * ParseException, which ParseClass turns into a SettingsError that quotes the offending source
 * line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace VelraVex
{
	/// <summary>
	/// A parser of velravex class for generating code for another languages.
	/// </summary>
	static class ClassParser
	{
		/// <summary>
		/// Carries the character offset in the source text where parsing failed; ParseClass uses it
		/// to cut out that line for the error report.
		/// </summary>
		public class ParseException: Exception
		{
			public int Pos;
			
			public ParseException(string msg, int p): base(msg) { this.Pos = p; }
		}
		
		/// <summary>
		/// Returns the same SysType whether or not parsing succeeded; after an error the type may
		/// be only partly filled, and the error goes to SystemHelper.Errors instead of being
		/// thrown.
		/// </summary>
		public static SysType ParseClass(string txt, string fname) {
			var toks = Token.Parse(txt);
			SysType st = new SysType { Typ = TypeKind.Undefined };
			int i = 0;
			try {
				_parseClass(st, toks, ref i, null);
			} catch(ParseException e) {
				var err = new SettingsError { Message = e.Message };
				// The class name in the report is the file name without directory or extension,
				// e.g. 'a/b/Foo.txt' gives 'Foo'.
				err.ClassName = Path.GetFileNameWithoutExtension(Path.GetFileName(fname));
				SystemHelper.Errors.Add(err);
				int a = e.Pos;
				int b = e.Pos;
				// Walk back from the error offset to the start of its line, keeping the leftmost
				// non-whitespace position, so leading indentation is dropped.
				i = a;
				for(; i >= 0; i--) {
					char c = txt[i];
					if(c == '\r' || c == '\n')
						break;
					if(!Char.IsWhiteSpace(c))
						a = i;
				}
				// Then walk forward to the line end, keeping the rightmost non-whitespace
				// position; the trimmed text is stored only when it spans more than one character
				// (a < b).
				i = b;
				for(; i < txt.Length; i++) {
					char c = txt[i];
					if(c == '\r' || c == '\n')
						break;
					if(!Char.IsWhiteSpace(c))
						b = i;
				}
				if(a < b)
					err.Line = txt.Substring(a, b + 1 - a);
			}
			return st;
		}
		
		/// <summary>
		/// Reads a type in two phases. The header covers kind, modifiers, name, aliases, base
		/// types, generics and language targets, and stops at the first token it does not
		/// recognise. Members follow until the tokens run out or, for a nested type (own not null),
		/// until the next 'subclass'. own is the enclosing type for a subclass and null for a
		/// top-level class.
		/// </summary>
		private static void _parseClass(SysType st, List<Token> toks, ref int i, SysType own) {
			// Set by ':'; after it, words are read as base types, and a '<' list gives generic
			// arguments of the last base type instead of declaring parameters.
			bool isBaseTypesState = false;
			while(i < toks.Count) {
				var curtk = toks[i];
				SysTypeTarget curTarg = null;
				if(curtk.Value == "static")
					 st.IsStatic = true;
				else if(curtk.Value == "class")
					 st.Typ = TypeKind.Class;
				else if(curtk.Value == "interface")
					 st.Typ = TypeKind.Interface;
				else if(curtk.Value == "delegate")
					 st.Typ = TypeKind.Delegate;
				else if(curtk.Value == "enum")
					 st.Typ = TypeKind.Enum;
				else if(curtk.Value == "struct")
					 st.Typ = TypeKind.Struct;
				else if(curtk.Typ == TokenType.Comment || curtk.Value == ",")
				{}
				else if(curtk.Value == ":")
					isBaseTypesState = true;
				else if(curtk.Value == "<") {
					// Generic list: every token up to '>' except commas is a parameter name, or in
					// base-type mode an argument matched by name against this class's parameters;
					// i stays on '>' so the step at the bottom skips it.
					i++;
					while(i < toks.Count) {
						if(toks[i].Value == ">")
							break;
						if(toks[i].Value != ",") {
							if(isBaseTypesState) {
								// Arguments attach to the base type added most recently, so
								// 'Base<T>' must follow that base's name.
								ValType vt = st.Basetypes[st.Basetypes.Count - 1];
								vt.GenArgs.Add(new GenericArgument(st.FindGenParam(toks[i].Value)));
							} else {
								st.GenParams.Add(new GenericParameter(toks[i].Value));
							}
						}
						i++;
					}
				}
				else if(curtk.Value == "arrayitemtype") {
					i++;
					st.ArrayItemType = _parseType(toks, ref i);
					// Inside a subclass, generic names resolve against the enclosing type (own ??
					// st).
					_corrValType(st.ArrayItemType, own ?? st, null);
				} else if(curtk.Value == "equals") {
					i++;
					st.RedirectToType = _parseType(toks, ref i);
					_corrValType(st.RedirectToType, own ?? st, null);
				} else if(curtk.Typ == TokenType.Word) {
					// A bare word before any kind keyword is rejected; subclass types start as
					// Class, so their name can come first.
					if(st.Typ == TypeKind.Undefined)
						throw new ParseException(String.Format("Bad item '{0}'", curtk.Value), curtk.Pos);
					if(isBaseTypesState) {
						var vt = _parseType(toks, ref i);
						if(vt == null)
							throw new ParseException("Bad type", curtk.Pos);
						st.Basetypes.Add(vt);
					} else {
						// The first word is the name and every further word is an alias; e.g.
						// 'class Foo Bar' gives Name Foo and alias Bar.
						if(st.Name == null)
							st.Name = curtk.Value;
						else
							st.Aliases.Add(curtk.Value);
					}
				} else if(curtk.Value == "java") {
					// The language-target branches are reached only by tokens that are not of Word
					// type, since the Word branch is tested first. For Java, the next token is the
					// target name, optionally preceded by 'service'.
					var lib = toks[i+1].Value;
					bool isServ = false;
					if(lib == "service") {
						i++;
						isServ = true;
						lib = toks[i+1].Value;
					}
					// A name followed by '<' is joined with the tokens up to '>' without spaces,
					// e.g. 'List' '<' 'T' '>' gives 'List<T>'; the i-- together with the i++ below
					// leaves i on '>'.
					if(i + 2 < toks.Count && toks[i + 2].Value == "<") {
						i += 2;
						while(i < toks.Count) {
							var t = toks[i];
							lib += t.Value;
							if(t.Value == ">") {
								i--;
								break;
							}
							i++;
						}
					}
					curTarg = st.AddTarget(TargetLang.Java, lib, null);
					curTarg.IsServiceClass = isServ;
					i++;
					// An optional 'box Name' pair after the target gives the boxing type name.
					if(i + 2 < toks.Count && toks[i + 1].Value == "box") {
						i += 2;
						curTarg.TargetBoxingName = toks[i].Value;
					}
				} else if(curtk.Value == "python") {
					// In Python, 'service Name' marks a service class, 'import Name' makes Name
					// the library and clears the target name, and a further 'import Lib' after the
					// name overrides the library.
					i++;
					string val = toks[i].Value;
					bool isServ = false, isImport = false;
					if(val == "service") {
						isServ = true;
						i++;
						val = toks[i].Value;
					} else if(val == "import") {
						isImport = true;
						i++;
						val = toks[i].Value;
					}
					curTarg = st.AddTarget(TargetLang.Python, val, null);
					curTarg.IsServiceClass = isServ;
					if(isImport) {
						curTarg.Lib = val;
						curTarg.TargetName = null;
					}
					if(i + 2 < toks.Count && toks[i + 1].Value == "import") {
						i += 2;
						curTarg.Lib = toks[i].Value;
					}
				} else if(curtk.Value == "js") {
					i++;
					string val = null;
					bool isServ = false, isImport = false;
					// A comment right after 'js' means no target name; stepping back lets the
					// shared comment handling below pick the comment up.
					if(toks[i].Typ == TokenType.Comment) {
						i--;
					} else {
						val = toks[i].Value;
						if(val == "service") {
							isServ = true;
							i++;
							val = toks[i].Value;
						} else if(val == "import") {
							isImport = true;
							i++;
							// JS import names may be a bracketed multi-token list, read by
							// _parseImport.
							val = _parseImport(toks, ref i);
						}
					}
					curTarg = st.AddTarget(TargetLang.JS, val, null);
					curTarg.IsServiceClass = isServ;
					if(isImport) {
						curTarg.Lib = val;
						curTarg.TargetName = null;
					}
					if(i + 2 < toks.Count && toks[i + 1].Value == "import") {
						i += 2;
						curTarg.Lib = _parseImport(toks, ref i);
					}
				} else if(curtk.Value == "php") {
					i++;
					string val = null;
					bool isServ = false;
					// Same comment and 'service' handling as js, without imports.
					if(toks[i].Typ == TokenType.Comment) {
						i--;
					} else {
						val = toks[i].Value;
						if(val == "service") {
							i++;
							isServ = true;
							val = toks[i].Value;
						}
					}
					curTarg = st.AddTarget(TargetLang.PHP, val, null);
					curTarg.IsServiceClass = isServ;
				} else if(curtk.Value == "rust" || curtk.Value == "rustref" || curtk.Value == "rustprim") {
					// The three rust keywords share one branch and differ only in the TargetLang
					// recorded.
					var lng = curtk.Value == "rust" ? TargetLang.Rust
							: curtk.Value == "rustprim" ? TargetLang.Rustprim
							: TargetLang.Rustref;
					i++;
					string val = null;
					bool isServ = false;
					if(toks[i].Typ == TokenType.Comment) {
						i--;
					} else {
						val = toks[i].Value;
						if(val == "service") {
							i++;
							isServ = true;
							val = toks[i].Value;
						}
					}
					curTarg = st.AddTarget(lng, val, null);
					curTarg.IsServiceClass = isServ;
				} else
					break;
				
				// A comment directly after a target becomes its HTML comment. A 'WARNING:' or
				// 'ERROR:' prefix, matched case-insensitively, also puts the trimmed rest into
				// Warning or Error, e.g. 'Warning: slow' gives Warning 'slow'.
				if(curTarg != null && i + 1 < toks.Count && toks[i + 1].Typ == TokenType.Comment) {
				  i++;
				  curTarg.HtmlComment = toks[i].Value;
				  if(curTarg.HtmlComment.StartsWith("WARNING:", StringComparison.OrdinalIgnoreCase))
					curTarg.Warning = curTarg.HtmlComment.Substring(8).Trim();
				  else if(curTarg.HtmlComment.StartsWith("ERROR:", StringComparison.OrdinalIgnoreCase))
					curTarg.Error = curTarg.HtmlComment.Substring(6).Trim();
				}
				
				i++;
			}
			
			// Reported at offset 0 because no single token is at fault.
			if(st.Typ == TypeKind.Undefined || st.Name == null)
				throw new ParseException(String.Format("Bad class definition"), 0);
			
			// A standalone 'static' token applies only to the next member and is reset after it.
			bool isStatic = false;
			while(i < toks.Count) {
				var curtk = toks[i];
				if(curtk.Value == "static") {
					isStatic = true;
				} else if(curtk.Value == "method" || curtk.Value == ".ctor") {
					i++;
					// Sub-parsers work on a copy of the index, which is written back only after a
					// successful parse; a null result becomes a ParseException at the member
					// keyword.
					int i2 = i;
					var m = _parseMethod(toks, ref i2, st, curtk.Value == ".ctor");
					if(m == null)
						throw new ParseException(String.Format("Bad method"), curtk.Pos);
					st.Members.Add(m);
					i = i2;
					if(isStatic)
						m.IsStatic = isStatic;
					isStatic = false;
				} else if(curtk.Value == "property") {
					i++;
					int i2 = i;
					// Passing the previous member lets a 'property get' line and a following
					// 'property set' line with the same name merge into one SysProperty; the
					// result is appended only when it is a new object.
					SysProperty prev = null;
					if(st.Members.Count > 0)
						prev = st.Members[st.Members.Count-1] as SysProperty;
					var m = _parseProperty(toks, ref i2, st, prev);
					if(m == null)
						throw new ParseException(String.Format("Bad property"), curtk.Pos);
					if(m != prev)
						st.Members.Add(m);
					i = i2;
					if(isStatic)
						m.IsStatic = isStatic;
					isStatic = false;
				} else if(curtk.Value == "indexer") {
					i++;
					int i2 = i;
					SysIndexer prev = null;
					if(st.Members.Count > 0)
						prev = st.Members[st.Members.Count-1] as SysIndexer;
					// Indexers merge the same way; the matching rule is in _parseIndexer.
					var m = _parseIndexer(toks, ref i2, st, prev);
					if(m == null)
						throw new ParseException(String.Format("Bad indexer"), curtk.Pos);
					if(m != prev)
						st.Members.Add(m);
					i = i2;
					if(isStatic)
						m.IsStatic = isStatic;
					isStatic = false;
				} else if(curtk.Value == "field") {
					i++;
					int i2 = i;
					var m = _parseField(toks, ref i2, st);
					if(m == null)
						throw new ParseException(String.Format("Bad field"), curtk.Pos);
					st.Members.Add(m);
					i = i2;
					if(isStatic)
						m.IsStatic = isStatic;
					isStatic = false;
				} else if(curtk.Value == "subclass") {
					// Inside a nested type, 'subclass' ends that type and returns to the outer
					// loop, which starts the next sibling, so a subclass written after another
					// subclass becomes its sibling, not its child.
					if(own != null)
						break;
					i++;
					int i2 = i;
					SysType newSt = new SysType { Typ = TypeKind.Class };
					_parseClass(newSt, toks, ref i2, st);
					st.Members.Add(new SysSubtype(st, newSt));
					// The nested call returns with i2 on the unread 'subclass' token or at the
					// end, so i2 - 1 plus the increment below resumes exactly there.
					i = i2 - 1;
				}
				else
					throw new ParseException(String.Format("Bad contruction '{0}'", curtk.Value), curtk.Pos);
				i++;
			}
		}
		
		/// <summary>
		/// Returns a plain token unchanged. A value starting with '[' is joined, without
		/// separators, with the following tokens up to the one ending in ']'; the brackets are then
		/// removed and the text trimmed, e.g. '[a' 'b]' gives 'ab'. i is left on the closing token.
		/// </summary>
		private static string _parseImport(List<Token> toks, ref int i) {
			if(toks[i].Value[0] != '[')
				return toks[i].Value;
			var sb = new StringBuilder();
			while(i < toks.Count) {
				sb.Append(toks[i].Value);
				if(toks[i].Value.EndsWith("]"))
					break;
				i++;
			}
			sb.Remove(0, 1);
			sb.Remove(sb.Length - 1, 1);
			return sb.ToString().Trim();
		}
		
		/// <summary>
		/// Decides whether a keyword token ends template text: it must be a Keyword preceded by
		/// whitespace, and if the next token touches it, it counts only as '.ctor' directly
		/// followed by '('.
		/// </summary>
		private static bool _isRealKeyword(List<Token> toks, int i) {
			bool ret = toks[i].Typ == TokenType.Keyword && toks[i].IsWhitespaceBefore;
			if(ret && i != toks.Count - 1 && !toks[i+1].IsWhitespaceBefore) {
				ret = toks[i+1].Value == "(" && toks[i].Value == ".ctor";
			}
			return ret;
		}
		
		/// <summary>
		/// Reads one language target for a member, starting after the language token. It accepts
		/// three forms: '.format Text', 'hardcode Name' with an optional Rust return-reference
		/// mark, or free template text. canHasEqual is false for property and indexer accessors,
		/// whose text may not start with '='. Returns with i on the last token used.
		/// </summary>
		private static ITargetMethod _parseTemplTarget(List<Token> toks, ref int i, TargetLang lng, SysMember own, bool canHasEqual) {
			if(i + 1 < toks.Count && toks[i].Value == ".format") {
				i++;
				var fmm = new SysFormatTarget(own as SysMethod, lng, toks[i].Value);
				if(i + 1 < toks.Count && toks[i+1].Typ == TokenType.Comment) {
				  fmm.HtmlComment = toks[i+1].Value;
				  i++;
				}
				return fmm;
			}
			if(i + 1 < toks.Count && toks[i].Value == "hardcode") {
				var hcc = HardcodeHelper.CreateHardcodeTargetObject(toks[i + 1].Value, lng, own);
				i++;
				// After 'hardcode Name', a token starting with 'return' followed by '&' sets Ref,
				// '& mut' sets RefMut and '*' sets Val.
				if(i + 2 < toks.Count && toks[i + 1].Value.StartsWith("return")) {
					if(toks[i + 2].Value == "&") {
						hcc.RefTyp = RustRefType.Ref;
						i += 2;
						if(i + 1 < toks.Count && toks[i + 1].Value == "mut") {
							i++;
							hcc.RefTyp = RustRefType.RefMut;
						}
					} else if(toks[i + 2].Value == "*") {
						hcc.RefTyp = RustRefType.Val;
						i += 2;
					}
				}
				return hcc;
			}
			string cmnt = null;
			string code = null;
			string code2 = null;
			var sb = new StringBuilder();
			// Template text runs until a comment, which becomes its comment and ends the text, or
			// until a real keyword; 'import Lib [Lib2]' pairs inside are taken out of the text
			// into the library fields.
			while(i < toks.Count) {
				var t = toks[i];
				if(t.Typ == TokenType.Comment) {
					cmnt = t.Value;
					i++;
					break;
				}
				if(t.Value == "import" && i + 1 < toks.Count) {
					if(toks[i + 1].Typ == TokenType.Word || toks[i + 1].Typ == TokenType.Keyword) {
						code = toks[i + 1].Value;
						i++;
						if(i + 1 < toks.Count && toks[i + 1].Typ == TokenType.Word) {
							code2 = toks[i + 1].Value;
							i++;
						}
						i++;
						continue;
					}
				}
				if(_isRealKeyword(toks, i)) {
					break;
				}
				// Tokens are rejoined with one space wherever the source had whitespace, e.g. 'a'
				// '.' 'b' with no gaps stays 'a.b'.
				if(sb.Length > 0 && t.IsWhitespaceBefore)
					sb.Append(' ');
				sb.Append(t.Value);
				i++;
			}
			// Step back so i sits on the last consumed token, like every other sub-parser.
			i--;
			if(!canHasEqual && sb.Length > 0 && sb[0] == '=')
				throw new ParseException("Can't use '=' in this position", toks[i].Pos);
			SysTemplateTarget stt = null;
			try {
				stt = new SysTemplateTarget(own, lng, sb.ToString()) { HtmlComment = cmnt };
			} catch(Exception e) {
				// Errors from building the template are rethrown as ParseException at the current
				// token, so the report gets a source line.
				throw new ParseException(e.Message, toks[i].Pos);
			}
			if(code != null)
				stt.Lib = code;
			if(code2 != null)
				stt.Lib2 = code2;
			if(i + 1 < toks.Count && toks[i+1].Typ == TokenType.Comment) {
				stt.HtmlComment = toks[i+1].Value;
				i++;
			}
			return stt;
		}
		
		/// <summary>
		/// Reads '[static] [Type] Name' followed by any number of language targets; returns null
		/// when tokens run out or the type is not a word.
		/// </summary>
		private static SysField _parseField(List<Token> toks, ref int i, SysType own) {
			if(i >= toks.Count)
				 return null;
			var tok = toks[i];
			var m = new SysField(own);
			if(tok.Value == "static") {
				m.IsStatic = true;
				i++;
				if(i >= toks.Count)
					 return null;
				tok = toks[i];
			}
			bool noVal = false;
			// In an enum a field needs no type. Unless the token is the enum name or its last
			// dotted part, it is the field name and the type is the enum itself. E.g. in enum
			// Color, 'Red' is a value of type Color, while 'Color Red' reads the type explicitly.
			if(own.Typ == TypeKind.Enum) {
				noVal = true;
				if(toks[i].Value == own.Name || own.Name.EndsWith("." + toks[i].Value))
					noVal = false;
			}
			if(noVal) {
				m.ValTyp = new ValType(own);
			} else {
				m.ValTyp = _parseType(toks, ref i);
				if(m.ValTyp == null || i + 1 > toks.Count)
					 return null;
				i++;
			}
			m.Name = toks[i].Value;
			i++;
			_corrValType(m.ValTyp, own, null);
			// Each token that GetLang maps to a language starts one target; the loop ends at the
			// first token that does not, and i is stepped back onto the last consumed token.
			while(i < toks.Count) {
				var lng = toks[i].GetLang();
				if(lng == TargetLang.Undefined)
					break;
				i++;
				var target = _parseTemplTarget(toks, ref i, (TargetLang)lng, m, true);
				m.AddTarget(target as ITargetField, (TargetLang)lng);
				i++;
			}
			i--;
			return m;
		}
		
		/// <summary>
		/// Reads 'get|set Type Name [modify] [throws ...]' followed by targets, each of which goes
		/// to the getter or setter method, created on first use. A line whose name matches prev
		/// reuses prev, so both accessors end up on one property.
		/// </summary>
		private static SysProperty _parseProperty(List<Token> toks, ref int i, SysType own, SysProperty prev) {
			if(i >= toks.Count)
				 return null;
			var tok = toks[i];
			var m = new SysProperty(own, null, null);
			if(tok.Value == "static") {
				m.IsStatic = true;
				i++;
				if(i >= toks.Count)
					 return null;
				tok = toks[i];
			}
			bool isSet = false;
			if(tok.Value == "get") {
				i++;
			} else if(tok.Value == "set") {
				i++;
				isSet = true;
			} else {
				throw new ParseException("Must be get or set in property", tok.Pos);
			}
			m.ValTyp = _parseType(toks, ref i);
			if(m.ValTyp == null || i + 1 > toks.Count)
				 return null;
			i++;
			m.Name = toks[i].Value;
			i++;
			_corrValType(m.ValTyp, own, null);
			// When merged, the earlier property and its type are kept, and the type parsed here is
			// only used for resolution.
			if(prev != null && prev.Name == m.Name)
				m = prev;
			var modMode = ModifyMode.NotModif;
			if(i < toks.Count && toks[i].Value == "modify") {
				modMode = ModifyMode.Modif;
				i++;
			}
			var tle = new List<ValType>();
			// Exception names are the Word tokens after 'throws', up to the next Keyword token.
			if(i < toks.Count && toks[i].Value == "throws") {
				i++;
				while(i < toks.Count) {
					if(toks[i].Typ == TokenType.Keyword)
						break;
					if(toks[i].Typ == TokenType.Word)
						tle.Add(new ValType(toks[i].Value));
					i++;
				}
			}
			while(i < toks.Count) {
				var lng = toks[i].GetLang();
				if(lng == TargetLang.Undefined)
					break;
				i++;
				// The setter is named 'Set'+Name and takes one parameter typed from the property;
				// the getter is 'Get'+Name. 'modify' is applied only when the accessor is created
				// here.
				var mt = (isSet ? m.SetMethod : m.GetMethod) as SysMethod;
				if(mt == null) {
					mt = new SysMethod(own);
					mt.ValTyp = m.ValTyp;
					mt.ModifyInstance = modMode;
					if(isSet) {
						mt.Name = "Set" + m.Name;
						m.SetMethod = mt;
						mt.AddParameter(new SysMethodParameter { ValTyp = new ValType(m.ValTyp) });
					} else {
						mt.Name = "Get" + m.Name;
						m.GetMethod = mt;
					}
				}
				// The list is cleared after use, so later targets on the same line do not add the
				// exceptions again.
				if(tle.Count > 0) {
					mt.ThrowedExceptions.AddRange(tle);
					tle.Clear();
				}
				var target = _parseTemplTarget(toks, ref i, (TargetLang)lng, mt, false);
				mt.AddTarget(target, TargetLang.Undefined);
				i++;
			}
			i--;
			return m;
		}
		
		/// <summary>
		/// Reads 'get|set Type [ params ]' with optional throws and targets. Parameters are types
		/// or '?' for any single argument, each with an optional ref or out. The closing ']' must
		/// be followed by at least one more token.
		/// </summary>
		private static SysIndexer _parseIndexer(List<Token> toks, ref int i, SysType own, SysIndexer prev) {
			if(i >= toks.Count)
				 return null;
			var tok = toks[i];
			var idx = new SysIndexer(own);
			if(tok.Value == "static") {
				idx.IsStatic = true;
				i++;
				if(i >= toks.Count)
					 return null;
				tok = toks[i];
			}
			bool isSet = false;
			if(tok.Value == "get") {
				i++;
			} else if(tok.Value == "set") {
				i++;
				isSet = true;
			} else {
				throw new ParseException("Must be get or set in indexer", tok.Pos);
			}
			idx.ValTyp = _parseType(toks, ref i);
			if(idx.ValTyp == null || i + 1 > toks.Count)
				 return null;
			i++;
			if(toks[i].Value != "[")
				return null;
			i++;
			while(i < toks.Count) {
				tok = toks[i];
				var pm = new SysMethodParameter();
				if(tok.Value == "ref" && i + 1 < toks.Count) {
					i++;
					pm.IsRef = true;
				} else if(tok.Value == "out" && i + 1 < toks.Count) {
					i++;
					pm.IsOut = true;
				}
				tok = toks[i];
				if(tok.Value == "?") {
					pm.IsAnyOne = true;
					idx.Params.Add(pm);
				}
				else if(tok.Value == "]")
					break;
				else if(tok.Value != ",") {
					pm.ValTyp = _parseType(toks, ref i);
					if(pm.ValTyp == null)
						 return null;
					_corrValType(pm.ValTyp, own, null);
					idx.Params.Add(pm);
				}
				i++;
			}
			if(i + 1 >= toks.Count || toks[i].Value != "]")
				return null;
			i++;
			_corrValType(idx.ValTyp, own, null);
			// A line merges into prev when the parameter count, the value type name and the first
			// parameter's type name all match, so get and set of one indexer share a SysIndexer.
			if(prev != null && prev.ParamsCount == idx.ParamsCount && prev.ValTyp.BaseName == idx.ValTyp.BaseName
			  && prev.Params[0].ValTyp.BaseName == idx.Params[0].ValTyp.BaseName)
				idx = prev;
			var tle = new List<ValType>();
			if(toks[i].Value == "throws") {
				i++;
				while(i < toks.Count) {
					if(toks[i].Typ == TokenType.Keyword)
						break;
					if(toks[i].Typ == TokenType.Word)
						tle.Add(new ValType(toks[i].Value));
					i++;
				}
			}
			while(i < toks.Count) {
				var lng = toks[i].GetLang();
				if(lng == TargetLang.Undefined)
					break;
				i++;
				var mt = (isSet ? idx.SetMethod : idx.GetMethod) as SysMethod;
				// The getter gets the index parameters. The setter gets them plus the value as its
				// last parameter and is marked as modifying. A getter also creates a GetMutIndexer
				// twin with the same parameters.
				if(mt == null) {
					mt = new SysMethod(own);
					if(isSet)
						mt.ModifyInstance = ModifyMode.Modif;
					mt.ValTyp = idx.ValTyp;
					foreach(var param in idx.Params)
						mt.AddParameter(new SysMethodParameter { ValTyp = param.ValTyp });
					if(isSet) {
						mt.Name = "SetIndexer";
						idx.SetMethod = mt;
						mt.AddParameter(new SysMethodParameter { ValTyp = new ValType(idx.ValTyp) });
					} else {
						mt.Name = "GetIndexer";
						idx.GetMethod = mt;
						var mtm = new SysMethod(own);
						mtm.ValTyp = idx.ValTyp;
						mtm.Name = "GetMutIndexer";
						foreach(var param in idx.Params)
							mtm.AddParameter(new SysMethodParameter { ValTyp = param.ValTyp });
						idx.GetMutMethod = mtm;
					}
				}
				if(tle.Count > 0) {
					mt.ThrowedExceptions.AddRange(tle);
					tle.Clear();
				}
				var oldi = i;
				var target = _parseTemplTarget(toks, ref i, (TargetLang)lng, mt, false);
				mt.AddTarget(target, TargetLang.Undefined);
				// For a Rust getter template, the same tokens are parsed again from oldi and
				// '.get' is replaced by '.get_mut' to form the twin's target; both parses end on
				// the same token.
				if(lng == TargetLang.Rust && !isSet && idx.GetMutMethod != null && target is SysTemplateTarget) {
					i = oldi;
					var targetMut = _parseTemplTarget(toks, ref i, (TargetLang)lng, mt, false) as SysTemplateTarget;
					targetMut.Replace(".get", ".get_mut");
					(idx.GetMutMethod as SysMethod).AddTarget(targetMut, TargetLang.Undefined);
				}
				i++;
			}
			i--;
			return idx;
		}
		
		/// <summary>
		/// Reads '[static] (Type Name[/AltName] | .ctor) [&lt;generics&gt;] ( params )
		/// [changelength] [modify] [throws ...]' followed by targets. With isCtor the name is
		/// '.ctor' and no return type is read.
		/// </summary>
		private static SysMethod _parseMethod(List<Token> toks, ref int i, SysType own, bool isCtor = false) {
			if(i >= toks.Count)
				 return null;
			var tok = toks[i];
			var m = new SysMethod(own);
			if(tok.Value == "static") {
				m.IsStatic = true;
				i++;
				if(i >= toks.Count)
					 return null;
				tok = toks[i];
			}
			if(isCtor) {
				m.Name = ".ctor";
			} else if(tok.Value == ".ctor") {
				m.Name = tok.Value;
				i++;
			} else {
				m.ValTyp = _parseType(toks, ref i);
				if(m.ValTyp == null || i + 1 > toks.Count)
					 return null;
				i++;
				m.Name = toks[i].Value;
				i++;
				if(toks[i].Value == "/") {
					i++;
					m.AltName = toks[i].Value;
					i++;
				}
			}
			// Method generic parameters are read before the return type is resolved, so a return
			// type such as T can bind to the method's own parameter.
			if(i + 2 < toks.Count && toks[i].Value == "<") {
				i++;
				while(i < toks.Count) {
					if(toks[i].Value == ">")
						break;
					if(toks[i].Value != ",")
						m.GenParams.Add(new GenericParameter(toks[i].Value));
					i++;
				}
				i++;
			}
			if(m.ValTyp != null)
				_corrValType(m.ValTyp, own, m);
			// The parameter list is required; a missing '(' returns null, which the caller reports
			// as 'Bad method'.
			if(i + 1 >= toks.Count || toks[i].Value != "(")
				return null;
			i++;
			while(i < toks.Count) {
				tok = toks[i];
				// '*' adds a parameter that matches any arguments and '?' one that matches any
				// single argument; ref and out prefixes set flags on the following parameter.
				if(tok.Value == "*") {
					m.AddParameter(new SysMethodParameter { IsAny = true });
				}
				else {
					var pm = new SysMethodParameter();
					if(tok.Value == "ref" && i + 1 < toks.Count) {
						i++;
						pm.IsRef = true;
					} else if(tok.Value == "out" && i + 1 < toks.Count) {
						i++;
						pm.IsOut = true;
					}
					tok = toks[i];
					if(tok.Value == "?") {
						pm.IsAnyOne = true;
						m.AddParameter(pm);
					}
					else if(tok.Value == ")")
						break;
					else if(tok.Value != ",") {
						pm.ValTyp = _parseType(toks, ref i);
						if(pm.ValTyp == null)
							 return null;
						_corrValType(pm.ValTyp, own, m);
						m.AddParameter(pm);
					}
				}
				i++;
			}
			if(i >= toks.Count || toks[i].Value != ")")
				return null;
			i++;
			if(i < toks.Count) {
				// 'changelength' also marks the method as modifying, and it is recognised only
				// before 'modify'.
				if(toks[i].Value == "changelength") {
					m.ChangeListLength = true;
					m.ModifyInstance = ModifyMode.Modif;
					i++;
				}
				if(i < toks.Count && toks[i].Value == "modify") {
					m.ModifyInstance = ModifyMode.Modif;
					i++;
				}
			}
			if(i < toks.Count && toks[i].Value == "throws") {
				i++;
				while(i < toks.Count) {
					if(toks[i].Typ == TokenType.Keyword)
						break;
					if(toks[i].Typ == TokenType.Word)
						m.ThrowedExceptions.Add(new ValType(toks[i].Value));
					i++;
				}
			}
			while(i < toks.Count) {
			  var lng = toks[i].GetLang();
			  if(lng == TargetLang.Undefined)
				break;
			  i++;
			  var target = _parseTemplTarget(toks, ref i, (TargetLang)lng, m, true);
			  m.AddTarget(target, TargetLang.Undefined);
			  i++;
			}
			i--;
			return m;
		}
		
		/// <summary>
		/// Links a type to a generic parameter by name, trying class parameters first, then the
		/// method's. Only when the type itself is not a parameter are its generic arguments matched
		/// one by one, e.g. List&lt;T&gt; in class Box&lt;T&gt; links T to Box's T.
		/// </summary>
		private static void _corrValType(ValType vt, SysType cla, SysMethod m) {
			var tgp = cla.FindGenParam(vt.BaseName);
			if(tgp != null) {
				vt.RealGenParam = tgp;
				return;
			}
			if(m != null && (tgp = m.FindGenParam(vt.BaseName)) != null) {
				vt.RealGenParam = tgp;
				return;
			}
			foreach(var ga in vt.GenArgs) {
				if((tgp = cla.FindGenParam(ga.Name)) != null)
					ga.RefGen = tgp;
				else if(m != null && (tgp = m.FindGenParam(ga.Name)) != null) {
					ga.RefGen = tgp;
				}
			}
		}
		/// <summary>
		/// Reads 'Name', 'Name[]' or 'Name&lt;...&gt;' and leaves i on the type's last token
		/// ('Name', ']' or '&gt;'); returns null when the first token is not a word.
		/// </summary>
		private static ValType _parseType(List<Token> toks, ref int i) {
			if(i >= toks.Count)
				 return null;
			var tok = toks[i];
			if(tok.Typ != TokenType.Word)
				return null;
			ValType vt = new ValType{BaseName = tok.Value}, vt2;

			// One '[]' pair after the name raises ArrayDim by one, and it must come before any
			// generic list.
			if(i + 2 < toks.Count && toks[i + 1].Value == "[" && toks[i + 2].Value == "]") {
				i += 2;
				vt.ArrayDim++;
			}
			if(i + 2 < toks.Count && toks[i + 1].Value == "<") {
				i += 2;
				while(i < toks.Count) {
					if(toks[i].Value == ">")
						break;
					if(toks[i].Value != ",") {
						// A nested generic argument is parsed recursively and accepted only when
						// the next token after it is '>', which the following step then treats as
						// the end of the outer list.
						if(i + 1 < toks.Count && toks[i+1].Value == "<") {
							vt2 = _parseType(toks, ref i);
							if(vt == null || i + 1 >= toks.Count || toks[i+1].Value != ">")
								 return null;
							vt.GenArgs.Add(new GenericArgument(null){ ValTyp = vt2 });
						} else {
							vt.GenArgs.Add(new GenericArgument(null){ ValTyp = new ValType{BaseName = toks[i].Value}});
						}
					}
					i++;
				}
			}
			return vt;
		}
	}
}
