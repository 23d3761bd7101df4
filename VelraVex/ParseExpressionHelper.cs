/*
 * Turns a C# token list into an expression tree. Parse walks the tokens from a start index. It
 * lets _parseSimple build each operand it recognises, such as constants, names, calls, casts,
 * lambdas, new and typeof, and keeps every other operator or delimiter as a bare token, all in one
 * flat list of ExprNode entries. _collapseNodes then folds that list in place, pass by pass in
 * precedence order, until one expression node remains or no pass can reduce it. Call arguments,
 * bracketed groups, constructor arguments and initializer items are parsed by recursive calls back
 * into Parse. Errors go to the StructNode passed in, and the index argument is left on the last
 * token the parsed construct used.
 */
using System;
using System.Collections.Generic;

namespace VelraVex
{
	 static class ParseExpressionHelper
	 {
		  // for search end of expression in init
		  public static bool GotoEndOfExpression(List<CSharpToken> li, ref int i)
		  {
				// Counts nesting so that a ',' inside brackets or generic arguments does not stop
				// the scan. '<' and opening brackets add one, and '>' and closing brackets
				// subtract one. '>>' subtracts two because two closing generic brackets can arrive
				// as one token, as in List<List<int>>.
				int level = 0;
				for (; i < li.Count; i++ )
				{
					 // A ';' ends the expression at any nesting level; i is left on the ';' or ','
					 // that stopped the scan.
					 if (li[i].IsToken(';'))
						  return true;

					 if (li[i].Val == "<")
						  level++;
					 else if (li[i].Val == ">")
						  level--;
					 else if (li[i].Val == ">>")
						  level -= 2;
					 else if (li[i].IsToken("[({"))
						  level++;
					 else if (li[i].IsToken("])}"))
						  level--;
					 else if (li[i].IsToken(',') && level == 0)
						  return true;
				}
				// The loop only leaves here once i reaches the end of the list, so this returns
				// true as well.
				return i >= li.Count;
		  }

		  #region Parse
		  /// <summary>
		  /// One entry of the flat list being reduced: a parsed expression, a bare token (operator,
		  /// bracket, comma, is, as) or a type read after is or as.
		  /// </summary>
		  class ExprNode
		  {
				/// <summary>
				/// Reducers read a node as an operand whenever Expr is set; prefix operators write
				/// their result into Expr of the token's own node, so such a node keeps Tok as
				/// well.
				/// </summary>
				public Expression Expr;
				public CSharpToken Tok;
				public ValType Typ;

				/// <summary>
				/// Shows the first field that is set, in the order Expr, Tok, Typ, or "?" when none
				/// is.
				/// </summary>
				public override string ToString()
				{
					 if (Expr != null)
						  return Expr.ToString();
					 else if (Tok != null)
						  return Tok.ToString();
					 else if (Typ != null)
						  return Typ.ToString();
					 return "?";
				}
		  }

		  /// <summary>
		  /// start use in  _init - from '=' after local variable defined
		  /// end to ';' or ')'  or '}'
		  /// </summary>
		  public static Expression Parse(List<CSharpToken> li, ref int ii, StructNode it, Expression own = null)
		  {
				// Tokens are gathered from ii into nodes until a closing token, a ',' ']' or ':'
				// outside any '[' or '?', or a plain '=' whose Oper is Undefined; the nodes are
				// then collapsed. On success ii stands on the expression's last token, so callers
				// step one further to reach the terminator. Starting past the end yields null.
				if (ii >= li.Count)
					 return null;

				// pointer operators
				if (li[ii].Typ == CSharpTokenTyp.Delim)
				 if (li[ii].Oper == NOpers.And || li[ii].Oper == NOpers.Mult)
				 {
					  // A leading '&' or '*' of Delim type is taken as a pointer operator and
					  // rejected.
					  if (it != null)
							it.AddError(string.Format("Pointer '{0}' not allowed", li[ii].Val), li[ii]);
					  return null;
				 }

				// active skipper ;-)  
				int start = ii;

				// await, remove await keyword
				if (li[ii].Val == "await")
				{
					 // The operand after await is parsed as its own expression and wrapped; the
					 // error is recorded even though the wrapper is still returned.
					 ii++;
					 var expr = ParseExpressionHelper.Parse(li, ref ii, it, own);
					 if (expr == null)
						  return null;
					 var excrwe = new AwaitExpression { Arg = expr };
					 it.AddError("Now 'await' not supported (planned in future)", li[start]);
					 return excrwe;
				}

				// expression
				var nodes = new List<ExprNode>();
				// depth rises on '[' and '?' and falls on ']' and ':', so a ',' ']' or ':' inside
				// an index or a conditional does not end the expression. The end check runs before
				// the update, so in a ? b : c the ':' is seen at depth 1 and kept.
				int depth = 0;
				for (int i = start; i < li.Count; i++)
				{
					 // check ending ...
					 if (
						  li[i].IsToken(";}){")
						  || (li[i].IsToken(",]:") && depth <= 0)
						  || (li[i].IsToken('=') && li[i].Oper == NOpers.Undefined)
						  )
						  break;

					 // _parseSimple works on its own copy ind2, so when it recognises nothing, i
					 // still points at the token to handle below as an operator or delimiter.
					 int ind = i, ind2 = i;
					 Expression nexpr = null;
					 try
					 {
						  // Any exception from operand parsing is reported on the current token
						  // and ends the whole parse with null.
						  nexpr = _parseSimple(li, ref ind2, it, own);
					 }
					 catch (Exception ex)
					 {
						  it.AddError(string.Format("FATAL ERROR: {0}", ex.ToString()), li[i]);
						  return null;
					 }

					 // simple expression
					 if (nexpr != null)
					 {
						  // Operands that did not set an owner get the enclosing expression passed
						  // in as own.
						  if (nexpr.Owner == null)
								nexpr.Owner = own;

						  // Both indices move to the operand's last token; the loop's i++ then
						  // steps to the first token after it.
						  i = ii = ind2;
						  nodes.Add(new ExprNode { Expr = nexpr });

						  // pointer type
						  if (nexpr is ExpressionType && li[ind2].Oper == NOpers.Mult)
						  {
								// When the last token consumed for a type carries the Mult
								// operator, that token is also added as a node after the type.
								nodes.Add(new ExprNode { Tok = li[ind2] });
						  }
					 }
					 else
					 {
						  // sub expression
						  if (li[i].IsToken('['))
								depth++;
						  else if (li[i].IsToken(']'))
								depth--;
						  else if (li[i].Val == "?")
								depth++;
						  else if (li[i].Val == ":")
								depth--;

						  // Any token with an operator or of Delim type becomes a bare token node
						  // for the reducers. ii follows it, so that token counts as consumed.
						  if (li[i].Oper != NOpers.Undefined || li[i].Typ == CSharpTokenTyp.Delim)
						  {
								// oper
								ii = i;
								nodes.Add(new ExprNode { Tok = li[i] });
						  }
						  else if (li[i].Val == "is" || li[i].Val == "as")
						  {
								// The is or as keyword becomes a token and the type after it a Typ
								// node; if no type can be read the loop stops and the collapse
								// runs on what was gathered.
								nodes.Add(new ExprNode { Tok = li[i] });
								// type1
								i++;
								ii = i;
								var t = ParseValueTypeHelper.Parse(li, ref ii, it, ParseValueTypeHelper.Param.Second);
								if (t == null)
									 break;
								i = ii;
								nodes.Add(new ExprNode { Typ = t });
						  }
						  else if (li[i].Val == "sizeof" && i + 3 < li.Count && li[i + 1].IsToken('('))
						  {
								// sizeof(TYPE) ~> 
								// sizeof(bool)   --> 1
								// sizeof(byte)   --> 1
								// sizeof(sbyte)  --> 1
								// sizeof(char)   --> 2
								// sizeof(short)  --> 2
								// sizeof(ushort) --> 2
								// sizeof(int)    --> 4
								// sizeof(uint)   --> 4
								// sizeof(float)  --> 4
								// sizeof(long)   --> 8
								// sizeof(ulong)  --> 8
								// sizeof(double) --> 8

								int ind3 = i + 2;
								// Sizes are fixed per scalar system type. For sizeof(int), the
								// type is read from i + 2 and len becomes 4. The whole call is
								// replaced by the int constant "4", with i and ii on the ')'.
								var type = ParseValueTypeHelper.Parse(li, ref ind3, it, ParseValueTypeHelper.Param.Test);
								int len = 0;
								if (type != null && type.IsSystem && type.IsScalar)
								{
									 if (type.IsBoolean || type.Real.Name == "byte" || type.Real.Name == "sbyte")
										  len = 1;
									 else if (type.Real.Name == "short" || type.Real.Name == "ushort" || type.Real.Name == "char")
										  len = 2;
									 else if (type.Real.Name == "int" || type.Real.Name == "uint" || type.Real.Name == "float")
										  len = 4;
									 else if (type.Real.Name == "long" || type.Real.Name == "ulong" || type.Real.Name == "double")
										  len = 8;
								}

								// The ')' must follow the type directly; types that are not scalar
								// system types keep len 0 and are reported.
								if (len > 0 && ind3 + 1 < li.Count && li[ind3 + 1].IsToken(')'))
								{
									 // ok
									 nodes.Add(new ExprNode { Expr = new ExpressionConstant(len.ToString(), "int") });
									 ii = i = ind3 + 1;
								}
								else
								{
									 it.AddError("sizeof(...) not supported for this type" + li[ind], li[ind]);
									 return null;
								}
						  }
						  else
						  {
								// A token that is neither an operand nor an operator stops the
								// parse with null.
								it.AddError("Unknown expression construction: " + li[ind].ToString(), li[ind]);
								return null;
						  }
					 }
				}

				_collapseNodes(nodes, it);

				// Success needs exactly one node left and holding an expression; leftover tokens
				// or a lone type end in "Bad expression".
				if (nodes.Count == 1 && nodes[0].Expr != null)
				{
					 if (own != null)
						  nodes[0].Expr.Owner = own;
					 // The single expression gets its owner once more and is passed through
					 // Correct before it is returned.
					 return _correct(nodes[0].Expr, it);
				}

				it.AddError("Bad expression", li[start]);
				return null;
		  }

