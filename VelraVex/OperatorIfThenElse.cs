/*
 * Represents an if / else statement in the parsed tree and writes it out in several target
 * languages. The Then and Else setters make this node the parent of their blocks, and the query
 * methods mostly recurse into Condition, Then and Else in that order, adding to a shared result
 * list. Generate writes C#, JavaScript and Java directly and passes Rust, Python and PHP to helper
 * methods. The Rust and Python helpers first output the lvalue operators found in the condition,
 * then the if itself, then any post ++ / -- after it. CheckLvalNullCorrect tests whether a
 * condition can be rewritten that way.
 */
namespace VelraVex
{
using StrA = System.Collections.Generic.List<string>;
using StrT = System.String;
using XmlN = System.Xml.XmlNode;
using TRes=System.Collections.Generic.List<UType>;
using TMems=System.Collections.Generic.Dictionary<IType,System.Collections.Generic.List<IMember>>;
using UPars=GenParams;
using BldT=System.Text.StringBuilder;
using ExpC=System.Collections.Generic.List<Expression>;
using System.Collections.Generic;
using System.Text;
using UExe=Expression;
using ALst=System.Collections.Generic.List<string>;
using OpL=System.Collections.Generic.List<Operator>;
using MLst=System.Collections.Generic.List<IMember>;
using TLst=System.Collections.Generic.List<IType>;
using APair=System.Collections.Generic.Dictionary<string,string>;
using OpCont=Operator;
using EtTp=ExpressionType;
using VarC=System.Collections.Generic.List<IVariable>;
//----------------------------------------------------------------------------------
using ExpLst=System.Collections.Generic.List<Expression>;
using MembLst=System.Collections.Generic.List<IMemberMethod>;
using Exs=System.Collections.Generic.List<IType>;
//----------------------------------------------------------------------------------
//--------------------------------------------------------------------------------------------------------
// if(cond) {...} else {...}
//--------------------------------------------------------------------------------------------------------
public class OperatorIfThenElse : Operator	{
	/// <summary>
	/// Generate, the three helpers and CheckLvalNullCorrect use this without a null test, so it
	/// must be set before they run; the query methods accept null.
	/// </summary>
	public Expression Condition;
	Block m_Then;
	public Block Then {	get { return m_Then; }
		// Setting a branch also sets its Parent to this node; assigning null just clears the field
		// and leaves the old block's Parent unchanged.
		set {m_Then=value;
			if(m_Then!=null) 	m_Then.Parent=this; } }
	Block m_Else;
	public Block Else {	get { return m_Else; }
		set {m_Else=value;
			if(m_Else!=null) 	m_Else.Parent=this; } }
	//==>
	public OperatorIfThenElse(StructNode own):base(own) {
	}
	public override List<StructNode> GetChildren()
	{
		// Only the two blocks are returned; Condition is an expression, not a child node, so it is
		// never in this list.
		List<StructNode> res = new List<StructNode>();
		if (Then != null) res.Add(Then);
		if (Else != null) res.Add(Else);
		return res;
	}
	public override bool CanChangeSizeOf(Expression e)
	{
		// Only the condition is asked; the Then and Else blocks are not consulted for size
		// changes.
		if (Condition != null && Condition.CanChangeSizeOf(e)) return true;
		return false;
	}
	public override bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
	{
		// True as soon as the condition or either branch reports it can change e; the call stack
		// is passed unchanged to each of them.
		if (Condition != null && Condition.CanChangeValueOf(e, stack)) return true;
		if (Then      != null && Then.CanChangeValueOf(e, stack)     ) return true;
		if (Else      != null && Else.CanChangeValueOf(e, stack)     ) return true;
		return false;
	}	
	
	public override void GetScriptImportTypes(TRes res, IStructNode it)	{
		if (Condition != null) Condition.GetScriptImportTypes(res, it);
		if (Then != null) Then.GetScriptImportTypes(res, it);
		if (Else != null) Else.GetScriptImportTypes(res, it);
	}
	public override void GetTypesAndMembers(TMems res)	{
		if (Condition != null) Condition.GetTypesAndMembers(res);
		if (Then != null) Then.GetTypesAndMembers(res);
		if (Else != null) Else.GetTypesAndMembers(res);
	}
	public override void GetAllExpressions(ExpC res)
	{
		if (Condition != null) Condition.GetAllExpressions(res);
		if (Then != null) Then.GetAllExpressions(res);
		if (Else != null) Else.GetAllExpressions(res);
	}
	public override void GetExceptions(TLst res, MembLst mem)
	{
		if (Condition != null) Condition.GetExceptions(res, mem);
		if (Then != null) Then.GetExceptions(res, mem);
		if (Else != null) Else.GetExceptions(res, mem);
	}
	/// <summary>
	/// Only the blocks get target names; the condition is not visited here.
	/// </summary>
	public override void SetTargetNames()	{
		if (Then != null) Then.SetTargetNames();
		if (Else != null) Else.SetTargetNames();
	}
	public override bool HasContinue {
		get {
			// Condition is not inspected for continue or break; only the two blocks are.
			if (Then != null && Then.HasContinue) return true;
			if (Else != null && Else.HasContinue) return true;
			return false;
		}
	}
	public override bool HasBreak {
		get {
			if (Then != null && Then.HasBreak) return true;
			if (Else != null && Else.HasBreak) return true;
			return false;
		}
	}

