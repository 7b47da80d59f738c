// Replacement of the maker's helpers (ElleLia.Helpers): the veto delegate and its all-members invocation.
using System;

namespace ElleLia.Helpers
{
    public delegate bool BoolDelegate();

    public static class BoolDelegateExtensions
    {
        /// <summary>Invokes every member (no short-circuit); true only when all answer true. A null delegate answers true.</summary>
        public static bool InvokeAllMembers(this BoolDelegate p_delegate)
        {
            if (p_delegate == null)
                return true;
            bool result = true;
            foreach (Delegate member in p_delegate.GetInvocationList())
                result &= ((BoolDelegate)member)();
            return result;
        }
    }
}
