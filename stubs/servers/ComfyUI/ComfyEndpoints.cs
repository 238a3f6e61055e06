// Stand-in for ComfyUI's HTTP and WebSocket API: object_info, upload/image, prompt, history, view,
// interrupt and ws. A graph runs as plain images computed from its inputs (size, seed, source image).
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ComfyUI;

/// <summary>
/// The server's state: where models are listed from, its own input and output folders, the open
/// sockets by client id and the finished prompts.
/// </summary>
public class ComfyState(string modelsDir)
{
    public string ModelsDir { get; } = modelsDir;
    public string InputDir { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "comfy-standin-" + Guid.NewGuid().ToString("N"), "input")).FullName;
    public string OutputDir => Directory.CreateDirectory(Path.Combine(InputDir, "..", "output")).FullName;
    public ConcurrentDictionary<string, WebSocket> Sockets { get; } = new();
    public ConcurrentDictionary<string, JsonObject> History { get; } = new();
    public SemaphoreSlim RunLock { get; } = new(1, 1);
    public CancellationTokenSource Interrupt { get; set; } = new();
    public int Number;

    public static readonly string[] Samplers = ["euler", "euler_ancestral", "dpmpp_2m", "dpmpp_sde", "res_multistep", "er_sde"];
    public static readonly string[] Schedulers = ["normal", "karras", "exponential", "simple"];
    public static readonly string[] ScaleMethods = ["nearest-exact", "bilinear", "area", "bicubic", "lanczos"];

    /// <summary>
    /// The files under Models/&lt;folder&gt;, relative to it, with '/' between folders.
    /// </summary>
    public string[] ModelFiles(string folder)
    {
        var dir = Path.Combine(ModelsDir, folder);
        return Directory.Exists(dir)
            ? Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories)
                .Where(f => !f.EndsWith(".json") && !f.EndsWith(".png") && !f.EndsWith(".jpg"))
                .Select(f => Path.GetRelativePath(dir, f).Replace('\\', '/')).Order().ToArray()
            : [];
    }
}

public static class ComfyEndpoints
{
    private static readonly Dictionary<string, string> ModelFolders = new()
    {
        ["CheckpointLoaderSimple"] = "StableDiffusion",
        ["UpscaleModelLoader"] = "ESRGAN",
        ["UNETLoader"] = "DiffusionModels",
        ["VAELoader"] = "VAE",
        ["CLIPLoader"] = "TextEncoders",
        ["DualCLIPLoader"] = "TextEncoders",
        ["TripleCLIPLoader"] = "TextEncoders",
        ["QuadrupleCLIPLoader"] = "TextEncoders",
        ["IPAdapterModelLoader"] = "IpAdapter",
        ["CLIPVisionLoader"] = "ClipVision",
    };

    public static void MapComfy(this WebApplication app, ComfyState state)
    {
        app.MapGet("/object_info/{node}", (string node) =>
        {
            JsonArray Choices(IEnumerable<string> values) => [new JsonArray(values.Select(v => (JsonNode)v!).ToArray())];
            var required = new JsonObject();
            switch (node)
            {
                case "CheckpointLoaderSimple": required["ckpt_name"] = Choices(state.ModelFiles("StableDiffusion")); break;
                case "UpscaleModelLoader": required["model_name"] = Choices(state.ModelFiles("ESRGAN")); break;
                case "IPAdapterModelLoader": required["ipadapter_file"] = Choices(state.ModelFiles("IpAdapter")); break;
                case "CLIPVisionLoader": required["clip_name"] = Choices(state.ModelFiles("ClipVision")); break;
                case "UNETLoader": required["unet_name"] = Choices(state.ModelFiles("DiffusionModels")); break;
                case "VAELoader": required["vae_name"] = Choices(state.ModelFiles("VAE")); break;
                case "CLIPLoader": required["clip_name"] = Choices(state.ModelFiles("TextEncoders")); break;
                case "LatentUpscaleBy": required["upscale_method"] = Choices(ComfyState.ScaleMethods); break;
                case "KSampler":
                    required["sampler_name"] = Choices(ComfyState.Samplers);
                    required["scheduler"] = Choices(ComfyState.Schedulers);
                    break;
                case "ImageScaleBy": required["upscale_method"] = Choices(ComfyState.ScaleMethods); break;
                default: return Results.Json(new JsonObject());
            }
            return Results.Json(new JsonObject { [node] = new JsonObject { ["input"] = new JsonObject { ["required"] = required } } });
        });

        app.MapPost("/upload/image", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var file = form.Files["image"];
            if (file is null)
                return Results.BadRequest();
            var name = Path.GetFileName(file.FileName);
            await using (var target = File.Create(Path.Combine(state.InputDir, name)))
                await file.CopyToAsync(target);
            return Results.Json(new { name, subfolder = "", type = "input" });
        });

