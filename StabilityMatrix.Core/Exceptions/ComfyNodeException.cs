namespace StabilityMatrix.Core.Exceptions;

/// <summary>
/// A node of a queued prompt failed while ComfyUI ran it; the message is empty, the error is in
/// <see cref="ErrorData"/>.
/// </summary>
public class ComfyNodeException(ComfyNodeErrorData errorData) : Exception(string.Empty)
{
    public ComfyNodeErrorData ErrorData { get; } = errorData;
}

/// <summary>
/// What ComfyUI's execution_error message tells: the failed node, its type and the exception.
/// </summary>
public record ComfyNodeErrorData(string? NodeId, string? NodeType, string? ExceptionType, string? ExceptionMessage);
