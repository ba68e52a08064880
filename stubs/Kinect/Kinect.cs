// Stand-in for the Kinect for Windows SDK 2.0 (namespace Microsoft.Kinect), which no registry
// serves here: only the types and members that kinectApp calls, with the SDK's names. No sensor is
// attached, so GetDefault finds none and no frame arrives. On a machine with a Kinect v2 the SDK's
// Microsoft.Kinect.dll takes its place.
using System;
using System.Collections.Generic;

#pragma warning disable CS0067 // events that no device raises

namespace Microsoft.Kinect
{
    [Flags]
    public enum FrameSourceTypes : uint
    {
        Color = 1,
        Body = 32
    }

    public enum ColorImageFormat
    {
        Bgra = 3
    }

    public enum JointType
    {
        SpineBase, SpineMid, Neck, Head,
        ShoulderLeft, ElbowLeft, WristLeft, HandLeft,
        ShoulderRight, ElbowRight, WristRight, HandRight,
        HipLeft, KneeLeft, AnkleLeft, FootLeft,
        HipRight, KneeRight, AnkleRight, FootRight,
        SpineShoulder, HandTipLeft, ThumbLeft, HandTipRight, ThumbRight
    }

    public enum TrackingState
    {
        NotTracked, Inferred, Tracked
    }

    public struct CameraSpacePoint
    {
        public float X;
        public float Y;
        public float Z;
    }

    public struct ColorSpacePoint
    {
        public float X;
        public float Y;
    }

    public struct Joint
    {
        public CameraSpacePoint Position;
        public TrackingState TrackingState;
    }

    public sealed class Body
    {
        public bool IsTracked { get; }
        public ulong TrackingId { get; }
        public IReadOnlyDictionary<JointType, Joint> Joints { get; }
    }

    public sealed class KinectSensor
    {
        /// <summary>No sensor is attached here.</summary>
        public static KinectSensor GetDefault() { return null; }

        public BodyFrameSource BodyFrameSource { get; }
        public CoordinateMapper CoordinateMapper { get; }
        public void Open() { }
        public void Close() { }
        public MultiSourceFrameReader OpenMultiSourceFrameReader(FrameSourceTypes enabledFrameSourceTypes) { return new MultiSourceFrameReader(); }
    }

    public sealed class CoordinateMapper
    {
        /// <summary>Without a sensor's calibration no point maps: the SDK's answer for that is -infinity.</summary>
        public ColorSpacePoint MapCameraPointToColorSpace(CameraSpacePoint cameraPoint)
        {
            return new ColorSpacePoint { X = float.NegativeInfinity, Y = float.NegativeInfinity };
        }
    }

    public sealed class BodyFrameSource
    {
        public int BodyCount { get { return 6; } }
    }

    public sealed class MultiSourceFrameReader : IDisposable
    {
        public event EventHandler<MultiSourceFrameArrivedEventArgs> MultiSourceFrameArrived;
        public void Dispose() { }
    }

    public sealed class MultiSourceFrameArrivedEventArgs : EventArgs
    {
        public MultiSourceFrameReference FrameReference { get; }
    }

    public sealed class MultiSourceFrameReference
    {
        /// <summary>
        /// Always null in this stub, so no frame is processed; the SDK returns the frame unless it
        /// has already expired.
        /// </summary>
        public MultiSourceFrame AcquireFrame() { return null; }
    }

    public sealed class MultiSourceFrame
    {
        public ColorFrameReference ColorFrameReference { get; }
        public BodyFrameReference BodyFrameReference { get; }
    }

    public sealed class ColorFrameReference
    {
        public ColorFrame AcquireFrame() { return null; }
    }

    public sealed class BodyFrameReference
    {
        public BodyFrame AcquireFrame() { return null; }
    }

    public sealed class FrameDescription
    {
        public int Width { get; }
        public int Height { get; }
    }

    public sealed class ColorCameraSettings
    {
        public TimeSpan FrameInterval { get; }
    }

    public sealed class ColorFrame : IDisposable
    {
        public FrameDescription FrameDescription { get; }
        public ColorCameraSettings ColorCameraSettings { get; }
        /// <summary>
        /// Leaves the buffer unchanged here, while the SDK fills it with the frame's pixels
        /// converted to the given format.
        /// </summary>
        public void CopyConvertedFrameDataToArray(byte[] frameData, ColorImageFormat colorFormat) { }
        public void Dispose() { }
    }

    public sealed class BodyFrame : IDisposable
    {
        public BodyFrameSource BodyFrameSource { get; }
        /// <summary>
        /// Leaves the list as it is here; the SDK fills it with the frame's bodies, reusing Body
        /// objects already in it.
        /// </summary>
        public void GetAndRefreshBodyData(IList<Body> bodies) { }
        public void Dispose() { }
    }
}
