using System;
using System.Collections.Generic;

namespace VelraVex
{
	/// <summary>
	/// An indexer of a system type; its get, get-mut and set accessors are system methods.
	/// </summary>
	class SysIndexer : SysMember, IMemberIndexer
	{
		public SysIndexer(SysType own) : base(own)
		{
		}

		private List<SysMethodParameter> m_Params = new List<SysMethodParameter>();
		public List<SysMethodParameter> Params { get { return m_Params; } }
		public int ParamsCount { get { return m_Params.Count; } }
		public IMethodParameter GetParam(int i)
		{
			if (i >= 0 && i < m_Params.Count) return m_Params[i];
			return null;
		}

		public IMemberMethod GetMethod { get; set; }
		public IMemberMethod GetMutMethod { get; set; }
		public IMemberMethod SetMethod { get; set; }

		/// <summary>
		/// Links the value type, the index types and then each accessor that was set.
		/// </summary>
		public override void Link()
		{
			base.Link();
			foreach (SysMethodParameter p in m_Params)
			{
				if (p.ValTyp != null)
				{
					p.ValTyp.Link();
					if (p.ValTyp.IsUnlinked) throw new Exception(String.Format("Can't link '{0}'", p.ValTyp.BaseName));
				}
			}
			if (GetMethod is SysMethod)
				(GetMethod as SysMethod).Link();
			if (GetMutMethod is SysMethod)
				(GetMutMethod as SysMethod).Link();
			if (SetMethod is SysMethod)
				(SetMethod as SysMethod).Link();
		}
	}
}
