/*
 * The possible states of a turn: pending, running, paused, done or skipped.
 */
namespace Spicy.App.Models
{
    public enum TurnStatus
    {
        Pending,
        Running,
        Paused,
        Done, 
        Skipped
    }
}
