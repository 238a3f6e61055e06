/*
 * Saves and restores a view model's state as a JSON object keyed by property name. It does this by
 * reflecting over the public, non-indexed instance properties that have no [JsonIgnore]. Nested
 * loadable view models recurse into their own objects, and other properties are handled only when
 * they have a public setter.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace StabilityMatrix.Avalonia.ViewModels.Base;

/// <summary>
/// A view model whose state is saved to and loaded from a JSON object: each public property that
/// can be set, and each nested loadable view model, under the property's name.
/// </summary>
public abstract class LoadableViewModelBase : ViewModelBase
{
    private IEnumerable<PropertyInfo> StateProperties =>
        GetType()
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<JsonIgnoreAttribute>() is null);

    public virtual void LoadStateFromJsonObject(JsonObject state)
    {
        foreach (var property in StateProperties)
        {
            // Missing keys and JSON nulls are skipped, so the property keeps its current value,
            // and a null that was saved is never restored.
            if (!state.TryGetPropertyValue(property.Name, out var node) || node is null)
                continue;

            // A nested view model is loaded into the existing instance and is never replaced. If
            // that property is null or the node is not an object, nothing is loaded.
            if (typeof(LoadableViewModelBase).IsAssignableFrom(property.PropertyType))
            {
                if (property.GetValue(this) is LoadableViewModelBase nested && node is JsonObject nestedState)
                    nested.LoadStateFromJsonObject(nestedState);
            }
            else if (property.CanWrite && property.SetMethod!.IsPublic)
            {
                property.SetValue(this, node.Deserialize(property.PropertyType));
            }
        }
    }

    public virtual JsonObject SaveStateToJsonObject()
    {
        var state = new JsonObject();

        foreach (var property in StateProperties)
        {
            var value = property.GetValue(this);
            if (value is LoadableViewModelBase nested)
                state[property.Name] = nested.SaveStateToJsonObject();
            else if (property.CanWrite && property.SetMethod!.IsPublic)
                state[property.Name] = JsonSerializer.SerializeToNode(value, property.PropertyType);
        }

        return state;
    }
}
