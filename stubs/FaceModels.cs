// Stands in for the Face client library's models.
namespace Microsoft.Azure.CognitiveServices.Vision.Face.Models
{
    public class DetectedFace
    {
        public FaceAttributes FaceAttributes { get; set; }
    }

    public class FaceAttributes
    {
        public Emotion Emotion { get; set; }
    }

    public class Emotion
    {
        public double Happiness { get; set; }
    }
}
