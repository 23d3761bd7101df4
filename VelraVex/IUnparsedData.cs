/*
 * Contract for source kept unparsed until later: parsed into a block, an expression, or a resource
 * name.
 */
using System;

namespace VelraVex
{
    public interface IUnparsedData
    {
        void ParseBlock(Block res);
        Expression ParseExpression(StructNode own);
        Expression ParseExpressionDefault(StructNode own, ValType valTyp);


        String FindResourceName();
        bool IsEmpty{get;}
    }
}
