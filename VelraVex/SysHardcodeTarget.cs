using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
	/// <summary>
	/// Base of the targets whose code is written by a class rather than a template: the classes
	/// in Hardcode, selected by "hardcode Name" in a description, and the ".format" target.
	/// </summary>
	abstract class SysHardcodeTarget : ITargetMethod
	{
		public SysMethod Owner;
		public TargetLang Lang;
		/// <summary>
		/// Describes how the call is modelled, for the HTML overview.
		/// </summary>
		public string HtmlComment;

		public SysHardcodeTarget(SysMethod own, TargetLang lang)
		{
			Owner = own;
			Lang = lang;
		}

		public string TargetName { get; set; }
		/// <summary>
		/// Set by "return &amp;", "return &amp; mut" or "return *" after the class name.
		/// </summary>
		public RustRefType RefTyp { get; set; }
		public bool Ignored { get { return false; } }
		public virtual bool UseResources { get { return false; } }

		public virtual void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
		{
		}

		/// <summary>
		/// Writes TargetName(args), or the method's own name when no target name is set. The
		/// receiver and separator already written by the caller are kept, as for an "=Name"
		/// template; without them a static member gets its owner type first.
		/// </summary>
		public virtual void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			Owner.GenerateOwner(res, pars);
			res.Append(TargetName ?? Owner.Name);
			res.Append('(');
			for (int i = 0; i < args.Count; i++)
			{
				if (i > 0)
					res.Append(", ");
				args[i].Generate(res, pars);
			}
			res.Append(')');
		}
	}
}