		  /// <summary>
		  /// Returns whatever Correct yields, which may replace e.
		  /// </summary>
		  private static Expression _correct(Expression e, IStructNode it)
		  {
				e = e.Correct(it);
				return e;
		  }

		  private static void _collapseNodes(List<ExprNode> nodes, StructNode own)
		  {
				// Each round first strips parentheses around a single expression. It then tries
				// the tight-binding group: indexing, member access, postfix ++ and --, casts and
				// prefix operators. If any of those reduces, the round restarts, so they finish
				// before binary operators are tried; otherwise all binary passes run once in
				// precedence order. A round with no reduction stops the loop, leaving several
				// nodes for Parse to reject.
				while (nodes.Count > 1)
				{
					 #region () ~> Expr
					 // A ( Expr ) triple loses both brackets, leaving the expression in its place.
					 bool wasreduce = false;
					 for (int i = 0; i < nodes.Count - 2; i++)
					 {
						  if (nodes[i].Tok != null && nodes[i].Tok.IsToken('(') &&
								nodes[i + 1].Expr != null && nodes[i + 2].Tok != null && nodes[i + 2].Tok.IsToken(')')
								)
						  {
								nodes.RemoveAt(i + 2);
								nodes.RemoveAt(i);
								wasreduce = true;
						  }
					 }
					 if (wasreduce)
						  continue;
					 #endregion

					 // Because of the short-circuit ||, only the first of these that reduces runs
					 // in a round.
					 if (_processArray(nodes, own)
						  || _processPoint(nodes, own)
						  || _processOper(nodes, own, 1, NOpers.MinusMinusBefore, NOpers.PlusPlusBefore)
						  || _processCasts(nodes, own)
						  || _processOperBefore(nodes, own))
						  continue;

					 // Each pass scans the whole list, so in a + b * c the Mult pass folds b * c
					 // before the Plus pass sees a + X. Passes with max 100 may gather chains of
					 // one operator, and passes with max 2 build strictly binary nodes.
					 if (_processOper(nodes, own, 100, NOpers.Mult, NOpers.Div, NOpers.Mod))
						  wasreduce = true;
					 if (_processOper(nodes, own, 100, NOpers.Plus, NOpers.Minus))
						  wasreduce = true;
					 if (_processOper(nodes, own, 2, NOpers.Lshift, NOpers.Rshift))
						  wasreduce = true;
					 if (_processOper(nodes, own, 2, NOpers.Le, NOpers.Ge, NOpers.Lt, NOpers.Gt))
						  wasreduce = true;
					 if (_processIsAs(nodes, own))
						  wasreduce = true;
					 if (_processOper(nodes, own, 2, NOpers.Eq, NOpers.Noteq))
						  wasreduce = true;
					 if (_processOper(nodes, own, 100, NOpers.Bitand))
						  wasreduce = true;
					 if (_processOper(nodes, own, 100, NOpers.Bitxor))
						  wasreduce = true;
					 if (_processOper(nodes, own, 100, NOpers.Bitor))
						  wasreduce = true;
					 if (_processOper(nodes, own, 100, NOpers.And))
						  wasreduce = true;
					 if (_processOper(nodes, own, 100, NOpers.Or))
						  wasreduce = true;
					 if (_processOper(nodes, own, 100, NOpers.QQ))
						  wasreduce = true;
					 if (_processQQ(nodes, own))
						  wasreduce = true;
					 // Plain assignment is folded after every other operator, and compound
					 // assignments such as "+=" after that; a round in which none of the passes
					 // reduced breaks out of the loop.
					 if (_processOperatorEqual(nodes, own))
						  wasreduce = true;

					 // compound assignment
					 if (_processOper(nodes, own, 2, NOpers.OperatorEq))
						  wasreduce = true;

					 // oper not found
					 if (!wasreduce)
						  break;
				}
		  }

