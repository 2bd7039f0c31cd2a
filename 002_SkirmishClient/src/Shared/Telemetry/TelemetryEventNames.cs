/*
 * Names for tracked telemetry events. Every value is snake_case with a client_ prefix, covering
 * app lifetime, sessions, class choice, floors, deaths, outcomes, lobbies, menus, spectating and
 * failures.
 */
namespace Skirmish.Client.Shared.Telemetry;

public static class TelemetryEventNames
{
    /// <summary>
    /// New names should keep the same client_ prefix and snake_case form as the rest.
    /// </summary>
    public const string AppStarted        = "client_app_started";
    public const string AppExited         = "client_app_exited";
    public const string SessionJoined     = "client_session_joined";
    public const string SessionLeft       = "client_session_left";
    public const string ClassSelected     = "client_class_selected";
    public const string FloorEntered      = "client_floor_entered";
    /// <summary>
    /// Ordinary deaths and permanent deaths are tracked under separate names.
    /// </summary>
    public const string DeathObserved     = "client_death_observed";
    public const string Permadeath        = "client_permadeath";
    /// <summary>
    /// Game outcomes are split into separate won and lost events.
    /// </summary>
    public const string GameWon           = "client_game_won";
    public const string GameLost          = "client_game_lost";
    public const string LobbyCreated      = "client_lobby_created";
    public const string LobbyJoined       = "client_lobby_joined";
    public const string MenuOption        = "client_menu_option";
    public const string SpectateStarted   = "client_spectate_started";
    public const string SpectateEnded     = "client_spectate_ended";
    public const string ConnectionFailed  = "client_connection_failed";
    public const string ErrorOccurred     = "client_error_occurred";
}
