/*
 * Keeps a cursor over a fixed three-class list that wraps at both ends, plus the class finally
 * chosen, which stays null until Select succeeds.
 */
namespace Skirmish.Client.ClassSelection;

public class ClassSelectionModel
{
    public static readonly IReadOnlyList<string> AvailableClasses = new[] { "Warrior", "Rogue", "Wizard" };

    public string? SelectedClass { get; private set; }
    public int SelectedIndex { get; private set; }

    public void MoveUp()
    {
        // Adding Count before the modulo keeps the result non-negative: from 0, (0 - 1 + 3) % 3 =
        // 2, wrapping to the last class.
        SelectedIndex = (SelectedIndex - 1 + AvailableClasses.Count) % AvailableClasses.Count;
    }

    public void MoveDown()
    {
        SelectedIndex = (SelectedIndex + 1) % AvailableClasses.Count;
    }

    public void ResetSelection()
    {
        SelectedIndex = 0;
        SelectedClass = null;
    }

    public void Select(string className)
    {
        // Names outside the list throw ArgumentException, and SelectedIndex is never changed here.
        if (!AvailableClasses.Contains(className))
            throw new ArgumentException($"Unknown class: {className}");

        SelectedClass = className;
    }
}
