namespace StabilityMatrix.Core.Attributes;

/// <summary>
/// Marks a class whose lifetime the service container manages.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ManagedServiceAttribute : Attribute;
