/*
 * Models an operator applied to an ordered list of operand expressions: unary, binary or chained,
 * assignment and compound-assignment forms, increments, "??" and overloaded operators. Correct
 * checks types and rewrites the node for the target language, correcting operands first. It can
 * return a different node, such as an accessor call, a cast, an "equals" call or a new assignment,
 * which the caller must store in place of this one. Generate then writes target text from the
 * ValTyp and OverlayOper that Correct set. It sends the C-like targets through _generateJava and
 * Python through _generatePython, and both use _getOperMnem for operator symbols. Owner links, set
 * whenever an operand is stored, tell several branches whether the node's value is used inside a
 * larger expression.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace VelraVex
{
  /// <summary>
  /// Overrides the Expression hooks for tree walking, typing, rewriting and text generation, all of
  /// which recurse into the operand list.
  /// </summary>
  public class ExpressionOper : Expression
  {
    /// <summary>
    /// Operator kind as flags. OperatorEq is a separate bit: alone it means plain "=", and combined
    /// with a base kind it gives the compound form, so Plus|OperatorEq is "+=". The code tests for
    /// it with (Typ &amp; OperatorEq) == OperatorEq and strips it with &amp; ~OperatorEq.
    /// </summary>
    public NOpers Typ;
    /// <summary>
    /// Overloaded operator method that Correct finds on the first operand's user type. When it is
    /// set, generation outside C# writes calls to it instead of an operator symbol, and the type
    /// and member collectors also report it.
    /// </summary>
    public IMemberMethod OverlayOper;
    /// <summary>
    /// When set, _generatePython stops after writing the first operand. No other method here reads
    /// it.
    /// </summary>
    internal bool IgnoreRestm_Args;
    /// <summary>
    /// Operands in source order. For assignment and increment kinds, index 0 is the place being
    /// written and index 1 is the value.
    /// </summary>
    private List<Expression> m_Args = new List<Expression>();

    public int ArgsCount { get { return m_Args.Count; } }

    /// <summary>
    /// Reading out of range returns null rather than throwing. Writing at any index at or past the
    /// count appends, so writing index 5 on a two-operand node adds a third operand at index 2.
    /// Writing a smaller index replaces that operand.
    /// </summary>
    public Expression this[int i]
    {
      get
      {
        if (i < 0 || i >= m_Args.Count) return null;
        return m_Args[i];
      }
      set
      {
        if (i >= m_Args.Count)
        {
          i = m_Args.Count;
          m_Args.Add(value);
        }
        else
        {
          m_Args[i] = value;
        }
        // Every operand stored through this setter points back to this node through Owner, except
        // under Misc. Code that builds nodes therefore goes through the indexer or Operands rather
        // than m_Args.
        if (Typ != NOpers.Misc)
        {
          value.Owner = this;
        }
      }
    }
    /// <summary>
    /// Returns a new wrapper on each access, so initializer syntax such as "Operands = { a, b }"
    /// appends each operand through the indexer and sets its Owner.
    /// </summary>
    public OperandList Operands { get { return new OperandList { Oper = this }; } }
    /// <summary>
    /// Implements IEnumerable and offers Add only so that C# collection-initializer syntax
    /// compiles. Enumeration walks the live operand list.
    /// </summary>
    public class OperandList : System.Collections.IEnumerable
    {
      public ExpressionOper Oper;
      public void Add(Expression e) { Oper[Oper.ArgsCount] = e; }
      public System.Collections.IEnumerator GetEnumerator() { return Oper.m_Args.GetEnumerator(); }
    }
    /// <summary>
    /// Tells generators whether an operand can be written without parentheses: _out adds them when
    /// this returns false. Not and the six comparisons count as simple, and shifts never do. When
    /// only lvalues are emitted and the node is nested, assignments and increments count as simple,
    /// because Generate then writes just their target. All other kinds return false.
    /// </summary>
    public override bool IsSimple(GenParams pars)
    {
      if (Typ == NOpers.Not)
        return true;
      if (Typ == NOpers.Eq || Typ == NOpers.Noteq ||
          Typ == NOpers.Le || Typ == NOpers.Lt ||
          Typ == NOpers.Gt || Typ == NOpers.Ge)
        return true;
      if (Typ == NOpers.Lshift || Typ == NOpers.Rshift || Typ == NOpers.RRshift)
        return false;
      if (pars.OutOnlyLval && Owner != null)
      {
        if ((Typ & NOpers.OperatorEq) == NOpers.OperatorEq ||
            Typ == NOpers.PlusPlusAfter || Typ == NOpers.PlusPlusBefore ||
            Typ == NOpers.MinusMinusAfter || Typ == NOpers.MinusMinusBefore)
            return true;
      }
      return false;
    }

    /// <summary>
    /// Deep copy. Each operand is cloned and stored through the indexer, so the clones are owned by
    /// the copy. ValTyp gets a new ValType, but OverlayOper is the same method object. Owner and
    /// IgnoreRestm_Args are not set on the copy.
    /// </summary>
    public override Expression Clone()
    {
      var res = new ExpressionOper();
      res.Typ = Typ;
      res.OverlayOper = OverlayOper;
      if (ValTyp != null)
        res.ValTyp = new ValType(ValTyp);
      for (int i = 0; i < m_Args.Count; i++)
      {
        res[i] = m_Args[i].Clone();
      }
      return res;
    }

    /// <summary>
    /// Pre-order walk: this node comes first, then each operand's subtree depth-first, left to
    /// right.
    /// </summary>
    public override void GetAllExpressions(List<Expression> res)
    {
      res.Add(this);
      foreach (Expression e in m_Args)
      {
        e.GetAllExpressions(res);
      }
    }

    /// <summary>
    /// Children are collected before this node, so inner writes come before outer ones. For "a = (b
    /// += 1)" the list gets the "b += 1" node first and then the "a = ..." node. Assignments,
    /// compound assignments and the four increment kinds count as writes.
    /// </summary>
    public override void GetLvalExpressions(List<ExpressionOper> res, IStructNode it)
    {
      foreach (Expression e in m_Args)
      {
        e.GetLvalExpressions(res, it);
      }
      if ((Typ & NOpers.OperatorEq) == NOpers.OperatorEq)
      {
        res.Add(this);
      }
      else if (Typ == NOpers.MinusMinusBefore || Typ == NOpers.MinusMinusAfter ||
               Typ == NOpers.PlusPlusAfter || Typ == NOpers.PlusPlusBefore)
      {
        res.Add(this);
      }
    }
    /// <summary>
    /// Adds the declaring user type of an overloaded operator, once, after whatever the base and
    /// the operands contribute.
    /// </summary>
    public override void GetScriptImportTypes(List<UType> res, IStructNode it)
    {
      base.GetScriptImportTypes(res, it);
      foreach (Expression e in m_Args)
      {
        e.GetScriptImportTypes(res, it);
      }
      if (OverlayOper is UMemberMethod)
      {
        UType t = (OverlayOper as UMemberMethod).Owner as UType;
        if (t != null && !res.Contains(t))
        {
          res.Add(t);
        }
      }
    }
    /// <summary>
    /// Records the overloaded operator under its owner type. The list for that type is created the
    /// first time the type is seen, and the member is added only if it is not already there.
    /// OverlayOper is treated as an IMember for this.
    /// </summary>
    public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
    {
      base.GetTypesAndMembers(res);
      foreach (Expression e in m_Args)
      {
        e.GetTypesAndMembers(res);
      }
      if (OverlayOper != null)
      {
        List<IMember> members;
        if (!res.TryGetValue(((IMember)OverlayOper).Owner, out members))
        {
          res.Add(((IMember)OverlayOper).Owner, members = new List<IMember>());
        }
        if (!members.Contains(OverlayOper))
        {
          members.Add(OverlayOper);
        }
      }
    }
    /// <summary>
    /// Only operands can add exceptions here; the operator itself contributes none, even when
    /// overloaded.
    /// </summary>
    public override void GetExceptions(List<IType> ex, List<IMemberMethod> mem)
    {
      foreach (Expression e in m_Args)
      {
        e.GetExceptions(ex, mem);
      }
    }
    /// <summary>
    /// True if any operand can change the size of e, or if the overload method is marked
    /// ChangeListLength.
    /// </summary>
    public override bool CanChangeSizeOf(Expression e)
    {
      foreach (Expression arg in m_Args)
      {
        if (arg.CanChangeSizeOf(e)) return true;
      }
      if (OverlayOper != null && OverlayOper.ChangeListLength) return true;
      return false;
    }
    /// <summary>
    /// Answers whether evaluating this node can change variable e. Operands are asked first, and
    /// stack is only passed on to them. For writing kinds the node then checks its target: a direct
    /// match, an element whose index expression matches e, or the root of a member chain. A
    /// reassigned plain variable does not count when e is a method parameter.
    /// </summary>
    public override bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
    {
      foreach (Expression arg in m_Args)
      {
        if (arg.CanChangeValueOf(e, stack)) return true;
      }
      if ((Typ & NOpers.OperatorEq) == NOpers.OperatorEq ||
          Typ == NOpers.PlusPlusAfter || Typ == NOpers.PlusPlusBefore ||
          Typ == NOpers.MinusMinusAfter || Typ == NOpers.MinusMinusBefore)
      {
        // Writing kinds always carry at least a target operand, so index 0 is read without a count
        // check.
        if (m_Args[0].IsVariable(e))
        {
          if (!(m_Args[0] is ExpressionVar) || !(e is IMethodParameter))
          {
            return true;
          }
        }
        // An element assigned through an indexer changes the indexed object, so the Rust self or
        // parameter holding it must be mutable.
        if (m_Args[0] is ExpressionArray && (e == null || e is IMethodParameter)
            && (m_Args[0] as ExpressionArray).Index.IsVariable(e))
        {
          return true;
        }
        // For a member access the root is taken from the right side of the chain. When there is no
        // root, only a null e counts as changed.
        if (m_Args[0] is ExpressionPoint)
        {
          var p = (m_Args[0] as ExpressionPoint).Right.RootSiblingLVal;
          if (p == null)
          {
            if (e == null)
            {
              return true;
            }
          }
          else
          {
            if ((p as Expression).IsVariable(e)) return true;
          }
        }
      }
      return false;
    }
    /// <summary>
    /// Substitutes inside every operand, then points each result back at this node, since a
    /// substituted node may have been owned by another tree. The base call then handles this node
    /// itself.
    /// </summary>
    public override Expression Replace(Expression old, Expression ne)
    {
      for (int i = 0; i < m_Args.Count; i++)
      {
        m_Args[i] = m_Args[i].Replace(old, ne);
        // Without this the new operand would keep its old Owner, and the Owner-based checks in
        // Correct and Generate would judge its context wrongly.
        m_Args[i].Owner = this;
      }
      return base.Replace(old, ne);
    }
    /// <summary>
    /// Produces "Kind(arg, arg) type", for example "Plus(a, b) int". Other code compares these
    /// strings to test whether two expressions are the same, as CheckIsNull and the "??" checks in
    /// Correct do.
    /// </summary>
    public override string ToString()
    {
      StringBuilder s = new StringBuilder();
      s.AppendFormat("{0}(", Typ);
      foreach (Expression e in m_Args)
      {
        if (e != m_Args[0])
          s.Append(", ");
        s.Append(e.ToString());
      }
      s.Append(")");
      if (ValTyp != null)
        s.AppendFormat(" {0}", ValTyp);
      return s.ToString();
    }
    /// <summary>
    /// Returns the corrected node, which may be a new node wrapping or replacing this one, so the
    /// caller must store the result. Operands are corrected first. Then a fixed sequence of
    /// target-specific rewrites runs, in which most branches return early, and finally ValTyp is
    /// worked out from the operand types. Some rewrites change Typ and call Correct again on this
    /// node or on a new parent.
    /// </summary>
    public override Expression Correct(IStructNode it, bool left)
    {
      var lng = it.Lang;
      // An operator with no operands is returned untouched and gets no ValTyp.
      if (m_Args.Count == 0)
      {
        return this;
      }
      // An operator result cannot be written to, so a request to correct it as an lvalue is
      // reported, but correction carries on.
      if (left)
      {
        it.AddError("Expression can't be as lvalue");
      }
      // Only the first operand of an assignment or increment is corrected as an lvalue. All other
      // operands are corrected as plain values.
      bool mod = false;
      if ((Typ & NOpers.OperatorEq) == NOpers.OperatorEq)
      {
        mod = true;
      }
      else if (Typ == NOpers.PlusPlusBefore || Typ == NOpers.MinusMinusBefore ||
               Typ == NOpers.PlusPlusAfter || Typ == NOpers.MinusMinusAfter)
      {
        mod = true;
      }
      m_Args[0] = m_Args[0].Correct(it, mod);
      m_Args[0].Owner = this;
      for (int i = 1; i < m_Args.Count; i++)
      {
        m_Args[i] = m_Args[i].Correct(it, false);
        m_Args[i].Owner = this;
      }
      // A non-event target combined with "+=" and a delegate value becomes a plain assignment
      // outside C#. Only events keep add/remove semantics.
      if (m_Args.Count == 2 &&
          Typ == (NOpers.Plus | NOpers.OperatorEq) &&
          m_Args[0].ValTyp != null &&
          !m_Args[0].ValTyp.IsEvent &&
          m_Args[1].ValTyp != null &&
          m_Args[1].ValTyp.DelegateMethod != null &&
          lng != TargetLang.CSharp)
      {
        Typ = NOpers.OperatorEq;
      }
      // Only plain "=" marks the target Modified here. This also covers a delegate "+=" that was
      // just turned into "=".
      if (Typ == NOpers.OperatorEq)
      {
        m_Args[0].Modified = true;
      }
      // Overloading operators in .Net
      if (m_Args[0].ValTyp != null &&
          m_Args[0].ValTyp.Real is UType)
      {
        // The overload lookup is skipped only for == or != with two operands where one is the null
        // literal, so "obj == null" keeps a native null test, while "a == b" or "a + b" on a user
        // type looks for an operator method.
        if (Typ != NOpers.Eq && Typ != NOpers.Noteq ||
            m_Args.Count != 2 ||
            (!(m_Args[0] is ExpressionNull) &&
             !(m_Args[1] is ExpressionNull))
            )
        {
          // The overload is looked up with the assignment bit masked off, so "a += b" finds the
          // same operator method as "a + b". For compound forms outside C#, the node is
          // rewritten as "a = op(a, b)": a clone of the target becomes the left side of a new
          // assignment, and this node, now without the assignment bit, becomes its right side.
          if ((OverlayOper = (m_Args[0].ValTyp.Real as UType).FindOverlayMethod(Typ & ~NOpers.OperatorEq)) != null)
          {
            ValTyp = OverlayOper.ValTyp;
            if ((Typ & NOpers.OperatorEq) == NOpers.OperatorEq && lng != TargetLang.CSharp)
            {
              ExpressionOper assign = new ExpressionOper();
              assign.Typ = NOpers.OperatorEq;
              assign[0] = m_Args[0].Clone();
              Typ &= ~NOpers.OperatorEq;
              assign[1] = this;
              return assign.Correct(it, false);
            }
          }
        }
      }

      // Two accessors are looked up on the target: one with true and one with false. An accessor
      // whose target template is plain indexing is dropped, so element access stays in native
      // index syntax instead of becoming a method call.
      var setMethod = m_Args[0].GetSetMethod(true, it.Lang);
      ITargetMethod decl;
      if (setMethod is SMemberMethod)
      {
        decl = (setMethod as SMemberMethod).GetTarget(it.Lang);
        if (decl != null && decl.ToString() == "{!}[{0}]")
        {
          setMethod = null;
        }
      }

      var getMethod = m_Args[0].GetSetMethod(false, it.Lang);
      if (getMethod is SMemberMethod)
      {
        decl = (getMethod as SMemberMethod).GetTarget(it.Lang);
        if (decl != null && decl.ToString() == "{!}[{0}] = {1}")
        {
          getMethod = null;
        }
      }

      if (it.Lang != TargetLang.CSharp && m_Args.Count == 2 &&
          setMethod != null && Typ == (NOpers.Plus | NOpers.OperatorEq) && m_Args[0].ValTyp != null && m_Args[0].ValTyp.IsEvent)
      {
        // Outside C#, "event += handler" becomes a call to the accessor with the handler as
        // its only argument. If the call cannot be built, the node is returned unchanged.
        var args = new List<Expression>();
        args.Add(m_Args[1]);
        Expression e = ExpressionMethod.CreateMethod(it, m_Args[0], setMethod, args);
        if (e == null) return this;
        return e;
      }
      if (it.Lang != TargetLang.CSharp && m_Args.Count == 2 &&
          getMethod != null && Typ == (NOpers.Minus | NOpers.OperatorEq) && m_Args[0].ValTyp != null && m_Args[0].ValTyp.IsEvent)
      {
        // Outside C#, "event -= handler" becomes a call to the other accessor, in the same
        // way.
        var args = new List<Expression>();
        args.Add(m_Args[1]);
        Expression e = ExpressionMethod.CreateMethod(it, m_Args[0], getMethod, args);
        if (e == null) return this;
        return e;
      }
      // Covers assignment to a property or element outside C# that has an accessor. Plain "p = v"
      // calls the accessor found with false, passing v. Compound "p += 2" clears the assignment
      // bit, corrects this node again as "p + 2", and passes that as the argument on a clone of p,
      // giving accessor(p + 2).
      if (it.Lang != TargetLang.CSharp && m_Args.Count == 2 && (setMethod != null || getMethod != null))
      {
        if (m_Args[0].ValTyp != null &&
            !m_Args[0].ValTyp.IsEvent &&
            (Typ & NOpers.OperatorEq) == NOpers.OperatorEq)
        {
          // A missing accessor is reported and the node is returned unchanged. A plain assignment
          // needs only the accessor found with false; a compound one also reads the value, so it
          // needs both.
          if (getMethod == null)
          {
            it.AddError(String.Format("Property {0} has no method 'set'", m_Args[0]));
            return this;
          }
          if (Typ != NOpers.OperatorEq && setMethod == null)
          {
            it.AddError(String.Format("Property {0} has no method 'get'", m_Args[0]));
            return this;
          }
          // When the Python store template already contains "=", it is itself an assignment. For a
          // non-static member whose value is used (in an expression, a declaration or a return), the
          // node is then left as is and takes the accessor's type, rather than nesting it inside another call.
          if (it.Lang == TargetLang.Python)
          {
            if (setMethod != null &&
                !setMethod.IsStatic && (Owner != null || !(it is OperatorExpression)))
            {
              bool noGen = false;
              if (!(getMethod is SMemberMethod))
              {
                noGen = true;
              }
              else
              {
                decl = (getMethod as SMemberMethod).GetTarget(TargetLang.Python);
                if (decl != null && decl.ToString().Contains("="))
                {
                  noGen = true;
                }
              }
              if (noGen)
              {
                ValTyp = setMethod.ValTyp;
                return this;
              }
            }
          }
          // The node's own accessor call replaces it, so callers see a method expression rather
          // than an operator.
          var args2 = new List<Expression>();
          var location = m_Args[0];
          if (Typ == NOpers.OperatorEq)
          {
            args2.Add(m_Args[1]);
          }
          else
          {
            // A clone is used as the call target because the original first operand stays inside
            // this node, which becomes the call's argument. The second Correct cannot come back to
            // this branch, since the assignment bit is now clear.
            location = m_Args[0].Clone();
            Typ ^= NOpers.OperatorEq;
            args2.Add(Correct(it, false));
          }
          Expression e = ExpressionMethod.CreateMethod(it, location, getMethod, args2);
          if (e == null) return this;
          return e;
        }
      }
      // Assignments to enum targets outside C#. A plain assignment casts a non-enum value to the
      // enum type and keeps this node. A compound one becomes "a = (a op b)", and correcting the
      // new assignment also corrects this node, now without the assignment bit, through the enum
      // arithmetic branch below.
      if (it.Lang != TargetLang.CSharp && m_Args.Count == 2 && m_Args[0].ValTyp != null && m_Args[0].ValTyp.IsEnum &&
          (Typ & NOpers.OperatorEq) == NOpers.OperatorEq)
      {
        if (Typ == NOpers.OperatorEq)
        {
          if (m_Args[1].ValTyp == null || !m_Args[1].ValTyp.IsEnum)
          {
            this[1] = new ExpressionTotype(new ValType(m_Args[0].ValTyp.Real), m_Args[1]);
          }
          ValTyp = m_Args[0].ValTyp;
          return this;
        }
        else
        {
          ExpressionOper assign = new ExpressionOper();
          assign.Typ = NOpers.OperatorEq;
          assign[0] = m_Args[0].Clone();
          Typ ^= NOpers.OperatorEq;
          assign[1] = this;
          ValTyp = m_Args[0].ValTyp;
          return assign.Correct(it, false);
        }
      }
      // Increments on a property or element outside C#. "p++" becomes accessor(p + 1): the node
      // turns into Plus or Minus, gets a constant 1 as a second operand, is corrected, and is
      // passed to the accessor found with false on a clone of p.
      if (Typ == NOpers.PlusPlusBefore || Typ == NOpers.MinusMinusBefore ||
          Typ == NOpers.PlusPlusAfter || Typ == NOpers.MinusMinusAfter)
      {
        if (it.Lang != TargetLang.CSharp && m_Args.Count == 1 && (setMethod != null || getMethod != null) &&
            m_Args[0].ValTyp != null && !m_Args[0].ValTyp.IsEvent)
        {
          if (getMethod == null)
          {
            it.AddError(String.Format("Property {0} has no method 'set'", m_Args[0]));
            return this;
          }
          // Typ is one of the four increment kinds here, so this test always passes and both
          // accessors are required, as for compound assignment.
          if (Typ != NOpers.OperatorEq && setMethod == null)
          {
            it.AddError(String.Format("Property {0} has no method 'get'", m_Args[0]));
            return this;
          }
          if (it.Lang == TargetLang.Python)
          {
            if (!setMethod.IsStatic &&
                (Owner != null || !(it is OperatorExpression)))
            {
              bool noGen = false;
              if (!(getMethod is SMemberMethod))
              {
                noGen = true;
              }
              else
              {
                decl = (getMethod as SMemberMethod).GetTarget(TargetLang.Python);
                if (decl != null && decl.ToString().Contains("="))
                {
                  noGen = true;
                }
              }
              if (noGen)
              {
                ValTyp = setMethod.ValTyp;
                return this;
              }
            }
          }
          // The original kind is kept in typ because Typ is overwritten below, but the postfix
          // check must still see it.
          var typ = Typ;
          // The rewrite to setter(x ± 1) would yield the new value, not the old one, where the value of a
          // postfix ++/-- on a property or element is used (in an expression, a declaration or a return).
          // Java, PHP and Rust reject it there; JS keeps its native x++ on an instance property, whose
          // accessors are JS get/set.
          if (it.Lang == TargetLang.Java || it.Lang == TargetLang.PHP || it.Lang == TargetLang.Rust || it.Lang == TargetLang.JS)
          {
            if (Owner != null || !(it is OperatorExpression))
            {
              if (typ == NOpers.PlusPlusAfter || typ == NOpers.MinusMinusAfter)
              {
                if (it.Lang == TargetLang.JS && setMethod.GetSetParent is UserProperty && !setMethod.IsStatic)
                {
                  ValTyp = setMethod.ValTyp;
                  return this;
                }
                if (it.Lang != TargetLang.JS)
                {
                  it.AddError("Don't use post increment\\decrement for properties or array items into expressions - rewrite code!");
                  return this;
                }
              }
            }
          }
          var location = m_Args[0].Clone();
          if (Typ == NOpers.MinusMinusAfter || Typ == NOpers.MinusMinusBefore)
            Typ = NOpers.Minus;
          else
            Typ = NOpers.Plus;
          // The constant is created already owned by this node because it is added to m_Args
          // directly, not through the indexer.
          this.m_Args.Add(new ExpressionConstant("1", "int") { Owner = this });
          var args2 = new List<Expression>();
          args2.Add(Correct(it, false));
          Expression e = ExpressionMethod.CreateMethod(it, location, getMethod, args2);
          if (e == null) return this;
          return e;
        }
      }

      // Outside C# "ch++" on a char (a one-letter string in JS, Python and PHP) becomes
      // "ch = (char)(ch + 1)"; a postfix one used as a value then gives "(char)((ch = ...) - 1)".
      if (it.Lang != TargetLang.CSharp && m_Args.Count == 1 && m_Args[0].ValTyp != null && m_Args[0].ValTyp.IsStdChar &&
          (Typ == NOpers.PlusPlusBefore || Typ == NOpers.MinusMinusBefore || Typ == NOpers.PlusPlusAfter || Typ == NOpers.MinusMinusAfter))
      {
        bool minus = Typ == NOpers.MinusMinusBefore || Typ == NOpers.MinusMinusAfter;
        ExpressionOper assign = new ExpressionOper() { Typ = NOpers.OperatorEq };
        assign[0] = m_Args[0].Clone();
        assign[1] = new ExpressionTotype(new ValType(m_Args[0].ValTyp), new ExpressionOper() { Typ = minus ? NOpers.Minus : NOpers.Plus, Operands = { m_Args[0], new ExpressionConstant("1", "int") } });
        // A prefix form, or a postfix one used as a statement, needs only the assignment.
        // Otherwise the old value is recovered by undoing the step on the assigned result.
        if ((Typ == NOpers.PlusPlusBefore || Typ == NOpers.MinusMinusBefore) || (Owner == null && it is OperatorExpression))
          return assign.Correct(it, false);
        return new ExpressionTotype(new ValType(m_Args[0].ValTyp), new ExpressionOper() { Typ = minus ? NOpers.Plus : NOpers.Minus, Operands = { assign, new ExpressionConstant("1", "int") } }).Correct(it, false);
      }

      // Subtracting two DateTime values always yields TimeSpan. Java writes it as Duration.between
      // with the operands swapped, so "a - b" becomes "java.time.Duration.between(b, a)", which is
      // returned without further correction.
      bool isDateTimeOper = false;
      if (m_Args.Count == 2 &&
          m_Args[0].ValTyp != null &&
          m_Args[1].ValTyp != null &&
          m_Args[0].ValTyp.IsDateTime &&
          m_Args[1].ValTyp.IsDateTime)
      {
        if (Typ == NOpers.Minus)
        {
          ValTyp = new ValType("TimeSpan", null);

          if (it.Lang == TargetLang.Java)
          {
            var em = new ExpressionMethod() { IgnoreReal = true };
            em.Name = "java.time.Duration.between";
            em.ValTyp = new ValType("TimeSpan", null);
            em[0] = new MethodArgument(null) { Value = m_Args[1] };
            em[1] = new MethodArgument(null) { Value = m_Args[0] };
            return em;
          }
        }
        else if (it.Lang == TargetLang.Java)
        {
          if (Typ == NOpers.Eq || Typ == NOpers.Noteq ||
              Typ == NOpers.Gt || Typ == NOpers.Ge ||
              Typ == NOpers.Lt || Typ == NOpers.Le)
          {
            isDateTimeOper = true;
          }
        }
      }
      // TimeSpan comparisons in Java are flagged for the same compareTo rewrite as DateTime ones.
      if (m_Args.Count == 2 &&
          m_Args[0].ValTyp != null &&
          m_Args[1].ValTyp != null)
      {
        if (it.Lang == TargetLang.Java &&
            m_Args[0].ValTyp.IsTimeSpan && m_Args[1].ValTyp.IsTimeSpan)
        {
          if (Typ == NOpers.Eq || Typ == NOpers.Noteq ||
              Typ == NOpers.Gt || Typ == NOpers.Ge ||
              Typ == NOpers.Lt || Typ == NOpers.Le)
          {
            isDateTimeOper = true;
          }
        }
      }
      // A flagged comparison keeps its operator but compares compareTo against zero, so "a < b"
      // becomes "a.compareTo(b) < 0" with a bool result.
      if (it.Lang != TargetLang.CSharp)
      {
        if (isDateTimeOper)
        {
          var point = new ExpressionPoint();
          point.Left = m_Args[0];
          var method = new ExpressionMethod() { IgnoreReal = true };
          point.Right = method;
          method.Name = "compareTo";
          method.ValTyp = new ValType("int", null);
          method[0] = new MethodArgument(null) { Value = m_Args[1] };

          this[0] = point;
          this[1] = new ExpressionConstant("0", "int");
          ValTyp = new ValType("bool", null);
          return this;
        }
      }
      // This error does not stop correction; the assignment is still typed below.
      if (it.Lang == TargetLang.PHP && m_Args.Count == 2 &&
          Typ == NOpers.OperatorEq && m_Args[1].IsReferenceForPhpEqu &&
          m_Args[1] is ExpressionOper && (m_Args[1] as ExpressionOper).OverlayOper == null)
      {
        it.AddError(String.Format("PHP not allow x = (y = ...) for reference type, rewrite code."));
      }
      // Guid equality (outside JS and Python) and Uri equality become an "equals" call. "a == b"
      // returns the call itself. "a != b" reuses this node as Not over the call, clearing the
      // operands first so the call is the only one. Uri comparisons whose text contains the
      // GetEmpty marker stay native.
      if (it.Lang != TargetLang.CSharp && m_Args.Count == 2 &&
          m_Args[0].ValTyp != null && m_Args[1].ValTyp != null)
      {
        if ((m_Args[0].ValTyp.IsGuid && m_Args[1].ValTyp.IsGuid && it.Lang != TargetLang.JS && it.Lang != TargetLang.Python) ||
            (m_Args[0].ValTyp.IsUri && m_Args[1].ValTyp.IsUri))
        {
          if (Typ == NOpers.Eq || Typ == NOpers.Noteq)
          {
            if (!m_Args[0].ValTyp.IsUri ||
                !(m_Args[0].ToString().Contains(".[GetEmpty()") || m_Args[1].ToString().Contains(".[GetEmpty()")))
            {
              var point = new ExpressionPoint();
              point.Left = m_Args[0];
              var method = new ExpressionMethod() { IgnoreReal = true };
              point.Right = method;
              method.Name = "equals";
              method.ValTyp = new ValType("bool", null);
              method[0] = new MethodArgument(m_Args[1]);

              if (Typ == NOpers.Eq) return point;
              m_Args.Clear();
              this[0] = point;
              Typ = NOpers.Not;
              ValTyp = new ValType("bool", null);
              return this;
            }
          }
        }
      }
      // If several operands are enum-typed, the last one wins.
      UType enumUType = null;
      foreach (Expression a in m_Args)
      {
        if (a.ValTyp != null)
        {
          if (a.ValTyp.IsEnum || a.ValTyp.IsPsevdoEnum)
          {
            enumUType = a.ValTyp.Real as UType;
          }
        }
      }
      // Parentheses around a cast are dropped, returning the cast itself. Other bracketed operands
      // pass their type up.
      if (m_Args.Count == 1)
      {
        if (Typ == NOpers.Bracket)
        {
          if (m_Args[0] is ExpressionTotype) return m_Args[0];
          ValTyp = m_Args[0].ValTyp;
          return this;
        }
      }
      // Assigning an enum, or a value that still remembers its source enum, to an "object" target
      // outside C#. A remembered source enum is cast back to that enum so the stored value keeps
      // its enum type.
      if (it.Lang != TargetLang.CSharp && Typ == NOpers.OperatorEq && m_Args.Count == 2 && m_Args[0].ValTyp != null && m_Args[1].ValTyp != null &&
          m_Args[0].ValTyp.Real != null && m_Args[0].ValTyp.Real.Name == "object")
      {
        if (m_Args[1].ValTyp.IsEnum || m_Args[1].ValTyp.SourceEnum != null)
        {
          ValTyp = m_Args[0].ValTyp;
          if (m_Args[1].ValTyp.SourceEnum != null)
          {
            this[1] = new ExpressionTotype(new ValType(m_Args[1].ValTyp.SourceEnum), m_Args[1]);
          }
          return this;
        }
      }
      // An enum joined to a string is left as is: the string concatenation gives its name.
      if (enumUType != null && !(Typ == NOpers.Plus && m_Args.Exists(a => a.ValTyp != null && a.ValTyp.IsStdString)))
      {
        // Equality between two enums, or between an enum and null, is returned at once as bool
        // with no casts. Mixed equality continues to the base-type casts below.
        if (Typ == NOpers.Eq || Typ == NOpers.Noteq)
        {
          ValTyp = new ValType("bool", null);
          if (m_Args[0].ValTyp != null && m_Args[0].ValTyp.IsEnum &&
              m_Args[1].ValTyp != null && m_Args[1].ValTyp.IsEnum)
            return this;
          if (m_Args[0] is ExpressionNull || m_Args[1] is ExpressionNull)
          {
            return this;
          }
        }
        else if (Typ == NOpers.Lt || Typ == NOpers.Le || Typ == NOpers.Gt || Typ == NOpers.Ge)
        {
          ValTyp = new ValType("bool", null);
        }
        else if (it.Lang == TargetLang.CSharp)
        {
          ValTyp = new ValType(enumUType);
        }
        else
        {
          // Outside C#, enum arithmetic is typed as the enum's first base type, with
          // SourceEnum remembering the enum so later code can cast back.
          ValTyp = new ValType(enumUType.Basetypes[0]) { SourceEnum = enumUType };
        }
        // Outside C#, every typed operand is cast to the enum's first base type, so "e | 2"
        // compares or combines plain base values.
        if (it.Lang != TargetLang.CSharp)
          for (int i = 0; i < m_Args.Count; i++)
          {
            if (m_Args[i].ValTyp != null)
            {
              this[i] = new ExpressionTotype(new ValType(enumUType.Basetypes[0]), m_Args[i]);
            }
          }
        // A result that is neither bool nor int is typed int and wrapped in a cast to the enum's
        // base type. Rust and C# skip this wrap.
        if (ValTyp.BaseName != "bool" && ValTyp.BaseName != "int" && it.Lang != TargetLang.Rust && it.Lang != TargetLang.CSharp)
        {
          ValTyp = new ValType("int", null);
          return new ExpressionTotype(new ValType(enumUType.Basetypes[0]), this);
        }
        return this;
      }
      // Plain assignment takes the target's type. Outside C#, a value of a different type is cast
      // to it first.
      if (Typ == NOpers.OperatorEq && m_Args.Count == 2 && m_Args[0].ValTyp != null && m_Args[1].ValTyp != null)
      {
        if (it.Lang != TargetLang.CSharp && !ValType.IsEquals(m_Args[0].ValTyp, m_Args[1].ValTyp))
        {
          // Mismatched assignment values are cast to the target's type outside C#. The cast
          // node is corrected before it is stored.
          this[1] = new ExpressionTotype(m_Args[0].ValTyp, m_Args[1]).Correct(it, false);
        }
        ValTyp = m_Args[0].ValTyp;
        return this;
      }
      // "??" takes the type of its first operand. The block checks whether the object on the left
      // of a member access on the right side may be null. Static access, a left side from the same
      // object, base, and non-nullable scalars are skipped. Outside C#, "x.y" becomes "x != null ?
      // x.y : null", and "a.b.c" with left part "a.b" is guarded by "a != null && a.b != null".
      // Any other case gets a runtime warning.
      if (Typ == NOpers.QQ && m_Args.Count > 0)
      {
        ValTyp = new ValType(m_Args[0].ValTyp);
        if (m_Args.Count == 2 && m_Args[1] is ExpressionPoint && !(m_Args[0] is ExpressionVar))
        {
          var left1 = (m_Args[1] as ExpressionPoint).Left;
          bool cont = true;
          if (left1 is ExpressionType)
          {
            cont = false;
          }
          else if (m_Args[0] is ExpressionPoint)
          {
            var left2 = (m_Args[0] as ExpressionPoint).Left;
            if (left2.ToString() == left1.ToString())
            {
              cont = false;
            }
            else if (left2.ToString() == m_Args[1].ToString())
            {
              cont = false;
            }
          }
          else if (left1 is ExpressionVar)
          {
            if ((left1 as ExpressionVar).Name == "base")
            {
              cont = false;
            }
            else if (left1.ValTyp != null && left1.ValTyp.IsScalar && !left1.ValTyp.IsNullable)
            {
              cont = false;
            }
          }
          // The question node pairs the guard with the original right side and a null alternative,
          // and replaces the right side.
          if (cont && it.Lang != TargetLang.CSharp)
          {
            if (left1 is ExpressionVar)
            {
              var qu = new ExpressionQuestion();
              var or = new ExpressionOper() { Typ = NOpers.Noteq };
              or[0] = left1.Clone();
              or[1] = new ExpressionNull();
              qu.Var1 = m_Args[1];
              qu.Cond = or.Correct(it, false);
              qu.Var2 = new ExpressionNull();
              this[1] = qu;
              cont = false;
            }
            else if (left1 is ExpressionPoint &&
                     (left1 as ExpressionPoint).Left is ExpressionVar &&
                     (left1 as ExpressionPoint).Right is ExpressionVar)
            {
              var qu = new ExpressionQuestion();
              var or = new ExpressionOper() { Typ = NOpers.And };
              var ne1 = new ExpressionOper() { Typ = NOpers.Noteq };
              or[0] = ne1;
              ne1[0] = (left1 as ExpressionPoint).Left.Clone();
              ne1[1] = new ExpressionNull();
              var ne2 = new ExpressionOper() { Typ = NOpers.Noteq };
              or.m_Args.Add(ne2);
              ne2[0] = left1.Clone();
              ne2[1] = new ExpressionNull();
              qu.Var1 = m_Args[1];
              qu.Cond = or.Correct(it, false);
              qu.Var2 = new ExpressionNull();
              this[1] = qu;
              cont = false;
            }
          }
          // Text containing the AppDomain marker is exempt from the null warning.
          if (cont && left1.ToString().Contains("[AppDomain"))
          {
            cont = false;
          }
          if (cont && it.Lang != TargetLang.CSharp)
          {
            it.AddWarning(String.Format("Left part {0} can be null, this throws exception in runtime", m_Args[1]));
          }
        }
      }
      // Fallback typing for nodes still untyped: logical operators and comparisons give bool.
      // Outside C#, mismatched comparison operands are cast to a common type here, and compound
      // assignments take the target type.
      if (ValTyp == null)
      {
        if (Typ == NOpers.And || Typ == NOpers.Or || Typ == NOpers.Not)
        {
          ValTyp = new ValType("bool", null);
        }
        else if (Typ == NOpers.Eq || Typ == NOpers.Noteq ||
                 Typ == NOpers.Le || Typ == NOpers.Lt ||
                 Typ == NOpers.Ge || Typ == NOpers.Gt)
        {
          ValTyp = new ValType("bool", null);
          if (it.Lang != TargetLang.CSharp && m_Args.Count == 2 &&
              m_Args[0].ValTyp != null && m_Args[1].ValTyp != null)
          {
            // Char against number: when the right side is the constant and the left is not, the
            // left is cast to the constant's type; otherwise the right is cast to the left's type.
            // "ch == 65" casts ch to the constant's type, and "65 == ch" casts ch to the type of
            // 65.
            if ((m_Args[0].ValTyp.IsStdChar && m_Args[1].ValTyp.IsNumeric) ||
                (m_Args[1].ValTyp.IsStdChar && m_Args[0].ValTyp.IsNumeric))
            {
              if (m_Args[1] is ExpressionConstant &&
                  !(m_Args[0] is ExpressionConstant))
              {
                this[0] = new ExpressionTotype(m_Args[1].ValTyp, m_Args[0]).Correct(it, false);
              }
              else
              {
                this[1] = new ExpressionTotype(m_Args[0].ValTyp, m_Args[1]).Correct(it, false);
              }
            }
            else
            {
              // Mismatched numeric types: a constant takes the type of the non-constant side. With
              // two non-constants, ushort or uint is widened to ulong and ushort to uint on either
              // side. Other pairs are left as they are.
              if (!ValType.IsEquals(m_Args[0].ValTyp, m_Args[1].ValTyp) &&
                  m_Args[0].ValTyp.IsNumeric && m_Args[1].ValTyp.IsNumeric)
              {
                if (m_Args[1] is ExpressionConstant &&
                    !(m_Args[0] is ExpressionConstant))
                {
                  this[1] = new ExpressionTotype(m_Args[0].ValTyp, m_Args[1]).Correct(it, false);
                }
                else if (m_Args[0] is ExpressionConstant &&
                         !(m_Args[1] is ExpressionConstant))
                {
                  this[0] = new ExpressionTotype(m_Args[1].ValTyp, m_Args[0]).Correct(it, false);
                }
                else
                {
                  if ((m_Args[0].ValTyp.Real.Name == "uint" || m_Args[0].ValTyp.Real.Name == "ushort") &&
                      m_Args[1].ValTyp.Real.Name == "ulong")
                  {
                    this[0] = new ExpressionTotype(m_Args[1].ValTyp, m_Args[0]).Correct(it, false);
                  }
                  else if (m_Args[0].ValTyp.Real.Name == "ushort" &&
                           m_Args[1].ValTyp.Real.Name == "uint")
                  {
                    this[0] = new ExpressionTotype(m_Args[1].ValTyp, m_Args[0]).Correct(it, false);
                  }
                  else if ((m_Args[1].ValTyp.Real.Name == "uint" || m_Args[1].ValTyp.Real.Name == "ushort") &&
                           m_Args[0].ValTyp.Real.Name == "ulong")
                  {
                    this[1] = new ExpressionTotype(m_Args[0].ValTyp, m_Args[1]).Correct(it, false);
                  }
                  else if (m_Args[1].ValTyp.Real.Name == "ushort" &&
                           m_Args[0].ValTyp.Real.Name == "uint")
                  {
                    this[1] = new ExpressionTotype(m_Args[0].ValTyp, m_Args[1]).Correct(it, false);
                  }
                }
                // Checked after the widening casts, so a uint widened to ulong raises no error,
                // while int against uint does.
                if (m_Args[0].ValTyp.IsSignedNumeric != m_Args[1].ValTyp.IsSignedNumeric)
                {
                  it.AddError("Comparing signed and unsigned values");
                }

                // Rust needs both sides to be one type. Any double wins, then float, then the
                // widest integer, and among equal sizes the first seen is kept. For int and long
                // the result is long; for float and long it is float, because once a float has
                // been seen no integer can replace it.
                if (it.Lang == TargetLang.Rust &&
                    !ValType.IsEquals(m_Args[0].ValTyp, m_Args[1].ValTyp, true))
                {
                  ValType res = null;
                  int sizeInt = 0;
                  int def = 0;
                  foreach (var exp in m_Args)
                  {
                    string s = exp.ValTyp.BaseName;
                    if (s == "long" || s == "ulong")
                    {
                      if (def < 1)
                      {
                        sizeInt = 8;
                        res = exp.ValTyp;
                      }
                    }
                    else if (s == "int" || s == "uint")
                    {
                      if (sizeInt < 4 && def < 1)
                      {
                        sizeInt = 4;
                        res = exp.ValTyp;
                      }
                    }
                    else if (s == "short" || s == "ushort" || s == "char")
                    {
                      if (sizeInt < 2 && def < 1)
                      {
                        sizeInt = 2;
                        res = exp.ValTyp;
                      }
                    }
                    else if (s == "byte" || s == "sbyte")
                    {
                      if (sizeInt < 1 && def < 1)
                      {
                        res = exp.ValTyp;
                        sizeInt = 1;
                      }
                    }
                    else if (s == "double")
                    {
                      def = 2;
                      res = exp.ValTyp;
                    }
                    else if (s == "float")
                    {
                      if (def < 1)
                      {
                        def = 1;
                        res = exp.ValTyp;
                      }
                    }
                  }
                  // Operands whose base name differs from the chosen type are cast to it and
                  // stored directly in the list.
                  for (int i = 0; i < m_Args.Count; i++)
                  {
                    var ea = m_Args[i];
                    if (ea.ValTyp.BaseName != res.BaseName)
                    {
                      m_Args[i] = new ExpressionTotype(new ValType(res), ea).Correct(it, false);
                    }
                  }
                }
              }
              // Ordering comparisons, not equality, between a signed and a non-byte unsigned value
              // also fail when an operand can overflow into a negative value. The right operand is
              // checked first, and at most one error is raised.
              if (m_Args[0].ValTyp.IsNumeric && m_Args[1].ValTyp.IsNumeric &&
                  ((!m_Args[0].ValTyp.IsSignedNumeric && m_Args[0].ValTyp.Real.Name != "byte") || (!m_Args[1].ValTyp.IsSignedNumeric && m_Args[1].ValTyp.Real.Name != "byte")) &&
                  m_Args[0].ValTyp.IsSignedNumeric != m_Args[1].ValTyp.IsSignedNumeric &&
                  Typ != NOpers.Eq && Typ != NOpers.Noteq
                  )
              {
                if (m_Args[1].CanSignedOverflow)
                {
                  it.AddError(String.Format("Comparing unsigned values, '{0}' can be negative!", m_Args[1].ToString()));
                }
                else if (m_Args[0].CanSignedOverflow)
                {
                  it.AddError(String.Format("Comparing unsigned values, '{0}' can be negative!", m_Args[0].ToString()));
                }
              }
            }
          }
        }
        else if (it.Lang != TargetLang.CSharp && (Typ & NOpers.OperatorEq) == NOpers.OperatorEq)
        {
          ValTyp = m_Args[0].ValTyp;
          if (m_Args.Count == 2 && !ValType.IsEquals(ValTyp, m_Args[1].ValTyp))
          {
            this[1] = new ExpressionTotype(ValTyp, m_Args[1]).Correct(it, false);
          }
        }
      }
      // Arithmetic typing. A non-numeric operand type wins, and "string" overrides any other such
      // type. Then double, then float, then integers by size: size 8 gives long and anything
      // smaller gives int, so byte + short is int. Rust keeps the widest integer's own name, so
      // byte + short gives short there. Untyped operands and shift amounts are skipped.
      if (ValTyp == null)
      {
        TargetLang lang = it.Lang;
        string retName = null, retEasy = null;
        int size = 0, def = 0;
        foreach (var arg in m_Args)
        {
          if (arg.ValTyp == null || arg.ValTyp.Real == null)
          {
          }
          else if ((Typ == NOpers.RRshift || Typ == NOpers.Rshift || Typ == NOpers.Lshift) && arg != m_Args[0])
          {
          }
          else
          {
            ValType curr = arg.ValTyp;
            var name = curr.Real.Name;
            // A numeric increment keeps the exact type of its operand, so the scan stops there.
            if (curr.IsNumeric && m_Args.Count == 1)
            {
              if (Typ == NOpers.PlusPlusBefore || Typ == NOpers.PlusPlusAfter ||
                  Typ == NOpers.MinusMinusBefore || Typ == NOpers.MinusMinusAfter)
              {
                ValTyp = new ValType(curr);
                break;
              }
            }
            if (curr.IsNumeric)
            {
              if (Typ == NOpers.Rshift || Typ == NOpers.Lshift)
              {
                if (arg != m_Args[0])
                {
                  break;
                }
                else if (curr.IsUnsignedNumeric && Typ == NOpers.Rshift)
                {
                  // A right shift of an unsigned value becomes the zero-filling ">>>" in Java and
                  // JS, since their ">>" keeps the sign bit.
                  if (it.Lang == TargetLang.Java || lang == TargetLang.JS)
                  {
                    Typ = NOpers.RRshift;
                  }
                }
              }
            }
            // Equal sizes keep the first name seen: for uint + int, uint is kept, and outside Rust
            // the result is still int.
            if (name == "long" || name == "ulong")
            {
              size = 8;
              retEasy = name;
            }
            else if (name == "int" || name == "uint")
            {
              if (size < 4)
              {
                size = 4;
                retEasy = name;
              }
            }
            else if (name == "short" || name == "ushort" || name == "char")
            {
              if (size < 2)
              {
                size = 2;
                retEasy = name;
              }
            }
            else if (name == "byte" || name == "sbyte")
            {
              if (size < 1)
              {
                retEasy = name;
                size = 1;
              }
            }
            else if (name == "double")
            {
              def = 2;
            }
            else if (name == "float")
            {
              if (def < 1)
              {
                def = 1;
              }
            }
            else if (retName == null || name == "string")
            {
              retName = name;
            }
          }
        }
        if (retName != null)
        {
          ValTyp = new ValType(retName, null);
        }
        else if (def > 0)
        {
          ValTyp = new ValType(def == 2 ? "double" : "float", null);
        }
        else if (size > 0)
        {
          if (it.Lang == TargetLang.Rust && retEasy != null)
          {
            ValTyp = new ValType(retEasy, null);
          }
          else
          {
            ValTyp = new ValType(size == 8 ? "long" : "int", null);
          }
        }
        // Once a type is found, outside C# every typed operand whose type differs is cast to it.
        // For shifts only the first operand is cast, never the shift amount.
        if (ValTyp != null)
        {
          ValTyp.Link(this);
          for (int i = 0; i < m_Args.Count; i++)
          {
            Expression e = m_Args[i];
            if (e.ValTyp != null && !ValType.IsEquals(e.ValTyp, ValTyp))
            {
              if (Typ != NOpers.Lshift && Typ != NOpers.Rshift && Typ != NOpers.RRshift || i <= 0)
              {
                if (it.Lang != TargetLang.CSharp) this[i] = new ExpressionTotype(ValTyp, m_Args[i]).Correct(it, false);
              }
            }
          }
        }
      }
      // No rule gave a type, so the error is reported and the untyped node is returned.
      if (ValTyp == null)
      {
        it.AddError(String.Format("Type not defined for: {0}", ToString()));
        return this;
      }
      // Member-access operands of a string result are asked to check whether their ToString call
      // can be left out.
      if (ValTyp.IsStdString)
      {
        foreach (var exp in m_Args)
        {
          if (exp is ExpressionPoint)
          {
            (exp as ExpressionPoint).CheckToStringIgnore();
          }
        }
      }
      // Merge string constant expressions
      if (Typ == NOpers.Plus && ValTyp.IsStdString && it.Lang == TargetLang.Rust)
      {
        // Adjacent quoted literals are joined: operands "\"ab\"" and "\"cd\"" become one constant
        // "\"abcd\"", and the second is removed. Stepping back one position lets the joined
        // constant be compared with its new neighbour.
        for (int i = 0; i < m_Args.Count - 1; i++)
        {
          if (m_Args[i] is ExpressionConstant && m_Args[i + 1] is ExpressionConstant)
          {
            ExpressionConstant c1 = m_Args[i] as ExpressionConstant;
            ExpressionConstant c2 = m_Args[i + 1] as ExpressionConstant;
            if (c1.Val.EndsWith("\"") && c2.Val.StartsWith("\""))
            {
              c1.Val = c1.Val.Substring(0, c1.Val.Length - 1) + c2.Val.Substring(1);
              m_Args.RemoveAt(i + 1);
              i--;
            }
          }
        }
        // When every operand merged into one literal, that constant replaces the node.
        if (m_Args.Count == 1) return m_Args[0];
      }
      return this;
    }

    /// <summary>
    /// Writes e and wraps it in parentheses when inBr is true. Callers usually pass !IsSimple.
    /// </summary>
    private static void _out(Expression e, StringBuilder res, bool inBr, GenParams pars)
    {
      if (inBr) res.Append("(");
      e.Generate(res, pars);
      if (inBr) res.Append(")");
    }
    /// <summary>
    /// The checks run in a fixed order and each returns once it has written output: lvalue-only
    /// output, event add and remove, event null tests, JS and PHP integer division, Rust identity
    /// comparison, Rust "??", Rust reference wrapping, Rust increments, then the shared
    /// per-language writers. Unknown languages get an inline "not supported" marker.
    /// </summary>
    public override void Generate(StringBuilder res, GenParams pars)
    {
      // When only lvalues are wanted and the node is nested or inside a return, an assignment or
      // increment writes just its target. This matches IsSimple.
      if (pars.OutOnlyLval)
      {
        if (Owner != null || pars.InReturn)
        {
          if ((Typ & NOpers.OperatorEq) == NOpers.OperatorEq ||
              Typ == NOpers.PlusPlusAfter || Typ == NOpers.PlusPlusBefore ||
              Typ == NOpers.MinusMinusAfter || Typ == NOpers.MinusMinusBefore)
          {
            m_Args[0].Generate(res, pars);
            return;
          }
        }
      }
      if (ArgsCount == 2)
      {
        if (Typ == (NOpers.Plus | NOpers.OperatorEq) || Typ == (NOpers.Minus | NOpers.OperatorEq))
        {
          // Event add and remove outside C#. The handler is unwrapped from a cast around a
          // delegate creation and from a one-argument "new", so "new Handler(f)" yields f. PHP
          // writes "ev->Add(f)" or "->Remove(f)". JS writes "ev.push(f)" or "Utils.removeItem(ev,
          // f)". Other targets write ".add(f)" or ".remove(f)", and Python uses "append".
          if (m_Args[0].ValTyp != null && m_Args[0].ValTyp.IsEvent && pars.Lang != TargetLang.CSharp)
          {
            Expression e = m_Args[1];
            if (e is ExpressionTotype && (e as ExpressionTotype).Arg is ExpressionNew)
            {
              e = (e as ExpressionTotype).Arg;
            }
            if (e is ExpressionNew && (e as ExpressionNew).ParamsCount == 1)
            {
              e = (e as ExpressionNew)[0].Value;
            }
            // A handler that cannot be found is written as an inline error marker rather than
            // throwing.
            if (e == null)
            {
              res.Append("[ERROR: Bad event argument]");
              return;
            }
            if (pars.Lang == TargetLang.PHP)
            {
              m_Args[0].Generate(res, pars);
              if (Typ == (NOpers.Plus | NOpers.OperatorEq)) res.Append("->Add("); else res.Append("->Remove(");
              e.Generate(res, pars);
              res.Append(")");
              return;
            }
            if (pars.Lang == TargetLang.JS)
            {
              if (Typ == (NOpers.Plus | NOpers.OperatorEq)) {
                m_Args[0].Generate(res, pars);
                res.Append(".push(");
              }
              else {
                res.Append("Utils.removeItem(");
                m_Args[0].Generate(res, pars);
                res.Append(", ");
              }
              e.Generate(res, pars);
              res.Append(")");
              return;
            }
            _out(m_Args[0], res, !m_Args[0].IsSimple(pars), pars);
            res.Append(".");
            if (Typ == (NOpers.Plus | NOpers.OperatorEq)) res.Append((pars.Lang == TargetLang.Python) ? "append(" : "add("); else res.Append("remove(");
            e.Generate(res, pars);
            res.Append(")");
            return;
          }
        }
      }
      // Comparing an event with null outside C# tests whether its handler list is empty. JS "ev !=
      // null" gives "ev.length > 0", Java uses ".size()", PHP "->count", Python "len(ev)", and
      // others ".len()". "== null" compares with "== 0".
      if (Typ == NOpers.Eq || Typ == NOpers.Noteq)
      {
        if (m_Args.Count == 2 && m_Args[1] is ExpressionNull &&
            m_Args[0].ValTyp != null && m_Args[0].ValTyp.IsEvent && pars.Lang != TargetLang.CSharp)
        {
          if (pars.Lang == TargetLang.Java || pars.Lang == TargetLang.JS || pars.Lang == TargetLang.PHP)
          {
            m_Args[0].Generate(res, pars);
            res.Append(pars.Lang == TargetLang.Java ? ".size()" : pars.Lang == TargetLang.JS ? ".length" : "->count");
          }
          else
          {
            if (pars.Lang == TargetLang.Python) res.Append("len(");
            m_Args[0].Generate(res, pars);
            res.Append(pars.Lang == TargetLang.Python ? ")" : ".len()");
          }
          if (Typ == NOpers.Noteq) res.Append(" > 0"); else res.Append(" == 0");
          return;
        }
      }
      // Numeric division in JS and PHP goes through an integer-division helper. "a /= b" is
      // written as "a = intdiv(a, b)" in PHP and as "a = Utils.intDiv(a, b)" in JS.
      if (ArgsCount == 2)
      {
        if (pars.Lang == TargetLang.JS || pars.Lang == TargetLang.PHP)
        {
          if (ValTyp != null && ValTyp.IsNumeric)
          {
            if (Typ == NOpers.Div || Typ == (NOpers.Div | NOpers.OperatorEq))
            {
              if (Typ != NOpers.Div)
              {
                m_Args[0].Generate(res, pars);
                res.Append(" = ");
              }
              res.Append(pars.Lang == TargetLang.JS ? "Utils.intDiv(" : "intdiv(");
              m_Args[0].Generate(res, pars);
              res.Append(", ");
              m_Args[1].Generate(res, pars);
              res.Append(")");
              return;
            }
          }
        }
      }
      // Rust equality on non-primitive or pseudo-enum values. Against null, a pseudo-enum compares
      // with 0, a RefCell-style type uses ".is_none()", and others use ".is_null()"; "!=" adds
      // "!". Two non-string values compare identity with std::ptr::eq: user types through
      // get_base_class(), others by reference, adding "&" unless the value already is one.
      if (ArgsCount == 2 && pars.Lang == TargetLang.Rust)
      {
        if (Typ == NOpers.Eq || Typ == NOpers.Noteq)
        {
          if (m_Args[0].ValTyp != null)
          {
            if (!m_Args[0].ValTyp.IsPrimitive || m_Args[0].ValTyp.IsPsevdoEnum)
            {
              if (m_Args[1] is ExpressionNull)
              {
                if (m_Args[0].ValTyp.IsPsevdoEnum)
                {
                  m_Args[0].Generate(res, pars);
                  res.AppendFormat(" {0} 0", Typ == NOpers.Noteq ? "!=" : "==");
                  return;
                }
                else if (Typ == NOpers.Noteq)
                {
                  res.Append("!");
                }
                m_Args[0].Generate(res, pars);
                if (m_Args[0].ValTyp.IsRustRefCell)
                {
                  res.Append(".is_none()");
                  return;
                }
                res.Append(".is_null()");
                return;
              }
              else if (!m_Args[0].ValTyp.IsStdString && m_Args[1].ValTyp != null && !m_Args[0].ValTyp.IsPsevdoEnum)
              {
                if (Typ == NOpers.Noteq)
                {
                  res.Append("!");
                }
                res.Append("std::ptr::eq(");
                if (m_Args[0].ValTyp.Real is UType)
                {
                  m_Args[0].Generate(res, pars);
                  res.Append(".get_base_class()");
                }
                else
                {
                  if (!(m_Args[0].ValTyp.IsRustRef)) res.Append("&");
                  m_Args[0].Generate(res, pars);
                }
                res.Append(", ");
                if (m_Args[1].ValTyp.Real is UType)
                {
                  m_Args[1].Generate(res, pars);
                  res.Append(".get_base_class()");
                }
                else
                {
                  if (!(m_Args[1].ValTyp.IsRustRef)) res.Append("&");
                  m_Args[1].Generate(res, pars);
                }
                res.Append(")");
                return;
              }
            }
          }
        }
      }
      // Rust "??" becomes an if/else chain. "a ?? b ?? c" gives "if !a.is_null() { a } else if
      // !b.is_null() { b } else { c }". The reference flag is turned off for the null tests and
      // restored before each branch value.
      if (ArgsCount >= 2 && pars.Lang == TargetLang.Rust && Typ == NOpers.QQ)
      {
        bool inRustRef = pars.OutRustRef;
        pars.OutRustRef = false;
        for (int i = 0; i < ArgsCount - 1; i++)
        {
          res.Append("if !");
          m_Args[i].Generate(res, pars);
          res.Append(".is_null() { ");
          pars.OutRustRef = inRustRef;
          ExpressionTotype.GenerateWithConversion(m_Args[i], ValTyp, res, pars);
          if (i + 2 == ArgsCount)
          {
            res.Append(" } else { ");
            pars.OutRustRef = inRustRef;
            ExpressionTotype.GenerateWithConversion(m_Args[i + 1], ValTyp, res, pars);
            res.Append(" }");
          }
          else
          {
            res.Append(" } else ");
          }
        }
        return;
      }
      // The reference flag is consumed here, so operands do not see it. Only a non-primitive
      // result is wrapped in "&(...)".
      if (pars.Lang == TargetLang.Rust)
      {
        if (pars.OutRustRef)
        {
          pars.OutRustRef = false;
          if (!ValTyp.IsPrimitive)
          {
            res.Append("&(");
            _generateJava(res, pars);
            res.Append(")");
            return;
          }
        }
      }
      // Rust increments are written as "x += 1". The trailing semicolon that GeneratePy1 adds for
      // Rust is removed, because the node is in expression position.
      if (pars.Lang == TargetLang.Rust)
      {
        if (Typ == NOpers.MinusMinusAfter || Typ == NOpers.MinusMinusBefore ||
            Typ == NOpers.PlusPlusAfter || Typ == NOpers.PlusPlusBefore)
        {
          GeneratePy1(res, pars);
          if (res[res.Length - 1] == ';') res.Length -= 1;
          return;
        }
      }
      if (pars.Lang == TargetLang.Java || pars.Lang == TargetLang.JS ||
          pars.Lang == TargetLang.PHP || pars.Lang == TargetLang.Rust ||
          pars.Lang == TargetLang.CSharp)
      {
        _generateJava(res, pars);
      }
      else if (pars.Lang == TargetLang.Python)
      {
        _generatePython(res, pars);
      }
      else
      {
        res.AppendFormat("[Operator {0}] not supported in {1}", Typ, pars.Lang);
      }
    }
    /// <summary>
    /// Shared writer for Java, JS, PHP, Rust and C#. The switch has only a default case, so every
    /// kind runs through the same ordered checks, and each "break" ends output once a check has
    /// written something. The final fallback joins operands with the operator symbol.
    /// </summary>
    private void _generateJava(StringBuilder res, GenParams pars)
    {
      // A bracket node writes its operand and adds parentheses only when the operand is not
      // simple, so redundant ones are dropped.
      if (Typ == NOpers.Bracket)
      {
        if (m_Args.Count > 0) _out(m_Args[0], res, !m_Args[0].IsSimple(pars), pars);
        return;
      }
      switch (Typ & ~NOpers.OperatorEq)
      {
        default:
          if (OverlayOper != null && pars.Lang != TargetLang.CSharp)
          {
            var oper = OverlayOper;
            int i;
            // An overloaded operator folds extra operands into nested calls, left first as C#
            // evaluates them. With three operands and a two-parameter operator the output is
            // T.op(T.op(a, b), c): all calls are opened first, and each is closed after its last operand.
            for (i = 0; i < m_Args.Count - (oper.ParamsCount - 1); i++)
            {
              oper.Owner.GenerateRef(res, pars);
              res.Append(pars.Lang == TargetLang.PHP ? "::" : ".");
              res.Append(((ITargetNameable)oper).TargetName);
              res.Append('(');
            }
            for (i = 0; i < m_Args.Count; i++)
            {
              if (i > 0) res.Append(", ");
              m_Args[i].Generate(res, pars);
              if (i >= oper.ParamsCount - 1) res.Append(')');
            }
            break;
          }
          // The PHP "." is spaced, since next to a digit it would be read as part of a number.
          if (pars.Lang == TargetLang.PHP && ValTyp != null && ValTyp.IsStdString)
          {
            if (Typ == NOpers.Plus)
            {
              for (int i = 0; i < m_Args.Count; i++)
              {
                if (i > 0) res.Append(" . ");
                m_Args[i].Generate(res, pars);
              }
              break;
            }
            else if (Typ == (NOpers.Plus | NOpers.OperatorEq))
            {
              m_Args[0].Generate(res, pars);
              res.Append(" = ");
              for (int i = 0; i < m_Args.Count; i++)
              {
                if (i > 0) res.Append(" . ");
                m_Args[i].Generate(res, pars);
              }
              break;
            }
          }
          // When a Rust compound assignment's member-access target is written as text ending in
          // ")", that text alone is the output, with no operator or value added. Otherwise the
          // trial text is thrown away.
          if (pars.Lang == TargetLang.Rust && (Typ & NOpers.OperatorEq) == NOpers.OperatorEq && ArgsCount == 2 && m_Args[0] is ExpressionPoint)
          {
            var sb = new StringBuilder();
            m_Args[0].Generate(sb, pars);
            if (sb.Length > 0 && sb[sb.Length - 1] == ')')
            {
              res.Append(sb.ToString());
              break;
            }
          }
          // Rust string equality: with a constant on either side it gives "x.eq(&c)", with the
          // non-constant side first; otherwise it gives "a.is_equals(b)" with b converted to a
          // static string reference. "!=" adds a leading "!".
          if (pars.Lang == TargetLang.Rust && ValTyp != null && ValTyp.IsBoolean)
          {
            if (Typ == NOpers.Eq || Typ == NOpers.Noteq)
            {
              if (ArgsCount == 2 && m_Args[0].ValTyp != null && m_Args[0].ValTyp.IsStdString)
              {
                if (Typ == NOpers.Noteq) res.Append("!");
                if (m_Args[1] is ExpressionConstant)
                {
                  m_Args[0].Generate(res, pars);
                  res.Append(".eq(&");
                  m_Args[1].Generate(res, pars);
                  res.Append(")");
                  break;

                }
                else if (m_Args[0] is ExpressionConstant)
                {
                  m_Args[1].Generate(res, pars);
                  res.Append(".eq(&");
                  m_Args[0].Generate(res, pars);
                  res.Append(")");
                  break;
                }
                _out(m_Args[0], res, !m_Args[0].IsSimple(pars), pars);
                res.Append(".is_equals(");
                ExpressionTotype.GenerateWithConversion(m_Args[1], new ValType("string", null) { RustTyp = RustRefType.RefStatic }, res, pars);
                res.Append(')');
                break;
              }
            }
          }
          // Rust concatenation of two or three strings calls concat_strings2 or concat_strings3
          // and registers the library. "+=" prefixes "a = ". Four or more operands fall through to
          // the generic join.
          if (pars.Lang == TargetLang.Rust && ValTyp != null && ValTyp.IsStdString)
          {
            if (ArgsCount == 2 || ArgsCount == 3)
            {
              if (Typ == (NOpers.Plus | NOpers.OperatorEq))
              {
                m_Args[0].Generate(res, pars);
                res.Append(" = ");
              }
              if (Typ == (NOpers.Plus | NOpers.OperatorEq) || Typ == NOpers.Plus)
              {
                res.AppendFormat("NString::concat_strings{0}(", ArgsCount);
                pars.AddLib("VELRAVEX");
                for (int i = 0; i < ArgsCount; i++)
                {
                  if (i > 0) res.Append(", ");
                  ExpressionTotype.GenerateWithConversion(m_Args[i], new ValType(m_Args[i].ValTyp) { RustTyp = RustRefType.RefStatic }, res, pars);
                }
                res.Append(')');
                break;
              }
            }
          }
          // Java string equality goes through the standard namespace's stringsEq or stringsNe
          // helper rather than "==".
          if (pars.Lang == TargetLang.Java)
          {
            if (Typ == NOpers.Eq || Typ == NOpers.Noteq)
            {
              if (m_Args.Count == 2 && m_Args[0].ValTyp != null && m_Args[0].ValTyp.IsStdString &&
                  m_Args[1].ValTyp != null && m_Args[1].ValTyp.IsStdString)
              {
                res.AppendFormat("{0}.Utils.{1}(", pars.StdNsTargetName, Typ == NOpers.Eq ? "stringsEq" : "stringsNe");
                m_Args[0].Generate(res, pars);
                res.Append(", ");
                m_Args[1].Generate(res, pars);
                res.Append(")");
                break;
              }
            }
          }
          // Unary forms (Not, Bitnot, and Minus with one operand) write the symbol and then the
          // operand.
          if (Typ == NOpers.Not || Typ == NOpers.Bitnot || Typ == NOpers.Minus && m_Args.Count == 1)
          {
            res.Append(_getOperMnem(Typ, pars.Lang));
            if (m_Args.Count > 0) _out(m_Args[0], res, !m_Args[0].IsSimple(pars), pars);
            break;
          }
          // Prefix and postfix increments keep their native form here, since Correct has already
          // rewritten the cases that need it.
          if (Typ == NOpers.PlusPlusBefore || Typ == NOpers.MinusMinusBefore)
          {
            res.Append(Typ == NOpers.PlusPlusBefore ? "++" : "--");
            if (m_Args.Count > 0) _out(m_Args[0], res, !m_Args[0].IsSimple(pars), pars);
            break;
          }
          if (Typ == NOpers.PlusPlusAfter || Typ == NOpers.MinusMinusAfter)
          {
            if (m_Args.Count > 0) _out(m_Args[0], res, !m_Args[0].IsSimple(pars), pars);
            res.Append(Typ == NOpers.PlusPlusAfter ? "++" : "--");
            break;
          }
          if (Typ == NOpers.QQ && ValTyp != null && pars.Lang != TargetLang.PHP && pars.Lang != TargetLang.CSharp)
          {
            // A simple variable or member in a two-operand "??" is repeated in a ternary. Other
            // expressions and longer chains use nested notNull helpers, so the left side is
            // evaluated only once. Java adds a cast to the result type.
            if (m_Args.Count == 2 && (m_Args[0] is ExpressionVar || (m_Args[0] is ExpressionPoint && (m_Args[0] as ExpressionPoint).Right is ExpressionVar)))
            {
              res.Append("(");
              m_Args[0].Generate(res, pars);
              res.Append(" != null ? ");
              m_Args[0].Generate(res, pars);
              res.Append(" : ");
              if (!m_Args[1].IsSimple(pars)) res.Append("(");
              m_Args[1].Generate(res, pars);
              if (!m_Args[1].IsSimple(pars)) res.Append(")");
              res.Append(")");
            }
            else
            {
              if (pars.Lang == TargetLang.Java)
              {
                res.Append('(');
                ValTyp.Generate(res, pars);
                res.Append(')');
              }
              for (int i = 0; i < m_Args.Count - 1; i++)
              {
                if (pars.Lang == TargetLang.JS)
                {
                  res.AppendFormat("Utils.notNull(");
                }
                else
                {
                  res.AppendFormat("{0}.Utils.notnull(", pars.StdNsTargetName);
                }
                m_Args[i].Generate(res, pars);
                res.Append(", ");
              }
              m_Args[m_Args.Count - 1].Generate(res, pars);
              for (int i = 0; i < m_Args.Count - 1; i++)
              {
                res.Append(')');
              }
            }
            break;
          }
          // A nested plain assignment is wrapped in parentheses, so "x = (y = z)" keeps its
          // grouping. PHP writes "= &" for reference values, and Rust converts the value to the
          // target's type.
          if (Typ == NOpers.OperatorEq && m_Args.Count == 2)
          {
            bool inBrc = Owner != null;
            if (inBrc) res.Append("(");
            m_Args[0].Generate(res, pars);
            res.Append(" = ");
            if (pars.Lang == TargetLang.PHP && m_Args[1].IsReferenceForPhpEqu)
            {
              res.Append("&");
            }
            if (pars.Lang == TargetLang.Rust)
            {
              ExpressionTotype.GenerateWithConversion(m_Args[1], m_Args[0].ValTyp, res, pars);
            }
            else
            {
              m_Args[1].Generate(res, pars);
            }
            if (Owner == null) break;
            res.Append(")");
            break;
          }
          // A system collection's getCount() compared with 0 becomes isEmpty(): "== 0" and "<= 0"
          // give "c.isEmpty()", and "!= 0" and "> 0" give "!c.isEmpty()". Other comparisons and
          // the three named XML types fall through.
          if (m_Args.Count == 2 && m_Args[1] is ExpressionConstant && (m_Args[1] as ExpressionConstant).Val == "0" &&
              ValTyp != null && ValTyp.IsBoolean && m_Args[0] is ExpressionPoint)
          {
            var point = m_Args[0] as ExpressionPoint;
            if (point.Right is ExpressionMethod && (point.Right as ExpressionMethod).Name == "getCount" &&
                point.Left.ValTyp != null && point.Left.ValTyp.IsSystem && point.Left.ValTyp.Real != null &&
                point.Left.ValTyp.Real.ArrayItemType != null &&
                !(point.Left.ValTyp.IsSystemName("XmlNodeList") || point.Left.ValTyp.IsSystemName("XmlAttribute") || point.Left.ValTyp.IsSystemName("XmlAttributeCollection")))
            {
              if (Typ == NOpers.Eq || Typ == NOpers.Le)
              {
                _out(point.Left, res, !point.Left.IsSimple(pars), pars);
                res.Append(".isEmpty()");
                break;
              }
              else if (Typ == NOpers.Noteq || Typ == NOpers.Gt)
              {
                res.Append("!");
                _out(point.Left, res, !point.Left.IsSimple(pars), pars);
                res.Append(".isEmpty()");
                break;
              }
            }
          }
          // Unsigned non-byte values compare through compareUnsigned helpers, except in C# and Rust,
          // which compare them natively. For example, "a < b" gives "Integer.compareUnsigned(a, b) < 0",
          // and Long is used when either side is long or ulong.
          if (m_Args.Count == 2 && m_Args[0].ValTyp != null && m_Args[0].ValTyp.IsUnsignedNumeric && !m_Args[0].ValTyp.IsStdByte &&
              m_Args[1].ValTyp != null && m_Args[1].ValTyp.IsUnsignedNumeric && !m_Args[1].ValTyp.IsStdByte &&
                pars.Lang != TargetLang.CSharp && pars.Lang != TargetLang.Rust)
          {
            if (Typ == NOpers.Eq || Typ == NOpers.Noteq ||
                Typ == NOpers.Ge || Typ == NOpers.Gt ||
                Typ == NOpers.Le || Typ == NOpers.Lt)
            {
              if (pars.Lang == TargetLang.PHP)
              {
                res.Append("Utils::CompareUnsigned(");
              }
              else if (pars.Lang == TargetLang.JS)
              {
                res.Append("Utils.compareUnsigned(");
              }
              else if (m_Args[0].ValTyp.IsSystemName("ulong") || m_Args[0].ValTyp.IsSystemName("long") ||
                  m_Args[1].ValTyp.IsSystemName("ulong") || m_Args[1].ValTyp.IsSystemName("long"))
              {
                res.Append("Long.compareUnsigned(");
              }
              else
              {
                res.Append("Integer.compareUnsigned(");
              }
              m_Args[0].Generate(res, pars);
              res.Append(", ");
              m_Args[1].Generate(res, pars);
              res.Append(") ");
              if (Typ == NOpers.Eq) res.Append("== 0");
              else if (Typ == NOpers.Noteq) res.Append("!= 0");
              else if (Typ == NOpers.Lt) res.Append("< 0");
              else if (Typ == NOpers.Le) res.Append("<= 0");
              else if (Typ == NOpers.Gt) res.Append("> 0");
              else if (Typ == NOpers.Ge) res.Append(">= 0");
              break;
            }
          }
          // Generic output: all operands joined by one symbol, so an n-ary "a + b + c" node is
          // written in one pass, with each operand parenthesized unless simple.
          string mnem = _getOperMnem(Typ, pars.Lang);
          if (pars.Lang == TargetLang.PHP)
          {
            if (mnem == "===" || mnem == "!==")
            {
              if (m_Args[0].ValTyp != null && m_Args[0].ValTyp.IsStdPrimitive ||
                  m_Args[1].ValTyp != null && m_Args[1].ValTyp.IsStdPrimitive)
              {
                // PHP's strict operators are loosened when a primitive operand is involved: "==="
                // becomes "==" and "!==" becomes "!=", keeping only the first two characters.
                mnem = mnem.Substring(0, 2);
              }
            }
          }
          foreach (Expression e in m_Args)
          {
            if (e != m_Args[0]) res.AppendFormat(" {0} ", mnem);
            _out(e, res, !e.IsSimple(pars), pars);
          }
          break;
      }
    }
    /// <summary>
    /// Writes statement-form updates: "x -= 1", "x += 1", or "x op= y" for two operands, using the
    /// compound symbol. Rust gets a trailing ";". Any other shape writes an inline error marker.
    /// </summary>
    public void GeneratePy1(StringBuilder res, GenParams pars)
    {
      m_Args[0].Generate(res, pars);
      if (Typ == NOpers.MinusMinusAfter || Typ == NOpers.MinusMinusBefore)
      {
        res.Append(" -= 1");
        if (pars.Lang == TargetLang.Rust)
        {
          res.Append(';');
        }
      }
      else if (Typ == NOpers.PlusPlusAfter || Typ == NOpers.PlusPlusBefore)
      {
        res.Append(" += 1");
        if (pars.Lang == TargetLang.Rust)
        {
          res.Append(';');
        }
      }
      else if (m_Args.Count == 2)
      {
        res.AppendFormat(" {0} ", _getOperMnem(Typ, pars.Lang));
        m_Args[1].Generate(res, pars);
        if (pars.Lang == TargetLang.Rust)
        {
          res.Append(';');
        }
      }
      else
      {
        res.AppendFormat(" ERROR: {0} ", ToString());
      }
    }
    /// <summary>
    /// Python writer. Bracket nodes are always parenthesized here. The checks run in order:
    /// overload calls, "??", lvalue-only output, increments, null tests, integer division, then the
    /// generic join.
    /// </summary>
    private void _generatePython(StringBuilder res, GenParams pars)
    {
      if (Typ == NOpers.Bracket)
      {
        if (m_Args.Count > 0) _out(m_Args[0], res, true, pars);
        return;
      }
      // Only overloads declared as UMemberMethod are written as calls here. Each operand is
      // written right after its open paren, so the calls nest to the right: with a two-parameter
      // operator and a, b, c the text is "T.op(a, T.op(b, c))", and the closing parens are added
      // at the end.
      if (OverlayOper is UMemberMethod)
      {
        var oper = OverlayOper as UMemberMethod;
        int braces = 0;
        int i;
        for (i = 0; i < m_Args.Count - (oper.ParamsCount - 1); i++)
        {
          oper.Owner.GenerateRef(res, pars);
          res.Append('.');
          res.Append(oper.TargetName);
          res.Append('(');
          braces++;
          m_Args[i].Generate(res, pars);
          if (i + 1 < m_Args.Count) res.Append(", ");
        }
        for (; i < m_Args.Count; i++)
        {
          m_Args[i].Generate(res, pars);
          if (i + 1 < m_Args.Count) res.Append(", ");
        }
        for (; braces > 0; braces--)
        {
          res.Append(')');
        }
        return;
      }
      // "??" becomes nested helpers: "a ?? b ?? c" gives "Utils.ifNotNull(a, Utils.ifNotNull(b,
      // c))".
      if (Typ == NOpers.QQ && ValTyp != null)
      {
        for (int i = 0; i < m_Args.Count - 1; i++)
        {
          res.AppendFormat("Utils.ifNotNull(");
          m_Args[i].Generate(res, pars);
          res.Append(", ");
        }
        m_Args[m_Args.Count - 1].Generate(res, pars);
        for (int i = 0; i < m_Args.Count - 1; i++)
        {
          res.Append(')');
        }
        return;
      }
      if (pars.OutOnlyLval)
      {
        if (m_Args.Count > 0 && Owner != null)
        {
          if ((Typ & NOpers.OperatorEq) == NOpers.OperatorEq ||
              Typ == NOpers.MinusMinusAfter || Typ == NOpers.MinusMinusBefore ||
              Typ == NOpers.PlusPlusAfter || Typ == NOpers.PlusPlusBefore)
          {
            m_Args[0].Generate(res, pars);
            return;
          }
        }
      }
      // Python has no ++ or --, so every increment, prefix or postfix, is written as the statement
      // "x += 1" or "x -= 1".
      if (Typ == NOpers.PlusPlusAfter || Typ == NOpers.MinusMinusAfter ||
          Typ == NOpers.MinusMinusBefore || Typ == NOpers.PlusPlusBefore)
      {
        m_Args[0].Generate(res, pars);
        res.AppendFormat(" {0}= 1", (Typ == NOpers.MinusMinusAfter || Typ == NOpers.MinusMinusBefore) ? "-" : "+");
        return;
      }
      // Only a null on the right is turned into "is None" or "is not None"; a null on the left
      // goes to the generic join.
      if (Typ == NOpers.Eq || Typ == NOpers.Noteq)
      {
        if (m_Args[1] is ExpressionNull)
        {
          m_Args[0].Generate(res, pars);
          if (Typ == NOpers.Noteq)
          {
            res.Append(" is not None");
          }
          else
          {
            res.Append(" is None");
          }
          return;
        }
      }
      // Integer division is wrapped in math.trunc, and "/=" assigns the truncated result, so integer
      // operands stay integral and round toward zero as in C#.
      if (Typ == (NOpers.Div | NOpers.OperatorEq) || Typ == NOpers.Div)
      {
        if (m_Args.Count == 2 && m_Args[0].ValTyp != null && m_Args[0].ValTyp.IsNumeric &&
          m_Args[1].ValTyp != null && m_Args[1].ValTyp.IsNumeric)
        {
          pars.AddLib("math");
          if (Typ != NOpers.Div)
          {
            m_Args[0].Generate(res, pars);
            res.Append(" = ");
          }
          res.AppendFormat("math.trunc(");
          _out(m_Args[0], res, !m_Args[0].IsSimple(pars), pars);
          res.Append(" / ");
          _out(m_Args[1], res, !m_Args[1].IsSimple(pars), pars);
          res.Append(")");
          return;
        }
      }
      // A one-operand node writes the symbol followed by a space, as in "not x"; longer nodes join
      // the operands with the symbol.
      string mnem = _getOperMnem(Typ, pars.Lang);
      foreach (Expression e in m_Args)
      {
        if (e != m_Args[0])
          res.AppendFormat(" {0} ", mnem);
        else if (m_Args.Count == 1) res.AppendFormat("{0} ", mnem);
        _out(e, res, !e.IsSimple(pars), pars);
        if (IgnoreRestm_Args) break;
      }
    }
    /// <summary>
    /// Only operands can contain method calls, so this node just collects from each of them.
    /// </summary>
    public override void GetMethodsWithRefOutArguments(List<ExpressionMethod> res)
    {
      foreach (Expression a in m_Args)
      {
        a.GetMethodsWithRefOutArguments(res);
      }
    }
    /// <summary>
    /// Searches the operands, and nested operator nodes within them, for a test that e is null. A
    /// type test ("is") on e counts, and so does "== null" or "!= null" with e on the left. The
    /// match uses the expressions' text, so a different node with the same text also matches.
    /// </summary>
    public bool CheckIsNull(Expression e)
    {
      foreach (Expression c in m_Args)
      {
        if (c is ExpressionTotype)
        {
          var et = c as ExpressionTotype;
          if (et.Oper == ExpressionTotype.TTOper.Is && et.Arg.ToString() == e.ToString())
          {
            return true;
          }
        }
        else if (c is ExpressionOper)
        {
          var eo = c as ExpressionOper;
          if (eo.CheckIsNull(e))
          {
            return true;
          }
          if (eo.Typ == NOpers.Eq || eo.Typ == NOpers.Noteq)
          {
            if (eo.m_Args[1] is ExpressionNull && eo.m_Args[0].ToString() == e.ToString())
            {
              return true;
            }
          }
        }
      }
      return false;
    }
    /// <summary>
    /// Maps a kind to its symbol in the target language. Plain OperatorEq is "="; for compound
    /// kinds the base symbol gets "=" appended, so Lshift|OperatorEq gives "&lt;&lt;=". Kinds with
    /// no case give "?". Python uses "not", "and" and "or", PHP and JS use strict "===" and "!==",
    /// and Rust writes bitwise not as "!".
    /// </summary>
    public static string _getOperMnem(NOpers typ, TargetLang lng)
    {
      if (typ == NOpers.OperatorEq)
      {
        return "=";
      }
      bool asEq = (typ & NOpers.OperatorEq) == NOpers.OperatorEq;
      string mnem = "?";
      switch (typ & ~NOpers.OperatorEq)
      {
        case NOpers.Plus: mnem = "+"; break;
        case NOpers.Minus: mnem = "-"; break;
        case NOpers.PlusPlusBefore: case NOpers.PlusPlusAfter: mnem = "++"; break;
        case NOpers.MinusMinusBefore: case NOpers.MinusMinusAfter: mnem = "--"; break;
        case NOpers.Not: mnem = lng == TargetLang.Python ? "not" : "!"; break;
        case NOpers.And: mnem = lng == TargetLang.Python ? "and" : "&&"; break;
        case NOpers.Bitand: mnem = "&"; break;
        case NOpers.Bitor: mnem = "|"; break;
        case NOpers.Bitxor: mnem = "^"; break;
        case NOpers.Bitnot:
          if (lng == TargetLang.Rust) { mnem = "!"; }
          else mnem = "~";
          break;
        case NOpers.Div: mnem = "/"; break;
        case NOpers.Eq: mnem = lng == TargetLang.PHP || lng == TargetLang.JS ? "===" : "=="; break;
        case NOpers.Ge: mnem = ">="; break;
        case NOpers.Gt: mnem = ">"; break;
        case NOpers.Le: mnem = "<="; break;
        case NOpers.Lt: mnem = "<"; break;
        case NOpers.Mod: mnem = "%"; break;
        case NOpers.Mult: mnem = "*"; break;
        case NOpers.Noteq: mnem = lng == TargetLang.PHP || lng == TargetLang.JS ? "!==" : "!="; break;
        case NOpers.Or: mnem = lng == TargetLang.Python ? "or" : "||"; break;
        case NOpers.Lshift: mnem = "<<"; break;
        case NOpers.Rshift: mnem = ">>"; break;
        case NOpers.RRshift: mnem = ">>>"; break;
        case NOpers.QQ: mnem = "??"; break;
      }
      if (asEq) mnem += "=";
      return mnem;
    }
    /// <summary>
    /// Maps a kind to a Python special-method name. Plus gives "__add__", and its compound form
    /// gives the in-place "__iadd__". Plain OperatorEq returns "=". Increments, "&gt;&gt;&gt;",
    /// "??" and unlisted kinds such as Not, And and Or return null.
    /// </summary>
    public static string _getPythonOverlayName(NOpers typ)
    {
      if (typ == NOpers.OperatorEq)
      {
        return "=";
      }
      bool asEq = (typ & NOpers.OperatorEq) == NOpers.OperatorEq;
      string mnem = null;
      switch (typ & ~NOpers.OperatorEq)
      {
        case NOpers.Plus: mnem = "add"; break;
        case NOpers.Minus: mnem = "sub"; break;
        case NOpers.Bitand: mnem = "and"; break;
        case NOpers.Bitor: mnem = "or"; break;
        case NOpers.Bitxor: mnem = "xor"; break;
        case NOpers.Bitnot: mnem = "invert"; break;
        case NOpers.Div: mnem = "truediv"; break;
        case NOpers.Eq: mnem = "eq"; break;
        case NOpers.Ge: mnem = "ge"; break;
        case NOpers.Gt: mnem = "gt"; break;
        case NOpers.Le: mnem = "le"; break;
        case NOpers.Lt: mnem = "lt"; break;
        case NOpers.Mod: mnem = "mod"; break;
        case NOpers.Mult: mnem = "mul"; break;
        case NOpers.Noteq: mnem = "ne"; break;
        case NOpers.Lshift: mnem = "lshift"; break;
        case NOpers.Rshift: mnem = "rshift"; break;
        case NOpers.RRshift: break;
        case NOpers.PlusPlusBefore: break;
        case NOpers.PlusPlusAfter: break;
        case NOpers.MinusMinusBefore: break;
        case NOpers.MinusMinusAfter: break;
        case NOpers.QQ:
          break;
      }
      if (mnem == null) return null;
      return String.Format("__{0}{1}__", asEq ? "i" : "", mnem);
    }
  }
}
