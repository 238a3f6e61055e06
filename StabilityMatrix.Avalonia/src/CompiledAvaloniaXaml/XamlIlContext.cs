using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace CompiledAvaloniaXaml;

public static class XamlIlContext
{
    /// <summary>
    /// The service provider that the compiled-XAML builders hand to markup extensions: the root
    /// object, the stack of parents being built, the document's URI and the property a value is
    /// provided for; anything else is asked of the parent provider.
    /// </summary>
    public class Context<TTarget>(IServiceProvider? parent, object[] staticProviders, string baseUri)
        : IServiceProvider,
            IRootObjectProvider,
            IAvaloniaXamlIlEagerParentStackProvider,
            IUriContext,
            IProvideValueTarget
    {
        private readonly List<object> parents = [];

        public TTarget? RootObject { get; set; }

        public object? IntermediateRoot { get; set; }

        public object? ProvideTargetProperty { get; set; }

        public Uri BaseUri { get; set; } = new(baseUri);

        object IRootObjectProvider.RootObject => (object?)RootObject ?? IntermediateRoot!;

        object IRootObjectProvider.IntermediateRootObject => IntermediateRoot!;

        object IProvideValueTarget.TargetObject => parents.Count > 0 ? parents[^1] : null!;

        object IProvideValueTarget.TargetProperty => ProvideTargetProperty!;

        public IReadOnlyList<object> DirectParentsStack => parents;

        public IAvaloniaXamlIlEagerParentStackProvider? ParentProvider =>
            parent?.GetService(typeof(IAvaloniaXamlIlParentStackProvider)) is IAvaloniaXamlIlParentStackProvider p
                ? XamlIlRuntimeHelpers.AsEagerParentStackProvider(p)
                : null;

        public IEnumerable<object> Parents =>
            Enumerable.Reverse(parents).Concat(ParentProvider?.Parents ?? []);

        public void PushParent(object parent) => parents.Add(parent);

        public void PopParent() => parents.RemoveAt(parents.Count - 1);

        public object? GetService(Type serviceType)
        {
            if (serviceType.IsInstanceOfType(this))
                return this;

            return staticProviders.FirstOrDefault(serviceType.IsInstanceOfType) ?? parent?.GetService(serviceType);
        }
    }
}
