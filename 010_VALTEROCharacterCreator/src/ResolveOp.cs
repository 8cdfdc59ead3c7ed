/*
 * Wraps one resolver request so a coroutine can yield on it. The constructor starts the request,
 * and keepWaiting stays true until either callback sets loaded. SyncLoad blocks by polling
 * instead.
 */
using UnityEngine;
using System.Threading;


namespace VALTERO.CharacterCreator
{
    public class ResolveOp<T> : CustomYieldInstruction
    {
        private bool loaded;
        private IStrongResourceReference<T> resource;


        public ResolveOp(IResourceReference<T> resourceReference, IResourceResolver<T> resolver)
        {
            loaded = false;
            resolver.Resolve(resourceReference, OnResolved, OnFailed);
        }

        public static IStrongResourceReference<T> SyncLoad(IResourceReference<T> resourceReference, IResourceResolver<T> resolver)
        {
            var op = new ResolveOp<T>(resourceReference, resolver);
            var iterations = 0;
            // Sleeps 10 ms at most 99 times, about one second, then throws if no callback ran. A
            // resolver that calls back inside the constructor skips the wait.
            while(!op.loaded && ++iterations < 100)
                Thread.Sleep(10);
            if (!op.loaded) throw new System.TimeoutException("Failed to load resource reference " + resourceReference + " after some time");
            return op.Resource;
        }


        private void OnResolved(IStrongResourceReference<T> obj)
        {
            resource = obj;
            loaded = true;
        }


        /// <summary>
        /// Failure also ends waiting and leaves Resource null, so SyncLoad returns null without
        /// throwing.
        /// </summary>
        private void OnFailed()
        {
            resource = null;
            loaded = true;
        }


        public override bool keepWaiting => !loaded;


        public IStrongResourceReference<T> Resource => resource;
    }
}
