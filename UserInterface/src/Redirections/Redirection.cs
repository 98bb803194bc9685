/*
 * Routes a Redirection object down the menu stack until some menu finishes it. Each menu's
 * RedirectionHandler maps the exact runtime type of a redirection to an async handler that returns
 * Forwarded or Completed. When no handler matches, a fallback runs, which pops the top menu by
 * default. RedirectionTask.Run is serialized by a static semaphore shared by every instance. It
 * publishes the current redirection to Root and the event manager, then keeps invoking the top
 * menu's handler. A Forwarded result passes control to the new top menu once its
 * WhenRedirectionReady finishes. The loop ends on Completed, on reaching an already visited menu,
 * or when no UIMenu is on top.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using UserInterface.Components;

namespace UserInterface.Redirections
{

    /// <summary>
    /// Empty base type; handlers are chosen by the concrete subclass a caller passes in.
    /// </summary>
    public class Redirection
    {
    }

    [UsedImplicitly]
    public class RedirectionHandler
    {
        /// <summary>
        /// Keyed by exact type, because Invoke looks up GetType(), so an entry for a base type
        /// never matches an instance of a derived type. Registering the same type again replaces
        /// the earlier handler.
        /// </summary>
        readonly Dictionary<Type, Func<Redirection, Task<RedirectionStatus>>> actions
            = new Dictionary<Type, Func<Redirection, Task<RedirectionStatus>>>();

        /// <summary>
        /// Fallback used by Invoke when the redirection's exact type has no entry in actions.
        /// </summary>
        Func<Redirection, Task<RedirectionStatus>> unhandledAction;

        /// <summary>
        /// Defaults the fallback to popping, so an unknown redirection moves on to the menu below.
        /// </summary>
        public RedirectionHandler() =>
            SetUnhandled(UnhandledRedirection.Popping);

        /// <summary>
        /// Popping reports Forwarded, so RunTask goes on with whatever menu is now on top.
        /// </summary>
        protected Task<RedirectionStatus> PoppingRedirection(Redirection redirection)
        {
            Root.Instance.MenuStack.Pop();
            return Task.FromResult(RedirectionStatus.Forwarded);
        }

        /// <summary>
        /// Stops the chain at this menu without touching the stack.
        /// </summary>
        protected Task<RedirectionStatus> BlockingRedirection(Redirection redirection) =>
            Task.FromResult(RedirectionStatus.Completed);

        /// <summary>
        /// Runs the action synchronously, then reports Forwarded, so the caller's loop keeps
        /// routing.
        /// </summary>
        public void SetForward<TRedirectionTarget>(Action<TRedirectionTarget> action)
            where TRedirectionTarget : Redirection =>
            Set<TRedirectionTarget>(redirection =>
            {
                action(redirection);
                return Task.FromResult(RedirectionStatus.Forwarded);
            });

        public void SetForwardAsync<TRedirectionTarget>(Func<TRedirectionTarget, Task> action)
            where TRedirectionTarget : Redirection =>
            Set<TRedirectionTarget>(async redirection =>
            {
                await action(redirection);
                return RedirectionStatus.Forwarded;
            });

        /// <summary>
        /// Same as SetForward but reports Completed, which ends the routing after this handler.
        /// </summary>
        public void SetComplete<TRedirectionTarget>(Action<TRedirectionTarget> action)
            where TRedirectionTarget : Redirection =>
            Set<TRedirectionTarget>(redirection =>
            {
                action(redirection);
                return Task.FromResult(RedirectionStatus.Completed);
            });

        public void SetCompleteAsync<TRedirectionTarget>(Func<TRedirectionTarget, Task> action)
            where TRedirectionTarget : Redirection =>
            Set<TRedirectionTarget>(async redirection =>
            {
                await action(redirection);
                return RedirectionStatus.Completed;
            });

        /// <summary>
        /// The cast always succeeds, because Invoke picks this entry only when GetType() equals
        /// typeof(TRedirectionTarget).
        /// </summary>
        public void Set<TRedirectionTarget>(Func<TRedirectionTarget, Task<RedirectionStatus>> action)
            where TRedirectionTarget : Redirection =>
            actions[typeof(TRedirectionTarget)] = redirection => action((TRedirectionTarget)redirection);

        /// <summary>
        /// Enum values other than Popping and Blocking leave the current fallback unchanged.
        /// </summary>
        public void SetUnhandled(UnhandledRedirection action)
        {
            switch (action)
            {
                case UnhandledRedirection.Popping:
                    unhandledAction = PoppingRedirection;
                    break;

                case UnhandledRedirection.Blocking:
                    unhandledAction = BlockingRedirection;
                    break;
            }
        }

        public void SetUnhandled(Func<Redirection, Task<RedirectionStatus>> action) =>
            unhandledAction = action;

        /// <summary>
        /// Exact-type lookup first; otherwise the fallback. Exceptions from either propagate to the
        /// caller.
        /// </summary>
        public async Task<RedirectionStatus> Invoke(Redirection redirection) =>
            actions.TryGetValue(redirection.GetType(), out var action)
                ? await action(redirection)
                : await unhandledAction(redirection);
    }

    /// <summary>
    /// Drives one redirection through the menu stack at a time.
    /// </summary>
    [UsedImplicitly]
    public class RedirectionTask
    {
        /// <summary>
        /// Starts free so the first Run proceeds; it serializes runs, making a later Run wait
        /// without blocking its thread until the earlier one releases it.
        /// </summary>
        static SemaphoreSlim signal = new SemaphoreSlim(1, 1);

        Redirection redirection;
        public Redirection Redirection
        {
            get => redirection;
            // Every assignment, including null, is mirrored into Root.Instance.Redirection and
            // raises OnRedirectionSet, so listeners see both the start and the end of a run.
            set
            {
                redirection = value;
                Root.Instance.Redirection = redirection;
                Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnRedirectionSet?.Invoke();
            }
        }

        public async Task Run(Redirection redirection)
        {
            // A second Run waits here until the first releases the semaphore in its finally block.
            await signal.WaitAsync();

            try
            {
                Redirection = redirection;

                if (Redirection != null)
                {
                    // Menus already handed this redirection, used to stop when control comes back
                    // to one of them.
                    var history = new List<UIMenu>();
                    var topMenu = Root.Instance.MenuStack.Top as UIMenu;
                    while (Redirection != null)
                    {
                        history.Add(topMenu);
                        var status = await topMenu.RedirectionHandler.Invoke(Redirection);

                        // Re-read after the handler, because a handler such as PoppingRedirection
                        // can change the stack.
                        topMenu = Root.Instance.MenuStack.Top as UIMenu;

                        if (status == RedirectionStatus.Completed)
                        {
                            Redirection = null;
                            break;
                        }

                        // Example: menu A pops itself and forwards; B is now on top and not in
                        // history, so B is awaited and then invoked. If A forwards without
                        // changing the stack, A is still on top and in history, so the run stops.
                        if (topMenu is UIMenu finalUiMenu)
                        {
                            if (history.Contains(finalUiMenu))
                            {
                                Redirection = null;
                            }
                            else
                            {
                                // The next menu's handler runs only after it reports it is ready.
                                await finalUiMenu.WhenRedirectionReady;
                            }
                        }
                        else
                        {
                            // A non-UIMenu top cannot take a redirection, so the run ends.
                            Redirection = null;
                        }
                    }
                }
            }
            finally
            {
                // Also reached when a handler throws, so later runs are not left waiting.
                signal.Release();
            }
        }
    }
}
