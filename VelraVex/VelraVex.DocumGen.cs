/*
 * Builds a static HTML help site for a Solution's namespaces and types under its TargetDocPath.
 * Generate drives everything. It clears the folder, marks the namespaces to document through their
 * Tag, copies the template folder, and writes the index, title and root pages. It then tags types
 * and fills the TocItem list and two lookup dictionaries; link rewriting depends on these, so they
 * are built before any type page. The TOC loop calls _outClasses, which reaches _classGen or
 * _enumGen and then _methodGen to write one page per type and per documented method. After that
 * come the keyword index, search and switch pages, and the optional overview, which
 * _correctChapter rewrites. Every page is filled from the shared m_MainTemplate, and the Tag
 * values on model objects become file-name parts.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using System.Text;
using System.IO;
using VelraVex;

namespace VelraVex
{
	public class DocumGen
	{
		private Solution m_Sol;
		/// <summary>
		/// Every index entry: each documented public type and its documented non-private,
		/// non-constructor members, in discovery order until Generate sorts the list; the search
		/// Index numbers are assigned only after that sort.
		/// </summary>
		private List<TocItem> m_TocItems = new List<TocItem>();
		/// <summary>
		/// Bare member name, or class name for type entries, mapped to every TocItem with that
		/// name, case-sensitive; _correctClassLinks uses it to turn plain words in summaries into
		/// links.
		/// </summary>
		private Dictionary<string, List<TocItem>> m_AllTocHash = new Dictionary<string, List<TocItem>>();
		/// <summary>
		/// Lower-cased "class" or "class.member" key mapped to the first TocItem seen for it; the
		/// [[...]] macros in overview chapters resolve through it.
		/// </summary>
		private Dictionary<string, TocItem> m_AllToc = new Dictionary<string, TocItem>();
		private string m_MainTemplate;
		
		public DocumGen(Solution s)
		{
			m_Sol = s;
		}
		
		/// <summary>
		/// Infix used in every generated file name and link. With no DocIdentity and Lang CSharp it
		/// is "csharp"; with DocIdentity "api" and Lang Java it is "api_java".
		/// </summary>
		private string DocIdentity { get { return string.IsNullOrEmpty(m_Sol.DocIdentity) ? m_Sol.Lang.ToString().ToLower() : string.Format("{0}_{1}", m_Sol.DocIdentity, m_Sol.Lang.ToString().ToLower()); } }
		
		/// <summary>
		/// Runs the whole generation in a fixed order. Namespace tags, then type tags and TocItems,
		/// then the lookup dictionaries must all exist before the TOC loop writes type pages,
		/// because those pages rewrite links through the dictionaries. appDir must contain a
		/// DocTemplates folder.
		/// </summary>
		public void Generate(string appDir)
		{
			// The target folder is deleted and recreated so it starts empty; _copy uses File.Copy
			// without overwrite and would throw on any leftover file of the same name.
			if(!Directory.Exists(m_Sol.TargetDocPath)){
				Directory.CreateDirectory(m_Sol.TargetDocPath);
			}else{
				Directory.Delete(m_Sol.TargetDocPath, true);
				Directory.CreateDirectory(m_Sol.TargetDocPath);
			}

			List<Namespace> all_ns = new List<Namespace>();
			StringBuilder sb = new StringBuilder();

			foreach(Namespace ns_i in m_Sol.Namesps){
				ns_i.GetAllNamespaces(all_ns, m_Sol.IgnoreNoncommNs);
			}

			//so, for each namespace we can get list of tags (each tag generates new html file)
			foreach(Namespace ns in all_ns){
				ns.Tag = null;
			}
			foreach(Namespace ns in all_ns){
				foreach(PType t in ns.Types) {
					// A namespace qualifies if it holds at least one public type with a summary
					// comment, or if the namespace itself has MarkComment set.
					if(t.SummaryComment != null && (t as UserType).IsPublic){
						ns.Tag = ns;
					}
				}
				if(ns.Tag == null && ns.MarkComment)
					ns.Tag = ns;
				if(ns.Tag != null){
					sb.Length = 0;
					// OutPath writes the namespace path joined with "."; that string becomes both
					// the page name part and the TOC label.
					ns.OutPath(sb, ".");
					ns.Tag = sb.ToString();
					// When DocNamesps is non-empty, a namespace survives only if it or one of its
					// Namespace ancestors appears there by NameWithParents. For example, listing
					// "A" keeps "A.B". The walk stops at the first parent that is not a Namespace.
					if(m_Sol.DocNamesps.Count != 0){
						bool ok = false;
						for(Namespace p = ns; p != null; p = p.Parent as Namespace){
							if(m_Sol.DocNamesps.Contains(p.NameWithParents)){
								ok = true;
							}
						}
						if(!ok){
							ns.Tag = null;
						}
					}
				}
			}
			
			string appTemplatePath = Path.Combine(appDir, "DocTemplates");
			// A missing template folder aborts generation before any page is written; the folder's
			// files and subfolders are copied as they are into the target.
			if(!Directory.Exists(appTemplatePath)){
				throw new Exception(string.Format("Folder {0} not exists", appTemplatePath));
			}
			_copy(appTemplatePath, m_Sol.TargetDocPath);
			
			string fnameOut = Path.Combine(m_Sol.TargetDocPath, string.Format("topic_{0}_0.html", DocIdentity));
			m_MainTemplate = Properties.Resources.topic_0;
			string title = m_Sol.DocTitle ?? "";
			string html = Properties.Resources.index;
			// With overview chapters present, the index page opens on switch page 0, the overview,
			// instead of switch page 1.
			if(m_Sol.DocOverviewHtmls.Count > 0){
				html = html.Replace(@"""switch_[[DOCID]]_1.html""", @"""switch_[[DOCID]]_0.html""");
			}
			html = html.Replace("[[TITLE]]", title).Replace("[[DOCID]]", DocIdentity);
			_write(Path.Combine(m_Sol.TargetDocPath, "index.html"), html);
			
			html = Properties.Resources.title.Replace("[[DOCID]]", DocIdentity);
			_write(Path.Combine(m_Sol.TargetDocPath, string.Format("title_{0}.html", DocIdentity)), html);
			
			// Only the placeholders shared by all pages are filled here; NAME, BODY and MAINTEXT
			// stay in m_MainTemplate for each page to replace.
			m_MainTemplate = m_MainTemplate.Replace("[[TITLE]]", title);
			m_MainTemplate = m_MainTemplate.Replace("[[COPYRIGHT]]", m_Sol.DocCopyright ?? "");
			m_MainTemplate = m_MainTemplate.Replace("[[URL]]", m_Sol.DocUrl ?? "");
			html = m_MainTemplate;
			html = html.Replace("[[NAME]]", m_Sol.DocTitle ?? "DocTitle");
			sb = new StringBuilder();
			// Root topic page: one table row per tagged namespace, linking to
			// topic_{id}_{tag}.html, with its summary or a non-breaking space.
			foreach(Namespace ns in all_ns){
				if(ns.Tag != null){
					sb.AppendFormat(@"<tr valign=""top"" notSupportedOn=""netcf""><td class=""imageCell""><img alt=""Namespace"" src=""images/namespace.gif""/></td>");
					sb.AppendFormat(@"<td><a HREF=""topic_{0}_{1}.html"">{1}</a></td><td>", DocIdentity, ns.Tag);
					if(ns.SummaryComment == null)
						sb.Append("&nbsp;");
					else
						sb.Append(ns.SummaryComment);
					sb.Append("</td></tr>\r\n");
				}
			}
			
			string block = Properties.Resources.HtmlBlock;
			// The section heading depends on the target language: "Пространства имён" (namespaces)
			// for CSharp, "Пакеты" (packages) otherwise.
			block = block.Replace("[[TITLE]]", m_Sol.Lang == TargetLang.CSharp ? "Пространства имён" : "Пакеты");
			block = block.Replace("[[ID]]", "ImagePackages");
			block = block.Replace("[[BODY]]", sb.ToString());
			html = html.Replace("[[BODY]]", block);
			html = html.Replace("[[MAINTEXT]]", m_Sol.DocPreamble ?? "");
			_write(fnameOut, html);
			
			// The type tag "nsTag.Name" names each type's page. _addTocItem also tags the methods
			// here, before _classGen runs, because _classGen links methods through those tags
			// without assigning them.
			foreach(Namespace ns in all_ns){
				if(ns.Tag != null){
					foreach(PType t in ns.Types) {
						if(t.SummaryComment != null && (t as UserType).IsPublic){
							t.Tag = string.Format("{0}.{1}", ns.Tag, t.Name);
							_addTocItem(t as UserType);
						}
					}
				}
			}
			
			// для поиска по классам собираем все термы
			m_AllTocHash.Clear();
			// Both lookups are built in one pass over m_TocItems. For member Save of class Doc,
			// m_AllTocHash["Save"] gets the item appended and m_AllToc["doc.save"] gets it only if
			// that key is still free.
			foreach(TocItem item in m_TocItems){
				string name = item.MemberName ?? item.ClassName;
				List<TocItem> list = null;
				if(!m_AllTocHash.TryGetValue(name, out list)){
					m_AllTocHash.Add(name, list = new List<TocItem>());
				}
				list.Add(item);
				// for attached member & class is different, so use 2 hashes
				name = item.MemberName == null ? item.ClassName : string.Format("{0}.{1}", item.ClassName, item.MemberName);
				name = name.ToLower();
				if(!m_AllToc.ContainsKey(name)){
					m_AllToc.Add(name, item);
				}
			}

			// enumerate classes
			List<UserType> uta = new List<UserType>();
			List<UserType> utb = new List<UserType>();
			List<UserType> utc = new List<UserType>();
			
			// The TOC is nested divs. The root header uses id "1" and content "c1", and each
			// namespace then takes the next number from n, so ids stay unique across the page.
			StringBuilder tocHtml = new StringBuilder();
			tocHtml.AppendFormat(@"<div id=""1"" class=""header open"" onclick=""toggle('c1',this)""><a href=""topic_{0}_0.html"" target=""vbdocright"">{1}</a></div>", DocIdentity, m_Sol.DocTitle??"");
			tocHtml.Append(@"
<div id=""c1"" class=""item"">");
			
			int n = 1;
			
			NameComp cmp = new NameComp();
			Namespace currGroup = null;
			
			// Grouping: a MarkComment namespace leaves its content div open, so the namespaces
			// after it that descend from it nest inside. The first later namespace outside that
			// subtree closes the group first, and so does the next MarkComment namespace.
			foreach(Namespace ns in all_ns){
				if(ns.Tag != null){
					if(ns.MarkComment){
						if(currGroup != null)
							tocHtml.AppendFormat("\r\n   </div>");
						currGroup = ns;
					}else if(currGroup != null){
						bool ok = false;
						// Climbs the Parent chain of this namespace to see whether the open group
						// namespace is one of its ancestors.
						for(IStructNode n2 = ns.Parent; n2 != null; n2 = n2.Parent){
							if(n2 == currGroup){
								ok = true;
							}
						}
						if(!ok){
							tocHtml.AppendFormat("\r\n   </div>");
							currGroup = null;
						}
					}
					
					// Namespace ids start at 2, because 1 belongs to the root header.
					n++;
					tocHtml.AppendFormat("\r\n   <div id=\"{0}\" class=\"header closed\" onclick=\"toggle('c{0}',this)\"><a href=\"topic_{1}_{2}.html\" target=\"vbdocright\">{3}", n, DocIdentity, ns.Tag, ns.Tag);
					_addShortSummary(tocHtml, ns);
					tocHtml.Append("</a></div>");
					tocHtml.AppendFormat("\r\n   <div id=\"c{0}\" class=\"item\" style=\"display:none\">", n);

					//out namespaces in separated by big letter classes
					utb.Clear();
					utc.Clear();
					uta.Clear();
					// Only public types with a summary are listed, split into enums (utc),
					// interfaces (utb) and everything else (uta), so each list yields one
					// homogeneous section.
					foreach(PType t in ns.Types){
						if(t.SummaryComment != null){
							if((t as UserType).IsPublic){
								if((t as UserType).Typ == TypeKind.Enum){
									utc.Add(t as UserType);
								}else if((t as UserType).Typ == TypeKind.Interface){
									utb.Add(t as UserType);
								}else{
									uta.Add(t as UserType);
								}
							}
						}
					}
					sb.Length=0;
					// Each non-empty list is sorted by TargetName and rendered by _outClasses.
					// That call also appends the type entries to tocHtml and writes every type,
					// member and method page, so the section order here is also the TOC order.
					if(uta.Count>0){
						uta.Sort(cmp);
						html = _outClasses(uta, tocHtml);
						sb.Append(html);
						sb.Append("\r\n\r\n");
					}
					if(utb.Count>0){
						utb.Sort(cmp);
						html = _outClasses(utb, tocHtml);
						sb.Append(html);
						sb.Append("\r\n\r\n");
					}
					if(utc.Count>0){
						utc.Sort(cmp);
						html = _outClasses(utc, tocHtml);
						sb.Append(html);
						sb.Append("\r\n\r\n");
					}
					
					// The namespace page takes only the first DocComment's text as its main text,
					// with class names in it turned into links.
					html = m_MainTemplate;
					html = html.Replace("[[NAME]]", ns.Tag as string);
					html = html.Replace("[[BODY]]", sb.ToString());
					if(ns.DocComments != null && ns.DocComments.Count > 0){
						html = html.Replace("[[MAINTEXT]]", _correctClassLinks(ns.DocComments[0].Text, null));
					}else{
						html = html.Replace("[[MAINTEXT]]", "");
					}
					
					fnameOut = Path.Combine(m_Sol.TargetDocPath, string.Format( "topic_{0}_{1}.html", DocIdentity, ns.Tag));
					_write(fnameOut, html);
					
					//last ns doc is generated inside other namespace (without close of current ns tags)
					if(ns != currGroup){
						// A group namespace's own div is not closed here, so later namespaces in
						// its subtree nest inside it; it is closed when the group ends or after
						// the loop.
						tocHtml.AppendFormat("\r\n   </div>", n);
					}
				}
			}
			
			// Closes a group still open after the last namespace, then the root "c1" div.
			if(currGroup != null){
				tocHtml.AppendFormat("\r\n   </div>");
			}
			tocHtml.Append("\r\n</div>");
			//system.help
			fnameOut = Path.Combine(m_Sol.TargetDocPath, string.Format( "shelp_{0}_toc.html", DocIdentity));
			html = Properties.Resources.shelp_toc;
			html = html.Replace("[[BODY]]", tocHtml.ToString());
			_write(fnameOut, html);

			// Sorts by TocItem's own ordering; the index and search pages below, and the Index
			// numbers, follow this sorted order.
			m_TocItems.Sort();

			sb.Length = 0;
			// Builds a comma-separated list of quoted titles for the [[ARRAY]] placeholder, e.g.
			// "Doc", "Save".
			foreach(TocItem item in m_TocItems){
				if(sb.Length>0) sb.Append(", ");
				sb.AppendFormat("\"{0}\"", item.Title);
			}
			fnameOut = Path.Combine(m_Sol.TargetDocPath, string.Format("shelp_{0}_index.html", DocIdentity));
      
			html = Properties.Resources.shelp_index;
			html = html.Replace("[[ARRAY]]", sb.ToString());
			sb.Length = 0;
			foreach(TocItem item in m_TocItems){
				sb.AppendFormat(@"
<a id=""w_{0}"" href=""{1}"" target=""vbdocright"" onclick=""highlight(this)"">{0}</a><br/>", item.Title, item.HtmlUrl);
			}
			html = html.Replace("[[BODY]]", sb.ToString());
			_write(fnameOut, html);
			
			// prepare array to make an index of in dictionaries
			sb.Length = 0;
			// Index is 1-based and matches the li id "s_{Index}"; the keyword map below refers to
			// entries by this number, so it must be assigned before that map is written.
			for(int i=0; i<m_TocItems.Count; i++){
				m_TocItems[i].Index = i+1;
				sb.AppendFormat(@"
<li id=""s_{0}"" style=""display:none""><a href=""{1}"" target=""vbdocright"">{2}</a></li>", m_TocItems[i].Index, m_TocItems[i].HtmlUrl, m_TocItems[i].Title);
			}
			fnameOut = Path.Combine(m_Sol.TargetDocPath, string.Format("shelp_{0}_search.html", DocIdentity));
			html = Properties.Resources.shelp_search;
			html = html.Replace("[[LIST]]", sb.ToString());
			html = html.Replace("[[COUNT]]", m_TocItems.Count.ToString());
			// Keywords are lower-cased and kept in sorted key order, and an item appears at most
			// once per keyword even if it lists the keyword twice in different case.
			SortedDictionary<string, List<TocItem>> keywordDic = new SortedDictionary<string, List<TocItem>>();
			foreach(TocItem item in m_TocItems){
				foreach(string k in item.Keywords){
					List<TocItem> list;
					if(!keywordDic.TryGetValue(k.ToLower(), out list)){
						keywordDic.Add(k.ToLower(), list = new List<TocItem>());
					}
					if(!list.Contains(item)){
						list.Add(item);
					}
				}
			}
			sb.Length = 0;
			// Writes an object-literal body such as 'save' : [3, 7], with entries separated by
			// commas and the numbers being the Index values above.
			foreach(KeyValuePair<string, List<TocItem>> pair in keywordDic){
				if(sb.Length>0){
					sb.Append(",");
				}
				sb.AppendFormat("\r\n    '{0}' : [", pair.Key);
				for(int j = 0; j<pair.Value.Count; j++){
					if(j>0){
						sb.Append(", ");
					}
					sb.Append(pair.Value[j].Index);
				}
				sb.Append("]");
			}
			html = html.Replace("[[INDEX]]", sb.ToString());
			_write(fnameOut, html);
			
			// generate web-page switches
			fnameOut = Path.Combine(m_Sol.TargetDocPath, string.Format("switch_{0}_1.html", DocIdentity));
			// The three switch pages get the Overview tab only when overview chapters exist, which
			// matches the page-0 switch written below and the index page choice made earlier.
			html = Properties.Resources.switch1.Replace("[[DOCID]]", DocIdentity);
			html = html.Replace("[[OVERVIEWTAB]]", m_Sol.DocOverviewHtmls.Count == 0 ? "" : string.Format(@"<li><a id=""overview"" title=""Overview"" href=""switch_{0}_0.html"">Overview</a></li>", DocIdentity));
			_write(fnameOut, html);

			fnameOut = Path.Combine(m_Sol.TargetDocPath, string.Format("switch_{0}_2.html", DocIdentity));
			html = Properties.Resources.switch2.Replace("[[DOCID]]", DocIdentity);
			html = html.Replace("[[OVERVIEWTAB]]", m_Sol.DocOverviewHtmls.Count == 0 ? "" : string.Format(@"<li><a id=""overview"" title=""Overview"" href=""switch_{0}_0.html"">Overview</a></li>", DocIdentity));
			_write(fnameOut, html);

			fnameOut = Path.Combine(m_Sol.TargetDocPath, string.Format("switch_{0}_3.html", DocIdentity));
			html = Properties.Resources.switch3.Replace("[[DOCID]]", DocIdentity);
			html = html.Replace("[[OVERVIEWTAB]]", m_Sol.DocOverviewHtmls.Count == 0 ? "" : string.Format(@"<li><a id=""overview"" title=""Overview"" href=""switch_{0}_0.html"">Overview</a></li>", DocIdentity));
			_write(fnameOut, html);
			
			// generate overview
			if(m_Sol.DocOverviewHtmls.Count > 0){
				// The overview is built last, so the m_AllToc lookups for its macros are already
				// complete.
				_generateOverview();

				fnameOut = Path.Combine(m_Sol.TargetDocPath, string.Format("switch_{0}_0.html", DocIdentity));
				html = Properties.Resources.switch0.Replace("[[DOCID]]", DocIdentity);
				_write(fnameOut, html);
			}
		}
		
		/// <summary>
		/// Orders types by TargetName with the culture-sensitive string.Compare.
		/// </summary>
		private class NameComp : IComparer<UserType> {
			public NameComp() {
			}

			public int Compare(UserType x, UserType y) {
				return string.Compare(x.TargetName, y.TargetName);
			}
		}

		/// <summary>
		/// Renders one section table for a list of types of a single kind and appends each type's
		/// TOC leaf to tocBody. It generates each type's page as a side effect. The list must be
		/// non-empty, because typs[0] decides the section title and image id.
		/// </summary>
		private string _outClasses(List<UserType> typs, StringBuilder tocBody) {
			StringBuilder code = new StringBuilder();
			foreach(UserType ty in typs) {
				// CSS class of the TOC leaf: leafclass by default, with leafenum or leafinterface
				// for enums and interfaces.
				string metch = "leafclass";
				code.AppendFormat(@"<tr valign=""top"" notSupportedOn=""netcf""><td class=""imageCell"">");
				if(ty.Typ == TypeKind.Enum){
					code.Append(@"<img alt=""Public enum"" src=""images/pubenum.gif"" />");
					metch = "leafenum";
				}else if(ty.Typ == TypeKind.Interface){
					code.Append(@"<img alt=""Public class"" src=""images/pubinterface.gif"" />");
					metch = "leafinterface";
				}else{
					code.Append(@"<img alt=""Public class"" src=""images/pubclass.gif"" />");
				}
				// Types with MarkComment are shown in bold both in the table and in the TOC entry.
				code.AppendFormat(@"</td><td>{3}<a href=""topic_{5}_{0}.html"">{1}</a>{4}</td><td>{2}</td></tr>
", ty.Tag, ty.TargetName, _correctClassLinks(ty.SummaryComment, ty.Name) ?? "", ty.MarkComment ? "<b>":"",ty.MarkComment ? "</b>":"", DocIdentity);
				// add class info inside the current namespace toc
				tocBody.AppendFormat(@"
        <div class=""{4}""><a href=""topic_{5}_{0}.html"" target=""vbdocright"">{2}{1}{3}", ty.Tag, ty.TargetName, ty.MarkComment ? "<b>":"", ty.MarkComment ? "</b>":"", metch, DocIdentity);
				_addShortSummary(tocBody, ty);
				tocBody.AppendFormat("</a></div>");
				// Page generation happens inside the TOC walk, so m_AllTocHash must already be
				// complete for the link rewriting in the type pages.
				_classGen(ty);
			}
			
			string block = Properties.Resources.HtmlBlock;
			block = block.Replace("[[TITLE]]", typs[0].Typ == TypeKind.Interface ? "Интерфейсы" : typs[0].Typ == TypeKind.Enum ? "Перечисления" : "Классы");
			block = block.Replace("[[ID]]", "Image" + (typs[0].Typ == TypeKind.Interface ? "Interfaces" : typs[0].Typ == TypeKind.Enum ? "Enums" : "Classes"));
			block = block.Replace("[[BODY]]", code.ToString());
			return block;
		}
		
		/// <summary>
		/// Appends " - " plus a short description to a TOC label. A Brief doc comment wins over the
		/// summary. A missing or empty text appends nothing at all, not even the dash.
		/// </summary>
		private void _addShortSummary(StringBuilder res, IHasDocumentation doc) {
			string text = null;
			if(doc.DocComments != null){
				foreach(DocumentationComment d in doc.DocComments) {
					if(d.Typ==DocumentationCommentType.Brief){
						text = d.Text;
						break;
					}
				}
			}
			if(text == null)
				text = doc.SummaryComment;
			if(string.IsNullOrEmpty(text)){
				return;
			}
			
			// Text longer than 100 characters is cut to its first 100 characters and "..." is
			// added, so a 150-character summary becomes 103 characters.
			if(text.Length>100){
				text = text.Substring(0,100) + "...";
			}
			
			res.Append(" - ");
			// If the text starts with a character from the Cyrillic block (U+0400 to U+04FF), that
			// first letter is lower-cased, so "Класс..." reads " - класс...". Other scripts are
			// left unchanged.
			if(text[0]>=0x400 && text[0]<0x500){
				// переводим только первую букву
				res.AppendFormat("{0}{1}", char.ToLower(text[0]), text.Substring(1));
			}else{
				res.Append(text);
			}
		}
		
		/// <summary>
		/// Scans the text for identifiers and replaces any that resolve to exactly one TocItem with
		/// a link to that item's page. className is the type the text belongs to and settles
		/// ambiguity. A null text returns null, which lets callers fall back with "??".
		/// </summary>
		private string _correctClassLinks(string txt, string className){
			if(txt == null){
				return null;
			}
			StringBuilder code = new StringBuilder(txt);
			for(int i=0; i<code.Length; i++){
				char ch = code[i];
				// An identifier starts with a letter or '_' and runs over letters, digits and '_';
				// j ends on the first other character.
				if(char.IsLetter(ch) || ch == '_'){
					int j = i+1;
					for(; j<code.Length; j++){
						ch = code[j];
						if(!(char.IsLetterOrDigit(ch) || ch == '_')){
							break;
						}
					}
					string str = getSubstring(code, i, j-i);
					// Words whose first character is at or above 0x80, such as Cyrillic prose, and
					// names not in the index stay plain text; scanning resumes after the word.
					if(str[0]>=0x80 || !m_AllTocHash.ContainsKey(str)){
						i = j;
					}else{
						List<TocItem> items = m_AllTocHash[str];
						TocItem item = null;
						int count = 0;
						// A candidate counts if it belongs to className or if its class name
						// occurs anywhere in the original text, as a plain substring test. For
						// example, "Save" with entries in Doc and File, rewritten for class Doc in
						// text that never mentions "File", gives one match.
						foreach(TocItem t in items){
							if(t.ClassName == className){
								item = t;
								count++;
							}else if(txt.Contains(t.ClassName)){
								item = t;
								count++;
							}
						}
						// With no contextual match, a name that has only one index entry is still
						// linked.
						if(count == 0 && items.Count == 1){
							item = items[0];
							count = 1;
						}
						// Only a single match is linked; several matches leave the word as it is.
						// After the insertion, i moves past the link, so the inserted markup is
						// never rescanned.
						if(count == 1){
							string clink = string.Format(@"<a href=""{0}"">{1}</a>", item.HtmlUrl, item.TargetMemberName ?? item.TargetClassName);
							code.Remove(i, j-i);
							code.Insert(i, clink);
							i += clink.Length;
						}else{
							i = j;
						}
					}
				}
			}
			return code.ToString();
		}
		
		/// <summary>
		/// Recursively copies the files and subfolders of dirFrom into dirTo. File.Copy is called
		/// without overwrite, so any file already at the destination makes it throw.
		/// </summary>
		private static void _copy(string dirFrom, string dirTo)
		{
			foreach(string file in Directory.GetFiles(dirFrom)){
				string fname = Path.GetFileName(file);
				File.Copy(file, Path.Combine(dirTo, fname));
			}
			foreach(string dir in Directory.GetDirectories(dirFrom)){
				string d = Path.Combine(dirTo, Path.GetFileName(dir));
				Directory.CreateDirectory(d);
				_copy(dir, d);
			}
		}
		
		private static string _read(string fname){
			return File.ReadAllText(fname, Encoding.UTF8);
		}

		/// <summary>
		/// All pages are written as UTF-8, and an existing file at the same path is replaced.
		/// </summary>
		private static void _write(string fname, string txt){
			File.WriteAllText(fname, txt, Encoding.UTF8);
		}
		
		/// <summary>
		/// Writes shelp_{id}_overview.html from the overview chapters, after copying the overview
		/// images.
		/// </summary>
		private void _generateOverview(){
			//копируем файлы в images
			foreach(string f in m_Sol.DocOverviewImages){
				// Overview images go flat into images, matching the rewrite of img src values to
				// "images/" plus the file name in _correctChapter. Files with the same name
				// overwrite one another.
				string fp = Path.Combine(Path.Combine(m_Sol.TargetDocPath, "images"), Path.GetFileName(f));
				// Nothing here creates the images folder, so it must already exist in the target,
				// which means it comes from the copied DocTemplates content; existing files are
				// overwritten.
				File.Copy(f, fp, true);
			}

			StringBuilder sb = new StringBuilder();
			// Chapters are concatenated in sorted file-path order, so the file names decide the
			// chapter order.
			m_Sol.DocOverviewHtmls.Sort();
			for(int i=0; i<m_Sol.DocOverviewHtmls.Count; i++){
				string html = _read(m_Sol.DocOverviewHtmls[i]);
				if(html == null)
					continue;
				// The position i becomes the chapter's toggle id, toggle0, toggle1 and so on, so
				// each collapsible section is addressed uniquely.
				string html2 = _correctChapter(html, i);
				
				sb.Append(html2);
				sb.Append("\r\n\r\n");
			}
			string fname = Path.Combine(m_Sol.TargetDocPath, string.Format("shelp_{0}_overview.html", DocIdentity));
			string htmlText = Properties.Resources.shelp_overview;
			htmlText = htmlText.Replace("[[BODY]]", sb.ToString());
			htmlText = htmlText.Replace("[[DOCID]]", DocIdentity);
			_write(fname, htmlText);
		}
		
		// detect <!--IF RU--> <!--IF !RU--> <!--ENDIF--> - включение фрагментов
		private string _correctChapter(string txt, int ind){
			int i,j;
			// The language tag is the upper-cased enum name, e.g. "JAVA" or "CSHARP", and it is
			// compared without regard to case against the text after "<!--IF ".
			string lang = m_Sol.Lang.ToString().ToUpper();
			StringBuilder code = new StringBuilder(txt.Trim());
			StringBuilder sb = new StringBuilder();
			
			// detect conditional sections
			for(i=0; i<code.Length; i++){
				// A conditional block runs to the first "<!--ENDIF-->" after it; a block without
				// one is left untouched and scanning moves on.
				if(checkSubstring(code, i, "<!--IF ")){
					j = findSubstring(code, i+7, "<!--ENDIF-->");
					if(j >= 0){
						bool invert = false;
						int ii = i+7;
						if(code[ii] == '!'){
							invert = true;
							ii++;
						}
						// The block is dropped when the language match equals the invert flag.
						// With Lang Java, "<!--IF !JAVA-->x<!--ENDIF-->" has match true and invert
						// true, so it is removed entirely. "<!--IF JAVA-->x<!--ENDIF-->" keeps x.
						if(checkSubstring(code, ii, lang) == invert){
							// Removes from the opening marker through the 12 characters of
							// "<!--ENDIF-->".
							code.Remove(i, j-i+12);
							// Stepping back one lets the loop's i++ re-examine the same position,
							// which now holds whatever followed the removed text.
							i--;
						}else{
							// leave only only TEXT substring and remove <!--IFxx TEXT-->
							code.Remove(j, 12);
							// The ENDIF marker is removed first, because removing it does not
							// shift the opening marker; the opening comment up to its "-->" is
							// removed next.
							j = findSubstring(code, i+1, "-->");
							if(j > 0){
								code.Remove(i, j-i+3);
								i--;
							}
						}
					}
					continue;
				}
				
				// Macros are matched case-insensitively through m_AllToc; a name with no entry is
				// left as it is.
				if(checkSubstring(code, i, "[[")){
					j = findSubstring(code, i+2, "]]");
					if(j<0){
						continue;
					}
					// process macros [[link]] and links
					string ss = getSubstring(code, i+2, j-i-2).ToLower();
					bool n = true;
					if(ss.StartsWith("!")){
						n = false;
						ss = ss.Substring(1);
					}
					// With the "!" prefix, n is false and the macro is left as it is.
					if(n && m_AllToc.ContainsKey(ss)){
						// For example, "[[Doc.Save]]" looks up "doc.save" and becomes a bold link
						// titled with the item's Title. The text is replaced in place without
						// advancing i, so scanning continues through the inserted markup.
						TocItem item = m_AllToc[ss];
						sb.Length = 0;
						sb.AppendFormat("<b><a href=\"{0}\" target=\"vbdocright\" title=\"{2}\">{1}</a></b>", item.HtmlUrl, item.TargetMemberName ?? item.TargetClassName, item.Title);
						code.Remove(i, j-i+2);
						code.Insert(i, sb.ToString());
					}
				}
				
				// replace subfolders in image URL
				if(checkSubstring(code, i, "<img ")){
					//<img somename src="Документация/имя_файла.png" ...>
					j = findSubstring(code, i+4, " src=\"");
					// Moves i to the start of the src value. The style attribute is inserted after
					// the closing quote before the value itself is replaced, so the earlier
					// offsets stay valid.
					if(j > i){
						i = j+6;
						j = findSubstring(code, i+1, "\"");
						if(j >= i){
							code.Insert(j+1, @" style=""max-width:100%""");

							string ss = getSubstring(code, i, j-i);
							// Only the file name is kept, so src="pics/a.png" becomes
							// src="images/a.png", matching the flat copy of the overview images.
							ss = Path.GetFileName(ss);
							code.Remove(i, j-i);
							code.Insert(i, "images/"+ss);
							i = j;
						}
					}
				}
			}
			
			// The title comes from the first h1, or failing that the first h2, or failing that the
			// first h3.
			string title = null;
			//похоже, что импорт генерил <h3> ещё когда использовать их в overview.html файлах было нельзя
			i = findSubstring(code, 0, "<h1>");
			if(i < 0){
				i = findSubstring(code, 0, "<h2>");
			}
			if(i < 0){
				i = findSubstring(code, 0, "<h3>");
			}
			if(i >= 0){
				j = findSubstring(code, i+3, "</h");
				if(j > 0){
					title = getSubstring(code, i+4, j-i-4).Trim();
					// Removes everything from the start of the chapter through the closing heading
					// tag (the "</h" plus digit and ">"), so any text before the heading is
					// dropped too. For example, "<h2>Intro</h2><p>x</p>" leaves "<p>x</p>" with
					// the title "Intro".
					code.Remove(0, j+5);
				}
			}
			txt = code.ToString();
			// A chapter without a heading is returned as processed text, with no collapsible
			// wrapper.
			if(title == null)
				return txt;
			//TransformChapter - 2. Process <h3>
			code.Length = 0;
			string toggle = string.Format("toggle{0}", ind);
			code.AppendFormat(@"<h3 class=""heading""><span onclick=""ExpandCollapse({0})"" style=""cursor:default;"" onkeypress=""ExpandCollapse_CheckKey({0})"">", toggle);
			code.AppendFormat(@"
   <img id=""{0}"" class=""toggle"" src=""images/collapse_all.gif"" />", toggle);
			code.AppendFormat(@"&nbsp;{0}</span></h3><div class=""section"" style=""display: ;"">
", title);
			code.Append(txt);
			code.Append("\r\n<br/></div>");

			return code.ToString();
		}
		
		/// <summary>
		/// Copies len characters starting at ind; the caller keeps the range inside the buffer.
		/// </summary>
		private static string getSubstring(StringBuilder txt, int ind, int len){
			StringBuilder sb = new StringBuilder(len);
			for(int i=0; i<len; i++){
				sb.Append(txt[ind+i]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Case-insensitive prefix test at ind. It returns false if the buffer ends before sub is
		/// fully matched, and true for an empty sub.
		/// </summary>
		private static bool checkSubstring(StringBuilder txt, int ind, string sub){
			int i=0;
			for(; i<sub.Length && i+ind<txt.Length; i++){
				if(char.ToUpper(txt[ind+i]) != char.ToUpper(sub[i])){
					break;
				}
			}
			return i>=sub.Length;
		}
		
		/// <summary>
		/// Linear scan for the first case-insensitive match at or after ind; it returns -1 when
		/// there is none.
		/// </summary>
		private static int findSubstring(StringBuilder txt, int ind, string sub){
			for(int i=ind; i<txt.Length; i++){
				if(checkSubstring(txt, i, sub)){
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Adds the type, then each non-private member with a summary except constructors. Only
		/// methods receive a tag here: "{typeTag}_method_{n}", where n counts those methods from 1
		/// in member order. Fields and properties get no tag here.
		/// </summary>
		private void _addTocItem(UserType t) {
			TocItem ti = new TocItem(t, DocIdentity);
			m_TocItems.Add(ti);
			int n = 0;
			foreach(IMember m in t.Members) {
				if(!(m as UserMember).IsPrivate && (m as UserMember).SummaryComment!=null){
					if(!((m as UserMember as UserMethod)!=null && (m as UserMethod).IsConstructor)) {
						if((m as UserMember as UserMethod)!=null) {
							(m as UserMethod).Tag = string.Format("{0}_method_{1}", t.Tag, ++n);
							m_TocItems.Add(new TocItem(m as UserMethod, DocIdentity));
						}else if(m is UserField) {
							m_TocItems.Add(new TocItem(m as UserField, DocIdentity));
						}else if(m is UserProperty) {
							m_TocItems.Add(new TocItem(m as UserProperty, DocIdentity));
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes an enum page: summary, namespace link, element type, declaration syntax, and a
		/// table of every field member with its default value. These rows are not filtered by
		/// summary or visibility.
		/// </summary>
		private void _enumGen(UserType ty)
		{
			StringBuilder sb = new StringBuilder();
			GenParams gp = new GenParams(m_Sol.Lang) { CurType = ty, DocIdentity = DocIdentity};
			sb.Append(_correctClassLinks(ty.SummaryComment, ty.Name));
			Namespace ns = ty.Parent as Namespace;
			if(ns != null){
				sb.AppendFormat("<p/><b>Пространство имен:</b> <a href=\"topic_{0}_{1}.html\">{2}</a><br/>", DocIdentity, ns.Tag, ns.Tag);
			}
			// The first base type is shown as the element type ("Тип элементов").
			if(ty.Basetypes.Count>0){
				sb.AppendFormat("<p/><b>Тип элементов:</b> ");
				ty.Basetypes[0].Generate(sb, gp);
			}
			
			StringBuilder code = new StringBuilder();
			ty.Generate(code, gp);
			string block = Properties.Resources.SyntaxisBlock;
			block = block.Replace("[[LANG]]", m_Sol.Lang.ToString());
			block = block.Replace("[[TEXT]]", code.ToString());
			sb.AppendFormat("\r\n\r\n{0}\r\n\r\n", block);
			
			code.Length = 0;
			for(int i=0; i<ty.Members.Count; i++){
				UserField fld = ty.Members[i] as UserField;
				if(fld != null){
					code.AppendFormat(@"<tr valign=""top"" notSupportedOn=""netcf""><td class=""imageCell""><img alt=""Public constructor"" src=""images/pubfield.gif"" /></td>");
					code.AppendFormat(@"<td><a id=""{0}"" />{1}</td><td>", fld.Name, fld.TargetName);
					if(fld.Default != null){
						fld.Default.Generate(code, gp);
					}else{
						code.Append("&nbsp;");
					}
					code.AppendFormat("</td><td>{0}</td></tr>", _correctClassLinks(fld.SummaryComment, ty.Name));
				}
			}
			block = Properties.Resources.HtmlBlock2;
			block = block.Replace("[[TITLE]]", "Элементы").Replace("[[COLUMN2]]", "Значение");
			block = block.Replace("[[ID]]", "ImageItems");
			block = block.Replace("[[BODY]]", code.ToString());
			sb.Append(block);
			sb.Append("\r\n\r\n");
			
			string html = m_MainTemplate.Replace("[[NAME]]", string.Format("{0} - {1}", ty.TargetName, "перечисление"));
			html = html.Replace("[[MAINTEXT]]", "");
			html = html.Replace("[[BODY]]", sb.ToString());
			
			string fnameOut = Path.Combine(m_Sol.TargetDocPath, string.Format("topic_{0}_{1}.html", DocIdentity, ty.Tag));
			_write(fnameOut, html);
		}

		/// <summary>
		/// Writes the page for a class or interface and, through _methodGen, a page for each
		/// documented constructor and method; enums go to _enumGen instead.
		/// </summary>
		private void _classGen(UserType ty)
		{
			if(ty.Typ == TypeKind.Enum){
				//перечисления выводим не как классы, а как словарь
				_enumGen(ty);
				return;
			}
			StringBuilder sb = new StringBuilder();
			sb.Append(_correctClassLinks(ty.SummaryComment, ty.Name));
			Namespace ns = ty.Parent as Namespace;
			if(ns != null){
				sb.AppendFormat("<p/><b>Пространство имен:</b> <a href=\"topic_{0}_{1}.html\">{2}</a><br/>", DocIdentity, ns.Tag, ns.Tag);
			}
			
			List<IType> ts = new List<IType>();
			IType basety = ty;
			// Walks first base types upward and inserts each at the front, so the root comes
			// first. For C : B : A, where A has no base, ts becomes [A, B, C]. The walk stops at a
			// non-UserType, at an unresolved base, or before an interface, which is never added.
			while(basety != null) {
				ts.Insert(0, basety);
				if(!(basety is UserType) || (basety as UserType).Basetypes.Count == 0){
					break;
				}
				basety = (basety as UserType).Basetypes[0].Real;
				if(basety == null || basety.Typ == TypeKind.Interface){
					break;
				}
			}
			if(ts.Count>1){
				sb.Append(@"

<h1 class=""heading""><span onclick=""ExpandCollapse(inheritanceHierarchyToggle)"" style=""cursor:default;"" onkeypress=""ExpandCollapse_CheckKey(inheritanceHierarchyToggle)"" tabindex=""0"">");
				sb.Append(@"
  <img id=""inheritanceHierarchyToggle"" onload=""OnLoadImage()"" class=""toggle"" name=""toggleSwitch"" alt=""Expand image"" src=""images/expand_all.gif"">");
				sb.Append("</img>Иерархия наследования</span></h1>");
				sb.Append(@"
<div id=""inheritanceHierarchySection"" class=""section"" name=""collapseableSection"" style=""display: none;"">");
				// Each level is indented by i+1 em. The type itself is the last entry and is plain
				// text; ancestors with a string Tag link to their pages.
				for(int i=0; i<ts.Count; i++){
					sb.AppendFormat(@"
 <div style=""display: table;""><div style=""display: table-row;""><span style=""display:table-cell;width:{0}em;""></span>", i+1);
					if(i==ts.Count-1){
						sb.Append(ty.TargetName);
					}else if(ts[i] is UserType && (ts[i] as UserType).Tag is string){
						sb.AppendFormat("<a href=\"topic_{0}_{1}.html\">{1}</a>", DocIdentity, (ts[i] as UserType).Tag as string);
					}else if(ts[i] is ITargetNameable){
						sb.Append((ts[i] as ITargetNameable).TargetName);
					}
					sb.Append("</div></div>");
				}
				sb.Append("\r\n</div>");
			}
			
			// declaration code
			StringBuilder code = new StringBuilder();
			GenParams gp = new GenParams(m_Sol.Lang) { CurType = ty };
			gp.DocIdentity = DocIdentity;
			ty.Generate(code, gp);

			string block = Properties.Resources.SyntaxisBlock;
			block = block.Replace("[[LANG]]", m_Sol.Lang.ToString());
			block = block.Replace("[[TEXT]]", code.ToString());
			sb.AppendFormat("\r\n\r\n{0}\r\n\r\n", block);

			List<UserMethod> mc = new List<UserMethod>();
			List<UserProperty> mp = new List<UserProperty>();
			List<UserMethod> mm = new List<UserMethod>();
			List<UserField> mf = new List<UserField>();
			// Only non-private members with a summary are listed, partitioned into constructors,
			// methods, fields and properties.
			foreach(IMember m in ty.Members) {
				UserMember um = m as UserMember;
				if(!um.IsPrivate && um.SummaryComment!=null){
					UserMethod umi = m as UserMethod;
					if(umi != null && umi.IsConstructor){
						mc.Add((UserMethod)m);
					}else if(umi != null){
						mm.Add((UserMethod)m);
					}else if(m is UserField){
						mf.Add(m as UserField);
					}else if(m is UserProperty){
						mp.Add(m as UserProperty);
					}
				}
			}

			if(mc.Count>0){
				StringBuilder sb2 = new StringBuilder();
				for(int i=0; i<mc.Count; i++){
					UserMethod m = mc[i];
					// Constructors keep member order and get tags "{typeTag}_constr1", "_constr2"
					// and so on, which are assigned just before their pages are written.
					m.Tag = string.Format("{0}_constr{1}", ty.Tag, i+1);
					sb2.AppendFormat(@"<tr valign=""top"" notSupportedOn=""netcf""><td class=""imageCell""><img alt=""Public constructor"" src=""images/pubmethod.gif"" /></td>");
					sb2.AppendFormat(@"<td><a href=""topic_{0}_{1}.html"">{2}</a></td><td>&nbsp;</td><td>{3}</td></tr>
", DocIdentity, m.Tag, ty.TargetName, _correctClassLinks(m.SummaryComment, ty.Name) ?? "&nbsp;");
					_methodGen(m);
				}
				block = Properties.Resources.HtmlBlock2;
				block = block.Replace("[[TITLE]]", "Конструкторы").Replace("[[COLUMN2]]", "&nbsp;");
				block = block.Replace("[[ID]]", "ImageConstrs");
				block = block.Replace("[[BODY]]", sb2.ToString());
				sb.Append(block);
				sb.Append("\r\n\r\n");
			}

			if(mp.Count>0){
				// Properties are sorted by TargetName and then numbered "_prop_1" onward. They get
				// an anchor named after the member but no page of their own.
				mp.Sort(m_MemberSort);
				StringBuilder sb2 = new StringBuilder();
				//generate property doc
				for(int i=0; i<mp.Count; i++){
					UserProperty m = mp[i];
					m.Tag = string.Format("{0}_prop_{1}", ty.Tag, i+1);
					sb2.AppendFormat(@"<tr valign=""top"" notSupportedOn=""netcf""><td class=""imageCell""><img alt=""Public property"" src=""images/pubproperty.gif"" />");
					if(m.IsStatic){
						sb2.Append(@" <img alt=""Static"" src=""images/static.gif""></img>");
					}
					sb2.AppendFormat(@"</td><td><a id=""{0}""/>", m.Name);
					if(m.MarkComment){
						sb2.Append("<b>");
					}
					//сишарп всегда будет get/set - он сам поймёт переопределят get или нет
					if(m_Sol.Lang == TargetLang.Java){
						// For Java, the getter's target name is shown, followed by the setter's on
						// a new line. Nothing is written when no getter is a UserMember, even if a
						// setter exists.
						if(m.GetMethod is UserMember){
							sb2.Append((m.GetMethod as UserMethod).TargetName);
							if(m.SetMethod is UserMember){
								sb2.AppendFormat(" <br/>{0}", (m.SetMethod as UserMethod).TargetName);
							}
						}
					}else{
						sb2.AppendFormat("{0}", m.TargetName);
					}
					if(m.MarkComment){
						sb2.Append("</b>");
					}
					sb2.Append("</td><td>");
					if(m.ValTyp == null)
						sb2.Append("&nbsp;");
					else
						m.ValTyp.Generate(sb2, gp);
					sb2.AppendFormat("</td><td>{0}</td></tr>\r\n", _correctClassLinks(m.SummaryComment, ty.Name) ?? "&nbsp;");
				}
				block = Properties.Resources.HtmlBlock2;
				block = block.Replace("[[TITLE]]", "Свойства (get/set)").Replace("[[COLUMN2]]", "Тип");
				block = block.Replace("[[ID]]", "ImageProperties");
				block = block.Replace("[[BODY]]", sb2.ToString());
				sb.Append(block);
				sb.Append("\r\n\r\n");
			}

			if(mm.Count>0){
				// Sorting changes only the display order; the method tags were numbered in member
				// order by _addTocItem.
				mm.Sort(m_MemberSort);
				StringBuilder sb2 = new StringBuilder();
				for(int i=0; i<mm.Count; i++){
					UserMethod m = mm[i];
					sb2.AppendFormat(@"<tr valign=""top"" notSupportedOn=""netcf""><td class=""imageCell""><img alt=""Public method"" src=""images/pubmethod.gif"" />");
					if(m.IsStatic){
						sb2.Append(@" <img alt=""Static"" src=""images/static.gif""></img>");
					}
					sb2.Append("</td><td>");
					if(m.MarkComment){
						sb2.Append("<b>");
					}
					sb2.AppendFormat("<a href=\"topic_{0}_{1}.html\">{2}", DocIdentity, m.Tag, m.TargetName);
					// C# operator overloads get their operator symbol appended to the link text.
					if(m_Sol.Lang==TargetLang.CSharp && m.OverlayOperator != NOpers.Undefined)
						sb2.Append(ExpressionOper._getOperMnem(m.OverlayOperator, TargetLang.CSharp));
					sb2.Append("</a>");
					if(m.MarkComment){
						sb2.Append("</b>");
					}
					sb2.Append("</td><td>");
					if(m.ValTyp == null || m.ValTyp.BaseName == "void")
						sb2.Append("нет");
					else
						m.ValTyp.Generate(sb2, gp);
					sb2.AppendFormat("</td><td>{0}</td></tr>\r\n", _correctClassLinks(m.SummaryComment, ty.Name) ?? "&nbsp;");
					_methodGen(m);
				}
				block = Properties.Resources.HtmlBlock2;
				block = block.Replace("[[TITLE]]", "Методы").Replace("[[COLUMN2]]", "Тип значения");
				block = block.Replace("[[ID]]", "ImageMethods");
				block = block.Replace("[[BODY]]", sb2.ToString());
				sb.Append(block);
				sb.Append("\r\n\r\n");
			}

			if(mf.Count>0){
				mf.Sort(m_MemberSort);
				StringBuilder sb2 = new StringBuilder();
				// If any field has a DefaultComment, the table switches to HtmlBlock3 and every
				// row gets the extra default column, so the column count stays the same in all
				// rows.
				bool b = false;
				foreach(UserField f in mf) {
					if(f.DefaultComment != null){
						b = true;
					}
				}
				for(int i=0; i<mf.Count; i++){
					UserField m = mf[i];
					sb2.AppendFormat(@"<tr valign=""top"" notSupportedOn=""netcf""><td class=""imageCell""><img alt=""Public field"" src=""images/pubfield.gif"" />");
					if(m.IsStatic){
						sb2.Append(@" <img alt=""Static"" src=""images/static.gif""></img>");
					}
					sb2.AppendFormat("</td><td><a id=\"{0}\" />", m.Name);
					if(m.MarkComment){
						sb2.Append("<b>");
					}
					sb2.Append(m.TargetName);
					if(m.MarkComment){
						sb2.Append("</b>");
					}
					sb2.Append("</td><td>");
					if(m.ValTyp == null)
						sb2.Append("&nbsp;");
					else
						m.ValTyp.Generate(sb2, gp);
					if(b){
						sb2.AppendFormat("</td><td>{0}", _correctClassLinks(m.DefaultComment, ty.Name) ?? "&nbsp;");
					}
					sb2.AppendFormat("</td><td>{0}</td></tr>\r\n", _correctClassLinks(m.SummaryComment, ty.Name) ?? "&nbsp;");
				}
				if(b){
					block = Properties.Resources.HtmlBlock3;
				}else{
					block = Properties.Resources.HtmlBlock2;
					block = block.Replace("[[COLUMN2]]", "Тип");
				}
				block = block.Replace("[[TITLE]]", "Поля");
				block = block.Replace("[[ID]]", "ImageFields");
				block = block.Replace("[[BODY]]", sb2.ToString());
				sb.Append(block);
				sb.Append("\r\n\r\n");
			}

			string html = m_MainTemplate.Replace("[[NAME]]", string.Format("{0} - {1}", ty.TargetName, ty.Typ == TypeKind.Interface ? "интерфейс" : "класс"));
			html = html.Replace("[[MAINTEXT]]", "");
			html = html.Replace("[[BODY]]", sb.ToString());
			
			string fnameOut = Path.Combine(m_Sol.TargetDocPath, string.Format("topic_{0}_{1}.html", DocIdentity, ty.Tag));
			_write(fnameOut, html);
		}

		/// <summary>
		/// Writes one page for a constructor or method: summary, owner link, syntax, parameters
		/// with their types and docs, and the return type with its first Return doc. The file name
		/// comes from m.Tag, so the tag must be set before this is called.
		/// </summary>
		private void _methodGen(UserMethod m)
		{
			StringBuilder sb = new StringBuilder();
			UserType ty = m.Parent as UserType;
			sb.Append(_correctClassLinks(m.SummaryComment, ty==null ? null : ty.Name));
			if(ty != null){
				sb.AppendFormat("<p/><b>Владелец:</b> <a href=\"topic_{0}_{1}.html\">{2}</a><br/>", DocIdentity, ty.Tag, ty.Tag);
			}
			StringBuilder code = new StringBuilder();
			GenParams gp = new GenParams(m_Sol.Lang) { CurType = ty };
			gp.DocIdentity = DocIdentity;
			m.Generate(code, gp);
			string block = Properties.Resources.SyntaxisBlock;
			block = block.Replace("[[LANG]]", m_Sol.Lang.ToString());
			block = block.Replace("[[TEXT]]", code.ToString());
			sb.AppendFormat("\r\n\r\n{0}\r\n\r\n", block);
			if(m.ParamsCount>0){
				sb.Append("<h4 class=\"subHeading\">Параметры</h4>");
				for(int i=0; i<m.ParamsCount; i++){
					MethodParameter mp = m.Params[i];
					sb.AppendFormat("\r\n<dl paramName=\"lang\"><dt><span class=\"parameter\">{0}</span></dt><dd><p>", mp.TargetName);
					if(mp.ValTyp != null){
						sb.Append("Тип: ");
						mp.ValTyp.Generate(sb, gp);
					}
					sb.Append("</p>");
					if(m.DocComments != null){
						// Parameter docs are matched by name first and then by position among the
						// Param comments. For parameters (a, b) with docs param x and param b, a
						// gets x through position 0 and b gets b by name.
						int res = -1;
						// param doc with the same name has priority
						for(int j=0; j<m.DocComments.Count; j++){
							if(m.DocComments[j].Typ == DocumentationCommentType.Param && m.DocComments[j].Param == mp.Name){
								res = j;
								break;
							}
						}
						// otherwise param doc is taken by position
						if(res < 0){
							int k=0;
							for(int j=0; j<m.DocComments.Count; j++){
								if(m.DocComments[j].Typ == DocumentationCommentType.Param){
									if(k==i){
										res = j;
										break;
									}
									k++;
								}
							}
						}
						if(res>=0){
							sb.AppendFormat("<p>{0}</p>", _correctClassLinks(m.DocComments[res].Text, ty.Name));
						}
					}
					sb.Append("</dd></dl>");
				}
			}
			// The return section is skipped for void or missing return types.
			if(m.ValTyp != null && m.ValTyp.BaseName != "void"){
				sb.Append("\r\n<h4 class=\"subHeading\">Возвращаемое значение</h4><dl paramName=\"lang\"><dd>");
				sb.Append("<p>Тип: ");
				m.ValTyp.Generate(sb, gp);
				sb.Append("</p>");
				for(int i=0; i<m.DocComments.Count; i++){
					if(m.DocComments[i].Typ == DocumentationCommentType.Return){
						sb.AppendFormat("<p>{0}</p>", _correctClassLinks(m.DocComments[i].Text, ty.Name));
						break;
					}
				}
				sb.Append("</dd></dl>");
			}
			string html = m_MainTemplate.Replace("[[NAME]]", string.Format("{0} - {1}", m.TargetName, m.IsConstructor ? "конструктор" : "метод"));
			html = html.Replace("[[MAINTEXT]]", "");
			html = html.Replace("[[BODY]]", sb.ToString());
			string fnameOut = Path.Combine(m_Sol.TargetDocPath, string.Format("topic_{0}_{1}.html", DocIdentity, m.Tag));
			_write(fnameOut, html);
		}
		
		/// <summary>
		/// Orders members by TargetName with the culture-sensitive string.Compare.
		/// </summary>
		private class MemberSort : IComparer<UserMember> {
			public MemberSort() {
			}

			public int Compare(UserMember x, UserMember y) {
				return string.Compare(x.TargetName, y.TargetName);
			}
		}

		/// <summary>
		/// One shared comparer serves the property, method and field sorts in _classGen.
		/// </summary>
		private static MemberSort m_MemberSort = new MemberSort();
	}
}