	public override string ToString()	{
		StringBuilder sb = new StringBuilder();
		// A null Condition is formatted as an empty string by AppendFormat, giving "if () then ".
		sb.AppendFormat("if ({0}) then ", Condition);
		if (Then != null) sb.Append(Then.ToString());
		if (Else != null) sb.AppendFormat(" else {0}", Else.ToString());
		return sb.ToString();
	}
	public override void GetAllOperators(OpL ops){
		// The base list is filled first, then the operators nested in each branch are appended.
		base.GetAllOperators(ops);
		if (Then != null) Then.GetAllOperators(ops);
		if (Else != null) Else.GetAllOperators(ops);
	}
	//------------------------------------------------------------------
	public override void Generate(BldT res, UPars pars)
	{
		pars.OutNewline(res);
		OutComments(res, pars);
		// C#, JavaScript and Java share one form; a null Then still gets "{ }" so that the if has
		// a body.
		if (pars.Lang == TargetLang.CSharp
				|| pars.Lang == TargetLang.JS || pars.Lang == TargetLang.Java) {
			res.Append("if (");
			Condition.Generate(res, pars);
			res.Append(") ");
			if (Then == null) { res.Append("{ }"); }
			else Then.Generate(res, pars);
			if (Else != null) {
				// The else keyword always starts on a new line after the Then block.
				pars.OutNewline(res);
				res.Append("else ");
				Else.Generate(res, pars);
			}
		}
		else if (pars.Lang == TargetLang.Rust) {
			_genRust(res, pars);
		}
		else if (pars.Lang == TargetLang.Python) {
		// Python can't assign a variable inside of if(...), need to first compute this value, 
		// save it to an variable (or its expression):
		// if ($SQ([$C($GE($Self.TStk, [$Self.misc_bt]),...):
			_genPy(res, pars);
		}
		else if (pars.Lang == TargetLang.PHP) {
			_genPhp(res, pars);
		}
		else  {
			// An unsupported language produces marker text in the output rather than an exception.
			res.AppendFormat("[if-then-else] not supported in {0}", pars.Lang);
		}
	}
	//-------------------------------------------------------------------------
	public void CheckLvalNullCorrect(IFilePosition tok)
	{
		// Gathers the lvalue operators of the condition and checks them in order; the first post
		// ++ or -- reports an error and ends the loop, so no later operator is checked.
		var opes = new List<ExpressionOper>();
		Condition.GetLvalExpressions(opes, this);
		foreach(var cop in opes) {// find lvals whith need for null check:
			if (cop.Typ == NOpers.PlusPlusAfter || cop.Typ == NOpers.MinusMinusAfter) {
				AddError("Post ++\\-- not allowed in if(condition) ", tok);
				break;
			}
			// Eq operators, operators without exactly two arguments and conditions that are not an
			// ExpressionOper are not checked further.
			if (cop.Typ != NOpers.Eq && cop.ArgsCount == 2
				&& Condition is ExpressionOper) {
				var econd = new List<Expression>();
				cop[1].GetAllExpressions(econd);
				foreach(var et in econd) {
					var tp =  et as ExpressionPoint;
					if (tp != null) {
						// Example: if tp.Left is -(-x), both unary minus wrappers are removed and
						// x is what CheckIsNull is given; a warning is added and the method
						// returns at the first match.
						var left = tp.Left;
					// '-(1)' may also be subject to null check, so
						while(left is ExpressionOper && (left as ExpressionOper).Typ == NOpers.Minus
							 		&& (left as ExpressionOper).ArgsCount == 1)
							left = (left as ExpressionOper)[0];
						if ((Condition as ExpressionOper).CheckIsNull(left)) {
							AddWarning("Lvalue expression in condition can be null", tok);
							return;
						}
					}
				}
				var ff = Condition as ExpressionOper;
				// An operator that is the condition itself or its first argument passes; any other
				// must occur among the expressions of that first argument, otherwise an error is
				// added. The message shows the operator mnemonic as it is written for Python.
				if (cop != ff && cop != ff[0]) {
					econd.Clear();
					ff[0].GetAllExpressions(econd);
					if (!econd.Contains(cop)) {
						AddError($"Can't use operator '{ExpressionOper._getOperMnem(cop.Typ, TargetLang.Python)}'"
							+$" not on first argument position in condition, rewrite code!");
						return;
					}
				}
			}
		}
	}
	/// <summary>
	/// When the condition has lvalue operators, the loop looks back past trailing whitespace. If
	/// the last visible character is '}', nothing is wrapped. Otherwise the whitespace is cut, " {"
	/// is appended, and pars becomes a nested level while outpars keeps the outer one. Example: "x
	/// = 1;\n    " becomes "x = 1; {". If res is empty or all whitespace, no block is opened.
	/// </summary>
	void _genRust(BldT res, UPars pars) {
		var opes = new List<ExpressionOper>();
		Condition.GetLvalExpressions(opes, this);
		UPars outpars = null;
		if (opes.Count > 0) {
			// must generate block around with necessary expressions:
			for(int i = res.Length - 1; i >= 0; i--) {
				if (!char.IsWhiteSpace(res[i])) {
					if (res[i] == '}')
						break;
					res.Length = i + 1;
					res.Append(" {");
					outpars = pars;
					pars = outpars.CreateNext();
					pars.OutNewline(res);
					break;
				}
			}
			_outLvalsOpersBefore(opes, res, pars);
		}
		res.Append("if ");
		// The condition is written with InReturn set; then both InReturn and OutOnlyLval are
		// cleared, so the branches are written without them.
		pars.InReturn = true;
		Condition.Generate(res, pars);
		pars.OutOnlyLval = pars.InReturn = false;
		res.Append(" ");
		if (Then == null) { res.Append("{ }"); }
		else Then.Generate(res, pars);
		if (Else != null) {
			pars.OutNewline(res);
			res.Append("else ");
			Else.Generate(res, pars);
		}
		if (opes.Count > 0) {
		// for x++, x-- generate it after expression:
			foreach(var op in opes) {
				if (op.Typ == NOpers.PlusPlusAfter ||op.Typ == NOpers.MinusMinusAfter) {
					pars.OutNewline(res);
					op.GeneratePy1(res, pars);  // really -- it is used for these...
				}
			}
		}
		// The brace opened above is closed at the outer indent, after the post ++ / -- lines.
		if (outpars != null) {
			outpars.OutNewline(res);
			res.Append("}");
		}
	}
	/// <summary>
	/// Same order as the Rust helper but without an enclosing block; an empty Then becomes "pass",
	/// since Python needs a statement after the colon.
	/// </summary>
	void _genPy(BldT res, UPars pars) {
		var opes = new List<ExpressionOper>();
		Condition.GetLvalExpressions(opes, this);
		if (opes.Count > 0) {
			_outLvalsOpersBefore(opes, res, pars);
		}
		res.Append("if (");
		pars.InReturn = true;
		Condition.Generate(res, pars);
		pars.OutOnlyLval = pars.InReturn = false;
		res.Append("): ");
		if (Then == null) { res.Append("pass"); }
		else Then.Generate(res, pars);
		if (Else != null) {
			pars.OutNewline(res);
			// opes is reused for the nested condition. An elif is written only when that condition
			// has no lvalue operators: "el" plus the nested "if (" gives "elif (". The return
			// skips the post ++ / -- loop below; otherwise the nested if goes under "else:".
			if (Else.Count == 1 && Else[0] is OperatorIfThenElse) {
		// special case 'if e1: bb1 elif e2:..' instead of 'else: if'
				opes.Clear();
				(Else[0] as OperatorIfThenElse).Condition.GetLvalExpressions(opes, this);
				if (opes.Count == 0) {
					res.Append("el");
					(Else[0] as OperatorIfThenElse)._genPy(res, pars);
					return;
				}
			}
			res.Append("else: ");
			Else.Generate(res, pars);
		}
		// Each post ++ / -- is written on its own line after the whole if / else.
		if (opes.Count > 0) {
		// for x++, x-- generate it after expression:
			foreach(var op in opes) {
				if (op.Typ == NOpers.PlusPlusAfter ||op.Typ == NOpers.MinusMinusAfter) {
					pars.OutNewline(res);
					op.GeneratePy1(res, pars);  // really -- it is used for these...
					pars.OutNewline(res);
				}
			}
		}
	}
	/// <summary>
	/// No lvalue pre-pass is done here; OutOnlyLval is only cleared after the condition is written.
	/// </summary>
	void _genPhp(BldT res, UPars pars) {
		res.Append("if (");
		Condition.Generate(res, pars); // never for x++, x-- php
		pars.OutOnlyLval = false;
		res.Append(") ");
		if (Then == null) { res.Append("{ }"); }
		else Then.Generate(res, pars);
		if (Else != null) {
			pars.OutNewline(res);
			// A lone nested if is chained as "else if" through recursion, and the return skips the
			// plain else branch below.
			if (Else.Count == 1 && Else[0] is OperatorIfThenElse) {
		// special case 'if e1: bb1 elif e2:..' instead of 'else: if'
				res.Append("else ");
				(Else[0] as OperatorIfThenElse)._genPhp(res, pars);
				return;
			}
			res.Append("else ");
			Else.Generate(res, pars);
		}
	}
}
}
