/*
 * Stand-in for iOS: the namespaces that BitWatch and TouchMob import and call nothing from. Each
 * holds one empty class so that its using directive compiles.
 */
namespace MonoTouch.ObjCRuntime { static class Runtime { } }
namespace MonoTouch.CoreLocation { static class CLLocation { } }
namespace MonoTouch.NewsstandKit { static class NKLibrary { } }
