using System;

#if W_LIB
#else
namespace VelraVex
    {
    public enum CSharpTokenTyp
        {
        Error, Delim, Keyword, Name, Int,
        Real, Char, String, Comment2, Comment3,
        Preprocessor
        }
    }
#endif