		  /// <summary>
		  /// First collapses the contents of each bracket on its own. It then turns Expr '[' index
		  /// {',' index} ']' into an ExpressionArray, whose Index field holds the expression being
		  /// indexed and whose slots hold the indices.
		  /// </summary>
		  private static bool _processArray(List<ExprNode> nd, StructNode own)
		  {
				// index of array
				bool res = false;
				for (int i = 0; i < nd.Count; i++)
					 if (nd[i].Tok != null && nd[i].Tok.IsToken('['))
					 {
						  // The scan stops at the first ']' after the '['.
						  int end, inner = 1;
						  for (end = i + 1; end < nd.Count; end++)
						  {
								if (nd[end].Tok != null && nd[end].Tok.IsToken('['))
								{
									 inner++;
								}
								else if (nd[end].Tok != null && nd[end].Tok.IsToken(']'))
								{
									 inner--;
									 break;
								}
						  }
						  // Only contents of two or more nodes are collapsed; the sub-list taken
						  // includes the ']', so the closing bracket returns together with the
						  // reduced nodes.
						  if (end > i + 2)
						  {
								// [index]
								var nodes = new List<ExprNode>();
								for (int ii = i + 1; ii <= end; ii++)
									 nodes.Add(nd[ii]);
								nd.RemoveRange(i + 1, nodes.Count);
								_collapseNodes(nodes, own);

								nd.InsertRange(i + 1, nodes);
						  }
					 }


				// array
				for (int i = 0; i < nd.Count - 2; i++)
				 if (nd[i].Expr != null && nd[i + 1].Tok != null && nd[i + 1].Tok.IsToken('[') && nd[i + 2].Expr != null)
				 {
					  // Trace for a [ 1 , 2 ]: ii visits 1 (slot 0), the ',', 2 (slot 1) and stops
					  // on the ']' at i + 5.
					  var ex = new ExpressionArray();
					  int ii, n = 0;
					  for (ii = i + 2; ii < nd.Count - 1; ii++)
					  {
							if (nd[ii].Expr == null)
								 break;
							// Each index expression is written to the next slot, so
							// comma-separated indices keep their order.
							ex[n++] = nd[ii].Expr;
							ii++;
							if (nd[ii].Tok == null || !nd[ii].Tok.IsToken(','))
								 break;
					  }
					  // Only a closed index list is reduced; otherwise the nodes stay for later
					  // rounds.
					  if (ii < nd.Count && nd[ii].Tok != null && nd[ii].Tok.IsToken(']'))
					  {
							// array
							ex.Index = nd[i].Expr;
							nd[i].Expr = ex;

							// Removes the ii - i nodes from '[' through ']', five in the trace
							// above, so the ExpressionArray alone remains at i.
							nd.RemoveRange(i + 1, ii - i);
							res = true;
							// Stepping back rechecks the same position, so a[1][2] folds its
							// second index onto the first result.
							i--;
					  }
				 }

				return res;
		  }

		  private static bool _processPoint(List<ExprNode> nd, StructNode own)
		  {
				bool wasreduce = false;
				for (int i = 0; i < nd.Count - 2; i++)
				{
					 // left.right
					 if (nd[i].Expr != null && nd[i + 1].Tok != null && nd[i + 1].Tok.IsToken('.') && nd[i + 2].Expr != null)
					 {
						  // ExpressionPoint
						  var expr = new ExpressionPoint();
						  // Expr '.' Expr folds left to right and rechecks the same place, so
						  // a.b.c becomes (a.b).c.
						  expr.Left = nd[i].Expr;
						  expr.Right = nd[i + 2].Expr;

						  nd[i].Expr = expr;
						  nd.RemoveAt(i + 2);
						  nd.RemoveAt(i + 1);
						  wasreduce = true;
						  i--;
						  continue;
					 }
					 // type of full name
					 if (nd[i].Typ != null && nd[i].Typ.Real != null && nd[i + 1].Tok != null && nd[i + 1].Tok.IsToken('.') && (nd[i + 2].Expr as ExpressionVar) != null)
					 {
						  // A type node followed by '.' and a name is replaced by the nested type
						  // of that name when FindSubtype returns a UType; otherwise the nodes
						  // stay.
						  var tp = TypeHelper.FindSubtype(nd[i].Typ.Real, (nd[i + 2].Expr as ExpressionVar).Name, 0, 0);
						  if (tp is UType)
						  {
								nd[i].Typ = new ValType { Real = tp };
								nd.RemoveAt(i + 2);
								nd.RemoveAt(i + 1);
								wasreduce = true;
								i--;
								continue;
						  }
					 }
				}
				return wasreduce;
		  }

		  private static bool _processCasts(List<ExprNode> nd, StructNode own)
		  {
				bool wasreduce = false;
				// type casts
				for (int i = nd.Count - 2; i >= 0; i--)
				{
					 // The scan runs right to left so nested casts bind inside out. In
					 // (int)(long)x the long cast takes x first, and the int cast then takes that
					 // cast, which no longer waits for an operand. A cast waits while its Arg is
					 // null.
					 if (nd[i].Expr is ExpressionTotype && (nd[i].Expr as ExpressionTotype).Arg == null && nd[i + 1].Expr != null)
					 {
						  (nd[i].Expr as ExpressionTotype).Arg = nd[i + 1].Expr;
						  nd.RemoveAt(i + 1);
						  wasreduce = true;
					 }
				}
				return wasreduce;
		  }

		  private static bool _processIsAs(List<ExprNode> nd, StructNode own)
		  {
				bool wasreduce = false;
				// is/as typecheck
				for (int i = 0; i < nd.Count - 2; i++)
				 if (nd[i].Expr != null && nd[i + 1].Tok != null)
				 {
					  if (nd[i + 1].Tok.Val == "is" || nd[i + 1].Tok.Val == "as")
					  {
							if (nd[i + 2].Typ != null)
							{
								 // Expr is/as Type becomes an ExpressionTotype. An is test has
								 // type bool, and an as result has the target type; i-- rechecks
								 // the position for chains.
								 var exprx = new ExpressionTotype(nd[i + 2].Typ);
								 exprx.Oper = nd[i + 1].Tok.Val == "as" ? ExpressionTotype.TTOper.As : ExpressionTotype.TTOper.Is;
								 exprx.Arg = nd[i].Expr;
								 nd[i].Expr = exprx;
								 nd.RemoveAt(i + 2);
								 nd.RemoveAt(i + 1);
								 if (exprx.Oper == ExpressionTotype.TTOper.Is)
									  exprx.ValTyp = new ValType("bool");
								 else
									  exprx.ValTyp = exprx.ToType;
								 wasreduce = true;
								 i--;
							}
					  }
				 }
				return wasreduce;
		  }

