/*
 * Describes a system type's property through an optional getter and setter. Link links the
 * property and then each accessor that is present. ToString shows the type, the name and a "{ get;
 * set; }" part listing only the accessors that exist.
 */
using System.Text;

namespace VelraVex
{
	/// <summary>System property</summary>
	class SysProperty : SysMember, SMemberProperty
	{
		private SysMethod m_GetMethod = null;
		private SysMethod m_SetMethod = null;
		
		public SysProperty(SysType own, IMemberMethod get = null, IMemberMethod set = null) : base(own)
		{
			OwnerType = own;
			if (get != null) GetMethod = get;
			if (set != null) SetMethod = set;
		}
		
		public string Name { get; set; }
		
		public object Tag { get; set; }
		
		public IMemberMethod GetMethod
		{
			get { return m_GetMethod; }
			// Only SysMethod values are kept, so any other implementation is stored as null.
			set { m_GetMethod = value as SysMethod; }
		}
		
		public IMemberMethod GetMutMethod
		{
			// System properties have no mutable getter, so this is always null.
			get { return null; }
		}
		
		public IMemberMethod SetMethod
		{
			get { return m_SetMethod; }
			set { m_SetMethod = value as SysMethod; }
		}
		
		public override void Link()
		{
			base.Link();
			
			if (m_GetMethod != null)
				m_GetMethod.Link();
			
			if (m_SetMethod != null)
				m_SetMethod.Link();
		}
		
		public override string ToString()
		{
			StringBuilder res = new StringBuilder();
			res.AppendFormat("{0} {1} {2}", ValTyp, Name, "{ ");
			if (m_GetMethod != null) res.Append("get; ");
			if (m_SetMethod != null) res.Append("set; ");
			res.Append('}');
			return res.ToString();
		}
		
		/// <summary>
		/// Only C# can reference a system property by its bare name; every other target gets an
		/// inline error marker in the output.
		/// </summary>
		public void GenerateRef(StringBuilder res, GenParams pars, IExpression lval)
		{
			if (pars.Lang == TargetLang.CSharp)
			{
				res.Append(Name);
				return;
			}
			res.AppendFormat(" Out system property '{0}' ERROR ", Name);
		}
	}
}
