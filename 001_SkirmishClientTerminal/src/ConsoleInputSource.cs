/*
 * Turns console key presses into InputEvent values and raises them through OnInput. Start launches
 * a background read loop that polls for keys until Stop cancels it. MapKeyInfo maps each key,
 * handling Shift+Tab and bracket characters before the plain key table in MapKey. Handlers run on
 * the read thread while DrawLock is held, so anything they draw can't interleave with drawing from
 * other threads.
 */
using System.Runtime.InteropServices;
using Skirmish.Client.Input;

namespace Skirmish.Client.Terminal;

/// <summary>Maps Console key presses to InputEvent. Reads on a background thread.</summary>
public sealed class ConsoleInputSource : Skirmish.Client.Input.IInputSource
{
    /// <summary>
    /// Created by Start; Stop cancels it to end the read loop.
    /// </summary>
    private CancellationTokenSource? _cts;

    public event Action<InputEvent>? OnInput;

    public void Start()
    {
        _cts = new CancellationTokenSource();
        _ = Task.Run(() => ReadLoop(_cts.Token));
    }

    /// <summary>
    /// This only requests cancellation; the loop ends at its next check, within about 10 ms when no
    /// key is waiting.
    /// </summary>
    public void Stop() => _cts?.Cancel();

    private void ReadLoop(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            // Polling KeyAvailable with a 10 ms sleep, rather than blocking in ReadKey, lets the
            // loop notice cancellation even when no key is pressed.
            if (!Console.KeyAvailable) { Thread.Sleep(10); continue; }
            // intercept: true keeps the pressed key from being echoed onto the drawn screen.
            var ki = Console.ReadKey(intercept: true);
            var mapped = MapKeyInfo(ki);
            if (mapped is not null)
                lock (AsciiScreenLayout.DrawLock) OnInput?.Invoke(mapped);
        }
    }

    /// <summary>
    /// The character is checked before the key, so a typed ']' maps to SecondaryAttack whatever key
    /// the platform reports. Keys MapKey doesn't list, such as NumPad5, give null. W, A, S, D and
    /// the arrows serve for both movement and menu navigation, and Q and Escape both give Quit.
    /// </summary>
    internal static InputEvent? MapKeyInfo(ConsoleKeyInfo info)
    {
        // Shift+Tab is checked first because MapKey sees only the key, and there plain Tab gives
        // ToggleCheatPanel.
        if (info.Key == ConsoleKey.Tab && (info.Modifiers & ConsoleModifiers.Shift) != 0)
            return new InputEvent(InputEventType.SpectatePrev);
        // On Linux '[' and ']' arrive as key 0 with only the character set, so they map like the
        // Oem keys.
        return MapKey(info.KeyChar switch { '[' => ConsoleKey.Oem4, ']' => ConsoleKey.Oem6, _ => info.Key });
    }

    /// <summary>
    /// Keys with no mapping give null and are dropped. Several keys have one meaning each, shared
    /// by gameplay and menus, so Enter always maps to Confirm.
    /// </summary>
    private static InputEvent? MapKey(ConsoleKey key) => key switch
    {
        // Numpad directional movement
        ConsoleKey.NumPad7 => new(InputEventType.Move, Direction.NorthWest),
        ConsoleKey.NumPad8 => new(InputEventType.Move, Direction.North),
        ConsoleKey.NumPad9 => new(InputEventType.Move, Direction.NorthEast),
        ConsoleKey.NumPad4 => new(InputEventType.Move, Direction.West),
        ConsoleKey.NumPad6 => new(InputEventType.Move, Direction.East),
        ConsoleKey.NumPad1 => new(InputEventType.Move, Direction.SouthWest),
        ConsoleKey.NumPad2 => new(InputEventType.Move, Direction.South),
        ConsoleKey.NumPad3 => new(InputEventType.Move, Direction.SouthEast),

        ConsoleKey.Q => new(InputEventType.Quit),
        ConsoleKey.UpArrow    or ConsoleKey.W => new(InputEventType.Move, Direction.North),
        ConsoleKey.DownArrow  or ConsoleKey.S => new(InputEventType.Move, Direction.South),
        ConsoleKey.RightArrow or ConsoleKey.D => new(InputEventType.Move, Direction.East),
        ConsoleKey.LeftArrow  or ConsoleKey.A => new(InputEventType.Move, Direction.West),
        ConsoleKey.Spacebar  => new(InputEventType.Rest),
        ConsoleKey.E         => new(InputEventType.Interact),
        ConsoleKey.Z         => new(InputEventType.UseHotSlot1),
        ConsoleKey.X         => new(InputEventType.UseHotSlot2),
        ConsoleKey.Enter     => new(InputEventType.Confirm),
        ConsoleKey.R         => new(InputEventType.Refresh),
        ConsoleKey.O         => new(InputEventType.ToggleOpen),
        ConsoleKey.Escape    => new(InputEventType.Quit),
        ConsoleKey.Tab          => new(InputEventType.ToggleCheatPanel),
        ConsoleKey.D1           => new(InputEventType.CheatSelect1),
        ConsoleKey.D2           => new(InputEventType.CheatSelect2),
        ConsoleKey.D3           => new(InputEventType.CheatSelect3),
        ConsoleKey.D4           => new(InputEventType.CheatSelect4),
        ConsoleKey.D5           => new(InputEventType.CheatSelect5),
        ConsoleKey.D6           => new(InputEventType.CheatSelect6),
        ConsoleKey.D7           => new(InputEventType.CheatSelect7),
        ConsoleKey.D8           => new(InputEventType.CheatSelect8),
        ConsoleKey.D9           => new(InputEventType.CheatSelect9),
        ConsoleKey.Oem4         => new(InputEventType.Attack), // [ key — Hand 1 / primary (left hand)
        ConsoleKey.Oem6         => new(InputEventType.SecondaryAttack),  // ] key — Hand 2 / secondary (right hand)
        _                   => null,
    };
}
