namespace VelraVex
{
    /// <summary>
    /// A method parameter as seen by the code generator: it keeps the declared type, modifier
    /// flags, an optional default value and the source and target names, then writes itself out in
    /// the syntax of the chosen target language.
    /// </summary>
    public class MethodParameter : IMethodParameter, IVariable
    {
        private ValType m_ValTyp;

        /// <summary>
        /// Holds the default value's source text until DoBeforeSecondStep parses it into Default.
        /// </summary>
        public IUnparsedData UnparsedData;
        public Expression Default;
        public MemberModifier Modifs;

        public MethodParameter()
        {
        }

        /// <summary>
        /// A null typ leaves ValTyp null, and arrdim is then dropped as well.
        /// </summary>
        public MethodParameter(string typ, int arrdim = 0)
        {
            if (typ != null)
            {
                m_ValTyp = new ValType(typ);
                m_ValTyp.ArrayDim = arrdim;
            }
        }

        #region IVariable Members

        public ValType ValTyp { get { return m_ValTyp; } set { m_ValTyp = value; } }

        public string Name { get; set; }
        public string TargetName { get; set; }

        public object Tag { get; set; }

        #endregion

        public IExpression DefaultVal
        {
            get
            {
                return Default;
            }
        }

        public bool IsParams { get; set; }

        public bool IsThis { get; set; }

        public bool IsAny { get { return false; } }

        public bool IsAnyOne { get { return false; } }

        public ModifyMode ModifyInstance { get; set; }

        /// <summary>
        /// Tested as a bit flag, so this stays true even when Modifs carries other flags alongside
        /// Ref.
        /// </summary>
        public bool IsRef { get { return 0 != ((int)Modifs & (int)MemberModifier.Ref); } }

        public bool IsOut { get { return 0 != ((int)Modifs & (int)MemberModifier.Out); } }

        public bool HasDefault { get { return Default != null; } }

        /// <summary>
        /// Default is filled from UnparsedData only here, so DoSecondStep sees the parsed default
        /// only if this has run first; UnparsedData is cleared afterwards so a second call does not
        /// parse it again.
        /// </summary>
        public void DoBeforeSecondStep(StructNode own)
        {
            if (ValTyp != null)
                ValTyp.Link(own);
            if (UnparsedData != null)
            {
                Default = UnparsedData.ParseExpression(own);
                UnparsedData = null;
            }
        }

        public void DoSecondStep(IStructNode it)
        {
            // A Rust reference kind is chosen only while it is still Default, so a kind set
            // earlier is kept. For example, an int parameter without ref or out is a standard
            // primitive and gets Box, and a Stream, or a type whose first base type is Stream,
            // gets RawPointerToPointer.
            if (it.Lang == TargetLang.Rust && ValTyp != null && ValTyp.RustTyp == RustRefType.Default)
            {
                if (this.IsOut || IsRef)
                    ValTyp.RustTyp = RustRefType.Box;
                else if (ValTyp.IsEnum || ValTyp.IsPsevdoEnum || ValTyp.IsStdPrimitive)
                    ValTyp.RustTyp = RustRefType.Box;
                else if (ValTyp.IsSystemName("Stream") || (ValTyp.Real != null && ValTyp.Real.Basetypes.Count > 0 && ValTyp.Real.Basetypes[0].IsSystemName("Stream")))
                    ValTyp.RustTyp = RustRefType.RawPointerToPointer;
                else
                    ValTyp.RustTyp = RustRefType.RawPointer;
            }
            if (Default != null)
            {
                // A default whose type differs from the parameter's type is wrapped in a
                // conversion to the parameter type, and the result of Correct replaces it.
                if (!ValType.IsEquals(Default.ValTyp, ValTyp))
                {
                    Default = new ExpressionTotype(ValTyp, Default).Correct(it);
                }
            }
            if (ValTyp != null)
                ValTyp.CheckCorrect(it);
        }

        // [ref] type name [= _default]
        public override string ToString()
        {
            var res = new System.Text.StringBuilder();
            // The modifier is printed only when Modifs equals exactly Ref or Out.
            if (Modifs == MemberModifier.Ref || Modifs == MemberModifier.Out)
                res.AppendFormat("{0} ", Modifs);

            if (ModifyInstance == ModifyMode.Modif)
                res.Append("mut ");

            res.AppendFormat("{0} {1}", ValTyp, Name);

            if (Default != null)
                res.AppendFormat("={0}", Default);
            return res.ToString();
        }

