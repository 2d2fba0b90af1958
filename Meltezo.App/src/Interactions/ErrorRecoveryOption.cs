/*
 * The user's answers to the Errors interaction's retry question.
 */
namespace Meltezo.App.Interactions
{
    public enum ErrorRecoveryOption
    {
        Retry,
        Abort
    }
}
