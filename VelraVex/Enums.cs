/*
 * Declares the enumerations that name target languages, type kinds, modification modes, and Rust
 * reference and special-type categories.
 */
using System;

namespace VelraVex
{
    public enum TargetLang
    {
        /// <summary>
        /// Undefined is value 0, the default of an unset field.
        /// </summary>
        Undefined, Java, Python, PHP, JS, CSharp, Rust, Rustref, Rustprim
    }

    public enum TypeKind { Class, Interface, Struct, Enum, Delegate, Undefined }

    public enum ModifyMode
    {
        Undefined, NotModif, Modif
    }

    public enum RustRefType {
        Default, Val, Ref, RefMut, RefStatic, Box, BoxMut, RawPointer, RawPointerToPointer, RcRefMut, RefCell
    }

    public enum RustSpecType {
        Common, PsevdoEnum, RefCell, Object, BitEnum
    }
}
