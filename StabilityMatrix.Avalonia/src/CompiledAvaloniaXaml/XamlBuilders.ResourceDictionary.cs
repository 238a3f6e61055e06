/*
 * Creates an Avalonia ResourceDictionary and passes it, with the service provider, to
 * FillResourceDictionary before returning it.
 */
namespace CompiledAvaloniaXaml
{
    public partial class XamlBuilders
    {
        public static global::Avalonia.Controls.ResourceDictionary CreateResourceDictionary(global::System.IServiceProvider serviceProvider)
        {
            global::Avalonia.Controls.ResourceDictionary dictionary = new global::Avalonia.Controls.ResourceDictionary();
            // Callers get the dictionary only after this call has populated it.
            FillResourceDictionary(serviceProvider, dictionary);
            return dictionary;
        }
    }
}
