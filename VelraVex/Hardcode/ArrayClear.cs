/*
 * Checks and translates calls to Array.Clear. CheckCall reports an error unless the first argument
 * has a known array type. GenerateCall emits Java code only: a loop that sets each index from
 * offset to offset+length-1 to the item type's default value. Other target languages get
 * placeholder text instead.
 */
using System.Collections.Generic;
using System.Text;

namespace VelraVex.Hardcode {
  /// <summary>
  /// Представляет инструкцию Array.Clear( array, offset, length )
  /// (предполагается, что первый аргумент - одномерный массив)
  /// </summary>
  class ArrayClear : SysHardcodeTarget
  {
    public ArrayClear( SysMethod own, TargetLang lang ) : base( own, lang )
    {}
    public override void CheckCall(IStructNode it, IExpression lval, List<IExpression> args)
    {
      // Returning here keeps ArrayDim from being read on a null type.
      if( args[0].ValTyp == null ) {
        it.AddError( "Array item type not defined" );
        return;
      }
      if( args[0].ValTyp.ArrayDim == 0 )
        it.AddError( "First argument of Array.Clear must me array" );
    }
    public override void GenerateCall(StringBuilder res, GenParams pars, IExpression lval,
                List<IExpression> args, List<GenericArgument> gens)
    {
      lval.Rollback( res );
      // A null item type falls back to a null literal in the generated assignment.
      ValType itTyp = args[0].ValTyp == null? null : args[0].ValTyp.GetArrayItemType();
      if( pars.Lang == TargetLang.Java ) {
        // For offset 2 and length 3, the loop covers iii = 2, 3 and 4. The offset expression is
        // written into the output twice.
        res.Append("for(int iii = "); args[1].Generate( res, pars );
        res.Append("; iii < ("); args[1].Generate( res, pars );
        res.Append(" + "); args[2].Generate( res, pars );
        res.Append("); iii++) "); args[0].Generate( res, pars );
        res.AppendFormat("[iii] = ");
        if( itTyp == null ) res.Append("null");
        else itTyp.GenerateDefaultValue( res, pars );
        res.Append(';');
        return;
      } else
        res.Append("Array.Clear not yet realized ... ");
    }
  }
}