        public void Generate(System.Text.StringBuilder res, GenParams pars)
        {
            // Rust output is always "mut name : type"; no default value and no ref or out marker
            // is written.
            if (pars.Lang == TargetLang.Rust)
            {
                res.AppendFormat("mut ");
                res.AppendFormat("{0}", TargetName);
                res.AppendFormat(" : ");
                ValTyp.Generate(res, pars);
            }
            else if (pars.Lang == TargetLang.JS || pars.Lang == TargetLang.PHP)
            {
                if (IsParams)
                    res.Append("...");
                // PHP takes by reference any out or ref parameter and any type that
                // IsReferenceForPhp reports, but never a variadic one.
                if (pars.Lang == TargetLang.PHP && !IsParams && (IsOut || IsRef || (ValTyp != null && ValTyp.IsReferenceForPhp)))
                    res.Append("&");
                res.AppendFormat("{0}", TargetName);
                if (Default != null)
                {
                    // In PHP, a default that is neither a constant nor a type conversion is
                    // written as NULL instead of its expression.
                    if (pars.Lang == TargetLang.PHP && !(Default is ExpressionConstant) && !(Default is ExpressionTotype))
                        res.Append(" = NULL");
                    else
                    {
                        res.Append(" = ");
                        Default.Generate(res, pars);
                    }
                }
            }
            else if (pars.Lang == TargetLang.CSharp)
            {
                // The C# form keeps the order params, ref, out, type, name, default, and leaves
                // the name out when Name is null.
                if (IsParams)
                    res.Append("params ");
                if (IsRef)
                    res.Append("ref ");
                if (IsOut)
                    res.Append("out ");
                ValTyp.Generate(res, pars);
                if (Name != null)
                    res.AppendFormat(" {0}", Name);
                if (Default != null)
                {
                    res.Append(" = ");
                    Default.Generate(res, pars);
                }
            }
            else
            {
                if (IsOut || IsRef)
                {
                    if (ValTyp != null && (ValTyp.Real != null || ValTyp.RealGenParam != null))
                    {
                        // A by-ref or out parameter whose type resolves to a real declaration or a
                        // generic parameter is wrapped in the standard namespace's Outargwrapper, so callers read and
                        // write it through .value.
                        res.AppendFormat("{0}.Outargwrapper<", pars.StdNsTargetName);
                        (new ValType(ValTyp) { IsNullable = ValTyp.ArrayDim == 0 }).Generate(res, new GenParams(pars));
                        res.Append('>');
                    }
                    else
                    {
                        if (ValTyp != null)
                        {
                            // A variadic one-dimensional array is written as its element type
                            // followed by "...": the dimension is set to 0 just for the type's
                            // output and then restored, because later uses of ValTyp need it. For
                            // example, a params int[] is written as the int type followed by
                            // "...".
                            if (IsParams && ValTyp.ArrayDim == 1)
                            {
                                var arr = ValTyp.ArrayDim;
                                ValTyp.ArrayDim = 0;
                                ValTyp.Generate(res, pars);
                                ValTyp.ArrayDim = arr;
                                res.Append("...");
                            }
                            else
                            {
                                ValTyp.Generate(res, pars);
                            }
                        }
                        else
                            res.Append(" [ERROR: ValTyp == null]");
                    }
                }
                else
                {
                    if (ValTyp != null)
                    {
                        if (IsParams && ValTyp.ArrayDim == 1)
                        {
                            var arr = ValTyp.ArrayDim;
                            ValTyp.ArrayDim = 0;
                            ValTyp.Generate(res, pars);
                            ValTyp.ArrayDim = arr;
                            res.Append("...");
                        }
                        else
                        {
                            ValTyp.Generate(res, pars);
                        }
                    }
                    else
                        res.Append(" [ERROR: ValTyp == null]");
                }
                // In this branch the target name comes after the type, with a single space between
                // them.
                res.AppendFormat(" {0}", TargetName);
            }
        }

        public void GenerateRef(System.Text.StringBuilder res, GenParams pars, IExpression lval)
        {
            res.Append(TargetName);
            // This must mirror the wrapping in Generate: every language not listed
            // here reach a ref or out argument through its .value field, while PHP, Rust and C#
            // pass the variable itself.
            if ((IsRef || IsOut) && pars.Lang != TargetLang.PHP && pars.Lang != TargetLang.Rust && pars.Lang != TargetLang.CSharp)
                res.Append(".value");
        }

        /// <summary>
        /// The match is an exact, case-sensitive comparison with the source Name, not with
        /// TargetName; a parameter matches only its own name and looks no further.
        /// </summary>
        public IVariable FindVar(string name)
        {
            if (name == Name)
                return this;
            return null;
        }
    }
}
