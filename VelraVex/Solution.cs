using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Xml;
using System.IO;

namespace VelraVex
{
    public class Solution : StructNode
    {
        private class TypeComparer : IComparer<UType>
        {
            public int Compare(UType x, UType y)
            {
                if((y as PType).ScriptUsedTypes.Contains(x))
                    return -1;

                if ((x as PType).ScriptUsedTypes.Contains(y))
                    return 1;

                return 0;
            }
        }

        public Solution(TargetLang tag = TargetLang.Java) 
            : base(null) 
        {
            Lang = tag;

            if (tag == TargetLang.PHP)
                Conditions.Add("PHP");
            else if (tag == TargetLang.Python)
                Conditions.Add("PYTHON");
            else if (tag == TargetLang.JS)
                Conditions.Add("JS");
            else if (tag == TargetLang.Java)
                Conditions.Add("JAVA");
            else if (tag == TargetLang.Rust)
                Conditions.Add("RUST");
            else if (tag == TargetLang.CSharp)
                Conditions.Add("CSHARP");

            Conditions.Add("RELEASE");
            Conditions.Add("VELRAVEXING");

            OutBom = true;
        }

        public string SourceText;
        public List<string> Sources = new List<string>();
        public Dictionary<string, string> PackagePrefs = new Dictionary<string, string>();
        public Dictionary<string, string> NamespaceToProjectname = new Dictionary<string, string>();

        public string TargetPath;
        public string TargetDataPath;
        public string TargetDocPath;
        public bool OutBom;

        public string FileName; 
        public bool Changed;

        public string FileComment;
        public bool AutoRenameMethods;

        public string DocTitle;
        public string DocUrl;
        public string DocCopyright;
        public string DocPreamble;
        public string DocIdentity;
        public bool IgnoreNoncommNs;
        public List<string> IgnoredNamesps = new List<string>();
        public List<string> Conditions = new List<string>();
        public Dictionary<string, string> PySetupKeys = new Dictionary<string, string>();

        public List<Project> Projects = new List<Project>();

        public List<Error> Errors = new List<Error>();
        public List<Error> Warnings = new List<Error>();

        public List<Namespace> Namesps = new List<Namespace>();

        public List<string> DocOverviewHtmls = new List<string>();
        public List<string> DocOverviewImages = new List<string>(); 
        public List<string> DocNamesps = new List<string>();

        private int m_RandVal;
        internal int m_TotalClasses;
        internal int m_ProcessedClasses;
        public List<ProjectFile> DataFiles = new List<ProjectFile>();
        // C# output: the manifest name of each embedded resource file written, by its path.
        public Dictionary<string, string> ResourceNames = new Dictionary<string, string>();

        public Dictionary<IType, List<IMemberMethod>> Extensions = new Dictionary<IType, List<IMemberMethod>>();

        public override List<StructNode> GetChildren()
        {
            List<StructNode> arr = new List<StructNode>();

            foreach (var item in Namesps)
                arr.Add(item);

            return arr;
        }

        public override string ToString()
        {
            if (Sources.Count == 0) return "Empty";
            if (Sources.Count == 1) return Sources[0];

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} items: ", Sources.Count);
            for (int i = 0; i < Sources.Count; i++)
            {
                if (i > 0)
                    sb.Append(", ");

                sb.Append(Path.GetFileName(Sources[i]));

                if (sb.Length > 100)
                {
                    sb.Append(",...");
                    break;
                }
            }
            return sb.ToString();
        }

        private void _processImports()
        {
            List<PType> arr = new List<PType>();
            foreach (Namespace n in Namesps)
                n.GetAllTypes(arr, true);

            int nImports = 0;
            {
                List<PType> dependStack = new List<PType>();
                List<PType> remTypes = new List<PType>();
                for (; ; )
                {
                    foreach (PType ty in arr)
                        ty.Tag = null;

                    bool breaked = false;
                    foreach (PType ty in arr)
                    {
                        if (ty.Tag != null)
                            continue;

                        dependStack.Clear();
                        bool cycle = _searchCycleTypes(ty, dependStack);

                        if (cycle && dependStack.Count >= 2)
                        {
#if DEBUG
                            Console.Write("Depend ");
                            foreach (PType t in dependStack)
                                Console.Write("{0},", t.Name);
                            Console.WriteLine();
#endif

                            breaked = true;
                            nImports++;

                            bool fix = false;
                            StringBuilder sb = new StringBuilder();
                            sb.Append("Cyclic type dependence: ");
                            PType ty1 = null;
                            PType ty2 = null;
                            for (int i = 0; i < dependStack.Count; i++)
                            {
                                ty1 = dependStack[i];
                                ty2 = dependStack[(i + 1 == dependStack.Count ? 0 : i + 1)];
                                bool weak = ty1.ScriptUsedTypes1.Contains(ty2);
                                sb.AppendFormat("{0}{1}", ty1.Name, weak ? "=>" : "->");

                                if (!fix && !ty1.ScriptUsedTypes1.Contains(ty2))
                                {
                                    fix = true;
                                    ty1.ScriptUsedTypes.Remove(ty2);
                                    sb.Length--;
                                    sb.AppendFormat("x{0}", weak ? "=>" : "->");
                                }

                                if (i + 1 == dependStack.Count)
                                    sb.Append(ty2.Name);
                            }

                            if (fix)
                                dependStack[0].AddWarning(sb.ToString());
                            else
                            {
                                dependStack[0].ScriptUsedTypes.Remove(dependStack[1]);
                                dependStack[0].AddError(sb.ToString());
                            }
                        }
                    }

                    if (!breaked)
                        break;
                }

                foreach (PType ty in arr)
                {
                    ty.Tag = null;
                    ty.ImportTypes.AddRange(ty.ScriptUsedTypes);
                }

                foreach (PType ty in arr)
                {
                    if (ty.Tag != null)
                        continue;

                    dependStack.Clear();
                    _addCycleTypes(ty, dependStack);
                }

                TypeComparer comp = new TypeComparer();
                foreach (PType ty in arr)
                {
                    if (ty.ImportTypes.Count > 1)
                        ty.ImportTypes.Sort(comp);

                    foreach (IMember mbr in ty.Members)
                    {
                        UMemberMethod m = mbr as UMemberMethod;
                        if (m != null && m.LocalImportTypes.Count != 0)
                        {
                            List<UType> loctypes = new List<UType>(m.LocalImportTypes);
                            m.LocalImportTypes.Clear();

                            foreach (UType ty2 in loctypes)
                                if (!ty.ImportTypes.Contains(ty2))
                                    m.LocalImportTypes.Add(ty2);

                            if (m.LocalImportTypes.Count > 1)
                                m.LocalImportTypes.Sort(comp);
                        }
                    }
                }
            }
        }

        private bool _searchCycleTypes(PType ty, List<PType> stack)
        {
            ty.Tag = ty;
            stack.Add(ty);

            foreach (UType u in ty.ScriptUsedTypes)
            {
                if (u.Tag == null)
                {
                    bool found = _searchCycleTypes(u as PType, stack);
                    if (!found) 
                        continue;

                    return true;
                }
                else if (u.Tag == u)
                {
                    int x = stack.IndexOf(u as PType);
                    if (x > 0)
                        stack.RemoveRange(0, x);

                    if (x >= 0)
                        return true;
                }
            }
            ty.Tag = this;
            stack.Remove(ty);
            return false;
        }

