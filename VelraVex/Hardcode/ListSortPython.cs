/*
 * Translates List.Sort for Python, taking its form from a comment starting with PYTHON: sort on
 * the current statement or any enclosing one. CheckCall accepts the call when such a comment
 * exists, or when the list items are system types and Sort has no arguments. Otherwise it reports
 * an error. GenerateCall copies the comment text from sort onward, qualifies attrgetter with its
 * module and imports operator, and falls back to plain sort().
 */
using System;
using System.Text;
using System.Collections.Generic;
namespace VelraVex.Hardcode
{
	internal class ListSortPython:SysHardcodeTarget
	{
		public ListSortPython(SysMethod own):
			base(own,TargetLang.Python)
		{
			HtmlComment="modeled by sort()";
		}

		public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
		{
			//PYTHON: sort(key=self.timesort, reverse=True)
			if(it.Lang!=TargetLang.Python) return;
			for(IStructNode nod=it;nod!=null;nod=nod.Parent)
			{
				if(nod is IOperator && ((nod as IOperator).Comments!=null))
				{
					foreach(var s in (nod as IOperator).Comments)
						if(s.StartsWith("PYTHON: sort") || s.StartsWith("/PYTHON: sort")) return;
				}
			}
			if(lval.ValTyp!=null)
			{
				var tp=lval.ValTyp.GetArrayItemType();
				if(tp!=null && args.Count==0 && tp.IsSystem) return;
				it.AddError("Sort() hasn't comment //PYTHON: sort ... with parameters");
			}

		}
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			for(IStructNode nod=pars.CurOperator;nod!=null;nod=nod.Parent)
			{
				if(nod is IOperator && ((nod as IOperator).Comments!=null))
				{
					foreach(var s in (nod as IOperator).Comments)
						if(s.StartsWith("PYTHON: sort") || s.StartsWith("/PYTHON: sort"))
						{
							int ind=s.IndexOf("sort");
							// Both accepted prefixes put sort after position zero, so the copied
							// text is, for example, sort(key=self.timesort, reverse=True).
							if(ind>0)
							{
								string str=s.Substring(ind).Trim();
								if(str.Contains("attrgetter"))
								{
									str=str.Replace("attrgetter","operator.attrgetter");
									pars.AddLib("operator");
								}
								res.Append(str);
								return;
							}
						}
				}
			}
			res.Append("sort()");
		}

	}
}
