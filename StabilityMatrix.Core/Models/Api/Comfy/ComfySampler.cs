namespace StabilityMatrix.Core.Models.Api.Comfy;

/// <summary>
/// A sampler of ComfyUI's KSampler, by its name there.
/// </summary>
public readonly record struct ComfySampler(string Name)
{
    public static ComfySampler Euler { get; } = new("euler");
    public static ComfySampler EulerAncestral { get; } = new("euler_ancestral");
    public static ComfySampler ResMultistep { get; } = new("res_multistep");
    public static ComfySampler ErSde { get; } = new("er_sde");

    public override string ToString() => Name;
}

/// <summary>
/// A scheduler of ComfyUI's KSampler, by its name there.
/// </summary>
public readonly record struct ComfyScheduler(string Name)
{
    public static ComfyScheduler Normal { get; } = new("normal");
    public static ComfyScheduler Simple { get; } = new("simple");

    public override string ToString() => Name;
}