        app.MapGet("/view", (string filename, string? type) =>
        {
            var path = Path.Combine(type == "input" ? state.InputDir : state.OutputDir, Path.GetFileName(filename));
            return File.Exists(path) ? Results.File(path, "image/png") : Results.NotFound();
        });

        app.MapGet("/history/{id}", (string id) =>
            Results.Json(state.History.TryGetValue(id, out var entry) ? new JsonObject { [id] = entry.DeepClone() } : new JsonObject()));

        app.MapPost("/interrupt", () =>
        {
            state.Interrupt.Cancel();
            return Results.Ok();
        });

        app.MapPost("/prompt", async (HttpRequest request) =>
        {
            var body = (await JsonNode.ParseAsync(request.Body))!.AsObject();
            var prompt = body["prompt"]?.AsObject();
            var unknown = prompt?.Select(n => n.Value?["class_type"]?.GetValue<string>()).FirstOrDefault(t => t is null || !Known.Contains(t));
            if (prompt is null || prompt.Count == 0 || unknown is not null || prompt.Any(n => n.Value?["class_type"] is null))
            {
                var message = prompt is null || prompt.Count == 0 ? "Prompt has no outputs" : $"Cannot execute because node {unknown} does not exist.";
                return Results.Json(new { error = new { type = "invalid_prompt", message }, node_errors = new { } }, statusCode: 400);
            }

            var id = Guid.NewGuid().ToString();
            var number = Interlocked.Increment(ref state.Number);
            var clientId = body["client_id"]?.GetValue<string>() ?? "";
            _ = Task.Run(() => RunAsync(state, id, clientId, prompt));
            return Results.Json(new { prompt_id = id, number, node_errors = new { } });
        });

