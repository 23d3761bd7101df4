/*
 * Declares the contracts that link a parsed source tree to text generation for several target
 * languages. Tree nodes implement IStructNode to reach their owning and root types and to report
 * diagnostics. Expressions implement IGenerable and IHasValueType, so each can append target code
 * to a shared StringBuilder. Types come in two kinds: SType for library-described types mapped per
 * target, and UType for user types, which are also tree nodes. Linker resolves names, types and
 * methods and writes the output for each language. TargetLangSupport adjusts identifiers for each
 * target.
 */
using System.Collections.Generic;
using System.Text;

namespace VelraVex
{
    public interface IGenerable
    {
        /// <summary>
        /// Output is appended to res rather than returned, so a whole tree can write into one
        /// buffer. That is why IExpression.Rollback works on the same builder.
        /// </summary>
        void Generate(StringBuilder res, GenParams pars);
    }

    /// <summary>
    /// A node in the parsed program tree. It reports errors and warnings and gives access to its
    /// enclosing and root types.
    /// </summary>
    public interface IStructNode
    {
        /// <summary>
        /// Parent is the only settable link here, so a node can be re-attached after creation;
        /// OwnerType, RootType and Lang are read-only.
        /// </summary>
        IStructNode Parent { get; set; }
        UType OwnerType { get; }
        UType RootType { get; }
        TargetLang Lang { get; }
        void AddError(string msg);
        void AddWarning(string msg);
        /// <summary>
        /// Takes a leading part of a message (startMsg) rather than a whole message.
        /// </summary>
        void RemoveError(string startMsg);
        int GetRandVal(); 
    }

    /// <summary>
    /// An expression that can emit target code; LVal and the related members give the object it is
    /// applied to.
    /// </summary>
    public interface IExpression : IGenerable, IHasValueType
    {
        IExpression Owner { get; }

        IExpression SiblingLVal { get; }
        IExpression OwnerLVal { get; }
        IExpression LVal { get; }
        /// <summary>
        /// Optimize receives the node it as context and returns an expression, so callers should
        /// keep the returned value rather than assume the change happens in place.
        /// </summary>
        IExpression CloneValue();
        IExpression Optimize(IStructNode it);
        /// <summary>
        /// IsSimple depends on pars, so the same expression can count as simple under one set of
        /// generation parameters and not under another.
        /// </summary>
        bool IsSimple(GenParams pars);
        bool IsForeachSet { get; }
        /// <summary>
        /// Rollback takes back output already written to res.
        /// </summary>
        void Rollback(StringBuilder res);

        string ConstantString { get; }
    }

    public interface ICanHasGenericParams
    {
        /// <summary>
        /// This GenParams is a list of generic parameters and is unrelated to the GenParams class
        /// passed to Generate, despite the shared name.
        /// </summary>
        List<GenericParameter> GenParams { get; }
        GenericParameter FindGenParam(string name);
    }

    public interface ICanHasGenericArguments
    {
        List<GenericArgument> GenArgs { get; }
    }

    public interface INameable
    {
        string Name { get; }
    }

    public interface IType : ICanHasGenericParams
    {
        /// <summary>
        /// TypeKind lists Undefined last, so default(TypeKind) is Class. In TargetLang and
        /// ModifyMode, Undefined is first, so their defaults are Undefined.
        /// </summary>
        TypeKind Typ { get; }
        string Name { get; }
        bool IsSystem { get; }
        List<ValType> Basetypes { get; }
        ValType ArrayItemType { get; }
        List<IMember> Members { get; }

        void GenerateRef(StringBuilder res, GenParams pars);
        /// <summary>
        /// Unlike GenerateRef, this also receives the ValType at the use site, so the written
        /// reference can depend on it as well as on the type.
        /// </summary>
        void GenerateRefFromValType(ValType vt, StringBuilder res, GenParams pars);
    }

    /// <summary>
    /// A type described by the system library. It can redirect to another type, be ignored for a
    /// target, and map to a per-language name.
    /// </summary>
    public interface SType : IType, ICanHasGenericParams
    {
        bool IsIgnorable(TargetLang lang);
        ValType RedirectToType { get; }
        /// <summary>
        /// Matched against generic parameter counts in TypeHelper.Contains when deciding whether
        /// two same-named types are the same.
        /// </summary>
        int AlwaysGenericCount { get; }
        bool IsDictionary { get; }
        /// <summary>
        /// The nullable flag means a single system type can map to different target names depending
        /// on whether the use is nullable.
        /// </summary>
        string GetTargetName(TargetLang lng, bool nullable);
        string GetTargetWarning(TargetLang lng);
        string GetTargetError(TargetLang lng);
        void AddLib(GenParams pars);
    }

