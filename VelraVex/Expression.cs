/*
 * Defines the base node of an expression tree and a subclass for the null literal. Each node links
 * upward through Owner, and several lookup properties walk ExpressionPoint nodes through their
 * Left and Right children to find the expression standing to the left of a node. Most virtual
 * members return a neutral default (false, null, this, or nothing written) for subclasses to
 * override. Output goes to a shared StringBuilder, and Rollback reads an owner's m_StartOfGenPos
 * as the length to cut that builder back to.
 */
using System.Collections.Generic;

namespace VelraVex {
public class Expression : IExpression, IGenerable, IHasValueType
{
    public virtual ValType ValTyp {
        get {return m_ValTyp;}
        set {m_ValTyp=value;}
    }
    /// <summary>
    /// Non-null only when this node is the Right child of its ExpressionPoint owner; in that case
    /// the owner's Left is returned.
    /// </summary>
    public IExpression SiblingLVal {
        get {
            ExpressionPoint rt=Owner as ExpressionPoint;
            if(rt!=null && rt.Right==this) {
                return rt.Left;
            }
            return null;
        }
    }
    /// <summary>
    /// Has the same precondition as SiblingLVal, but then keeps descending Left through nested
    /// ExpressionPoint nodes. It returns the leftmost expression that is not a point: if the
    /// owner's Left is a point whose own Left is a, the result is a rather than that point.
    /// </summary>
    public IExpression RootSiblingLVal {
        get {
            ExpressionPoint rt=Owner as ExpressionPoint;
            if(rt==null || rt.Right!=this) {
                return null;
            }
            Expression lft=rt.Left;
            while(true) {
                rt=lft as ExpressionPoint;
                if (rt==null)
                    break;
                lft=rt.Left;
            }
            return lft;
        }
    }

    public IExpression LVal {
        get { return this is ExpressionPoint ? (this as ExpressionPoint).Left : null; }
    }
    /// <summary>
    /// A value of -1 means no position is recorded; Rollback ignores negative values and values at
    /// or past the builder's current length.
    /// </summary>
    internal int m_StartOfGenPos=-1;

    private ValType m_ValTyp;
    private IExpression m_Owner;
    public virtual bool IsSimple(GenParams pars) { return false; }

    private bool m_Modified;

    public bool IsForeachSet {get; set;}



    public virtual bool Modified { 
        get {return m_Modified;}
        set {m_Modified=value;}
    }

    /// <summary>
    /// Null unless this is an ExpressionConstant whose type has base name string; in that case the
    /// constant's raw Val text is returned.
    /// </summary>
    public string ConstantString {
        get {
            if (!(this is ExpressionConstant) || ValTyp==null)
                return null;
            if (ValTyp.BaseName!="string")
                return null;
            return (this as ExpressionConstant).Val;
        }
    }

    public virtual bool IsMethod {get { return false; }}

    public IExpression Owner {
        get {return m_Owner; }
        set {m_Owner=value;}
    }

    public IExpression OwnerLVal {
        get {
            ExpressionPoint op=m_Owner as ExpressionPoint;
            if (op!=null && op.Right==this) {
                return op.Left.SiblingLVal;
            }
            return null;
        }
    }

    /// <summary>
    /// Climbs the Owner chain from this node and stops once an owner is not an Expression. It
    /// answers true if this node or any ancestor is operand 0 of an operator whose Typ contains
    /// every OperatorEq bit, or of a pre/post increment or decrement.
    /// </summary>
    public bool IsOwnerOperLval {
        get {
            for(Expression e=this;e!=null;e=e.Owner as Expression) {
                ExpressionOper eo=e.Owner as ExpressionOper;
                if (eo!=null && e==eo[0]) {
                    if ((eo.Typ & NOpers.OperatorEq)==NOpers.OperatorEq || eo.Typ==NOpers.PlusPlusAfter || eo.Typ==NOpers.PlusPlusBefore || eo.Typ==NOpers.MinusMinusAfter || eo.Typ==NOpers.MinusMinusBefore) {
                        return true;
                    }
                }
            }
            return false;
        }
    }
    public virtual bool CanChangeSizeOf(Expression e) { return false;}
    public virtual bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack) { return false;}
    public virtual IMemberMethod GetSetMethod(bool get, TargetLang lng) {return null;}
    public virtual bool CanSignedOverflow {get { return false; }}
    public override string ToString() { return "?"; }
    public virtual void GetScriptImportTypes(List<UType> res, IStructNode it) {}
    /// <summary>
    /// Registers only this node's resolved type, with an empty member list; an existing entry is
    /// left untouched so no duplicate key is added.
    /// </summary>
    public virtual void GetTypesAndMembers(Dictionary<IType,List<IMember>> res)
    {
        if (ValTyp!=null && ValTyp.Real!=null && !res.ContainsKey(ValTyp.Real))
        {
            res.Add(ValTyp.Real, new List<IMember>());
        }
    }
    public virtual bool CheckModify(IVariable v) { return false; }
    public virtual void GetMethodsWithRefOutArguments(List<ExpressionMethod> res) {}
    public virtual void GetLvalExpressions(List<ExpressionOper> res, IStructNode it) {}
    public virtual void GetAllExpressions(List<Expression> res) { res.Add(this); }
    /// <summary>
    /// Leaf replacement: returns ne when old is this very node, otherwise returns this unchanged.
    /// </summary>
    public virtual Expression Replace(Expression old,Expression ne) { if(old==this) return ne; return this; }
    public IExpression CloneValue() { return Clone(); }
    /// <summary>
    /// The base returns null, so CloneValue yields null for any subclass that does not override
    /// Clone.
    /// </summary>
    public virtual Expression Clone() {return null;}
    public IExpression Optimize(IStructNode it) { return Correct(it); }
    public virtual Expression Correct(IStructNode it, bool left=false) { return this; }

