/*
 * A state machine keyed by uint ids, with states registered per id and transitions per
 * source-and-destination pair. SetState moves only along a registered transition and lets that
 * transition run. On success it stores the new id and raises StateChanged with the previous id.
 * The initial id needs no registered state, and OnActivated is never called for it.
 */
namespace ZALRIVO.Common.StateMachine
{
  using System;
  using System.Collections.Generic;

  public class StateMachine<TState, TTransition>
    where TState : AbstractState<TState, TTransition>
    where TTransition : AbstractTransition<TState, TTransition>
  {
    #region Public Properties & Events

    public event EventHandler<StateChangedEventArgs> StateChanged; 
    
    protected uint CurrentStateId
    { 
      get; private set; 
    }

    #endregion

    #region Public & Protected Methods

    public StateMachine( uint initialStateId )
    {
      CurrentStateId = initialStateId;
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate id, so each id holds at most one state.
    /// </summary>
    public void AddState( uint stateId, TState state )
    {
      states.Add( stateId, state );
    }

    /// <summary>
    /// The inner dictionary for a source id is created on first use. Adding the same source and
    /// destination pair twice throws.
    /// </summary>
    public void AddTransition( uint sourceStateId, uint destinationStateId, TTransition transition )
    {
      Dictionary<uint, TTransition> transitionDictionary; 
      if ( !transitions.TryGetValue( sourceStateId, out transitionDictionary ) )
      {
        transitionDictionary = new Dictionary<uint, TTransition>();
        transitions.Add( sourceStateId, transitionDictionary );
      }

      transitionDictionary.Add( destinationStateId, transition );
    }

    public TState GetCurrentState()
    {
      return GetState( CurrentStateId );
    }

    #endregion

    #region Private Methods

    private TState GetState( uint stateId )
    {
      TState state;
      if ( states.TryGetValue( stateId, out state ) )
      {
        return state;
      }
      else
      {
        return null;
      }
    }

    private TTransition GetTransition( uint sourceStateId, uint destinationStateId )
    {
      Dictionary<uint, TTransition> transitionDictionary;
      TTransition transition;
      if ( transitions.TryGetValue( sourceStateId, out transitionDictionary ) && 
           transitionDictionary.TryGetValue( destinationStateId, out transition ) )
      {
        return transition;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Staying in the current state also needs a registered self-transition. For example,
    /// SetState(3) while in state 3 returns false unless a 3-to-3 transition was added.
    /// </summary>
    public bool SetState( uint stateId )
    {
      uint oldStateId = CurrentStateId;

      TTransition transition = GetTransition( oldStateId, stateId );
      if ( transition != null )
      {
        TState sourceState      = GetState( oldStateId );
        TState destinationState = GetState( stateId );

        // OnDeactivated and OnActivated run inside Execute before CurrentStateId changes, so
        // GetCurrentState still returns the old state during those hooks.
        if ( transition.Execute( this, sourceState, destinationState ) )
        {
          CurrentStateId = stateId;
          // Handlers run after the new id is stored, so they already see the new current state.
          EmitStateChanged( oldStateId );

          return true;
        }
      }
      return false;
    }

    private void EmitStateChanged( uint oldStateId )
    {
      EventHandler<StateChangedEventArgs> localEvent = StateChanged;
      if( localEvent != null )
        localEvent( this, new StateChangedEventArgs( oldStateId ) );
    }

    #endregion

    #region Private Members

    private readonly Dictionary<uint, TState> states = new Dictionary<uint, TState>();
    private readonly Dictionary<uint, Dictionary<uint, TTransition>> transitions = new Dictionary<uint, Dictionary<uint, TTransition>>();

    #endregion
  }
}
