/*
 * Emits an IL if/else that branches on whether a value pushed by loadValue is non-null or
 * non-zero.
 */
using System;
using System.Reflection.Emit;

public static class _Objects_ILGenerator_Extensions {
	public static void IfValueNotNull(this ILGenerator il,  Action loadValue, Action then, Action els = null) {
		var ifFalseLabel = il.DefineLabel();
		var endLabel = new Label();
		
		loadValue();
		// Brfalse consumes the value and jumps when it is null or zero. Without els, endLabel is
		// never defined and the false path simply falls through after then.
		il.Emit(OpCodes.Brfalse, ifFalseLabel);
		
		then();
		if(els != null) {
			endLabel = il.DefineLabel();
			il.Emit(OpCodes.Br, endLabel);
		}
		il.MarkLabel(ifFalseLabel);
		
		if(els != null) {
			els();
			il.MarkLabel(endLabel);
		}
	}
}
