/*
 * Turns a C# token list into class members, one declaration per call to Parse. The index i is
 * passed by reference: it starts at the member's leading modifiers or attributes and is left near
 * the end of that declaration for the caller to continue from. Parse looks ahead at tokens to
 * choose a branch (enum values, constructors and finalizers, nested types, expression-bodied
 * properties, fields, indexers, properties and events, methods) and returns the created members,
 * null on an error or at end of input, or an empty list when nothing matched. Accessor methods,
 * backing fields and enum values are also added straight to the type's Members, and a ">>" token
 * may be split in place inside the list. ParseParam reads one parameter, _getModifs derives
 * accessor modifiers and _setLoc attaches positions and doc comments.
 */
using System;
using System.Collections.Generic;

namespace VelraVex
{
	//////////////////////////////////////////////////////////////////////
	// members

	/// <summary>split list of tokens to class members</summary>
	internal class ParseMemberHelper
	{
		/// <summary>
		/// Sets n.Loc from token t and copies the doc comments stored on that token onto user
		/// members; for Rust targets it also replaces TargetLangAttrs from the same comments. A
		/// null token leaves n untouched. Because Loc is always written, a call here overrides any
		/// Loc assigned just before it.
		/// </summary>
		static void _setLoc(StructNode n, CSharpToken t)
		{
			if(t == null) return;
			// Only UserMember carries DocComments, so other nodes get just a location.
			if(t.Comments.Count > 0 && n is UserMember) {
				var dc = ParseMiscHelper.ParseDocComments(t.Comments);
				if(dc != null)
					(n as UserMember).DocComments.AddRange(dc);
				if(n.Lang == TargetLang.Rust)
					(n as UserMember).TargetLangAttrs = ParseMiscHelper.ParseTargetLangAttrs(t.Comments, n.Lang);
			}
			n.Loc = new MFilePos(t);
		}

