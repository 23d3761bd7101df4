/*
 * Models a subscript expression: a target (Index) followed by one or more subscript arguments.
 * Correct works out the element type, either from the target's array type or by resolving an
 * indexer on the target's type into Real; on some targets it then replaces the node with a getter
 * call. Generate writes the subscript in the syntax of each target language. The traversal methods
 * visit Index and the arguments, and both setters make this node the Owner of what they store.
 */
using System;
using System.Collections.Generic;


namespace VelraVex
{
public class ExpressionArray : Expression
{
/// <summary>
/// Subscripts in source order; for native arrays only the first one is coerced to an integer.
/// </summary>
List<Expression> m_Args = new List<Expression>();
Expression m_Index;
public Expression	Index { get { return m_Index; }
                             // A null Index is stored without being re-parented.
                             set { m_Index = value; if (m_Index!=null) m_Index.Owner = this; } }

/// <summary>
/// Indexer found by Correct; it stays null for native arrays or when no match is found, and
/// Generate and GetSetMethod branch on it.
/// </summary>
public IMemberIndexer	Real;
public bool		IsMut;

public int	ArgsCount  { get { return m_Args.Count; } }
/// <summary>
/// Reading out of range yields null. Writing at or past the count appends at the end, so Clone's
/// ascending loop rebuilds the list; the Owner assignment needs a non-null value.
/// </summary>
public Expression	this [int i] { get { return i<0||i>=m_Args.Count ? null : m_Args[i]; }
				set { if (i>=m_Args.Count) { i=m_Args.Count; m_Args.Add(value); } else m_Args[i]=value; value.Owner=this; } }

public override String	ToString ()
{
    var res = new System.Text.StringBuilder();
    if (IsMut) res.Append("&mut ");
    // The target comes before the bracket, e.g. "&mut a[i, j]".
    res.AppendFormat("{0}[", Index);
    for (int i=0 ; i<m_Args.Count ; i++)
    {
	if (i>0) res.Append(", ");
	res.Append(m_Args[i]);
    }
    res.Append(']');
    return res.ToString();
}

public override Expression	Clone ()
{
    var res = new ExpressionArray();
    res.Index = m_Index.Clone();
    for (int i=0; i<m_Args.Count ; i++) res[i] = m_Args[i].Clone();
    res.ValTyp = ValTyp;
    return res;
}

public override void	GetAllExpressions (List<Expression> res)
{
    res.Add(this);
    if (m_Index!=null)
	m_Index.GetAllExpressions(res);
    foreach (Expression e in m_Args)
	e.GetAllExpressions(res);
}

public override void	GetLvalExpressions (List<ExpressionOper> res, IStructNode it)
{
    m_Index.GetLvalExpressions(res, it);
    foreach (Expression e in m_Args)
	e.GetLvalExpressions(res, it);
}

public override void	GetScriptImportTypes (List<UType> res, IStructNode it)
{
    base.GetScriptImportTypes(res, it);
    foreach (Expression e in m_Args)
	e.GetScriptImportTypes(res, it);
    m_Index.GetScriptImportTypes(res, it);
}

public override void	GetTypesAndMembers (Dictionary<IType,List<IMember>> res)
{
    base.GetTypesAndMembers(res);
    foreach (Expression e in m_Args)
	e.GetTypesAndMembers(res);
    m_Index.GetTypesAndMembers(res);
}

public override void	GetMethodsWithRefOutArguments (List<ExpressionMethod> res)
{
    m_Index.GetMethodsWithRefOutArguments(res);
    foreach (Expression e in m_Args)
	e.GetMethodsWithRefOutArguments(res);
}

public override Expression	Replace (Expression old, Expression ne)
{
    Index = m_Index.Replace(old, ne);
    for (int i=0 ; i<m_Args.Count ; i++)
    {
	m_Args[i] = m_Args[i].Replace(old, ne);
	m_Args[i].Owner = this;
    }
    return base.Replace(old, ne);
}

/// <summary>
/// Only the arguments are checked, not Index.
/// </summary>
public override bool	CanChangeValueOf (IVariable e, List<UMemberMethod> stack)
{
    foreach (Expression ex in m_Args)
	if (ex.CanChangeValueOf(e, stack))
	    return true;
    return false;
}

/// <summary>
/// Always true, so enclosing code never parenthesises a subscript.
/// </summary>
public override bool	IsSimple (GenParams pars)
{
    return true;
}

public override IMemberMethod	GetSetMethod (bool get, TargetLang lng)
{
    var ind = Real;
    if (ind==null || lng==TargetLang.Rust)
	return null;
    // Reads prefer the mutable getter when IsMut is set and one exists; writes take the setter;
    // Rust always gets null.
    return get ? (IsMut && ind.GetMutMethod!=null) ? ind.GetMutMethod : ind.GetMethod : ind.SetMethod;
}

public override Expression	Correct (IStructNode it, bool left)
{
    // Arguments are corrected as right-hand values before the target, whose type then decides the
    // path.
    for (int i=0 ; i<m_Args.Count ; i++)
	this[i] = m_Args[i].Correct(it, false);
    Index = Index.Correct(it, false);
    if (Index.ValTyp==null || Index.ValTyp.IsUnlinked)
    { it.AddError("Can't define index item type");  return this; }
    // Native array path: the element type comes from the array type, and a first subscript that is
    // neither int nor uint is wrapped in a conversion to int.
    if (Index.ValTyp.ArrayDim>0 && m_Args.Count>0)
    {
	ValTyp = Index.ValTyp.GetArrayItemType();
	if (m_Args[0].ValTyp!=null
		&& !m_Args[0].ValTyp.IsSystemName("int") && !m_Args[0].ValTyp.IsSystemName("uint"))
	{
	    var conv = new ExpressionTotype(new ValType("int", null), null);
	    conv.Arg = m_Args[0];
	    this[0] = conv;
	}
	return this;
    }

    if (Index.ValTyp.Real!=null)
    {
	var args = new List<IExpression>();
	foreach (Expression a in m_Args)
	    args.Add(a);
	Real = TypeHelper.FindIndexer(Index.ValTyp.Real, args, 0);
	if (Real==null)
	    return this;
	// An indexer that returns a generic parameter takes the target's generic argument of the same
	// name, e.g. an indexer returning T on a type with T = string gives string.
	if (Real.ValTyp!=null && Real.ValTyp.RealGenParam!=null)
	{
	    var pt = Real.ValTyp.RealGenParam;
	    foreach (GenericArgument ga in Index.ValTyp.GenArgs)
		if (ga.Name==pt.Name && ga.ValTyp!=null)
		{
		    ValTyp = new ValType(ga.ValTyp);
		    break;
		}
	}
	// Otherwise the indexer's declared type is copied.
	if (ValTyp==null)
	    ValTyp = new ValType(Real.ValTyp);
	if (Real.GetMethod==null)
	{ it.AddError(String.Format("Indexer {0} not supported in {1}", Real, it.Lang));  return this; }
	// Only reads on targets other than Rust and C# become getter calls; assignments keep the array
	// form so the setter can be picked from the enclosing assignment.
	if (!left && it.Lang!=TargetLang.Rust && it.Lang!=TargetLang.CSharp)
	{
	    if (Real.GetMethod==null)
	    { it.AddError("No 'get' method in index property");  return this; }
	    if (Real.GetMethod is SMemberMethod)
	    {
		var smet = Real.GetMethod as SMemberMethod;
		ITargetMethod tgt = null;
		if (tgt==null)
		    tgt = smet.GetTarget(it.Lang);
		if (tgt!=null && tgt.Ignored)
		    return this;
		// The target method's reference kind is carried onto the result type only if that type
		// still has the default kind.
		if (tgt!=null && tgt.RefTyp!=RustRefType.Default && ValTyp.RustTyp==RustRefType.Default)
		    ValTyp.RustTyp = tgt.RefTyp;
	    }
	    // On success the getter call replaces this node; if creation fails, the array form is
	    // kept.
	    var met = ExpressionMethod.CreateMethod(it, this, Real.GetMethod, null);
	    if (met!=null)
		return met;
	}
    }
    return this;
}

public override void	Generate (System.Text.StringBuilder res, GenParams pars)
{
    // C# and Rust, and Java native arrays, nest multiple subscripts as a[i][j], while Python, JS and PHP emit a[i, j],
    // as does a C# indexer.
    if (pars.Lang==TargetLang.CSharp || pars.Lang==TargetLang.Rust || (pars.Lang==TargetLang.Java && Real==null))
    {
	// A target that is not simple is parenthesised so the subscript applies to the whole
	// expression.
	bool simp = Index.IsSimple(pars);
	if (!simp) res.Append("(");
	Index.Generate(res, pars);
	if (!simp) res.Append(")");
	if (Real!=null && pars.Lang==TargetLang.CSharp)
	{
	    res.Append(".");
	    if (res[res.Length-1]!='.')		// Index must be removed
		return;
	    res.Length--;
	}
	res.Append('[');
	for (int i=0 ; i<m_Args.Count ; i++)
	{
	    // A C# indexer separates keys with ", "; otherwise each subscript gets its own bracket,
	    // e.g. a[i][j].
	    if (i>0) res.Append(Real!=null && pars.Lang==TargetLang.CSharp ? ", " : "][");
	    // A Rust key that is not a number is lent, so indexing does not move it (a string
	    // literal is a lazy static, lent as what it holds).
	    if (pars.Lang==TargetLang.Rust && m_Args[i].ValTyp!=null && !m_Args[i].ValTyp.IsPrimitive && !m_Args[i].ValTyp.IsRustRef)
		res.Append(m_Args[i] is ExpressionConstant ? "&*" : "&");
	    m_Args[i].Generate(res, pars);
	}
	res.Append(']');
	return;
    }
    if (pars.Lang==TargetLang.PHP && Index!=null && Index.ValTyp!=null && Index.ValTyp.IsStdString
	&& Index.ValTyp.ArrayDim==0 && ArgsCount==1)
    {
	// A PHP string with one subscript becomes a one-character substring, mb_substr(s, i, 1).
	res.Append("mb_substr(");
	Index.Generate(res, pars);
	res.Append(", ");
	m_Args[0].Generate(res, pars);
	res.Append(", 1)");
	return;
    }
    if (pars.Lang==TargetLang.Python || pars.Lang==TargetLang.JS || pars.Lang==TargetLang.PHP)
    {
	Index.Generate(res, pars);
	if (pars.Lang==TargetLang.PHP)
	    res.Append("->items");
	res.Append('[');
	for (int i=0 ; i<m_Args.Count ; i++)
	{
	    if (i>0) res.Append(", ");
	    m_Args[i].Generate(res, pars);
	}
	res.Append(']');
	return;
    }
    if (pars.Lang==TargetLang.Java)
    {
	Index.Generate(res, pars);
	// A Java indexer becomes target.get(first argument); further arguments are not written.
	res.Append(".get(");
	if (m_Args.Count>0)
	    m_Args[0].Generate(res, pars);
	res.Append(")");
	return;
    }
    // For any other language, error text is written into the output instead of code.
    res.AppendFormat(" Arrays not supported in {0}! ", pars.Lang);
}
}
}
