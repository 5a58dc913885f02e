/*
 * Posts an image to the Face detect REST endpoint and parses the JSON reply into DetectedFace
 * objects, retrying throttled requests. Endpoint, ApiKey and ApiKeyRegion are static settings
 * shared by all callers and read on every attempt.
 */
using System.Net;
using System.Net.Http.Json;

namespace AzureServiceHelper
{
    public static class FaceServiceHelper
    {
        static readonly HttpClient client = new();

        public static string ApiKey { get; set; }
        public static string ApiKeyRegion { get; set; }
        public static string Endpoint { get; set; }
        public static event Action Throttled;

        public static async Task<DetectedFace[]> DetectAsync(Func<Task<Stream>> image, string returnFaceAttributes)
        {
            // A 429 on attempts 1 or 2 raises Throttled and waits a second; the third reply is
            // returned or thrown whatever its status.
            for (int attempt = 1; ; attempt++)
            {
                // Without an Endpoint the host comes from ApiKeyRegion.
                using var request = new HttpRequestMessage(HttpMethod.Post, $"{Endpoint ?? $"https://{ApiKeyRegion}.api.cognitive.microsoft.com"}/face/v1.0/detect?returnFaceAttributes={returnFaceAttributes}");
                // The callback runs per attempt, so each retry sends a fresh stream.
                request.Content = new StreamContent(await image());
                request.Headers.Add("Ocp-Apim-Subscription-Key", ApiKey);
                using var response = await client.SendAsync(request);
                if (response.StatusCode != HttpStatusCode.TooManyRequests || attempt == 3)
                {
                    // Any non-success status throws HttpRequestException here.
                    return await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<DetectedFace[]>();
                }
                Throttled?.Invoke();
                await Task.Delay(1000);
            }
        }
    }
}
