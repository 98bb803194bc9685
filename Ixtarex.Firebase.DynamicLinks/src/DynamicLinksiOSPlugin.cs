/*
 * Lazy singleton: the private constructor runs on the first Instance access, and Lazy's default
 * mode creates the instance only once, even across threads.
 */
using System;
using Ixtarex.Engine;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinksiOSPlugin : iOSPlugin
    {
        private static readonly Lazy<DynamicLinksiOSPlugin> instance = new Lazy<DynamicLinksiOSPlugin>(() => new DynamicLinksiOSPlugin());
        public static DynamicLinksiOSPlugin Instance { get { return instance.Value; } }

        private DynamicLinksiOSPlugin()
        {
        }
    }
}
