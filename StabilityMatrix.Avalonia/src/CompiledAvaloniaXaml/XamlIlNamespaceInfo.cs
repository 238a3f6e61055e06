using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace CompiledAvaloniaXaml;

public static class XamlIlNamespaceInfo
{
    /// <summary>
    /// The XML namespaces of the compiled documents, for extensions that resolve type names.
    /// </summary>
    public class Provider : IAvaloniaXamlIlXmlNamespaceInfoProvider
    {
        public static readonly Provider Singleton = new();

        public IReadOnlyDictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>> XmlNamespaces { get; } =
            new Dictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>>();
    }
}
