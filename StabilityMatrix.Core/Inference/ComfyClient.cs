using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Exceptions;

namespace StabilityMatrix.Core.Inference;

/// <summary>
/// A client of a ComfyUI server: its node options (models, samplers ...), image uploads, queued
/// prompts followed over the server's WebSocket, and their output images.
/// </summary>
public class ComfyClient : IAsyncDisposable
{
    /// <summary>
    /// The environment variable that points the client at another server (e.g. the local stand-in).
    /// </summary>
    public const string BaseUrlVariable = "SM_COMFYUI_URL";

    public const string DefaultBaseUrl = "http://127.0.0.1:8188";

    private readonly HttpClient httpClient;
    private readonly ClientWebSocket webSocket = new();
    private readonly CancellationTokenSource closing = new();
    private readonly ConcurrentDictionary<string, ComfyTask> tasks = new();
    private readonly ConcurrentDictionary<string, JsonObject> endedEarly = new();

    public ComfyClient(HttpClient? httpClient = null, Uri? baseUrl = null)
    {
        this.httpClient = httpClient ?? new HttpClient();
        BaseUrl = SiteUrl.Resolve(baseUrl, BaseUrlVariable, DefaultBaseUrl);
    }

    /// <summary>
    /// The server's root, ending in '/'.
    /// </summary>
    public Uri BaseUrl { get; }

    public string ClientId { get; } = Guid.NewGuid().ToString("N");

    public bool IsConnected => webSocket.State == WebSocketState.Open;

    /// <summary>
    /// Raised when the server closes the WebSocket or it breaks (not when this client closes it).
    /// </summary>
    public event EventHandler? Closed;

    /// <summary>
    /// Opens the server's WebSocket, over which it reports the progress of this client's prompts.
    /// </summary>
    public async Task ConnectAsync(CancellationToken cancellationToken = default)
    {
        var uri = new UriBuilder(new Uri(BaseUrl, $"ws?clientId={ClientId}"))
        {
            Scheme = BaseUrl.Scheme == "https" ? "wss" : "ws",
        };
        await webSocket.ConnectAsync(uri.Uri, cancellationToken).ConfigureAwait(false);
        _ = Task.Run(ReceiveLoopAsync);
    }

    /// <summary>
    /// The choices a node type offers for one of its inputs (e.g. CheckpointLoaderSimple's ckpt_name).
    /// </summary>
    public async Task<IReadOnlyList<string>> GetNodeOptionNamesAsync(
        string nodeType,
        string optionName,
        CancellationToken cancellationToken = default
    )
    {
        var info = await httpClient
            .GetFromJsonAsync<JsonObject>(new Uri(BaseUrl, $"object_info/{nodeType}"), cancellationToken)
            .ConfigureAwait(false);
        var input = info?[nodeType]?["input"];
        var option = input?["required"]?[optionName] ?? input?["optional"]?[optionName];
        return option?[0] is JsonArray values ? values.Select(v => v!.GetValue<string>()).ToList() : [];
    }

