/*
 * Represents a lambda expression whose parameters and statement body live in a LambdaStructNode,
 * while a single-expression body is kept either as unparsed data or as a parsed Expression.
 * Correct resolves the delegate type from the surrounding code through _findDelegate, fills in
 * missing parameter types from the delegate method, parses the pending expression or finishes the
 * statement body, and derives the return type. The collection methods visit the parameter types
 * and then whichever body is present, with Expr taking precedence over the statement body.
 * Generate writes C# only and emits placeholder text for other languages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelraVex {
    public class ExpressionLambda : Expression, IExpressionLambda {

        /// <summary>
        /// Holds the parameters (Params) and the optional statement Body, and is created with this
        /// lambda as its source, so a nested lambda can reach it through Src.
        /// </summary>
        public LambdaStructNode StructLambda;

        /// <summary>
        /// Expression body not yet parsed; Correct parses it once against StructLambda and then
        /// sets it to null.
        /// </summary>
        public IUnparsedData ExprUnparsedData;

        private Expression m_Expr;

        public ExpressionLambda(StructNode own)
        {
            // The owning struct becomes the parent of the lambda's struct node, and Clone uses
            // that parent to rebuild the same nesting.
            this.StructLambda = new LambdaStructNode(own, this);
        }

        #region IExpressionLambda Members

        public ValType Delegate { get; set; }

        /// <summary>
        /// Uses the ValType's own DelegateMethod first, otherwise the single member of the real
        /// type when that member is a method; a real type with two members, or a null Delegate,
        /// gives null.
        /// </summary>
        public IMemberMethod DelegateMethod
        {
            get { return (Delegate == null ? null :
                    (Delegate.DelegateMethod != null ? Delegate.DelegateMethod :
                    (Delegate.Real != null && Delegate.Real.Members.Count == 1 ? Delegate.Real.Members[0] as IMemberMethod : null))); }
        }

        public Expression Expr
        {
            get { return this.m_Expr; }
            set
            {
                // Every assignment sets the child's Owner to this lambda, so Expr should be set
                // only through this property.
                this.m_Expr = value;
                if (this.m_Expr != null) {
                    this.m_Expr.Owner = this;
                }
            }
        }

        /// <summary>
        /// Return type taken from the last top-level return statement of the body or from the
        /// parsed expression.
        /// </summary>
        public ValType RetValTyp { get; set; }

        #endregion

        public override Expression Clone()
        {
            // Delegate and the unparsed data are shared with the source, while Expr is cloned and
            // RetValTyp is rebuilt through the ValType constructor.
            ExpressionLambda res = new ExpressionLambda(this.StructLambda.Parent as StructNode);
            res.Delegate = this.Delegate;
            res.Expr = (this.Expr == null ? null : this.Expr.Clone());
            res.ExprUnparsedData = this.ExprUnparsedData;
            res.RetValTyp = (this.RetValTyp == null ? null : new ValType(this.RetValTyp));
            res.StructLambda.CloneFrom(this.StructLambda);
            return res;
        }

        public override string ToString()
        {
            StringBuilder res = new StringBuilder();
            res.Append("(");
            foreach (OperatorVar op in this.StructLambda.Params) {
                // Separators are placed by a reference comparison with the first parameter, so (a,
                // b) gets one ", " before b.
                if (op != this.StructLambda.Params[0]) { res.Append(", "); }
                res.Append(op);
            }
            res.Append(") => ");
            // Expr takes precedence over Body, so when both are set only the expression is
            // printed.
            if (this.Expr != null) {
                res.Append(this.Expr);
            }
            else if (this.StructLambda.Body != null) {
                res.Append(this.StructLambda.Body);
            }
            return res.ToString();
        }

        public override void GetScriptImportTypes(List<UType> res, IStructNode it)
        {
            base.GetScriptImportTypes(res, it);
            foreach (OperatorVar var in this.StructLambda.Params) {
                // Only parameter types whose real type is a UType are added, each at most once.
                if ((var.ValTyp != null) && (var.ValTyp.Real is UType) && !res.Contains(var.ValTyp.Real as UType)) {
                    res.Add(var.ValTyp.Real as UType);
                }
            }
            if (this.Expr != null) {
                this.Expr.GetScriptImportTypes(res, it);
            }
            else if (this.StructLambda.Body != null) {
                this.StructLambda.Body.GetScriptImportTypes(res, it);
            }
        }

        public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
        {
            base.GetTypesAndMembers(res);
            foreach (OperatorVar var in this.StructLambda.Params) {
                if ((var.ValTyp != null) && (var.ValTyp.Real != null) && !res.ContainsKey(var.ValTyp.Real)) {
                    // Parameter types are registered with an empty member list, and only if they
                    // are not already keys.
                    res.Add(var.ValTyp.Real, new List<IMember>());
                }
            }
            if (this.Expr != null) {
                this.Expr.GetTypesAndMembers(res);
            }
            else if (this.StructLambda.Body != null) {
                this.StructLambda.Body.GetTypesAndMembers(res);
            }
        }

        public override void GetExceptions(List<IType> ex, List<IMemberMethod> mem)
        {
            base.GetExceptions(ex, mem);
            if (this.Expr != null) {
                this.Expr.GetExceptions(ex, mem);
            }
            else if (this.StructLambda.Body != null) {
                this.StructLambda.Body.GetExceptions(ex, mem);
            }
        }

        public override void GetMethodsWithRefOutArguments(List<ExpressionMethod> res)
        {
            base.GetMethodsWithRefOutArguments(res);
            // Only the expression body is visited here, unlike the other collectors.
            if (this.Expr != null) {
                this.Expr.GetMethodsWithRefOutArguments(res);
            }
        }

        public override Expression Correct(IStructNode it, bool left = false)
        {
            // The delegate is looked up only while it is unknown, so a value already set, for
            // example copied by Clone, is kept.
            if (this.Delegate == null) {
                this.Delegate = this._findDelegate(it.Lang);
            }
            // Without a delegate method nothing can be inferred, so the lambda is returned
            // unchanged and a later Correct call can try again.
            if (this.DelegateMethod == null) {
                return this;
            }
            if (this.DelegateMethod.ParamsCount != this.StructLambda.Params.Count) {
                // For example, a delegate method with 2 parameters and a lambda with 1 reports "(2
                // != 1)" and stops without typing anything.
                this.StructLambda.AddError(string.Format("Parameters of delegate method not equals to lambda parameters ({0} != {1})", this.DelegateMethod.ParamsCount, this.StructLambda.Params.Count));
                return this;
            }
            for (int i = 0; i < this.DelegateMethod.ParamsCount; i++) {
                OperatorVar par = this.StructLambda.Params[i];
                // Only untyped parameters receive a copy of the delegate parameter's type, which
                // then has the delegate's generics attached.
                if (par.ValTyp == null) {
                    par.ValTyp = new ValType(this.DelegateMethod.GetParam(i).ValTyp);
                    par.ValTyp.AttachGens(this.Delegate);
                }
                // Every parameter's target name is recomputed, including those that were already
                // typed.
                par.TargetName = Global.LangSupport.CorrectMethodParam(par.Name, this.StructLambda);
            }
            // The statement body is finished only while it still holds unparsed data, so this
            // block runs once.
            if ((this.StructLambda.Body != null) && (this.StructLambda.Body.UnparsedData != null)) {
                this.StructLambda.BodyData = this.StructLambda.Body.UnparsedData;
                this.StructLambda.Body.DoSecondStep();
                this.StructLambda.Body.SetTargetNames();
                // Scans backwards, so the last top-level return decides; a bare return ends the
                // scan and leaves RetValTyp as it was.
                for (int i = this.StructLambda.Body.Count - 1; i >= 0; i--) {
                    if (this.StructLambda.Body[i] is OperatorReturn) {
                        OperatorReturn ret = this.StructLambda.Body[i] as OperatorReturn;
                        if (ret.RetVal == null) { break; }
                        this.RetValTyp = ret.RetVal.ValTyp;
                        break;
                    }
                }
            }
            if (this.ExprUnparsedData != null) {
                // Parsed within StructLambda so that names in the expression can resolve to the
                // lambda parameters.
                this.Expr = this.ExprUnparsedData.ParseExpression(this.StructLambda);
                // A lambda returned by this one has its delegate as value, so it is returned.
                if (this.Expr is ExpressionLambda) {
                    this.Expr.ValTyp = (this.Expr as ExpressionLambda).Delegate;
                }
                // Cleared so that a repeated Correct does not parse the expression again.
                this.ExprUnparsedData = null;
                this.RetValTyp = this.Expr.ValTyp;
            }
            if (this.RetValTyp != null) {
                // The return type, whether from the body or the expression, gets the delegate's
                // generics attached.
                this.RetValTyp.AttachGens(this.Delegate);
            }
            if (this.Expr != null) {
                // An assignment-type operator whose left operand resolves to an OperatorVar is
                // reported, for example x = 5 where x is a local variable.
                if ((this.Expr is ExpressionOper) && (((this.Expr as ExpressionOper).Typ & NOpers.OperatorEq) == NOpers.OperatorEq)) {
                    ExpressionVar v = (this.Expr as ExpressionOper)[0] as ExpressionVar;
                    if ((v != null) && (v.Real != null) && (v.Real is OperatorVar)) {
                        this.StructLambda.AddError(string.Format("Local variable '{0}' can't be modified within lambda-block", v));
                    }
                }
            }
            return this;
        }

        /// <summary>
        /// Delegate type lookup order: the declared variable being initialised, then the left side
        /// of a two-operand assignment operator, then the matching parameter of the called
        /// method, then the field or property given the lambda as default, then the return type
        /// of an outer lambda's delegate. Returns null when none applies.
        /// </summary>
        private ValType _findDelegate(TargetLang lang)
        {
            // The parent counts as the owner when it is a declared variable; for a container, the
            // last declared variable is the one being initialised.
            OperatorVar own = this.StructLambda.Parent as OperatorVar;
            if (this.StructLambda.Parent is VariableContainer) {
                VariableContainer vc = this.StructLambda.Parent as VariableContainer;
                if (vc.Vars.Count > 0) {
                    own = vc.Vars.Last() as OperatorVar;
                }
            }
            else if (this.Owner is ExpressionOper) {
                ExpressionOper own2 = this.Owner as ExpressionOper;
                // Applies only to a two-operand assignment with this lambda on the right and a
                // left side whose type already has a delegate method.
                if ((own2.Typ & NOpers.OperatorEq) == NOpers.OperatorEq && own2.ArgsCount == 2 && own2[1] == this && own2[0].ValTyp != null) {
                    if (own2[0].ValTyp.DelegateMethod != null) { return own2[0].ValTyp; }
                }
            }
            // The owning variable's type is used only when its real type is a delegate.
            if ((own != null) && (own.ValTyp != null) && (own.ValTyp.Real != null) && (own.ValTyp.Real.Typ == TypeKind.Delegate)) {
                return own.ValTyp;
            }
            if (this.Owner is ExpressionMethod) {
                ExpressionMethod own2 = this.Owner as ExpressionMethod;
                List<IExpression> pars = new List<IExpression>();
                // Argument values are built for the overload search, and the parameter at the
                // lambda's position is returned; calls whose argument count differs from the found
                // method's parameter count are skipped.
                for (int k = 0; k < own2.ArgsCount; k++) { pars.Add(own2[k].CreateValue(lang)); }
                IMemberMethod mem = Global.Linker.SearchMethod(own2.Name, pars, own2, this.StructLambda, true);
                if ((mem != null) && (own2.ArgsCount == mem.ParamsCount)) {
                    for (int i = 0; i < mem.ParamsCount; i++) {
                        if (own2[i].Value == this) {
                            IMethodParameter then = mem.GetParam(i);
                            if (then.ValTyp != null) { return then.ValTyp; }
                        }
                    }
                }
            }
            IMember fld = this.StructLambda.Parent as IMember;
            if ((fld != null) && (fld.ValTyp != null) && (fld.ValTyp.Real != null) && (fld.ValTyp.Real.Typ == TypeKind.Delegate)) {
                return fld.ValTyp;
            }
            LambdaStructNode outer = this.StructLambda.Parent as LambdaStructNode;
            // Used for a lambda nested directly in another lambda's body with no owner expression:
            // it takes the return type of the outer delegate's method.
            if ((outer != null) && (this.Owner == null) && (outer.Src.DelegateMethod != null)) {
                return outer.Src.DelegateMethod.ValTyp;
            }
            return null;
        }

        public override void Generate(StringBuilder res, GenParams pars)
        {
            if (pars.Lang == TargetLang.CSharp) {
                res.Append("(");
                foreach (OperatorVar op in this.StructLambda.Params) {
                    if (op != this.StructLambda.Params[0]) { res.Append(", "); }
                    res.Append(op.TargetName);
                }
                // The arrow is followed by a braced body with an explicit return.
                res.Append(") => ");
                // An expression body is always wrapped in braces, so an int-typed body gives "(x)
                // =>  { return " followed by the expression and "; }".
                if (this.Expr != null) {
                    res.Append(" { ");
                    // No return is written for an expression of unknown type, of void type, or of
                    // an assignment type.
                    if (this.Expr.ValTyp != null && this.Expr.ValTyp.BaseName != "void") {
                        bool ret = true;
                        if (this.Expr is ExpressionOper && (((this.Expr as ExpressionOper).Typ & NOpers.OperatorEq) == NOpers.OperatorEq)) {
                            ret = false;
                        }
                        if (ret) { res.Append("return "); }
                    }
                    this.Expr.Generate(res, pars); res.Append("; }");
                }
                else if (this.StructLambda.Body != null) {
                    this.StructLambda.Body.Generate(res, pars);
                }
            }
            else {
                // Unsupported languages get marker text in the output instead of an exception.
                res.AppendFormat("[lambda] not supported in {0}", pars.Lang);
            }
        }

    }
}
