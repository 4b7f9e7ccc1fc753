using System;
using System.IO;
using System.Reflection;
using System.Resources;

namespace InstResources
{
    class ResourcesProvider
    {
        /// <summary>
        /// The resource manager.
        /// 
        /// The resources are embedded into the assembly that contains this class.
        /// By using this to obtain a reference to the resources I am specifying
        /// the base (resource file) name of the resources and the assembly 
        /// containing the strings.
        /// 
        /// The name of the resources is the name of the assembly that this class is 
        /// embedded in followed by the word Resources.
        /// </summary>
        static readonly ResourceManager manager =
        new ResourceManager("InstResources.Resources", typeof(ResourcesProvider).Assembly);

        /// <summary>
        /// Gets a resource from the Resource file in this DLL
        /// </summary>
        /// <param name="name">The name of the resource</param>
        /// <returns>A byte array containing a a resource, its content depends
        /// on the resource requested.
        /// Null is returned if the name is not recognised 
        /// </returns>
        public static byte[] GetResource(string name)
        {
            try
            {
                object box = manager.GetObject(name);
                return (byte[])box;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Stream GetStream(string name)
        {
            try
            {
                Assembly asm = typeof(ResourcesProvider).Assembly;
                return asm.GetManifestResourceStream(name);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
