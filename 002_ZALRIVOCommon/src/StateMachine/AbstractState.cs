/*
 * Base for states of StateMachine. The self-referencing constraints tie each state to one
 * transition type, and AbstractTransition.Execute calls the two empty virtual hooks when the state
 * is left or entered.
 */
namespace ZALRIVO.Common.StateMachine
{
	public abstract class AbstractState<TState, TTransition>
    where TState : AbstractState<TState, TTransition>
    where TTransition : AbstractTransition<TState, TTransition>
	{
    #region Public Methods

    public virtual void OnActivated( StateMachine<TState, TTransition> stateMachine )
    {
      // Do nothing
    }

    public virtual void OnDeactivated( StateMachine<TState, TTransition> stateMachine )
    {
      // Do nothing
    }

    #endregion
	}
}
