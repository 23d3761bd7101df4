/*
 * Contract for lambda expressions, exposing delegate type, delegate method and return type.
 */
using System;
namespace VelraVex
{
	public interface IExpressionLambda: IExpression, IGenerable, IHasValueType
	{
		IMemberMethod DelegateMethod { get; }
		ValType Delegate { get; set; }
		ValType RetValTyp { get; set; }
	}
}
