// Stand-in for the Kinect for Windows SDK 2.0's Visual Gesture Builder
// (namespace Microsoft.Kinect.VisualGestureBuilder): only the types and members that kinectApp
// calls, with the SDK's names. No sensor is attached, so no gesture frame arrives, and a trained
// database can't be read here. On a machine with a Kinect v2 the SDK's
// Microsoft.Kinect.VisualGestureBuilder.dll takes its place.
using System;
using System.Collections.Generic;

#pragma warning disable CS0067 // events that no device raises

namespace Microsoft.Kinect.VisualGestureBuilder
{
    public sealed class Gesture
    {
        public string Name { get; }
    }

    public sealed class DiscreteGestureResult
    {
        public bool Detected { get; }
        public float Confidence { get; }
    }

    public sealed class VisualGestureBuilderDatabase : IDisposable
    {
        public VisualGestureBuilderDatabase(string path) { }
        public IReadOnlyList<Gesture> AvailableGestures { get; } = new Gesture[0];
        public void Dispose() { }
    }

    public sealed class VisualGestureBuilderFrameSource
    {
        public VisualGestureBuilderFrameSource(KinectSensor sensor, ulong initialTrackingId)
        {
            TrackingId = initialTrackingId;
        }

        public ulong TrackingId { get; set; }
        public void AddGestures(IEnumerable<Gesture> gestures) { }
        public VisualGestureBuilderFrameReader OpenReader() { return new VisualGestureBuilderFrameReader(); }
    }

    public sealed class VisualGestureBuilderFrameReader
    {
        public bool IsPaused { get; set; }
        public event EventHandler<VisualGestureBuilderFrameArrivedEventArgs> FrameArrived;
    }

    public sealed class VisualGestureBuilderFrameArrivedEventArgs : EventArgs
    {
        public VisualGestureBuilderFrameReference FrameReference { get; }
    }

    public sealed class VisualGestureBuilderFrameReference
    {
        public VisualGestureBuilderFrame AcquireFrame() { return null; }
    }

    public sealed class VisualGestureBuilderFrame : IDisposable
    {
        public IReadOnlyDictionary<Gesture, DiscreteGestureResult> DiscreteGestureResults { get; }
        public void Dispose() { }
    }
}