    /// <summary>
    /// A user-defined type, which is also a tree node.
    /// </summary>
    public interface UType : IType, ICanHasGenericParams, IStructNode
    {
        List<UType> ImportTypes { get; }
        /// <summary>
        /// Registers a handler method against a delegate type and hands back a field.
        /// RegisterRunnableHandler does the same without a delegate type.
        /// </summary>
        IMemberField RegisterHandler(ValType deleg, IMemberMethod handl);
        IMemberMethod CreateNewInitialsMethod(IType realType, IExpression ne, string nam, IStructNode it);
        IMemberField RegisterRunnableHandler(IMemberMethod handl);
        /// <summary>
        /// The operator argument is typed as object, so any key form is accepted at compile time.
        /// </summary>
        IMemberMethod FindOverlayMethod(object op);
        RustSpecType SpecTyp { get; }
        bool SupportToString { get; }

        /// <summary>
        /// Tag is an untyped, settable slot; IVariable and UMemberMethod declare one as well.
        /// </summary>
        object Tag { get; set; }
    }


    public interface IHasValueType
    {
        ValType ValTyp { get; set; }
    }

    public interface IHasGetSetMethods
    {
        /// <summary>
        /// GetMethod and SetMethod can be assigned, but GetMutMethod is read-only.
        /// </summary>
        IMemberMethod GetMethod { get; set; }
        IMemberMethod GetMutMethod { get; }
        IMemberMethod SetMethod { get; set; }
    }

    public interface IMember : IHasValueType
    {
        bool IsStatic { get; }
        bool IsSystem { get; }
        bool IsPrivate { get; }
        /// <summary>
        /// Owner here is the declaring IType, whereas IExpression.Owner is another expression.
        /// </summary>
        IType Owner { get; }

    }

    public interface IMemberField : IMember, IHasValueType, IVariable, INameable
    {
        IExpression DefaultVal { get; }
        bool IsEnumItem { get; }
        bool CanSignedOverflow { get; }
        bool IsLockObj { get; set; }
        bool IsReadOnly { get; }

    }

    public interface IMemberMethod : IMember, IHasValueType, ICanHasGenericParams, INameable
    {
        /// <summary>
        /// Name is redeclared although INameable already has it. In C#, one public Name property
        /// implements both.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Name lookup uses CheckName rather than plain equality of Name.
        /// </summary>
        bool CheckName(string name);
        /// <summary>
        /// Parameters are reached by index together with ParamsCount rather than as a list.
        /// </summary>
        int ParamsCount { get; }
        IMethodParameter GetParam(int i);
        bool ChangeListLength { get; }
        /// <summary>
        /// Through ModifyMode, the result can be Undefined as well as NotModif or Modif.
        /// </summary>
        ModifyMode ModifyInstance { get; }
        bool IgnoreRefOutParams { get; }
        List<IType> AllThrowedExceptions { get; }
        /// <summary>
        /// Links an accessor method back to the property or indexer that exposes its get and set
        /// methods.
        /// </summary>
        IHasGetSetMethods GetSetParent { get; }
    }

    public interface IMemberIndexer : IMember, IHasValueType, IHasGetSetMethods
    {
        int ParamsCount { get; }
        IMethodParameter GetParam(int i);
    }

    public interface IMemberSubtype : IMember, IHasValueType
    {
        IType SubType { get; }
    }

    public interface IMethodParameter : IHasValueType, ITargetNameable
    {
        bool IsRef { get; }
        bool IsOut { get; }
        bool IsParams { get; }
        bool IsThis { get; }
        /// <summary>
        /// IsAny matches all remaining arguments; IsAnyOne matches one argument of any type.
        /// </summary>
        bool IsAny { get; }
        bool IsAnyOne { get; }
        /// <summary>
        /// Parameters carry their own ModifyMode separately from the method's ModifyInstance.
        /// </summary>
        ModifyMode ModifyInstance { get; }
        IExpression DefaultVal { get; }

    }

    public interface SMemberMethod : IMemberMethod, IMember, IHasValueType, ICanHasGenericParams, INameable
    {
        ITargetMethod GetTarget(TargetLang lang);
    }

    public interface SMemberField : IMemberField, IMember, IHasValueType, IVariable, INameable
    {
        ITargetField GetTarget(TargetLang lang);
    }


    public interface IVariable : INameable
    {
        /// <summary>
        /// lval is the expression the variable is accessed through, so the written reference can be
        /// qualified by it.
        /// </summary>
        void GenerateRef(StringBuilder res, GenParams pars, IExpression lval);

        object Tag { get; set; }
    }

    public interface IOperator : IStructNode
    {
        List<string> Comments { get; }
    }

    public interface UMemberField : IMemberField, IMember, IHasValueType, IVariable, INameable, ITargetField, ITargetNameable {
        /// <summary>
        /// Fills the caller's dictionary, which is keyed by type and holds a list of members for
        /// each key.
        /// </summary>
        void GetTypesAndMembers(Dictionary<IType, List<IMember>> res);
    }

