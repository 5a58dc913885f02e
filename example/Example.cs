/*
 * Runs each image path after the endpoint argument through an emotion capture and prints its face
 * count and happiness scores.
 */
#:project ../src/AzureServiceHelper.csproj
#:property PublishAot=false
using AzureServiceHelper;

FaceServiceHelper.Endpoint = args[0];
var capture = new ProcessCapture();
capture.Init("example", "key", "");
foreach (var path in args[1..])
{
    await capture.ProcessEmotionCapture(new ImageAnalyzer(() => Task.FromResult<Stream>(File.OpenRead(path))));
    // The `?? []` lets Join print nothing when no emotion sample is set.
    Console.WriteLine($"{path}: {capture.lastDetectedFaceSample?.Count()} faces, happiness {string.Join(" ", capture.lastEmotionSample?.Select(e => e.Happiness) ?? [])}");
}
