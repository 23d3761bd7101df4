/*
 * Emits FileStream construction for Python as FileStream(path, mode) and for PHP as fopen(path,
 * mode). The mode is a C-style string derived from the texts of the second and third arguments.
 * CheckCall only warns about null arguments and FileShare values. FileStreamCreate is the same
 * class with the create flag set, which turns a still read-write mode into w.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex.Hardcode
{
	internal class FileStreamConstr:SysHardcodeTarget
	{
		bool m_Create;
		public FileStreamConstr(SysMethod own,TargetLang lng,bool create):
			base(own,lng)
		{
			HtmlComment="modeled by open({0}, mode=\"...\")";
			this.m_Create=create;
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
			}
			else if(pars.Lang==TargetLang.PHP)
			{
				// Removes the last four characters already written for the receiver, which PHP's
				// fopen does not take.
				res.Length-=4;
			}
			string mode="r+";
			// Example: (path, FileMode.Append, FileAccess.Write) keeps r+ here, the mode check
			// turns it into a, and the b suffix gives ab. FileAccess.Read gives rb whatever the
			// mode is. OpenOrCreate contains Open, so it stays r+.
			if(args.Count>2) {if(args[2]==null || !args[2].ToString().Contains("Write")) mode="r";}
			if(mode=="r+" && args.Count>1 && args[1]!=null)
			{
				string s=args[1].ToString();
				if(s.Contains("Truncate")) mode="w";
				else if(s.Contains("Append")) mode="a";
				else if(s.Contains("Create") && !s.Contains("Open")) mode="w";
			}
			if(mode=="r+" && m_Create) mode="w";
			mode+="b";
			if(Lang==TargetLang.Python)
			{
				res.Append("FileStream(");
				if(args.Count>0)
					args[0].Generate(res,pars);
				res.AppendFormat(", \"{0}\")",mode);
			}
			else if(Lang==TargetLang.PHP)
			{
				res.Append("fopen(");
				if(args.Count>0)
					args[0].Generate(res,pars);
				res.AppendFormat(", \"{0}\")",mode);
			}
		}		
	}
	internal class FileStreamCreate:FileStreamConstr
	{
		public FileStreamCreate(SysMethod own,TargetLang lng):
			base(own,lng,true)
		{
		}
	}
}