		  private static bool _processQQ(List<ExprNode> nd, StructNode own)
		  {
				// Matches Cond ? Var1 : Var2 as five nodes, scanning right to left. In a ? b : c ?
				// d : e, the right conditional c ? d : e folds first and then becomes the else
				// part of the outer one.
				bool wasreduce = false;
				// check last - QQ
				for (int i = nd.Count - 5; i >= 0; i--)
				 if (nd[i].Expr != null && nd[i + 1].Tok != null && nd[i + 1].Tok.IsToken('?') && nd[i + 2].Expr != null && nd[i + 3].Tok != null && nd[i + 3].Tok.IsToken(':') && nd[i + 4].Expr != null)
				 {
					  // ?
					  var exq = new ExpressionQuestion();
					  exq.Cond = nd[i].Expr;
					  exq.Var1 = nd[i + 2].Expr;
					  exq.Var2 = nd[i + 4].Expr;
					  nd[i].Expr = exq;
					  wasreduce = true;

					  // The four nodes after the condition are removed, leaving the
					  // ExpressionQuestion at i.
					  nd.RemoveRange(i + 1, 4);
				 }
				return wasreduce;
		  }

		  // oper2, minus is unary minus
		  static bool _processOperBefore(List<ExprNode> nd, StructNode own)
		  {
				// Folds prefix operators onto the expression that follows. MinusMinusBefore,
				// PlusPlusBefore, Bitnot and Not always count as prefix here; Plus and Minus count
				// only under the rule below.
				bool res = false;
				for (int i = 0; i < nd.Count - 1; i++)
				 if (nd[i + 1].Expr != null && nd[i].Tok != null && nd[i].Tok.Oper != NOpers.Undefined)
				 {
					  // '+' and '-' are prefix only at the start of the list or after a node with
					  // no expression (or a cast still waiting for its operand), so "a - b" stays
					  // binary while "a * -b", "(int)-b" and "-b" become unary.
					  if (nd[i].Tok.Oper == NOpers.MinusMinusBefore ||
							nd[i].Tok.Oper == NOpers.PlusPlusBefore ||
							nd[i].Tok.Oper == NOpers.Bitnot ||
							nd[i].Tok.Oper == NOpers.Not ||
							((nd[i].Tok.Oper == NOpers.Plus || nd[i].Tok.Oper == NOpers.Minus) && (i == 0 || nd[i - 1].Expr == null ||
							  (nd[i - 1].Expr is ExpressionTotype && (nd[i - 1].Expr as ExpressionTotype).Arg == null))))
					  {
							// a4 minus
							if (nd[i + 1].Expr is ExpressionConstant)
							{
								 // A constant operand is changed in place instead of being
								 // wrapped: a prefix '+' is dropped and a prefix '-' is written
								 // into the text, so - 5 becomes the constant "-5".
								 var ecs = nd[i + 1].Expr as ExpressionConstant;
								 // skip plus
								 if (nd[i].Tok.Oper == NOpers.Plus)
								 {
									  nd.RemoveAt(i);
									  i--;
									  continue;
								 }
								 // correct constant
								 else if (nd[i].Tok.Oper == NOpers.Minus && !string.IsNullOrEmpty(ecs.Val) && ecs.Val[0] != '-')
								 {
									  // A constant whose text already starts with '-' is not
									  // folded and gets a unary operator node below.
									  ecs.Val = "-" + ecs.Val;
									  nd.RemoveAt(i);
									  i--;
									  continue;
								 }
							}

							// Any other operand is wrapped in a one-argument ExpressionOper stored
							// into the token's node; i-- keeps the scan at the same place.
							ExpressionOper ex = new ExpressionOper { Typ = nd[i].Tok.Oper };
							ex[0] = nd[i + 1].Expr;
							nd.RemoveAt(i + 1);
							nd[i].Expr = ex;
							i--;
							res = true;
					  }
				 }
				return res;
		  }

		  static bool _processOperatorEqual(List<ExprNode> nd, StructNode own)
		  {
				bool res = false;
				// Scans right to left, so a = b = c becomes a = (b = c).
				for (int i = nd.Count - 2; i >= 0; i--)
				{
					 if (nd[i].Expr != null && nd[i + 1].Tok != null && nd[i + 1].Tok.Oper == NOpers.OperatorEq && nd[i + 2].Expr != null)
					 {
						  // link
						  var ex = new ExpressionOper { Typ = NOpers.OperatorEq };
						  ex[0] = nd[i].Expr;
						  ex[1] = nd[i + 2].Expr;
						  nd.RemoveAt(i + 2);
						  nd.RemoveAt(i + 1);
						  nd[i].Expr = ex;
						  res = true;
					 }
				}

				return res;
		  }

