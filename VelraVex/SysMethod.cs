/*
 * Describes a system library method for the translator: its names, parameters, generic parameters,
 * declared exceptions and per-language targets that check and generate calls. The constructor
 * registers a C# target, and AddTarget adds or replaces one per language. CheckCall and
 * GenerateCall dispatch only to a target registered here for the exact language. GetTarget also
 * searches same-named methods of the owner's system base types. Link resolves constraint,
 * parameter and exception types and throws on any type that stays unlinked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelraVex
{
	internal class SysMethod:SysMember,SMemberMethod
	{
		public string AltName;
		public SysMethod(SysType own):base(own)
		{
			this.OwnerType=own;
			SysCSharpTargetMethod t=new SysCSharpTargetMethod(this);
			Targets.Add(TargetLang.CSharp,t);
		}
		private ModifyMode m_ModifyInstance=ModifyMode.NotModif;
		public bool ChangeListLength{get;set;}
		public ModifyMode ModifyInstance
		{
			get{return m_ModifyInstance;}
			set{
				m_ModifyInstance=value;
			}
		}
		public bool IgnoreRefOutParams{get;set;}
		public IHasGetSetMethods GetSetParent{get {return null;}}
		public string Name{get;set;}
		public bool CheckName(string name)
		{
			if(name==Name) return true;
			if(AltName!=null && name==AltName) return true;
			return false;
		}

		/// <summary>
		/// Tries the exact language first. Then, for each system base type of the owner, it finds a
		/// method with the same name and parameter count and recurses, so a target inherited
		/// further up the chain is returned. Returns null if none is found.
		/// </summary>
		public ITargetMethod GetTarget(TargetLang lang)
		{
			if(Targets.ContainsKey(lang)) return Targets[lang];
			if(OwnerType!=null)
			{
				foreach(ValType tp in OwnerType.Basetypes)
				if(tp.Real is SysType)
				{
					SysMethod m=(tp.Real as SysType).FindMethod(this.Name, m_Params.Count);
					if(m!=null)
					{
						var t=m.GetTarget(lang);
						if(t!=null) return t;
					}
				}
			}
			return null;
		}

		
		private List<SysMethodParameter> m_Params=new List<SysMethodParameter>();
		public int ParamsCount {get {return m_Params.Count;}}
		public IMethodParameter GetParam(int i)
		{
			if(i>=0 && i<m_Params.Count) return m_Params[i];
			return null;
		}
		public override string ToString ()
		{
			StringBuilder res=new StringBuilder();
			res.AppendFormat("{0}(",Name==null?"?":Name);
			for(int i=0;i<m_Params.Count;i++)
			{
				if(i>0) res.Append(", ");
				res.Append(m_Params[i]);
			}
			res.Append(")");
			if(ValTyp!=null) res.AppendFormat(" {0}",ValTyp);
			return res.ToString();
		}
		public void AddParameter(SysMethodParameter p)
		{
			m_Params.Add(p);
		}

		public List<ValType> ThrowedExceptions=new List<ValType>();
		private List<IType> m_AllThrowedExceptions=null;
		/// <summary>
		/// Holds the distinct resolved types of ThrowedExceptions, dropping unresolved and repeated
		/// ones. The list is rebuilt when the cache is missing or its count differs from the
		/// declared list. Returns null when nothing is declared.
		/// </summary>
		public List<IType> AllThrowedExceptions
		{
			get{
				if(ThrowedExceptions.Count==0) return null;
				if(m_AllThrowedExceptions==null || m_AllThrowedExceptions.Count!=ThrowedExceptions.Count)
				{
					m_AllThrowedExceptions=new List<IType>();
					foreach(ValType tp in ThrowedExceptions)
						if(tp.Real!=null && !m_AllThrowedExceptions.Contains(tp.Real))
							m_AllThrowedExceptions.Add(tp.Real);
				}
				return m_AllThrowedExceptions;
			}
		}

		public override void Link()
		{
			foreach(GenericParameter p in this.GenParams)
				foreach(ValType wt in p.Wheres)
			{
				wt.Link(null,false);
				if(wt.IsUnlinked) throw new Exception(String.Format("Can't link '{0}'",wt.BaseName));
			}
			foreach(SysMethodParameter p in m_Params)
			{
				if(p.ValTyp!=null)
				{
					p.ValTyp.Link(null,false);
					if(p.ValTyp.IsUnlinked) throw new Exception(String.Format("Can't link '{0}'",p.ValTyp.BaseName));
				}
			}
			foreach(ValType tp in this.ThrowedExceptions)
			{
				tp.Link(null,false);
				if(tp.IsUnlinked) throw new Exception(String.Format("Can't link '{0}'",tp.BaseName));
			}
			base.Link ();
		}
		
		// Targets
		public Dictionary<TargetLang,ITargetMethod> Targets=new Dictionary<TargetLang, ITargetMethod>();
		/// <summary>
		/// An Undefined lang is taken from a hardcode or template target; any other target type
		/// keeps Undefined as its key. An existing target for the language is replaced, including
		/// the C# one added by the constructor.
		/// </summary>
		public void AddTarget(ITargetMethod target, TargetLang lang=TargetLang.Undefined)
		{
			if(lang==TargetLang.Undefined)
			{
				if(target is SysHardcodeTarget) lang=(target as SysHardcodeTarget).Lang;
				else if(target is SysTemplateTarget) lang=(target as SysTemplateTarget).Lang;
			}
			if(Targets.ContainsKey(lang)) Targets.Remove(lang);
			Targets.Add(lang,target);
		}
		/// <summary>
		/// Uses the registered target's name through ITargetNameable and falls back to Name for C#
		/// only. Other languages without a target get null.
		/// </summary>
		protected string _getTargetName(GenParams pars)
		{
			if(Targets.ContainsKey(pars.Lang)) return (Targets[pars.Lang] as ITargetNameable).TargetName;
			if(pars.Lang==TargetLang.CSharp) return this.Name;
			return null;
		}
		/// <summary>
		/// Unlike GetTarget, this method and GenerateCall use only targets registered on this
		/// method, not ones found through base types. Without such a target they do nothing, and no
		/// text is emitted for the call.
		/// </summary>
		public virtual void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
		{
			ITargetMethod t=null;
			if(Targets.ContainsKey(it.Lang)) t=Targets[it.Lang];
			if(t!=null) t.CheckCall(it,lval,args);
		}

		public void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			ITargetMethod t=null;
			if(Targets.ContainsKey(pars.Lang)) t=Targets[pars.Lang];
			if(t!=null) t.GenerateCall(res,pars,lval,args,gens);
		}

		private List<GenericParameter> m_GenParams=new List<GenericParameter>();
		public List<GenericParameter> GenParams {get {return m_GenParams;}}
		public GenericParameter FindGenParam(string name)
		{
			foreach(GenericParameter gen in m_GenParams)
				if(gen.Name==name) return gen;
			return null;
		}

	}
}
