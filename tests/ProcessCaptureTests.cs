/*
 * Tests ProcessCapture against a local Node face service, started once for the class, with
 * FaceServiceHelper pointed at it. Each test configures the capture, sends sample images and
 * checks the last face and emotion samples, then passes null and expects them to be null.
 */
using System.Diagnostics;
using Xunit;

namespace AzureServiceHelper.Tests
{
    public class ProcessCaptureTests
    {
        readonly ProcessCapture capture = new();

        static ProcessCaptureTests()
        {
            // The paths resolve from a working directory four levels below the folder that holds
            // stubs and tests.
            var node = Process.Start(new ProcessStartInfo("node", "../../../../stubs/face-service.js 5099 1") { RedirectStandardOutput = true });
            // Waits for the service's first output line before any request is sent.
            node.StandardOutput.ReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => node.Kill();
            FaceServiceHelper.Endpoint = "http://127.0.0.1:5099";
        }

        static ImageAnalyzer Image(string name) =>
            new(() => Task.FromResult<Stream>(File.OpenRead("../../../../stubs/node_modules/@vladmandic/face-api/demo/" + name)));

        [Fact]
        public async Task EmotionCaptureWithUpdateConfigKeyKeepsFacesAndEmotionsUntilReset()
        {
            capture.UpdateConfig("workspace", "", "");
            // An empty key is expected to get an error status.
            await Assert.ThrowsAsync<HttpRequestException>(() => capture.ProcessEmotionCapture(Image("sample1.jpg")));

            capture.UpdateConfig("workspace", "key", "");
            await capture.ProcessEmotionCapture(Image("sample1.jpg"));
            var faces = capture.lastDetectedFaceSample;
            Assert.Equal(3, faces.Count());
            Assert.Contains(capture.lastEmotionSample, e => e.Happiness > 0.9);

            // An image without faces must leave the earlier face sample in place as the same
            // instance.
            await capture.ProcessEmotionCapture(Image("../../../../../tests/blank.jpg"));
            Assert.Same(faces, capture.lastDetectedFaceSample);

            await capture.ProcessEmotionCapture(null);
            Assert.Null(capture.lastDetectedFaceSample);
            Assert.Null(capture.lastEmotionSample);
        }

        [Fact]
        public async Task CameraCaptureKeepsTheFaceThroughInitThrottledHandlerUntilReset()
        {
            int throttled = 0;
            capture.Init("workspace", "key", "", () => throttled++);
            var image = Image("sample2.jpg");
            // Two concurrent captures are expected to trigger at least one throttling retry, which
            // the handler counts.
            await Task.WhenAll(capture.ProcessCameraCapture(image), capture.ProcessCameraCapture(image));
            Assert.True(throttled > 0);
            Assert.Single(capture.lastDetectedFaceSample);

            await capture.ProcessCameraCapture(null);
            Assert.Null(capture.lastDetectedFaceSample);
        }
    }
}
