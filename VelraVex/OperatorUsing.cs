/*
 * Models a resource statement: a list of items plus an optional body block. Each item is either a
 * newly declared variable or an existing expression, with an optional initializer. Analysis
 * overrides visit the items' expressions and initializers before recursing into the body.
 * GetExceptions also collects the parameterless Dispose methods of the item types. Generate emits
 * the construct for each target language: a native resource statement for C# and Java when the
 * first item has an initializer, and otherwise try/finally with explicit disposal (always for JS).
 * Python gets nested with blocks, and PHP a braced block with disposal calls appended.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
    public class OperatorUsing : Operator, ICanHasVariables
    {
        #region Fields & initialization

        private Block m_Body;

        public OperatorUsing(StructNode own)
            : base(own)
        {
        }

        /// <summary>
        /// One resource. Var0 is a declared variable; Var1 is an existing expression, used when
        /// Var0 is null. Init is the value assigned to it, if any.
        /// </summary>
        public class UsingItem
        {
            public OperatorVar Var0;
            public Expression Var1;
            public Expression Init;
        }

        /// <summary>
        /// Items should be added here so a declared variable gets this statement as its parent;
        /// adding to Items directly skips that.
        /// </summary>
        public void AddItem(UsingItem ui)
        {
            this.Items.Add(ui);
            if (ui.Var0 != null)
                ui.Var0.Parent = this;
        }
        /// <summary>
        /// List order matters: C#/Java emit items in this order, while the JS and PHP branches
        /// dispose them in reverse.
        /// </summary>
        List<UsingItem> Items = new List<UsingItem>();

        public Block Body
        {
            get
            {
                return m_Body;
            }
            set
            {
                // Assigns and tests in one expression: a non-null body is re-parented to this
                // operator, and null simply clears it.
                if ((m_Body = value) != null)
                    m_Body.Parent = this;
            }
        }

        /// <summary>
        /// Only declared variables are in scope; Var1 expressions never resolve as names. With
        /// repeated names, the first item wins.
        /// </summary>
        public IVariable FindVar(string name)
        {
            foreach (var v in Items)
                if (v.Var0 != null && v.Var0.Name == name)
                    return v.Var0;
            return null;
        }
        #endregion

        #region Virtual functions

        /// <summary>
        /// Only the body is reported as a child; item expressions are not returned here.
        /// </summary>
        public override List<StructNode> GetChildren()
        {
            var res = new List<StructNode>();
            if (Body != null)
                res.Add(Body);
            return res;
        }

        /// <summary>
        /// Both flags forward the body's answer, and are false when there is no body.
        /// </summary>
        public override bool HasContinue
        {
            get
            {
                if (Body != null && Body.HasContinue) return true;
                return false;
            }
        }
        public override bool HasBreak
        {
            get
            {
                if (Body != null && Body.HasBreak) return true;
                return false;
            }
        }

        /// <summary>
        /// True if any initializer or the body can change e. Var1 expressions are not checked.
        /// </summary>
        public override bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
        {
            foreach (var v in Items)
            {
                if (v.Init != null && v.Init.CanChangeValueOf(e, stack))
                    return true;
            }
            if (Body != null && Body.CanChangeValueOf(e, stack))
                return true;
            return false;
        }

        /// <summary>
        /// The base call adds this operator, then every operator nested in the body is added.
        /// </summary>
        public override void GetAllOperators(List<Operator> ops)
        {
            base.GetAllOperators(ops);
            if (Body != null)
                Body.GetAllOperators(ops);
        }


        /// <summary>
        /// This and the next two collectors share a pattern: for each item, visit Var1 then Init,
        /// skipping nulls, and finally the body. Var0 is not visited.
        /// </summary>
        public override void GetScriptImportTypes(List<UType> res, IStructNode it)
        {
            foreach (var v in Items)
            {
                if (v.Var1 != null)
                    v.Var1.GetScriptImportTypes(res, it);
                if (v.Init != null)
                    v.Init.GetScriptImportTypes(res, it);
            }
            if (Body != null)
                Body.GetScriptImportTypes(res, it);
        }

        public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
        {
            foreach (var v in Items)
            {
                if (v.Var1 != null)
                    v.Var1.GetTypesAndMembers(res);
                if (v.Init != null)
                    v.Init.GetTypesAndMembers(res);
            }
            if (Body != null)
                Body.GetTypesAndMembers(res);
        }

        public override void GetAllExpressions(List<Expression> res)
        {
            foreach (var v in Items)
            {
                if (v.Var1 != null)
                    v.Var1.GetAllExpressions(res);
                if (v.Init != null)
                    v.Init.GetAllExpressions(res);
            }
            if (Body != null)
                Body.GetAllExpressions(res);
        }

        /// <summary>
        /// Resolved Exception type, shared by all instances and filled lazily by GetExceptions. If
        /// linking yields null, resolution is retried on the next call.
        /// </summary>
        static IType m_Exception;

        /// <summary>
        /// For each item with an initializer, adds that initializer's exceptions and then the
        /// general Exception type once. Every item also contributes its type's parameterless
        /// Dispose methods to mem, without duplicates. The body is processed last.
        /// </summary>
        public override void GetExceptions(List<IType> res, List<IMemberMethod> mem)
        {
            foreach (var it in Items)
            {
                if (it.Init != null)
                {
                    it.Init.GetExceptions(res, mem);

                    if (m_Exception == null)
                    {
                        // A type reference is built by name and linked with no context node; its
                        // Real is the resolved type, and may be null.
                        var enn = new ValType("Exception");
                        enn.Link(null);
                        m_Exception = enn.Real;

                    }
                    if (m_Exception != null && !res.Contains(m_Exception))
                        res.Add(m_Exception);
                }

                // The type searched for Dispose comes from the declared variable if present, else
                // from the expression.
                ValType retVT = null;
                if (it.Var0 != null)
                    retVT = it.Var0.ValTyp;
                else if (it.Var1 != null)
                    retVT = it.Var1.ValTyp;

                if (retVT != null && retVT.Real != null)
                    foreach (var m in retVT.Real.Members)
                    {
                        if (m is IMemberMethod)
                        {
                            var mm = m as IMemberMethod;
                            // Only a method named Dispose with zero parameters matches; overloads
                            // that take parameters are ignored.
                            if (mm.Name == "Dispose" && mm.ParamsCount == 0 && !mem.Contains(mm))
                                mem.Add(mm);
                        }
                    }
            }
            if (Body != null)
                Body.GetExceptions(res, mem);
        }

        /// <summary>
        /// Each declared variable gets its target-language local name from the language support,
        /// with this statement as context, before the body's names are set.
        /// </summary>
        public override void SetTargetNames()
        {
            foreach (var v in Items)
            {
                if (v.Var0 != null)
                    v.Var0.TargetName = Global.LangSupport.CorrectLocalVar(v.Var0.Name, this);
            }
            if (Body != null)
                Body.SetTargetNames();
        }

        #endregion

        /// <summary>
        /// Only the first item is shown: "using a " plus the body. Later items are left out.
        /// </summary>
        public override string ToString()
        {
            var res = new StringBuilder();
            if (Items.Count > 0)
                res.AppendFormat("using {0} ", Items[0].Var0 != null ? Items[0].Var0.ToString() : (Items[0].Var1 != null ? Items[0].Var1.ToString() : "null"));
            if (Body != null)
                res.Append(Body);
            return res.ToString();
        }

        public override void Generate(StringBuilder res, GenParams pars)
        {
            if (pars.Lang == TargetLang.CSharp || pars.Lang == TargetLang.Java)
            {
                #region Generate C#/Java
                pars.OutNewline(res);
                OutComments(res, pars);

                // Native resource syntax is used only when the first item has an initializer;
                // otherwise the code falls back to try/finally with close() (Dispose() in C#) on each item.
                if (Items.Count > 0 && Items[0].Init != null)
                {
                    if (pars.Lang == TargetLang.CSharp)
                        res.Append("using (");
                    else
                        res.Append("try (");

                    // Example with items rendered as "a = x" and "b = y": C# gives "using (a = x)
                    // using (b = y) " and Java gives "try (a = x; b = y) ".
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (i > 0)
                            res.Append(pars.Lang == TargetLang.CSharp ? ") using (" : "; ");
                        var it = Items[i];
                        if (it.Var0 != null)
                            it.Var0.Generate(res, pars);
                        else if (it.Var1 != null)
                            it.Var1.Generate(res, pars);
                        if (it.Init != null)
                        {
                            res.Append(" = ");
                            it.Init.Generate(res, pars);
                        }
                    }
                    res.Append(") ");

                    // A missing body still emits "{ } " so the output keeps a complete block.
                    if (Body == null)
                        res.Append("{ } ");
                    else
                        Body.Generate(res, pars);
                }
                else
                {
                    res.Append("try ");
                    if (Body == null)
                        res.Append("{ } ");
                    else
                        Body.Generate(res, pars);

                    pars.OutNewline(res);
                    res.Append("finally {");

                    // pars2 from CreateNext supplies the newlines inside finally, while pars is
                    // used for the closing brace.
                    var pars2 = pars.CreateNext();
                    for (int i = 0; i < Items.Count; i++)
                    {
                        var it = Items[i];

                        pars2.OutNewline(res);
                        // A declared variable is referenced by its target name rather than
                        // generated; an expression item is generated as is.
                        if (it.Var0 != null)
                            res.Append(it.Var0.TargetName);
                        else if (it.Var1 != null)
                            it.Var1.Generate(res, pars);

                        // In this fallback, items are disposed in list order: Dispose() for C#,
                        // close() for Java.
                        res.Append(pars.Lang == TargetLang.CSharp ? ".Dispose();" : ".close();");
                    }
                    pars.OutNewline(res);
                    res.Append('}');
                }
                #endregion
            }
            else if (pars.Lang == TargetLang.JS)
            {
                #region Generate JS
                // JS has no resource statement, so initializers are hoisted into
                // assignments before the try and each Dispose is called in finally.
                for (int i = 0; i < Items.Count; i++)
                {
                    var it = Items[i];
                    // Only items with an initializer get an assignment statement before the try;
                    // other items emit nothing here.
                    if (it.Init != null)
                    {
                        pars.OutNewline(res);
                        if (it.Var0 != null)
                        {
                            it.Var0.Generate(res, pars);
                        }
                        else if (it.Var1 != null)
                            it.Var1.Generate(res, pars);
                        res.Append(" = ");
                        it.Init.Generate(res, pars);
                        res.Append("; ");
                    }
                }

                pars.OutNewline(res);
                OutComments(res, pars);
                res.Append("try ");
                if (Body == null)
                    res.Append("{ } ");
                else
                    Body.Generate(res, pars);

                pars.OutNewline(res);
                res.Append("finally {");

                var pars2 = pars.CreateNext();
                // Disposal runs in reverse item order, so the last resource listed is released
                // first.
                for (int i = Items.Count - 1; i >= 0; i--)
                {
                    pars2.OutNewline(res);
                    // The call is built as a member access: the item (a variable reference or a
                    // clone of the expression) on the left, and the Dispose method on the right.
                    // The linker resolves that method on the item's type with an empty argument
                    // list.
                    var ep = new ExpressionPoint();
                    IMemberMethod dispose = null;
                    if (Items[i].Var0 != null)
                    {
                        ep.Left = new ExpressionVar() { Real = Items[i].Var0 };
                        dispose = Global.Linker.FindMethod(Items[i].Var0.ValTyp.Real, "Dispose", new List<IExpression>(), this);
                    }
                    else if (Items[i].Var1 != null && Items[i].Var1.ValTyp != null)
                    {
                        ep.Left = Items[i].Var1.Clone();
                        dispose = Global.Linker.FindMethod(Items[i].Var1.ValTyp.Real, "Dispose", new List<IExpression>(), this);
                    }
                    // When no Dispose is found, marker text is written instead of a call, and the
                    // semicolon is still appended.
                    if (dispose == null)
                        res.AppendFormat(" ERROR - can't find Dispose() method");
                    else
                    {
                        ep.Right = new ExpressionMethod() { Real = dispose };
                        ep.Generate(res, pars);
                    }
                    res.Append(";");
                }
                pars.OutNewline(res);
                res.Append('}');
                #endregion
            }
            else if (pars.Lang == TargetLang.Python)
            {
                #region Generate Python
                // pars2 starts one level below the next level and rises by one for each extra
                // item. With two items, this gives "with x as a: " and then, one step deeper,
                // "with y as b: ". The body is generated at the final level.
                var pars2 = pars.CreateNext();
                pars2.Level--;
                pars2.OutNewline(res);

                OutComments(res, pars2);

                for (int i = 0; i < Items.Count; i++)
                {
                    if (i > 0)
                    {
                        pars2.Level++;
                        pars2.OutNewline(res);
                    }
                    res.Append("with ");
                    var it = Items[i];
                    if (it.Init != null)
                        it.Init.Generate(res, pars);

                    // A named declared variable becomes " as name"; otherwise the Var1 expression
                    // is appended straight after the initializer.
                    if (it.Var0 != null && it.Var0.Name != null)
                        res.AppendFormat(" as {0}", it.Var0.TargetName);
                    else if (it.Var1 != null)
                        it.Var1.Generate(res, pars);

                    res.Append(": ");
                }

                // An empty body emits "pass", since Python needs a statement after the colon.
                if (Body == null)
                    res.Append("pass ");
                else
                    Body.Generate(res, pars2);
                #endregion
            }
            else if (pars.Lang == TargetLang.PHP)
            {
                #region Generate PHP
                // PHP has no resource statement. The code opens a brace, assigns the initializers
                // one level deeper, inlines the body, then calls Dispose in reverse order before
                // closing the brace.
                pars.OutNewline(res);

                OutComments(res, pars);

                res.Append("{");
                pars.Level++;
                for (int i = 0; i < Items.Count; i++)
                {
                    var it = Items[i];
                    if (it.Init != null)
                    {
                        pars.OutNewline(res);

                        // n marks where this item's output starts. If that output contains '=', it
                        // is cut to one character before it, dropping the generated initializer
                        // and the preceding space. For example, "$a = null" becomes "$a", and then
                        // " = " and Init are appended.
                        int n = res.Length;
                        if (it.Var0 != null)
                        {
                            it.Var0.Generate(res, pars);
                        }
                        else if (it.Var1 != null)
                            it.Var1.Generate(res, pars);

                        for (int j = n; j < res.Length; j++)
                        {
                            if (res[j] == '=')
                            {
                                res.Length = j - 1;
                                break;
                            }
                        }

                        res.Append(" = ");

                        it.Init.Generate(res, pars);
                        res.Append("; ");
                    }
                }
                // NoBlockBrackets is set for the body and disposal calls and cleared at the end of
                // the branch. Level is lowered by one around the body call and restored
                // afterwards.
                pars.NoBlockBrackets = true;
                pars.Level--;
                {
                    if (Body != null)
                        Body.Generate(res, pars);
                }
                pars.Level++;
                for (int i = Items.Count - 1; i >= 0; i--)
                {
                    pars.OutNewline(res);
                    var ep = new ExpressionPoint();
                    IMemberMethod dispose = null;
                    if (Items[i].Var0 != null)
                    {
                        ep.Left = new ExpressionVar() { Real = Items[i].Var0 };
                        dispose = Global.Linker.FindMethod(Items[i].Var0.ValTyp.Real, "Dispose", new List<IExpression>(), this);
                    }
                    else if (Items[i].Var1 != null && Items[i].Var1.ValTyp != null)
                    {
                        ep.Left = Items[i].Var1.Clone();
                        dispose = Global.Linker.FindMethod(Items[i].Var1.ValTyp.Real, "Dispose", new List<IExpression>(), this);
                    }
                    if (dispose == null)
                        res.AppendFormat(" ERROR - can't find Dispose() method");
                    else
                    {
                        ep.Right = new ExpressionMethod() { Real = dispose };
                        ep.Generate(res, pars);
                    }
                    res.Append(";");
                }
                // Level ends where it started: +1 at the brace, −1 for the body, +1 after it, and
                // −1 here before the closing brace.
                pars.Level--;
                pars.OutNewline(res);
                res.Append("}");

                pars.NoBlockBrackets = false;
                #endregion
            }
            else
                res.AppendFormat("[using] not supported in {0}", pars.Lang);
        }
    }
}