		  /// <param name="max">Limit for binary(2) or multi operator(100)</param>
		  static bool _processOper(List<ExprNode> nd, StructNode own, int max, NOpers op1, NOpers op2 = NOpers.Undefined, NOpers op3 = NOpers.Undefined, NOpers op4 = NOpers.Undefined)
		  {
				// max selects the form: 1 builds a postfix node with one argument, 2 builds a
				// binary node, and larger values also append further operands joined by the same
				// operator. Scanning left to right and rechecking the same position gives left
				// association. For example, a + b - c in the Plus/Minus pass yields Minus(Plus(a,
				// b), c).
				bool wasreduce = false;
				for (int i = 0; i < nd.Count - 1; i++)
					 if (nd[i].Expr != null && nd[i + 1].Tok != null && nd[i + 1].Tok.Oper != NOpers.Undefined)
					 {
						  var op = nd[i + 1].Tok.Oper;
						  // In the OperatorEq pass, any operator whose flags include all OperatorEq bits
						  // also matches, which gathers compound assignments such as "+=" into the
						  // same pass.
						  if (op == op1 || op == op2 || op == op3 || op == op4 || (op1 == NOpers.OperatorEq && (op & NOpers.OperatorEq) == NOpers.OperatorEq))
						  {
								// post-
								if (op == NOpers.PlusPlusBefore)
									 op = NOpers.PlusPlusAfter;
								else if (op == NOpers.MinusMinusBefore)
									 op = NOpers.MinusMinusAfter;

								// A ++ or -- that follows an operand is postfix, so it has been
								// switched to its After form by now; the left operand becomes
								// argument 0.
								var ex = new ExpressionOper { Typ = op };
								ex[0] = nd[i].Expr;

								// -1 ~ -1
								if (max == 1)
								{
									 // Postfix case: the operator token is removed, and the
									 // operand's node now holds the one-argument node.
									 nd.RemoveAt(i + 1);
									 nd[i].Expr = ex;
									 i--;
									 wasreduce = true;
									 continue;
								}

								// a + b
								if (i + 2 < nd.Count && nd[i + 2].Expr != null)
								{
									 ex[1] = nd[i + 2].Expr;
									 nd.RemoveAt(i + 2);
									 nd.RemoveAt(i + 1);
									 nd[i].Expr = ex;
									 i--;
									 wasreduce = true;

									 // a + b + ...
									 if (max > 2)
										  for (int j = i + 2; j + 1 < nd.Count; j--)
										  {
												// Trace for a + b + c: the first pair becomes
												// Plus(a, b). With j = 1, the '+' and c are then
												// seen and c is appended as argument 2, leaving one
												// node.
												if (nd[j].Tok == null || nd[j].Tok.Oper != op || nd[j + 1].Expr == null)
													 break;
												ex[ex.ArgsCount] = nd[j + 1].Expr;
												nd.RemoveAt(j + 1);
												nd.RemoveAt(j);
										  }
								}
						  }
					 }

				return wasreduce;
		  }

		  #endregion

		  #region _parseSimple