        private bool _addCycleTypes(PType ty, List<PType> stack)
        {
            ty.Tag = ty;
            stack.Add(ty);

            foreach (UType u in ty.ImportTypes)
            {
                foreach (PType t in stack)
                    if (t != ty && !t.ScriptUsedTypes.Contains(u))
                        t.ScriptUsedTypes.Add(u);

                if (u.Tag == null)
                {
                    bool found = _addCycleTypes(u as PType, stack);
                    if (!found)
                        continue;
                    return true;
                }
                else if (u.Tag == u)
                {
                    int x = stack.IndexOf(u as PType);
                    if (x > 0)
                        stack.RemoveRange(0, x);

                    return true;
                }
            }
            ty.Tag = this;
            stack.Remove(ty);
            return false;
        }

        private void _processExceptions()
        {
            List<PType> arr = new List<PType>();
            foreach (Namespace n in Namesps)
                n.GetAllTypes(arr, true);

            List<UMemberMethod> meths = new List<UMemberMethod>();
            foreach (PType ty in arr)
            {
                foreach (IMember mbr in ty.Members)
                {
                    if (mbr is UMemberMethod)
                        meths.Add(mbr as UMemberMethod);
                }
            }

            for (int i = meths.Count - 1; i >= 0; i--)
            {
                meths[i].CalcThrowsPrepare();

                if (meths[i].CalledMethods.Count == 0)
                {
                    meths[i].CalcThrowsProcess(false);
                    meths.RemoveAt(i);
                }
            }

            List<UMemberMethod> copyMeths = new List<UMemberMethod>(meths);
            meths.Sort(new MethodComp());
            meths.Reverse();

            int nCycle = 0;
            while (meths.Count > 0)
            {
                nCycle++;
                bool removed = false;

                for (int i = meths.Count - 1; i >= 0; i--)
                {
                    meths[i].CalcThrowsProcess(false);
                    if (meths[i].CalledMethods.Count == 0)
                    {
                        meths.RemoveAt(i);
                        removed = true;
                    }
                }

                if (removed)
                    continue;

                foreach (UMemberMethod m in meths)
                    m.Tag = null;

                List<UMemberMethod> stack = new List<UMemberMethod>();

                bool doFix = false;
                foreach (UMemberMethod m in meths)
                {
                    if (m.Tag != null)
                        continue;

                    stack.Clear();
                    bool found = _searchCycle(m, stack);

                    if (found)
                    {
#if DEBUG
                        foreach (UMemberMethod s in stack)
                            Console.WriteLine("{0}-{3} exc:{1} use:{2}", s.Name, s.AllThrowedExceptions.Count, s.CalledMethods.Count,s.Owner.Name);
                        Console.WriteLine();
#endif

                        //<editor-fold> Fix Exceptions
                        List<IType> allthrows = new List<IType>();
                        foreach (UMemberMethod s in stack)
                            foreach (IType t in s.AllThrowedExceptions)
                                if (!allthrows.Contains(t))
                                    allthrows.Add(t);

                        foreach (UMemberMethod s in stack)
                        {
                            foreach (IType t in allthrows)
                                if (!s.AllThrowedExceptions.Contains(t))
                                    s.AllThrowedExceptions.Add(t);

                            foreach (UMemberMethod s2 in stack)
                                if (s.CalledMethods.Contains(s2))
                                    s.CalledMethods.Remove(s2);
                            // The others wait on the first, so what it gets later from another cycle reaches them too.
                            if (s != stack[0])
                                s.CalledMethods.Add(stack[0]);
                        }
                        //</editor-fold>

                        doFix = true;
                        break;
                    }
                }

                if (!doFix)
                {
                    foreach (UMemberMethod m in meths)
                    {
                        if (m.Overrided != null)
                            continue;

                        m.CalcThrowsProcess(true);
                        if (m.CalledMethods.Count == 0)
                        {
                            doFix = true;
                            break;
                        }
                    }

                    if (!doFix)
                        meths[0].CalcThrowsProcess(true);
                }
            }

            foreach (UMemberMethod m in copyMeths)
                m.CalcThrowsPost();
        }

        private bool _searchCycle(UMemberMethod u, List<UMemberMethod> stack)
        {
            u.Tag = u;
            stack.Add(u);
            if(u.CalledMethods != null)
            foreach (UMemberMethod u2 in u.CalledMethods)
            {
                if (u2.Tag == null)
                {
                    bool found = _searchCycle(u2, stack);
                    if (!found)
                        continue;

                    return true;
                }
                else if (u2.Tag == u2)
                {
                    int x = stack.IndexOf(u2);
                    if (x > 0)
                        stack.RemoveRange(0, x);

                    return true;
                }
            }
            u.Tag = this;
            stack.Remove(u);
            return false;
        }

        public int TotalClasses
        {
            get
            {
                int n = 0;
                foreach (Namespace nspc in Namesps)
                    n += _getAllClasses(nspc);
                return n;
            }
        }

        public int TotalMembers
        {
            get
            {
                int n = 0;
                foreach (Namespace nspc in Namesps)
                    n += _getAllMembers(nspc);
                return n;
            }
        }

        private static int _getAllClasses(Namespace ns)
        {
            int count = ns.Types.Count;
            foreach (Namespace nspc in ns.Namesps)
                count += _getAllClasses(nspc);
            return count;
        }

        private static int _getAllMembers(Namespace ns)
        {
            int count = 0;
            foreach (PType ty in ns.Types)
            {
                count += ty.Members.Count;
                foreach (IMember m in ty.Members)
                    if (m is IMemberSubtype)
                        count += (m as IMemberSubtype).SubType.Members.Count;
            }

            foreach (Namespace nspc in ns.Namesps)
                count += _getAllMembers(nspc);

            return count;
        }

        public override int GetRandVal()
        {
            return ++m_RandVal;
        }

        public bool Breaked;
        public void Break() 
        { 
            if (!Breaked) 
                Breaked = true; 
        }

