using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace CompiledAvaloniaXaml;

public static class bcn
{
    /// <summary>
    /// The XML namespaces of the compiled documents, for extensions that resolve type names.
    /// </summary>
    public class bii : IAvaloniaXamlIlXmlNamespaceInfoProvider
    {
        public static readonly bii Singleton = new();

        public IReadOnlyDictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>> XmlNamespaces { get; } =
            new Dictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>>();
    }
}
