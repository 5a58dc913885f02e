/*
 * Sets up shared face-service settings and runs face detection on a captured image, keeping the
 * latest results in public fields for callers to read. Init or UpdateConfig should run first,
 * because they set the static API key, the fixed region and the people-group filter on
 * ImageAnalyzer, and those settings affect every instance. The two processing methods await
 * detection and then overwrite the cached samples only when faces were found, so a frame without
 * faces leaves the previous sample in place. A null analyzer clears the cache.
 */
using Microsoft.Azure.CognitiveServices.Vision.Face;
using Microsoft.Azure.CognitiveServices.Vision.Face.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace AzureServiceHelper
{
    public class ProcessCapture
    {
        /// <summary>
        /// Both Init and UpdateConfig write this fixed region, so callers cannot choose another
        /// one.
        /// </summary>
        static string apiKeyRegion = "southeastasia";
        public bool IsInitialized { get; set; }

        public static string WorkspaceKey
        {
            get;  set;
        }

        /// <summary>
        /// The handler is added with +=, so each call to Init that passes a handler adds one more
        /// subscription.
        /// </summary>
        public void Init(string WorkSpaceId, string faceApiKey, string emotionApiKey, Action throttled = null)
        {            
            FaceServiceHelper.ApiKey = faceApiKey;                        
            FaceServiceHelper.ApiKeyRegion = apiKeyRegion;

            if (throttled != null)
            {
                FaceServiceHelper.Throttled += throttled;                
            }

            WorkspaceKey = WorkSpaceId;            
            ImageAnalyzer.PeopleGroupsUserDataFilter = WorkspaceKey;
            IsInitialized = true;
        }

        /// <summary>
        /// Unlike Init, this does not set IsInitialized and does not subscribe a throttle handler.
        /// </summary>
        public void UpdateConfig(string WorkSpaceId, string faceApiKey, string emotionApiKey)
        {
            FaceServiceHelper.ApiKey = faceApiKey;            
            FaceServiceHelper.ApiKeyRegion = apiKeyRegion;            

            WorkspaceKey = WorkSpaceId;           
            ImageAnalyzer.PeopleGroupsUserDataFilter = WorkspaceKey;
        }

        public IEnumerable<SimilarFaceMatch> lastSimilarPersistedFaceSample;
      
        public async Task ProcessEmotionCapture(ImageAnalyzer e)
        {
            if (e is null)
            {
                lastDetectedFaceSample = null;
                lastSimilarPersistedFaceSample = null;                  
                lastEmotionSample = null;
                
            }
            else
            {
                await Task.WhenAll(e.DetectFacesAsync(true));
                if(e.DetectedFaces != null && e.DetectedFaces.Any())
                {                    
                    // An empty emotion list is stored as null, so readers only need to check for
                    // null.
                    lastEmotionSample = e.DetectedEmotion.Any() ? e.DetectedEmotion : null;
                    lastDetectedFaceSample = e.DetectedFaces != null && e.DetectedFaces.Any() ? e.DetectedFaces : null;
                }
               
            }
        }

      
        /// <summary>
        /// Works like ProcessEmotionCapture but leaves lastEmotionSample unchanged, even when the
        /// input is null.
        /// </summary>
        public async Task ProcessCameraCapture(ImageAnalyzer e)
        {
            if (e is null)
            {
                lastDetectedFaceSample = null;
                lastSimilarPersistedFaceSample = null;             
            }
            else
            {
                await Task.WhenAll(e.DetectFacesAsync(true));
                if (e.DetectedFaces != null && e.DetectedFaces.Any())
                {                   
                    lastDetectedFaceSample = e.DetectedFaces != null && e.DetectedFaces.Any() ? e.DetectedFaces : null;
                }

            }
        }

        public IEnumerable<Emotion> lastEmotionSample;
        public IEnumerable<DetectedFace> lastDetectedFaceSample;       
    }
}
