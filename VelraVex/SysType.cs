using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelraVex
{
    /// <summary>
    /// реализация интерфейса IType для системных (встроенных) типов.
    /// </summary>
    class SysType : SType, IType, ICanHasGenericParams
    {
        /// <summary>
        /// тип- структура, класс или интерфейс.
        /// </summary>
        public TypeKind Typ { get; set; }

        /// <summary>
        /// системный тип или пользовательский.
        /// </summary>
        public bool IsSystem { get { return true; } }

        List<ValType> m_Basetypes = new List<ValType>();
        /// <summary>
        /// список предков типа (базовых типов и интерфейсов).
        /// </summary>
        public List<ValType> Basetypes { get { return this.m_Basetypes; } }

        List<IMember> m_Members = new List<IMember>();
        /// <summary>
        /// список членов типа. 
        /// Каждый член является экземпляром типа, реализующего интерфейс IMember.
        /// </summary>
        public List<IMember> Members { get { return this.m_Members; } }

        /// <summary>
        /// Marks a static type; nothing in this class reads or sets it.
        /// </summary>
        public bool IsStatic;

        /// <summary>
        /// вывод диагностики экземпляра типа.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            System.Text.StringBuilder res = new System.Text.StringBuilder();
            res.AppendFormat("{0} {1}", this.Typ.ToString().ToLower(), Name);
            if (m_GenParams.Count>0)
            {
                res.Append("<");
                for (int i=0; i<m_GenParams.Count; i++)
                {
                    if (i > 0) res.Append(",");
                    res.Append(m_GenParams[i]);
                }
                res.Append(">");
            }

            if (m_Basetypes.Count > 0)
            {
                // A single base of "object" is implied for every type and left out of the output,
                // so "class Foo : object" prints as "class Foo".
                if (m_Basetypes.Count != 1 || !m_Basetypes[0].IsSystemName("object"))
                {
                    res.Append(" : ");
                    for (int i = 0; i < m_Basetypes.Count; i++)
                    {
                        if (i > 0) res.Append(", ");
                        res.Append(m_Basetypes[i]);
                    }
                }
            }
            
            return res.ToString();
        }

        public IVariable FindVar(string name)
        {
            return TypeHelper.FindVar(this, name);
        }

        /// <summary>
        /// список обобщенных параметров типа.
        /// </summary>
        List<GenericParameter> m_GenParams = new List<GenericParameter>();
        public List<GenericParameter> GenParams { get { return this.m_GenParams; } }

        /// <summary>
        /// найти обобщенный параметр типа по имени.
        /// </summary>
        /// <param name="name">имя параметра.</param>
        /// <returns></returns>
        public GenericParameter FindGenParam(string name)
        {
            // Returns the first parameter whose name matches exactly (case-sensitive), or null
            // when none does.
            foreach (var gp in m_GenParams) if (gp.Name == name) return gp;
            return null;
        }

        /// <summary>
        /// синонимы обозначений типа - списки ключей пространств имен через точку. 
        /// </summary>
        public List<string> Aliases = new List<string>();

        /// <summary>
        /// таблица соответсвия типа типам в языках-целях.
        /// </summary>
        public Dictionary<TargetLang, SysTypeTarget> Targets = new Dictionary<TargetLang, SysTypeTarget>();
        public string Name { get; set; }
        public bool IsDictionary { get; set; }
        public int AlwaysGenericCount { get; set; }
        public ValType ArrayItemType { get; set; }
        public ValType RedirectToType { get; set; }

        /// <summary>
        /// привязка.
        /// </summary>
        public void Link()
        {
            // Every member must be a SysMember; any other IMember makes the cast yield null and
            // the call throw.
            foreach (var mem in this.Members)
            {
                ((mem as SysMember)).Link();
            }
            
            // Adds an "object" base on each call, so calling Link twice on the same type adds it
            // twice.
            if (this.Name != "object") Basetypes.Add(new ValType("object"));

            // Each base, generic constraint, array item type and redirect must resolve; the first
            // that stays unlinked aborts linking with an exception naming it.
            foreach (var vt in this.Basetypes)
            {
                vt.Link();
                if (vt.IsUnlinked)
                    throw new Exception(
                        String.Format("Can't link '{0}'", vt.BaseName)
                    );
            }
            foreach (var genpar in this.GenParams)
            {
                foreach (var whre in genpar.Wheres)
                {
                    whre.Link();
                   if (whre.IsUnlinked)
                       throw new Exception(
                           String.Format("Can't link '{0}'", whre.BaseName)
                       );
                }
            }

            if (ArrayItemType != null)
            {
                ArrayItemType.Link();
                if (ArrayItemType.IsUnlinked)
                    throw new Exception(
                        String.Format("Can't link '{0}'", ArrayItemType.BaseName)
                    );
            }
            if (RedirectToType != null)
            {
                RedirectToType.Link();
                if (RedirectToType.IsUnlinked)
                    throw new Exception(
                        String.Format("Can't link '{0}'", RedirectToType.BaseName)
                    );
            }
        }

        /// <summary>
        /// получить имя, под которым встречается данный тип в указанном языке-цели.
        /// </summary>
        /// <param name="lang">язык-цель.</param>
        /// <param name="isNullable">тип является nullable-типом и необходимо найти имя его боксинг-аналога.</param>
        /// <returns></returns>
        public string GetTargetName(TargetLang lang, bool isNullable)
        {
            if (this.Targets.ContainsKey(lang))
            {
                // For nullable use, the boxing name is preferred when set; otherwise the plain
                // target name is used, as for a reference type.
                if (isNullable)
                    return this.Targets[lang].TargetBoxingName ?? this.Targets[lang].TargetName;
                else
                    return this.Targets[lang].TargetName;
            }
            else if (lang == TargetLang.CSharp)
            {
                return Name;
            }
            else
                return null;
        }

        public string GetTargetWarning(TargetLang lng)
        {
            if (this.Targets.ContainsKey(lng))
            {
                return this.Targets[lng].Warning;
            }
            return null;
        }

        public string GetTargetError(TargetLang lng)
        {
            if (this.Targets.ContainsKey(lng))
            {
                return this.Targets[lng].Error;
            }
            return null;
        }

        public bool IsIgnorable(TargetLang lng)
        {
            SysTypeTarget st;
            // A type with no entry for the language is not ignorable.
            if (!this.Targets.TryGetValue(lng, out st)) return false;
            return st.Ignore;
        }

        /// <summary>
        /// добавление в таблицу сответствия типов типа в языках-целях.
        /// </summary>
        /// <param name="lang">язык-цель.</param>
        /// <param name="name">соответствующий типу тип в языке-цели.</param>
        /// <param name="target">целевая информация.</param>
        public SysTypeTarget AddTarget(TargetLang lang, string name, SysTypeTarget target = null)
        {
            // A caller-supplied target keeps its own TargetName and only gets the name when it has
            // none.
            if (target == null)
                target = new SysTypeTarget(this, lang, name);
            else if (target.TargetName == null)
                target.TargetName = name;
            // A later call for the same language replaces the earlier target.
            if (!this.Targets.ContainsKey(lang))
                this.Targets.Add(lang, target);
            else
                this.Targets[lang] = target;
            return target;
        }

        public SysTypeTarget GetTarget(TargetLang lang)
        {
            if (!this.Targets.ContainsKey(lang)) return null;
            return this.Targets[lang];
        }

        /// <summary>
        /// добавляет к результату подключение библиотеки для типа.
        /// </summary>
        /// <param name="pars"></param>
        public void AddLib(GenParams pars)
        {
            if (pars.Lang == TargetLang.CSharp)
            {
                for (int i=0; i<Aliases.Count; i++)
                {
                    String al = Aliases[i];
                    int pos = al.LastIndexOf('.');
                    // pos > 0 skips aliases with no dot or a leading dot;
                    // "System.Text.StringBuilder" adds library "System.Text".
                    if (pos > 0)
                        pars.AddLib(al.Substring(0, pos));
                }
            }
            else
            {
                SysTypeTarget sur = GetTarget(pars.Lang);
                if (sur == null) return;
                // An explicit Lib wins; only Python falls back to the dotted prefix of the target
                // name, e.g. "a.b.C" adds "a.b".
                if (sur.Lib != null)
                    pars.AddLib(sur.Lib);
                else if (sur.TargetName != null)
                {
                    if (pars.Lang == TargetLang.Python)
                    {
                        int pos = sur.TargetName.LastIndexOf('.');
                        if (pos > 0)
                            pars.AddLib(sur.TargetName.Substring(0, pos));
                    }
                }
                    
            }
        }

        public SysMethod FindMethod(string name, int parsCount = -1)
        {
            foreach (var mem in this.Members)
            {
                if (mem is SysMethod)
                {
                    var m = mem as SysMethod;
                    // parsCount below zero matches any arity and returns the first method with
                    // that name.
                    if (m.Name == name && (m.ParamsCount==parsCount || parsCount<0)) return m;
                }
                else if (mem is SysProperty)
                {
                    var p = mem as SysProperty;
                    // A property getter matches when parsCount is 0 or negative, and a setter when
                    // it is 1 or less, since a setter takes one value.
                    if (parsCount <= 0 && p.GetMethod is SysMethod && p.GetMethod.Name == name)
                        return p.GetMethod as SysMethod;
                    if (parsCount <= 1 && p.SetMethod is SysMethod && p.SetMethod.Name == name)
                        return p.SetMethod as SysMethod;
                }
            }
            return null;
        }

        public void GenerateRef(StringBuilder res, GenParams pars)
        {
            GenerateRefFromValType(null, res, pars);
        }
        public void GenerateRefFromValType(ValType vt, StringBuilder res, GenParams pars)
        {
            SysTypeTarget target = null;
            // For Rust, generics holding primitives or references use the Rustprim or Rustref
            // mapping; when that mapping is missing the plain Rust one is used below.
            if (pars.Lang==TargetLang.Rust && vt != null)
            {
                if (vt.HasGenWithPrim)
                {
                    target = this.GetTarget(TargetLang.Rustprim);
                }
                else if (vt.HasGenWithRef)
                {
                    target = this.GetTarget(TargetLang.Rustref);
                }
            }
            if (pars.Lang == TargetLang.CSharp)
            {
                if (pars.DocIdentity != null) pars.OutHilightSpan(res);
                res.Append(this.Name);
                if (pars.DocIdentity != null) res.Append("</span>");
                this.AddLib(pars);
            }
            else
            {
                if (target == null) target = this.GetTarget(pars.Lang);
                if (target == null)
                {
                    // An unmapped type is written into the output as an ERROR marker so that
                    // translation still goes on.
                    res.AppendFormat(" ERROR(type={0})", this.Name);
                }
                else
                {
                    string tname = target.TargetName;
                    if (vt != null && vt.IsNullable && target.TargetBoxingName != null)
                        tname = target.TargetBoxingName;

                    if (target.IsServiceClass)
                    {
                        if (pars.Lang == TargetLang.Java)
                        {
                            // Java service classes are qualified with the standard namespace,
                            // giving "<StdNsTargetName>.<name>".
                            tname = String.Format("{0}.{1}", pars.StdNsTargetName, tname);
                        }
                        else if (pars.Lang == TargetLang.Rust && tname == "IStream")
                        {
                            // A stream held by value is a boxed trait object.
                            tname = vt != null && !vt.IsRustRef ? "Box<dyn " + tname + ">" : "dyn " + tname;
                        }
                    }
                    if (pars.Lang==TargetLang.Java)
                    {
                        // Java Class and ConstructorInfo references get a wildcard argument:
                        // "Class<?>".
                        if (target.TargetName == "Class" || this.Name == "ConstructorInfo")
                            tname += "<?>";
                    }

                    bool isReader = false;
                    if (tname=="java.io.StringReader" || tname=="java.io.FileReader")
                    {
                        // Outside a new-expression, a Java reader variable is declared as
                        // BufferedReader, and the reader's own name is not written.
                        if (!pars.InNew && pars.Lang == TargetLang.Java)
                        {
                            res.Append("java.io.BufferedReader");
                            isReader = true;
                        }
                    }

                    if (!isReader)
                    {
                        if (pars.DocIdentity != null) pars.OutHilightSpan(res);

                        ValType vitem = null;
                        if (vt != null && pars.Lang == TargetLang.Python)
                            vitem = vt.GetArrayItemType();
                        // In Python, an array whose item type is the standard byte is written as
                        // bytearray instead of its mapped name.
                        if (vitem != null && vitem.IsStdByte)
                            res.Append("bytearray");
                        else
                            res.Append(tname);

                        if (pars.DocIdentity != null) res.Append("</span>");
                    }

                    // Only Python, JS and PHP add a library for a type reference here.
                    if (pars.Lang == TargetLang.Python || pars.Lang == TargetLang.JS || pars.Lang == TargetLang.PHP)
                    {
                        this.AddLib(pars);
                    }
                }
            }
        }

    }

    /// <summary>
    /// таблица соответсвия типа типу в языке-цели.
    /// </summary>
    class SysTypeTarget
    {
        /// <summary>
        /// тип, таблицу целевого типа которого представляет данный объект.
        /// </summary>
        public SysType Owner;

        /// <summary>
        /// язык-цель.
        /// </summary>
        public TargetLang Lang;

        /// <summary>
        /// необходимо игнорировать обработку типа.
        /// </summary>
        public bool Ignore;

        /// <summary>
        /// соответствующий тип в языке-цели.
        /// </summary>
        public string TargetName;

        /// <summary>
        /// если для типа существует отличия в ссылочном и непосредственном применении, как например для int,
        /// то соответствующий тип в языке-цели ссылочных типов.
        /// </summary>
        public string TargetBoxingName;

        /// <summary>
        /// комментарий в терминах генерируемого в html результата.
        /// </summary>
        public string HtmlComment;

        /// <summary>
        /// предупреждение о том, что необходимо проверить работоспособность транслированного кода.
        /// </summary>
        public string Warning;

        /// <summary>
        /// ошибка трансляции.
        /// </summary>
        public string Error;

        /// <summary>
        /// библиотека, которую необходимо подключить для использования данного типа.
        /// </summary>
        public string Lib;

        /// <summary>
        /// тип является встроенным классом - его имя требует учета в методах, чтобы не трансформировались.
        /// </summary>
        public bool IsServiceClass;

        /// <summary>
        /// конструктор.
        /// </summary>
        /// <param name="own">тип, таблицу целевого типа которого представляет данный объект.</param>
        /// <param name="lang">язык-цель.</param>
        /// <param name="name">соответствующий тип в языке-цели.</param>
        public SysTypeTarget(SysType own, TargetLang lang, string name = null)
        {
            Owner = own;
            Lang = lang;

            // "ignore" or "ignored" marks the type as ignored and leaves TargetName null.
            if (name == "ignore" || name == "ignored")
            {
                Ignore = true;
                return;
            }

            TargetName = name;
        }

        public override string ToString()
        {
            return String.Format("{0}: {1}", this.Lang, (TargetName??"?"));
        }
    }

    class SysField : SysMember, SMemberField, IMemberField
    {
        /// <summary>
        /// конструктор.
        /// </summary>
        /// <param name="own">тип, член которого является данный экземпляр поля.</param>
        public SysField(SysType own)
            :base(own)
        {
            this.OwnerType = own;

            SysCSharpTargetField cs = new SysCSharpTargetField(this);
            // Every field starts with a C# target, so C# references always resolve unless it is
            // replaced through AddTarget.
            Targets.Add(TargetLang.CSharp, cs);
        }

        /// <summary>
        /// поле является константой-значением перечисления.
        /// </summary>
        public bool IsEnumItem
        {
            get 
            {
                return this.OwnerType != null && this.OwnerType.Typ == TypeKind.Enum;
            }
        }

        /// <summary>
        /// поле назначается в качестве объекта-блокировки.
        /// </summary>
        public bool IsLockObj 
        { 
            get 
            { 
                return false; 
            } 
            set 
            { 
                
            } 
        }

        /// <summary>
        /// поле является константой.
        /// </summary>
        public bool IsReadOnly 
        { 
            get 
            { 
                return false; 
            } 
        }
        
        /// <summary>
        /// имя поля.
        /// </summary>
        public string Name { get; set; }

        public Dictionary<TargetLang, ITargetField> Targets = new Dictionary<TargetLang,ITargetField>();

        /// <summary>
        /// значение тега.
        /// </summary>
        public object Tag { get; set; } //Expression

        public ITargetField GetTarget(TargetLang lang)
        {
            if (!this.Targets.ContainsKey(lang)) return null;
            return this.Targets[lang];
        }

        public void AddTarget(ITargetField target, TargetLang lang)
        {
            // A null target is dropped and the existing mapping for the language stays.
            if (target == null) return;
            if (this.Targets.ContainsKey(lang))
                this.Targets.Remove(lang);
            this.Targets.Add(lang, target);
        }

        /// <summary>
        /// вывод диагностики экземпляра поля.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            System.Text.StringBuilder res = new System.Text.StringBuilder();
            res.AppendFormat("{0} {1}", this.ValTyp, this.Name);
            return res.ToString();
        }

        public virtual void GenerateRef(StringBuilder res, GenParams pars, IExpression lval)
        {
            ITargetField tf;
            // A field with no target for the language writes an ERROR marker into the output.
            if (!this.Targets.TryGetValue(pars.Lang, out tf))
            {
                res.Append("ERROR (Field name = null) ");
                return;
            }
            if (tf is SysTemplateTarget)
            {
                (tf as SysTemplateTarget).GenerateCall(res, pars, lval, m_EmptyExps, m_EmptyGens);
            }
            else if (tf is SysCSharpTargetField)
            {
                (tf as SysCSharpTargetField).GenerateCall(res, pars);
            }
        }

        /// <summary>
        /// выражение для инициализации значения по умолчанию.
        /// пока константа не имеет значения, возвращается null.
        /// </summary>
        public IExpression DefaultVal { get { return null; } }

        /// <summary>
        /// поле допускает знаковое переполнение.
        /// </summary>
        public bool CanSignedOverflow
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Shared empty lists stand for the arguments and generics of a field access; they must not
        /// be changed.
        /// </summary>
        static List<IExpression> m_EmptyExps = new List<IExpression>();
        static List<GenericArgument> m_EmptyGens = new List<GenericArgument>();
    }
}
