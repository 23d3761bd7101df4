using System.Text;

namespace VelraVex
{
	/// <summary>
	/// A parameter of a system method or indexer. Descriptions give types only, so it has no name.
	/// </summary>
	class SysMethodParameter : IMethodParameter
	{
		public ValType ValTyp { get; set; }
		public bool IsRef { get; set; }
		public bool IsOut { get; set; }
		public bool IsAny { get; set; }
		public bool IsAnyOne { get; set; }
		public bool IsParams { get { return false; } }
		public bool IsThis { get { return false; } }
		/// <summary>
		/// A description cannot say that a method changes its arguments.
		/// </summary>
		public ModifyMode ModifyInstance { get { return ModifyMode.NotModif; } }
		public IExpression DefaultVal { get { return null; } }
		public string TargetName { get { return null; } }

		/// <summary>
		/// Written in the description syntax: "*", "?", or the type with "ref"/"out" before it.
		/// </summary>
		public override string ToString()
		{
			if (IsAny)
				return "*";
			StringBuilder res = new StringBuilder();
			if (IsRef)
				res.Append("ref ");
			else if (IsOut)
				res.Append("out ");
			if (IsAnyOne)
				res.Append('?');
			else
				res.Append(ValTyp);
			return res.ToString();
		}
	}
}
