/*
 * Holds an image stream callback and stores the faces the Face service detects in it, exposing
 * their emotions.
 */
namespace AzureServiceHelper
{
    public class ImageAnalyzer(Func<Task<Stream>> getImageStreamCallback)
    {
        public static string PeopleGroupsUserDataFilter { get; set; }

        public IEnumerable<DetectedFace> DetectedFaces { get; set; }
        /// <summary>
        /// Faces lacking attributes or emotion are dropped; null before detection.
        /// </summary>
        public IEnumerable<Emotion> DetectedEmotion => DetectedFaces?.Select(f => f.FaceAttributes?.Emotion).OfType<Emotion>();

        public async Task DetectFacesAsync(bool detectFaceAttributes)
        {
            // With false, returnFaceAttributes is sent empty.
            DetectedFaces = await FaceServiceHelper.DetectAsync(getImageStreamCallback, detectFaceAttributes ? "emotion" : "");
        }
    }

    public class SimilarFaceMatch
    {
    }
}
