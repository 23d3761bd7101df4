/*
 * Produces a comparison table in HTML of system types and their target-language mappings. Out
 * writes a header row with one column per language and then hands each type to _outType. _outType
 * writes a bold row for the type and an indented row for each member, recursing for subtypes so
 * their rows follow inline. Member cells go by kind: methods and fields go to _outTarget, while
 * properties and indexers go through _outAccessors. _outTarget then picks a rendering by target
 * kind, and _outNotes adds any comment, warning or error lines.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace VelraVex
{
	/// <summary>
	/// Writes the described system types as an HTML table: a row for each type and each of its
	/// members, and a column for each target language with the name or code used there.
	/// </summary>
	static class OutHtmlHelper
	{
		/// <summary>
		/// Raw markup appended without encoding wherever a target is absent or has no usable name.
		/// </summary>
		const string Missing = "<span style=\"color:red\">missing</span>";

		public static void Out(StringBuilder res, List<SysType> types, List<TargetLang> langs)
		{
			// The first column holds the C# member text, and each row must then write exactly one
			// cell per entry of langs, in the same order.
			res.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">\r\n<tr><th>C#</th>");
			foreach (var lang in langs)
				res.AppendFormat("<th>{0}</th>", lang);
			res.Append("</tr>\r\n");
			foreach (var st in types)
				_outType(res, st, langs);
			res.Append("</table>\r\n");
		}

		/// <summary>
		/// A subclass is written where it stands among the members, with its own rows.
		/// </summary>
		static void _outType(StringBuilder res, SysType st, List<TargetLang> langs)
		{
			res.AppendFormat("<tr><td><b>{0}</b></td>", WebUtility.HtmlEncode(st.ToString()));
			foreach (var lang in langs)
			{
				res.Append("<td>");
				SysTypeTarget t = st.GetTarget(lang);
				// Without a target the cell shows only missing; an ignored type still shows any
				// boxing name, import and comment it has.
				if (t == null)
					res.Append(Missing);
				else
				{
					if (t.Ignore)
						res.Append("<i>ignored</i>");
					else if (t.TargetName != null)
						res.Append(WebUtility.HtmlEncode(t.TargetName));
					else
						res.Append(Missing);
					if (t.TargetBoxingName != null)
						res.AppendFormat(" (box {0})", WebUtility.HtmlEncode(t.TargetBoxingName));
					if (t.Lib != null)
						res.AppendFormat(" <small>import {0}</small>", WebUtility.HtmlEncode(t.Lib));
					if (t.HtmlComment != null)
						res.AppendFormat("<br><small>{0}</small>", WebUtility.HtmlEncode(t.HtmlComment));
				}
				res.Append("</td>");
			}
			res.Append("</tr>\r\n");

			foreach (var mem in st.Members)
			{
				// A subtype writes no row of its own, and when its SubType is not a SysType
				// nothing at all is written for it.
				if (mem is SysSubtype)
				{
					if ((mem as SysSubtype).SubType is SysType)
						_outType(res, (mem as SysSubtype).SubType as SysType, langs);
					continue;
				}
				res.AppendFormat("<tr><td>&nbsp;&nbsp;{0}</td>", WebUtility.HtmlEncode(_memberText(mem)));
				foreach (var lang in langs)
				{
					res.Append("<td>");
					// A member of none of these kinds still gets an empty cell, so the columns
					// stay aligned.
					if (mem is SysMethod)
						_outTarget(res, (mem as SysMethod).GetTarget(lang));
					else if (mem is SysField)
						_outTarget(res, (mem as SysField).GetTarget(lang));
					else if (mem is IHasGetSetMethods)
						_outAccessors(res, mem as IHasGetSetMethods, lang);
					res.Append("</td>");
				}
				res.Append("</tr>\r\n");
			}
		}

		static string _memberText(IMember mem)
		{
			string txt;
			if (mem is SysIndexer)
			{
				var idx = mem as SysIndexer;
				// The indexer parameters are joined with ", " inside the brackets.
				txt = string.Format("{0} this[{1}]", idx.ValTyp, string.Join(", ", idx.Params));
			}
			else
				txt = mem.ToString();
			if (mem is SysMethod && (mem as SysMethod).AltName != null)
				txt += " / " + (mem as SysMethod).AltName;
			// The prefix goes on after AltName, giving e.g. "static Foo / Bar".
			return mem.IsStatic ? "static " + txt : txt;
		}

		/// <summary>
		/// Properties and indexers show the target of each accessor they have.
		/// </summary>
		static void _outAccessors(StringBuilder res, IHasGetSetMethods gs, TargetLang lang)
		{
			var get = gs.GetMethod as SysMethod;
			var set = gs.SetMethod as SysMethod;
			// Missing replaces the whole cell only when neither accessor has a target; with a
			// targeted getter and an untargeted setter the cell reads "get: X<br>set: missing".
			if ((get == null || get.GetTarget(lang) == null) && (set == null || set.GetTarget(lang) == null))
			{
				res.Append(Missing);
				return;
			}
			if (get != null)
			{
				res.Append("get: ");
				_outTarget(res, get.GetTarget(lang));
			}
			if (set != null)
			{
				if (get != null)
					res.Append("<br>");
				res.Append("set: ");
				_outTarget(res, set.GetTarget(lang));
			}
		}

		static void _outTarget(StringBuilder res, ITargetNameable t)
		{
			if (t == null)
			{
				res.Append(Missing);
				return;
			}
			// A target that matches no case below and has a null TargetName writes nothing,
			// leaving the cell empty.
			if (t is SysTemplateTarget)
			{
				var tt = t as SysTemplateTarget;
				if (tt.Ignored)
					res.Append("<i>ignored</i>");
				else
					tt.GetHtml(res);
				_outNotes(res, tt.HtmlComment, tt.WarningText, tt.ErrorText);
			}
			else if (t is SysFormatTarget)
			{
				res.AppendFormat(".format {0}", WebUtility.HtmlEncode(t.TargetName));
				_outNotes(res, (t as SysFormatTarget).HtmlComment, null, null);
			}
			else if (t is SysHardcodeTarget)
			{
				// Shows the class name of the hardcode target, not TargetName.
				res.AppendFormat("hardcode {0}", t.GetType().Name);
				_outNotes(res, (t as SysHardcodeTarget).HtmlComment, null, null);
			}
			else if (t.TargetName != null)
				res.Append(WebUtility.HtmlEncode(t.TargetName));
		}

		/// <summary>
		/// Null parts are skipped, and each present part goes on its own line: the warning in
		/// orange, the error in red.
		/// </summary>
		static void _outNotes(StringBuilder res, string comment, string warning, string error)
		{
			if (comment != null)
				res.AppendFormat("<br><small>{0}</small>", WebUtility.HtmlEncode(comment));
			if (warning != null)
				res.AppendFormat("<br><small style=\"color:orange\">WARNING: {0}</small>", WebUtility.HtmlEncode(warning));
			if (error != null)
				res.AppendFormat("<br><small style=\"color:red\">ERROR: {0}</small>", WebUtility.HtmlEncode(error));
		}
	}
}
