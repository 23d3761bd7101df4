/*
 * Keeps one node of a tree of namespaces, types and resources, and does the per-namespace work for
 * a whole solution. Namespaces parsed separately are joined into one by name through MergeWith,
 * and .resx files are read into resource entries. The tree is then driven through its processing
 * passes and turned into source files for Python, PHP, C#, Rust, JavaScript or Java. Most methods
 * recurse into child namespaces before handling this namespace's own types. The passes and
 * generators look up the Solution above them and share its progress counters, file header comment
 * and byte-order-mark setting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.ComponentModel;
using System.IO.Compression;

namespace VelraVex
{
    /// <summary>
    /// A namespace node that owns its child namespaces, the types declared directly in it and the
    /// resources attached to it. Types and resources merged in from elsewhere have their Parent
    /// moved to this node.
    /// </summary>
    public class Namespace : StructNode, INameable, ITargetNameable, ICanHasNameables, IParsingFirstStep, IComparable<Namespace>, IHasDocumentation
    {
        public Namespace    (StructNode own) : base(own)
        {
        }

        public String       Name {get; set; }
        private string      m_TargetName;
        /// <summary>
        /// Stored as a plain backing field; SetTargetNames writes the field directly, and
        /// GenerateCSharp and GenerateJava replace a null value with "NULL" before use.
        /// </summary>
        public string       TargetName
        {
            get
            {
                return m_TargetName;
            }
            set
            {
                m_TargetName = value;
            }
        }

        /// <summary>
        /// Starts empty, and MergeWith appends the comments of every namespace merged into this
        /// one, so the same namespace declared in several places pools its comments.
        /// </summary>
        private List<DocumentationComment> m_DocComments = new List<DocumentationComment>();

        public List<DocumentationComment> DocComments
        {
            get
            {
                return m_DocComments;
            }
        }

        /// <summary>
        /// True when any collected comment is of the Mark kind; the list is scanned in order and
        /// stops at the first match.
        /// </summary>
        public bool MarkComment
        {
            get
            {
                if (DocComments != null)
                {
                    foreach (DocumentationComment cmt in DocComments)
                    {
                        if (cmt.Typ == DocumentationCommentType.Mark)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gives the text of the first Summary comment, or null when there is none;
        /// GetAllNamespaces treats null as "not commented".
        /// </summary>
        public string SummaryComment
        {
            get
            {
                if (DocComments != null)
                {
                    foreach (DocumentationComment cmt in DocComments)
                    {
                        if (cmt.Typ == DocumentationCommentType.Summary)
                        {
                            return cmt.Text;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Sets this namespace's target name from its source Name and language first, then recurses
        /// into child namespaces and into each own type, so the whole subtree is named by one call
        /// on the root.
        /// </summary>
        public void         SetTargetNames()
        {
            m_TargetName = Global.LangSupport.CorrectNamespace(Name, Lang);
            foreach (Namespace ns in Namesps)
            {
                ns.SetTargetNames();
            }
            for (int i = 0; i < Types.Count; i++)
            {
                Types[i].SetTargetNames();
            }
        }

        /// <summary>
        /// Looks only one level down: child namespaces are checked before types, the first match
        /// wins, and null entries in Types are skipped. Gives null when nothing matches.
        /// </summary>
        public ITargetNameable FindByTargetName(string javaName)
        {
            foreach (Namespace ns in Namesps)
            {
                if (ns.TargetName == javaName)
                {
                    return ns;
                }
            }
            foreach (PType t in Types)
            {
                if (t != null && t.TargetName == javaName)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// A resource counts only if its file belongs to the given project, compared by reference.
        /// If this namespace has the name but under another project, the search goes on depth-first
        /// through the child namespaces.
        /// </summary>
        public Resource     FindResource(String name, Project prj)
        {
            if (Resources != null && Resources.ContainsKey(name))
            {
                Resource res = Resources[name];
                if (res.Loc.File.Project == prj)
                {
                    return res;
                }
            }
            // Child namespaces are searched in list order, and the first non-null hit is returned
            // without looking further.
            foreach (Namespace ns in Namesps)
            {
                Resource r = ns.FindResource(name, prj);
                if (r != null)
                {
                    return r;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first type flagged IsResource in a namespace that holds at least one
        /// resource from the given project. Own types are checked before child namespaces are
        /// searched.
        /// </summary>
        public PType        FindResourceType(Project prj)
        {
            foreach (PType t in Types)
            {
                // The inner loop does not depend on t, so with several resource types in one
                // namespace the first in Types is chosen.
                if (t.IsResource && Resources != null)
                {
                    foreach (Resource res in Resources.Values)
                    {
                        if (res.Loc.File.Project == prj)
                        {
                            return t;
                        }
                    }
                }
            }

            foreach (Namespace ns in Namesps)
            {
                PType t = ns.FindResourceType(prj);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        public Namespace    FindResourceNamespace(Resource r)
        {
            foreach (Namespace ns in Namesps)
            {
                Namespace rr = ns.FindResourceNamespace(r);
                if (rr != null)
                {
                    return rr;
                }
            }
            return null;
        }

        public override String ToString()
        {
            return Name;
        }

        /// <summary>
        /// Builds the dotted source-name path from the outermost enclosing namespace down to this
        /// one. For example, C inside B inside A yields "A.B.C".
        /// </summary>
        public string NameWithParents
        {
            get
            {
                List<Namespace> path = new List<Namespace>();
                Namespace pIt = this;
                while (pIt != null)
                {
                    path.Insert(0, pIt);
                    // The walk stops at the first parent that is not a Namespace, so a solution or
                    // project node above the top namespace adds nothing to the path.
                    pIt = pIt.Parent as Namespace;
                }
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < path.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append('.');
                    }
                    sb.Append(path[i].Name);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Child namespaces; MergeWith keeps them sorted by name and merges entries that share a
        /// name.
        /// </summary>
        public List<Namespace> Namesps = new List<Namespace>();
        /// <summary>
        /// Types declared directly in this namespace; MergeWith keeps at most one entry per name
        /// and generic parameter count.
        /// </summary>
        public List<PType> Types = new List<PType>();
        /// <summary>
        /// Resources keyed by name. AddResources may replace this dictionary with one passed in by
        /// reference, so it can be shared with the caller.
        /// </summary>
        public Dictionary<string, Resource> Resources = new Dictionary<string, Resource>();

        public bool Ignored = false;
        /// <summary>
        /// Set when this namespace holds an executable; GeneratePy then skips the top-level
        /// __init__.py, and MergeWith carries the flag over.
        /// </summary>
        public bool ContainsExe = false;

        /// <summary>
        /// Returns a new list on each call, in the order child namespaces, then types, then
        /// resources.
        /// </summary>
        public override List<StructNode> GetChildren()
        {
            List<StructNode> res = new List<StructNode>();
            foreach (Namespace n in Namesps)
            {
                res.Add(n);
            }
            foreach (PType t in Types)
            {
                res.Add(t as StructNode);
            }
            if (Resources != null)
            {
                foreach (var kv in Resources)
                {
                    res.Add(kv.Value);
                }
            }
            return res;
        }

        /// <summary>
        /// Fills res in pre-order, with a namespace before its descendants. When ignoreNonCommented
        /// is set, a namespace without a summary still goes in if some descendant went in, so the
        /// path to a commented namespace stays complete.
        /// </summary>
        public void GetAllNamespaces(List<Namespace> res, bool ignoreNonCommented = false)
        {
            // The uncommented namespace's subtree is gathered into a separate list first, because
            // whether this node is added depends on whether that list ends up non-empty.
            if (ignoreNonCommented && SummaryComment == null)
            {
                List<Namespace> sub = new List<Namespace>();
                foreach (Namespace n in Namesps)
                {
                    n.GetAllNamespaces(sub, ignoreNonCommented);
                }
                // Example: A has no summary and its child B has one, so sub holds B and res gets A
                // then B. Were B uncommented too, with no commented descendants, neither would be
                // added.
                if (sub.Count > 0)
                {
                    res.Add(this);
                    res.AddRange(sub);
                }
            }
            else
            {
                res.Add(this);
                foreach (Namespace n in Namesps)
                {
                    n.GetAllNamespaces(res, ignoreNonCommented);
                }
            }
        }

        /// <summary>
        /// Adds this namespace's types, then, when asked, their nested types depth-first, and only
        /// then recurses into child namespaces. Each namespace's types come before those of its
        /// children.
        /// </summary>
        public void GetAllTypes(List<PType> res, bool addSubtypes)
        {
            res.AddRange(Types);
            if (addSubtypes)
            {
                foreach (PType pt in Types)
                {
                    _addSubtypes(res, pt);
                }
            }
            foreach (Namespace n in Namesps)
            {
                n.GetAllTypes(res, addSubtypes);
            }
        }

        /// <summary>
        /// Walks members of t that carry a PType subtype, adding each one and then its own nested
        /// types. Subtypes that are not PType are skipped, and a null t adds nothing.
        /// </summary>
        void _addSubtypes(List<PType> res, PType t)
        {
            if (t != null)
            {
                foreach (IMember mem in t.Members)
                {
                    if (mem is IMemberSubtype && (mem as IMemberSubtype).SubType is PType)
                    {
                        res.Add((mem as IMemberSubtype).SubType as PType);
                        _addSubtypes(res, (mem as IMemberSubtype).SubType as PType);
                    }
                }
            }
        }

        /// <summary>
        /// Absorbs ns into this namespace when their names match and returns true; with different
        /// names nothing is changed and false is returned. Children, types and resources of ns get
        /// this node as Parent, so ns should not be used afterwards.
        /// </summary>
        public bool MergeWith(Namespace ns)
        {
            if (this.Name != ns.Name)
            {
                return false;
            }

            foreach (Namespace ns1 in ns.Namesps)
            {
                this.Namesps.Add(ns1);
                ns1.Parent = this;
            }
            if (ns.ContainsExe)
            {
                this.ContainsExe = true;
            }
            // Sorting goes through CompareTo, which orders by Name, so namespaces of the same name
            // end up next to each other for the merge loop below.
            this.Namesps.Sort();
            for (int i = 0; i < this.Namesps.Count - 1; i++)
            {
                if (this.Namesps[i].Name == this.Namesps[i + 1].Name)
                {
                    this.Namesps[i].MergeWith(this.Namesps[i + 1]);
                    this.Namesps.RemoveAt(i + 1);
                    // Stepping back after removing the absorbed entry makes the next pass compare
                    // the merged namespace with the one that now follows it. For example, with A,
                    // B, B, B the three Bs fold into the first B over successive passes.
                    i--;
                }
            }

            // Types are appended before sorting, so partial declarations from both namespaces meet
            // in one run and are merged by name plus generic parameter count.
            foreach (PType pt in ns.Types)
            {
                this.Types.Add(pt);
                pt.Parent = this;
            }
            // TypeComparer orders by name, then generic parameter count, then non-partial before
            // partial, then among partials public before non-public and the one holding Main first,
            // so the first of an equal run is the one the others merge into.
            this.Types.Sort(new TypeComparer());
            for (int i = 0; i < this.Types.Count - 1; i++)
            {
                if (this.Types[i].Name == this.Types[i + 1].Name
                    && this.Types[i].GenParams.Count == this.Types[i + 1].GenParams.Count)
                {
                    this.Types[i].MergeWith(this.Types[i + 1]);
                    this.Types.RemoveAt(i + 1);
                    i--;
                }
            }

            // On a name clash the resource already here wins and the incoming one is dropped,
            // keeping its old Parent.
            foreach (var kv in ns.Resources)
            {
                if (!this.Resources.ContainsKey(kv.Key))
                {
                    this.Resources.Add(kv.Key, kv.Value);
                    kv.Value.Parent = this;
                }
            }

            if (ns.DocComments != null)
            {
                DocComments.AddRange(ns.DocComments);
            }
            return true;
        }

        /// <summary>
        /// Orders types so that merge candidates are adjacent and the preferred declaration of each
        /// run comes first; name comparison uses string.Compare, which is culture-sensitive.
        /// </summary>
        class TypeComparer : System.Collections.Generic.IComparer<PType>
        {
            public int Compare(PType x, PType y)
            {
                int cmpName = string.Compare(x.Name, y.Name);
                if (cmpName != 0)
                {
                    return cmpName;
                }

                if (x.GenParams.Count != y.GenParams.Count)
                {
                    return x.GenParams.Count < y.GenParams.Count ? -1 : 1;
                }

                if (x.IsPartial && !y.IsPartial)
                {
                    return 1;
                }
                if (!x.IsPartial && y.IsPartial)
                {
                    return -1;
                }
                if (x.IsPartial && y.IsPartial)
                {
                    if (x.IsPublic && !y.IsPublic)
                    {
                        return -1;
                    }
                    if (!x.IsPublic && y.IsPublic)
                    {
                        return 1;
                    }
                }
                // Of two partials of equal visibility the one holding Main comes first, so the
                // other merges into it; otherwise they compare as equal, as two non-partials do.
                if (x.IsProgramMain != y.IsProgramMain)
                {
                    return x.IsProgramMain ? -1 : 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// The first processing pass. Child namespaces go first, then each own type, and one is
        /// added to the Solution's total class count per type, which DoSecondStep later uses as the
        /// progress denominator.
        /// </summary>
        public void DoBeforeBeforeSecondStep()
        {
            foreach (Namespace ns in Namesps)
            {
                ns.DoBeforeBeforeSecondStep();
            }

            // The walk goes on to the top of the parent chain without stopping, so if more than
            // one Solution lies above, the outermost one is kept.
            Solution sol = null;
            IStructNode sIt = Parent;
            while (sIt != null)
            {
                if (sIt is Solution)
                {
                    sol = sIt as Solution;
                }
                sIt = sIt.Parent;
            }
            foreach (PType pt in Types)
            {
                pt.DoBeforeBeforeSecondStep();
                if (sol != null)
                {
                    sol.m_TotalClasses++;
                }
            }
        }

        /// <summary>
        /// A recursive pass with the same order as the other passes: child namespaces first, then
        /// own types in list order.
        /// </summary>
        public void DoBeforeSecondStep()
        {
            foreach (Namespace ns in Namesps)
            {
                ns.DoBeforeSecondStep();
            }

            for (int i = 0; i < Types.Count; i++)
            {
                Types[i].DoBeforeSecondStep();
            }
        }

        /// <summary>
        /// Runs the second pass with no progress reporting.
        /// </summary>
        public void     DoSecondStep()
        {
            DoSecondStep(null);
        }

        /// <summary>
        /// The main pass, which also reports progress per type through the Solution's counters.
        /// Child namespaces are handled before own types.
        /// </summary>
        public void DoSecondStep(ProgressChangedEventHandler progress)
        {
            foreach (Namespace ns in Namesps)
            {
                ns.DoSecondStep(progress);
            }

            Solution sol = null;
            IStructNode sIt = Parent;
            while (sIt != null)
            {
                if (sIt is Solution)
                {
                    sol = sIt as Solution;
                }
                sIt = sIt.Parent;
            }
            foreach (PType pt in Types)
            {
                pt.DoSecondStep();
                if (sol != null)
                {
                    // The stop flag is checked after the type's DoSecondStep has already run, so
                    // the type just handled is not counted, and the rest of this namespace's types
                    // are skipped.
                    if (sol.Breaked)
                    {
                        break;
                    }
                    sol.m_ProcessedClasses++;
                    // A total of zero means the first pass did not count anything; taking the
                    // processed count avoids a divide by zero and reports 100 percent.
                    if (sol.m_TotalClasses == 0)
                    {
                        sol.m_TotalClasses = sol.m_ProcessedClasses;
                    }
                    // Raising the total to at least the processed count keeps the percentage at or
                    // below 100 when more types are processed than were counted.
                    if (sol.m_TotalClasses < sol.m_ProcessedClasses)
                    {
                        sol.m_TotalClasses = sol.m_ProcessedClasses;
                    }

                    if (progress != null)
                    {
                        // Integer percentage, for example 5 processed of 20 counted gives 5 * 100
                        // / 20 = 25.
                        progress(null, new ProgressChangedEventArgs(sol.m_ProcessedClasses * 100 / sol.m_TotalClasses, null));
                    }
                }
            }
        }

        /// <summary>
        /// The closing pass, again with child namespaces before own types.
        /// </summary>
        public void DoAfterSecondStep()
        {
            foreach (Namespace ns in Namesps)
            {
                ns.DoAfterSecondStep();
            }
            for (int i = 0; i < Types.Count; i++)
            {
                Types[i].DoAfterSecondStep();
            }
        }

        /// <summary>
        /// Hands the dictionary r to the first namespace, found depth-first with children tried
        /// before self, that is named Properties and holds a type named Resources. Returning true
        /// stops the search, so at most one namespace receives it.
        /// </summary>
        internal bool AddResources(Dictionary<string, Resource> r)
        {
            foreach (Namespace ns in Namesps)
            {
                if (ns.AddResources(r))
                {
                    return true;
                }
            }
            if (this.Name == "Properties")
            {
                foreach (PType t in this.Types)
                {
                    if (t.Name == "Resources")
                    {
                        // The dictionary is assigned, not copied, so later changes through either
                        // reference affect both; each resource is then reparented to this
                        // namespace.
                        this.Resources = r;
                        foreach (Resource res in this.Resources.Values)
                        {
                            res.Parent = this;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Hands each own type, cast to UType, to the linker together with this namespace, after
        /// the same has been done for every child namespace.
        /// </summary>
        internal void CorrectExe()
        {
            foreach (Namespace ns in Namesps)
            {
                ns.CorrectExe();
            }
            foreach (PType t in Types)
            {
                Global.Linker.CorrectExe((UType)t, this);
            }
        }

        /// <summary>
        /// Reads a .resx file and registers each linked file it names as a resource of this
        /// namespace. Entries whose value has no ';' part, or whose file does not exist, are
        /// ignored.
        /// </summary>
        public void ParseResx(ProjectFile f)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the XML loader does not fetch external DTDs or entities named in
            // the file.
            doc.XmlResolver = null;
            try
            {
                doc.Load(f.FullPath);
            }
            catch (Exception ex)
            {
                // A malformed file is reported on the parent node as an error and no resources are
                // added.
                Parent.AddError(string.Format("File '{0}' has bad XML format ({1})", f.FullPath, ex.Message));
                return;
            }

            // Only direct children of the root element are examined; data elements without a name
            // attribute are passed over.
            foreach (XmlNode nd in doc.DocumentElement.ChildNodes)
            {
                if (nd.LocalName == "data")
                {
                    if (nd.Attributes["name"] != null)
                    {
                        string name = nd.Attributes["name"].Value;
                        foreach (XmlNode snd in nd.ChildNodes)
                        {
                            if (snd.LocalName == "value")
                            {
                                string txt = snd.InnerText;
                                // remove: ;System.Data.Byte[] or ;System.Byte[]
                                int iSep = txt.IndexOf(';');
                                if (iSep >= 0)
                                {
                                    // Backslashes are turned into this system's separator so
                                    // Windows-style paths in the .resx work elsewhere. For
                                    // example, "Resources\logo.png" becomes "Resources/logo.png"
                                    // on Unix.
                                    string fname = txt.Substring(0, iSep).Replace('\\', Path.DirectorySeparatorChar);
                                    // The path is taken relative to the folder of the .resx file
                                    // itself and made absolute.
                                    string fullName = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(f.FullPath), fname));
                                    if (File.Exists(fullName))
                                    {
                                        // With duplicate data names the first one registered is
                                        // kept.
                                        if (!Resources.ContainsKey(name))
                                        {
                                            // The new file record gets the .resx file's project so
                                            // that FindResource, which compares projects, finds
                                            // this resource for that project.
                                            ProjectFile resFile = new ProjectFile()
                                            {
                                                Typ = MFileType.Resx,
                                                FullPath = fullName,
                                                Project = f.Project
                                            };
                                            Resources.Add(name,
                                                new Resource(this)
                                                {
                                                    FileName = fullName,
                                                    Loc = new MFilePos() { File = resFile }
                                                }
                                                );
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes txt as UTF-8, optionally with a byte-order mark, but leaves an existing file and
        /// its timestamp alone when its bytes already match exactly.
        /// </summary>
        public static void SaveFile(string fname, string txt, bool outBom)
        {
            List<byte> bytes = new List<byte>();
            if (outBom)
            {
                bytes.AddRange(Encoding.UTF8.GetPreamble());
            }
            bytes.AddRange(Encoding.UTF8.GetBytes(txt));

            if (File.Exists(fname))
            {
                try
                {
                    byte[] currBytes = File.ReadAllBytes(fname);
                    // Files of different length are known to differ, so the byte loop runs only
                    // when the lengths are equal.
                    if (currBytes.Length == bytes.Count)
                    {
                        int i = 0;
                        for (; i < currBytes.Length; i++)
                        {
                            if (currBytes[i] != bytes[i])
                            {
                                break;
                            }
                        }
                        // The loop index reaches the length only when no byte differed, and then
                        // nothing is written.
                        if (i >= currBytes.Length)
                        {
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    //nie zadzialalo, nic nie szkodzi...
                }
            }

            // Reached when the file is new, differs, or could not be read.
            File.WriteAllBytes(fname, bytes.ToArray());
        }

        /// <summary>
        /// Appends the dotted target-name path, outermost namespace first, joined with delim. For
        /// example, target names x, y, z with "/" give "x/y/z".
        /// </summary>
        public void OutPath(StringBuilder res, string delim)
        {
            List<string> parentsPath = new List<string>();
            Namespace pIt = this;
            while (pIt != null)
            {
                parentsPath.Insert(0, pIt.TargetName);
                pIt = pIt.Parent as Namespace;
            }
            for (int i = 0; i < parentsPath.Count; i++)
            {
                if (i > 0)
                {
                    res.Append(delim);
                }
                res.Append(parentsPath[i]);
            }
        }


        /// <summary>
        /// Writes this namespace as a Python package tree: one folder per dotted part of TargetName
        /// with an __init__.py in each, a .py file per non-resource type, and copies of the
        /// resource files. Child namespaces are written inside the deepest folder.
        /// </summary>
        public void GeneratePy(string basePath, ProgressChangedEventHandler progress, List<string> outFiles, string stdNs)
        {
            // A target name such as "a.b" gives folders basePath/a/b, so one namespace can span
            // several folder levels.
            string[] subDirs = TargetName.Split('.');
            string pth = Path.Combine(basePath, subDirs[0]);
            if (!Directory.Exists(pth))
            {
                Directory.CreateDirectory(pth);
            }
            string fname = Path.Combine(pth, "__init__.py");
            outFiles.Add(fname);
            // The top folder's __init__.py is not created for a namespace holding an executable,
            // though its path is still added to outFiles. Existing __init__.py files are never
            // overwritten.
            if (!this.ContainsExe && !File.Exists(fname))
            {
                File.WriteAllBytes(fname, Encoding.UTF8.GetBytes(" "));
            }
            for (int i = 1; i < subDirs.Length; i++)
            {
                pth = Path.Combine(pth, subDirs[i]);
                if (!Directory.Exists(pth))
                {
                    Directory.CreateDirectory(pth);
                }
                fname = Path.Combine(pth, "__init__.py");
                outFiles.Add(fname);
                if (!File.Exists(fname))
                {
                    File.WriteAllBytes(fname, Encoding.UTF8.GetBytes(" "));
                }
            }

            foreach (Namespace ns in Namesps)
            {
                ns.GeneratePy(pth, progress, outFiles, stdNs);
            }

            // The outermost Solution above supplies the progress counters and the file header
            // comment.
            Solution sol = null;
            IStructNode sIt = Parent;
            while (sIt != null)
            {
                if (sIt is Solution)
                {
                    sol = sIt as Solution;
                }
                sIt = sIt.Parent;
            }
            foreach (PType pt in Types)
            {
                if (pt.IsResource)
                {
                    continue;
                }
                string txt = _genPyClass(pt, sol, stdNs);
                if (txt != null)
                {
                    if (sol != null)
                    {
                        sol.m_ProcessedClasses++;
                        if (sol.m_TotalClasses == 0)
                        {
                            sol.m_TotalClasses = sol.m_ProcessedClasses;
                        }

                        if (progress != null)
                        {
                            progress(null, new ProgressChangedEventArgs(sol.m_ProcessedClasses * 100 / sol.m_TotalClasses, null));
                        }
                    }

                    string ss = txt.ToString();
                    string fName = Path.Combine(pth, pt.TargetName + ".py");
                    outFiles.Add(fName);
                    // Python files are written with a byte-order mark whatever the Solution's
                    // setting.
                    SaveFile(fName, ss, true);

                    // The file of the type holding the program entry also gets an alltypes.txt
                    // listing beside it.
                    if (pt.IsProgramMain)
                    {
                        _outClassesInfo(sol, pth, outFiles);
                    }
                }
            }
            // Resources are copied flat into the package folder under their bare file names.
            if (Resources.Count > 0)
            {
                string resDir = pth;
                if (!Directory.Exists(resDir))
                {
                    Directory.CreateDirectory(resDir);
                }
                foreach (var kv in Resources)
                {
                    byte[] bts = File.ReadAllBytes(kv.Value.FileName);
                    string fName = Path.Combine(resDir, Path.GetFileName(kv.Value.FileName));
                    File.WriteAllBytes(fName, bts);
                    outFiles.Add(fName);
                }
            }
        }

        /// <summary>
        /// Builds the text of one Python module: an optional "#" header from the solution comment,
        /// then the generated class, with import lines placed between the two once generation has
        /// shown what is needed.
        /// </summary>
        string _genPyClass(PType ty, Solution sol, string stdNs)
        {
            StringBuilder res = new StringBuilder();
            if (sol != null && !string.IsNullOrEmpty(sol.FileComment))
            {
                string comment = sol.FileComment.Replace("\r\n", "\n").Trim();
                string[] comments = comment.Split('\n');
                foreach (string s in comments)
                {
                    res.AppendFormat("# {0}\r\n", s.TrimEnd());
                }
                res.Append("\r\n");
            }
            // Remembers where the header ends, so the imports gathered later can be inserted
            // there, after the comment and before the code.
            int idxImports = res.Length;
            GenParams gps = new GenParams(TargetLang.Python);
            gps.StdNsTargetName = stdNs;
            ty.Generate(res, gps);
            bool hasEnums = ty.Typ == TypeKind.Enum;
            string noenum = res.ToString();
            if (gps.UsedTypes.Contains(ty))
            {
                gps.UsedTypes.Remove(ty);
            }
            // An enum nested as a member also needs the IntEnum import, not only a type that is
            // itself an enum.
            foreach (IMember iits in ty.Members)
            {
                if (iits is IMemberSubtype
                    && (iits as IMemberSubtype).SubType.Typ == TypeKind.Enum)
                {
                    hasEnums = true;
                }
            }

            StringBuilder imports = new StringBuilder();
            // gps.Libs is filled by ty.Generate, which is why the imports can only be written
            // after generation.
            foreach (string ss in gps.Libs)
            {
                // Library names ending in "velravex" are left out of the plain import lines.
                if (!ss.EndsWith("velravex"))
                {
                    imports.AppendFormat("import {0}\r\n", ss);
                }
            }

            if (hasEnums)
            {
                imports.Append("from enum import IntEnum\r\n");
            }
            // Helper names are found by plain substring search in the generated text. "...Stream"
            // names come from the Streams module, Utils from Utils, and the rest from Misc, so
            // "WebClient" yields "from <stdNs>.Misc import WebClient".
            string[] subs = new string[] { "Utils", "RefOutArgWrapper", "EventHandler", "ProgressEventArgs", "CancelEventArgs", "Stopwatch", "MemoryStream", "FileStream", "Stream", "WebClient" };
            foreach (string sub in subs)
            {
                if (noenum.Contains(sub))
                {
                    imports.AppendFormat("from {0}.{1} import {2}\r\n",
                        stdNs,
                        sub.EndsWith("Stream") ? "Streams" : (sub == "Utils" ? sub : "Misc"),
                        sub
                        );
                }
            }
            string[] subsx = new string[] { "XmlWriter", "XmlWriterSettings" };
            foreach (string sub in subsx)
            {
                if (noenum.Contains(sub))
                {
                    imports.AppendFormat("from {0}.Xml import {1}\r\n", stdNs, sub);
                }
            }

            // The import block goes in at the saved index, ahead of the generated class text.
            if (imports.Length > 0)
            {
                res.Insert(idxImports, imports.ToString());
            }
            // Appends a standard Python entry guard that calls the main class's main with an empty list.
            if (ty.IsProgramMain)
            {
                res.AppendFormat("\r\n\r\nif __name__ == \"__main__\":");
                res.AppendFormat("\r\n    {0}.main([])\r\n", ty.TargetName);
            }

            return res.ToString();
        }



        /// <summary>
        /// Writes this namespace as PHP: nested folders from the dotted TargetName, one .php file
        /// per type, then copies of the resource files. No package marker files are made.
        /// </summary>
        public void GeneratePHP(string basePath, ProgressChangedEventHandler progress, List<string> outFiles, string stdNs)
        {
            string[] subDirs = TargetName.Split('.');
            string pth = Path.Combine(basePath, subDirs[0]);
            if (!Directory.Exists(pth))
            {
                Directory.CreateDirectory(pth);
            }
            for (int i = 1; i < subDirs.Length; i++)
            {
                pth = Path.Combine(pth, subDirs[i]);
                if (!Directory.Exists(pth))
                {
                    Directory.CreateDirectory(pth);
                }
            }

            foreach (Namespace ns in Namesps)
            {
                ns.GeneratePHP(pth, progress, outFiles, stdNs);
            }

            Solution sol = null;
            IStructNode sIt = Parent;
            while (sIt != null)
            {
                if (sIt is Solution)
                {
                    sol = sIt as Solution;
                }
                sIt = sIt.Parent;
            }
            // Unlike the Python generator, resource types are not skipped here; every type gets a
            // file.
            foreach (PType pt in Types)
            {
                string txt = _genPhpClass(pt, sol, stdNs);
                if (sol != null)
                {
                    sol.m_ProcessedClasses++;
                    if (sol.m_TotalClasses == 0)
                    {
                        sol.m_TotalClasses = sol.m_ProcessedClasses;
                    }

                    if (progress != null)
                    {
                        progress(null, new ProgressChangedEventArgs(sol.m_ProcessedClasses * 100 / sol.m_TotalClasses, null));
                    }
                }

                string ss = txt.ToString();
                string fName = Path.Combine(pth, pt.TargetName + ".php");
                outFiles.Add(fName);
                // Whether a byte-order mark is written follows the Solution's OutBom setting.
                SaveFile(fName, ss, sol.OutBom);

                if (pt.IsProgramMain)
                {
                    _outClassesInfo(sol, pth, outFiles);
                }
            }

            if (this.Resources != null && this.Resources.Count > 0)
            {
                string resDir = pth;
                if (!Directory.Exists(resDir))
                {
                    Directory.CreateDirectory(resDir);
                }
                foreach (var kv in Resources)
                {
                    byte[] bts = File.ReadAllBytes(kv.Value.FileName);
                    // Resources starting with the gzip magic bytes 0x1f 0x8b are stored
                    // decompressed for PHP output; files of ten bytes or fewer are copied as they
                    // are.
                    if (this.Lang == TargetLang.PHP && bts.Length > 10 && bts[0] == 0x1f && bts[1] == 0x8b)
                    {
                        bts = DeflateGzip(bts);
                    }

                    string fName = Path.Combine(resDir, Path.GetFileName(kv.Value.FileName));
                    File.WriteAllBytes(fName, bts);
                    outFiles.Add(fName);
                }
            }
        }

        /// <summary>
        /// Decompresses gzip data in 100000-byte chunks into a new array. If a read throws, the
        /// bytes of that chunk up to its last non-zero byte are kept and decoding stops.
        /// </summary>
        static byte[] DeflateGzip(byte[] zip)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream(zip);
            System.IO.MemoryStream resUms = new System.IO.MemoryStream();
            using (System.IO.Compression.GZipStream zs = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress)) {
                byte[] bbuffer = new byte[100000];
                while (true)
                {
                    int size = -1;
                    try
                    {
                        // The buffer is zeroed before every read, so after a failed read the
                        // trailing zeros mark where the partial data ends.
                        for (int i = 0; i < bbuffer.Length; i++)
                        {
                            bbuffer[i] = 0;
                        }
                        size = zs.Read(bbuffer, 0, bbuffer.Length);
                    }
                    catch (Exception)
                    {
                        // The scan from the end finds the last non-zero byte, and everything up to
                        // it is written; real zero bytes at the end of that chunk are dropped with
                        // the padding.
                        size = bbuffer.Length -1;
                        while (size >= 0 && bbuffer[size] == 0)
                        {
                            size--;
                        }
                        if (size >= 0)
                        {
                            resUms.Write(bbuffer, 0, size + 1);
                        }
                        break;
                    }
                    // A read of zero bytes means the stream is finished.
                    if (size < 1)
                    {
                        break;
                    }
                    resUms.Write(bbuffer, 0, size);
                }
            }
            return resUms.ToArray();
        }

        /// <summary>
        /// Builds one PHP file: the opening tag, an optional block comment from the solution
        /// comment, the include lines, the class, and for the entry class a call to Main, ending
        /// with the closing tag.
        /// </summary>
        string _genPhpClass(PType ty, Solution sol, string stdNs)
        {
            StringBuilder res = new StringBuilder();

            res.Append("<?php\r\n");
            GenParams gps;

            if (sol != null && !string.IsNullOrEmpty(sol.FileComment))
            {
                string comment = sol.FileComment.Replace("\r\n", "\n").Trim();
                string[] comments = comment.Split('\n');
                res.Append("/*");
                // This header uses a Java parameter set only for its newline output.
                gps = new GenParams(TargetLang.Java);
                gps.Level = 0;
                gps.StdNsTargetName = stdNs;
                foreach (string s in comments)
                {
                    gps.OutNewline(res);
                    res.Append(" * ");
                    if (!string.IsNullOrEmpty(s))
                    {
                        res.Append(s);
                    }
                }
                gps.OutNewline(res);
                res.Append(" */");
                gps.OutNewline(res);
                gps.OutNewline(res);
            }

            // Includes are inserted here later, so they follow the header and precede the class.
            int idxImports = res.Length;
            gps = new GenParams(TargetLang.PHP);
            gps.StdNsTargetName = stdNs;
            // A failure in generation is written into the output as FATAL ERROR text, so a file is
            // still produced for that type.
            try
            {
                ty.Generate(res, gps);
            }
            catch (Exception ex)
            {
                res.AppendFormat("\r\n\r\nFATAL ERROR: {0}", ex.ToString());
            }
            string noenum = res.ToString();
            if (gps.UsedTypes.Contains(ty))
            {
                gps.UsedTypes.Remove(ty);
            }

            StringBuilder imports = new StringBuilder();
            // A temporary namespace with the standard namespace's target name gives the helper
            // types the right place for their include lines; it is not linked into the tree.
            Namespace pnsp = new Namespace(null);
            pnsp.TargetName = stdNs;
            Namespace tnsp = pnsp;
            string[] subsx = new string[] { "Utils", "TestCase", "Stopwatch", "EventHandler", "ProgressEventArgs", "CancelEventArgs", "StringBuilder", "KeyValuePair", "Dictionary", "MyList", "FileInfo", "XmlWriterWrapper", "XmlWriterSettings" };
            foreach (string sub in subsx)
            {
                // The start of the main class's file wraps the arguments in MyList.
                if (noenum.Contains(sub) || (sub == "MyList" && ty.IsProgramMain))
                {
                    PType pt = Global.Linker.CreateUserType(tnsp, sub, sub) as PType;
                    // The helper type writes its own include text; a newline is added only when it
                    // wrote something.
                    if (pt.OutImport(imports, gps))
                    {
                        imports.Append("\r\n");
                    }
                }
            }

            if (imports.Length > 0)
            {
                res.Insert(idxImports, imports.ToString());
            }
            if (ty.IsProgramMain)
            {
                res.Append("\r\nini_set('mbstring.internal_encoding','UTF-8');");
                res.Append("\r\nini_set('memory_limit', '-1');");
                res.Append("\r\nini_set('precision', '-1');");
                // The entry-point class file ends by calling Main with the script arguments (those
                // after its name, wrapped as arrays are), after turning off PHP's memory limit and
                // asking for the shortest exact print of doubles, as C# gives.
                res.AppendFormat("\r\n{0}::Main(MyList::WrapArrayConst(array_slice($argv, 1)));", ty.TargetName);
            }
            // Closes the PHP block opened at the top of the file.
            res.Append("\r\n?>");

            return res.ToString();
        }


        /// <summary>
        /// Writes one .cs file per type into folders named after the source Name, split on dots,
        /// and does not copy resources (see OutCSharpResources).
        /// </summary>
        public void GenerateCSharp(string basePath, ProgressChangedEventHandler progress, List<string> outFiles, string stdNs)
        {
            // A null target name is replaced with "NULL" so the namespace line written by
            // _genCSharpClass has a name.
            if (this.TargetName == null)
            {
                this.TargetName = "NULL";
            }
            // Folders follow the source Name, while the namespace line in each file is built from
            // TargetName.
            string[] subDirs = Name.Split('.');
            string pth = Path.Combine(basePath, subDirs[0]);
            if (!Directory.Exists(pth))
            {
                Directory.CreateDirectory(pth);
            }
            for (int i = 1; i < subDirs.Length; i++)
            {
                pth = Path.Combine(pth, subDirs[i]);
                if (!Directory.Exists(pth))
                {
                    Directory.CreateDirectory(pth);
                }
            }

            foreach (Namespace ns in Namesps)
            {
                ns.GenerateCSharp(pth, progress, outFiles, stdNs);
            }

            Solution sol = null;
            IStructNode sIt = Parent;
            while (sIt != null)
            {
                if (sIt is Solution)
                {
                    sol = sIt as Solution;
                }
                sIt = sIt.Parent;
            }
            foreach (PType pt in Types)
            {
                string txt = _genCSharpClass(pt, sol, stdNs);
                sol.m_ProcessedClasses++;
                if (sol.m_TotalClasses == 0)
                {
                    sol.m_TotalClasses = sol.m_ProcessedClasses;
                }

                if (progress != null)
                {
                    progress(null, new ProgressChangedEventArgs(sol.m_ProcessedClasses * 100 / sol.m_TotalClasses, null));
                }

                string ss = txt.ToString();
                string fName = Path.Combine(pth, pt.TargetName + ".cs");
                outFiles.Add(fName);
                SaveFile(fName, ss, sol.OutBom);

                if (pt.IsProgramMain)
                {
                    _outClassesInfo(sol, pth, outFiles);
                }
            }
        }

        /// <summary>
        /// Copies the resources of this namespace and all its descendants into the output and
        /// records, per copied file, the manifest name in sol.ResourceNames.
        /// </summary>
        public void OutCSharpResources(Solution sol, List<string> fileNames)
        {
            List<Resource> allRes = new List<Resource>();
            _getAllResoursces(allRes);

            foreach (Resource r in allRes)
            {
                // Resources go into a Resources folder under this namespace's name, and under the
                // parent's name too when nested one level down.
                string fileName = Path.Combine(Name, "Resources", Path.GetFileName(r.FileName));
                // Example: namespace Inner inside Outer puts logo.png at
                // TargetPath/Outer/Inner/Resources/logo.png; a top-level Inner gives
                // TargetPath/Inner/Resources/logo.png. A deeper parent chain adds only the direct
                // parent's name.
                if (this.Parent is Namespace)
                {
                    fileName = Path.Combine(Path.Combine(sol.TargetPath, (Parent as Namespace).Name), fileName);
                }
                else
                {
                    fileName = Path.Combine(sol.TargetPath, fileName);
                }
                string dir = Path.GetDirectoryName(fileName);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                byte[] newContent = File.ReadAllBytes(r.FileName);
                File.WriteAllBytes(fileName, newContent);
                fileNames.Add(fileName);
                // Writing by index means a repeated target path replaces the earlier manifest
                // name.
                sol.ResourceNames[fileName] = r.ManifestName;
            }
        }

        /// <summary>
        /// Collects resources depth-first, this namespace's before its children's.
        /// </summary>
        private void _getAllResoursces(List<Resource> allRes)
        {
            if (Resources != null)
            {
                allRes.AddRange(Resources.Values);
            }
            foreach (Namespace ns in this.Namesps)
            {
                ns._getAllResoursces(allRes);
            }
        }

        /// <summary>
        /// Builds one C# file: an optional block comment, the sorted using lines, then a namespace
        /// block holding the class.
        /// </summary>
        string _genCSharpClass(PType ty, Solution sol, string stdNs)
        {
            StringBuilder res = new StringBuilder();
            GenParams gps;
            if (sol != null && !string.IsNullOrEmpty(sol.FileComment))
            {
                string comment = sol.FileComment.Replace("\r\n", "\n").Trim();
                string[] comments = comment.Split('\n');
                res.Append("/*");
                gps = new GenParams(TargetLang.CSharp);
                gps.Level = 0;
                gps.StdNsTargetName = stdNs;
                foreach (string s in comments)
                {
                    gps.OutNewline(res);
                    res.Append(" * ");
                    if (!string.IsNullOrEmpty(s))
                    {
                        res.Append(s);
                    }
                }
                gps.OutNewline(res);
                res.Append(" */");
                gps.OutNewline(res);
                gps.OutNewline(res);
            }

            // The namespace line uses the target names from the outermost enclosing namespace
            // down, joined with dots.
            List<string> path = new List<string>();
            Namespace pIt = this;
            while (pIt != null)
            {
                path.Insert(0, pIt.TargetName);
                pIt = pIt.Parent as Namespace;
            }
            // The namespace body goes into a separate builder because the using lines, which must
            // come first, are known only after the class has been generated.
            StringBuilder spc = new StringBuilder();
            spc.AppendFormat("\r\nnamespace ");
            for (int i = 0; i < path.Count; i++)
            {
                if (i > 0)
                {
                    spc.Append('.');
                }
                spc.Append(path[i]);
            }
            spc.Append("\r\n{");
            GenParams gps2 = new GenParams(TargetLang.CSharp);
            gps2.StdNsTargetName = stdNs;
            gps = gps2;
            try
            {
                ty.Generate(spc, gps.CreateNext());
            }
            catch (Exception ex)
            {
                spc.AppendFormat("\r\n\r\nFATAL ERROR: {0}", ex.ToString());
            }
            // Sorting gives the using lines a fixed order, so unchanged input produces identical
            // text and SaveFile can skip the write.
            gps.Libs.Sort();
            foreach (string s in gps.Libs)
            {
                res.AppendFormat("using {0};\r\n", s);
            }
            res.Append(spc.ToString());
            res.Append("}");

            return res.ToString();
        }



        /// <summary>
        /// Writes this namespace as a Rust module folder: one lower-cased .rs file per type, a
        /// mod.rs declaring child modules and type files, and copies of the resources.
        /// </summary>
        public void GenerateRust(string basePath, ProgressChangedEventHandler progress, List<string> outFiles, string stdNs)
        {
            string[] subDirs = TargetName.Split('.');
            string pth = Path.Combine(basePath, subDirs[0]);
            if (!Directory.Exists(pth))
            {
                Directory.CreateDirectory(pth);
            }
            for (int i = 1; i < subDirs.Length; i++)
            {
                pth = Path.Combine(pth, subDirs[i]);
                if (!Directory.Exists(pth))
                {
                    Directory.CreateDirectory(pth);
                }
            }

            StringBuilder mod = new StringBuilder();

            foreach (Namespace ns in Namesps)
            {
                ns.GenerateRust(pth, progress, outFiles, stdNs);
                // Each child namespace is declared as a submodule under its target name, matching
                // the folder made by the recursive call.
                mod.AppendFormat("pub mod {0};\r\n", ns.TargetName);
            }

            Solution sol = null;
            IStructNode sIt = Parent;
            while (sIt != null)
            {
                if (sIt is Solution)
                {
                    sol = sIt as Solution;
                }
                sIt = sIt.Parent;
            }
            foreach (PType pt in Types)
            {
                // Type files use lower-cased names, and the mod line uses the same spelling so the
                // module resolves to that file.
                mod.AppendFormat("pub mod {0};\r\n", pt.TargetName.ToLower());
                string txt = _genRustClass(pt, sol, stdNs);
                string fName = Path.Combine(pth, pt.TargetName.ToLower() + ".rs");
                outFiles.Add(fName);
                SaveFile(fName, txt, sol.OutBom);

                sol.m_ProcessedClasses++;
                if (sol.m_TotalClasses == 0)
                {
                    sol.m_TotalClasses = sol.m_ProcessedClasses;
                }

                if (progress != null)
                {
                    progress(null, new ProgressChangedEventArgs(sol.m_ProcessedClasses * 100 / sol.m_TotalClasses, null));
                }

            }
            // mod.rs is written only when there is at least one child namespace or type to
            // declare.
            if (mod.Length > 0)
            {
                string fName = Path.Combine(pth, "mod.rs");
                outFiles.Add(fName);
                SaveFile(fName, mod.ToString(), sol.OutBom);
            }
            if (Resources != null && Resources.Count > 0)
            {
                string resDir = pth;
                if (!Directory.Exists(resDir))
                {
                    Directory.CreateDirectory(resDir);
                }
                foreach (var kv in Resources)
                {
                    byte[] bts = File.ReadAllBytes(kv.Value.FileName);
                    string fName = Path.Combine(resDir, Path.GetFileName(kv.Value.FileName));
                    File.WriteAllBytes(fName, bts);
                    outFiles.Add(fName);
                }
            }
        }

        /// <summary>
        /// Builds one Rust source file: a lint allow line, the generated type, then use lines for
        /// the types and runtime helpers it refers to, and lazily built string statics. Any
        /// exception is appended as FATAL ERROR text.
        /// </summary>
        string _genRustClass(PType ty, Solution sol, string stdNs)
        {
            List<IType> imports = new List<IType>();
            bool hasNString = false;
            bool hasLazy = false;
            Dictionary<string, string> lexemToStrName = new Dictionary<string, string>();
            StringBuilder sbty = new StringBuilder();
            // The allow list covers unused imports, among others, so the broad use lines added
            // below do not cause warnings.
            sbty.Insert(0, "#![allow(unused_variables, unused_mut, unknown_lints, unused_imports, unused_assignments, unused_parens, dead_code, static_mut_refs)]\r\n");
            try {
            GenParams gps = new GenParams(TargetLang.Rust);
            gps.StdNsTargetName = stdNs;
            gps.RustLexemNames = lexemToStrName;
            gps.CurType = ty;
            ty.Generate(sbty, gps);

            // Resource types return right after generation, with no use lines or statics.
            if (ty.IsResource)
            {
                return sbty.ToString();
            }

            // Copies the types referenced during generation into a list without duplicates.
            foreach (IType pt in gps.UsedTypes)
            {
                if (!imports.Contains(pt))
                {
                    imports.Add(pt);
                }
            }

            if (imports.Contains(ty))
            {
                imports.Remove(ty);
            }

            // A type's own Static companion (its name plus "Static") is not imported. The break
            // right after Remove ends the foreach before the enumerator would see the changed
            // list.
            foreach (IType pt2 in imports)
            {
                if (pt2.Name == ty.Name + "Static")
                {
                    imports.Remove(pt2);
                    break;
                }
            }
            // Drops any XStatic import when X itself is imported. The step back after RemoveAt
            // makes the element that moved into slot i get checked.
            for (int i = 0; i < imports.Count; i++)
            {
                if (imports[i].Name.EndsWith("Static"))
                {
                    bool found = false;
                    foreach (IType pt2 in imports)
                    {
                        if (pt2.Name + "Static" == imports[i].Name)
                        {
                            found = true;
                        }
                    }
                    if (found)
                    {
                        imports.RemoveAt(i);
                        i--;
                    }
                }
            }
            // Adds the first base type of each import when it is a UType other than ty. Since the
            // bound is read on each pass, added bases are checked too: A based on B based on C
            // adds B and then C.
            for (int i = 0; i < imports.Count; i++)
            {
                if (imports[i].Basetypes.Count > 0 && imports[i].Basetypes[0].Real != ty && imports[i].Basetypes[0].Real is UType && !imports.Contains(imports[i].Basetypes[0].Real))
                {
                    imports.Add(imports[i].Basetypes[0].Real);
                }                
            }

            string noenum = sbty.ToString();
            // Lexeme strings turn into NString statics, so their presence also needs the NString
            // import.
            if (lexemToStrName.Count > 0 || noenum.Contains("NString"))
            {
                hasNString = true;
            }
            if (noenum.Contains(": Lazy<"))
            {
                hasLazy = true;
            }

            // Use lines are appended after the code, which Rust accepts anywhere at module level.
            gps.InInclude = true;
            foreach (IType pt in imports)
            {
                gps.CurType = Types[0];
                sbty.AppendFormat("\r\nuse ");
                pt.GenerateRef(sbty, gps);
                sbty.Append(";");
            }
            sbty.AppendFormat("\r\nuse crate::{0}::utils;", stdNs);
            if (noenum.Contains("nstring::"))
            {
                sbty.AppendFormat("\r\nuse crate::{0}::nstring;", stdNs);
            }
            if (hasNString)
            {
                sbty.AppendFormat("\r\nuse crate::{0}::nstring::NString;", stdNs);
            }
            // These are substring tests on the generated text, so text containing NListRef or
            // NListPrim also produces the NList line.
            if (noenum.Contains("NList"))
            {
                sbty.AppendFormat("\r\nuse crate::{0}::nlist::NList;", stdNs);
            }
            if (noenum.Contains("NListRef"))
            {
                sbty.AppendFormat("\r\nuse crate::{0}::nlistref::NListRef;", stdNs);
            }
            if (noenum.Contains("NListPrim"))
            {
                sbty.AppendFormat("\r\nuse crate::{0}::nlistprim::NListPrim;", stdNs);
            }
            if (noenum.Contains("NDict"))
            {
                sbty.AppendFormat("\r\nuse crate::{0}::ndict::NDict;", stdNs);
            }
            if (noenum.Contains("NDictRef"))
            {
                sbty.AppendFormat("\r\nuse crate::{0}::ndictref::NDictRef;", stdNs);
            }
            if (noenum.Contains("Stopwatch"))
            {
                sbty.AppendFormat("\r\nuse crate::{0}::stopwatch::Stopwatch;", stdNs);
            }
            bool hasStream = false;
            if (noenum.Contains("FileStream"))
            {
                sbty.AppendFormat("\r\nuse crate::{0}::filestream::FileStream;", stdNs);
                hasStream = true;
            }
            if (noenum.Contains("MemoryStream"))
            {
                sbty.AppendFormat("\r\nuse crate::{0}::memstream::MemoryStream;", stdNs);
                hasStream = true;
            }
            if (noenum.Contains("GzStream"))
            {
                sbty.AppendFormat("\r\nuse crate::{0}::gzstream::GzStream;", stdNs);
                hasStream = true;
            }
            // The stream trait is imported with any of the concrete stream types as well as on its
            // own.
            if (noenum.Contains("IStream") || hasStream)
            {
                sbty.AppendFormat("\r\nuse crate::{0}::stream::IStream;", stdNs);
            }
            if (noenum.Contains("StringBuilder"))
            {
                sbty.AppendFormat("\r\nuse crate::{0}::strbuild::StringBuilder;", stdNs);
            }
            if (noenum.Contains("Rc") || noenum.Contains("RefCell"))
            {
                sbty.AppendFormat("\r\nuse std::rc::Rc;\r\nuse std::cell::RefCell;");
            }
            // Lazy is needed both for fields typed Lazy and for the string statics written below.
            if (hasLazy || lexemToStrName.Count > 0)
            {
                sbty.Append("\r\n\r\nextern crate once_cell;\r\nuse once_cell::sync::Lazy;");
            }

            if (lexemToStrName.Count > 0)
            {
                foreach (KeyValuePair<string, string> kv in lexemToStrName)
                {

                    // The static for the null string is built with NString::null() rather than
                    // from a literal.
                    if (kv.Value == "STR_NULL")
                    {
                        sbty.Append("\r\nstatic STR_NULL : Lazy<NString> = Lazy::new(|| { NString::null() }); ");
                    }
                    else
                    {
                        // Each lexeme becomes a static named by the map value and built from the
                        // key, written verbatim as the argument. The braces are passed as
                        // arguments because literal braces would clash with the format
                        // placeholders.
                        sbty.AppendFormat("\r\nstatic {0} : Lazy<NString> = Lazy::new(|| {2} NString::from_str({1}) {3}); ",
                            kv.Value, kv.Key, '{', '}')
                            ;
                    }
                }
            }

            }
            catch (Exception ex2)
            {
                sbty.AppendFormat("\r\n\r\nFATAL ERROR: {0}", ex2.ToString());
            }
            return sbty.ToString();
        }

        /// <summary>
        /// Writes one .js file per type into nested folders taken from the dotted TargetName, then
        /// copies the resources; there is no entry-point handling.
        /// </summary>
        public void GenerateJS(string basePath, ProgressChangedEventHandler progress, List<string> outFiles, string stdNs)
        {
            string[] subDirs = TargetName.Split('.');
            string pth = Path.Combine(basePath, subDirs[0]);
            if (!Directory.Exists(pth))
            {
                Directory.CreateDirectory(pth);
            }
            for (int i = 1; i < subDirs.Length; i++)
            {
                pth = Path.Combine(pth, subDirs[i]);
                if (!Directory.Exists(pth))
                {
                    Directory.CreateDirectory(pth);
                }
            }

            foreach (Namespace ns in Namesps)
            {
                ns.GenerateJS(pth, progress, outFiles, stdNs);
            }

            Solution sol = null;
            IStructNode sIt = Parent;
            while (sIt != null)
            {
                if (sIt is Solution)
                {
                    sol = sIt as Solution;
                }
                sIt = sIt.Parent;
            }
            foreach (PType pt in Types)
            {
                string txt = _genJsClass(pt, sol, stdNs);
                sol.m_ProcessedClasses++;
                if (sol.m_TotalClasses == 0)
                {
                    sol.m_TotalClasses = sol.m_ProcessedClasses;
                }

                if (progress != null)
                {
                    progress(null, new ProgressChangedEventArgs(sol.m_ProcessedClasses * 100 / sol.m_TotalClasses, null));
                }

                string fName = Path.Combine(pth, pt.TargetName + ".js");
                outFiles.Add(fName);
                SaveFile(fName, txt, sol.OutBom);
            }
            if (Resources != null && Resources.Count > 0)
            {
                string resDir = pth;
                if (!Directory.Exists(resDir))
                {
                    Directory.CreateDirectory(resDir);
                }
                foreach (var kv in Resources)
                {
                    byte[] bts = File.ReadAllBytes(kv.Value.FileName);
                    string fName = Path.Combine(resDir, Path.GetFileName(kv.Value.FileName));
                    File.WriteAllBytes(fName, bts);
                    outFiles.Add(fName);
                }
            }
        }

        /// <summary>
        /// Builds one CommonJS module: an optional block comment, require lines, the class and a
        /// module.exports line naming it.
        /// </summary>
        string _genJsClass(PType ty, Solution sol, string stdNs)
        {
            StringBuilder header = new StringBuilder();
            GenParams gps = new GenParams(TargetLang.JS);
            gps.Level = 0;
            gps.StdNsTargetName = stdNs;
            gps.CurType = ty;
            if (sol != null && !string.IsNullOrEmpty(sol.FileComment))
            {
                string comment = sol.FileComment.Replace("\r\n", "\n").Trim();
                string[] comments = comment.Split('\n');
                header.Append("/*");
                foreach (string s in comments)
                {
                    gps.OutNewline(header);
                    header.Append(" * ");
                    if (!string.IsNullOrEmpty(s))
                    {
                        header.Append(s);
                    }
                }
                gps.OutNewline(header);
                header.Append(" */");
                gps.OutNewline(header);
                gps.OutNewline(header);
            }

            // Header and body share one builder, so this index marks where the require lines will
            // be inserted.
            int idxImports = header.Length;
            StringBuilder res = header;
            try
            {
                ty.Generate(res, gps);
                res.Append("\r\n\r\n");
                res.AppendFormat("module.exports = {0}", ty.TargetName);
            }
            catch (Exception ex)
            {
                res.AppendFormat("\r\n\r\nFATAL ERROR: {0}", ex.ToString());
            }
            string noenum = res.ToString();
            StringBuilder imports = new StringBuilder();
            // Libraries named velravex or ending in ".velravex" get no require line. A name
            // without '=' becomes a require of itself, for example "fs" gives "const fs =
            // require('fs');". A name containing '=' is used as written after "const".
            foreach (string s in gps.Libs)
            {
                if (s == "velravex" || s.EndsWith(".velravex"))
                {
                    continue;
                }
                string so = s;
                if (so.IndexOf('=') < 0)
                {
                    so = string.Format("{0} = require('{0}')", s);
                }
                imports.AppendFormat("const {0};\r\n", so);
            }

            // As in the PHP generator, a detached namespace carrying the standard namespace name
            // lets each helper type write its own import text.
            Namespace pnsp = new Namespace(null);
            pnsp.TargetName = stdNs;
            Namespace tnsp = pnsp;
            string[] subsx = new string[] { "Utils", "KeyValuePair", "Hashtable", "RefOutArgWrapper", "EventHandler", "ProgressEventArgs", "CancelEventArgs", 
                "Stopwatch", "StringBuilder", "Stream", "FileStream", "FileInfo", "MemoryStream",
                "XmlWriterSettings", "XmlWriter", "XmlDocument", "XmlNode", "XmlAttribute"};
            foreach (string sub in subsx)
            {
                if (noenum.Contains(sub))
                {
                    PType pt = Global.Linker.CreateUserType(tnsp, sub, sub) as PType;
                    if (pt.OutImport(imports, gps))
                    {
                        imports.Append("\r\n");
                    }
                }
            }

            if (imports.Length > 0)
            {
                res.Insert(idxImports, imports.ToString());
            }

            return res.ToString();
        }

        /// <summary>
        /// Writes one .java file per type into folders from the dotted TargetName, adds
        /// alltypes.txt next to the entry class, then copies resources.
        /// </summary>
        public void GenerateJava(string basePath, ProgressChangedEventHandler progress, List<string> outFiles, string stdNs)
        {
            // A null target name becomes "NULL" so the folder path and package line can still be
            // built.
            if (this.TargetName == null)
            {
                this.TargetName = "NULL";
            }
            string[] subDirs = TargetName.Split('.');
            string pth = Path.Combine(basePath, subDirs[0]);
            if (!Directory.Exists(pth))
            {
                Directory.CreateDirectory(pth);
            }
            for (int i = 1; i < subDirs.Length; i++)
            {
                pth = Path.Combine(pth, subDirs[i]);
                if (!Directory.Exists(pth))
                {
                    Directory.CreateDirectory(pth);
                }
            }

            foreach (Namespace ns in Namesps)
            {
                ns.GenerateJava(pth, progress, outFiles, stdNs);
            }

            Solution sol = null;
            IStructNode sIt = Parent;
            while (sIt != null)
            {
                if (sIt is Solution)
                {
                    sol = sIt as Solution;
                }
                sIt = sIt.Parent;
            }
            foreach (PType pt in Types)
            {
                string txt = _genJavaClass(pt, sol, stdNs);
                sol.m_ProcessedClasses++;
                if (sol.m_TotalClasses == 0)
                {
                    sol.m_TotalClasses = sol.m_ProcessedClasses;
                }

                if (progress != null)
                {
                    progress(null, new ProgressChangedEventArgs(sol.m_ProcessedClasses * 100 / sol.m_TotalClasses, null));
                }

                string ss = txt.ToString();
                string fName = Path.Combine(pth, pt.TargetName + ".java");
                outFiles.Add(fName);
                SaveFile(fName, ss, sol.OutBom);

                if (pt.IsProgramMain)
                {
                    _outClassesInfo(sol, pth, outFiles);
                }
            }

            if (Resources != null && Resources.Count > 0)
            {
                string resDir = pth;
                if (!Directory.Exists(resDir))
                {
                    Directory.CreateDirectory(resDir);
                }
                foreach (var kv in Resources)
                {
                    byte[] bts = File.ReadAllBytes(kv.Value.FileName);
                    string fName = Path.Combine(resDir, Path.GetFileName(kv.Value.FileName));
                    File.WriteAllBytes(fName, bts);
                    outFiles.Add(fName);
                }
            }
        }

        /// <summary>
        /// Builds one Java file: an optional block comment, a package line from the enclosing
        /// namespaces' target names, then the generated class, with any exception appended as FATAL
        /// ERROR text.
        /// </summary>
        string _genJavaClass(PType ty, Solution sol, string stdNs)
        {
            StringBuilder res = new StringBuilder();
            GenParams gps;
            if (sol != null && !string.IsNullOrEmpty(sol.FileComment))
            {
                string comment = sol.FileComment.Replace("\r\n", "\n").Trim();
                string[] comments = comment.Split('\n');
                res.Append("/*");
                gps = new GenParams(TargetLang.Java);
                gps.Level = 0;
                gps.StdNsTargetName = stdNs;
                foreach (string s in comments)
                {
                    gps.OutNewline(res);
                    res.Append(" * ");
                    if (!string.IsNullOrEmpty(s))
                    {
                        res.Append(s);
                    }
                }
                gps.OutNewline(res);
                res.Append(" */");
                gps.OutNewline(res);
                gps.OutNewline(res);
            }

            List<string> path = new List<string>();
            Namespace pIt = this;
            while (pIt != null)
            {
                path.Insert(0, pIt.TargetName);
                pIt = pIt.Parent as Namespace;
            }
            res.AppendFormat("package ");
            for (int i = 0; i < path.Count; i++)
            {
                if (i > 0)
                {
                    res.Append('.');
                }
                res.Append(path[i]);
            }
            res.Append(";\r\n");
            GenParams gps2 = new GenParams(TargetLang.Java);
            gps2.StdNsTargetName = stdNs;
            gps = gps2;
            try
            {
                ty.Generate(res, gps);
            }
            catch (Exception ex)
            {
                res.AppendFormat("\r\n\r\nFATAL ERROR: {0}", ex.ToString());
            }
            return res.ToString();
        }
        /// <summary>
        /// Writes alltypes.txt into dir with one qualified public type name per line and a
        /// byte-order mark. When the list is empty no file is written or listed.
        /// </summary>
        void _outClassesInfo(Solution sol, string dir, List<string> outFiles)
        {
            List<string> qualNames = sol.GetAllPublicTypesList();

            if (qualNames.Count > 0)
            {
                StringBuilder sbIndex = new StringBuilder();
                foreach (string typeKV in qualNames)
                {
                    sbIndex.AppendFormat("{0}\r\n", typeKV);
                }
                string fNameIndex = Path.Combine(dir, "alltypes.txt");
                outFiles.Add(fNameIndex);
                Namespace.SaveFile(fNameIndex, sbIndex.ToString(), true);
            }
        }

        /// <summary>
        /// Orders namespaces by Name with string.Compare, which is culture-sensitive; MergeWith
        /// relies on this to bring namespaces of the same name next to each other.
        /// </summary>
        public int CompareTo(Namespace other)
        {
            return string.Compare(this.Name, other.Name);
        }
    }
}
