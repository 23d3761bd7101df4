/*
 * Models an indexer member and writes it as a C# "this[...]" declaration. Its parameters are kept
 * in m_Params. DoSecondStep runs the base member checks, then the parameters' checks, and outside
 * C# adds a return value to the setter. Generate writes the parameters in order and writes nothing
 * for other target languages. GenerateCall passes element access on to the getter.
 */
using System;
using System.Text;
using System.Collections.Generic;
namespace VelraVex
{
public class UserIndexer : UserMember, UMemberIndexer
{
   public IMemberMethod GetMethod { get; set; }
     public IMemberMethod GetMutMethod { get; set; }
     public IMemberMethod SetMethod  { get; set; }
   public bool      IgnoreGetMethod { get { return false; } }
   
   private List<MethodParameter>  m_Params = new List<MethodParameter>();
   public List<MethodParameter> Params { get { return m_Params; } }
   public int  ParamsCount { get { return m_Params.Count; } }
   /// <summary>
   /// Returns null rather than throwing for an index outside 0..ParamsCount-1; e.g. GetParam(2) on
   /// a two-parameter indexer gives null.
   /// </summary>
   public IMethodParameter  GetParam(int i) { if (i >= 0 && i < m_Params.Count) return m_Params[i]; return null; }
   ///<summary Constructor.></summary>
   public UserIndexer(StructNode own) : base(own) {}
   public override string ToString() { return "Indexer"; }
   
   ///<summary calling DoSecondStep for IType | StructNode></summary>
   public override void DoSecondStep()
   {
     base.DoSecondStep();
     
     foreach (MethodParameter mp in Params)
       mp.DoSecondStep(this);

     // Only a UserMethod setter is changed, and only when the member's own language is not C#.
     if (SetMethod is UserMethod && Lang != TargetLang.CSharp)
       (SetMethod as UserMethod).AddReturnValue();
   }

   public override void Generate(StringBuilder res, GenParams pars)
   {
     if (pars.Lang == TargetLang.CSharp)
     {
       if (DocComments != null)
         DocumentationComment.Generate(DocComments, res, pars, this);
       pars.OutNewline(res);
       if (OwnerType.Typ != TypeKind.Interface)  _outModifs(res, pars);
       ValTyp.Generate(res, pars);
       res.AppendFormat(" this[");
       // Parameters are joined with commas, so two parameters give "this[int i, int j]".
       for (int i = 0; i < ParamsCount; i++)
       { if (i > 0) res.Append(", ");
         Params[i].Generate(res, pars);
       }
       res.AppendFormat("]");
       // In an interface owner the indexer is written without modifiers and with accessor stubs only.
       if (OwnerType.Typ == TypeKind.Interface)
       { res.Append(" {");
         if (GetMethod != null)  res.Append(" get;");
         if (SetMethod != null)  res.Append(" set;");
         res.Append(" }");
         return;
       }
       pars.OutNewline(res);
       res.Append("{");
       // Accessors are written one indent level deeper than the braces. Each is "get" or "set"
       // followed by its body block, or by ";" when it has no body.
       GenParams pp = pars.CreateNext();
       if (GetMethod != null)
       { pp.OutNewline(res);
         res.Append("get");
         if ((GetMethod as UserMethod).Body != null)  (GetMethod as UserMethod).Body.Generate(res, pp);
         else res.Append(";");
       }
       if (SetMethod != null)
       { pp.OutNewline(res);
         res.Append("set");
         if ((SetMethod as UserMethod).Body != null)  (SetMethod as UserMethod).Body.Generate(res, pp);
         else res.Append(";");
       }
       pars.OutNewline(res);
       res.Append("}");
     }
   }
    ///<summary>(cs) generate call on method or getter/setter</summary>
   public void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args)
   {
     // Only the getter is consulted; if it is not an ITargetMethod, nothing is appended.
     if (GetMethod is ITargetMethod)
       (GetMethod as ITargetMethod).GenerateCall(res, pars, lval, args, null);
   }
}
}
