/*
 * Operator kinds: the members up to RRshift number 0 to 22, and the last six have explicit values.
 */
namespace VelraVex
{
	public enum NOpers {
		Undefined,
		Bracket,
		Plus,
		Minus,
		Not,
		And,
		Or,
		Bitxor,
		Bitand,
		Bitor,
		Bitnot,
		Eq,
		Noteq,
		Lt,
		Le,
		Gt,
		Ge,
		Mult,
		Div,
		Mod,
		Lshift,
		Rshift,
		RRshift,
		OperatorEq	= 0x10000,
		/// <summary>
		/// The explicit values resume at 23, because after OperatorEq the implicit numbering would
		/// continue from 0x10001.
		/// </summary>
		PlusPlusBefore = 23,
		PlusPlusAfter = 24,
		MinusMinusBefore = 25,
		MinusMinusAfter = 26,
		QQ = 27,
		Misc = 28,
	}
}