		  /// <summary>
		  /// Create constant or call or var
		  /// </summary>
		  /// <param name="i">changable</param>
		  static Expression _parseSimple(List<CSharpToken> li, ref int i, StructNode it, Expression own)
		  {
				// Recognises one operand starting at i and leaves i on its last token; null means
				// the token starts no operand, and Parse treats it as an operator or fails. The
				// checks run in a fixed order, so a name that parses as a linked type wins over a
				// call or variable unless '(' follows it.
				if (i >= li.Count)
					 return null;
				int start = i;

				// constants
				if (li[i].IsConstant)
				{
					 // Constant tokens go through TryParseLexem; a constant it cannot type yields
					 // null.
					 var cs = TryParseLexem(li[i], it);
					 if (cs == null)
						  return null;
					 return cs;
				}

				// string with $
				if (li[i].IsToken('$') && i + 1 < li.Count && li[i + 1].Typ == CSharpTokenTyp.String)
				{
					 // A $ followed by a string gives the string constant marked StringWithDollar,
					 // with i moved onto the string token.
					 var expr = TryParseLexem(li[i + 1], it);
					 if (expr is ExpressionConstant)
					 {
						  (expr as ExpressionConstant).StringWithDollar = true;
						  i++;
						  return expr;
					 }
				}

				// type
				if (li[start].Typ == CSharpTokenTyp.Keyword || li[start].Typ == CSharpTokenTyp.Name)
				{
					 // type check
					 int ind3 = start;
					 string srcname = li[start].Val;
					 // Test mode probes for a type. It is accepted only when linked and not
					 // directly followed by '(', which is left to the call checks below.
					 var vtype = ParseValueTypeHelper.Parse(li, ref ind3, it, ParseValueTypeHelper.Param.Test);
					 if (vtype != null && !vtype.IsUnlinked &&
						 (ind3 + 1 >= li.Count || !li[ind3 + 1].IsToken('(')) // not (
						 )
					 {
						  // type ...
						  i = ind3;
						  // name
						  if (vtype.ArrayDim == 0 && vtype.GenArgs.Count == 0 && srcname.IndexOf('.') < 0 && i == start)
						  {
								// A lone plain name that parses as a type but also resolves as a
								// variable in scope is read as that variable.
								var vr1 = Global.Linker.SearchVar(vtype.BaseName, null, it);
								if (vr1 != null)
								{
									 // var
									 return new ExpressionVar { Name = srcname };
								}
						  }
						  // sure variable type!
						  return new ExpressionType { ValTyp = vtype };
					 }
				}

				// point
				if (li[start].Val.IndexOf('.') > 0)
					 ParseTokenHelper.SplitPoint(li, start, -1);

				// skips ( ) type cast
				if (li[start].IsToken('('))
				{
					 int ind2;
					 ind2 = start + 1;
					 // A (Type) with a linked type and at least two tokens after the type's last
					 // token is a cast; its Arg stays null until _processCasts gives it the next
					 // operand.
					 var vt = ParseValueTypeHelper.Parse(li, ref ind2, it, ParseValueTypeHelper.Param.Test);
					 if (vt != null && ind2 + 2 < li.Count && li[ind2 + 1].IsToken(')') && !vt.IsUnlinked)
					 {
						  // cast
						  var exprtt = new ExpressionTotype(vt);
						  exprtt.Oper = ExpressionTotype.TTOper.Cast;
						  i = ind2 + 1;
						  return exprtt;
					 }

					 // lambda - (params) => expr
					 ind2 = start;
					 // Otherwise, if the matching ')' is followed by '=' and '>', the brackets
					 // hold lambda parameters.
					 if (ParseTokenHelper.GotoCloseToken(li, ref ind2) && ind2 + 3 < li.Count && li[ind2 + 1].IsToken('=') && li[ind2 + 2].IsToken('>'))
					 {
						  var lam = new ExpressionLambda(it);
						  // params
						  for (int ii = start + 1; ii < ind2; ii++, ii++)
						  {
								// Parameters sit at every second token with ',' between them; a
								// parameter followed by ',' or ')' is untyped.
								var vr = new OperatorVar(it);
								lam.StructLambda.Params.Add(vr);
								if (li[ii + 1].IsToken(',') || li[ii + 1].IsToken(')'))
								{
									 // var
									 vr.Name = li[ii].Val;
								}
								else
								{
									 // typed name
									 int ind3 = ii;
									 // A typed parameter reads its type, then takes the name from
									 // the token after the type; the for step then moves past the
									 // name and its ','.
									 var vt3 = ParseValueTypeHelper.Parse(li, ref ind3, it, ParseValueTypeHelper.Param.Second);
									 if (vt3 == null)
										  return null;
									 vr.ValTyp = vt3;
									 ii = ind3 + 1;
									 vr.Name = li[ii].Val;
								}
								// Anything but ',' after a parameter ends the list.
								if (!li[ii + 1].IsToken(','))
									 break;
						  }

						  // body
						  i = ind2 + 3;
						  // i moves past '=>' to the first body token.
						  return _parseLambdaBody(lam, li, ref i, it);
					 }

					 // skips ( ) 
					 int ind1 = start + 1;
					 // Any other bracket is a grouped sub-expression, parsed with the Bracket node
					 // as owner; i ends on the ')'.
					 var exprx = new ExpressionOper { Typ = NOpers.Bracket };
					 exprx.Owner = own;
					 // remove ( )
					 var expr1 = ParseExpressionHelper.Parse(li, ref ind1, it, exprx);
					 if (expr1 == null)
						  return null;
					 exprx.ValTyp = expr1.ValTyp;
					 exprx[0] = expr1;
					 i = ind1 + 1;
					 return exprx;
				}

				// lambda
				if (li[start].Typ == CSharpTokenTyp.Name && i + 4 < li.Count && li[start + 1].IsToken('=') && li[start + 2].IsToken('>'))
				{
					 // A name followed by '=' and '>' is a one-parameter lambda without brackets.
					 var lam = new ExpressionLambda(it);
					 var vr = new OperatorVar(it) { Name = li[start].Val };
					 lam.StructLambda.Params.Add(vr);
					 // expr
					 i = start + 3;
					 return _parseLambdaBody(lam, li, ref i, it);
				}

				// lambda2
				if (li[start].Val == "delegate" && i + 4 < li.Count && li[start + 1].IsToken('('))
				{
					 // An anonymous delegate: each parameter must be typed, and a missing ')'
					 // after the list is an error.
					 var lam = new ExpressionLambda(it);
					 int ind2 = start + 2;

					 // params
					 for (ind2 = start + 2; ind2 < li.Count - 1; ind2++)
					 {
						  var vr = new OperatorVar(lam.StructLambda);
						  lam.StructLambda.Params.Add(vr);
						  // typed name
						  var vt = ParseValueTypeHelper.Parse(li, ref ind2, it, ParseValueTypeHelper.Param.Second);
						  if (vt == null)
								return null;
						  vr.ValTyp = vt;
						  // ind2 steps from the type's last token to the name, then to the ',' or
						  // ')'.
						  ind2++;
						  vr.Name = li[ind2].Val;
						  ind2++;
						  if (!li[ind2].IsToken(','))
								break;
					 }
					 if (ind2 >= li.Count || !li[ind2].IsToken(')'))
					 {
						  it.AddError("Bad inline delegate definition", li[start]);
						  return null;
					 }

					 // body
					 i = ind2 + 1;
					 return _parseLambdaBody(lam, li, ref i, it);
				}

				// default
				if (li[start].Val == "default" && i + 3 < li.Count && li[start + 1].IsToken('(') && li[start + 2].Typ == CSharpTokenTyp.Name && li[start + 3].IsToken(')'))
				{
					 // default(Name) becomes an ExpressionNew flagged IsDefault with the named
					 // type linked; only a single name token inside the brackets is accepted.
					 var exd = new ExpressionNew { ValTyp = new ValType(li[start + 2].Val) };
					 exd.IsDefault = true;
					 exd.ValTyp.Link(it, false);
					 i = start + 3;
					 return exd;
				}

				// typeof
				if (li[start].Val == "typeof" && i + 3 < li.Count && li[start + 1].IsToken('(') && li[start + 2].Typ == CSharpTokenTyp.Name && li[start + 3].IsToken(')'))
				{
					 // typeof(Name) has the result type Type and keeps the named type in SrcType;
					 // i ends on the ')'.
					 var extypeof = new ExpressionTypeof { ValTyp = new ValType("Type"), SrcType = new ValType { BaseName = li[start + 2].Val } };
					 extypeof.ValTyp.Link(it, false);
					 extypeof.SrcType.Link(it, false);
					 i = start + 3;
					 return extypeof;
				}

				// method
				if (li[start].Typ == CSharpTokenTyp.Name || li[start].Val == "base" || li[start].Val == "this" || li[start].Val == "unchecked" || li[start].Val == "checked")
				{
					 // A call: a name, this, base, checked or unchecked followed by '(' or by
					 // generic arguments and '('.
					 ExpressionMethod em = null;

					 if (start + 2 < li.Count && li[start + 1].IsToken('('))
					 {
						  // F(
						  em = new ExpressionMethod() { Name = li[start].Val };
						  i = start + 2;
					 }
					 else if (start + 2 < li.Count && li[start + 1].IsToken('<'))
					 {
						  // F<ttt>(
						  int ind2 = start + 1;
						  // Generic arguments are accepted only when the closing '>' is followed
						  // by '(' and lies fewer than 30 tokens after the name; each argument
						  // must parse and link.
						  if (ParseTokenHelper.GotoCloseToken(li, ref ind2) && ind2 + 1 < li.Count && li[ind2 + 1].IsToken('(') && ind2 - start < 30)
						  {
								em = new ExpressionMethod() { Name = li[start].Val };
								// Each argument ends on its last token; the step passes the ',' after it.
								for (int ii = start + 2; ii < ind2; ii += 2)
								 {
									  // gen arg
									  var at = ParseValueTypeHelper.Parse(li, ref ii, it, ParseValueTypeHelper.Param.Test);
									  if (at != null)
									  {
											em.GenArgs.Add(new GenericArgument(em) { ValTyp = at });
											at.Link(it, true);
											if (at.IsUnlinked)
											{
												 // A failed generic argument clears em, so the token
												 // falls through to the variable check below.
												 em = null;
												 break;
											}
									  }
									  else
									  {
											em = null;
											break;
									  }
								 }

								// skip <>
								if (em != null)
									 i = ind2 + 2;
						  }
					 }

					 if (em != null)
					 {
						  // Reads arguments until ')'. Each may start with out or ref and is
						  // parsed by Parse with the call as owner.
						  while (i < li.Count)
						  {
								if (li[i].IsToken(')'))
									 break;

								bool isout = false, isref = false;
								// out arg
								if (li[i].Val == "out")
								{
									 isout = true;
									 i++;
								}
								else if (li[i].Val == "ref")
								{
									 isref = true;
									 i++;
								}

								// parameter
								int ii = i;
								// After Parse, ii is on the argument's last token; the i++ below
								// reaches the ',' or ')'.
								var expr = ParseExpressionHelper.Parse(li, ref ii, it, em);
								if (expr == null)
									 return null;
								i = ii;

								var mcn = new MethodArgument(em) { Value = expr, IsRef = isref, IsOut = isout };
								em[em.ArgsCount] = mcn;


								// ,                        
								i++;
								bool ok1 = li[i].IsToken(',');
								if (!ok1)
								{
									 bool ok2 = li[i].IsToken(')');
									 if (ok2)
										  break;
									 else
									 {
										  it.AddError("Unknown token in method", li[i]);
										  return null;
									 }
								}

								i++;
						  }

						  // If the loop stopped anywhere but a ')', an error is recorded but the
						  // call is still returned.
						  if (!li[i].IsToken(')'))
						  {
								it.AddError("Unknown token in method", li[i]);
						  }

						  // check checked
						  if (em.Name == "checked")
								it.AddWarning("Don't use checked (ignored)");
						  // checked(...) is parsed as an ordinary call and only warned about.
						  return em;
					 }
				}

				// var
				if (li[start].Typ == CSharpTokenTyp.Name || li[start].Val == "set" || li[start].Val == "get"
					 || li[start].Val == "value" || li[start].Val == "this" || li[start].Val == "base"
					 )
				{
					 // Any other name, or get, set, value, this or base, is a plain variable
					 // reference.
					 return new ExpressionVar { Name = li[i].Val };
				}

				// new
				if (li[start].Val == "new")
				{
					 // i walks from the token after new. The branches below leave it on the last
					 // token of the type, dimension list or argument list, before any initializer.
					 var exnew = new ExpressionNew();

					 // parse type
					 i = start + 1;

					 // [ ]
					 if (i + 1 < li.Count && li[i].IsToken('[') && li[i + 1].IsToken(']'))
					 {
						  // get type from vars
						  exnew.IsArray = true;
						  i++;
						  // new[] takes its type from the first variable of it when it is a
						  // VariableContainer whose first entry has a value type; otherwise ValTyp
						  // stays unset.
						  var cont = it as VariableContainer;
						  if (cont != null && cont.Vars.Count > 0 && cont.Vars[0] is IHasValueType)
								exnew.ValTyp = (cont.Vars[0] as IHasValueType).ValTyp;
					 }
					 else
					 {
						  exnew.ValTyp = ParseValueTypeHelper.Parse(li, ref i, it, ParseValueTypeHelper.Param.Second);
						  if (exnew.ValTyp == null)
								return null;
						  if (i + 2 >= li.Count)
						  {
								it.AddError("Bad new operator");
								return null;
						  }

						  // new [Dim]
						  if (exnew.ValTyp.ArrayDim > 0)
						  {
								// A type whose ArrayDim is already above zero marks an array.
								exnew.IsArray = true;
						  }
						  // new int[]{ }
						  else if (li[i + 1].IsToken('['))
						  {
								// Each dimension expression is wrapped in a cast to int and raises
								// ArrayDim by one, so new int[2, 3] gives two arguments and
								// ArrayDim 2. A "][" continues the list, as in new int[2][3].
								i += 2;
								exnew.IsArray = true;
								while (i < li.Count)
								{
									 if (li[i].IsToken(']'))
										  break;

									 var expr = ParseExpressionHelper.Parse(li, ref i, it, exnew);
									 if (expr == null)
										  return null;

									 // all is int
									 exnew[exnew.ParamsCount] = new MethodArgument((new ExpressionTotype(new ValType("int"), expr)).Correct(it));
									 exnew.ValTyp.ArrayDim++;

									 if (i + 2 > li.Count)
									 {
										  it.AddError("Bad new array", li[i]);
										  return null;
									 }
									 i++;

									 // , || ]
									 bool oki = li[i].IsToken(',');
									 if (!oki)
									 {
										  bool ok2 = li[i].IsToken(']');
										  if (ok2)
										  {
												if (i + 2 >= li.Count || !li[i + 1].IsToken('['))
													 break;
												else
													 i++;
										  }
										  else
										  {
												it.AddError("Bad new array", li[i]);
												return null;
										  }
									 }

									 i++;
								}
						  }
						  // new int() or Type(
						  else if (li[i + 1].IsToken('('))
						  {
								// Constructor arguments are parsed like call arguments, separated
								// by ',' and ended by ')'.
								i = i + 2;
								while (i < li.Count)
								{
									 if (li[i].IsToken(')'))
										  break;

									 var expr = ParseExpressionHelper.Parse(li, ref i, it, exnew);
									 if (expr == null)
										  return null;
									 // set parameter
									 exnew[exnew.ParamsCount] = new MethodArgument(expr);

									 // ok
									 i++;
									 bool ok = li[i].IsToken(',');
									 if (!ok)
									 {
										  bool ok2 = li[i].IsToken(')');
										  if (ok2)
												break;
										  else
										  {
												it.AddError("Unknown token in constructor", li[i]);
												return null;
										  }
									 }

									 i++;
								}

								if (!li[i].IsToken(')'))
								{
									 it.AddError("Unknown token in constructor", li[i]);
								}
						  }
						  else if (!li[i + 1].IsToken('{'))
						  {
								// Without '[' or '(', the type must be followed by '{'.
								it.AddError("Bad new operator", li[i]);
								return null;
						  }
					 }

					 // init
					 if (i + 1 < li.Count && li[i + 1].IsToken('{'))
					 {
						  // A following '{' starts an initializer, which is parsed into exnew.
						  i++;
						  if (!ParseNewInit(exnew, li, ref i, it))
								return null;
					 }

					 return exnew;
				}



				// keyword
				if (li[i].Typ == CSharpTokenTyp.Keyword)
				{
					 // A keyword that resolves as a variable becomes an ExpressionVar.
					 var hm = Global.Linker.SearchVar(li[i].Val, null, it);
					 if (hm != null)
					 {
						  // const
						  return new ExpressionVar { Name = li[i].Val };
					 }
				}

				return null;
		  }

