/*
 * Emits construction of the runtime FileStream service class for Rust, Java and the remaining
 * targets. _getModes reduces the arguments to an access mode (r or rw) and a flag (t for truncate,
 * a for append, or empty). GenerateCall turns these into three booleans for Rust's
 * FileStream::new, a pair of strings for Java, or an fopen-style mode plus an append boolean
 * otherwise. FileStreamCreateJava sets the create flag, which starts the flag at t.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex.Hardcode
{
	internal class FileStreamJavaConstr:SysHardcodeTarget
	{
		bool m_Create;
		public FileStreamJavaConstr(SysMethod own,TargetLang lng,bool create):
			base(own,lng)
		{
			HtmlComment="modeled by constructor of our service FileStream";
			this.m_Create=create;
		}
		/// <summary>
		/// Access is read-only only when a third argument exists and its text lacks Write. The
		/// second argument's text is examined only for rw. Truncate and Append return at once, and
		/// a Create without Open sets t, so OpenOrCreate keeps the starting flag.
		/// </summary>
		void _getModes(List<IExpression> args, out string mode, out string add)
		{
			mode="rw";
			if(args.Count>2 && args[2]!=null && !args[2].ToString().Contains("Write")) mode="r";
			add=m_Create?"t":"";
			if(mode=="rw" && args.Count>1 && args[1]!=null)
			{
				string s=args[1].ToString();
				if(s.Contains("Truncate")) {add="t"; return;}
				if(s.Contains("Append")) {add="a"; return;}
				if(s.Contains("Create") && !s.Contains("Open")) add="t";
			}
		}

		public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
		{
			foreach(var el in args)
			{
				if(el==null){it.AddWarning("Null arg");continue;}
				string s=el.ToString();
				if(s.Contains("[FileShare].[Read") || s.Contains("[FileShare].[Write")) it.AddWarning(string.Format("Argument {0} not supported in {1}",s,Lang));
			}
		}
		public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
		{
			if(Owner.Owner.Name=="File")
			{
				lval.Rollback(res);
				if(pars.Lang!=TargetLang.Rust) res.Append("new ");
			}
			string mode,add;
			_getModes(args,out mode,out add);
			if(pars.Lang==TargetLang.Rust)
			{
				res.AppendFormat("FileStream::new(",new object[]{});
				if(args.Count>0)
				{
					Expression e=args[0] as Expression;
					ValType t=new ValType("string",null);t.RustTyp=RustRefType.Val;
					ExpressionTotype.GenerateWithConversion(e,t,res,pars);
				}
				if(mode=="r")
					res.Append(", true, false, false)");
				else if(add=="a")
					res.Append(", false, false, true)");
				else if(add=="t")
					res.Append(", false, true, false)");
				else
					res.Append(", false, false, false)");
			}
			else
			{
				if(pars.Lang==TargetLang.Java)
					res.AppendFormat("{0}.",pars.StdNsTargetName);
				res.Append("FileStream(");
				if(args.Count>0)
					args[0].Generate(res,pars);
				if(Lang==TargetLang.Java)
					res.AppendFormat(", \"{0}\", \"{1}\")",mode,add);
				else
				{
					// Example for the remaining targets: rw with flag a writes "r+", true. Flag t
					// makes the mode "w+" with false, even when access was r.
					if(mode=="rw") mode="r+";
					if(add=="t") mode="w+";
					res.AppendFormat(", \"{0}\", {1})",mode,add=="a"?"true":"false");
				}
			}
		}
	}
	internal class FileStreamCreateJava:FileStreamJavaConstr
	{
		public FileStreamCreateJava(SysMethod own,TargetLang lng):
			base(own,lng,true)
		{
		}
	}
}