		/// <summary>parse tokens of all members of current class</summary>
		public static List<UserMember> Parse(List<CSharpToken> li, ref int i, 
				string className, UserType ty)
		{
			// get modifiers
			MemberModifier modif = 0;
			// The first modifier or attribute token carries the comments written above the member;
			// if there is neither, the first declaration token is used instead.
			CSharpToken firstComToken = null;

			// jump over unneccesary tokens
			for(; i < li.Count; ++i) {
				// Modifiers before the member accumulate, and the first modifier or attribute token
				// holds the member's comments.
				if(li[i].Modif != 0) { // found modifiers
					// Modifier flags are ORed together, e.g. "public static" yields Public|Static.
					modif |= li[i].Modif;
					if(firstComToken == null)
						firstComToken = li[i];
					continue; // and goto next
				}

				if(li[i].IsToken('[')) { // found attributes
					if(firstComToken == null)
						firstComToken = li[i];
					// An attribute counts as a test marker only when its name is followed directly
					// by '(' or ']', as in "[TestMethod]" or "[Fact(...)]".
					if(i + 2 < li.Count) {
						if((li[i + 2].IsToken('(') || li[i + 2].IsToken(']'))) {
							if(li[i+1].Val == "TestMethod" 
								|| li[i+1].Val == "Test" || li[i+1].Val == "Fact")
								modif |= MemberModifier.Unittest;
							else if(li[i+1].Val == "TestInitialize")
								modif |= MemberModifier.UnittestBefore;
							else if(li[i+1].Val == "TestCleanup")
								modif |= MemberModifier.UnittestAfter;
						}
					}
					// GotoCloseToken leaves i on the closing bracket, and the loop's ++i then
					// steps past it.
					ParseTokenHelper.GotoCloseToken(li, ref i); // jump over this attribute
					continue; // and goto next
				}

				// The first token that is neither a modifier nor an attribute opens the
				// declaration itself.
				break; // otherwise break
			}

			// empty member means eof or end of class
			if(i >= li.Count)
				return null;
			if(firstComToken == null)
				firstComToken = li[i];

			// parse results
			var vli = new List<UserMember>();
			// begToken is the token reported in error messages; it is moved forward later once the
			// member name is known.
			int begToken = i;
			UserMember res = null;

			/// is enum?
			if(ty.Typ == TypeKind.Enum) {
				// Each pass reads one enum name with an optional "= value". Trace "A = 1, B }": A
				// is stored, '1' is kept unparsed with i on it, i moves onto ',' and the loop
				// steps to B, which returns because '}' follows. On both returning paths i ends
				// one token before '}'.
				for(; i < li.Count; ++i) {
					if(li[i].IsToken('[')) { // found attribute
						ParseTokenHelper.GotoCloseToken(li, ref i);
						continue;
					}

					if(li[i].Typ == CSharpTokenTyp.Name) {
						UserField fld = new UserField(ty);
						fld.Name = li[i].Val;
						fld.Modifs = modif;
						fld.ValTyp = new ValType(ty); // backward UserType -> ValType
						res = fld;
						_setLoc(res, li[i]);
						vli.Add(res);
						ty.Members.Add(res); // enum fields are regulars fields too
						// an assignment
						if(i+1 < li.Count && li[i+1].IsToken('=')) {
							// The value tokens, up to but not including the next ',' or '}', are
							// stored unparsed, and i stops on the last of them.
							i += 2;
							var ud = new UnparsedData();
							(res as UserField).UnparsedData = ud;
							for(int j = i; j < li.Count; j++) {
								if(li[j].IsToken('}') || li[j].IsToken(','))
									break;
								i = j;
								ud.Tokens.Add(li[i]);
							}
						}
						if(i+1 < li.Count && li[i+1].IsToken(',')) {
							i = i + 1;
							continue;
						}
						else if(i+1 < li.Count && li[i+1].IsToken('}'))
							return vli;
					}
					// Any other token ends the scan; a trailing comma such as "A, }" lands here
					// with i on '}'.
					break;
				}
				if(i < li.Count && li[i].IsToken('}')) {
					i = i -1;// traced outside this level
					return vli;
				}
				// Anything other than a closing brace at this point is reported against the first
				// member token.
				ty.AddError("Bad enum close bracket", li[begToken]);
				return null;
			}

			// maybe a destructor
			int saveI = i;
			UserMethod usr;

			/// destructor is a method
			bool isFinalizer = false;
			// A finalizer is "~Name(" and goes through the same class-name test as a constructor,
			// only with a different name.
			if(i+1 < li.Count && li[i].IsToken('~')) {
				i = i + 1;
				isFinalizer = true;
			}

			/// new constructor? must have the same name as class
			if(li[i].Typ == CSharpTokenTyp.Name && li[i].Val == className &&
				i + 1 < li.Count && li[i+1].IsToken('(')) {
				/// then is a constructor
				usr = new UserMethod(ty);
				// After the name check, ++i leaves i on '(' so the shared parameter parsing
				// further down can take over.
				usr.Name = isFinalizer ? ".final" : ".ctor";
				usr.Modifs = modif;
				usr.IsFinalizer = isFinalizer;
				// firstComToken is never null from here on, so the _setLoc call below replaces
				// this location with that token's.
				usr.Loc = new MFilePos(li[saveI]);
				res = usr;
				vli.Add(res);
				_setLoc(res, firstComToken);
				// start tokeninze the method
				++i;
			}
			/// or else something special
			else {
				// A nested type is parsed whole by ParseTypeHelper and returned at once, carrying
				// the modifiers and comments collected for it.
				if(li[i].Typ == CSharpTokenTyp.Keyword && (li[i].Val == "class" ||
					li[i].Val == "interface" ||
					li[i].Val == "struct" || li[i].Val == "enum" ||
					li[i].Val == "delegate")) { // subtype
					var subty = new UserSubtype(ty);
					subty.Loc = new MFilePos(li[i]);
					res = subty;
					var ut = ParseTypeHelper.Parse(li, ref i, res, li[i].File);
					if(ut == null) {
						return null;
					}

					(res as UserSubtype).Typ = ut;
					ut.Modifs = modif;
					_setLoc(ut, firstComToken);
					vli.Add(res);
					return vli;
				}

				// here is:
				// - a value type
				// - class operator
				/// is class operator
				bool isClsOper = false;
				// A leading "operator" marks a conversion operator such as "implicit operator
				// int(...)"; the type that follows is the conversion target and no name is read.
				if(li[i].Val == "operator") {
					isClsOper = true;
					i = i + 1;
				}

				/// get name and type
				int tmpi = i;
				// The value type parser leaves tmpi on the type's last token, so for "int Count;"
				// i ends on "int" and the name sits at i+1.
				ValType ganTyp = ParseValueTypeHelper.Parse(li, ref tmpi, ty, ParseValueTypeHelper.Param.First);
				if(ganTyp == null)
					return null;
				i = tmpi;
				NOpers overlOper = 0;
				ValType overlToTyp = null;
				string fnName= null;
				ValType ifaceTyp = null;
				/// class operator or method returning value type
				if(isClsOper) {
					// take value type as funcname
					ganTyp.Link(ty, false);
					overlToTyp = ganTyp;
					// For a conversion operator, stepping past the target type leaves i on '('
					// with fnName still null.
					i = i + 1;
				}
				/// member
				else {
					// Member names may be keyword tokens too, which lets "this" (indexers) and
					// "operator" (overloads) through.
					if(i+1 >= li.Count || (li[i+1].Typ != CSharpTokenTyp.Name && li[i+1].Typ != CSharpTokenTyp.Keyword))
						return null;
					i = i + 1;
					fnName = li[i].Val;
					// After this step i is one past the member name.
					i = i + 1;
					if(i >= li.Count)
						return null;

					// explicit interface member?
					if(fnName.IndexOf('.') > 0) {
						int lastDot = fnName.LastIndexOf('.');
						ValType basVT = new ValType();
						basVT.BaseName = fnName.Substring(0, lastDot);

						ifaceTyp = basVT;
						modif = MemberModifier.Public;
						fnName = fnName.Substring(lastDot + 1);
					}

					/// class operator overloading
					if(fnName == "operator" && (i + 2 < li.Count) && (li[i].Oper != 0))
					{
						// For "operator +" the operator kind is stored and i moves from the
						// operator token onto '('.
						overlOper = li[i].Oper;
						i = i + 1;
					}

					// generic iface method in .net2.0
					if(i+3 < li.Count && li[i].IsToken('<')) {
						// The name token is re-read from j = i-1 as a generic type. If a '.' and a
						// name follow, as in "IEnumerable<T>.GetEnumerator", the generic part is
						// the interface and i moves past the real name. A generic method such as
						// "F<T>(" fails the '.' test and is handled further down.
						int j = i-1;
						var uvt = ParseValueTypeHelper.Parse(li, ref j, ty, ParseValueTypeHelper.Param.First);
						if(uvt != null && j+2 < li.Count && li[j+1].IsToken('.') && li[j+2].Typ == CSharpTokenTyp.Name) {
							ifaceTyp = uvt;
							modif = MemberModifier.Public;
							fnName = li[j+2].Val;
							i = j+3;
						}
					}
				}

				begToken = i;

				/// smart property
				if(li[i].IsToken('=') && i+2 < li.Count && li[i+1].IsToken('>')) {
					// make property
					UserProperty usp = new UserProperty(ty);
					usp.ValTyp = ganTyp;
					usp.Name = fnName;
					usp.Modifs = modif;
					usp.Loc = new MFilePos(li[saveI]);
					var us = usp;
					_setLoc(us, firstComToken);
					// make internal method
					UserMethod um = new UserMethod(us);
					um.ValTyp = us.ValTyp;
					um.OverlayType = ifaceTyp;
					UserMethod fn = um;
					ty.Members.Add(fn);
					fn.Name = "Get" + us.Name;
					// The accessor gets the property's modifiers merged by _getModifs.
					fn.Modifs = _getModifs(us.Modifs, modif);
					us.GetMethod = fn;
					vli.Add(us);
					_setLoc(fn, li[i]);
					// parse smart method
					Block bl = ParseBlockHelper.Parse1(li, ref i, fn);
					// A failed body parse still returns the property, with the error recorded on
					// the accessor.
					if(bl == null) {// eat initializer
						fn.AddError("Bad get initializer");
						return vli;
					}
					fn.Body = bl;
					return vli;
				}

				/// field or property
				bool isAbstractProp = false;
				// After the name, ';', ',' or '=' means a field. In an interface the same shape
				// instead falls through to the property branch as an event-like member with add
				// and remove accessors.
				if(li[i].IsToken(';') || li[i].IsToken(',') || li[i].IsToken('=')) { // field or property
					// can't be field if interface member
					if(ty.Typ == TypeKind.Interface)
						isAbstractProp = true;
					else {
						UserField f = new UserField(ty);
						f.Name = fnName;
						f.Modifs = modif;
						f.ValTyp = ganTyp;
						f.Loc = new MFilePos(li[saveI]);
						res = f;
						vli.Add(res);
						_setLoc(res, firstComToken);

						if(li[i].IsToken(';'))
							return vli;
						// Walks a multi-declaration. Trace "int a = 1, b;": the tokens of "1" are
						// stored for a, i lands on ',', b is created from the next token, i moves
						// to ';' and the list is returned.
						while(i < li.Count) {
							if(li[i].IsToken('=')) { // initial value
								i = i + 1;
								var ud = new UnparsedData();
								(res as UserField).UnparsedData = ud;
								int j = i;
								// The initializer must end on a terminator (';' or ','), otherwise
								// the whole declaration is rejected.
								if(!ParseExpressionHelper.GotoEndOfExpression(li, ref j) || j >= li.Count || !li[j].IsToken(";,")) {
									res.AddError("Bad field init expression", li[begToken]);
									return null;
								}
								for(; i < j; i++)
									ud.Tokens.Add(li[i]);
							}

							if(li[i].IsToken(';'))
								return vli;
							// Later declarators share the type and modifiers but get no location
							// or comments of their own.
							if(li[i].IsToken(',') && i+1 < li.Count && (li[i+1].Typ == CSharpTokenTyp.Keyword || li[i+1].Typ == CSharpTokenTyp.Name)) {
								UserField f2 = new UserField(ty);
								f2.ValTyp = ganTyp;
								f2.Modifs = modif;
								f2.Name = li[i+1].Val;
								res = f2;
								vli.Add(res);
								// consume visited tokens
								++i;
								i = i + 1;
							} else break;
						} // while

						/// bad member if reach here
						if(i < li.Count)
							begToken = i;
						// Reaching here means the declarator list did not end in ';'; the error
						// points at the stopping token when one exists.
						ty.AddError("Bad member fields", li[begToken]);
						return null;
					}
				} // if field or property

				/// member index? (named this[...])
				if(fnName == "this" && li[i].IsToken('[')) {
					// Indexers look like "this[int i] { get {...} set {...} }"; the parameters are
					// read first, then up to two accessors.
					UserIndexer uix = new UserIndexer(ty);
					uix.Loc = new MFilePos(li[i]);
					uix.Modifs = modif;
					UserIndexer ix = uix;
					_setLoc(ix, firstComToken);
					ix.ValTyp = ganTyp;
					// get indexer args
					++i;
					while(i < li.Count) {
						if(li[i].IsToken(']'))
							break;
						// ParseParam leaves i on the parameter's last token, so the next step
						// lands on ',' or ']'.
						MethodParameter ax = ParseParam(li, ref i, ix, ParseValueTypeHelper.Param.First);
						if(ax == null)
							return null;
						ix.Params.Add(ax);

						if(i + 1 >= li.Count)
							break;
						++i;
						if(li[i].IsToken(',') && i + 1 < li.Count)
							++i;
						continue;
					}
					// The parameter list must close with ']' followed by '{', with at least three
					// more tokens after the ']', before accessors are read.
					if(!(i + 4 < li.Count && li[i].IsToken(']') && li[i+1].IsToken('{'))) {
						ix.AddError("Bad indexer in class", li[i]);
						return null;
					}
					i = i + 2; // overread ']' '{'

					// indexer may have two smart accessors
					for(int indexerAccsCount = 0; indexerAccsCount < 2; indexerAccsCount++) {
						/// get member modifiers
						MemberModifier mod2 = 0;
						// Modifier tokens before an accessor are stepped over.
						while(i + 2 < li.Count) {
							if(li[i].Modif == 0)
								break;
							mod2 |= li[i].Modif;
							++i;
						}
						if(i >= li.Count)
							break;

						string accsType = li[i].Val;
						if(accsType == "get" || accsType == "set") {
							++i;

							// parse index's smart method
							Block block = ParseBlockHelper.Parse1(li, ref i, ix);
							if(block == null) // eat initializer
								break;
							// Each accessor gets a copy of every index parameter, and the parsed
							// block is re-parented from the indexer to this method.
							UserMethod um2 = new UserMethod(ix);
							um2.ValTyp = ix.ValTyp;
							um2.OverlayType = ifaceTyp;
							um2.GetSetParent = ix;
							UserMethod us2 = um2;
							ty.Members.Add(us2);
							_setLoc(us2, li[i]);
							us2.Body = block;
							block.Parent = us2;
							// index method args
							foreach(MethodParameter iprm in ix.Params) {
								us2.Params.Add(new MethodParameter() { ValTyp = iprm.ValTyp, Name = iprm.Name });
							}
							// 'value' of 'set'
							if(accsType == "get") {
								ix.GetMethod = us2;
								us2.Name = "GetIndexerItem";
							} else {
								ix.SetMethod = us2;
								us2.Name = "SetIndexerItem";
								// always takes one param
								us2.Params.Add(new MethodParameter() { ValTyp = ix.ValTyp, Name = "value" });
							}
							us2.Modifs = _getModifs(ix.Modifs, modif);
							// Step past the end of the accessor block onto the next accessor or
							// the closing '}'.
							++i;
							continue;
						}

						// Any token that is neither get nor set ends the accessor loop.
						if(li[i].IsToken('=') && i+2 < li.Count && li[i+1].IsToken('>'))
							break;
						break;
					} // for
					vli.Add(ix);
					// The indexer is accepted only when i rests on its closing '}'.
					if(i < li.Count && li[i].IsToken('}'))
						return vli;
					ty.AddError("Bad member indexer", li[begToken]);
					return null;
				} // indexer

				/// property
				if((li[i].IsToken('{') && i + 1 < li.Count) || isAbstractProp) { // {set;get;}
					// Covers "{ get; set; }" style properties as well as interface members that
					// reached here with no braces; for those, i stays on ';' and no tokens are
					// consumed.
					UserProperty usp = new UserProperty(ty);
					usp.ValTyp = ganTyp;
					usp.Name = fnName;
					usp.Modifs = modif;
					usp.Loc = new MFilePos(li[saveI]);
					UserProperty p = usp;
					_setLoc(p, firstComToken);
					if(!isAbstractProp)
						++i;
					UserField backField = null;
					for(int accsCount = 0; accsCount < 2; accsCount++) {
						/// get member modifiers
						MemberModifier mod2 = 0;
						while(i + 2 < li.Count) {
							if(li[i].Modif == 0)
								break;
							mod2 |= li[i].Modif;
							++i;
						}
						if(i >= li.Count)
							break;

						/// get accessor type
						string accsType = li[i].Val;
						///- check if property member is abstracted(event)
						if(isAbstractProp) {
							// Interface members without braces get "add" then "remove" by
							// position, with no body.
							accsType = (accsCount == 0) ? ("add") : ("remove");
						}
						/// - check property member's type
						else {
							// Any token other than the four accessor keywords ends the accessor
							// list.
							if(accsType != "get" && accsType != "set" &&
								accsType != "add" && accsType != "remove") {
								break;
							}
							++i;
						}

						Block bod = null;

						UserMethod k = null;
						MethodParameter fnExtParam = null;

						/// member without smart code -> auto property
						/// create code automatically
						if(li[i].IsToken(';') && ty.Typ != TypeKind.Interface) {
							// C# output keeps the auto-property form, so its accessors get no body.
							if(ty.Lang != TargetLang.CSharp) {
								// One backing field is created per property and shared by get and
								// set, named "_" plus the lowercased name, e.g. "Count" gives
								// "_count". It is static only when the property is.
								if(backField == null)
								{
									UserField f = new UserField(ty);
									f.Name = string.Format("_{0}", fnName.ToLower());
									f.ValTyp = new ValType(p.ValTyp);
									f.Modifs = p.Modifs & MemberModifier.Static;
									backField = f;
									ty.Members.Add(backField);
								}
								bod = new Block(p, accsType);

								/// create body of set
								if(accsType == "set")
								{
									// The setter body is "_count = value;" followed by a return of
									// the field, since the setter's return type is also the
									// property type.
									fnExtParam = new MethodParameter(null, 0) { Name = "value" };
									fnExtParam.ValTyp = new ValType(p.ValTyp);
									// OperatorExpression
									OperatorExpression oex = new OperatorExpression(bod);
									bod.Add(oex);
									// must be an assignment
									ExpressionOper expr = new ExpressionOper();
									expr.Typ = NOpers.OperatorEq;
									oex.Expr = expr;
									// set the backfield to value
									expr[0] = new ExpressionVar() { Name = backField.Name, Real = backField };
									expr[1] = new ExpressionVar() { Name = "value", Real = fnExtParam };
								}
								/// create body of get
								if(accsType == "get" || accsType == "set") {
									OperatorReturn ort = new OperatorReturn(bod);
									bod.Add(ort);
									ort.RetVal = new ExpressionVar() { Name = backField.Name, Real = backField };
								}
							}
						}
							/// body of this method
						else if(!isAbstractProp) {
							// Explicit accessor bodies are parsed from the current token; set
							// accessors gain an implicit "value" parameter of the property's type.
							bod = ParseBlockHelper.Parse1(li, ref i, p);
							if(bod == null)
								break;
							if(accsType == "set") {
								fnExtParam = new MethodParameter(null, 0) {
									ValTyp = new ValType(p.ValTyp),
									Name = "value"
								};
							}
						}
						///
						UserMethod um2 = new UserMethod(ty);
						um2.OverlayType = ifaceTyp;
						k = um2;
						if(bod != null) {
							bod.Name = "body";
							k.Body = bod;
							bod.Parent = k;
						}
						// The accessor name is the capitalized keyword plus the property name,
						// e.g. "get"+"Count" gives "GetCount" and "add"+"Click" gives "AddClick".
						k.Name = string.Format("{0}{1}{2}", char.ToUpper(accsType[0]), accsType.Substring(1), p.Name);
						ty.Members.Add(k);
						// add is stored in the GetMethod slot and remove in the SetMethod slot.
						if(accsType == "get")
							p.GetMethod = k;
						else if(accsType == "set")
							p.SetMethod = k;
						else if(accsType == "add")
							p.GetMethod = k;
						else p.SetMethod = k;
						if(fnExtParam != null)
							k.Params.Add(fnExtParam);

						if(accsType == "get" || accsType == "set") {
							k.ValTyp = new ValType(p.ValTyp);
						} else {
							k.ValTyp = new ValType("void", null);
						}

						/// event accessors take the delegate as 'value'
						if(accsType == "add" || accsType == "remove") {
							// The value parameter of add/remove uses the property's type with its
							// event flag cleared.
							var valTy = new ValType(p.ValTyp);
							valTy.IsEvent = false;
							k.Params.Add(new MethodParameter() { ValTyp = valTy, Name = "value" });
						}

						/// modifier of both the property and method are the same
						k.Modifs = _getModifs(p.Modifs, modif);
						// Bodyless interface accessors are forced public and consume no tokens;
						// the others step past their ';' or block end.
						if(isAbstractProp)
							k.Modifs |= MemberModifier.Public;
						else ++i;

					} // for: get/set

					if(isAbstractProp)
						return vli;

					if(i < li.Count && li[i].IsToken('}')) {
						vli.Add(p);
						// read initial value
						if(i + 2 < li.Count && li[i+1].IsToken('=')) { // initial value
							int j = i + 2;
							var ud = new UnparsedData();
							p.UnparsedData = ud;
							if(ParseExpressionHelper.GotoEndOfExpression(li, ref j) && j < li.Count && li[j].IsToken(";")) {
								i = i + 2;
								while(i < j) {
									ud.Tokens.Add(li[i]);
									++i;
								}
							}
						}
						return vli;
					}
					ty.AddError("Bad member property", li[begToken]);
					return null;
				} // end of propertySmart

				/// maybe a method or don't know
				if(li[i].IsToken('(')) {
					// A '(' after the name makes a method; its parameters and body are read in the
					// shared code below.
					UserMethod um = new UserMethod(ty);
					um.OverlayType = ifaceTyp;
					res = um;
					res.ValTyp = ganTyp;
					res.Name = fnName;
					res.Modifs = modif;
					(res as UserMethod).OverlayOperator = overlOper;
					(res as UserMethod).OverlayOperatorType = overlToTyp;
					_setLoc(res, firstComToken);
					vli.Add(res);
				}
					/// maybe generic method
				else if(li[i].IsToken('<')) {
					UserMethod um = new UserMethod(ty);
					um.OverlayType = ifaceTyp;
					res = um;
					_setLoc(res, firstComToken);
					++i;
					// Reads comma-separated generic names up to '>'. Trace "F<K, V>(": K is added,
					// i steps over ',' to V, V is added, and i steps over '>' onto '('.
					while(i < li.Count-1) {
						if(li[i].Typ != CSharpTokenTyp.Name) {
							ty.AddError("Bad generic name", li[i]);
							return null;
						}
						GenericParameter gep = new GenericParameter(li[i].Val);
						(res as UserMethod).GenParams.Add(gep);

						if(li[i+1].IsToken(',')) {
							++i;
						} else if(li[i+1].IsToken('>')) {
							++i;
							// When the closing token's text is ">>", it is split into two '>'
							// tokens inside the caller's list, which moves all later indices by
							// one.
							if(li[i].Val == ">>") { // C#2.0 treats it as two '>'
								CSharpToken t = new CSharpToken() {
									Val = ">",
									File = li[i].File,
									Typ = li[i].Typ,
									BeginChar = li[i].BeginChar + 1, 
									EndChar = li[i].BeginChar + 1 };
								li.Insert(i+1, t);
								// may has spaces in splitted tokens
								li[i].Val = ">";
								li[i].EndChar = li[i].BeginChar;
							}
							++i;
							break;
						} else {
							ty.AddError("Bad generic name", li[i]);
							return null;
						}
						++i;
					}
					if(i >= li.Count || !li[i].IsToken('('))
						return null;

					res.ValTyp = ganTyp;
					res.Name = fnName;
					res.Modifs = modif;
					(res as UserMethod).OverlayOperator = overlOper;
					(res as UserMethod).OverlayOperatorType = overlToTyp;
					// Here Loc is written after _setLoc, so it stays on the declaration's first
					// token.
					res.Loc = new MFilePos(li[saveI]);
					vli.Add(res);
				}
			}

			// An empty list means the declaration shape was not recognized, or nothing followed
			// it.
			if(vli.Count == 0 || i >= li.Count)
				return vli;

			/// parse method bound
			usr = vli[0] as UserMethod;
			if(usr == null)
				return null;

			/// parse method parameters(function overload support)
			if(!(i < li.Count && li[i].IsToken('(')))
				return null;

			begToken = i;
			i = i + 1;
			// Each ParseParam call ends on the parameter's last token; a following ',' continues
			// the list, anything else must be ')'. For "()" the loop exits at once.
			while(i < li.Count) {
				if(li[i].IsToken(')'))
					break;
				int tmpi = i;
				MethodParameter par = ParseParam(li, ref tmpi, usr, ParseValueTypeHelper.Param.First);
				i = tmpi;
				if(par == null) {
					ty.AddError("Bad param", li[i]);
					return null;
				}
				usr.Params.Add(par);
				if(i+1 >= li.Count)
					break;

				++i;
				if(!li[i].IsToken(','))
					break;
				i = i + 1;
			}

			// The list must close with ')' and be followed by at least one more token.
			if(i+1 >= li.Count || !li[i].IsToken(')')) {
				ty.AddError("Bad method", li[begToken]);
				return null;
			}
			++i;

			// read constructor's base constructor call
			if(i+3 < li.Count && li[i].IsToken(':') && (li[i+1].Val == "base" || li[i+1].Val == "this") && li[i+2].IsToken('(')) {
				int i2 = i+2;
				if(!ParseTokenHelper.GotoCloseToken(li, ref i2)) {
					ty.AddError("Bad constructor base call", li[i]);
					return null;
				}
				var ud = new UnparsedData();
				usr.UnparsedBaseConstructorData = ud;
				for(int j = i+1; j <= i2; j++)
					ud.Tokens.Add(li[j]);
				i = i2 + 1;
			}

			// Each "where T : ..." clause must name a generic parameter already found on this
			// method.
			while(i+4 < li.Count && li[i].Val == "where" && (li[i+2].IsToken(':') && (li[i+3].Typ == CSharpTokenTyp.Name || li[i+3].Typ == CSharpTokenTyp.Keyword))) {
				++i;
				string gen = li[i].Val;
				GenericParameter gp = usr.FindGenParam(gen);
				if(gp == null) {
					ty.AddError(string.Format("Generic '{0}' not found in method", gen), li[i]);
					return null;
				}

				++i;
				if(!li[i].IsToken(':')) {
					ty.AddError("Bad generic 'where'");
					return null;
				}
				++i;
				// read all generic universal constaints

				// read one universal constraint
				while(i + 2 < li.Count) {
					int j = i;
					/// impl interface 'new()'
					if(li[i].Val == "new" && li[i+1].IsToken('(') && li[i+2].IsToken(')'))
						j = i+2;
					/// as value type
					else if(li[i].Val == "class" || li[i].Val == "struct")
						j = i;
					/// as interface
					else {
						var valtyp = ParseValueTypeHelper.Parse(li, ref j, usr, ParseValueTypeHelper.Param.First);
						if(valtyp == null) {
							ty.AddError("Bad where value", li[i]);
							return null;
						}

						gp.Wheres.Add(valtyp);
					}

					i = j + 1;
					if(li[i].IsToken(',') && (li[i+1].Typ == CSharpTokenTyp.Name || li[i+1].Typ == CSharpTokenTyp.Keyword)) {
						i = i + 1;
						continue;
					}
					// end of where clause
					break;
				} // while universal clauses
			} // while method generics constraints

			// get body of method
			usr.Body = ParseBlockHelper.Parse1(li, ref i, usr);
			if(usr.Body != null)
				usr.Body.Name = "body";
			return vli;
		} // parse()

