/*
 * Holds the registry of standard types loaded from .txt descriptions under a base directory, and
 * copies each language's runtime sources into the output tree. Initialize must run first. It
 * parses every .txt under the C# folder, registers each type by short name and aliases, marks the
 * registry ready, and links every type while collecting failures in Errors. It also builds the
 * ref/out argument wrapper types for Python, JS and Java. FindType and CreateWrapperType rely on
 * that state. Each SaveAll method creates the namespace folders, then writes every .txt from its
 * language folder as a source file, rewriting some import paths.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VelraVex.Hardcode;

namespace VelraVex
{
    public static class SystemHelper
    {
        /// <summary>
        /// Maps short names and aliases to types; the first type to claim a name keeps it, and
        /// later claims are reported in Errors.
        /// </summary>
        static Dictionary<string, SysType> m_StdTypes = new Dictionary<string, SysType>();
        /// <summary>
        /// Every named type in load order, including those whose name clashed, so all of them are
        /// linked and listed in the HTML output.
        /// </summary>
        static List<SysType> m_Types = new List<SysType>();

        public static IType ReflectionType;
        /// <summary>
        /// Java target names gathered by AddType, each kept once.
        /// </summary>
        public static List<string> JavaStdNames = new List<string>();

        /// <summary>
        /// Depth-first: the .txt files of a folder come before those of its subfolders.
        /// </summary>
        static void _allTxtFiles(string dir, List<string> res) {
            foreach (var i in System.IO.Directory.GetFiles(dir, "*.txt")) {
                res.Add(i);
            }
            foreach (var i in System.IO.Directory.GetDirectories(dir)) {
                _allTxtFiles(i, res);
            }
        }


        /// <summary>
        /// Set by Initialize; the SaveAll methods join it with a language folder, so they need
        /// Initialize to have run.
        /// </summary>
        static string BaseDir = null;
        /// <summary>
        /// Static, so loading problems from repeated Initialize calls accumulate.
        /// </summary>
        public static List<SettingsError> Errors = new List<SettingsError>();

        /// <summary>
        /// Returns null for files under three bytes. Only the first byte is tested: 0xEF is taken
        /// as the start of the three-byte UTF-8 byte order mark, which is skipped.
        /// </summary>
        static string _getText(string fname) {
            var dataB = System.IO.File.ReadAllBytes(fname);
            if (dataB == null || dataB.Length < 3) {
                return null;
            }
            int startUTF8 = 0;
            if (dataB[0] == 0xEF) {
                startUTF8 = 3;
            }
            return System.Text.Encoding.UTF8.GetString(dataB, startUTF8, dataB.Length - startUTF8);
        }
        public static void Initialize(string baseDir)
        {
            BaseDir = baseDir;
            List<string> names = new List<string>();
            var checkDir = System.IO.Path.Combine(baseDir, "C#");
            if (!System.IO.Directory.Exists(checkDir)) {
                throw new Exception(string.Format("Directory '{0}' not found", checkDir));
            }
            _allTxtFiles(checkDir, names);
            foreach (var fname in names) {
                var txt = _getText(fname);
                var st = ClassParser.ParseClass(txt, fname);
                AddType(st);
            }
            // Set before linking, so FindType already resolves every loaded type while Link runs.
            m_Ready = true;
            foreach(var st in m_Types) {
                try {
                    st.Link();
                } catch (Exception exc) {
                    Errors.Add(new SettingsError { ClassName = st.Name, Message = exc.Message });
                }
            }


            {
                // The wrapper types are built in code and never added to the registry, so FindType
                // cannot return them.
                SysType r;
                (RefOutArgClassWrapperPy = r = new SysType() { Name = "RefOutArgWrapper" }).AddTarget(TargetLang.Python, "RefOutArgWrapper").IsServiceClass = true;

                var mems = RefOutArgClassWrapperPy.Members;
                {
                    SysMethod m;
                    // The Python and JS wrappers each get one constructor taking a single IsAny
                    // parameter; the Java wrapper instead has a generic parameter T.
                    mems.Add(m = new SysMethod(RefOutArgClassWrapperPy) { Name = ".ctor" });
                    m.AddParameter(new SysMethodParameter() { IsAny = true });
                }

                (RefOutArgClassWrapperJS = r = new SysType() { Name = "RefOutArgWrapper" }).AddTarget(TargetLang.JS, "RefOutArgWrapper").IsServiceClass = true;
                {
                    var mems1 = RefOutArgClassWrapperJS.Members;
                    SysMethod m;
                    mems1.Add(m = new SysMethod(RefOutArgClassWrapperJS) { Name = ".ctor" });
                    m.AddParameter(new SysMethodParameter() { IsAny = true });
                }

                (RefOutArgClassWrapperJava = r = new SysType() { Name = "Outargwrapper" }).AddTarget(TargetLang.Java, "Outargwrapper").IsServiceClass = true;
                RefOutArgClassWrapperJava.GenParams.Add(new GenericParameter("T"));
            }
        }

        static SysType RefOutArgClassWrapperPy;
        static SysType RefOutArgClassWrapperJava;
        static SysType RefOutArgClassWrapperJS;

        static bool m_Ready = false;

        static void AddType(SysType st)
        {
            // Nameless types are dropped: not listed, linked or registered.
            if (st.Name == null)
                return;
            m_Types.Add(st);

            // A dotted name is shortened to its last part and the full name becomes the first
            // alias, e.g. A.B.Foo is registered as Foo and as A.B.Foo; a leading dot (pnt 0)
            // leaves the name unchanged.
            var pnt = st.Name.LastIndexOf('.');
            if (pnt > 0) {
                st.Aliases.Insert(0, st.Name);
                st.Name = st.Name.Substring(pnt + 1);
            }

            // When the short name is taken the aliases are skipped too, and the type stays only in
            // m_Types.
            if (m_StdTypes.ContainsKey(st.Name)) {
                Errors.Add(new SettingsError { ClassName = st.Name, Message = "Dublicate class name: " + st.Name });
                return;
            } else {
                m_StdTypes.Add(st.Name, st);
            }

            foreach(var nm in st.Aliases) {
                // An alias clash is reported, but the remaining aliases are still registered.
                if (m_StdTypes.ContainsKey(nm)) {
                    Errors.Add(new SettingsError { ClassName = st.Name, Message = "Dublicate class name: " + nm });
                } else {
                    m_StdTypes.Add(nm, st);
                }
            }
            {
                // The name from GetTargetName(Java, false) is added only if it has no dot; the one
                // from true is added whenever it differs from it.
                var tgName = st.GetTargetName(TargetLang.Java, false);
                if (tgName != null && tgName.IndexOf('.') < 0 && !JavaStdNames.Contains(tgName)) {
                    JavaStdNames.Add(tgName);
                }
                var tgName2 = st.GetTargetName(TargetLang.Java, true);
                if (tgName2 != tgName && !JavaStdNames.Contains(tgName2)) {
                    JavaStdNames.Add(tgName2);
                }
            }
        }

        public static IType FindType(string name, int gens, List<string> usings)
        {
            // Returns null before Initialize or for a null name. The name is tried as given, then
            // with each using prefix in order, e.g. StringBuilder with usings [System.Text] also
            // tries System.Text.StringBuilder.
            if (!m_Ready || name == null)
                return null;
            SysType st;
            if (m_StdTypes.TryGetValue(name, out st)) {
                return st;
            }
            if (usings != null)
            foreach (var us in usings) {
                if (m_StdTypes.TryGetValue(string.Format("{0}.{1}", us, name), out st)) {
                    return st;
                }
            }

            return null;
        }

        /// <summary>
        /// Writes nam.java with a package line for the namespace before txt, optionally after a
        /// UTF-8 BOM; the path goes into outFiles even when the file is left alone.
        /// </summary>
        static void save(string dir, string nam, string txt, List<string> outFiles, string stdNsTargetName, bool outBom)
        {
            string fName = System.IO.Path.Combine(dir, nam + ".java");
            outFiles.Add(fName);
            var sb = new StringBuilder();
            sb.AppendFormat("package {0};\r\n\r\n", stdNsTargetName);
            sb.Append(txt);
            var resTxt = sb.ToString();

            List<byte> bText = new List<byte>();
            if (outBom) {
                bText.AddRange(Encoding.UTF8.GetPreamble());
            }
            bText.AddRange(Encoding.UTF8.GetBytes(resTxt));
            // An existing file with identical bytes is not rewritten, which keeps its timestamp;
            // any read failure falls through to overwriting it.
            if (System.IO.File.Exists(fName)) {
                try {
                    var myB = System.IO.File.ReadAllBytes(fName);
                    if (myB.Length == bText.Count) {
                        int z = 0;
                        for(; z < myB.Length; z++) {
                            if (myB[z] != bText[z])
                                break;
                        }
                        if (z >= myB.Length)
                            return;
                    }
                } catch (Exception) { }
            }
            System.IO.File.WriteAllBytes(fName, bText.ToArray());
        }

        public static void SaveAllJava(string basePath, List<string> outFiles, string stdNsTargetName, bool outBom)
        {
            var d = basePath;
            // Namespace a.b.c becomes folders basePath/a/b/c, each created if absent; all runtime
            // files go into the last one.
            var nss = stdNsTargetName.Split('.');
            foreach (var pnt in nss) {
                d = System.IO.Path.Combine(d, pnt);
                if (!System.IO.Directory.Exists(d))
                    System.IO.Directory.CreateDirectory(d);
            }

            List<string> fnames = new List<string>();
            var checkDir = System.IO.Path.Combine(SystemHelper.BaseDir, "Java");
            if (!System.IO.Directory.Exists(checkDir)) {
                throw new Exception(string.Format("Directory '{0}' not found", checkDir));
            }
            _allTxtFiles(checkDir, fnames);
            foreach(var f in fnames) {
                // Only the file name is used, so same-named .txt files in different subfolders map
                // to one output path.
                var name = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(f));
                var txt = _getText(f);
                save(d, name, txt, outFiles, stdNsTargetName, outBom);
            }
        }

        public static ValType CreateWrapperType(ValType wt, TargetLang lang)
        {
            // Python and JS each share one non-generic wrapper whatever wt is. Java gets
            // Outargwrapper with wt as its only type argument, marked nullable only when wt is not
            // an array. Other languages get null.
            if (lang == TargetLang.Python) {
                return new ValType(RefOutArgClassWrapperPy);
            }
            if (lang == TargetLang.JS) {
                return new ValType(RefOutArgClassWrapperJS);
            }
            if(lang == TargetLang.Java) {
                var res = new ValType(RefOutArgClassWrapperJava);
                res.GenArgs.Clear();
                res.GenArgs.Add(new GenericArgument(null) {
                    ValTyp = new ValType(wt) { IsNullable = wt.ArrayDim == 0 }
                });
                return res;
            }
            return null;
        }

        public static void SaveAllPython(string basePath, List<string> outFiles, string stdNsTargetName)
        {
            var d = basePath;
            var nss = stdNsTargetName.Split('.');
            foreach (var pnt in nss) {
                d = System.IO.Path.Combine(d, pnt);
                if (!System.IO.Directory.Exists(d))
                    System.IO.Directory.CreateDirectory(d);
                // Each namespace folder also gets an __init__.py, written with a single space only
                // if missing but always listed in outFiles.
                var fn = System.IO.Path.Combine(d, "__init__.py");
                outFiles.Add(fn);
                if (!System.IO.File.Exists(fn)) {
                    System.IO.File.WriteAllBytes(fn, Encoding.UTF8.GetBytes(" "));
                }
            }

            List<string> fnames = new List<string>();
            var checkDir = System.IO.Path.Combine(SystemHelper.BaseDir, "Python");
            if(!System.IO.Directory.Exists(checkDir)) {
                throw new Exception(string.Format("Directory '{0}' not found", checkDir));
            }
            _allTxtFiles(checkDir, fnames);
            foreach(var f in fnames) {
                var txt = _getText(f);
                // Runtime sources import from "velravex."; this retargets those imports to the
                // chosen namespace.
                txt = txt.Replace("from velravex.", string.Format("from {0}.", stdNsTargetName));
                var name = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(f));
                var fout = System.IO.Path.Combine(d, name + ".py");
                outFiles.Add(fout);
                // Python, JS and Rust files are always rewritten, with no BOM and no comparison
                // against existing content.
                System.IO.File.WriteAllBytes(fout, Encoding.UTF8.GetBytes(txt));
            }
        }

        public static void SaveAllPHP(string basePath, List<string> outFiles, string stdNsTargetName)
        {
            var d = basePath;
            var nss = stdNsTargetName.Split('.');
            foreach (var pnt in nss) {
                d = System.IO.Path.Combine(d, pnt);
                if (!System.IO.Directory.Exists(d))
                    System.IO.Directory.CreateDirectory(d);
            }

            List<string> fnames = new List<string>();
            var checkDir = System.IO.Path.Combine(SystemHelper.BaseDir, "PHP");
            if (!System.IO.Directory.Exists(checkDir)) {
                throw new Exception(string.Format("Directory '{0}' not found", checkDir));
            }
            _allTxtFiles(checkDir, fnames);
            foreach (var f in fnames) {
                var txt = _getText(f);
                // A require_once path starting with velravex gets the namespace with dots turned
                // into backslashes, e.g. namespace a.b turns velravex into a\b.
                if (txt.Contains("require_once(\"velravex")) {
                    txt = txt.Replace("require_once(\"velravex", "require_once(\"" + stdNsTargetName.Replace('.', '\\'));
                }

                var name = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(f));
                var fout = System.IO.Path.Combine(d, name + ".php");
                outFiles.Add(fout);
                // Each file body is enclosed between an opening <?php line and a closing ?>.
                System.IO.File.WriteAllBytes(fout, Encoding.UTF8.GetBytes("<?php\r\n" + txt + "\r\n?>"));
            }
        }


        public static void SaveAllJS(string basePath, List<string> outFiles, string stdNsTargetName)
        {
            var d = basePath;
            var nss = stdNsTargetName.Split('.');
            foreach (var pnt in nss) {
                d = System.IO.Path.Combine(d, pnt);
                if (!System.IO.Directory.Exists(d))
                    System.IO.Directory.CreateDirectory(d);
            }

            List<string> fnames = new List<string>();
            var checkDir = System.IO.Path.Combine(SystemHelper.BaseDir, "JS");
            if (!System.IO.Directory.Exists(checkDir)) {
                throw new Exception(string.Format("Directory '{0}' not found", checkDir));
            }
            _allTxtFiles(checkDir, fnames);
            foreach (var f in fnames) {
                var txt = _getText(f);

                var name = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(f));
                var fout = System.IO.Path.Combine(d, name + ".js");
                outFiles.Add(fout);
                // JS runtime sources are copied without any rewriting.
                System.IO.File.WriteAllBytes(fout, Encoding.UTF8.GetBytes(txt));
            }
        }

        public static void SaveAllRust(string basePath, List<string> outFiles, string stdNsTargetName)
        {
            var d = basePath;
            var nss = stdNsTargetName.Split('.');
            foreach (var pnt in nss) {
                d = System.IO.Path.Combine(d, pnt);
                if (!System.IO.Directory.Exists(d))
                    System.IO.Directory.CreateDirectory(d);
            }

            List<string> fnames = new List<string>();
            var checkDir = System.IO.Path.Combine(SystemHelper.BaseDir, "Rust");
            if (!System.IO.Directory.Exists(checkDir)) {
                throw new Exception(string.Format("Directory '{0}' not found", checkDir));
            }
            _allTxtFiles(checkDir, fnames);
            foreach (var f in fnames) {
                var txt = _getText(f);

                // Runtime sources refer to "velravex::" paths; these are rewritten only when the
                // namespace differs.
                if (stdNsTargetName != "velravex") {
                    txt = txt.Replace("velravex::", stdNsTargetName + "::");
                }

                var name = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(f));
                var fout = System.IO.Path.Combine(d, name + ".rs");
                outFiles.Add(fout);
                System.IO.File.WriteAllBytes(fout, Encoding.UTF8.GetBytes(txt));
            }
        }

        public static void OutHtmlInfo(StringBuilder res)
        {
            // All loaded types, including ones whose names clashed, are passed along with the five
            // non-C# targets.
            List<TargetLang> targets = new List<TargetLang> { 
                TargetLang.Java, TargetLang.Python, TargetLang.PHP, TargetLang.JS, TargetLang.Rust
            };
            OutHtmlHelper.Out(res, m_Types, targets);
        }
    }
}