		  // body delegate or expression
		  static ExpressionLambda _parseLambdaBody(ExpressionLambda lam, List<CSharpToken> li, ref int i, StructNode it)
		  {
				// A '{' body is parsed as a block into the lambda's own node; an expression body
				// is stored as raw tokens instead of being parsed here.
				int ss = i;
				i = ss;
				// body
				if (li[i].IsToken('{'))
				{
					 lam.StructLambda.Body = ParseBlockHelper.Parse1(li, ref i, lam.StructLambda);
					 if (lam.StructLambda.Body == null)
					 {
						  it.AddError("Bad lambda", li[ss]);
						  return lam;
					 }
					 return lam;
				}
				// expr
				while (i <= li.Count)
				{
					 if (i == li.Count || li[i].IsToken(';') || li[i].IsToken(')') || li[i].IsToken(','))
					 {
						  // The body ends before ';', ')' or ',', which belong to the enclosing code,
						  // or at the end of the list (the body of an outer lambda); the tokens are
						  // stored unparsed for later.
						  i--;
						  // add expr
						  var uni = new UnparsedData();
						  lam.ExprUnparsedData = uni;
						  // The stored range runs from the first body token to i, and i is left on
						  // the last body token, matching the _parseSimple convention.
						  for (int j = ss; j <= i; j++)
								uni.Tokens.Add(li[j]);
						  return lam;
					 }
					 // skip arrays, funcs, generics
					 if (li[i].IsToken('(') || li[i].IsToken('{') || li[i].IsToken('['))
						  if (!ParseTokenHelper.GotoCloseToken(li, ref i))
								break;
					 // Brackets are skipped as whole groups, so a ',' or ')' inside a call in the
					 // body does not end it; an unmatched bracket ends the scan with an error.
					 i++;
				}

				it.AddError("Bad lambda", li[ss]);
				return lam;
		  }

