/*
 * Stores one AmbientContextValue per async flow via AsyncLocal: a value set here flows into later
 * awaited code but not to concurrent flows.
 */
using System;



using System.Threading;



internal static class AmbientContext

{

    private static readonly AsyncLocal<AmbientContextValue> current = new AsyncLocal<AmbientContextValue>();



    public static AmbientContextValue GetCurrent()

    {

        return current.Value;

    }



    public static void SetCurrent(AmbientContextValue context)

    {

        current.Value = context;

    }



    internal sealed class ScopeGuard : IDisposable

    {

        /// <summary>
        /// Shared no-op disposable; its Dispose does nothing.
        /// </summary>
        public static readonly ScopeGuard Empty = new ScopeGuard();



        public void Dispose()

        {

        }

    }

}
