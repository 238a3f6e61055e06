using Microsoft.Extensions.DependencyInjection;

namespace StabilityMatrix.Avalonia.Services;

/// <summary>
/// Makes view models of a kind (T) from the program's services.
/// </summary>
public interface IServiceManager<T>
{
    object Get(Type serviceType);

    /// <summary>
    /// A scope whose own manager makes fresh scoped view models (one inference project's cards).
    /// </summary>
    IServiceManagerScope<T> CreateScope();
}

public interface IServiceManagerScope<T> : IDisposable
{
    IServiceManager<T> ServiceManager { get; }
}

public class ServiceManager<T>(IServiceProvider services) : IServiceManager<T>
{
    public object Get(Type serviceType)
    {
        if (!typeof(T).IsAssignableFrom(serviceType))
            throw new ArgumentException($"{serviceType.Name} is not a {typeof(T).Name}", nameof(serviceType));
        return services.GetRequiredService(serviceType);
    }

    public IServiceManagerScope<T> CreateScope() => new Scope(services.CreateScope());

    private sealed class Scope(IServiceScope scope) : IServiceManagerScope<T>
    {
        public IServiceManager<T> ServiceManager { get; } = new ServiceManager<T>(scope.ServiceProvider);

        public void Dispose() => scope.Dispose();
    }
}
