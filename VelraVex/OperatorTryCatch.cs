/*
 * Represents a try / catch / finally statement and writes it in several target languages. Each
 * catch is a CatchItem holding a variable and a body; its setters and AddCatch make the try
 * statement their parent. The query methods walk the try body, the finally block and the catches,
 * although not all in the same order. PostParse may add a catch for Exception when Lang is C#, and
 * reports catches whose exception types share a target name. Generate writes Rust through
 * utils::try_catch, C#, PHP and Java natively, JavaScript as one native catch holding an
 * instanceof chain, and Python as except clauses.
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
//----------------------------------------------------------------------------------
/// <summary>
/// Statement:  try...catch...finally
/// </summary>
public class OperatorTryCatch	: Operator	{
	/// <summary>
	/// Var and Body get Owner as their Parent, not the CatchItem, so the try statement is the
	/// parent of everything in a catch.
	/// </summary>
	public class CatchItem {
		public OperatorTryCatch		Owner;
		OperatorVar					m_Var;
		Block						m_Body;
		//=>
		public CatchItem(OperatorTryCatch own) {
			Owner = own;
		}
		public OperatorVar Var {
			get { return m_Var; }
			set {
				// The value is stored first; only a non-null value is reparented.
				if ( (m_Var = value) != null)
					m_Var.Parent = Owner;
			}
		}
		public Block Body {
			get { return m_Body; }
			set {
				if ( (m_Body = value) != null)
					m_Body.Parent = Owner;
			}
		}
	}
	//----
	public Block		Body;
	//----
	List<CatchItem>	Catchs = new List<CatchItem>();
	Block			m_Finally;
	//=>
	public OperatorTryCatch(StructNode own) : base(own) {
	}
	/// <summary>
	/// The block is reparented and named "catch" before it is wrapped; the CatchItem setters then
	/// set the same parents again.
	/// </summary>
	public void AddCatch(OperatorVar ex, Block blk) {
		if (ex != null)  ex.Parent = this;
		if (blk != null) {
			blk.Parent = this;
			blk.Name = "catch";
		}
		Catchs.Add( new CatchItem(this)
			{ Var = ex, Body = blk } );
	}
	public Block Finally {
		get { return m_Finally; }
		set {
			if ( (m_Finally = value) != null)
				m_Finally.Parent = this;
		}
	}
	//=>
	public override List<StructNode> GetChildren()
	{
		List<StructNode> res = new List<StructNode>();
		if (Body != null) res.Add(Body);
		// Catch variables are not children; only catch bodies that are not null are listed,
		// between the try body and finally.
		foreach(var ci in Catchs)
			if (ci.Body != null)  
				res.Add(ci.Body);
		if (Finally != null) res.Add(Finally);
		return res;
	}
	public override void GetAllOperators(OpL ops)
	{
		base.GetAllOperators(ops);
		if (Body != null) Body.GetAllOperators(ops);
		foreach(var ci in Catchs)
			if (ci.Body != null) ci.Body.GetAllOperators(ops);
		if (Finally != null) Finally.GetAllOperators(ops);
	}
	public override void GetScriptImportTypes(TRes res, IStructNode it)	
	{
		if (Body != null) 			Body.GetScriptImportTypes(res, it);
		if (Finally != null) 		Finally.GetScriptImportTypes(res, it);
		foreach(var ci in Catchs) {
			// For each catch, the variable's own import types come first, then its real type when
			// it is a UType not yet in res, then the body's types.
			if (ci.Var  != null) 	ci.Var.GetScriptImportTypes(res, it);
			// the caught type is named in the catch test, so it is imported too
			if (ci.Var != null && ci.Var.ValTyp != null && ci.Var.ValTyp.Real is UType && !res.Contains(ci.Var.ValTyp.Real as UType))
				res.Add(ci.Var.ValTyp.Real as UType);
			if (ci.Body != null) 	ci.Body.GetScriptImportTypes(res, it);
		}
	}
	public override void GetTypesAndMembers(TMems res)	{
		if (Body != null) 			Body.GetTypesAndMembers(res);
		if (Finally != null) 		Finally.GetTypesAndMembers(res);
		foreach(var ci in Catchs) {
			if (ci.Var  != null) 	ci.Var.GetTypesAndMembers(res);
			if (ci.Body != null) 	ci.Body.GetTypesAndMembers(res);
		}
	}
	public override void GetAllExpressions(ExpC res)
	{
		if (Body != null) 			Body.GetAllExpressions(res);
		if (Finally != null) 		Finally.GetAllExpressions(res);
		foreach(var ci in Catchs) {
			if (ci.Var  != null) 	ci.Var.GetAllExpressions(res);
			if (ci.Body != null) 	ci.Body.GetAllExpressions(res);
		}
	}
	/// <summary>
	/// Note that ci.Var is read without a null test here, so every catch must have a variable by
	/// this point. The added catch gets the name e plus GetRandVal() and is appended last, so it
	/// follows the typed catches.
	/// </summary>
	public void PostParse()	{
		if (Lang == TargetLang.CSharp) {
			// add a rethrowing catch for Exception if catches exist but none catches Exception
			bool allGood_catch = false;
			foreach(var ci in Catchs)
				if (ci.Var.ValTyp != null && ci.Var.ValTyp.IsSystemName("Exception"))
					allGood_catch = true;
			if (Catchs.Count > 0 && !allGood_catch) {
				var vc = new OperatorVar(this);
				vc.ValTyp = new ValType("Exception", null);
				vc.Name = string.Format("e{0}", GetRandVal());
				var blk = new Block(this, "body");
				var thrw = new OperatorThrow(blk);
				thrw.RetVal = new ExpressionVar() { Real = vc };
				blk.Add(thrw);
				AddCatch(vc, blk);		
			}
		}
		//----
		List<ValType> sofar = new List<ValType>();
		// The loop runs from the last catch to the first and compares each system exception with
		// the later ones already in sofar. Example: catches A then B with the same target name: B
		// is stored first, then A matches it and the error names A. Each type is still stored
		// after a match.
		for(int i = Catchs.Count - 1; i >= 0 ; i--) {
			var vc = Catchs[i];
			if (vc.Var.ValTyp != null && vc.Var.ValTyp.IsSystem 
					&& vc.Var.ValTyp.Real.Name.EndsWith("Exception")) {
				var tgc = (vc.Var.ValTyp.Real as SType).GetTargetName(Lang, false);
			// report duplicates:
				foreach(var s in sofar) {
					var ts = (s.Real as SType).GetTargetName(Lang, false);
					if (tgc == ts) {
						AddError($"Target exception '{vc.Var.ValTyp.Real.Name}' is equivalent " 
							+$"with '{s.Real.Name}' ({tgc}) in {Lang} - remove this catch");
						break;
					}
				}
				sofar.Add(vc.Var.ValTyp);
			}
		}
	}
	
	public override void GetExceptions(TLst res, MembLst mem)
	{
		// Exceptions from the try body are collected unless a catch takes every Exception; the
		// finally and catch bodies always contribute.
		if (Finally != null)  Finally.GetExceptions(res, mem);
		// Any catch of Exception, in any position, sets catchAll; every catch body is visited
		// either way.
		bool catchAll = false;
		foreach(var ci in Catchs) {
			if (ci.Var.ValTyp != null && ci.Var.ValTyp.IsSystemName("Exception"))
				catchAll = true;
			if (ci.Body != null) 	ci.Body.GetExceptions(res, mem);
		}
		if (!catchAll && Body != null)
			Body.GetExceptions(res, mem);
	}
	public override bool HasContinue {
		get {
			// True if the try body, finally or any catch body has continue (or break below); catch
			// variables are not checked.
			if (Body != null && Body.HasContinue) return true;
			if (Finally != null && Finally.HasContinue) return true;
			foreach(var ci in Catchs)
				if (ci.Body != null && ci.Body.HasContinue) return true;
			return false;
		}
	}
	public override bool HasBreak {
		get {
			if (Body != null && Body.HasBreak) return true;
			if (Finally != null && Finally.HasBreak) return true;
			foreach(var ci in Catchs)
				if (ci.Body != null && ci.Body.HasBreak) return true;
			return false;
		}
	}
	public override void SetTargetNames()	{
		if (Body != null) 			Body.SetTargetNames();
		if (Finally != null) 		Finally.SetTargetNames();
		foreach(var ci in Catchs) {
			// Catch variable target names come from CorrectLocalVar with this statement as the
			// scope.
			if (ci.Var  != null) 	ci.Var.TargetName = Global.LangSupport.CorrectLocalVar(ci.Var.Name, this);
			if (ci.Body != null) 	ci.Body.SetTargetNames();
		}
	}
	public override string ToString()	{
		BldT sb = new BldT();
		// A short form: catch bodies are not shown and finally appears only as the word.
		sb.AppendFormat("try {0} ", Body == null ? "{ }" : Body.ToString());
		foreach(var ci in Catchs) {
			sb.AppendFormat(" catch({0}) ", ci.Var == null ? "" : ci.Var.ToString());
		}
		if (Finally != null) sb.Append(" finally");
		return sb.ToString();
	}

	public override void Generate(BldT res, UPars pars)
	{
		pars.OutNewline(res);
		OutComments(res, pars);
		// For Rust the try body runs as a closure under utils::try_catch, which gives the message
		// of the panic (the exception) the body raised. Only the first catch is written, since an
		// exception is just its message there; finally follows as a block.
		if (pars.Lang == TargetLang.Rust) {
			// With no catch this writes "utils::try_catch(|| body);". With catches it writes "if
			// let Some(name) = utils::try_catch(|| body) { first catch body }", using "_" when the
			// variable or its name is missing. Body must be set, since it is generated without a
			// test.
			if (Catchs.Count == 0) res.Append("utils::try_catch(|| ");
			else res.AppendFormat("if let Some({0}) = utils::try_catch(|| ", Catchs[0].Var != null && Catchs[0].Var.Name != null ? Catchs[0].Var.TargetName : "_");
			Body.Generate(res, pars);
			res.Append(Catchs.Count == 0 ? ");" : ") ");
			if (Catchs.Count > 0) {
				if (Catchs[0].Body == null) res.Append("{ }");
				else Catchs[0].Body.Generate(res, pars);
			}
			if (Finally != null) {
				pars.OutNewline(res);
				Finally.Generate(res, pars);
			}
			return;
		}
		//----C#, PHP or Java
		if (pars.Lang == TargetLang.CSharp ||
				pars.Lang == TargetLang.PHP ||
				pars.Lang == TargetLang.Java) {
			res.Append("try ");
			Body.Generate(res, pars);
			foreach(var ci in Catchs) {
				// Java puts each catch on its own line. C# and PHP keep it on the same line after
				// the closing brace.
				if (pars.Lang == TargetLang.Java) {
					// In Java, finally is also placed on its own line.
					pars.OutNewline(res);
					res.Append("catch(");
				}
				else res.Append(" catch (");
				// A catch without a named variable is written as "Exception ex" plus
				// Loc.BeginChar, or 123 when Loc is null. Example: BeginChar 57 gives "Exception
				// ex57".
				if (ci.Var != null && ci.Var.Name != null) {
					ci.Var.Generate(res, pars);
				}
				else 
					res.AppendFormat("Exception ex{0}", Loc == null ? 123 : Loc.BeginChar);
				res.Append(") ");
				if (ci.Body == null) { res.Append("{ }"); }
				else ci.Body.Generate(res, pars);
			}
			if (Finally != null) {
				if (pars.Lang == TargetLang.Java) {
					pars.OutNewline(res);
					res.Append("finally");
				}
				else res.Append(" finally ");
				Finally.Generate(res, pars);
			}
		}
		else if (pars.Lang == TargetLang.JS) {
			res.Append("try ");
			Body.Generate(res, pars);
			// A single catch of Exception (or of a type whose JavaScript name is Error) maps to one
			// native catch; a single typed catch takes the if-chain below, as JS has no typed catch.
			if (Catchs.Count == 1 && (Catchs[0].Var == null || Catchs[0].Var.ValTyp == null || Catchs[0].Var.ValTyp.Real == null
				|| Catchs[0].Var.ValTyp.IsSystemName("Exception")
				|| (Catchs[0].Var.ValTyp.Real is SType && (Catchs[0].Var.ValTyp.Real as SType).GetTargetName(TargetLang.JS, false) == "Error"))) {
				// The loop runs once here, because Catchs has exactly one item; an unnamed
				// variable again becomes ex plus BeginChar or 123.
				foreach(var ci in Catchs) {
					res.Append(" catch (");
					if (ci.Var != null && ci.Var.Name != null)
						res.Append(ci.Var.TargetName);
					else
						res.AppendFormat("ex{0}", Loc == null ? 123 : Loc.BeginChar);
					res.Append(") ");
					if (ci.Body == null) { res.Append("{ }"); }
					else ci.Body.Generate(res, pars);
				}
			}
			else if (Catchs.Count > 0) {
				// Typed or several catches become one native catch on "exc_var". Its body is an if /
				// else-if chain tested in declaration order; what no catch matches is thrown on.
				var en = "exc_var";
				// All typed catches share the single catch variable named in en.
				pars.OutNewline(res);
				res.AppendFormat("catch ({0}) {1}", en, '{');
				for(int i = 0; i < Catchs.Count; i++) {
					var ci = Catchs[i];
					// Each catch gets its own nested indent level, so the if / else chain is
					// indented inside the native catch.
					var pars3 = pars.CreateNext();
					// A catch with a null variable or type writes nothing in the chain. The "else
					// " prefix depends only on the index, so it is added from the second catch on.
					if (ci.Var != null && ci.Var.ValTyp != null) {
						pars3.OutNewline(res);
						if (i > 0) res.Append("else ");
						// A catch of Exception gets no instanceof test, so it is a bare block that
						// takes every remaining exception.
						if (!ci.Var.ValTyp.IsSystemName("Exception")) {
							res.AppendFormat("if ({0} instanceof ", en);
							ci.Var.ValTyp.Generate(res, pars3);
							res.Append(") ");
						}
						res.Append("{");
						// generate body with name for this exception:
						if (ci.Body != null && ci.Body.Count > 0) {
							if (ci.Var.Name != null) {
								pars3.OutNewline(res);
								res.AppendFormat("    let {0} = {1};", ci.Var.TargetName, en);
							}
							// NoBlockBrackets is set on pars3 before the body is written into the
							// braces opened above.
							pars3.NoBlockBrackets = true;
							ci.Body.Generate(res, pars3);
						}
						pars3.OutNewline(res);
						res.Append("}");
					}
				}
				// Example: catches of A and B, neither being Exception, produce if (exc_var
				// instanceof A) {...} else if (exc_var instanceof B) {...} else throw exc_var;,
				// with A and B as the types generate them.
				if (!Catchs.Exists(c => c.Var != null && c.Var.ValTyp != null && c.Var.ValTyp.IsSystemName("Exception"))) {
					pars.CreateNext().OutNewline(res);
					res.AppendFormat("else throw {0};", en);
				}
				pars.OutNewline(res);
				res.Append("}");
			}
			if (Finally != null) {
				// In JavaScript finally follows the native catch on the same line.
				res.Append(" finally ");
				Finally.Generate(res, pars);
			}
		}
		else if (pars.Lang == TargetLang.Python) {
			res.Append("try: ");
			Body.Generate(res, pars);
			foreach(var ci in Catchs) {
				pars.OutNewline(res);
				res.Append("except");
				// Catches with a variable write "except <type>" plus " as <name>" when named;
				// ValTyp is generated without a null test. A null variable gives a bare "except:".
				if (ci.Var != null) {
					res.Append(" ");
					ci.Var.ValTyp.Generate(res, pars);
					if (ci.Var.Name != null) 
						res.AppendFormat(" as {0}", ci.Var.TargetName);
				}
				res.Append(": ");
				// An empty catch body becomes "pass", since Python needs a statement there.
				if (ci.Body == null) { 
					res.Append(" pass"); 
				}
				else
					ci.Body.Generate(res, pars);
			}
			if (Finally != null) {
				pars.OutNewline(res);
				res.Append("finally: ");
				Finally.Generate(res, pars);
			}
		}
		else {
			// As with if / else, an unsupported language gets marker text in the output.
			res.AppendFormat("[try-catch] not supported in {0}", pars.Lang);
		}
	}
}
}