        public virtual void Parse(ProgressChangedEventHandler progress = null)
        {
            Breaked = false;
            Errors.Clear();
            Projects.Clear();
            Warnings.Clear();
            DataFiles.Clear();

            m_RandVal = 0;
            m_TotalClasses = 0;
            Dictionary<string, ProjectFile> dic = new Dictionary<string, ProjectFile>();

            Extensions.Clear();

            if(SourceText != null)
            {
                ProjectFile fle = new ProjectFile();
                fle.FullPath = "None";
                fle.Typ = MFileType.Code;
                fle.FileText = SourceText;
                Project prj = new Project(this);
                Projects.Add(prj);
                prj.Files.Add(fle);
            }

            foreach (string src in Sources)
            {
                if(!File.Exists(src))
                {
                    AddError(string.Format("File '{0}' not exists", src));
                }
                else if (Path.GetExtension(src) == ".csproj")
                {
                    Project p = new Project(this);
                    p.Name = Path.GetFileName(src);
                    p.FullPath = src;
                    Projects.Add(p);
                }
                else if (Path.GetExtension(src) == ".cs")
                {
                    ProjectFile fle = new ProjectFile();
                    fle.FullPath = src;
                    fle.Typ = MFileType.Code;
                    Project prj = new Project(this);
                    Projects.Add(prj);
                    prj.Files.Add(fle);
                }
                else
                {
                    string text = File.ReadAllText(src, Encoding.UTF8) ?? "";
                    string[] lines = text.Split('\n');
                    foreach (var line in lines)
                    {
                        string lnt = line.Trim();
                        if (lnt.StartsWith("Project(") && !lnt.Contains("2150E333-8FDC-42A3-9474-1A3956D46DE8"))
                        {
                            int i = lnt.IndexOf('=');
                            if(i >= 0)
                            {
                                lnt = lnt.Substring(i + 1).Trim();
                                string[] lp = lnt.Split(',');
                                if(lp.Length == 3)
                                {
                                    Project prj = new Project(this);
                                    prj.Name = lp[0].Trim();
                                    if (prj.Name[0] == '"' && prj.Name.EndsWith("\""))
                                        prj.Name = prj.Name.Substring(1, prj.Name.Length - 2).Trim();

                                    string path = lp[1].Trim();
                                    if (path[0] == '"' && path.EndsWith("\""))
                                        path = path.Substring(1, path.Length - 2).Trim();
                                    path = Path.Combine(Path.GetDirectoryName(src), path.Replace('\\', Path.DirectorySeparatorChar));

                                    prj.FullPath = Path.GetFullPath(path);
                                    Projects.Add(prj);
                                }
                            }
                        }
                    }
                }
            }

            Namesps.Clear();
            DocOverviewHtmls.Clear();
            DocOverviewImages.Clear();

            List<Project> plst = new List<Project>(Projects);
            foreach (Project p in plst)
            {
                p.Parse();

                Dictionary<string, Resource> resxs = null;
                Dictionary<string, Resource> resFiles = new Dictionary<string, Resource>();
                List<Namespace> nspaces = new List<Namespace>();

                foreach (ProjectFile fle in p.Files)
                {
                    if (fle.Typ == MFileType.Resx)
                    {
                        string ex = Path.GetExtension(fle.FullPath);
                        if (ex == ".resx")
                        {
                            Namespace ns = new Namespace(this);
                            ns.ParseResx(fle);
                            if (ns.Resources != null && ns.Resources.Count > 0)
                            {
                                if (resxs == null) resxs = new Dictionary<string, Resource>();
                                foreach (var v in ns.Resources)
                                    if (!resxs.ContainsKey(v.Key))
                                        resxs.Add(v.Key, v.Value);
                                
                                if(resxs.Count > 0 && Lang == TargetLang.Python)
                                {
                                    string msg = string.Format("Resources '.resx' not supported in Python, use 'embedded resources'");
                                    AddWarning(msg, new MFilePos() { File = fle });
                                }

                                ns.Resources.Clear();
                            }
                        }
                        else
                        {
                            string fname = Path.GetFileName(fle.FullPath);
                            if (!resFiles.ContainsKey(fname))
                                resFiles.Add(fname, new Resource(null) { Loc = new MFilePos() { File = fle }, FileName = fle.FullPath });
                        }
                    }
                    else if (fle.Typ == MFileType.Data)
                    {
                        DataFiles.Add(fle);
                    }
                    else if (fle.Typ == MFileType.DocHtml)
                    {
                        DocOverviewHtmls.Add(fle.FullPath);
                    }
                    else if (fle.Typ == MFileType.DocImage)
                    {
                        DocOverviewImages.Add(fle.FullPath);
                    }
                }

                Namespace mainPrgFle = null;
                List<string> ignoreDocs = new List<string>();
                foreach (ProjectFile fle in p.Files)
                {
                    if (fle.Typ == MFileType.Code)
                    {
                        if (dic.ContainsKey(fle.FullPath.ToUpper()))
                            continue;

                        dic.Add(fle.FullPath.ToUpper(), fle);

                        Namespace tmpns = new Namespace(this);
                        Namespace ns;
                        try
                        {
                            ns = Global.Linker.ParseNamespace(fle, IgnoredNamesps, tmpns) as Namespace;
                            if (ns == null) continue;

                            if (ns.Ignored)
                            {
                                string path = Path.GetDirectoryName(fle.FullPath);
                                if (!ignoreDocs.Contains(path))
                                    ignoreDocs.Add(path);
                                continue;
                            }

                            if (mainPrgFle == null && ns != null && ns.Types.Count > 0)
                                mainPrgFle = ns;

                            if(tmpns.Name != null)
                            {
                                Namesps.Add(tmpns);
                                nspaces.Add(tmpns);
                            }

                            if (p.Typ == MProjectType.Exe)
                                tmpns.CorrectExe();

                            if (resxs != null && tmpns.AddResources(resxs))
                                resxs = null;
                        }
                        catch (Exception ex)
                        {
                            AddError(string.Format("FATAL ERROR IN FILE {0}: {1}", fle.FullPath ?? "?", ex.ToString()));
                        }
                    }
                }

                //<editor-fold> default Resources namespace
                if (resFiles.Count != 0)
                {
                    PType ty = null;
                    foreach (Namespace nspacsf in nspaces)
                        if ((ty = nspacsf.FindResourceType(p)) != null)
                            break;
                    Namespace oNs = null;
                    if (ty == null && nspaces.Count > 0 && Lang != TargetLang.CSharp)
                    {
                        if (mainPrgFle == null)
                            mainPrgFle = nspaces[0];

                        Namespace nspRes;
                        Namespace nspMain = new Namespace(mainPrgFle);
                        nspMain.Name = "Properties";
                        nspRes = nspMain;
                        mainPrgFle.Namesps.Add(nspRes);
                        ty = Global.Linker.CreateDefResourceType() as PType;
                        nspRes.Types.Add(ty);
                        ty.Parent = nspRes;
                    }

                    if (ty != null)
                        oNs = ty.Parent as Namespace;
                    else
                        oNs = mainPrgFle == null ? nspaces[0] : mainPrgFle;

                    foreach (var kp in resFiles)
                    {
                        if (!oNs.Resources.ContainsKey(kp.Key))
                        {
                            string path = Path.GetDirectoryName(kp.Value.FileName);
                            if (!ignoreDocs.Contains(path))
                            {
                                oNs.Resources.Add(kp.Key, kp.Value);
                                kp.Value.Parent = oNs;
                            }
                        }
                    }
                }
                //</editor-fold>
            }

            Namesps.Sort();

            for (int i = 0; i < Namesps.Count - 1; i++)
            {
                if (Namesps[i].Name == Namesps[i + 1].Name)
                {
                    Namesps[i].MergeWith(Namesps[i + 1]);
                    Namesps.RemoveAt(i + 1);
                    i--;
                }
            }

            m_TotalClasses = 0;

            foreach (Namespace nspc in Namesps)
            {
                try { nspc.DoBeforeBeforeSecondStep(); }
                catch (Exception ex) { AddError(string.Format("FATAL ERROR in Namespace '{0}' [DoBeforeBeforeSecondStep]: {1}", nspc.Name??"?", ex.ToString())); }
                if (Breaked) break;
            }

            foreach (Namespace nspc in Namesps)
            {
                try { nspc.DoBeforeSecondStep(); }
                catch (Exception ex) { AddError(string.Format("FATAL ERROR in Namespace '{0}' [DoBeforeSecondStep]: {1}", nspc.Name ?? "?", ex.ToString())); }
                if (Breaked) break;
            }

            m_ProcessedClasses = 0;

            for (int i = 0; i < Namesps.Count; i++)
            {
                try { Namesps[i].DoSecondStep(progress); }
                catch (Exception ex) { AddError(string.Format("FATAL ERROR in Namespace '{0}' [DoSecondStep]: {1}", Namesps[i].Name ?? "?", ex.ToString())); }
                if (Breaked) break;
            }

            if (Lang == TargetLang.Java)
                _processExceptions();

            foreach (Namespace nspc in Namesps)
                try { nspc.DoAfterSecondStep(); }
                catch (Exception ex) { AddError(string.Format("FATAL ERROR in Namespace '{0}' [AfterSecondStep]: {1}", nspc.Name ?? "?", ex.ToString())); }

            foreach (Namespace nspc in Namesps)
                try
                {
                    nspc.SetTargetNames();
                    nspc.TargetName = _correctPackageName(nspc.TargetName);
                }
                catch (Exception ex) { AddError(string.Format("FATAL ERROR in Namespace '{0}' [SetTargetNames]: {1}", nspc.Name ?? "?", ex.ToString())); }

            if (Lang != TargetLang.Java)
            {
                _processClassNames();
                _processImports();
            }

            if (Breaked)
                Errors.Insert(0, new Error(null, "Process breaked by user", null, 0));
        }

