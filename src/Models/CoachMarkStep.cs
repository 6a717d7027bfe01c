namespace munificence.MoblieApp.Models;

/// <summary>
/// Where a coach mark's panel stands on the screen
/// </summary>
public enum CoachMarkPosition
{
    Top,
    Center,
    Bottom
}

/// <summary>
/// One step of the walkthrough shown by CoachMarkOverlay
/// </summary>
public class CoachMarkStep
{
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public CoachMarkPosition Position { get; set; }
}
