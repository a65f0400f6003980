/*
 * Tracks nested accumulation and ignore blocks with two counters and reports mode changes through
 * the SetMode hook, which does nothing unless a subclass overrides it. Only the outermost
 * EndAccumulation calls the subclass's EmitEvents and then ClearEvents; inner Begin and End pairs
 * only move the depth. Each Begin call must be matched by one End call, or the unsigned depths
 * never return to zero.
 */
namespace ZALRIVO.Common.Events
{
	public abstract class AbstractEventAccumulator : IEventAccumulator
	{
		protected abstract void EmitEvents();
		public abstract void ClearEvents();

		protected object Sender { get; private set; }
		protected uint Depth { get; private set; }
		protected uint IgnoreDepth { get; private set; }

		protected AbstractEventAccumulator(object sender)
		{
			Sender = sender;
		}

		public bool BeginAccumulation()
		{
			if (++Depth == 1)
			{
				// Only set accumulate mode, if we are not in a Ignore-Block.
				// Otherwise we keep the ignore-mode until the EndIgnore was called
				if (IgnoreDepth == 0)
				{
					SetMode(EventAccumulatorMode.Accumulate);
				}
				return true;
			}
			return false;
		}

		public bool EndAccumulation()
		{
			if (--Depth == 0)
			{
				// Emission happens even inside an ignore block; only the switch back to Emit mode
				// waits for the last EndIgnore.
				EmitEvents();
				ClearEvents();
				if (IgnoreDepth == 0)
				{
					SetMode(EventAccumulatorMode.Emit);
				}
				return true;
			}
			return false;
		}

		public void BeginIgnore()
		{
			if (++IgnoreDepth == 1)
			{
				SetMode(EventAccumulatorMode.Ignore);
			}
		}

		public void EndIgnore()
		{
			if (--IgnoreDepth == 0)
			{
				SetMode(Depth > 0 ? EventAccumulatorMode.Accumulate : EventAccumulatorMode.Emit);
			}
		}

		protected virtual void SetMode(EventAccumulatorMode mode)
		{
		}
	}
}
