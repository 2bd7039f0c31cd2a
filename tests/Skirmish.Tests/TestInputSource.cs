using Skirmish.Client.Input;

namespace Skirmish.Tests;

/// <summary>Raises the input events a test presses, as the console source would.</summary>
internal sealed class TestInputSource : IInputSource
{
    public event Action<InputEvent>? OnInput;

    public void Start() { }

    public void Stop() { }

    public void Press(InputEventType type, Direction? direction = null) => OnInput?.Invoke(new InputEvent(type, direction));
}
