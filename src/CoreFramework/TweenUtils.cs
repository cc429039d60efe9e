using DG.Tweening;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// Helpers for DOTween tweens and sequences. Stop is also an extension, so a tween can be
    /// stopped with tween.Stop(complete).
    /// </summary>
    public static class TweenUtils
    {
        /// <summary>
        /// Kills the tween if it exists and is still active; a null, finished or already killed
        /// tween is left alone. With complete set, the tween first jumps to its end, so its end
        /// state and completion callbacks apply.
        ///
        /// Jumping to the end writes the end values onto the tween's target. When that target was
        /// destroyed meanwhile (for example a view torn down with its scene), the engine raises a
        /// MissingReferenceException. By default it is thrown on to the caller; with
        /// throwMissingReferenceException false it is swallowed and the tween is still killed, for
        /// callers that stop tweens of objects that may already be gone.
        /// </summary>
        public static void Stop(this Tween tween, bool complete = false, bool throwMissingReferenceException = true)
        {
            if (tween == null || !tween.IsActive())
            {
                return;
            }

            try
            {
                tween.Kill(complete);
            }
            catch (MissingReferenceException)
            {
                // Kill again without completing: the tween must not keep playing onto the
                // destroyed target.
                tween.Kill(false);
                if (throwMissingReferenceException)
                {
                    throw;
                }
            }
        }
    }
}
