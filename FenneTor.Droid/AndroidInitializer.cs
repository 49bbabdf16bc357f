/*
 * Prism platform initializer passed into App; RegisterTypes adds no Android-specific
 * registrations.
 */
using Prism;
using Prism.Ioc;

namespace FenneTor.Droid
{
    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register any platform specific implementations
        }
    }
}
