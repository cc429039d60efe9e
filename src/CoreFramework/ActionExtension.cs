using System;

namespace CoreFramework
{
    /// <summary>
    /// Invokes a delegate only when it is not null, so events with no subscribers can be raised
    /// without a check.
    /// </summary>
    public static class ActionExtension
    {
        public static void SafeInvoke(this Action action)
        {
            if (action != null)
            {
                action();
            }
        }

        public static void SafeInvoke<T>(this Action<T> action, T argument)
        {
            if (action != null)
            {
                action(argument);
            }
        }

        public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 argument1, T2 argument2)
        {
            if (action != null)
            {
                action(argument1, argument2);
            }
        }
    }
}
