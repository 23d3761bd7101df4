/*
 * Turns calls to a system method that looks up manifest resources into code for the target
 * language. CheckCall only reports an error when the linker finds no resource type for the owner
 * type. GenerateCall looks the type up again for the current type, rolls back any lvalue chain,
 * and then writes a call that depends on the language and on the owner method's name. Java, Rust
 * and PHP call a member of the resource type, while JS calls Utils helpers with the dotted path of
 * the type's enclosing nodes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelraVex.Hardcode
{
    class AssemblyResource : SysHardcodeTarget
    {
        public AssemblyResource(SysMethod own, TargetLang lang)
            : base(own, lang)
        {
        }

        public override bool UseResources
        {
            get { return true; }
        }

        public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
        {
            // The check resolves from it.OwnerType, but generation resolves from pars.CurType, so
            // the two can find different types.
            IType typ = Global.Linker.SearchResourcesType( it.OwnerType );
            if ( typ is null ) { it.AddError("Can't find resource class"); }
        }

        public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval, List<IExpression> args, List<GenericArgument> gens)
        {
            IType typ = Global.Linker.SearchResourcesType(pars.CurType);
            if ( typ is null ) { res.Append(" ERROR (no resource class) !!! "); return; }
            // Each lvalue linked through SiblingLVal is rolled back into res before any call text
            // is appended.
            for (IExpression lx = lval; lx is not null; lx = lx.SiblingLVal)
            {
                lx.Rollback(res);
            }
            if ( Lang == TargetLang.Java ) // hack
            {
                typ.GenerateRef(res, pars);
                // Any owner name other than the two tested falls through to the names lookup.
                if (Owner.Name == "GetManifestResourceInfo") { res.Append(".getResourceInfo("); }
                else if (Owner.Name == "GetManifestResourceStream") { res.Append(".getStream("); }
                else { res.Append(".getNames("); }
                // Only the first argument is emitted, and with no arguments the call gets empty
                // parentheses.
                if (args.Count > 0) { args[0].Generate(res, pars); }
                res.Append(")");
                return;
            }
            if ( Lang == TargetLang.Rust ) // hack
            {
                // The type is added to UsedTypes only if it is not already there, so no duplicates
                // are added.
                if ( ! pars.UsedTypes.Contains(typ) ) { pars.UsedTypes.Add(typ); }
                // For example, a resource type named Res is referenced as GS_RES.
                res.AppendFormat("GS_{0}", typ.Name.ToUpper());
                if (Owner.Name == "GetManifestResourceInfo") { res.Append(".get_resource_info("); }
                else if (Owner.Name == "GetManifestResourceStream") { res.Append(".get_stream("); }
                else { res.Append(".get_names("); }
                // The name argument is converted to a string of the RefStatic kind.
                if (args.Count > 0) { ExpressionTotype.GenerateWithConversion(args[0], new ValType("string") { RustTyp = RustRefType.RefStatic }, res, pars); }
                res.Append(")");
                return;
            }
            if ( Lang == TargetLang.PHP ) // hack
            {
                typ.GenerateRef( res, pars );
                if (Owner.Name == "GetManifestResourceInfo") { res.Append("::GetResourceInfo("); }
                else if (Owner.Name == "GetManifestResourceStream") { res.Append("::GetStream("); }
                else { res.Append("::GetNames("); }
                if (args.Count > 0) { args[0].Generate(res, pars); }
                res.Append(")");
                return;
            }
            if ( Lang == TargetLang.JS ) // hack
            {
                // A type that is not a struct node produces no output at all.
                if ( ! (typ is IStructNode) ) { return; }
                List<String> path = new List<string>();
                // Inserting at index 0 while walking up the parents gives an outer-to-inner order,
                // and nodes that are not ITargetNameable are skipped; parents named A then B
                // (outer first) give "A.B".
                for ( IStructNode nod = (typ as IStructNode).Parent; nod is not null; nod = nod.Parent )
                {
                    if ( nod is ITargetNameable )
                    { path.Insert( 0, (nod as ITargetNameable).TargetName ); }
                }
                StringBuilder rp = new StringBuilder();
                foreach ( String cas in path )
                {
                    if ( rp.Length > 0 ) { rp.Append('.'); }
                    rp.Append(cas);
                }
                // Unlike the other branches, args[0] is read here without a count check.
                if (Owner.Name == "GetManifestResourceInfo") { res.AppendFormat("Utils.getResourceInfo('{0}', ", rp.ToString()); args[0].Generate(res, pars); res.Append(")"); }
                else if (Owner.Name == "GetManifestResourceStream") { res.AppendFormat("Utils.getResourceStream('{0}', ", rp.ToString()); args[0].Generate(res, pars); res.Append(")"); }
                else
                {
                    List<string> res2 = Global.Linker.GetResourceTypeFileNames( typ );
                    // A null file list leaves the call with no output.
                    if ( res2 is null ) { return; }
                    res.AppendFormat("Utils.getResourcesNames('{0}', '", rp.ToString());
                    List<string> vis = new List<string>();
                    foreach ( string rf in res2 )
                    {
                        string rfx = System.IO.Path.GetExtension(rf);
                        // Each extension (with its leading dot) is written once, in first-seen
                        // order and joined by ';'; the files a.png, b.txt and c.png give
                        // ".png;.txt".
                        if ( rfx is not null && ! vis.Contains(rfx) )
                        {
                            if (vis.Count > 0) { res.Append(";"); }
                            res.Append(rfx); vis.Add(rfx);
                        }
                    }
                    res.Append("')");
                }
            }
        }
    }
}
