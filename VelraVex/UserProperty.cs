/*
 * Models a property whose getter, mutating getter and setter are separate methods linked back to
 * it through GetSetParent. When it overrides a base property, DoBeforeSecondStep finds that
 * property, and any accessor not set here is then taken from it. In a type marked as a resource,
 * the getter is bound to a resource file, renamed in SetTargetNames and written as code that reads
 * the embedded resource. DoSecondStep parses and adapts the default value, Generate writes the C#
 * declaration, and GenerateRef writes a qualified reference.
 */
using System;
using System.Text;
namespace VelraVex
{
public class UserProperty : UserMember, UMemberProperty
{
   public IUnparsedData UnparsedData;
   public Expression Default;
   private IMemberMethod m_GetMethod;
   /// <summary>
   /// Falls back to the overridden property's accessor, so an override that redefines only the
   /// setter still reports the base getter. Assigning a UserMethod makes this property its
   /// GetSetParent and passes on TargetLangAttrs when the method has none.
   /// </summary>
   public IMemberMethod GetMethod
   { get { if (m_GetMethod != null) return m_GetMethod;
           if (Overrided != null)  return Overrided.GetMethod;
           return null;
         }
     set { m_GetMethod = value; if (value is UserMethod) { (value as UserMethod).GetSetParent = this; if ((value as UserMethod).TargetLangAttrs == null && TargetLangAttrs != null) (value as UserMethod).TargetLangAttrs = TargetLangAttrs; } }
   } 
   private IMemberMethod m_GetMutMethod;
   public IMemberMethod GetMutMethod
   { get { if (m_GetMutMethod != null) return m_GetMutMethod;
           if (Overrided != null)  return Overrided.GetMutMethod;
           return null;
         }
     // The mutating getter and the setter are also marked as modifying the instance.
     set { m_GetMutMethod = value; if (value is UserMethod) { (value as UserMethod).GetSetParent = this; (value as UserMethod).ModifyInstance = ModifyMode.Modif; if ((value as UserMethod).TargetLangAttrs == null && TargetLangAttrs != null) (value as UserMethod).TargetLangAttrs = TargetLangAttrs; } }
   } 
   private IMemberMethod m_SetMethod;
   public IMemberMethod SetMethod
   { get { if (m_SetMethod != null) return m_SetMethod;
           if (Overrided != null)  return Overrided.SetMethod;
           return null;
         }
     set { m_SetMethod = value; if (value is UserMethod) { (value as UserMethod).GetSetParent = this; (value as UserMethod).ModifyInstance = ModifyMode.Modif; if ((value as UserMethod).TargetLangAttrs == null && TargetLangAttrs != null) (value as UserMethod).TargetLangAttrs = TargetLangAttrs; } }
   } 

   public Resource  ResourceFile;
   
   public UserProperty Overrided { get; set; }
   public object  Tag { get; set; }

   public override string ToString()
   {
     return string.Format("{0} {1} {2} {3}{4} {5}", ValTyp, Name, '{', (GetMethod == null) ? "" : "get;", (SetMethod == null) ? "" : "set;", '}');
   }
   ///<summary Constructor.></summary>
   public UserProperty(StructNode own) : base(own) {}
   ///<summary calling DoSecondStep for IType | StructNode></summary>
   public override void DoBeforeSecondStep()
   {
     base.DoBeforeSecondStep();
     
     // The resource name comes from the getter's unparsed body. Once a name is found the method
     // returns here, found or not, so the overridden-property lookup below is skipped. With no
     // name, an error is added and the lookup still runs.
     if (OwnerType is PType && (OwnerType as PType).IsResource && m_GetMethod is UserMethod && (m_GetMethod as UserMethod).Body != null)
     {
       Block body = (m_GetMethod as UserMethod).Body;
       if (body.UnparsedData != null)
       {
         string res = body.UnparsedData.FindResourceName();
         if (res != null)
         { ResourceFile = Global.Linker.SearchResource(res, this) as Resource;
           (GetMethod as UserMethod).ResourceFile = ResourceFile;
           if (ResourceFile == null)
             AddError(string.Format("Resource file for '{0}' not found", res));
           return;
         }
       }
       AddError("Resource file not found");
     }
     
     if ((Modifs & MemberModifier.Override) == MemberModifier.Override
       && OwnerType.Basetypes.Count > 0 && OwnerType.Basetypes[0].Real is UserType)
     { 
       // Only the first base type is searched, by name; a member of that name that is not a
       // UserProperty leaves Overrided null.
       IVariable ctf = (OwnerType.Basetypes[0].Real as UserType).FindVar(Name);
       if (ctf != null)  Overrided = ctf as UserProperty;
     }
   }
   ///<summary Set TargetName of resource getter and of accessors.></summary>
   public override void SetTargetNames()
   {
     // A resource getter is named "get" plus the property name with its first letter in uppercase,
     // e.g. "logo" gives "getLogo".
     if (OwnerType is PType && (OwnerType as PType).IsResource && m_GetMethod is UserMethod)
     { string s = Name;
       if (char.IsLower(s[0]))
         s = string.Format("{0}{1}", char.ToUpper(s[0]), s.Substring(1));
       (m_GetMethod as UserMethod).Name = (m_GetMethod as UserMethod).TargetName = "get"+s;
     }
     // Python accessors get a leading underscore on their target names, added after any resource
     // renaming.
     if (Lang == TargetLang.Python)
     { if (m_GetMethod is UserMethod)
         (m_GetMethod as UserMethod).TargetName = "_"+(m_GetMethod as UserMethod).TargetName;
       if (m_SetMethod is UserMethod)
         (m_SetMethod as UserMethod).TargetName = "_"+(m_SetMethod as UserMethod).TargetName;
     }
   }