    public interface UMemberMethod : IMemberMethod, IMember, IHasValueType, ICanHasGenericParams, INameable, ITargetMethod, ITargetNameable
    {
        List<UMemberMethod> Overrides { get; }
        IMemberMethod Overrided { get; }
        List<UMemberMethod> CalledMethods { get; }
        List<UType> LocalImportTypes { get; }
        /// <summary>
        /// Throw analysis is split into three calls: prepare, process and post. Process takes an
        /// optional remove flag that defaults to false.
        /// </summary>
        void CalcThrowsPrepare();
        void CalcThrowsProcess(bool remove = false);
        void CalcThrowsPost();

        bool IsUnitTest { get; }
        void GetTypesAndMembers(Dictionary<IType, List<IMember>> res);
        /// <summary>
        /// Both CalcModify methods take a shared list of methods, stack, that the caller passes in.
        /// </summary>
        ModifyMode CalcModify(List<UMemberMethod> stack);
        ModifyMode CalcModifyParam(IMethodParameter p, List<UMemberMethod> stack);

        object Tag { get; set; }
    }

    public interface ITargetMethod : ITargetNameable
    {
        bool Ignored { get; }
        RustRefType RefTyp { get; }
        /// <summary>
        /// gens defaults to null, so callers without explicit generic arguments may omit it.
        /// </summary>
        void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens = null);
        void CheckCall(IStructNode it, IExpression lval, List<IExpression> args);

        bool UseResources { get; }
    }

    public interface ITargetNameable
    {
        string TargetName { get; }
    }


    /// <summary>
    /// Parser and linker services used through Global.Linker, including per-target output writers.
    /// </summary>
    public interface Linker
    {
        string GetEngineVersion();
        /// <summary>
        /// test presumably requests a trial link; its effect is not shown here.
        /// </summary>
        void LinkValType(ValType vt, object cur, bool test = false);
        /// <summary>
        /// ignoreBase, lev and isLambdaArg are optional and default to false, 0 and false.
        /// </summary>
        IMemberMethod FindMethod(IType typ, string name, List<IExpression> args, object cur, bool ignoreBase = false, int lev = 0, bool isLambdaArg = false);
        IMemberField CreateMemberField(IStructNode own, ValType vt, string name, string targetName);
        IExpression ParseDollarString(IStructNode own, string val);
        ValType CreateWrapperType(ValType wt, TargetLang lang);

        IVariable SearchVar(string name, IExpression cur, IStructNode it);
        IMemberMethod SearchMethod(string name, List<IExpression> args0, IExpression cur, IStructNode it, bool isLambdaArg = false);
        IType SearchResourcesType(IType cur);
        List<string> GetResourceTypeFileNames(IType rsTyp);
        IStructNode SearchResource(string name, IStructNode cur);
        IStructNode SearchNamespace(string name, IStructNode cur);
        /// <summary>
        /// gen is an integer count passed with the name, so same-named types can be told apart by
        /// their generic arity.
        /// </summary>
        IType SearchType(string name, int gen, IStructNode cur);
        IType ObjectType { get; }
        List<IType> GetAssemblyTypes(IType curType);

        object ParseNamespace(object file, List<string> ignoredNs, IStructNode nsp);
        IType CreateDefResourceType();
        IType CreateUserType(IStructNode own, string name, string targetname);

        void CorrectExe(UType typ, IStructNode nsp);

        /// <summary>
        /// Each target has its own save method with the same base path, file list and namespace
        /// arguments. Only SaveAllJava adds outBom.
        /// </summary>
        void SaveAllPy(string basePath, List<string> outFiles, string stdns);
        void SaveAllPHP(string basePath, List<string> outFiles, string stdns);
        void SaveAllJS(string basePath, List<string> outFiles, string stdns);
        void SaveAllRust(string basePath, List<string> outFiles, string stdns);
        void SaveAllJava(string basePath, List<string> outFiles, string stdns, bool outBom);

        /// <summary>
        /// isDocStrings is passed separately from pars.
        /// </summary>
        void GeneratePyDoc(ValType ty, StringBuilder res, GenParams pars, bool isDocStrings);
    }

    /// <summary>
    /// Renames identifiers so they stay valid in each target language, for example to avoid
    /// keywords.
    /// </summary>
    public interface TargetLangSupport
    {
        /// <summary>
        /// The namespace, type and enum-item methods take the TargetLang directly. The field,
        /// property, method, parameter and local-variable methods take the owning node instead,
        /// which exposes its language through IStructNode.Lang.
        /// </summary>
        string CorrectNamespace(string name, TargetLang lang);
        string CorrectType(string name, TargetLang lang);
        string CorrectEnumitem(string name, TargetLang lang);
        string CorrectField(string name, IStructNode own);
        string CorrectProperty(string name, IStructNode own);
        string CorrectMethod(string name, IStructNode own);
        string CorrectMethodParam(string name, IStructNode own);
        string CorrectLocalVar(string name, IStructNode own);
        bool IsTargetClassname(string name, TargetLang lang);
        bool IsTargetKeyword(string name, TargetLang lang);
    }
}
