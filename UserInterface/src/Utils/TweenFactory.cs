/*
 * Wrappers over Tween.To, Tween.From and Tween.DelayedCall that attach cancellation tokens. To and
 * From link the target's stage-removal token from CreateCancellation with any caller token. The
 * tween is therefore cancelled when the target leaves the stage or when the caller cancels,
 * whichever happens first.
 */
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Utils
{
    public static class TweenFactory
    {
        public static Tween To(object target, float duration, TweenProperties properties, TweenCancellationToken cancellationToken = null)
        {
            return Tween.To(target, duration, properties, LinkTweenCancellationTokens(target, cancellationToken));
        }

        public static Tween To(object target, float duration, object vars, TweenCancellationToken cancellationToken = null)
        {
            return Tween.To(target, duration, vars, LinkTweenCancellationTokens(target, cancellationToken));
        }

        public static Tween From(this object target, float duration, TweenProperties properties, TweenCancellationToken cancellationToken = null)
        {
            return Tween.From(target, duration, properties, LinkTweenCancellationTokens(target, cancellationToken));
        }

        public static Tween DelayedCall(float delay, Tween.DelayedDelegate delayed, object param = null, TweenCancellationToken cancellationToken = null)
        {
            // Unlike the other factories, there is no target here, so only the given token
            // is passed on.
            return Tween.DelayedCall(delay, delayed, param, cancellationToken);
        }

        public static TweenCancellationToken LinkTweenCancellationTokens(object target, TweenCancellationToken token2)
        {
            // Each call subscribes a new handler to the target's RemovedFromStage event.
            TweenCancellationToken token1 = (target as DisplayObject).CreateCancellation();
            
            // Without a caller token, the stage-removal token is used on its own.
            if (token2 != null)
            {
                return LinkTweenCancellationTokens(token1, token2);
            }

            return token1;
        }

        public static TweenCancellationToken LinkTweenCancellationTokens(TweenCancellationToken token1, TweenCancellationToken token2)
        {
            // The result fires once, carrying the Complete flag of whichever source fired first.
            // Both handlers are then removed, so the other source firing later has no effect.
            // Neither source token is invoked here.
            TweenCancellationToken result = new TweenCancellationToken();

            token1.CancellationEvent += HandleCancellation;
            token2.CancellationEvent += HandleCancellation;

            return result;

            void HandleCancellation(object sender , TweenCancellationEventArgs args)
            {
                token1.CancellationEvent -= HandleCancellation;
                token2.CancellationEvent -= HandleCancellation;
                result.Invoke(args.Complete);
            }
        }
    }
}
