/*
 * Carries the id the machine had before a successful SetState; the new state is available from
 * GetCurrentState.
 */
namespace ZALRIVO.Common.StateMachine
{
  using System;

  public class StateChangedEventArgs : EventArgs
  {
    public readonly uint OldStateId;

    public StateChangedEventArgs( uint oldStateId )
    {
      OldStateId = oldStateId;
    }
  }
}
