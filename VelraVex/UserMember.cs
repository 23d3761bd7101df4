/*
 * Base for user-declared members of a type: it holds the name, target name, value type, modifier
 * flags and documentation comments, and derives static-ness and privacy from the flags.
 * DoBeforeSecondStep links the value type and DoSecondStep checks the name and the type;
 * subclasses extend both. _outModifs writes the annotations and keywords in front of a
 * declaration. GenerateOwner writes the qualifier each target language needs before a member
 * reference. _correctDefault adapts a default value for targets other than C#, and may move its
 * initialization into the owning type.
 */
using System;
using System.Text;
using System.Collections.Generic;
namespace VelraVex
{
public class UserMember : StructNode, IMember, IHasDocumentation
{
   private List<DocumentationComment>  m_DocComments = new List<DocumentationComment>();
   ///<summary>Member name in class.</summary>
   public string Name { get; set; }
   private string  m_TargetName;
   public virtual string TargetName
   { get { return m_TargetName; } set { m_TargetName = value; } }

   public List<string>  TargetLangAttrs;
   public object  Tag;
   
   ///<summary>Set MethodDecl.Name to TargetLang method names</summary>
   public virtual void SetTargetNames() {}
 
   public List<DocumentationComment> DocComments { get { return m_DocComments; } }
   /// <summary>
   /// Each of these three scans the documentation comments in order and answers from the first one
   /// of its kind: the text, or null if there is none; MarkComment only tells whether a Mark
   /// comment exists.
   /// </summary>
   public string SummaryComment
   { get { if (DocComments != null) foreach (DocumentationComment dcm in DocComments) if (dcm.Typ == DocumentationCommentType.Summary) return dcm.Text; return null; } }
   public string DefaultComment
   { get { if (DocComments != null) foreach (DocumentationComment dcm in DocComments) if (dcm.Typ == DocumentationCommentType.Default) return dcm.Text; return null; } }
   public bool MarkComment
   { get { if (DocComments != null) foreach (DocumentationComment dcm in DocComments) if (dcm.Typ == DocumentationCommentType.Mark) return true; return false; } }

   public bool ContainsTargetLangAttrs(string val)
   {
     if (TargetLangAttrs == null)  return false;
     // The comparison ignores case, so "PHP" matches "php"; a null list matches nothing.
     foreach (string s in TargetLangAttrs)
       if (string.Compare(s, val, true) == 0)  return true;
     return false;
   }

   public IType Owner { get { return OwnerType; } }
   
   private ValType             m_ValTyp;
   public virtual ValType ValTyp { get { return m_ValTyp; } set { m_ValTyp = value; } }
   public bool      Ignored { get { return false; } }
   public MemberModifier Modifs { get; set; }
   /// <summary>
   /// A member counts as static when marked Static, when it is a const field, or when its parent
   /// type is static, or, for PHP, an enum (whose items are static members there).
   /// </summary>
   public bool      IsStatic
   {
     get { if ((Modifs & MemberModifier.Static) == MemberModifier.Static)  return true;
           if ((Modifs & MemberModifier.Const) == MemberModifier.Const && this is UserField)  return true;
           if (Parent is UserType)
           {
             if (((Parent as UserType).Modifs & MemberModifier.Static) == MemberModifier.Static)  return true;
             if ((Parent as UserType).Typ == TypeKind.Enum && Lang == TargetLang.PHP)  return true;
           }
           return false; 
     }
   }
   public bool      IsPrivate { get { return (Modifs & MemberModifier.Private) != 0; } }
   public bool      IsSystem { get { return false; } }

   ///<summary>Constructor.</summary>
   public UserMember(StructNode own) : base(own)
   {
   }
   public void DoBeforeBeforeSecondStep()
   {
   }
   ///<summary calling DoAfterSecondStep for IType | StructNode></summary>
   public void DoAfterSecondStep()
   {
   }
   ///<summary calling DoSecondStep for IType | StructNode></summary>
   public virtual void DoBeforeSecondStep()
   {
     if (ValTyp != null)
       ValTyp.Link(this);
   }
   ///<summary calling DoSecondStep for IType | StructNode></summary>
   public virtual void DoSecondStep()
   {
	// Only code points above 128 trigger the warning, and the loop stops after the first one, so a
	// name gets at most one warning.
	if (Name != null)
        foreach (char x in Name)
          if (x > 128) { AddWarning(string.Format("Don't use nonlatic chars for identifiers ({0})", Name)); break; }

     if (ValTyp != null)
       ValTyp.CheckCorrect(this);
   }
     ///<summary Parse throws definitions></summary>
   public virtual void ParseThrows()
   {
   }
   