		/// <summary>
		/// Derives accessor modifiers from the owner's (m1) and the accessor's (m2). Static comes
		/// only from m1. For a Public or Internal owner the accessor is Private, Protected or
		/// Public as m2 lists; for a Private owner it is Protected or Private; anything else gives
		/// Protected. Override from either side wins, otherwise Virtual or Abstract is taken from
		/// m1. Example: m1 = m2 = Public|Static|Virtual gives Static|Public|Virtual.
		/// </summary>
		static MemberModifier _getModifs(MemberModifier m1, MemberModifier m2)
		{
			MemberModifier ret = (m1 & MemberModifier.Static);
			if((m1 & (MemberModifier.Public | MemberModifier.Internal)) != 0) {
				if((m2 & MemberModifier.Private) != 0)
					ret |= MemberModifier.Private;
				else if((m2 & MemberModifier.Protected) != 0)
					ret |= MemberModifier.Protected;
				else ret |= MemberModifier.Public;
			} else if((m1 & MemberModifier.Private) != 0) {
				if((m2 & MemberModifier.Protected) != 0)
					ret |= MemberModifier.Protected;
				else ret |= MemberModifier.Private;
			}
			/// otherwise protected
			else ret |= MemberModifier.Protected;

			/// take over the inheritance modifier
			if((m1 & (MemberModifier.Override)) != 0 || (m2 & (MemberModifier.Override)) != 0)
				ret |= (MemberModifier.Override);
			else if((m1 & (MemberModifier.Virtual)) != 0)
				ret |= (MemberModifier.Virtual);
			else if((m1 & (MemberModifier.Abstract)) != 0)
				ret |= (MemberModifier.Abstract);

			return ret;
		}

