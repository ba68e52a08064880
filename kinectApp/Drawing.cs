using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Kinect;
using static Microsoft.Kinect.JointType;

namespace kinectApp
{
    /// <summary>
    /// Draws the bodies and the targets on the tracking canvas, in colour-image pixels.
    /// </summary>
    public static class Drawing
    {
        private static readonly JointType[,] bones =
        {
            { Head, Neck }, { Neck, SpineShoulder }, { SpineShoulder, SpineMid }, { SpineMid, SpineBase },
            { SpineShoulder, ShoulderRight }, { ShoulderRight, ElbowRight }, { ElbowRight, WristRight },
            { WristRight, HandRight }, { HandRight, HandTipRight }, { WristRight, ThumbRight },
            { SpineShoulder, ShoulderLeft }, { ShoulderLeft, ElbowLeft }, { ElbowLeft, WristLeft },
            { WristLeft, HandLeft }, { HandLeft, HandTipLeft }, { WristLeft, ThumbLeft },
            { SpineBase, HipRight }, { HipRight, KneeRight }, { KneeRight, AnkleRight }, { AnkleRight, FootRight },
            { SpineBase, HipLeft }, { HipLeft, KneeLeft }, { KneeLeft, AnkleLeft }, { AnkleLeft, FootLeft }
        };

        /// <summary>
        /// A joint's camera-space position as a point on the colour image.
        /// </summary>
        public static Point Scale(Joint joint, CoordinateMapper mapper)
        {
            ColorSpacePoint point = mapper.MapCameraPointToColorSpace(joint.Position);
            return new Point(point.X, point.Y);
        }

        /// <summary>
        /// Bones and joints of a body; the focused body in green with its steering hand marked.
        /// </summary>
        public static void DrawBody(Canvas canvas, Body body, Body focusedBody, CoordinateMapper mapper, bool useRightHand)
        {
            Brush brush = body == focusedBody ? Brushes.LimeGreen : Brushes.LightGray;
            for (int i = 0; i < bones.GetLength(0); i++)
            {
                Joint first = body.Joints[bones[i, 0]];
                Joint second = body.Joints[bones[i, 1]];
                if (first.TrackingState == TrackingState.NotTracked || second.TrackingState == TrackingState.NotTracked)
                {
                    continue;
                }
                Point from = Scale(first, mapper);
                Point to = Scale(second, mapper);
                canvas.Children.Add(new Line { X1 = from.X, Y1 = from.Y, X2 = to.X, Y2 = to.Y, Stroke = brush, StrokeThickness = 8 });
            }
            foreach (Joint joint in body.Joints.Values)
            {
                if (joint.TrackingState != TrackingState.NotTracked)
                {
                    AddEllipse(canvas, Scale(joint, mapper), 16, brush, brush);
                }
            }
            if (body == focusedBody)
            {
                AddEllipse(canvas, Scale(body.Joints[useRightHand ? HandRight : HandLeft], mapper), 40, Brushes.Blue, null);
            }
        }

        /// <summary>
        /// The status light: "red", "yellow" or "green".
        /// </summary>
        public static void RepaintEllipse(Ellipse ellipse, string color)
        {
            ellipse.Fill = (Brush)new BrushConverter().ConvertFromString(color);
        }

        /// <summary>
        /// The red target where the steering hand is held to start: in front of that hand's shoulder,
        /// at chest height, as large as the chest is high.
        /// </summary>
        public static Ellipse DrawStartingEllipse(Canvas canvas, Body body, CoordinateMapper mapper, bool useRightHand)
        {
            Point shoulder = Scale(body.Joints[useRightHand ? ShoulderRight : ShoulderLeft], mapper);
            Point spineShoulder = Scale(body.Joints[SpineShoulder], mapper);
            Point spineMid = Scale(body.Joints[SpineMid], mapper);
            Point center = new Point(shoulder.X, (spineShoulder.Y + spineMid.Y) / 2);
            return AddEllipse(canvas, center, spineMid.Y - spineShoulder.Y, Brushes.Red, null);
        }

        /// <summary>
        /// The red target at the paused hand's position, as large as the 20 px resume tolerance;
        /// dashed when the steering hand was switched during the pause.
        /// </summary>
        public static Ellipse DrawPausedEllipse(Canvas canvas, CoordinateMapper mapper, Joint pausedHandJoint, JointType mainHandType, JointType pausedMainHandType)
        {
            Ellipse ellipse = AddEllipse(canvas, Scale(pausedHandJoint, mapper), 40, Brushes.Red, null);
            if (mainHandType != pausedMainHandType)
            {
                ellipse.StrokeDashArray = new DoubleCollection { 2, 1 };
            }
            return ellipse;
        }

        /// <summary>
        /// The countdown ring of the given diameter.
        /// </summary>
        public static void DrawCircle(Canvas canvas, Point center, int size)
        {
            AddEllipse(canvas, center, size, Brushes.Yellow, null);
        }

        public static void DrawPausedHandText(Canvas canvas, Point point, string hint)
        {
            TextBlock text = new TextBlock { Text = hint, Foreground = Brushes.White, FontSize = 30 };
            Canvas.SetLeft(text, point.X);
            Canvas.SetTop(text, point.Y);
            canvas.Children.Add(text);
        }

        private static Ellipse AddEllipse(Canvas canvas, Point center, double size, Brush stroke, Brush fill)
        {
            Ellipse ellipse = new Ellipse { Width = size, Height = size, Stroke = stroke, StrokeThickness = 4, Fill = fill };
            Canvas.SetLeft(ellipse, center.X - size / 2);
            Canvas.SetTop(ellipse, center.Y - size / 2);
            canvas.Children.Add(ellipse);
            return ellipse;
        }
    }
}