     protected void  _outModifs(StringBuilder  res, GenParams  pars)   // java, cs
     {
      // When DocIdentity is set, the keywords are wrapped in a highlight span that is closed at
      // the end of this method.
      if (pars.DocIdentity != null)
        pars.OutHilightSpan(res);
      // In Java the Override and JUnit flags become annotations, each on its own line, before the
      // access keyword. Set-up and clean-up run around each test, as in MSTest.
      if (pars.Lang == TargetLang.Java)
      { if ((Modifs & MemberModifier.Override) != 0)
        { res.AppendFormat("@Override"); pars.OutNewline(res); 
        }
        if ((Modifs & MemberModifier.Unittest) != 0)
        { res.AppendFormat("@org.junit.Test"); pars.OutNewline(res); 
        }
        if ((Modifs & MemberModifier.UnittestBefore) != 0)
        { res.AppendFormat("@org.junit.Before"); pars.OutNewline(res); 
        }
        if ((Modifs & MemberModifier.UnittestAfter) != 0)
        { res.AppendFormat("@org.junit.After"); pars.OutNewline(res); 
        }
      }
      // The Internal flag becomes "internal" only for C# output; otherwise it counts like Public.
      // Protected and then Private come next. With no access flag, C# output gets no keyword;
      // other output gets "public" if the member's own language is PHP and "private" otherwise.
      if ((Modifs & MemberModifier.Internal) != 0 && pars.Lang == TargetLang.CSharp)  res.Append("internal ");
       else
      if ((Modifs & (MemberModifier.Public | MemberModifier.Internal)) != 0)      res.Append("public ");
      else
      if ((Modifs & MemberModifier.Protected) != 0)                               res.Append("protected ");
      else
      if ((Modifs & MemberModifier.Private) != 0)                                 res.Append("private ");
      else
      if (pars.Lang != TargetLang.CSharp)                                        
      { if (Lang == TargetLang.PHP)
          res.Append("public ");
        else
          res.Append("private ");
      }
      // At most one of static, virtual and override is written, with static taking precedence;
      // virtual and override are written only for C# output.
      if ((Modifs & MemberModifier.Static) != 0)                                                res.Append("static ");
      else
      if (pars.Lang == TargetLang.CSharp && (Modifs & MemberModifier.Virtual) != 0)                 res.Append("virtual ");
      else
      if (pars.Lang == TargetLang.CSharp && (Modifs & MemberModifier.Override) != 0)                res.Append("override ");
      // The Volatile flag is written as volatile, only in Java and C#.
      if ((Modifs & MemberModifier.Volatile) != 0)
      { if (Lang == TargetLang.Java || Lang == TargetLang.CSharp)  res.Append("volatile ");
      }
      // Volatile and const test the member's own Lang, not the output language in pars.
      if ((Modifs & MemberModifier.Const) != 0 && Lang == TargetLang.CSharp)                    res.Append("const ");
      if (pars.DocIdentity != null)
        res.Append("</span>");
     }

