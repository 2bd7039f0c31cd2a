/*
 * Tracks the current game state and raises OnStateChanged with the new state, but only when a
 * transition actually changes it.
 */
using System;

namespace Skirmish.Client.Session;

public class GameStateMachine
{
    public GameState CurrentState { get; private set; }

    public event Action<GameState>? OnStateChanged;

    public void TransitionTo(GameState newState)
    {
        if (CurrentState == newState) return;

        CurrentState = newState;
        OnStateChanged?.Invoke(newState);
    }
}