        private void _processClassNames()
        {
            List<PType> types = new List<PType>();

            foreach (Namespace n in Namesps)
                n.GetAllTypes(types, false);

            for (int i=0;i<types.Count-1;i++)
            {
                for(int j=i+1;j<types.Count;j++)
                {
                    if(types[i].TargetName == types[j].TargetName && types[i].Parent == types[j].Parent)
                    {
                        types[i].AddError(string.Format("Class name '{0}.{1}' is equivalent with another class name '{2}.{3}' (rename)",
                            _getPath(types[i]), types[i].Name, _getPath(types[j]), types[j].Name));
                    }
                }
            }
        }

        private static string _getPath(PType sn)
        {
            string s = "";
            for (IStructNode p = (sn as StructNode).Parent; p != null; p = p.Parent)
            {
                if (p is Namespace)
                    s = string.Format("{0}.{1}", (p as Namespace).Name, s);
                else if (p is PType)
                    s = string.Format("{0}.{1}", (p as PType).Name, s);
            }
            return s;
        }

        /// <summary>
        /// Writes one test's calls in the given format: the type's set-up methods, the test, then its
        /// clean-up methods, as MSTest runs them (the caller makes a new instance for each test).
        /// </summary>
        private static void _outTestCalls(StringBuilder sb, PType v, UMemberMethod test, string format)
        {
            foreach (var m in v.Members)
                if (m is UserMethod && ((m as UserMethod).Modifs & MemberModifier.UnittestBefore) != 0)
                    sb.AppendFormat(format, (m as UserMethod).TargetName);
            sb.AppendFormat(format, test.TargetName);
            foreach (var m in v.Members)
                if (m is UserMethod && ((m as UserMethod).Modifs & MemberModifier.UnittestAfter) != 0)
                    sb.AppendFormat(format, (m as UserMethod).TargetName);
        }

        private string _correctPackageName(string name)
        {
            if (Lang == TargetLang.CSharp) return name;

            if (PackagePrefs.ContainsKey(name))
                return PackagePrefs[name];

            int pos = 0;
            for (; ; )
            {
                int i = name.IndexOf('.', pos);
                if (i < 0)
                    break;

                string prf = name.Substring(0, i);
                if (PackagePrefs.ContainsKey(prf))
                {
                    return PackagePrefs[prf] + name.Substring(i);
                }

                pos = i + 1;
            }

            return name;
        }

        public Dictionary<IType, List<IMember>> GetTypesAndMembers()
        {
            Dictionary<IType, List<IMember>> tams = new Dictionary<IType, List<IMember>>();

            List<PType> types = new List<PType>();

            foreach (Namespace n in Namesps)
                n.GetAllTypes(types, true);

            foreach (PType ty in types)
            {
                foreach (ValType vt in ty.Basetypes)
                    if (vt.Real != null)
                        if (!tams.ContainsKey(vt.Real))
                            tams.Add(vt.Real, new List<IMember>());

                foreach (IMember m in ty.Members)
                {
                    if (m.ValTyp != null && m.ValTyp.Real != null)
                        if (!tams.ContainsKey(m.ValTyp.Real))
                            tams.Add(m.ValTyp.Real, new List<IMember>());

                    if (m is UMemberMethod)
                        (m as UMemberMethod).GetTypesAndMembers(tams);
                    else if (m is UMemberField)
                        (m as UMemberField).GetTypesAndMembers(tams);
                }
            }

            return tams;
        }