    /// <summary>
    /// Uploads an image into the server's input folder; returns the name that LoadImage takes.
    /// </summary>
    public async Task<string> UploadImageAsync(Stream image, string fileName, CancellationToken cancellationToken = default)
    {
        using var content = new MultipartFormDataContent { { new StreamContent(image), "image", fileName }, { new StringContent("true"), "overwrite" } };
        using var response = await httpClient.PostAsync(new Uri(BaseUrl, "upload/image"), content, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<JsonObject>(cancellationToken).ConfigureAwait(false);
        return result!["name"]!.GetValue<string>();
    }

    /// <summary>
    /// Queues a prompt (a graph of nodes by id); the task ends when the server has run it.
    /// </summary>
    public async Task<ComfyTask> QueuePromptAsync(ComfyGraph graph, CancellationToken cancellationToken = default)
    {
        var body = new JsonObject { ["prompt"] = graph.Nodes.DeepClone(), ["client_id"] = ClientId };
        using var response = await httpClient
            .PostAsJsonAsync(new Uri(BaseUrl, "prompt"), body, cancellationToken)
            .ConfigureAwait(false);
        var result = await response.Content.ReadFromJsonAsync<JsonObject>(cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(result?["error"]?["message"]?.GetValue<string>() ?? response.ReasonPhrase);

        var task = new ComfyTask(result!["prompt_id"]!.GetValue<string>());
        tasks[task.Id] = task;
        if (endedEarly.TryRemove(task.Id, out var message))
            Dispatch(message);
        return task;
    }

    /// <summary>
    /// The images that a finished prompt's output nodes saved.
    /// </summary>
    public async Task<IReadOnlyList<ComfyImage>> GetOutputImagesAsync(string promptId, CancellationToken cancellationToken = default)
    {
        var history = await httpClient
            .GetFromJsonAsync<JsonObject>(new Uri(BaseUrl, $"history/{promptId}"), cancellationToken)
            .ConfigureAwait(false);
        var outputs = history?[promptId]?["outputs"]?.AsObject() ?? [];
        return outputs
            .SelectMany(output => output.Value?["images"]?.AsArray() ?? [])
            .Select(image => image.Deserialize<ComfyImage>()!)
            .ToList();
    }

    public Task<Stream> GetImageStreamAsync(ComfyImage image, CancellationToken cancellationToken = default) =>
        httpClient.GetStreamAsync(
            new Uri(BaseUrl, $"view?filename={Uri.EscapeDataString(image.FileName)}&subfolder={Uri.EscapeDataString(image.SubFolder ?? "")}&type={image.Type}"),
            cancellationToken
        );

    /// <summary>
    /// Stops the prompt that the server is running.
    /// </summary>
    public async Task InterruptPromptAsync(CancellationToken cancellationToken = default) =>
        (await httpClient.PostAsync(new Uri(BaseUrl, "interrupt"), null, cancellationToken).ConfigureAwait(false)).Dispose();

    private async Task ReceiveLoopAsync()
    {
        var buffer = new byte[64 * 1024];
        try
        {
            while (webSocket.State == WebSocketState.Open)
            {
                using var message = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await webSocket.ReceiveAsync(buffer, closing.Token).ConfigureAwait(false);
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);

                if (result.MessageType == WebSocketMessageType.Close)
                    break;
                // Binary messages are preview images, which this client does not show.
                if (result.MessageType == WebSocketMessageType.Text && JsonNode.Parse(message.ToArray()) is JsonObject json)
                    Dispatch(json);
            }
        }
        catch (Exception e) when (e is OperationCanceledException or WebSocketException) { }

        foreach (var task in tasks.Values)
            task.Fail(new WebSocketException("The connection to ComfyUI was closed"));
        if (!closing.IsCancellationRequested)
            Closed?.Invoke(this, EventArgs.Empty);
    }

    private void Dispatch(JsonObject message)
    {
        var data = message["data"] as JsonObject;
        var type = message["type"]?.GetValue<string>();
        if (data?["prompt_id"]?.GetValue<string>() is not { } promptId)
            return;
        var ends = type is "execution_error" or "execution_interrupted" || (type == "executing" && data["node"] is null);
        if (!tasks.TryGetValue(promptId, out var task))
        {
            if (ends)
                endedEarly[promptId] = message;
            return;
        }

        switch (type)
        {
            case "progress":
                task.ReportProgress(data["value"]!.GetValue<int>(), data["max"]!.GetValue<int>());
                break;
            case "executing" when data["node"] is null:
                task.Complete();
                break;
            case "execution_error":
                task.Fail(new ComfyNodeException(data.Deserialize<ComfyNodeErrorData>(SnakeCase)!));
                break;
            case "execution_interrupted":
                task.Fail(new OperationCanceledException("The prompt was interrupted"));
                break;
        }
        if (ends)
            tasks.TryRemove(promptId, out _);
    }

    private static readonly JsonSerializerOptions SnakeCase = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    public async ValueTask DisposeAsync()
    {
        await closing.CancelAsync().ConfigureAwait(false);
        if (webSocket.State == WebSocketState.Open)
        {
            try
            {
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                await webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, timeout.Token).ConfigureAwait(false);
            }
            catch (Exception e) when (e is OperationCanceledException or WebSocketException) { }
        }
        webSocket.Dispose();
        GC.SuppressFinalize(this);
    }
}

/// <summary>
/// A prompt queued on the server: its progress while it runs, and its end.
/// </summary>
public class ComfyTask(string id)
{
    private readonly TaskCompletionSource completion = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public string Id { get; } = id;

    /// <summary>
    /// Raised on the client's receive thread with the sampler's step and step count.
    /// </summary>
    public event EventHandler<(int Value, int Maximum)>? ProgressUpdate;

    public Task Completion => completion.Task;

    internal void ReportProgress(int value, int maximum) => ProgressUpdate?.Invoke(this, (value, maximum));

    internal void Complete() => completion.TrySetResult();

    internal void Fail(Exception e)
    {
        if (e is OperationCanceledException)
            completion.TrySetCanceled();
        else
            completion.TrySetException(e);
    }
}

/// <summary>
/// An image that a prompt saved, as the server names it.
/// </summary>
public record ComfyImage(
    [property: System.Text.Json.Serialization.JsonPropertyName("filename")] string FileName,
    [property: System.Text.Json.Serialization.JsonPropertyName("subfolder")] string? SubFolder,
    [property: System.Text.Json.Serialization.JsonPropertyName("type")] string Type
);

/// <summary>
/// A prompt's graph in ComfyUI's API form: nodes by id, each with its class type and inputs; an
/// input taken from another node is [id, output index].
/// </summary>
public class ComfyGraph
{
    public JsonObject Nodes { get; } = [];

    /// <summary>
    /// Adds a node; returns its id.
    /// </summary>
    public string Add(string classType, JsonObject inputs)
    {
        var id = (Nodes.Count + 1).ToString();
        Nodes[id] = new JsonObject { ["class_type"] = classType, ["inputs"] = inputs };
        return id;
    }

    /// <summary>
    /// An input that takes the given output of a node.
    /// </summary>
    public static JsonArray Link(string nodeId, int output = 0) => [nodeId, output];
}
