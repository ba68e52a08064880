using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Kinect;
using Microsoft.Kinect.VisualGestureBuilder;

namespace kinectApp
{
    /// <summary>
    /// Detects the discrete gestures of the database (pushLeft and pushRight) for one body and
    /// writes each one's result into its GestureResult.
    /// </summary>
    public class GestureDetector
    {
        /// <summary>
        /// Visual Gesture Builder database, trained with the Kinect SDK's tools, beside the app.
        /// </summary>
        private const string gestureDatabase = "push.gbd";

        private VisualGestureBuilderFrameSource vgbFrameSource;
        private VisualGestureBuilderFrameReader vgbFrameReader;
        private GestureResult gestureResult;

        public GestureDetector(KinectSensor kinectSensor, GestureResult gestureResult)
        {
            this.gestureResult = gestureResult;

            // Tracking id 0 is no body; MainWindow sets the body's id and unpauses the reader.
            vgbFrameSource = new VisualGestureBuilderFrameSource(kinectSensor, 0);
            vgbFrameReader = vgbFrameSource.OpenReader();
            vgbFrameReader.IsPaused = true;
            vgbFrameReader.FrameArrived += Reader_GestureFrameArrived;

            using (VisualGestureBuilderDatabase database = new VisualGestureBuilderDatabase(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, gestureDatabase)))
            {
                vgbFrameSource.AddGestures(database.AvailableGestures);
            }
        }

        public ulong TrackingId
        {
            get { return vgbFrameSource.TrackingId; }
            set { vgbFrameSource.TrackingId = value; }
        }

        public bool IsPaused
        {
            get { return vgbFrameReader.IsPaused; }
            set { vgbFrameReader.IsPaused = value; }
        }

        private void Reader_GestureFrameArrived(object sender, VisualGestureBuilderFrameArrivedEventArgs e)
        {
            using (VisualGestureBuilderFrame frame = e.FrameReference.AcquireFrame())
            {
                if (frame == null || frame.DiscreteGestureResults == null)
                {
                    return;
                }
                foreach (KeyValuePair<Gesture, DiscreteGestureResult> result in frame.DiscreteGestureResults)
                {
                    gestureResult.UpdateGestureResult(result.Key.Name, true, result.Value.Detected, result.Value.Confidence);
                }
            }
        }
    }
}
