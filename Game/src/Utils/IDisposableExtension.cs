/*
 * Queues the subject's Dispose on the render context asynchronously, so this returns without
 * waiting for disposal.
 */
using System;
using Ixtarex.Engine;

namespace Game.Utils
{
    public static class IDisposableExtension
    {
        public static void DisposeOnRenderThread(this IDisposable subject)
        {
            GameApplication.Instance.RenderContext.Run(() =>
            {
                subject.Dispose();
            }, SynchronizationContextRunOption.Async);
        }
    }
}
