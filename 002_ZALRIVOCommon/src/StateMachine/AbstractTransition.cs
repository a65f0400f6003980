/*
 * Base for transitions. Execute runs the subclass's ExecuteInternal, and only when that returns
 * true does it notify the source state that it is left and then the destination state that it is
 * entered.
 */
namespace ZALRIVO.Common.StateMachine
{
  public abstract class AbstractTransition<TState, TTransition>
    where TState : AbstractState<TState, TTransition>
    where TTransition : AbstractTransition<TState, TTransition>
  {
    #region Public Methods

    public bool Execute( StateMachine<TState, TTransition> stateMachine, TState sourceState, TState destinationState )
    {
      // A false result skips both hooks and makes StateMachine.SetState keep the current id.
      // Either state may be null when no state object was registered for that id.
      if( ExecuteInternal( stateMachine, sourceState, destinationState ) )
      {
        // Deactivate transition's source state
        if( sourceState != null )
        {
          sourceState.OnDeactivated( stateMachine );
        }

        // Activate transition's destination state
        if( destinationState != null )
        {
          destinationState.OnActivated( stateMachine );
        }

        return true;
      }
      return false;
    }

    #endregion

    #region Protected Methods

    protected abstract bool ExecuteInternal( StateMachine<TState, TTransition> stateMachine, TState sourceState, TState destinationState );

    #endregion
  }
}