   ///<summary calling DoSecondStep for IType | StructNode></summary>
   public override void DoSecondStep()
   {
     // For targets other than C#, a setter gets a return value added unless the property type is
     // an event.
     if (m_SetMethod is UserMethod && Lang != TargetLang.CSharp)
     { if (ValTyp == null || !ValTyp.IsEvent)
         (m_SetMethod as UserMethod).AddReturnValue();
     }

     // The unparsed default is parsed once and then cleared, so a later call keeps the parsed
     // value.
     if (UnparsedData != null)
     {
       Default = UnparsedData.ParseExpression(this);
       UnparsedData = null;
     }
     bool canSignedOverflow = false;
     Default = _correctDefault(Default, ref canSignedOverflow);
   }
    ///<summary>Generate TargetLang code in pars.Lang from struct description for this node.</summary>
   public override void Generate(StringBuilder res, GenParams pars)
   {
     if (pars.Lang == TargetLang.CSharp)
     {
       if (DocComments != null)
         DocumentationComment.Generate(DocComments, res, pars, this);
       pars.OutNewline(res);
       // An enum owner gets neither modifiers nor accessor bodies, only "get;" and "set;" stubs.
       if (OwnerType.Typ != TypeKind.Enum)  _outModifs(res, pars);
       if ((Modifs & MemberModifier.Abstract) != 0)  res.Append("abstract ");
       ValTyp.Generate(res, pars);
       res.AppendFormat(" {0}", TargetName);
       if (OwnerType.Typ == TypeKind.Enum)
       { res.Append(" {");
         if (GetMethod != null)  res.Append(" get;");
         if (SetMethod != null)  res.Append(" set;");
         res.Append(" }");
         return;
       }
       pars.OutNewline(res);
       res.Append("{");
       GenParams pp = pars.CreateNext();
       // An override skips an accessor taken from the base property, so only accessors it actually
       // redefines are written.
       if (GetMethod != null)
           if ((Modifs & MemberModifier.Override) == 0 || (GetMethod as UserMethod).GetSetParent == this)
       { pp.OutNewline(res);
         res.Append("get");
         // A resource getter reads its file from the output's embedded resources, a string decoded as UTF-8.
         if (ResourceFile != null)
         { GenParams pr = pp.CreateNext();
           pp.OutNewline(res); res.Append("{");
           // The stream is looked up by ManifestName in the assembly of the owning type and closed
           // after it is copied.
           pr.OutNewline(res); res.AppendFormat("System.IO.Stream istr = typeof({0}).Assembly.GetManifestResourceStream(\"{1}\");", (OwnerType as UserType).TargetName, ResourceFile.ManifestName);
           pr.OutNewline(res); res.Append("System.IO.MemoryStream dat = new System.IO.MemoryStream();");
           pr.OutNewline(res); res.Append("istr.CopyTo(dat);");
           pr.OutNewline(res); res.Append("istr.Close();");
           pr.OutNewline(res); res.Append(ValTyp.IsStdString ? "return System.Text.Encoding.UTF8.GetString(dat.ToArray());" : "return dat.ToArray();");
           pp.OutNewline(res); res.Append("}");
         }
         else if ((GetMethod as UserMethod).Body != null && OwnerType.Typ != TypeKind.Interface)   (GetMethod as UserMethod).Body.Generate(res, pp);
         else res.Append(";");
       }
       if (SetMethod != null)
           if ((Modifs & MemberModifier.Override) == 0 || (SetMethod as UserMethod).GetSetParent == this)
       { pp.OutNewline(res);
         res.Append("set");
         // As with the getter, an interface owner or a missing body gives "set;".
         if ((SetMethod as UserMethod).Body != null && OwnerType.Typ != TypeKind.Interface)   (SetMethod as UserMethod).Body.Generate(res, pp);
         else res.Append(";");
       }
       pars.OutNewline(res);
       res.Append("}");
       // A default is written after the closing brace as a property initializer, e.g. "{ get; } =
       // 5;".
       if (Default != null)
       { res.Append(" = ");
         Default.Generate(res, pars);
         res.Append(";");
       }
     }
   }
   public virtual void  GenerateRef(StringBuilder res, GenParams pars, IExpression lval)
   {
     // Other languages get a marker text in place of code.
     if (pars.Lang == TargetLang.Python || pars.Lang == TargetLang.JS || pars.Lang == TargetLang.CSharp)
     { GenerateOwner(res, pars);
       res.Append(TargetName);
     }
     else
       res.AppendFormat("[ref prop] not supported in {0}! ", pars.Lang);
   }
}

}