		/// get method param
		public static MethodParameter ParseParam(List<CSharpToken> li,
			ref int i, StructNode own, ParseValueTypeHelper.Param p)
		{
			// tmpi keeps the parameter's first token so the 'params' error can point at it.
			int tmpi = i;
			MemberModifier modif = 0;
			bool isParams = false;
			bool isThis = false;
			// Prefix tokens are consumed first: out or ref (the last one wins), params, this,
			// ignored tokens, and whole "[...]" attribute groups.
			while(i < li.Count) {
				if(li[i].Modif == MemberModifier.Out || li[i].Modif == MemberModifier.Ref)
					modif = li[i].Modif;
				else if(li[i].Val == "params")
					isParams = true;
				else if(li[i].Val == "this")
					isThis = true;
				else if(li[i].IsIgnored)
					;
				/// is this a array type
				else if(li[i].IsToken('[')) {
					ParseTokenHelper.GotoCloseToken(li, ref i);
					++i;
					continue;
				}
				/// otherwise found type
				else break;

				/// keep scaning
				++i;
			}
			var valt = ParseValueTypeHelper.Parse(li, ref i, own, p);
			if(valt == null)
				return null;
			/// save param
			MethodParameter res = new MethodParameter() {
				ValTyp = valt,
				Modifs = modif,
				IsThis = isThis,
				IsParams = isParams
			};

			// A bad 'params' type is only reported; the parameter is still returned.
			if(isParams && valt.ArrayDim != 1) // 'params' must be a 1D array
				own.AddError("Parameter 'params' must be one dimension array", li[tmpi]);
			/// parameter name
			if(i + 1 >= li.Count || (li[i+1].Typ != CSharpTokenTyp.Name && li[i+1].Typ != CSharpTokenTyp.Keyword)) {
				// An unnamed parameter gets "_arg" plus own.GetRandVal() as its name, and i stays
				// on the type's last token.
				res.Name = string.Format("_arg{0}", own.GetRandVal());
				return res;
			}

			++i;
			res.Name = li[i].Val;

			/// parameter default value
			if(i + 1 < li.Count && li[i+1].IsToken('=')) {
				i = i + 2;
				int k= i;
				// Scans to the ',' or ')' that ends the default value, skipping bracketed groups,
				// so "= F(1, 2))" stops at the final ')' and keeps "F ( 1 , 2 )". '<' counts as an
				// opener only as the first value token.
				for(; k < li.Count; k++) {
					if(li[k].IsToken(",)"))
						break;
					else if(li[k].IsToken("([{") || (li[k].IsToken('<') && k == i)) {
						if(!ParseTokenHelper.GotoCloseToken(li, ref k))
							return null;
					}
				}
				if(k >= li.Count) {
					own.AddError("Bad init expression", li[i]);
					return null;
				}
				var ud = new UnparsedData();
				res.UnparsedData = ud;
				while(i < k) {
					ud.Tokens.Add(li[i]);
					++i;
				}
				// Step back so i ends on the value's last token, matching what callers expect from
				// every ParseParam result.
				--i;
			}

			return res;
		}
	}
}
