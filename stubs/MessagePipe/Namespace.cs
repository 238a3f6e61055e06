// Stands in for MessagePipe: the files only import the namespace (CivArchiveBrowserPage.FilterToggles.axaml.cs), so it holds no API.
namespace MessagePipe;

internal static class NamespaceMarker;
