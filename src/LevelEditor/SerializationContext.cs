/*
 * Keeps a static stack of modes shared by all callers. current is Default while the stack is empty
 * and otherwise the last pushed mode, so each Push needs a matching Pop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace LevelEditor {
	public class SerializationContext {
		private static Stack<Mode> stack = new Stack<Mode>();

		public enum Mode {
			Default,
			WaitUnits,
			Appearance,
		}


		public static Mode current
		{
			get {
				if (stack.Count == 0) {
					return Mode.Default;
				} else {
					return stack.Peek();
				}
			}
		}

		public static void Push(Mode mode) {
			stack.Push(mode);
		}

		/// <summary>
		/// Popping an empty stack throws InvalidOperationException.
		/// </summary>
		public static void Pop() {
			stack.Pop();
		}
	}
}
