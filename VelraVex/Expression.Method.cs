using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
	/// <summary>
	/// Экспрешен - метод
	/// </summary>
	public class ExpressionMethod : Expression, ICanHasGenericArguments
	{
		/// <summary>
		/// Имя метода
		/// </summary>
		public string Name;

		/// <summary>
		/// Найденный реальный метод если есть
		/// </summary>
		public IMemberMethod Real;

		/// <summary>
		/// Имя делегата
		/// </summary>
		public IVariable Delegate;

		/// <summary>
		/// Количество аргументов
		/// </summary>
		public Int32 ArgsCount => this.m_Args.Count;

		/// <summary>
		/// Список параметров метода
		/// </summary>
		private List<MethodArgument> m_Args = new List<MethodArgument>();

		/// <summary>
        /// Список дженерик параметров
        /// </summary>
        private List<GenericArgument> m_GenArgs = new List<GenericArgument>();

		/// <summary>
		/// Список исключений
		/// </summary>
		public List<IType> Throws = new List<IType>();

		/// <summary>
		/// Игнорировать Real метод
		/// </summary>
		public Boolean IgnoreReal;

		/// <summary>
		/// Тип возврата, вычисленный по лямбде
		/// </summary>
		public ValType LambdaRetVal;

		/// <summary>
        /// Индекс для доступа к аргументам метода
        /// </summary>
		/// <param name="i">Индекс</param>
		/// <returns>Аргумент с указанным индексом</returns>
		public MethodArgument this[Int32 i]
        {
            // Out-of-range index, including a negative one, returns null instead of throwing, so
            // callers probe past the end without a count check.
            get
            {
				if(i < 0 || i >= this.m_Args.Count)
				{
					return null;
				}
                return this.m_Args[i];
            }
			set
			{
				// Any index at or past the end appends one element at the end, so writing index 7
				// into a list of 3 stores the item at index 3, not 7, and never leaves gaps.
				if(i>=this.m_Args.Count)
				{
					i = this.m_Args.Count;
					this.m_Args.Add(value);
				}
				else
				{
					this.m_Args[i] = value;
				}
				// Every argument written through the indexer is re-parented to this call, which
				// later ownership checks such as Owner is ExpressionPoint rely on; a null value is
				// stored without this step.
				if(value.Value!=null) { value.Value.Owner = this; }
			}
        }

		/// <summary>
        /// Список дженерик параметров
        /// </summary>
        public List<GenericArgument> GenArgs => this.m_GenArgs;

		/// <summary>
        /// Заменить
        /// </summary>
        /// <param name="old">старый</param>
        /// <param name="ne">новый</param>
		/// <returns>измененное выражение</returns>
        public override Expression Replace(Expression old, Expression ne)
        {
            foreach (var a in this.m_Args)
            {
                // Arguments may hold no expression, so null values are skipped here and in every
                // other walk over the arguments.
                if (a.Value == null) { continue; }
                a.Value = a.Value.Replace(old, ne);
                // Replace may return a new node, so the owner is reset after each replacement.
                a.Value.Owner = this;
            }
            // Arguments are replaced first, then the base class handles the node itself.
            return base.Replace(old, ne);
        }

		/// <summary>
        /// Может ли выражение e изменить размер экпсрешена
        /// </summary>
        /// <param name="e">Экспрешен</param>
        /// <returns>Может ли</returns>
        public override Boolean CanChangeSizeOf(Expression e)
        {
            foreach (var a in this.m_Args)
            {
                // The check is recursive: a match at any depth inside an argument counts.
                if (a.Value == e) { return true; }
                if (a.Value != null && a.Value.CanChangeSizeOf(e)) { return true; }
            }
            return false;
        }

		/// <summary>
		/// Может ли вызов метода изменить значение переменной
		/// </summary>
		/// <param name="e">Экспрешен переменная</param>
		/// <returns>Может</returns>
		public override Boolean CanChangeValueOf(IVariable e,List<UMemberMethod> stack)
		{
			foreach(var a in this.m_Args)
			{
				// An out or ref argument that names the variable always counts as a change, before
				// the resolved method is even looked at.
				if((a.IsOut || a.IsRef) && a.Value!=null)
				{
					if(a.Value.IsVariable(e))
					{
						return true;
					}
				}
			}
			// Without a resolved method nothing more is known, so the answer is false rather than
			// a guess.
			if(this.Real==null) { return false; }
			//Проверить параметры
			for(var i=0;i<this.Real.ParamsCount;++i)
			{
				var p = this.Real.GetParam(i);
				// Parameter modify modes are computed lazily and only for user methods; the stack
				// is passed on so recursive methods do not loop forever.
				if(p.ModifyInstance==ModifyMode.Undefined && this.Real is UMemberMethod)
				{
					(this.Real as UMemberMethod).CalcModifyParam(p,stack);
				}
				// A parameter that changes its instance makes the call change the variable passed
				// in that position; extra parameters with no argument are skipped by the bound
				// check, and an argument holding no expression is skipped as in every other walk.
				if(p.ModifyInstance==ModifyMode.Modif && i<this.m_Args.Count && this.m_Args[i].Value!=null && this.m_Args[i].Value.IsVariable(e))
				{
					return true;
				}
			}
			// A static method has no instance, so only its arguments can change anything.
			if(this.Real.IsStatic) { return false; }
			//Проверить родителя
			var ch = ModifyMode.Undefined;
			if(this.Real is UMemberMethod)
			{
				ch = (this.Real as UMemberMethod).CalcModify(stack);
			}
			else
			{
				ch = this.Real.ModifyInstance;
			}
			if(ch==ModifyMode.Modif)
			{
				// With no left-hand sibling the call runs on the current instance, so it counts
				// only when the query is for the instance itself, which is passed as a null e.
				if(this.RootSiblingLVal==null)
				{
					if(e==null) { return true; }
				}
				else
				{
					if((this.RootSiblingLVal as Expression).IsVariable(e)) { return true; }
					// For an instance query, a chained non-static call on the left is also taken
					// as changing this instance.
					if(e==null && this.RootSiblingLVal is ExpressionMethod)
					{
						var m = (this.RootSiblingLVal as ExpressionMethod).Real as UMemberMethod;
						if(m!=null && !m.IsStatic) { return true; }
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Тип значения метода
		/// </summary>
		public override ValType ValTyp
		{
			get
			{
				// The order matters: a return type inferred from a lambda wins over the stored
				// type, which wins over the delegate's type.
				if(this.LambdaRetVal != null) { return this.LambdaRetVal; }
				if(base.ValTyp != null) { return base.ValTyp; }
				if(this.Delegate is IHasValueType)
				{
					var typ = (this.Delegate as IHasValueType).ValTyp;
					// Raising an event yields no value, so an event delegate reports void rather
					// than the event type.
					if(typ!=null && typ.IsEvent) { return new ValType("void"); }
					return typ;
				}
				return base.ValTyp;
			}
			set => base.ValTyp = value;
		}

		/// <summary>
        /// Получить список всех выражений
        /// </summary>
        /// <param name="res">Список вызовов</param>
        public override void GetAllExpressions(List<Expression> res)
        {
            // The call is added before its arguments, so the list is in pre-order.
            res.Add(this);
            foreach(var r in this.m_Args)
            {
                r.Value?.GetAllExpressions(res);
            }
        }

		/// <summary>
        /// Получить выражения которые вычисляются сначала если левое значение
        /// </summary>
        /// <param name="res">Ссылка на список допов</param>
        /// <param name="it">Узел</param>
		public override void GetLvalExpressions(List<ExpressionOper> res,IStructNode it)
		{
			foreach(var a in this.m_Args)
            {
                if (a.Value == null) { continue; }
                a.Value.GetLvalExpressions(res,it);
            }
			//Для сеттера
			if(this.Real is UMemberMethod &&
				(this.Real as UMemberMethod).GetSetParent is IMemberProperty &&
				((this.Real as UMemberMethod).GetSetParent as IMemberProperty).SetMethod==this.Real &&
				!this.Real.IsStatic && it.Lang!=TargetLang.PHP &&
				(this.Real as UMemberMethod).ParamsCount==1 &&
				it is IOperator && it.GetType().Name.Contains("Return"))
			{
				//Создаем специальную операцию
				ExpressionOper oper = new ExpressionOper();
				oper.Typ = NOpers.Misc;
				if(this.Owner is ExpressionPoint)
				{
					oper[0] = this.Owner as ExpressionPoint;
					res.Add(oper);
				}
			}
		}

		/// <summary>
		/// Получить список всех типов из которых идут статические
		/// вызовы методов
		/// </summary>
		/// <param name="res">Список типов</param>
		/// <param name="it">Узел</param>
		public override void GetScriptImportTypes(List<UType> res,IStructNode it)
		{
			// Types from the base node and from the arguments are gathered before the call's own
			// type.
			base.GetScriptImportTypes(res,it);
			foreach(var m in this.m_Args)
			{
				if(m.Value==null) { continue; }
				m.Value.GetScriptImportTypes(res,it);
			}
			//Если вызов реальный и у метода родитель - тип и метод статический то добавляем тип
			var uMeth = this.Real as UMemberMethod;
			// Only static calls on user types need the owning type imported; the Contains check
			// keeps the list free of duplicates.
			if(uMeth!=null && uMeth.Owner is UType && uMeth.IsStatic && !res.Contains(uMeth.Owner as UType))
			{
				res.Add(uMeth.Owner as UType);
			}
			//Если метод системный и в нем есть ресурс то добавляем его
			if(this.Real is SMemberMethod)
			{
				var targ = (this.Real as SMemberMethod).GetTarget(it.Lang);
				// System methods that use resources pull in the resources type, except for Python.
				if(targ!=null && targ.UseResources && it.Lang!=TargetLang.Python)
				{
					var t = Global.Linker.SearchResourcesType(it.OwnerType);
					if(t is UType && !res.Contains(t as UType))
					{
						res.Add(t as UType);
					}
				}
			}
		}

		/// <summary>
        /// Добавить список используемых типов и членов (Полнота) метод
        /// </summary>
        /// <param name="res">Список</param>
        public override void GetTypesAndMembers(Dictionary<IType,List<IMember>> res)
        {
			base.GetTypesAndMembers(res);
			foreach(var m in this.m_Args)
			{
				if(m.Value==null) { continue; }
				m.Value.GetTypesAndMembers(res);
			}
			var real = this.Real;
			if(real==null || real.Owner==null) { return; }
			List<IMember> mems;
			// The owner's member list is created on first use, and each method is recorded once.
			if(res.TryGetValue(real.Owner,out mems)==false)
			{
				res.Add(real.Owner,mems=new List<IMember>());
			}
			if(mems.Contains(real)==false)
			{
				mems.Add(real);
			}
        }

		/// <summary>
		/// Клонировать выражение
		/// </summary>
		/// <returns>Копию выражения</returns>
		public override Expression Clone()
		{
			var res = new ExpressionMethod();
			res.Name = this.Name;
			res.Real = this.Real;
			res.Delegate = this.Delegate;
			res.IgnoreReal = this.IgnoreReal;
			// The value type is copied through the property, so the clone stores whatever ValTyp
			// returns now, including a lambda return type, as its own type.
			res.ValTyp = this.ValTyp;
			for(var ind=0;ind<this.m_Args.Count;++ind)
			{
				// Arguments are cloned one by one and added through the indexer, which sets their
				// owner to the clone.
				res[ind] = this.m_Args[ind].Clone();
			}
			return res;
		}

		/// <summary>
		/// Является ли выражение простым
		/// </summary>
		/// <param name="pars">Параметры</param>
		/// <returns>Всегда простое</returns>
		public override Boolean IsSimple(GenParams pars)
		{
			return true;
		}

		/// <summary>
		/// Является ли это вызов метода
		/// </summary>
		public override Boolean IsMethod => true;

		/// <summary>
        /// Собрать все возможные исключительные ситуации
        /// </summary>
        /// <param name="ex">Список типов исключений</param>
		/// <param name="mem">Список методов</param>
        public override void GetExceptions(List<IType> ex,List<IMemberMethod> mem)
        {
			// Methods already in the list are skipped, which also ends recursion through calls
			// that refer back to each other.
			if(this.Real!=null && mem.Contains(this.Real)==false)
			{
				mem.Add(this.Real);
				//Добавляем все override методы
				if(this.Real is UMemberMethod)
				{
					// Overrides are added too, since a virtual call may land in any of them.
					foreach(var o in (this.Real as UMemberMethod).Overrides)
					{
						if(mem.Contains(o)==false)
						{
							mem.Add(o);
						}
					}
				}
			}
			if(this.Delegate is IHasValueType)
			{
				var dim = (this.Delegate as IHasValueType).ValTyp;
				// For delegate calls the delegate's signature method is recorded so its exceptions
				// are collected.
				if(dim!=null && dim.DelegateMethod!=null)
				{
					if(mem.Contains(dim.DelegateMethod)==false)
					{
						mem.Add(dim.DelegateMethod);
					}
				}
			}
			//Запрос по аргументам
			foreach(var a in this.m_Args)
			{
				if(a.Value==null) { continue; }
				a.Value.GetExceptions(ex,mem);
			}
			foreach(var t in Throws)
			{
				if(ex.Contains(t)==false)
				{
					ex.Add(t);
				}
			}
        }

        /// <summary>
        /// Скорректировать выражение
        /// </summary>
        /// <param name="it">Элемент</param>
        /// <param name="left">Это левое значение</param> 
        /// <returns>Скорректированное выражение</returns>
        public override Expression Correct(IStructNode it,Boolean left)
        {
			foreach(var a in this.m_Args)
			{
				if(a.Value==null) { continue; }
				// Lambdas are left uncorrected here; they are corrected later, once the
				// parameter's delegate type is known.
				if(!(a.Value is IExpressionLambda))
				{
					a.Value = a.Value.Correct(it,false);
				}
				a.Value.Owner = this;
			}
			//Если экшип установлено, то не будем коректировать
			if(this.IgnoreReal) { return this; }
			//Если процедура unchecked или checked
			if(this.Name=="unchecked" || this.Name=="checked")
			{
				if(this.m_Args.Count==1 && this.m_Args[0].Value is ExpressionTotype)
				{
					(this.m_Args[0].Value as ExpressionTotype).IsChecked = this.Name=="checked" ? 1 : 2;
					// Checked or unchecked around one cast is folded into the cast (1
					// for checked, 2 for unchecked) and the cast replaces this call.
					return this.m_Args[0].Value;
				}
			}
			//Проверяем поиск по переменным
			var reals = Global.Linker.SearchVar(this.Name,this,it) as IHasValueType;
			if(reals!=null && reals.ValTyp!=null)
            {
                // A name that resolves to an event or a delegate-typed variable is a delegate
                // call, and no method lookup is done.
                if(reals.ValTyp.IsEvent || (reals.ValTyp.Real!=null && reals.ValTyp.Real.Typ==TypeKind.Delegate))
                {
                    this.Delegate = reals as IVariable;
                    return this;
                }
            }
            //Если есть то все хорошо иначе поиск метода
			//И если метод еще не установлен иначе ничего не делаем
			if(this.Real==null && this.Delegate==null)
			{
				var list = MethodArgument.ConvertToValues(this.m_Args,it.Lang);
				// When called through a point whose left side is typed as a user type, the method
				// is looked up in that type; otherwise it is looked up from the current node.
				if(this.Owner is ExpressionPoint && (this.Owner as ExpressionPoint).LVal is IHasValueType && ((this.Owner as ExpressionPoint).LVal as IHasValueType).ValTyp!=null)
				{
					var tt = ((this.Owner as ExpressionPoint).LVal as IHasValueType).ValTyp;
					if(tt.Real is UType)
					{
						this.Real = Global.Linker.SearchMethod(this.Name,list,this,tt.Real as UType);
					}
					else
					{
						this.Real = Global.Linker.SearchMethod(this.Name,list,this,it);
					}
				}
				else
				{
					this.Real = Global.Linker.SearchMethod(this.Name,list,this,it);
				}
				if(this.Real==null)
				{
					if(this.m_Args.Count > 1)
					{
						// A failed multi-argument Write or WriteLine on ConsoleHelper is rewritten
						// as a call with a single string.Format argument built from the original
						// arguments, then resolved again.
						if(this.Name=="Write" || this.Name=="WriteLine")
						{
							if(this.Owner.ToString().Contains("ConsoleHelper"))
							{
								//Создаем заглушку - бокс
								var bm = new ExpressionMethod();
								bm.Name = "Format";
								var vtyp = new ValType("string");
								vtyp.Link();
								bm.Real = Global.Linker.FindMethod(vtyp.Real,"Format",MethodArgument.ConvertToValues(this.m_Args,it.Lang),this,false);
								for(var ii=0;ii<this.m_Args.Count;++ii)
								{
									bm[ii] = this.m_Args[ii];
								}
								//Устанавливаем боксовый метод с параметром
								this.m_Args = new List<MethodArgument>();
								this[0] = new MethodArgument() { Value = bm, ValTyp = vtyp };
								this.Real = Global.Linker.SearchMethod(this.Name,MethodArgument.ConvertToValues(this.m_Args,it.Lang),this,it);
							}
						}
					}
				}
			}
			if(this.Real!=null)
			{
				//Заполняем вообще все типы????!!!!
				var indm = 0;
				// An extension method's first parameter is the receiver, so argument 0 is matched
				// with parameter 1.
				if(this.Real.ParamsCount>0 && this.Real.GetParam(0).IsThis) { ++indm; }
				for(int i=0;(i<this.m_Args.Count && indm<this.Real.ParamsCount);++i,++indm)
				{
					var p = this.Real.GetParam(indm);
					// A catch-all or params parameter ends typing, since no later parameter maps one-to-one.
					if(p==null || p.IsAny || p.IsParams) { break; }
					if(!p.IsAnyOne && p.ValTyp!=null)
					{
						//Устанавливаем реальный тип
						ValType vTyp;
						vTyp = new ValType(p.ValTyp);
						if(this.Owner is ExpressionPoint)
						{
							// Generic parameter types are bound using the receiver's type, so a T
							// parameter gets the receiver's actual generic argument.
							vTyp.AttachGens((this.Owner as ExpressionPoint).Left.ValTyp);
						}
						this.m_Args[i].SetRealValType(it,vTyp);
						if(p.ValTyp.DelegateMethod!=null)
						{
							//Если аргумент метода - делегат
							var vm = this.m_Args[i].Value as IExpressionLambda;
							if(vm!=null)
							{
								// A lambda argument takes the parameter's delegate type and is
								// corrected only now, so its parameters can be typed.
								vm.Delegate = new ValType(p.ValTyp);
								if(this.Owner is ExpressionPoint)
								{
									vm.Delegate.AttachGens((this.Owner as ExpressionPoint).Left.ValTyp);
								}
								this.m_Args[i].Value = this.m_Args[i].Value.Correct(it);
								this.m_Args[i].Value.Owner = this;
								//Устанавливаем тип возврата если есть
								if(this.Real.ValTyp!=null && this.Real.ValTyp.GenArgs.Count>0 && this.Real.ValTyp.GenArgs[0]!=null && vm.RetValTyp!=null && p.ValTyp.DelegateMethod.ValTyp!=null)
								{
									var vvv = false;
									var name = p.ValTyp.DelegateMethod.ValTyp.BaseName;
									var gp = this.Real.ValTyp.GenArgs[0];
									// When the delegate returns the method's first generic
									// parameter, that parameter is replaced by the lambda's return
									// type; for example, a method returning List<T> called with a
									// lambda returning int gets List<int>.
									if(name==gp.Name)
									{
										vvv = true;
									}
									else if(gp.ValTyp!=null && gp.ValTyp.BaseName==name)
									{
										vvv = true;
									}
									if(vvv==true)
									{
										this.LambdaRetVal = new ValType(this.Real.ValTyp);
										this.LambdaRetVal.GenArgs.Clear();
										this.LambdaRetVal.GenArgs.Add(new GenericArgument() { Name = name, ValTyp = new ValType(vm.RetValTyp)});
										this.LambdaRetVal.GetArrayItemType();
									}
								}
							}
							else if(this.m_Args[i].Value is ExpressionVar && (this.m_Args[i].Value as ExpressionVar).Real==null && (this.m_Args[i].Value as ExpressionVar).Handler!=null)
							{
								// A method group that was not resolved is registered as a handler
								// on the owning type using the delegate type.
								var rhan = it.OwnerType.RegisterHandler(p.ValTyp,(this.m_Args[i].Value as ExpressionVar).Handler);
								if(rhan!=null)
								{
									(this.m_Args[i].Value as ExpressionVar).Real = rhan;
									this.m_Args[i].Value.ValTyp = new ValType(p.ValTyp);
								}
							}
						}
					}
				}
				//Заполнить пустые параметры методов
				for(;indm<this.Real.ParamsCount;++indm)
				{
					var p = this.Real.GetParam(indm);
					if(p==null || p.DefaultVal==null) { break; }
					var a = new MethodArgument();
					a.Value = p.DefaultVal.CloneValue() as Expression;
					a.SetRealValType(it,p.ValTyp);
					this[this.m_Args.Count] = a;
				}
				//Нужен ли копировальный конструктор - только как параметр метода - не для массива
				var needCopyCtor = false;
				if(this.Real is SMemberMethod)
				{
					ITargetMethod targ = null;
					// For the Rust target, primitive- or reference-specialized targets are
					// tried first, then the general one.
					if(it.Lang==TargetLang.Rust && this.SiblingLVal!=null && this.SiblingLVal.ValTyp!=null)
					{
						//Если есть дженерик кастомный то ставим его
						if(this.SiblingLVal.ValTyp.HasGenWithPrim)
						{
							targ = (this.Real as SMemberMethod).GetTarget(TargetLang.Rustprim);
						}
						else if(this.SiblingLVal.ValTyp.HasGenWithRef)
						{
							targ = (this.Real as SMemberMethod).GetTarget(TargetLang.Rustref);
						}
						if(targ==null)
						{
							targ = (this.Real as SMemberMethod).GetTarget(it.Lang);
						}
						// KeyValuePair members returning a non-primitive plain value need a copy.
						if(this.SiblingLVal.ValTyp.BaseName=="KeyValuePair" && this.Real.ValTyp!=null && !this.Real.ValTyp.IsPrimitive && this.Real.ValTyp.RustTyp==RustRefType.Default)
						{
							needCopyCtor = true;
						}
					}
					else
					{
						targ = (this.Real as SMemberMethod).GetTarget(it.Lang);
					}
					if(targ==null)
					{
						// An unsupported target is reported here but the node is kept; generation
						// later writes an ERROR text for it.
						it.AddError(string.Format("Method {0} not supported in {1}",this.Real,it.Lang));
					}
					else
					{
						// Borrowing targets also need a copy.
						if(targ.RefTyp == RustRefType.RefMut || targ.RefTyp == RustRefType.Ref) { needCopyCtor = true; }
						var args = new List<IExpression>();
						foreach(var a in this.m_Args) { args.Add(a.CreateValue(it.Lang)); }
						// The check gets the left-hand sibling when one exists, so the receiver is
						// seen as well.
						if(SiblingLVal!=null) { targ.CheckCall(it,this.SiblingLVal,args); }
						else { targ.CheckCall(it,this,args); }
					}
				}
				if(this.Real.ValTyp!=null)
				{
					this.ValTyp = new ValType(this.Real.ValTyp);
					if(this.Owner is ExpressionPoint)
					{
						this.ValTyp.AttachGens((this.Owner as ExpressionPoint).Left.ValTyp);
					}
					// When a copy is needed, a plain result is returned as a borrow.
					if(needCopyCtor && this.ValTyp.RustTyp==RustRefType.Default)
					{
						//Если нужен копировальный конструктор но тип rust то преобразуем в ссылку
						this.ValTyp.RustTyp = RustRefType.Ref;
					}
					//Если это GetValues метод и владелец - Enum и аргумент - Typeof и его тип enum
					//то ставим возвращаемый тип по типу аргумента
					if(this.Real is SMemberMethod && this.Real.Name=="GetValues" && this.Real.Owner.Name=="Enum" && this.m_Args[0].Value is ExpressionTypeof && (this.m_Args[0].Value as ExpressionTypeof).SrcType!=null && (this.m_Args[0].Value as ExpressionTypeof).SrcType.IsEnum)
					{
						this.ValTyp = new ValType((this.m_Args[0].Value as ExpressionTypeof).SrcType);
						this.ValTyp.ArrayDim = 1;
					}
				}
				//Смотрим нужно ли оборачивать метод в Point для this параметра
				var nthis = false;
				// A non-static call, other than a constructor, with no receiver is wrapped as
				// this.Call(...); the same happens when the call is itself the left side of a
				// point.
				if(this.Real.IsStatic==false && !(this.Real.IsStatic) && this.Real.Name!=".ctor")
				{
					if(this.Owner is ExpressionPoint==false) { nthis = true; }
					else if((this.Owner as ExpressionPoint).Left==this) { nthis = true; }
				}
				//Создаем оболочку если нужно
				if(nthis)
				{
					var expr = new ExpressionPoint() { Left = new ExpressionVar() { Name = "this" } };
					expr.Left = expr.Left.Correct(it);
					expr.Right = this;
					return expr;
				}
			}
			else
			{
				// A base or this call with no arguments is a constructor chain call and is not an
				// error.
				if(this.Name=="base" || this.Name=="this")
				{
					if(this.m_Args.Count==0)
					{
						//Новый вызов
						return this;
					}
				}
				//To: Типизированный вызов
				if(this.Name=="Clone" && this.m_Args.Count==0 && this.Owner is ExpressionPoint)
				{
					var e = (this.Owner as ExpressionPoint).Left;
					// Clone on a one-dimensional array is kept as a raw clone call with the
					// array's type; it is lowercase.
					if(e.ValTyp!=null && e.ValTyp.ArrayDim==1)
					{
						this.IgnoreReal = true;
						this.Name = "clone";
						this.ValTyp = e.ValTyp;
						return this;
					}
				}
				//Вызов конструктора
				if(this.Name==".ctor" && this.m_Args.Count==0) { return this; }
				//Если ничего не сработало
				it.AddError(string.Format("Method {0} not found",this.Name));
			}
            return this;
        }

        /// <summary>
        /// Получить представление
        /// </summary>
        /// <returns>Преставление</returns>
        public override string ToString()
        {
            var res = new StringBuilder();
            res.AppendFormat("{0}",this.Name);
            if(this.GenArgs.Count>0)
			{
				res.Append('<');
				for(var i=0;i<this.GenArgs.Count;++i)
				{
					if(i>0) { res.Append(", "); }
					res.Append(this.GenArgs[i].ToString());
				}
				res.Append('>');
			}
			res.Append("(");
			foreach(var m in this.m_Args)
            {
                // Arguments are compared by reference to the first one, so the separator goes
                // before every later argument.
                if(m!=this.m_Args[0]) { res.Append(", "); }
                res.Append(m.ToString());
            }
			res.Append(")");
			if(this.ValTyp!=null) { res.AppendFormat(" {0}",this.ValTyp); }
			return res.ToString();
		}

		/// <summary>
        /// Получить список методов с ref параметрами
        /// </summary>
        /// <param name="res">Список методов</param>
        public override void GetMethodsWithRefOutArguments(List<ExpressionMethod> res)
        {
            foreach(var m in this.m_Args)
            {
                if(m.IsRef || m.IsOut) { res.Add(this); return; }
                m.Value?.GetMethodsWithRefOutArguments(res);
            }
        }

		/// <summary>
		/// Сгенерировать представление
		/// </summary>
		/// <param name="res">Результат</param>
		/// <param name="pars">Параметры</param>
		public override void Generate(StringBuilder res,GenParams pars)
		{
			if(pars.Lang==TargetLang.Java) { this._generateJava(res,pars); return; }
			// A Rust reference asked for by the caller is written here, unless the value is one.
			if(pars.Lang==TargetLang.Rust && pars.OutRustRef)
			{
				pars.OutRustRef=false;
				if(this.ValTyp==null || (!this.ValTyp.IsRustRef && !this.ValTyp.IsPrimitive)) res.Append("&");
			}
			this._generateAll(res,pars);
		}

		/// <summary>
		/// Сгенерировать представление Java
		/// </summary>
		/// <param name="res">Результат</param>
		/// <param name="pars">Параметры</param>
		private void _generateJava(StringBuilder res,GenParams pars)
		{
			if(this.Delegate is IHasValueType && (this.Delegate as IHasValueType).ValTyp != null && pars.Lang==TargetLang.Java)
			{
				// A Java event call loops over every subscriber and calls each one; the loop index
				// is named iiid.
				if((this.Delegate as IHasValueType).ValTyp.IsEvent)
				{
					res.Append("for(int iiid = 0; iiid < ");
					this.Delegate.GenerateRef(res,pars,this);
					res.Append(".size(); iiid++) ");
					this.Delegate.GenerateRef(res,pars,this);
					res.Append(".get(iiid)");
				}
				else
				{
					this.Delegate.GenerateRef(res,pars,this);
				}
				res.Append(".call(");
				for(var a=0;a<this.m_Args.Count;++a)
				{
					if(a>0) { res.Append(", "); }
					this.m_Args[a].Generate(res,pars);
				}
				res.Append(")");
			}
			else
			{
				if(this.Real!=null)
				{
					//Если неподдерживается - пропустить
					var targ = this.Real as ITargetMethod;
					if(this.Real is SMemberMethod) { targ = (this.Real as SMemberMethod).GetTarget(pars.Lang); }
					if(targ!=null && targ.Ignored)
					{
						// An ignored target writes nothing; inside a point, Rollback is also
						// applied to the text already written for the receiver.
						if(this.Owner is ExpressionPoint) { this.Rollback(res); } return;
					}
					if(targ==null)
					{
						res.AppendFormat("ERROR: {0} not supported in {1}",this.Real,pars.Lang);
						return;
					}
					//Вызываем представление реального метода
					var args = new List<IExpression>();
					foreach(var a in this.m_Args) { args.Add(a.CreateValue(pars.Lang)); }
					targ.GenerateCall(res,pars,this.SiblingLVal ?? this,args,this.GenArgs);
				}
				else
				{
					//Не задан тип вызываем через точку
					if(this.Name==".ctor")
					{
						//Удаляем последний символ если . и он есть
						if(res[res.Length-1]=='.') { res.Length -= 1; }
						//Если нет аргументов - добавляем окончание - иначе - не ставим
						if(this.m_Args.Count==0)
						{
							res.Append("()"); return;
						}
					}
					else
					{
						res.AppendFormat("{0}",this.Name);
					}
					res.Append("(");
					for(var a=0;a<this.m_Args.Count;++a)
					{
						if(a>0) { res.Append(", "); }
						this.m_Args[a].Generate(res,pars);
					}
					res.Append(")");
					// An unresolved call is marked as an error in the output unless IgnoreReal
					// accepted it.
					if(!this.IgnoreReal) { res.Append(" /* error */"); }
				}
			}
		}

		/// <summary>
		/// Сгенерировать представление All
		/// </summary>
		/// <param name="res">Результат</param>
		/// <param name="pars">Параметры</param>
		private void _generateAll(StringBuilder res,GenParams pars)
		{
			//Если делегат - то другой вызов
			if(this.Delegate is IHasValueType && (this.Delegate as IHasValueType).ValTyp != null)
			{
				if(pars.Lang==TargetLang.Python)
				{
					if((this.Delegate as IHasValueType).ValTyp.IsEvent)
					{
						res.Append("for iiid in range(len(");
						this.Delegate.GenerateRef(res,pars,this);
						res.Append(")): ");
						this.Delegate.GenerateRef(res,pars,this);
						res.Append("[iiid]");
					}
					else
					{
						this.Delegate.GenerateRef(res,pars,this);
					}
					res.Append(".call(");
					for(var a=0;a<this.m_Args.Count;++a)
					{
						if(a>0) { res.Append(", "); }
						this.m_Args[a].Generate(res,pars);
					}
					res.Append(")");
					return;
				}
				else if(pars.Lang==TargetLang.PHP)
				{
					if((this.Delegate as IHasValueType).ValTyp.IsEvent)
					{
						res.Append("foreach(");
						this.Delegate.GenerateRef(res,pars,this);
						res.Append("->items as $eventitem) $eventitem");
					}
					else
					{
						this.Delegate.GenerateRef(res,pars,this);
					}
					res.Append("->call(");
					for(var a=0;a<this.m_Args.Count;++a)
					{
						if(a>0) { res.Append(", "); }
						this.m_Args[a].Generate(res,pars);
					}
					res.Append(")");
					return;
				}
				else if(pars.Lang==TargetLang.JS)
				{
					if((this.Delegate as IHasValueType).ValTyp.IsEvent)
					{
						res.Append("for(const eventitem of ");
						this.Delegate.GenerateRef(res,pars,this);
						res.Append(") eventitem");
					}
					else
					{
						this.Delegate.GenerateRef(res,pars,this);
					}
					res.Append(".call(");
					for(var a=0;a<this.m_Args.Count;++a)
					{
						if(a>0) { res.Append(", "); }
						this.m_Args[a].Generate(res,pars);
					}
					res.Append(")");
					return;
				}
				else if(pars.Lang==TargetLang.CSharp)
				{
					// C# calls a delegate or event directly.
					this.Delegate.GenerateRef(res,pars,this);
					res.Append("(");
					for(var a=0;a<this.m_Args.Count;++a)
					{
						if(a>0) { res.Append(", "); }
						this.m_Args[a].Generate(res,pars);
					}
					res.Append(")");
					return;
				}
			}
			//Обычный вызов
			if(this.Real!=null)
			{
				if(this.Real.Name=="ToString" && this.ArgsCount==0)
				{
					if(pars.Lang==TargetLang.PHP && this.Owner is ExpressionPoint)
					{
						var e = (this.Owner as ExpressionPoint).Left;
						// In PHP, ToString() on anything other than base, this or a bool (True/False
						// by its description) becomes strval(receiver).
						if((!(e is ExpressionVar) || ((e as ExpressionVar).Name!="base" && (e as ExpressionVar).Name!="this")) && !(e.ValTyp!=null && e.ValTyp.IsBoolean))
						{
							this.Rollback(res);
							res.Append("strval(");
							(this.Owner as ExpressionPoint).Left.Generate(res,pars);
							res.Append(')'); return;
						}
					}
					if(pars.Lang==TargetLang.Rust
					&& this.Owner is ExpressionPoint)
					{
						var e = (this.Owner as ExpressionPoint).Left;
						// For Rust, ToString on standard system primitives but bool (True/False by
						// its description) is written as a converted string.
						if(e.ValTyp!=null && e.ValTyp.IsSystem && e.ValTyp.IsStdPrimitive && !e.ValTyp.IsBoolean)
						{
							this.Rollback(res);
							res.Append("NString::from_string(&");
							e.Generate(res,pars);
							res.Append(".to_string())");
							return;
						}
					}
				}
				//Если неподдерживается - пропустить
				var targ = this.Real as ITargetMethod;
				if(this.Real is SMemberMethod)
				{
					//Если целевая программа Rust и метод KeyValuePair то используем методы доступа
					if(pars.Lang==TargetLang.Rust && this.SiblingLVal!=null && this.SiblingLVal.ValTyp!=null && this.SiblingLVal.ValTyp.BaseName=="KeyValuePair")
					{
						if((this.Real as SMemberMethod).CheckName("GetKey"))
						{
							// KeyValuePair accessors become field access with the dot removed,
							// giving pair_key or pair_value.
							if(res[res.Length-1]=='.') { res.Length -= 1; }
							res.Append("_key"); return;
						}
						if((this.Real as SMemberMethod).CheckName("GetValue"))
						{
							if(res[res.Length-1]=='.') { res.Length -= 1; }
							res.Append("_value"); return;
						}
					}
					//Microsoft C++ не поддерживает все методы дженериков
					if(pars.Lang==TargetLang.Rust && this.SiblingLVal!=null && this.SiblingLVal.ValTyp!=null)
					{
						//Если есть дженерик кастомный то ставим его
						if(this.SiblingLVal.ValTyp.HasGenWithPrim)
						{
							targ = (this.Real as SMemberMethod).GetTarget(TargetLang.Rustprim);
						}
						else if(this.SiblingLVal.ValTyp.HasGenWithRef)
						{
							targ = (this.Real as SMemberMethod).GetTarget(TargetLang.Rustref);
						}
						if(targ==null)
						{
							targ = (this.Real as SMemberMethod).GetTarget(pars.Lang);
						}
					}
					else
					{
						targ = (this.Real as SMemberMethod).GetTarget(pars.Lang);
					}
				}
				if(targ==null)
				{
					res.AppendFormat("ERROR: {0} not supported in {1}",this.Real,pars.Lang);
					return;
				}
				//Вызываем представление реального метода
				var args = new List<IExpression>();
				for(var i=0;i<this.m_Args.Count;++i)
				{
					var a = this.m_Args[i];
					var aexpr = a.CreateValue(pars.Lang);
					args.Add(aexpr);
				}
				targ.GenerateCall(res,pars,this.SiblingLVal ?? this,args,this.GenArgs);
			}
			else
			{
				//Не задан тип вызываем через точку
				var name = this.Name;
				if(this.Name==".ctor")
				{
					if(pars.Lang == TargetLang.PHP)
					{
						name = "__construct";
					}
					else if(pars.Lang == TargetLang.JS)
					{
						name = "";
						// In JS a constructor call takes its name from the text before it,
						// so the last character written is removed.
						res.Length -= 1;
					}
					else if(pars.Lang == TargetLang.Python)
					{
						name = "__init__";
					}
				}
				res.AppendFormat("{0}",name);
				res.Append("(");
				for(var a=0;a<m_Args.Count;++a)
				{
					if(a>0) { res.Append(", "); }
					this.m_Args[a].Generate(res,pars);
				}
				res.Append(")");
				// An unresolved call is marked as an error only if its name was not remapped to a
				// constructor name.
				if(!IgnoreReal && name==this.Name) { res.Append(pars.Lang==TargetLang.Python ? " # error " : "/* error */"); }
			}
		}

		/// <summary>
        /// Создать метод с аргументами
        /// </summary>
        /// <param name="it">Узел</param>
        /// <param name="prop">Экспрешен</param>
        /// <param name="m">Метод</param>
        /// <param name="args">Аргументы</param>
        /// <returns>Полученный экспрешен</returns>
        public static Expression CreateMethod(IStructNode it,Expression prop,IMemberMethod m,List<Expression> args)
        {
			// The method is already chosen, so no lookup is done; the result type comes from the
			// method for Rust, otherwise from the property.
			var res = new ExpressionMethod(){Real = m, Name = m.Name};
			//Если ТАРГЕТ мс-раст и тип заполнен то сразу ставим
			if(it.Lang==TargetLang.Rust && m.ValTyp!=null)
			{
				//Настоящий тип метода - с генериками и прочим
				res.ValTyp = new ValType(m.ValTyp);
			}
			else if(prop.ValTyp!=null)
			{
				//По идентификатору типа - без генериков - может быть сгенерированим 
				res.ValTyp = new ValType(prop.ValTyp);
			}
			//Упаковываем индексы в List - если это массив
			var arr = prop as ExpressionArray;
			// For an indexer, the index arguments come first, then the extra arguments, as in a
			// setter taking the index and then the value.
			if(arr!=null)
			{
				var lst = new List<Expression>();
				for(var ai=0;ai<arr.ArgsCount;++ai)
				{
					lst.Add(arr[ai]);
				}
				if(args!=null) { lst.AddRange(args); }
				args = lst;
			}
			if(args!=null)
			{
				for(var i=0;i<args.Count;++i)
				{
					// Arguments are cloned so the caller's expressions are not re-parented.
					var ma = new MethodArgument() { Value = args[i].Clone() };
					ma.Value = ma.Value.Correct(it);
					//Если нет типа и тип установлен - то ставим тип
					if(i<m.ParamsCount && m.GetParam(i).ValTyp!=null)
					{
						ValType vtyp;
						vtyp = new ValType(m.GetParam(i).ValTyp);
						//Заполняем генерик типами
						if(vtyp!=null && vtyp.RealGenParam!=null && arr!=null && arr.Index!=null)
						{
							vtyp.AttachGens(arr.Index.ValTyp);
						}
						ma.SetRealValType(it,vtyp);
					}
					res[res.ArgsCount] = ma;
				}
			}
			//Создаем свойство вида вызова и возвращаем
			if(prop is ExpressionVar) { return res; }
			if(prop is ExpressionPoint)
			{
				var point = prop as ExpressionPoint;
				// A point property keeps its receiver and has the call swapped in as its right
				// side.
				point.Right = res;
				return point.Correct(it);
			}
			if(arr!=null)
			{
				var point = new ExpressionPoint() { Left = arr.Index, Right = res };
				return point.Correct(it);
			}
			it.AddError(string.Format("Can't create method {0} for property {1}",m,prop));
			// Any other property shape is reported and gives null, which callers have to handle.
			return null;
        }
    }
}
