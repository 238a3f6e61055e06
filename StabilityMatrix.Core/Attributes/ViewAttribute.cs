namespace StabilityMatrix.Core.Attributes;

/// <summary>
/// Names the view that shows a view model.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ViewAttribute(Type viewType) : Attribute
{
    public Type ViewType { get; } = viewType;
}
