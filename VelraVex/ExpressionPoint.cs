/*
 * Models the member access "Left.Right" in the expression tree. Correct resolves it and Generate
 * writes it for each target language. Correct fixes Left first, turns type-qualified static
 * members and enum items into plain variables, and collapses nullable Value and HasValue accesses.
 * It also rotates nested point and array nodes so the tree leans left, giving (a.b).c. The Left
 * and Right setters make each child's Owner this node, and CheckToStringIgnore climbs those Owner
 * links to find an enclosing string concatenation. Generate then reads the IsRightIgnorable flag
 * that CheckToStringIgnore sets.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
    public class ExpressionPoint : Expression
    {
        private Expression m_Left;
        private Expression m_Right;

        /// <summary>
        /// When set, Java output stops after Left and drops ".Right"; CheckToStringIgnore
        /// sets it for ToString() calls that the target string handling makes redundant.
        /// </summary>
        public bool IsRightIgnorable;

        /// <summary>
        /// The value must be non-null, because Owner is set on it with no check. The same holds for
        /// Right.
        /// </summary>
        public Expression Left
        {
            get { return m_Left; }
            set
            {
                m_Left = value;
                value.Owner = this;
            }
        }

        public Expression Right
        {
            get { return m_Right; }
            set
            {
                m_Right = value;
                value.Owner = this;
            }

        }

        /// <summary>
        /// Both children are copied through the setters, so each clone is owned by the new node.
        /// Both Left and Right must be non-null here.
        /// </summary>
        public override Expression Clone()
        {
            ExpressionPoint exr = new ExpressionPoint();
            exr.Left = Left.Clone();
            exr.Right = Right.Clone();
            exr.IsRightIgnorable = this.IsRightIgnorable;
            return exr;
        }

        /// <summary>
        /// Overflow of the whole access is taken from the member read on the right. Left is not
        /// consulted.
        /// </summary>
        public override bool CanSignedOverflow
        {
            get
            {
                if (Right != null)
                {
                    return Right.CanSignedOverflow;
                }
                return false;
            }
        }

        /// <summary>
        /// The node also counts as modified when Right calls a user method whose CalcModify reports
        /// Modif. Setting the property to true marks Left as modified too, so the object the member
        /// is reached through is flagged as well.
        /// </summary>
        public override bool Modified
        {
            get
            {
                if (base.Modified)
                {
                    return true;
                }
                ExpressionMethod m = Right as ExpressionMethod;
                if (m != null && (m.Real is UMemberMethod) && (m.Real as UMemberMethod).CalcModify(null) == ModifyMode.Modif)
                {
                    return true;
                }
                return false;
            }
            set
            {
                base.Modified = value;
                if (value)
                {
                    if (Left != null)
                    {
                        Left.Modified = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gives a pre-order list: this node first, then every node under Left, then every node
        /// under Right.
        /// </summary>
        public override void GetAllExpressions(List<Expression> res)
        {

            res.Add(this);
            if (Left != null)
            {
                Left.GetAllExpressions(res);
            }
            if (Right != null)
            {
                Right.GetAllExpressions(res);
            }
        }

        public override void GetLvalExpressions(List<ExpressionOper> res, IStructNode it)
        {


            if (Left != null)
            {
                Left.GetLvalExpressions(res, it);
            }
            if (Right != null)
            {
                Right.GetLvalExpressions(res, it);
            }

        }

        public override void GetScriptImportTypes(List<UType> res, IStructNode it)
        {
            base.GetScriptImportTypes(res, it);
            if (Left != null)
            {
                Left.GetScriptImportTypes(res, it);
            }
            if (Right != null)
            {
                Right.GetScriptImportTypes(res, it);
            }
        }

        public override void GetTypesAndMembers(Dictionary<IType, List<IMember>> res)
        {
            base.GetTypesAndMembers(res);
            if (Left != null)
            {
                Left.GetTypesAndMembers(res);
            }
            if (Right != null)
            {
                Right.GetTypesAndMembers(res);
            }
        }

        /// <summary>
        /// Example: with e = list, "list.Add(x)" is true when the method bound to Add has
        /// ChangeListLength set. Left may be e itself or another variable node bound to the same
        /// Real. Otherwise each child is asked in turn.
        /// </summary>
        public override bool CanChangeSizeOf(Expression e)
        {
            if (Left == e || (Left is ExpressionVar && e is ExpressionVar && (Left as ExpressionVar).Real != null && (Left as ExpressionVar).Real == (e as ExpressionVar).Real))
            {
                if (Right is ExpressionMethod && ((Right as ExpressionMethod).Real != null && (Right as ExpressionMethod).Real.ChangeListLength))
                {
                    return true;
                }
            }
            if (Left != null && Left.CanChangeSizeOf(e))
            {
                return true;
            }
            if (Right != null && Right.CanChangeSizeOf(e))
            {
                return true;
            }
            return false;
        }

        public override bool CanChangeValueOf(IVariable e, List<UMemberMethod> stack)
        {
            if (Left != null && Left.CanChangeValueOf(e, stack))
            {
                return true;
            }
            if (Right != null && Right.CanChangeValueOf(e, stack))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Left is searched before Right, as it runs first: "Get(out v).Length" calls Get in Left.
        /// </summary>
        public override void GetMethodsWithRefOutArguments(List<ExpressionMethod> res)
        {
            if (Left != null)
            {
                Left.GetMethodsWithRefOutArguments(res);
            }
            if (Right != null)
            {
                Right.GetMethodsWithRefOutArguments(res);
            }
        }

        /// <summary>
        /// Both children are replaced first and assigned through the setters, so the new children
        /// are owned here. The base then decides for this node itself.
        /// </summary>
        public override Expression Replace(Expression old, Expression ne)
        {
            if (Left != null)
            {
                Left = Left.Replace(old, ne);
            }
            if (Right != null)
            {
                Right = Right.Replace(old, ne);
            }
            return base.Replace(old, ne);
        }

        public override string ToString()
        {
            return String.Format("[{0}].[{1}]", Left, Right);
        }

        /// <summary>
        /// The access takes Right's type, so Right must be set before this is read. Assigning to
        /// the property has no effect.
        /// </summary>
        public override ValType ValTyp
        {
            get { return Right.ValTyp; }
            set { }
        }

        /// <summary>
        /// Right.ToString() is used as a shape check: a member rendered as a call to SetIndexer is
        /// not simple and gets brackets in Java and CSharp output.
        /// </summary>
        public override bool IsSimple(GenParams pars)
        {
            string tos = Right.ToString();
            if (tos != null && tos.StartsWith("SetIndexer"))
            {
                return false;
            }
            return true;
        }
        public override bool IsMethod
        {
            get
            {
                return Right.IsMethod;
            }
        }
        public override IMemberMethod GetSetMethod(bool get, TargetLang lng)
        {
            return Right.GetSetMethod(get, lng);
        }

        /// <summary>
        /// Left is corrected first because its type decides how Right is looked up. Right is only
        /// corrected after the type-name and nullable cases below.
        /// </summary>
        public override Expression Correct(IStructNode it, bool left = false)
        {
            Left = Left.Correct(it, false);
            // Left resolved to a type name, as in "Type.Member", so the member is searched in that
            // type. A static hit either becomes a plain variable at once, or only records that
            // Left really is a type name.
            if (Left is ExpressionType)
            {
                bool found_static_by_left_name = false;
                if (Left.ValTyp.Real != null)
                {
                    if (Right is ExpressionMethod)
                    {
                        // Only a static method counts. The node stays a point, so the call is
                        // still written on the type.
                        IMemberMethod fm = Global.Linker.FindMethod(Left.ValTyp.Real, (Right as ExpressionMethod).Name, null, this, false);
                        if (fm != null && fm.IsStatic)
                        {
                            found_static_by_left_name = true;
                        }
                    }
                    else if (Right is ExpressionVar)
                    {
                        IVariable iv = TypeHelper.FindVar(Left.ValTyp.Real, (Right as ExpressionVar).Name);
                        // Rust enum items are module constants, reached like static members.
                        if (iv is IMember && ((iv as IMember).IsStatic || (it.Lang == TargetLang.Rust && iv is IMemberField && (iv as IMemberField).IsEnumItem)))
                        {
                            found_static_by_left_name = true;
                            if (iv is IMemberField)
                            {
                                // In Python, inside an enum item's own initializer, a reference to
                                // another item is replaced by a clone of that item's default value
                                // expression. The check iv != it keeps an item from inlining
                                // itself.
                                if (it.Lang == TargetLang.Python && it is IMemberField && (it as IMemberField).IsEnumItem && (iv as IMemberField).DefaultVal is Expression && iv != it)
                                {
                                    return ((iv as IMemberField).DefaultVal as Expression).Clone();
                                }
                                // A static field, or a Rust enum item, is reached by its name
                                // alone. The type qualifier is dropped, and the new variable is
                                // corrected and returned in place of this node.
                                ExpressionVar ev = new ExpressionVar()
                                {
                                    Name = (iv).Name,
                                    Real = iv
                                };
                                return ev.Correct(it, left);
                            }
                            else if (iv != null && it.Lang != TargetLang.Java && !(iv is SMemberProperty))
                            {
                                // Other static members become bare names as well, except
                                // properties and except for Java output.
                                ExpressionVar ev = new ExpressionVar()
                                {
                                    Name = (iv).Name,
                                    Real = iv
                                };
                                return ev.Correct(it, left);
                            }
                        }
                    }
                    else if (Right is ExpressionType)
                    {
                        // Right was parsed as a type name, as when "Enum.Item" reads as two types.
                        // Its base name is looked up as a variable of Left's type. An enum item
                        // found this way becomes a variable even without the static check.
                        IVariable iv = TypeHelper.FindVar(Left.ValTyp.Real, (Right as ExpressionType).ValTyp.BaseName);
                        if (iv is IMemberField && (iv as IMemberField).IsEnumItem)
                        {
                            if (it.Lang == TargetLang.Python && it is IMemberField && (it as IMemberField).IsEnumItem && (iv as IMemberField).DefaultVal is Expression && iv != it)
                            {
                                return ((iv as IMemberField).DefaultVal as Expression).Clone();
                            }
                            ExpressionVar ev = new ExpressionVar()
                            {
                                Name = (iv).Name,
                                Real = iv
                            };
                            return ev.Correct(it, left);

                        }
                        else if (iv is IMember && (iv as IMember).IsStatic)
                        {
                            found_static_by_left_name = true;
                            if (iv is IMemberField)
                            {
                                ExpressionVar ev = new ExpressionVar()
                                {
                                    Name = (iv).Name,
                                    Real = iv
                                };
                                return ev.Correct(it, left);
                            }
                            else if (iv != null && it.Lang != TargetLang.Java && !(iv is SMemberProperty))
                            {
                                ExpressionVar ev = new ExpressionVar()
                                {
                                    Name = (iv).Name,
                                    Real = iv
                                };
                                return ev.Correct(it, left);
                            }
                        }
                    }
                }

                // No static member was found, so a Left that looks like a type may really be a
                // variable whose name matches a type. It is searched as a variable in scope and,
                // if found, replaces Left and is corrected.
                IVariable vl = !found_static_by_left_name ? Global.Linker.SearchVar((Left as ExpressionType).ValTyp.BaseName, this, it) : null;
                if (vl != null)
                {
                    Left = new ExpressionVar()
                    {
                        Name = (vl).Name,
                        Real = vl
                    };
                    Left = Left.Correct(it, false);
                }
                else if (Left.ValTyp.IsStdPrimitive && it.Lang != TargetLang.CSharp)
                {
                    Left.ValTyp.IsNullable = true;
                }
            }


            // "x.Value" on a nullable: non-CSharp targets have no wrapper, so the access collapses
            // to x itself; CSharp keeps it and gives Right the non-nullable type.
            if ((Right as ExpressionVar) != null && (Right as ExpressionVar).Name == "Value" && Left.ValTyp != null && Left.ValTyp.IsNullable)
            {
                if (it.Lang != TargetLang.CSharp)
                {
                    return this.Left;
                }
                else
                {
                    Right.ValTyp = new ValType(Left.ValTyp) { IsNullable = false };
                    return this;
                }
            }

            // Example: "a.b[i]" parsed as a.(b[i]). The array node is lifted above this node: its
            // former Index becomes Right, and this point becomes its Index, giving (a.b)[i]. The
            // "not found" error recorded when b was looked up alone is removed both before and
            // after that correction.
            if ((Right as ExpressionArray) != null)
            {
                ExpressionArray ea = Right as ExpressionArray;
                Right = ea.Index;
                it.RemoveError("Variable " + Right.ToString() + " not found");
                ea.Index = this;
                ea.Index = ea.Index.Correct(it, false);
                it.RemoveError("Variable " + Right.ToString() + " not found");
                return ea.Correct(it, left);
            }
            Right = Right.Correct(it, left);
            // Right was corrected to a bare type name while Left has a real type. The name is
            // retried as a field of Left's type, or as Length on an array Left, and becomes a
            // variable if found.
            if (Right is ExpressionType && Right.ValTyp != null && Right.ValTyp.ArrayDim == 0 && Left.ValTyp != null && Left.ValTyp.Real != null)
            {
                IVariable iv = TypeHelper.FindVar(Left.ValTyp.Real, Right.ValTyp.BaseName);
                if (iv != null || (Left.ValTyp.ArrayDim > 0 && Right.ValTyp.BaseName == "Length"))
                {
                    Right = new ExpressionVar()
                    {
                        Name = Right.ValTyp.BaseName
                    };
                    Right = Right.Correct(it, left);
                }
                else if (Right.ValTyp != null && Left.ValTyp != null)
                {
                    // Neither a field nor an array's Length: the same name is then tried as a
                    // method of Left's type.
                    IMemberMethod m = Global.Linker.FindMethod(Left.ValTyp.Real, Right.ValTyp.BaseName, null, this, false);
                    if (m != null)
                    {
                        Right = new ExpressionVar()
                        {
                            Name = Right.ValTyp.BaseName
                        };
                        Right = Right.Correct(it, left);
                    }
                }
            }
            // Left carries a SourceEnum but is not itself an enum, so it is converted back to that
            // enum type before its member is used.
            if (Left.ValTyp != null && Left.ValTyp.SourceEnum != null && !Left.ValTyp.IsEnum)
            {
                Left = new ExpressionTotype(new ValType(Left.ValTyp.SourceEnum), Left);
            }
            if (Left.ValTyp != null && Left.ValTyp.GenArgs.Count > 0 && Right.ValTyp != null)
            {
                Right.ValTyp.AttachGens(Left.ValTyp);
            }
            // Example: a.(b.c) is rotated to (a.b).c. This node keeps a and b, and a new point on
            // top takes c with this node as its Left.
            if (Right is ExpressionPoint)
            {
                ExpressionPoint rp = new ExpressionPoint();
                rp.Right = (Right as ExpressionPoint).Right;
                Right = (Right as ExpressionPoint).Left;
                rp.Left = this;
                return rp;
            }
            // Same lift as the earlier array case, for an index that only shows up once Right has
            // been corrected. The error cleanup is not repeated here.
            if (Right is ExpressionArray)
            {
                ExpressionArray ea = Right as ExpressionArray;
                Right = ea.Index;
                ea.Index = this;
                return ea.Correct(it, left);
            }


            // Example: "x.HasValue" on a nullable x becomes "x != null" with type bool.
            if ((Right as ExpressionVar) != null && (Right as ExpressionVar).Name == "HasValue" && Left.ValTyp != null && Left.ValTyp.IsNullable)
            {
                ExpressionOper ro = new ExpressionOper()
                {
                    Typ = NOpers.Noteq,
                    ValTyp = new ValType("bool")
                };
                ro[0] = Left;
                ro[1] = new ExpressionNull();
                // Bracketed, so that a "+", "!" or "==" around it takes the whole test.
                return new ExpressionOper() { Typ = NOpers.Bracket, ValTyp = ro.ValTyp, Operands = { ro } };
            }
            return this;
        }

        /// <summary>
        /// A ToString() call with no arguments is dropped when Left is already a string, or when
        /// the nearest operator above it is a string "+" with a string operand before it (or right
        /// after it, when it is the first). Any other operator stops the search.
        /// </summary>
        public void CheckToStringIgnore()
        {
            ExpressionMethod em = Right as ExpressionMethod;
            // A bool's ToString() is kept: it reads True/False, a bool joined as it is true/false in Java.
            if (em != null && em.Name == "ToString" && em.ArgsCount == 0 && !(Left != null && Left.ValTyp != null && Left.ValTyp.IsBoolean))
            {
                if (Left != null && Left.ValTyp != null && Left.ValTyp.IsStdString)
                {
                    IsRightIgnorable = true;
                    return;
                }
                // c tracks the child of e along the climb. Owners that are not operators are
                // passed through, while any other operator ends the search.
                Expression c = this, e = Owner as Expression;
                while (e != null)
                {
                    if (e is ExpressionOper)
                    {
                        if (e.ValTyp != null && e.ValTyp.IsStdString && (e as ExpressionOper).Typ == NOpers.Plus)
                        {
                            // Dropped, the value joins as text only after a string (or, first, before one):
                            // char + char would add numbers.
                            ExpressionOper op = e as ExpressionOper;
                            // i is c's position among the operands, or ArgsCount when c is not
                            // among them. Example: for s + x.ToString(), i = 1 and op[0] = s is a
                            // string, so the call is dropped. For x.ToString() + s, i = 0, and
                            // op[1] = s qualifies through the first-operand case.
                            int i = 0;
                            while (i < op.ArgsCount && op[i] != c) i++;
                            for (int j = 0; j < op.ArgsCount; j++)
                            {
                                ExpressionPoint ep = op[j] as ExpressionPoint;
                                // An operand that is itself a dropped ToString() on a non-string
                                // Left does not count as a string here, because its output text is
                                // no longer one.
                                if ((j < i || i == 0 && j == 1) && op[j].ValTyp != null && op[j].ValTyp.IsStdString
                                    && !(ep != null && ep.IsRightIgnorable && !ep.Left.ValTyp.IsStdString))
                                {
                                    IsRightIgnorable = true;
                                }
                            }
                            return;
                        }
                        else
                        {
                            break;
                        }
                    }
                    c = e;
                    e = e.Owner as Expression;
                }
            }
        }
        public override void GetExceptions(List<IType> ex, List<IMemberMethod> mem)
        {
            if (Left != null)
            {
                Left.GetExceptions(ex, mem);
            }
            if (Right != null)
            {
                Right.GetExceptions(ex, mem);
            }
        }


        /// <summary>
        /// m_StartOfGenPos records where this node's text begins in res. In Rust it is moved past a
        /// leading "&amp;".
        /// </summary>
        public override void Generate(StringBuilder res, GenParams pars)
        {
            m_StartOfGenPos = res.Length;
            // The caller's request for a Rust reference is consumed here: the flag is cleared so
            // the children add none of their own. "&" is written unless the type is already a Rust
            // reference or a primitive.
            if (pars.Lang == TargetLang.Rust && pars.OutRustRef)
            {
                pars.OutRustRef = false;
                if (ValTyp == null || (!ValTyp.IsRustRef && !ValTyp.IsPrimitive))
                {
                    res.Append("&");
                    m_StartOfGenPos = res.Length;
                }
            }
            if (pars.Lang == TargetLang.Rust && Right is ExpressionMethod &&
                (Right as ExpressionMethod).Real != null)
            {
                // When Right mutates its instance and Left is a getter call, that getter is
                // swapped for its mutable variant from GetSetParent, if there is one. The mutating
                // call then runs on a mutably obtained value.
                if ((Right as ExpressionMethod).Real.ModifyInstance == ModifyMode.Modif)
                {
                    if (Left is ExpressionPoint && (Left as ExpressionPoint).Right is ExpressionMethod &&
                        ((Left as ExpressionPoint).Right as ExpressionMethod).Real != null)
                    {
                        IMemberMethod mm = ((Left as ExpressionPoint).Right as ExpressionMethod).Real;
                        if (mm.GetSetParent != null && mm.GetSetParent.GetMethod == mm && mm.GetSetParent.GetMutMethod != null)
                        {
                            ((Left as ExpressionPoint).Right as ExpressionMethod).Real = mm.GetSetParent.GetMutMethod;
                        }
                    }
                    else if (Left is ExpressionMethod && (Left as ExpressionMethod).Real != null)
                    {
                        IMemberMethod mm = (Left as ExpressionMethod).Real;
                        if (mm.GetSetParent != null && mm.GetSetParent.GetMethod == mm && mm.GetSetParent.GetMutMethod != null)
                        {
                            (Left as ExpressionMethod).Real = mm.GetSetParent.GetMutMethod;
                        }
                    }
                }
            }
            // RustGetMut asks Left's output for mutable access when Right mutates the instance or
            // this access is an assignment target. In the first case it is cleared again after
            // Left; in the lvalue case it is set to true again after Left.
            if (pars.Lang == TargetLang.Rust)
            {
                if ((Right as ExpressionMethod) != null && (Right as ExpressionMethod).Real != null
                    && (Right as ExpressionMethod).Real.ModifyInstance == ModifyMode.Modif)
                {
                    pars.RustGetMut = true;
                }
                else if (IsOwnerOperLval)
                {
                    pars.RustGetMut = true;
                }
                Left.Generate(res, pars);
                if ((Right as ExpressionMethod) != null && (Right as ExpressionMethod).Real != null
                    && (Right as ExpressionMethod).Real.ModifyInstance == ModifyMode.Modif)
                {
                    pars.RustGetMut = false;
                }
                else if (IsOwnerOperLval)
                {
                    pars.RustGetMut = true;
                }
                res.Append('.');
                Right.Generate(res, pars);
            }
            else if (pars.Lang == TargetLang.Python || pars.Lang == TargetLang.JS)
            {
                Left.Generate(res, pars);
                res.Append('.');
                Right.Generate(res, pars);
            }
            else if (pars.Lang == TargetLang.PHP)
            {
                Left.Generate(res, pars);
                // In PHP "base" becomes a scope qualifier, giving "parent::member"; every other
                // object is written as a pointer access with "->".
                if (Left is ExpressionVar && (Left as ExpressionVar).Name == "base")
                {
                    res.Append("::");
                }
                else
                {
                    res.Append("->");
                }
                Right.Generate(res, pars);
            }
            else if (pars.Lang == TargetLang.Java || pars.Lang == TargetLang.CSharp)
            {
                // Java only: a non-nullable, non-array primitive Left with no generic arguments is
                // cast to its Java name inside brackets, giving "((name)left).member". In either
                // language, any other non-simple Left is just bracketed.
                bool added_brace = false;
                if (!IsRightIgnorable && Left.ValTyp != null && Left.ValTyp.IsStdPrimitive &&
                    !Left.ValTyp.IsNullable && Left.ValTyp.ArrayDim == 0 && Left.ValTyp.GenArgs.Count == 0
                    && pars.Lang == TargetLang.Java)
                {
                    res.AppendFormat("(({0})", (Left.ValTyp.Real as SType).GetTargetName(TargetLang.Java, true));
                    added_brace = true;
                }
                else if (!Left.IsSimple(pars))
                {
                    res.Append('(');
                    added_brace = true;
                }
                GenParams pars2 = pars;
                // Left names a type whose RootType is not itself. A nested type of that root on
                // the right is written alone. A static method is written with its owner type's
                // reference only when the root is not the type being generated.
                if (Left is ExpressionType && (Left.ValTyp.Real is UType) && (Left.ValTyp.Real as UType).RootType != Left.ValTyp.Real)
                {
                    UType rtt = (Left.ValTyp.Real as UType);
                    if (Right as ExpressionVar != null && rtt != null
                        && (Right as ExpressionVar).Real is UType && ((Right as ExpressionVar).Real as UType).Parent == rtt.RootType)
                    {
                        Right.Generate(res, pars);
                        return;
                    }
                    else if (Right is ExpressionMethod)
                    {
                        ExpressionMethod em = Right as ExpressionMethod;
                        if (em.Real != null && em.Real.IsStatic)
                        {
                            if (rtt.RootType != pars.CurType && em.Real is IStructNode)
                            {
                                (em.Real as IStructNode).OwnerType.GenerateRef(res, pars);
                                res.Append('.');
                            }
                            em.Generate(res, pars);
                            return;
                        }
                    }
                }
                Left.Generate(res, pars2);
                if (added_brace)
                {
                    res.Append(')');
                }
                // C# keeps ToString(): dropped, char + char would add numbers instead of joining text.
                if (IsRightIgnorable && pars.Lang != TargetLang.CSharp)
                {
                    return;
                }
                res.Append('.');
                // Right is bracketed when it is not simple, as IsSimple reports for members shaped
                // as a SetIndexer call.
                if (!Right.IsSimple(pars))
                {
                    res.Append('(');
                }
                Right.Generate(res, pars);
                if (!Right.IsSimple(pars))
                {
                    res.Append(')');
                }
            }
            else
            {
                // Any other target gets marker text naming the language instead of code.
                res.AppendFormat("[l.r] not supported in {0}", pars.Lang);
            }
        }
    }
}