        #region XML I/O
        public void Open(string fileName)
        {
            FileName = fileName;

            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.Load(fileName);

            Conditions.Clear();
            PySetupKeys.Clear();
            Sources.Clear();

            Lang = TargetLang.Java;
            foreach (XmlNode n in xd.DocumentElement.ChildNodes)
            {
                if (n.LocalName == "packagepref" && n.Attributes != null)
                {
                    string name = null, target = null;
                    if (n.Attributes != null)
                        foreach (XmlAttribute a in n.Attributes)
                        {
                            if (a.LocalName == "net")
                                name = a.Value;
                            else if (a.LocalName == "target" || a.LocalName == "java")
                                target = a.Value;
                        }

                    if (name != null && target != null)
                        if (!PackagePrefs.ContainsKey(name))
                            PackagePrefs.Add(name, target);
                }
                else if (n.LocalName == "ns2prj" && n.Attributes != null)
                {
                    string src = null, target = null;
                    if (n.Attributes != null)
                        foreach (XmlAttribute a in n.Attributes)
                        {
                            if (a.LocalName == "source")
                                src = a.Value;
                            else if (a.LocalName == "target")
                                target = a.Value;
                        }

                    if (src != null && target != null)
                        if (!NamespaceToProjectname.ContainsKey(src))
                            NamespaceToProjectname.Add(src, target);
                }
                else if (n.LocalName == "source")
                {
                    Sources.Add(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(fileName), n.InnerText)));
                }
                else if (n.LocalName == "lang")
                {
                    Lang = TargetLang.Java;
                    if (n.InnerText == "Python")
                        Lang = TargetLang.Python;
                    else if (n.InnerText == "PHP")
                        Lang = TargetLang.PHP;
                    else if (n.InnerText == "JS")
                        Lang = TargetLang.JS;
                    else if (n.InnerText == "Rust")
                        Lang = TargetLang.Rust;
                    else if (n.InnerText == "CSharp")
                        Lang = TargetLang.CSharp;
                }
                else if (n.LocalName == "condition")
                {
                    Conditions.Add(n.InnerText);
                }
                else if (n.LocalName == "target")
                {
                    TargetPath = n.InnerText;
                    if (TargetPath.Length > 0 && !Path.IsPathRooted(TargetPath))
                        TargetPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(fileName), n.InnerText));
                }
                else if (n.LocalName == "targetdata")
                {
                    TargetDataPath = n.InnerText;
                    if (!Path.IsPathRooted(TargetDataPath))
                        TargetDataPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(fileName), n.InnerText));
                }
                else if (n.LocalName == "targetdoc")
                {
                    TargetDocPath = n.InnerText;
                    if (!Path.IsPathRooted(TargetDocPath))
                        TargetDocPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(fileName), n.InnerText));
                }
                else if (n.LocalName == "doctitle")
                {
                    DocTitle = n.InnerText;
                }
                else if (n.LocalName == "docid")
                {
                    DocIdentity = n.InnerText;
                }
                else if (n.LocalName == "docpreamble")
                {
                    DocPreamble = n.InnerText;
                }
                else if (n.LocalName == "docurl")
                {
                    DocUrl = n.InnerText;
                }
                else if (n.LocalName == "doccopyright")
                {
                    DocCopyright = n.InnerText;
                }
                else if (n.LocalName == "ignorenoncommnamespaces")
                {
                    IgnoreNoncommNs = n.InnerText == "true";
                }
                else if (n.LocalName == "targetbom")
                {
                    OutBom = n.InnerText == "true";
                }
                else if (n.LocalName == "autorename")
                {
                    AutoRenameMethods = n.InnerText == "true";
                }
                else if (n.LocalName == "comment")
                {
                    FileComment = n.InnerText;
                }
                else if (n.LocalName == "ignorednamespace")
                {
                    IgnoredNamesps.Add(n.InnerText);
                }
                else if (n.LocalName == "pysetupkey")
                {
                    string nam = null, val = null;
                    if (n.Attributes != null)
                        foreach (XmlAttribute a in n.Attributes)
                        {
                            if (a.LocalName == "nam")
                                nam = a.Value;
                            else if (a.LocalName == "val")
                                val = a.Value;
                        }

                    if (nam != null && val != null)
                        if (!PySetupKeys.ContainsKey(nam))
                            PySetupKeys.Add(nam, val);
                }
                else if (n.LocalName == "docnamespace")
                {
                    DocNamesps.Add(n.InnerText);
                }
            }

            if(!Conditions.Contains("VELRAVEXING"))
                Conditions.Add("VELRAVEXING");

            Changed = false;
        }

        public void Save(string fileName = "result.xml")
        {
            FileName = fileName;

            using (XmlWriter wr = XmlWriter.Create(fileName, new XmlWriterSettings() { Indent = true, Encoding = Encoding.UTF8 }))
            {
                wr.WriteStartDocument();
                wr.WriteStartElement("project");
                wr.WriteAttributeString("version", Global.Linker.GetEngineVersion());

                Uri bp = new Uri(Path.GetFullPath(fileName));

                foreach (string fle in Sources)
                {
                    Uri abs = new Uri(fle);
                    Uri rel = bp.MakeRelativeUri(abs);
                    wr.WriteElementString("source", rel.ToString());
                }

                if (!string.IsNullOrEmpty(TargetPath))
                {
                    Uri abs = new Uri(TargetPath);
                    Uri rel = bp.MakeRelativeUri(abs);
                    wr.WriteElementString("target", rel.ToString());
                }

                if (!string.IsNullOrEmpty(TargetDataPath))
                {
                    Uri abs = new Uri(TargetDataPath);
                    Uri rel = bp.MakeRelativeUri(abs);
                    wr.WriteElementString("targetdata", rel.ToString());
                }

                if (!string.IsNullOrEmpty(TargetDocPath))
                {
                    Uri abs = new Uri(TargetDocPath);
                    Uri rel = bp.MakeRelativeUri(abs);
                    wr.WriteElementString("targetdoc", rel.ToString());
                }

                if (!string.IsNullOrEmpty(DocTitle))
                    wr.WriteElementString("doctitle", DocTitle);

                if (!string.IsNullOrEmpty(DocIdentity))
                    wr.WriteElementString("docid", DocIdentity);

                if (!string.IsNullOrEmpty(DocUrl))
                    wr.WriteElementString("docurl", DocUrl);

                if (!string.IsNullOrEmpty(DocCopyright))
                    wr.WriteElementString("doccopyright", DocCopyright);

                if (!string.IsNullOrEmpty(DocPreamble))
                    wr.WriteElementString("docpreamble", DocPreamble);

                if (IgnoreNoncommNs)
                    wr.WriteElementString("ignorenoncommnamespaces", "true");

                foreach (string docns in DocNamesps)
                    wr.WriteElementString("docnamespace", docns);

                wr.WriteElementString("targetbom", OutBom ? "true" : "false");
                wr.WriteElementString("autorename", AutoRenameMethods ? "true" : "false");
                wr.WriteElementString("lang", Lang.ToString());

                if (!string.IsNullOrEmpty(FileComment))
                    wr.WriteElementString("comment", FileComment);

                foreach (KeyValuePair<string, string> kp in PackagePrefs)
                {
                    wr.WriteStartElement("packagepref");
                    wr.WriteAttributeString("net", kp.Key);
                    wr.WriteAttributeString("target", kp.Value);
                    wr.WriteEndElement();
                }

                foreach (KeyValuePair<string, string> kp in NamespaceToProjectname)
                {
                    wr.WriteStartElement("ns2prj");
                    wr.WriteAttributeString("source", kp.Key);
                    wr.WriteAttributeString("target", kp.Value);
                    wr.WriteEndElement();
                }

                foreach (KeyValuePair<string, string> kp in PySetupKeys)
                {
                    wr.WriteStartElement("pysetupkey");
                    wr.WriteAttributeString("nam", kp.Key);
                    wr.WriteAttributeString("val", kp.Value);
                    wr.WriteEndElement();
                }

                foreach (string cond in Conditions)
                    wr.WriteElementString("condition", cond);

                foreach (string sti in IgnoredNamesps)
                    wr.WriteElementString("ignorednamespace", sti);
                
                wr.WriteEndElement();

                wr.WriteEndDocument();
            }

            Changed = false;
        }
        #endregion

        public void Generate(ProgressChangedEventHandler progress = null)
        {
            if (string.IsNullOrEmpty(TargetPath))
                throw new Exception("Target path not defined");

            string rpath = TargetPath;

            if (!Directory.Exists(TargetPath))
                Directory.CreateDirectory(TargetPath);

            List<string> files = new List<string>();

            if (Lang == TargetLang.Python)
            {
                string rootPack = _correctPackageName("velravex");
                Global.Linker.SaveAllPy(rpath, files, rootPack);

                m_ProcessedClasses = 0;
                foreach (Namespace n in Namesps)
                    n.GeneratePy(rpath, progress, files, rootPack);

                if (PySetupKeys.Count > 0)
                {
                    foreach (Namespace n in Namesps)
                    {
                        if (!n.ContainsExe && n.Parent == this)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append("from setuptools import (setup, find_packages)");
                            sb.Append("\r\n\r\nsetup(");

                            bool first1 = true;
                            foreach (var kp in PySetupKeys)
                            {
                                if (first1)
                                    first1 = false;
                                else
                                    sb.Append(',');

                                sb.AppendFormat("\r\n    {0} = ", kp.Key);
                                if (!kp.Value.Contains("|"))
                                    sb.AppendFormat("'{0}'", kp.Value.Trim());
                                else
                                {
                                    sb.Append("[");
                                    string[] ss = kp.Value.Split('|');
                                    for (int i = 0; i < ss.Length; i++)
                                    {
                                        sb.AppendFormat("\r\n        '{0}'", ss[i].Trim());
                                        if (i + 1 < ss.Length)
                                            sb.Append(',');
                                    }

                                    sb.Append("\r\n    ]");
                                }

                            }
                            sb.Append(",\r\n    packages=find_packages()");
                            sb.Append("\r\n)\r\n");
                            string cont = sb.ToString();
                            string pth = Path.Combine(rpath, "setup.py");
                            File.WriteAllBytes(pth, Encoding.UTF8.GetBytes(cont));
                            files.Add(pth);
                        }
                    }
                }
            }
            else if (Lang == TargetLang.PHP)
            {
                string rootPack = _correctPackageName("velravex");
                Global.Linker.SaveAllPHP(rpath, files,rootPack);

                m_ProcessedClasses = 0;

                List<PType> types = new List<PType>();

                foreach (Namespace n in Namesps)
                {
                    n.GeneratePHP(rpath, progress, files, rootPack);
                    n.GetAllTypes(types, false);
                }

                List<PType> testTypes = new List<PType>();
                foreach (var v in types)
                    if (v.IsUnitTest)
                        testTypes.Add(v);

                if(testTypes.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("<?php\r\n");
                    sb.Append("\r\nini_set('mbstring.internal_encoding','UTF-8');");
                    sb.Append("\r\nini_set('memory_limit', '-1');\r\n");
                    GenParams gp = new GenParams(TargetLang.PHP);
                    foreach (var v in testTypes)
                    {
                        v.OutImport(sb, gp);
                        foreach(var m in v.Members)
                            if (m is UMemberMethod && (m as UMemberMethod).IsUnitTest)
                            {
                                sb.AppendFormat("\r\n$obj = new {0}();", v.TargetName);
                                _outTestCalls(sb, v, m as UMemberMethod, "\r\n$obj->{0}();");
                            }
                        sb.AppendFormat("\r\necho \"Tests {0} over!\\r\\n\";\r\n\r\n", v.TargetName);
                    }
                    sb.Append("\r\n?>");

                    string pth = Path.Combine(TargetPath, "Program.php");
                    files.Add(pth);
                    Namespace.SaveFile(pth, sb.ToString(), OutBom);
                }
            }
            else if (Lang == TargetLang.JS)
            {
                string rootPack = _correctPackageName("velravex");
                Global.Linker.SaveAllJS(rpath, files, rootPack);

                m_ProcessedClasses = 0;

                List<PType> types = new List<PType>();

                foreach (Namespace n in Namesps)
                {
                    n.GenerateJS(rpath, progress, files, rootPack);
                    n.GetAllTypes(types, false);
                }

                List<PType> testTypes = new List<PType>();
                PType mainPrg = null;
                foreach (var v in types)
                    if (v.IsUnitTest)
                        testTypes.Add(v);
                    else if (v.IsProgramMain)
                        mainPrg = v;

                string pth = Path.Combine(TargetPath, "index.js");

                if (testTypes.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    GenParams gp = new GenParams(TargetLang.JS);
                    foreach (var v in testTypes)
                    {
                        v.OutImport(sb, gp);
                        foreach (var m in v.Members)
                            if (m is UMemberMethod && (m as UMemberMethod).IsUnitTest)
                            {
                                sb.AppendFormat("\r\nvar obj = new {0}();", v.TargetName);
                                _outTestCalls(sb, v, m as UMemberMethod, "\r\nobj.{0}();");
                            }
                        sb.AppendFormat("\r\n\r\nconsole.log('Tests {0} over!');\r\n\r\n", v.TargetName);
                    }

                    files.Add(pth);
                    Namespace.SaveFile(pth, sb.ToString(), OutBom);
                }
                else if(mainPrg != null)
                {
                    StringBuilder sb = new StringBuilder();
                    GenParams gp = new GenParams(TargetLang.JS);

                    files.Add(pth);

                    mainPrg.OutImport(sb, gp); 
                    gp.OutNewline(sb);
                    sb.AppendFormat("{0}.main([]);", mainPrg.TargetName);

                    Namespace.SaveFile(pth, sb.ToString(), OutBom);
                }

                List<string> publicTypes = GetAllPublicTypesList();
                if (publicTypes.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (string vs in publicTypes)
                        sb.AppendFormat("{0}\r\n", vs);

                    pth = Path.Combine(TargetPath, "alltypes.txt");
                    files.Add(pth);
                    Namespace.SaveFile(pth, sb.ToString(), true);
                }
            }
            else if (Lang == TargetLang.Rust)
            {
                string rootPack = _correctPackageName("velravex");
                Global.Linker.SaveAllRust(rpath, files, rootPack);

                m_ProcessedClasses = 0;

                List<PType> types = new List<PType>();
                StringBuilder sb = new StringBuilder();
                foreach (Namespace n in Namesps)
                {
                    n.GenerateRust(rpath, progress, files, rootPack);
                    n.GetAllTypes(types, false);
                    sb.AppendFormat("pub mod {0};\r\n", n.TargetName);
                }
                sb.AppendFormat("pub mod {0};\r\n", rootPack);

                string pth = Path.Combine(TargetPath, "lib.rs");
                Namespace.SaveFile(pth, sb.ToString(), OutBom);
                files.Add(pth);

                List<PType> testTypes = new List<PType>();
                PType mainPrg = null;
                foreach (var v in types)
                    if (v.IsUnitTest)
                        testTypes.Add(v);
                    else if (v.IsProgramMain)
                        mainPrg = v;


                if (mainPrg != null)
                {
                    sb.Length = 0;
                    GenParams gp = new GenParams(TargetLang.Rust);
                    string pth2 = Path.Combine(TargetPath, "bin");
                    if (!Directory.Exists(pth2))
                        Directory.CreateDirectory(pth2);

                    pth = Path.Combine(pth2, "main.rs");
                    files.Add(pth);

                    string act = Path.GetFileName(Path.GetFullPath(Path.Combine(TargetPath, "..")));

                    sb.AppendFormat("extern crate {0};\r\n", act);

                    List<string> ss = new List<string>();
                    for (IStructNode p = mainPrg.Parent; p != null; p = p.Parent)
                        if (p is Namespace)
                            ss.Insert(0, (p as Namespace).TargetName);

                    // Main is reached through the global of the class's static members; it is
                    // given the (empty) arguments only when it takes them.
                    UserType mainStatic = (mainPrg as UserType)?.RustStaticType;
                    string gsRef = mainStatic != null ? mainStatic.RustGlobalRef : "GS_PROGRAM";
                    bool mainArgs = mainStatic == null || mainStatic.Members.Exists(m => m is UserMethod && (m as UserMethod).Name == "Main" && (m as UserMethod).ParamsCount > 0);

                    sb.AppendFormat("use ");
                    ss.Add(mainPrg.TargetName.ToLower());
                    ss.Add(mainStatic != null ? mainStatic.RustGlobalName : "GS_PROGRAM");
                    ss.Insert(0, act);
                    for(int i = 0; i < ss.Count; i++)
                    {
                        if (i > 0)
                            sb.Append("::");
                        sb.Append(ss[i]);
                    }

                    sb.AppendFormat(";\r\nuse {0}::{1}::nlist::NList;\r\n\r\n", act, rootPack);

                    gp.OutNewline(sb);

                    sb.Append("fn main() {"); gp.OutNewline(sb);
                    sb.AppendFormat("    {0}.main({1});", gsRef, mainArgs ? "NList::new()" : ""); gp.OutNewline(sb);
                    sb.Append("}");
                    Namespace.SaveFile(pth, sb.ToString(), OutBom);
                }
            }
            else if (Lang == TargetLang.CSharp)
            {
                m_ProcessedClasses = 0;
                foreach (Namespace n in Namesps)
                {
                    List<string> files2 = new List<string>();

                    n.GenerateCSharp(rpath, progress, files2, "");

                    files.AddRange(files2);

                    List<string> resources = new List<string>();
                    foreach (var nn in n.Namesps)
                        nn.OutCSharpResources(this, resources);

                    if (resources.Count == 0)
                        n.OutCSharpResources(this, resources);

                    string odir = Path.Combine(TargetPath, n.Name);
                    
                    StringBuilder sb = new StringBuilder();
                    sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    sb.Append("\r\n<Project DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" ToolsVersion=\"4.0\">");
                    sb.Append("\r\n  <PropertyGroup>");
                    sb.Append("\r\n     <Configuration Condition=\" '$(Configuration)' == '' \">Debug</Configuration>");
                    sb.Append("\r\n     <Platform Condition=\" '$(Platform)' == '' \">AnyCPU</Platform>");
                    sb.Append("\r\n     <SchemaVersion>2.0</SchemaVersion>");
                    sb.AppendFormat("\r\n     <OutputType>{0}</OutputType>", n.ContainsExe ? "Exe" : "Library");
                    sb.AppendFormat("\r\n     <RootNamespace>{0}</RootNamespace>", n.Name);
                    sb.AppendFormat("\r\n     <AssemblyName>{0}.Net</AssemblyName>", n.Name);
                    sb.AppendFormat("\r\n     <TargetFrameworkVersion>v4.0</TargetFrameworkVersion>");
                    sb.Append("\r\n  </PropertyGroup>");

                    for (int i = 0; i < 2; i++)
                    {
                        sb.AppendFormat("\r\n  <PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == '{0}|AnyCPU' \">", i == 0 ? "Debug" : "Release");

                        if (i == 0)
                            sb.Append("\r\n    <DebugSymbols>true</DebugSymbols>");

                        sb.AppendFormat("\r\n    <Optimize>{0}</Optimize>",i == 0 ? "false" : "true");
                        sb.AppendFormat("\r\n    <OutputPath>bin\\{0}\\</OutputPath>", i == 0 ? "Debug" : "Release");
                        sb.AppendFormat("\r\n    <DefineConstants>{0}TRACE;</DefineConstants>", i == 0 ? "DEBUG;" : "");
                        sb.AppendFormat("\r\n    <ErrorReport>prompt</ErrorReport>");
                        sb.AppendFormat("\r\n    <WarningLevel>4</WarningLevel>");
                        sb.AppendFormat("\r\n    <DocumentationFile>bin\\{0}\\{1}.Net.XML</DocumentationFile>", i == 0 ? "Debug" : "Release",n.Name);
                        sb.AppendFormat("\r\n  </PropertyGroup>");
                    }

                    sb.AppendFormat("\r\n  <ItemGroup>");
                    sb.AppendFormat("\r\n    <Reference Include=\"System\" />");
                    sb.AppendFormat("\r\n    <Reference Include=\"System.Xml\" />");
                    sb.AppendFormat("\r\n    <Reference Include=\"System.Web\" />");
                    sb.AppendFormat("\r\n  </ItemGroup>");

                    sb.AppendFormat("\r\n  <ItemGroup>");

                    foreach (string fl in files2)
                    {
                        if (Path.GetExtension(fl) != ".cs")
                            continue;

                        string fl2 = fl;
                        int len = odir.Length;
                        if (fl.StartsWith(odir))
                        {
                            fl2 = fl.Substring(len);
                            if (fl2.StartsWith(Path.DirectorySeparatorChar.ToString()))
                                fl2 = fl2.Substring(1);
                        }

                        sb.AppendFormat("\r\n      <Compile Include=\"{0}\" />", fl2);
                    }

                    sb.AppendFormat("\r\n  </ItemGroup>");


                    StringBuilder srs = new StringBuilder();
                    srs.Append("<Project Sdk=\"Microsoft.NET.Sdk\">\r\n  <PropertyGroup>\r\n    <TargetFramework>netcoreapp2.0</TargetFramework>");
                    srs.AppendFormat("\r\n    <OutputType>{0}</OutputType>", n.ContainsExe ? "Exe" : "Library");
                    srs.AppendFormat("\r\n  </PropertyGroup>");

                    if (resources.Count > 0)
                    {
                        resources.Sort();
                        for (int i = 0; i < resources.Count - 1; i++)
                        {
                            if (string.Compare(resources[i], resources[i + 1], true) == 0)
                            {
                                resources.RemoveAt(i);
                                i--;
                            }
                        }

                        files.AddRange(resources);
                        srs.AppendFormat("\r\n  <ItemGroup>");
                        sb.AppendFormat("\r\n  <ItemGroup>");

                        Uri bas = new Uri(odir);
                        foreach (string rsc in resources)
                        {
                            string ss = rsc;
                            int len = odir.Length;
                            if (rsc.StartsWith(odir))
                            {
                                ss = rsc.Substring(len);
                                if (ss.StartsWith(Path.DirectorySeparatorChar.ToString()))
                                    ss = ss.Substring(1);
                            }

                            srs.AppendFormat("\r\n    <EmbeddedResource Include=\"{0}\">\r\n      <LogicalName>{1}</LogicalName>\r\n    </EmbeddedResource>", ss, ResourceNames[rsc]);
                            sb.AppendFormat("\r\n    <EmbeddedResource Include=\"{0}\">\r\n      <LogicalName>{1}</LogicalName>\r\n    </EmbeddedResource>", ss, ResourceNames[rsc]);
                        }

                        srs.AppendFormat("\r\n  </ItemGroup>");
                        sb.AppendFormat("\r\n  </ItemGroup>");
                    }

                    if (n.ContainsExe)
                    {
                        srs.AppendFormat("\r\n  <ItemGroup>");
                        sb.AppendFormat("\r\n  <ItemGroup>");

                        foreach (Namespace nn in Namesps)
                            if (nn != n)
                            {
                                srs.AppendFormat("\r\n    <ProjectReference Include=\"..\\{0}\\{1}.Core.csproj\">", nn.Name, _getPrjName(nn.Name));
                                srs.AppendFormat("\r\n      <Private>true</Private>");
                                srs.AppendFormat("\r\n    </ProjectReference>");

                                sb.AppendFormat("\r\n    <ProjectReference Include=\"..\\{0}\\{1}.Net.csproj\">", nn.Name, _getPrjName(nn.Name));
                                sb.AppendFormat("\r\n      <Private>true</Private>");
                                sb.AppendFormat("\r\n      <Name>{0}</Name>", nn.Name);
                                sb.AppendFormat("\r\n    </ProjectReference>");
                            }

                        srs.AppendFormat("\r\n  </ItemGroup>");
                        sb.AppendFormat("\r\n  </ItemGroup>");
                    }

                    sb.Append("\r\n    <Import Project=\"$(MSBuildToolsPath)\\Microsoft.CSharp.targets\" />");
                    sb.Append("\r\n</Project>");

                    srs.Append("\r\n</Project>");

                    
                    string filex = Path.Combine(TargetPath, n.Name, string.Format("{0}.Core.csproj", _getPrjName(n.Name)));
                    files.Add(filex);
                    Namespace.SaveFile(filex, srs.ToString(), false);
                    
                    filex = Path.Combine(TargetPath, n.Name, string.Format("{0}.Net.csproj", _getPrjName(n.Name)));
                    files.Add(filex);
                    Namespace.SaveFile(filex, sb.ToString(),true);
                }
            }
            else
            {
                string rootPack = _correctPackageName("velravex");

                Global.Linker.SaveAllJava(rpath, files, rootPack, OutBom);

                m_ProcessedClasses = 0;
                foreach (Namespace n in Namesps)
                    n.GenerateJava(rpath, progress, files, rootPack);
            }

            for (int i = 0; i < files.Count; i++ )
                files[i] = files[i].ToUpper();

            List<string> outfiles = new List<string>();
            _getAllFiles(rpath, outfiles);

            foreach (string ss in outfiles)
            {
                if (!files.Contains(ss.ToUpper()) 
                    && !ss.EndsWith("project", StringComparison.OrdinalIgnoreCase)
                    && !ss.EndsWith("buildpath", StringComparison.OrdinalIgnoreCase)
                    && !ss.EndsWith(".sln", StringComparison.OrdinalIgnoreCase)
                    && !ss.EndsWith(".user", StringComparison.OrdinalIgnoreCase)
                    && !ss.EndsWith("settings", StringComparison.OrdinalIgnoreCase))
                {
                    string name = Path.GetFileName(ss);
                    if (name.StartsWith("package", StringComparison.OrdinalIgnoreCase) && name.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                        continue;

                    string dir = Path.GetDirectoryName(ss);
                    if (dir.EndsWith("\\")) dir = dir.Substring(0, dir.Length - 1);

                    if (dir.EndsWith("settings", StringComparison.OrdinalIgnoreCase))
                        continue;

                    string name2 = Path.GetFileName(dir);
                    if (name2[0] == '.' || dir.Contains("\\.") || dir.Contains("/.") || dir.Contains("\\bin\\Debug") || dir.Contains("\\bin\\Release"))
                        continue;

                    if (dir.EndsWith("\\setup", StringComparison.OrdinalIgnoreCase) && Lang == TargetLang.Java)
                        continue;

                    if (Lang == TargetLang.JS)
                        if (dir.StartsWith(Path.Combine(TargetPath,"node_modules"), StringComparison.OrdinalIgnoreCase))
                            continue;

                    try { File.Delete(ss); }
                    catch { }
                }
            }

            foreach (string s in Directory.GetDirectories(rpath))
                _removeEmptyDirs(s);

            if(DataFiles.Count > 0 && !string.IsNullOrEmpty(TargetDataPath))
            {
                if (!Directory.Exists(TargetDataPath))
                    Directory.CreateDirectory(TargetDataPath);

                foreach (ProjectFile pf in DataFiles)
                {
                    string nFile = null;
                    try
                    {
                        if (pf.Project != null && pf.FullPath.StartsWith(Path.GetDirectoryName(pf.Project.FullPath)))
                        {
                            string pDir = Path.GetDirectoryName(pf.Project.FullPath);
                            nFile = pf.FullPath.Substring(pDir.Length);
                            if (nFile[0] == Path.DirectorySeparatorChar)
                                nFile = nFile.Substring(1);

                            string[] dirs = nFile.Split(Path.DirectorySeparatorChar);
                            string cDir = TargetDataPath;
                            for(int i=0;i<dirs.Length-1;i++)
                            {
                                cDir = Path.Combine(cDir, dirs[i]);
                                if (!Directory.Exists(cDir))
                                    Directory.CreateDirectory(cDir);
                            }
                        }
                        else
                            nFile = Path.GetFileName(pf.FullPath);

                        nFile = Path.Combine(TargetDataPath, nFile);

                        File.Copy(pf.FullPath,nFile,true);
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }
        }

        private string _getPrjName(string nam)
        {
            if (NamespaceToProjectname.ContainsKey(nam))
                return NamespaceToProjectname[nam];

            return nam;
        }

        private bool _removeEmptyDirs(string dir)
        {
            bool exists = false;
            foreach (string s in Directory.GetDirectories(dir))
                if (!_removeEmptyDirs(s))
                    exists = true;

            foreach (string s in Directory.GetFiles(dir))
            {
                exists = true;
                break;
            }

            if (exists)
                return false;
            
            try
            {
                Directory.Delete(dir, true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void _getAllFiles(string dir, List<string> res)
        {
            foreach (string s in Directory.GetFiles(dir))
                res.Add(s);

            foreach (string s in Directory.GetDirectories(dir))
                _getAllFiles(s, res);
        }

        public List<string> GetAllPublicTypesList()
        {
            List<string> clist = new List<string>();

            List<PType> types = new List<PType>();
            foreach (Namespace n in Namesps)
                n.GetAllTypes(types, false);

            StringBuilder sb = new StringBuilder();
            foreach (PType ty in types)
            {
                if (ty.IsPublic && !ty.IsResource && !ty.IsProgramMain)
                {
                    Namespace pnsp = ty.Parent as Namespace;
                    if (pnsp != null && pnsp.Name != "Internal")
                    {
                        sb.Length = 0;
                        pnsp.OutPath(sb, ".");
                        sb.AppendFormat(".{0}", ty.TargetName);
                        string comm = ty.SummaryComment;
                        if (!string.IsNullOrEmpty(comm))
                        {
                            comm = comm.Replace('\n', ' ').Replace('\r', ' ');
                            sb.AppendFormat(": {0}", comm.Trim());
                        }
                        clist.Add(sb.ToString());
                    }
                }
            }
            clist.Sort();

            return clist;
        }

        #region Declarations
        private class MethodComp : IComparer<UMemberMethod>
        {
            #region IComparer<UMemberMethod> Members
            public int Compare(UMemberMethod x, UMemberMethod y)
            {
                if (x.CalledMethods.Contains(y))
                    return 1;
                else if (y.CalledMethods.Contains(x))
                    return -1;
                else if (x.Overrides == y)
                    return 1;
                else if (y.Overrides == x)
                    return -1;

                if (x.CalledMethods.Count < y.CalledMethods.Count)
                    return -1;
                else if (x.CalledMethods.Count > y.CalledMethods.Count)
                    return 1;

                return string.Compare(x.Name, y.Name);
            }
            #endregion
        }
        #endregion
    }
}
