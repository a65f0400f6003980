using System;

namespace ZALRIVO.Common.Editing {
	/// <summary>
	/// A counter that simply counts begins and ends,
	/// which is what we need for simple InternalModification counting.
	/// </summary>
	public class InternalModificationDepthCounter {
		/// <summary>
		/// Count depth of calls, no underflow check
		/// </summary>
		public uint Depth { get; private set; }

		/// <summary>
		/// Increase modification count, return true,
		/// if this was the first level
		/// </summary>
		public bool Begin() {
			// Begin returns true only when moving from depth 0 to 1, so the caller can run setup
			// once for nested calls.
			uint result = ++Depth;
			return result == 1;
		}

		/// <summary>
		/// Decrease modification count, return true,
		/// if this was the last (top) level
		/// </summary>
		public bool End() {
			// Calling End at depth 0 wraps the unsigned counter to its maximum value rather than
			// failing.
			uint result = --Depth;
			return result == 0;
		}

		/// <summary>
		/// End runs in finally, so the depth is restored even if the action throws.
		/// </summary>
		public void DoLocked(Action action) {
			try {
				Begin();
				action();
			}
			finally {
				End();
			}
		}

		public bool Locked {
			get { return Depth != 0; }
		}

		public bool Unlocked {
			get { return Depth == 0; }
		}
	}
}
