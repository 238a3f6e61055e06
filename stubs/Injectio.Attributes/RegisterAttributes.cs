// Stands in for Injectio: the registration attributes (markers only; DiscoveredServicesExtensions does the registering).
namespace Injectio.Attributes;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public sealed class RegisterSingletonAttribute<TService, TImplementation> : Attribute;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public sealed class RegisterTransientAttribute<TService> : Attribute;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public sealed class RegisterTransientAttribute<TService, TImplementation> : Attribute;