		  /// <summary>
		  /// Init ExpressionNew with { }
		  /// </summary>
		  public static bool ParseNewInit(ExpressionNew ne, List<CSharpToken> li, ref int i, StructNode own)
		  {
				// Starts on '{' and leaves i on the closing '}'; otherwise it records an error and
				// returns false.
				int ind = i;
				i++;
				while (i < li.Count - 1)
				{
					 if (li[i].IsToken('}'))
						  break;

					 int ii;
					 // new [] { 1, 2, 3 }
					 bool lik = ne.IsArray;
					 // new int [2] { a=3}
					 if (!lik)
						  if (li[i].Typ != CSharpTokenTyp.Name || !li[i + 1].IsToken('='))
						  {
								// Items are elements for arrays, and also for a type named List
								// when the item is not in Name '=' form; everything else must be
								// name = value.
								if (ne.ValTyp != null && ne.ValTyp.Real != null && ne.ValTyp.Real.Name == "List")
									 lik = true;
						  }

					 if (lik)
					 {
						  ii = i;
						  // Parse gets own as the node for errors; its ii ends on the item's last
						  // token.
						  var expr1 = ParseExpressionHelper.Parse(li, ref ii, own);
						  if (expr1 == null)
								break;
						  ne.ArrInit.Add(expr1);
						  expr1.Owner = ne;
					 }
					 else
					 {
						  // int bcd => new int { bcd = 3 }
						  if (li[i].Typ != CSharpTokenTyp.Name || !li[i + 1].IsToken('='))
						  {
								break;
						  }

						  // Each name = value pair is stored under the member name in Initials.
						  string name = li[i].Val;
						  ii = i + 2;
						  var expr1 = ParseExpressionHelper.Parse(li, ref ii, own);
						  if (expr1 == null)
								break;

						  ne.Initials.Add(name, expr1);
						  expr1.Owner = ne;
					 }
					 // The token after each item must be ',' to continue; a ',' followed by '}'
					 // still ends the loop cleanly.
					 i = ii + 1;
					 if (i >= li.Count || !li[i].IsToken(','))
						  break;
					 i++;
				}

				if (i >= li.Count || !li[i].IsToken('}'))
				{
					 own.AddError("Bad constructor initializer", li[ind]);
					 return false;
				}
				return true;
		  }
		  #endregion


		  /// <summary>
		  /// Maps one constant token to a typed ExpressionConstant, or to ExpressionNull for the
		  /// null keyword; other token types give null.
		  /// </summary>
		  public static Expression TryParseLexem(CSharpToken t, StructNode own)
		  {
				if (t.Val == "null" && t.Typ == CSharpTokenTyp.Keyword)
					 return new ExpressionNull();

				var exprConst = new ExpressionConstant(null, null);

				// bool
				if (t.Typ == CSharpTokenTyp.Keyword)
				{
					 if (t.Val == "true" || t.Val == "false")
					 {
						  exprConst.Val = t.Val;
						  exprConst.ValTyp = new ValType("bool");
						  return exprConst;
					 }
				}
				// char
				if (t.Typ == CSharpTokenTyp.Char)
				{
					 exprConst.Val = t.SourceVal;
					 // bell char not supported
					 if (exprConst.Val == @"'\a'")
						  exprConst.Val = @"'\u0007'";

					 exprConst.ValTyp = new ValType("char");
					 return exprConst;
				}
				// string
				if (t.Typ == CSharpTokenTyp.String)
				{
					 exprConst.Val = t.SourceVal;

					 if (exprConst.Val == null)
					 {
						  string ss = t.Val;
						  var sb = new System.Text.StringBuilder();
						  sb.Append('"');
						  char c;
						  for (int i = 0; i < ss.Length; i++)
						  {
								c = ss[i];
								if (c == '\r')
									 sb.Append("\\r");
								else if (c == '\n')
									 sb.Append("\\n");
								else if (c == '\t')
									 sb.Append("\\t");
								else if (c < 32)
									 sb.AppendFormat("\\u{0}", ((int)c).ToString("X04"));
								else
									 sb.Append(c);
						  }
						  sb.Append('"');
						  exprConst.Val = sb.ToString();
					 }

					 // bell char not supported; a "\\a" (escaped backslash, then 'a') is left alone
					 if (exprConst.Val.Contains(@"\a"))
						  exprConst.Val = System.Text.RegularExpressions.Regex.Replace(exprConst.Val, @"(?<!\\)((?:\\\\)*)\\a", @"$1\u0007");

					 exprConst.ValTyp = new ValType("string");
					 return exprConst;
				}
				// real
				if (t.Typ == CSharpTokenTyp.Real)
				{
					 exprConst.Val = t.SourceVal;
					 // A real literal is float when its text ends in F or f, otherwise double.
					 exprConst.ValTyp = new ValType(exprConst.Val.EndsWith("F", StringComparison.OrdinalIgnoreCase) ? "float" : "double");
					 return exprConst;
				}
				// int long
				if (t.Typ == CSharpTokenTyp.Int)
				{
					 exprConst.Val = t.SourceVal;
					 exprConst.ValTyp = new ValType("int");

					 // ulong, unit
					 if (exprConst.Val.IndexOf('U') > 0)
					 {
						  // A U or u anywhere after the first character is removed from the text
						  // and gives uint, unless the suffix checks below pick another type.
						  exprConst.Val = exprConst.Val.Replace("U", "");
						  exprConst.ValTyp = new ValType("uint");
					 }
					 if (exprConst.Val.IndexOf('u') > 0)
					 {
						  exprConst.Val = exprConst.Val.Replace("u", "");
						  exprConst.ValTyp = new ValType("uint");
					 }
					 // F and D suffixes count only when the text does not start with '0', so a hex
					 // literal such as 0x1F, whose digits end in F, stays int.
					 if (exprConst.Val.EndsWith("L", StringComparison.OrdinalIgnoreCase))
						  exprConst.ValTyp = new ValType("long");
					 else if (exprConst.Val.EndsWith("F", StringComparison.OrdinalIgnoreCase) && exprConst.Val[0] != '0')
						  exprConst.ValTyp = new ValType("float");
					 else if (exprConst.Val.EndsWith("D", StringComparison.OrdinalIgnoreCase) && exprConst.Val[0] != '0')
						  exprConst.ValTyp = new ValType("double");

					 return exprConst;
				}
				return null;
		  }
	 }
}
