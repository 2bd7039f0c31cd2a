/*
 * Subscribers to OnInput receive InputEvent values, and Start and Stop control the source.
 */
namespace Skirmish.Client.Input;

public interface IInputSource
{
    event Action<InputEvent> OnInput;
    void Start();
    void Stop();
}
