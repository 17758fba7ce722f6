/*
 * Trigger states, pinned to explicit values zero through three.
 */
namespace VisualPresenter
{
    public enum TriggerState
    {
        /// <summary>
        /// Being zero, Yield is the default of an unset field.
        /// </summary>
        Yield = 0,
        Countingdown = 1,
        Triggered = 2,
        Suppressed = 3
    }
}