        app.Map("/ws", async (HttpContext context, string? clientId) =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
                return Results.BadRequest();
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            var id = string.IsNullOrEmpty(clientId) ? Guid.NewGuid().ToString("N") : clientId;
            state.Sockets[id] = socket;
            await SendAsync(state, id, "status", new JsonObject { ["sid"] = id, ["status"] = new JsonObject { ["exec_info"] = new JsonObject { ["queue_remaining"] = 0 } } });
            var buffer = new byte[1024];
            try
            {
                while (socket.State == WebSocketState.Open && (await socket.ReceiveAsync(buffer, context.RequestAborted)).MessageType != WebSocketMessageType.Close) { }
            }
            catch (Exception e) when (e is OperationCanceledException or WebSocketException) { }
            state.Sockets.TryRemove(id, out _);
            return Results.Empty;
        });
    }

    private static readonly HashSet<string> Known =
    [
        "CheckpointLoaderSimple", "CLIPTextEncode", "EmptyLatentImage", "LoadImage", "VAEEncode", "KSampler", "VAEDecode",
        "UpscaleModelLoader", "ImageUpscaleWithModel", "ImageScaleBy", "SVD_img2vid_Conditioning", "SaveImage", "SaveAnimatedPNG",
        "LoadImageMask", "SetLatentNoiseMask", "UNETLoader", "VAELoader", "CLIPLoader", "DualCLIPLoader", "TripleCLIPLoader",
        "QuadrupleCLIPLoader", "LatentUpscaleBy", "IPAdapterModelLoader", "CLIPVisionLoader", "IPAdapterAdvanced",
        "LayeredDiffusionApply", "LayeredDiffusionDecodeRGBA",
    ];

    /// <summary>
    /// A model that IPAdapterAdvanced gave a reference image: the sampler mixes its colour in by the weight.
    /// </summary>
    private record AdaptedModel(object Model, (byte R, byte G, byte B) Colour, double Weight);

    private static (byte, byte, byte) Adapt((byte R, byte G, byte B) c, (byte R, byte G, byte B) to, double weight) =>
        ((byte)(c.R + (to.R - c.R) * weight), (byte)(c.G + (to.G - c.G) * weight), (byte)(c.B + (to.B - c.B) * weight));

    private static async Task SendAsync(ComfyState state, string clientId, string type, JsonObject data)
    {
        if (!state.Sockets.TryGetValue(clientId, out var socket) || socket.State != WebSocketState.Open)
            return;
        var bytes = Encoding.UTF8.GetBytes(new JsonObject { ["type"] = type, ["data"] = data }.ToJsonString());
        lock (socket)
            socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
        await Task.CompletedTask;
    }

    /// <summary>
    /// Runs one prompt after the one before it, node by node from the output nodes back to their
    /// inputs; reports progress and the outputs, or the node that failed.
    /// </summary>
    private static async Task RunAsync(ComfyState state, string id, string clientId, JsonObject prompt)
    {
        await state.RunLock.WaitAsync();
        state.Interrupt = new CancellationTokenSource();
        var outputs = new JsonObject();
        var values = new Dictionary<string, object>();
        string? current = null;
        try
        {
            await SendAsync(state, clientId, "execution_start", new JsonObject { ["prompt_id"] = id });

            async Task<object> Eval(string nodeId)
            {
                if (values.TryGetValue(nodeId, out var done))
                    return done;
                var node = prompt[nodeId]!.AsObject();
                var type = node["class_type"]!.GetValue<string>();
                var inputs = node["inputs"]?.AsObject() ?? [];
                var args = new Dictionary<string, object>();
                foreach (var (name, value) in inputs)
                    args[name] = value is JsonArray link ? await Eval(link[0]!.ToString()) : value!;
                current = nodeId;
                await SendAsync(state, clientId, "executing", new JsonObject { ["node"] = nodeId, ["prompt_id"] = id });
                var result = await RunNodeAsync(state, type, args, nodeId, id, clientId, outputs);
                values[nodeId] = result;
                return result;
            }

            foreach (var (nodeId, node) in prompt)
            {
                if (node!["class_type"]!.GetValue<string>() is "SaveImage" or "SaveAnimatedPNG")
                    await Eval(nodeId);
            }

            state.History[id] = new JsonObject { ["outputs"] = outputs, ["status"] = new JsonObject { ["status_str"] = "success", ["completed"] = true } };
            await SendAsync(state, clientId, "executing", new JsonObject { ["node"] = null, ["prompt_id"] = id });
        }
        catch (OperationCanceledException)
        {
            state.History[id] = new JsonObject { ["outputs"] = outputs, ["status"] = new JsonObject { ["status_str"] = "error", ["completed"] = false } };
            await SendAsync(state, clientId, "execution_interrupted", new JsonObject { ["prompt_id"] = id, ["node_id"] = current });
        }
        catch (Exception e)
        {
            var type = current is null ? null : prompt[current]?["class_type"]?.GetValue<string>();
            state.History[id] = new JsonObject { ["outputs"] = outputs, ["status"] = new JsonObject { ["status_str"] = "error", ["completed"] = false } };
            await SendAsync(state, clientId, "execution_error", new JsonObject
            {
                ["prompt_id"] = id, ["node_id"] = current, ["node_type"] = type,
                ["exception_message"] = e.Message, ["exception_type"] = e.GetType().Name,
            });
        }
        finally
        {
            state.RunLock.Release();
        }
    }

    private static async Task<object> RunNodeAsync(
        ComfyState state, string type, Dictionary<string, object> args, string nodeId, string promptId, string clientId, JsonObject outputs)
    {
        int Int(string name) => ((JsonNode)args[name]).GetValue<int>();
        double Num(string name) => ((JsonNode)args[name]).GetValue<double>();
        string Str(string name) => ((JsonNode)args[name]).GetValue<string>();
        Img Image(string name) => (Img)args[name];

        if (ModelFolders.TryGetValue(type, out var folder))
        {
            // Each file input of the loader (ckpt_name, unet_name, clip_name1 ...) names a file of its folder.
            var names = args.Where(a => a.Key.Contains("_name") || a.Key == "ipadapter_file").Select(a => ((JsonNode)a.Value).GetValue<string>()).ToList();
            foreach (var name in names.Where(n => !state.ModelFiles(folder).Contains(n)))
                throw new FileNotFoundException($"Value not in list: {name} is not among the {folder} models");
            return names.FirstOrDefault() ?? throw new InvalidOperationException($"{type} names no file");
        }

        switch (type)
        {
            case "CLIPTextEncode":
                return Str("text");
            case "EmptyLatentImage":
                return new Img(Int("width"), Int("height"), new (byte, byte, byte)[Int("batch_size")]);
            case "LoadImage":
                return PlainImage.Read(Path.Combine(state.InputDir, Path.GetFileName(Str("image"))));
            case "VAEEncode":
                return Image("pixels");
            case "LoadImageMask":
                return PlainImage.Read(Path.Combine(state.InputDir, Path.GetFileName(Str("image"))));
            case "SetLatentNoiseMask":
                return Image("samples");
            case "VAEDecode":
                return Image("samples");
            case "LatentUpscaleBy":
            {
                var latent = Image("samples");
                var scale = Num("scale_by");
                return latent with { Width = (int)Math.Round(latent.Width * scale), Height = (int)Math.Round(latent.Height * scale) };
            }
            case "IPAdapterAdvanced":
                return new AdaptedModel(args["model"], Image("image").Frames[0], Num("weight"));
            case "LayeredDiffusionApply":
                return args["model"];
            case "LayeredDiffusionDecodeRGBA":
                return Image("images") with { Transparent = true };
            case "SVD_img2vid_Conditioning":
                return new Img(Int("width"), Int("height"), Enumerable.Repeat(Image("init_image").Frames[0], Int("video_frames")).ToArray());
            case "KSampler":
            {
                var latent = Image("latent_image");
                var steps = Int("steps");
                for (var step = 1; step <= steps; step++)
                {
                    await Task.Delay(10, state.Interrupt.Token);
                    await SendAsync(state, clientId, "progress", new JsonObject { ["value"] = step, ["max"] = steps, ["prompt_id"] = promptId, ["node"] = nodeId });
                }
                // Seed colour, mixed into the source's by the denoise strength; each frame a bit lighter.
                var seed = ((JsonNode)args["seed"]).GetValue<long>();
                var adapted = args["model"] as AdaptedModel;
                var denoise = args.TryGetValue("denoise", out var d) ? ((JsonNode)d).GetValue<double>() : 1;
                var bytes = BitConverter.GetBytes(seed * 2654435761L);
                byte Mix(byte from, byte to, int frame) => (byte)Math.Min(255, from + (to - from) * denoise + frame * 8);
                return latent with
                {
                    Frames = latent.Frames.Select((c, i) => (Mix(c.R, bytes[0], i), Mix(c.G, bytes[1], i), Mix(c.B, bytes[2], i)))
                        .Select(c => adapted is null ? c : Adapt(c, adapted.Colour, Math.Clamp(adapted.Weight, 0, 1))).ToArray(),
                };
            }
            case "ImageUpscaleWithModel":
            {
                var match = Regex.Match(Path.GetFileName((string)args["upscale_model"]), @"^(\d+)x", RegexOptions.IgnoreCase);
                var scale = match.Success ? int.Parse(match.Groups[1].Value) : 2;
                var image = Image("image");
                return image with { Width = image.Width * scale, Height = image.Height * scale };
            }
            case "ImageScaleBy":
            {
                var image = Image("image");
                var scale = Num("scale_by");
                return image with { Width = (int)Math.Round(image.Width * scale), Height = (int)Math.Round(image.Height * scale) };
            }
            case "SaveImage" or "SaveAnimatedPNG":
            {
                var image = Image("images");
                var prefix = args.TryGetValue("filename_prefix", out var p) ? ((JsonNode)p).GetValue<string>() : "ComfyUI";
                var files = new List<byte[]>();
                if (type == "SaveAnimatedPNG")
                    files.Add(PlainImage.Png(image.Width, image.Height, image.Frames, (int)Num("fps"), image.Transparent));
                else
                    files.AddRange(image.Frames.Select(f => PlainImage.Png(image.Width, image.Height, [f], 0, image.Transparent)));

                var list = new JsonArray();
                foreach (var png in files)
                {
                    var name = $"{Path.GetFileName(prefix)}_{Interlocked.Increment(ref state.Number):00000}_.png";
                    await File.WriteAllBytesAsync(Path.Combine(state.OutputDir, name), png);
                    list.Add(new JsonObject { ["filename"] = name, ["subfolder"] = "", ["type"] = "output" });
                }
                var output = new JsonObject { ["images"] = list };
                if (type == "SaveAnimatedPNG")
                    output["animated"] = new JsonArray(true);
                outputs[nodeId] = output;
                await SendAsync(state, clientId, "executed", new JsonObject { ["node"] = nodeId, ["output"] = output.DeepClone(), ["prompt_id"] = promptId });
                return image;
            }
        }
        throw new InvalidOperationException($"Unknown node {type}");
    }
}
