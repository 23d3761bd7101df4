/*
 * Enumerates four token kinds: keyword, word, char and comment.
 */
using System;
namespace VelraVex
{
    internal enum TokenType
    {
        Keyword,
        Word,
        Char,
        Comment
    }
}
