using System;



using System.Threading;



internal static class AmbientContext

{

    private static readonly AsyncLocal<ad> current = new AsyncLocal<ad>();



    public static ad GetCurrent()

    {

        return current.Value;

    }



    public static void SetCurrent(ad context)

    {

        current.Value = context;

    }



    internal sealed class ScopeGuard : IDisposable

    {

        public static readonly ScopeGuard Empty = new ScopeGuard();



        public void Dispose()

        {

        }

    }

}
