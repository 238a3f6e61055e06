namespace StabilityMatrix.Core.Attributes;

/// <summary>
/// Marks a class that is registered with a transient lifetime.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class TransientAttribute : Attribute;
