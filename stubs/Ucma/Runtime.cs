/*
 * Stand-in for the UCMA 5 SDK: what its parts share inside this process. Operations complete on
 * another thread like the SDK's, and every established endpoint is known here so that a call to a
 * URI that an endpoint of this process owns reaches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Rtc.Collaboration;

namespace Microsoft.Rtc.Internal
{
    internal static class AsyncOperation
    {
        /// <summary>
        /// The task's outcome as an IAsyncResult carrying state, with the callback run once it is done.
        /// </summary>
        public static IAsyncResult Begin<T>(Task<T> work, AsyncCallback userCallback, object state)
        {
            var result = new TaskCompletionSource<T>(state);
            work.ContinueWith(t =>
            {
                if (t.IsFaulted)
                    result.TrySetException(t.Exception.InnerExceptions);
                else if (t.IsCanceled)
                    result.TrySetCanceled();
                else
                    result.TrySetResult(t.Result);
                userCallback?.Invoke(result.Task);
            }, TaskScheduler.Default);
            return result.Task;
        }

        public static IAsyncResult Begin(Action work, AsyncCallback userCallback, object state)
        {
            return Begin(Task.Run(() => { work(); return true; }), userCallback, state);
        }

        public static T End<T>(IAsyncResult result)
        {
            return ((Task<T>)result).GetAwaiter().GetResult();
        }

        public static void End(IAsyncResult result)
        {
            ((Task)result).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Raises an event on another thread, as the SDK does.
        /// </summary>
        public static void Raise<TArgs>(EventHandler<TArgs> handler, object sender, TArgs args)
        {
            if (handler != null)
            {
                Task.Run(() => handler(sender, args));
            }
        }
    }

    internal static class EndpointDirectory
    {
        private static readonly List<LocalEndpoint> s_endpoints = new List<LocalEndpoint>();

        public static void Add(LocalEndpoint endpoint)
        {
            lock (s_endpoints) s_endpoints.Add(endpoint);
        }

        public static void Remove(LocalEndpoint endpoint)
        {
            lock (s_endpoints) s_endpoints.Remove(endpoint);
        }

        /// <summary>
        /// The established endpoint other than the caller that owns the URI, else, when asked, the
        /// default routing endpoint.
        /// </summary>
        public static LocalEndpoint Find(string uri, LocalEndpoint except, bool defaultRouting)
        {
            lock (s_endpoints)
            {
                var candidates = s_endpoints.Where(e => e != except && e.State == LocalEndpointState.Established).ToList();
                return candidates.FirstOrDefault(e => string.Equals(e.OwnerUri, uri, StringComparison.OrdinalIgnoreCase))
                    ?? (defaultRouting ? candidates.FirstOrDefault(e => e.IsDefaultRoutingEndpoint) : null);
            }
        }
    }
}
