using System;

namespace Instructions
{
    public static class Loader
    {
        /// <summary>
        /// A type of the assembly that holds the built-in instructions; the installer looks for them there.
        /// </summary>
        public static Type Init()
        {
            return typeof(Loader);
        }
    }
}
