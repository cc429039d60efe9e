using System;

using CoreFramework;
using Goth;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Does the engine's part and no more: the first scene holds GothGlobalDirector on a GameObject,
    /// so this puts it on one and runs frames until the director is initialised.
    /// </summary>
    public static class Program
    {
        private const float k_frameTime = 1f / 30f;
        private const int k_maxFrames = 900;
        private const int k_settleFrames = 30;

        public static int Main()
        {
            int errorCount = 0;
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                {
                    errorCount++;
                }
            };

            GameObject directorObject = new GameObject("GothGlobalDirector");
            directorObject.AddComponent<GothGlobalDirector>();

            int frames = 0;
            while (!GlobalDirector.IsGlobalDirectorReady() && frames < k_maxFrames)
            {
                Engine.RunFrame(k_frameTime);
                frames++;
            }
            // A few more frames let the publisher's SDK answer and the queued saves go out.
            for (int i = 0; i < k_settleFrames; i++)
            {
                Engine.RunFrame(k_frameTime);
            }

            bool ready = GlobalDirector.IsGlobalDirectorReady();
            Console.WriteLine(ready
                ? string.Format("GothGlobalDirector initialised after {0} frames; saves in {1}", frames, Application.persistentDataPath)
                : string.Format("GothGlobalDirector did not initialise within {0} frames", k_maxFrames));
            Application.Quit();

            if (errorCount > 0)
            {
                Console.WriteLine("{0} error(s) logged", errorCount);
            }
            return ready && errorCount == 0 ? 0 : 1;
        }
    }
}
