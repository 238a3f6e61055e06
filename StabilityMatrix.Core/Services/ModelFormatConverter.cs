using System.ComponentModel;
using StabilityMatrix.Core.Processes;

namespace StabilityMatrix.Core.Services;

/// <summary>
/// Converts model files between safetensors and PyTorch's pickle format (.ckpt/.pt), optionally to
/// another precision, through a Python that has PyTorch (Debian: python3-torch). The safetensors
/// format (8-byte little-endian header length, JSON header, raw tensor bytes) is written by the
/// script itself.
/// </summary>
public static class ModelFormatConverter
{
    public static readonly string[] PickleExtensions = [".ckpt", ".pt"];

    /// <summary>
    /// Target precisions: "as is" keeps each tensor's type.
    /// </summary>
    public static readonly string[] Precisions = ["as is", "fp16", "fp32"];

    private static readonly string[] PythonCandidates = ["python3", "/usr/bin/python3", "python"];

    private static readonly Lazy<Task<string?>> Python = new(FindPythonAsync);

    private const string Script = """
        import json, os, struct, sys, torch
        types = {"F64": torch.float64, "F32": torch.float32, "F16": torch.float16, "BF16": torch.bfloat16,
                 "I64": torch.int64, "I32": torch.int32, "I16": torch.int16, "I8": torch.int8,
                 "U8": torch.uint8, "BOOL": torch.bool}
        source, target, precision = sys.argv[1:4]
        if source.endswith(".safetensors"):
            with open(source, "rb") as f:
                length = struct.unpack("<Q", f.read(8))[0]
                if length > os.path.getsize(source):
                    sys.exit(source + " is not a safetensors file")
                header = json.loads(f.read(length))
                data = f.read()
            header.pop("__metadata__", None)
            tensors = {}
            for name, info in header.items():
                start, end = info["data_offsets"]
                dtype = types[info["dtype"]]
                flat = torch.frombuffer(bytearray(data[start:end]), dtype=dtype) if end > start else torch.empty(0, dtype=dtype)
                tensors[name] = flat.reshape(info["shape"])
        else:
            loaded = torch.load(source, map_location="cpu")
            loaded = loaded.get("state_dict", loaded)
            tensors = {k: v for k, v in loaded.items() if isinstance(v, torch.Tensor)}
        if precision in ("fp16", "fp32"):
            dtype = torch.float16 if precision == "fp16" else torch.float32
            tensors = {k: v.to(dtype) if v.is_floating_point() else v for k, v in tensors.items()}
        if target.endswith(".safetensors"):
            names = {v: k for k, v in types.items()}
            header, blobs, offset = {}, [], 0
            for name, t in tensors.items():
                blob = t.contiguous().reshape(-1).view(torch.uint8).numpy().tobytes()
                header[name] = {"dtype": names[t.dtype], "shape": list(t.shape), "data_offsets": [offset, offset + len(blob)]}
                blobs.append(blob)
                offset += len(blob)
            text = json.dumps(header, separators=(",", ":")).encode()
            text += b" " * (-len(text) % 8)
            with open(target, "wb") as f:
                f.write(struct.pack("<Q", len(text)))
                f.write(text)
                for blob in blobs:
                    f.write(blob)
        else:
            torch.save(tensors, target)
        """;

    /// <summary>
    /// The first Python found that can import torch, or null; looked for once.
    /// </summary>
    public static Task<string?> FindPythonWithTorchAsync() => Python.Value;

    /// <summary>
    /// The Python with torch, when the search for it has ended and found one.
    /// </summary>
    public static string? PythonWithTorch => Python.Value.IsCompletedSuccessfully ? Python.Value.Result : null;

    private static async Task<string?> FindPythonAsync()
    {
        foreach (var python in PythonCandidates)
        {
            try
            {
                if ((await ProcessRunner.RunAsync(python, ["-c", "import torch, numpy"]).ConfigureAwait(false)).IsSuccess)
                    return python;
            }
            catch (Win32Exception)
            {
                // Not installed under that name.
            }
        }
        return null;
    }

    /// <summary>
    /// Writes the model as the target file (its extension names the format); a failed conversion
    /// leaves no target and throws with Python's output.
    /// </summary>
    public static async Task ConvertAsync(string source, string target, string precision = "as is")
    {
        var python = await FindPythonWithTorchAsync().ConfigureAwait(false)
            ?? throw new ProcessException("No Python with PyTorch was found (Debian: apt-get install python3-torch)");
        var result = await ProcessRunner.RunAsync(python, ["-c", Script, source, target, precision]).ConfigureAwait(false);
        if (!result.IsSuccess)
            File.Delete(target);
        result.EnsureSuccess("Converting " + Path.GetFileName(source));
    }
}
