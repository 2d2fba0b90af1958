using Meltezo.Common;
using ReactiveUI;

namespace Meltezo.App.Interactions
{
    /// <summary>
    /// Questions view models ask the user; the active page answers them.
    /// </summary>
    public static class Interactions
    {
        /// <summary>
        /// Shows a failed result and asks whether to retry.
        /// </summary>
        public static readonly Interaction<OperationResult, ErrorRecoveryOption> Errors = new Interaction<OperationResult, ErrorRecoveryOption>();

        /// <summary>
        /// Asks a yes or no question; true for yes.
        /// </summary>
        public static readonly Interaction<string, bool> Confirm = new Interaction<string, bool>();
    }
}