    public virtual void GetExceptions(List<IType> ex, List<IMemberMethod> mem)
    {
    }
    /// <summary>
    /// Looks through an ExpressionTotype to its argument. With v null, a match is a this reference,
    /// or a field reached without a left-hand sibling; otherwise the resolved Real must equal v.
    /// </summary>
    public bool IsVariable(IVariable v) {
        ExpressionVar ev=this as ExpressionVar;
        if (this is ExpressionTotype)
            ev=(this as ExpressionTotype).Arg as ExpressionVar;
        if (ev==null)
            return false;
        if (v == null)
        {
            if (ev.Name=="this")
                return true;
            if (ev.SiblingLVal==null && ev.Real is IMemberField)
                return true;
            return false;
        }
        return ev.Real==v;
    }

    public void Rollback(System.Text.StringBuilder res)
    {
        Expression op=m_Owner as Expression;
        // Cuts the builder back only when the owner is an ExpressionPoint whose recorded start
        // lies inside the current text; an owner of another kind with a valid start leaves res as
        // it is.
        if (op!=null && op.m_StartOfGenPos>=0 && op.m_StartOfGenPos<res.Length) {
            if (op is ExpressionPoint) res.Length=op.m_StartOfGenPos;
        } else {
            ExpressionPoint ep=m_Owner as ExpressionPoint;
            if (ep==null) return;
            if (res.Length==0 || res[res.Length-1]!='.') return;
            if (ep.m_StartOfGenPos>=0 && ep.m_StartOfGenPos<res.Length) res.Length=ep.m_StartOfGenPos;
        }
    }
    /// <summary>
    /// Starts from the type's IsReferenceForPhp flag, then excludes constants, new and null
    /// expressions, this and base, conditionals, casts, type and typeof expressions, lambdas, and
    /// non-array values whose Real type is a UType.
    /// </summary>
    public bool IsReferenceForPhpEqu {
        get {
            if (ValTyp==null)
                return false;
            if (!ValTyp.IsReferenceForPhp) return false;
            if (this is ExpressionConstant || this is ExpressionNew || this is ExpressionNull)
                return false;
            if (ValTyp.ArrayDim==0 && ValTyp.Real is UType)
                return false;
            if (this is ExpressionVar) {
                ExpressionVar ev=this as ExpressionVar;
                if (ev.Name=="this" || ev.Name=="base")
                    return false;
            }
            if (this is ExpressionQuestion)
                return false;
            if (this is ExpressionTotype || this is ExpressionType || this is ExpressionTypeof)
                return false;
            if (this is IExpressionLambda)
                return false;
            return true;
        }
    }
    public virtual void Generate(System.Text.StringBuilder res, GenParams pars) { }
}
public class ExpressionNull : Expression {

    public override string ToString() { return "null"; }
    public override bool IsSimple(GenParams pars) { return true; }
    public override Expression Clone() {
        // Builds a fresh node typed as object instead of copying this node's current ValTyp.
        ExpressionNull r=new ExpressionNull {ValTyp=new ValType("object",(GenericParameter)null)};
        return r;
    }
    public override Expression Correct(IStructNode it, bool left) {
        // Assigns the object type whatever the left flag says, replacing any earlier ValTyp.
        ValTyp=new ValType("object",(GenericParameter)null);
        return this;
    }
    /// <summary>
    /// Only Java, CSharp, JS, Python and PHP are handled; for any other language nothing is
    /// written.
    /// </summary>
    public override void Generate(System.Text.StringBuilder res, GenParams pars)
    {
        if (pars.Lang==TargetLang.Java || pars.Lang==TargetLang.CSharp || pars.Lang==TargetLang.JS)
            pars.OutHilightString(res,"null");
        else
        if (pars.Lang==TargetLang.Python)
            pars.OutHilightString(res,"None");
        else
        if (pars.Lang==TargetLang.PHP)
            pars.OutHilightString(res,"NULL");
    }
}
}