   ///<summary (cs) generate expression that get structure (class, file) with this member.></summary>
   public void GenerateOwner(StringBuilder res, GenParams pars)
   {
    // Nothing is added when the text already ends in a dot or when the member belongs to the type
    // being generated. In C# an instance member is left unqualified; a static member in C#, or any
    // other member in Java, gets the owner reference and a dot.
    if (pars.Lang == TargetLang.CSharp || pars.Lang == TargetLang.Java)
    {
      if (res.Length > 0 && res[res.Length-1] == '.')
        return;
      UType own = OwnerType;
      if (own == pars.CurType)
        return;
      if (pars.Lang == TargetLang.CSharp && !IsStatic) 
        return;
      own.GenerateRef(res, pars);
      res.Append(".");
    }
    else if (pars.Lang == TargetLang.Rust)
     {
      // Enum items are module constants, qualified like static members.
      bool isStatic = IsStatic || (this is UserField && (this as UserField).IsEnumItem);
      // In Rust, after a dot already written, a static or enum-item member turns that dot into
      // "::", and an instance member keeps it.
      if (res.Length > 0 && res[res.Length-1] == '.')
      {
        if (isStatic)
        { res.Length -=1;
          res.Append("::");
        }
        return;   
      }
      UType own = OwnerType;
      // Inside its own type a member is reached through "self.". A static member elsewhere uses
      // "self." when the current type's RustStaticType is the owner, the owner's RustGlobalRef
      // when it has a global name, and otherwise the owner path followed by "::".
      if (own == pars.CurType)                                                         
      {
          res.Append("self.");
      }
      else
      { if (isStatic)
        { if (pars.CurType is UserType && own == (pars.CurType as UserType).RustStaticType)
            res.Append("self.");
          else
          if (own is UserType && (own as UserType).RustGlobalName != null)
            res.AppendFormat("{0}.", (own as UserType).RustGlobalRef);
          else
          { own.GenerateRef(res, pars);
            res.Append("::");
          }
        }
        else
        { // A member of a base class is reached through one "base." per level.
          // RustParentCoef gives the number of base levels, so a coefficient of 2 yields
          // "self.base.base."; without one, the owner reference and a dot are used.
          if (pars.CurType is UserType && own is UserType && (pars.CurType as UserType).RustParentCoef(own as UserType) > 0)
          { res.Append("self.");
            for (int lev = (pars.CurType as UserType).RustParentCoef(own as UserType); lev > 0; lev--)
              res.Append("base.");
          }
          else
          { own.GenerateRef(res, pars);
            res.Append(".");
          }
        }
      }
    }
    else if (pars.Lang == TargetLang.Python || pars.Lang == TargetLang.JS)
    {
      // A trailing dot means the member is already qualified and nothing is added, except when the
      // text ends in "...", which goes on as if unqualified.
      if (res.Length > 0 && res[res.Length-1] == '.')
      { if (res.Length > 3 && res[res.Length-2] == '.' && res[res.Length-3] == '.')
        {
        }
        else
          return;
      }
      if (!IsStatic)
      {
        // An instance member gets "this." in JS or "self." in Python only when the current type is
        // the owner or TypeHelper.Contains reports the owner for it.
        if (pars.CurType == OwnerType || TypeHelper.Contains(pars.CurType, OwnerType, 0))
          res.Append(pars.Lang == TargetLang.JS ? "this." : "self.");
      }
      else // static
      { IType own = OwnerType;
        // In Python, an enum item used from inside its enum, from a type the enum owns, or with no
        // current type is written with no qualifier.
        if (Lang == TargetLang.Python && this is UserField && pars.IsEnumItem)
        { if (own == pars.CurType || pars.CurType == null || (pars.CurType is UType && (pars.CurType as UType).OwnerType == own))
            return;   // in --::en::item-- (en) we can remove 'en::' before item
        }
        (own as IType).GenerateRef(res, pars);
        res.Append(".");
      }
    }
    else if (pars.Lang == TargetLang.PHP)
    {
      if (!IsStatic)
      {
        // After "->" or "parent::" the member is already qualified; otherwise "$this->" is added
        // when inside the owner.
        if (res.Length > 1 && res[res.Length-1] == '>' && res[res.Length-2] == '-')
          return; // skip '->'
        if (res.Length > 8 && res[res.Length-1] == ':' && res[res.Length-2] == ':' && res.ToString().EndsWith("parent::"))
          return; // skip 'parent::'
        if (pars.CurType == OwnerType || TypeHelper.Contains(pars.CurType, OwnerType, 0))
          res.Append("$this->");
      }
      else // static
      {
        if (res.Length > 1 && res[res.Length-1] == ':' && res[res.Length-2] == ':')
          return; // skip '::'
        // A static member reached through "->" has that arrow overwritten in place, e.g. "$obj->"
        // becomes "$obj::".
        if (res.Length > 1 && res[res.Length-1] == '>' && res[res.Length-2] == '-')
        { res[res.Length-2] = ':';
          res[res.Length-1] = ':';
          return; // '->' to '::'
        }
        UType own = OwnerType;
        own.GenerateRef(res, pars);
        res.Append("::");
      }
    }
    else
        res.AppendFormat("[error generate owner {0} in {1}]", this.ToString(), pars.Lang);
   }
   ///<summary>(cs) correct static Default;  if numeric type and can overflow - set bool;  if is object default may add ctor.</summary>
   protected Expression _correctDefault(Expression Default, ref bool CanSignedOverflow)
   {
     // C# output keeps the default as written; other languages get it converted to the member type
     // when the types differ.
     if (Lang == TargetLang.CSharp)                           { return Default; }
     if (Default != null && !ValType.IsEquals(Default.ValTyp, ValTyp))
                Default = new ExpressionTotype(ValTyp, Default) .Correct(this);
     if (Default != null && ValTyp != null && ValTyp.IsNumeric)
     { string val = null;
       if (Default is ExpressionConstant)  val = (Default as ExpressionConstant).Val;
       else if (Default is ExpressionTotype && (Default as ExpressionTotype).Arg is ExpressionConstant)
         val = ((Default as ExpressionTotype).Arg as ExpressionConstant).Val;
       // Only constants that are not negative and not "0" are checked, after L and U suffixes are
       // stripped. A hex value whose first digit is 8 to F is taken as 8 shifted left by 4 for
       // each further digit: "0x80000000" gives 8 << 28 = 2147483648, which sets the flag for int
       // or uint. Decimal "40000" sets it for short or ushort, whose limit is 32768. Other hex
       // values leave ival at 0.
       if (val != null && val[0] != '-' && val != "0")
       { long ival = 0;
         while (val.EndsWith("L") || val.EndsWith("U")) val = val.Substring(0, val.Length-1);
         if (val.StartsWith("0x"))
         { if ("89aAbBcCdDeEfF".IndexOf(val[2]) >= 0)
           { ival = 8;
             for (int j = 3; j < val.Length; j++) ival = ival << 4;
           }
         }
         else long.TryParse(val, out ival);
         if ((ValTyp.Real.Name == "uint" || ValTyp.Real.Name == "int") && ival >= 2147483648L) { CanSignedOverflow = true; }
         else if ((ValTyp.Real.Name == "ushort" || ValTyp.Real.Name == "short") && ival >= 32768L) { CanSignedOverflow = true; }
       }
     }
     // static SType.Arr<> = new SType.Arr<>(); -> SType.Arr<> = new SType.Arr<>() in CtorMethod
     if (Default == null && ValTyp != null && this is UserField && ValTyp.ArrayDim == 0)
       if (ValTyp.IsEvent)
     { Default = new ExpressionNew();
       // A non-array event field with no default gets a new instance of its type. In Java a static
       // one is instead registered in the owner's InternalHandles and reparented to the owner
       // type, and null is returned.
       Default.ValTyp = ValTyp;
       Default = Default.Correct(this);
       if (IsStatic && Lang == TargetLang.Java && this is UserField)
       { (OwnerType as UserType).InternalHandles.Add(this as UserField, Default);
         Parent = OwnerType;
         Default = null;
       }
     }
     // In Java, a field whose type's parent is owned by this member's parent has its default
     // turned into the assignment "Name = Default". Static fields record the value in
     // InternalHandles and are reparented to the owner, and instance fields add the assignment to
     // ConstrFieldsInits. Either way null is returned, so no inline initializer remains.
     if (Default != null && Lang == TargetLang.Java && ValTyp != null && ValTyp.Real is UserType && (ValTyp.Real as UserType).Parent != null && (ValTyp.Real as UserType).Parent.OwnerType == Parent && this is UserField)
     { OperatorExpression oex = new OperatorExpression (OwnerType as StructNode);
       ExpressionOper assign = new ExpressionOper { Typ = NOpers.OperatorEq };
       oex.Expr = assign;
       assign[0] = new ExpressionVar { Name = Name, Real = this as UserField };
       assign[1] = Default;
       Default = null;
       if (IsStatic)
       { (OwnerType as UserType).InternalHandles.Add(this as UserField, assign[1]);
         Parent = OwnerType;
       }
       else 
         (OwnerType as UserType).ConstrFieldsInits.Add(oex);
     }
     return Default;
   }
}
}
