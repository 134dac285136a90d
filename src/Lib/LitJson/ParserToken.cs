/*
 * Grammar symbols for the JSON parser; numbering starts at Char.MaxValue + 1, so each symbol lies
 * above every char code.
 */
using System;

namespace LitJson {
	enum ParserToken {
		None = System.Char.MaxValue + 1,
		Number,
		True,
		False,
		Null,
		CharSeq,
		Char,
		Text,
		Object,
		ObjectPrime,
		Pair,
		PairRest,
		Array,
		ArrayPrime,
		Value,
		ValueRest,
		String,
		End,
		Epsilon
	}

} // namespace LitJson
