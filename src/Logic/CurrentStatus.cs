/*
 * Three states; None, listed first, is the enum's default value 0.
 */
namespace ElleLia.VF.Combat.Logic
{
    internal enum CurrentStatus
    {
        None,
        Unconscious,
        Dead
    }
}
