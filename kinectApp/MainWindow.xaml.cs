/*
 * Connects a Kinect body stream, a Leap Motion hand sensor and a Katana arm so that one person's
 * hand steers the arm and the other hand works the gripper. Each Kinect frame redraws the bodies
 * and picks up the focused body again by tracking id. handleManipulation then runs the stopped,
 * paused or running state; the running state turns the chosen hand's camera-space position into
 * arm angles through inverse kinematics. Leap frames set grabStrength and leapHandPresent, which
 * controlGripper uses to close or open the gripper. Push gestures from the per-body detectors
 * pause or stop manipulation, and DispatcherTimers handle the start hold, debounce gestures and
 * end calibration. The state flags are shared between the UI handlers and background threads.
 */
using Leap;
using Katana;
using KatanaControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Kinect;
using Microsoft.Kinect.VisualGestureBuilder;
using InverseKinematics;
using MathNet.Numerics.LinearAlgebra;

namespace kinectApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, ILeapEventDelegate
    {
        /// <summary>
        /// Win32 message sent when the user finishes moving or resizing the window; WinProc reacts
        /// to it by restoring the 16:9 shape.
        /// </summary>
        public const int WM_EXITSIZEMOVE = 0x0232;

        //KINECT
        private KinectSensor kinectSensor = null;
        /// <summary>
        /// Delivers color and body frames together to ReaderMultiSourceFrameArrived; it is disposed
        /// in WindowClosed.
        /// </summary>
        private MultiSourceFrameReader reader = null;
        /// <summary>
        /// Replaced with a new array on each body frame; the paused and stopped handlers scan it to
        /// find the closest body when none is focused.
        /// </summary>
        private IList<Body> bodies = null;

        //LEAP
        private Controller leapController;
        /// <summary>
        /// Forwards Leap events to LeapEventNotification, which moves them onto the UI thread.
        /// </summary>
        private LeapEventListener leapListener;
        /// <summary>
        /// Set at the start of closing so that Leap frame events still queued for the UI thread no
        /// longer read the disposed controller.
        /// </summary>
        private bool isClosing = false;
        /// <summary>
        /// Grab strength of the gripper-side hand from the last Leap frame that contained it; it
        /// keeps that value after the hand leaves.
        /// </summary>
        private float grabStrength = 0f;
        /// <summary>
        /// True only while the last Leap frame held a hand on the gripper side; it enables
        /// controlGripper and blocks arm motion in moveKatana.
        /// </summary>
        private bool leapHandPresent = false;

        private delegate void LeapEventDelegate(string EventName);
        /// <summary>
        /// One detector per Kinect body slot, so a slot index in the body array also indexes this
        /// list.
        /// </summary>
        private List<GestureDetector> gestureDetectorList = null;
        private bool gripperOpened = true;
        /// <summary>
        /// While true, handleManipulation does nothing; it turns false when calibrationTimer ticks,
        /// or in the constructor when the Katana cannot be created.
        /// </summary>
        private bool calibration = true;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Body object of the controlling person for the current frame only; each state handler
        /// clears it, and the next frame restores it from focusedBodyID.
        /// </summary>
        private Body focusedBody = null;
        /// <summary>
        /// Identity of the controlling person that survives across frames; zero means no one has
        /// been focused yet.
        /// </summary>
        private ulong focusedBodyID = 0;
        /// <summary>
        /// Set by the gripper thread once a close finishes; cleared when the gripper is sent open.
        /// </summary>
        private bool gripperClosed = false;

        /// <summary>
        /// Together with manipulationPaused this forms the state: stopped and not paused waits for
        /// a start, not stopped and not paused runs, and not stopped but paused waits for a resume.
        /// </summary>
        private bool manipulationStopped = false;
        private bool manipulationPaused = false;
        /// <summary>
        /// Hand joint taken on each gesture event while running, so it holds the hand position at
        /// the pause gesture; the hand must come back to it in 3D to resume.
        /// </summary>
        private Joint pausedHandJoint;

        /// <summary>
        /// Size of the progress circle drawn during a start or resume hold. It grows by 4 per
        /// frame, or 8 below 30 fps, and resets to colorCounterDefault when the hold breaks or
        /// completes.
        /// </summary>
        private int colorCounter = 50;
        private int colorCounterDefault = 50;

        /// <summary>
        /// Selects the hand that drives the arm; the other hand makes the push gestures and is the
        /// one read from the Leap sensor.
        /// </summary>
        private bool useRightHand = true;
        /// <summary>
        /// Runs for 2 s while the hand is held in the target. Its tick starts manipulation, and
        /// stopping it cancels the hold.
        /// </summary>
        private DispatcherTimer startingTimer = null;
        /// <summary>
        /// Runs for 2 s after a pause or stop gesture. While it runs, new gestures and start or
        /// resume holds are ignored.
        /// </summary>
        private DispatcherTimer stoppingTimer = null;
        private DispatcherTimer loggingTimer = null;
        private DispatcherTimer focusingTimer = null;
        private DispatcherTimer calibrationTimer = null;
        private double fps = 0;

        /// <summary>
        /// Joint of the arm-driving hand, recomputed by switchHands in the stopped and paused
        /// states.
        /// </summary>
        private JointType mainHandType;

        private Point pausedHandOffset = new Point(0, 0);
        /// <summary>
        /// Body and hand last used in the running or stopped state; the gesture handler takes
        /// pausedHandJoint from them.
        /// </summary>
        private Body pausedBody;
        private JointType pausedMainHandType;

        /// <summary>
        /// Push gestures at or above this confidence pause or stop manipulation. Results from 0.1
        /// up to below it are only collected as failed attempts.
        /// </summary>
        private double confidenceTreshhold = 0.5;
        private List<double> failConfidences = new List<double>();
        private List<double> successCofidences = new List<double>();

        /// <summary>
        /// Stays null when Katana setup fails in the constructor; every arm command checks for
        /// that.
        /// </summary>
        private KatanaCalc katanaInterface;
        private KatanaControlNet kcn;
        /// <summary>
        /// Created anew at each start from katanaStartPoint, and used by moveKatana for every
        /// inverse kinematics call.
        /// </summary>
        private KatanaInversKinematics katanaInvKin;

        /// <summary>
        /// Encoder targets for gripper motor 5. minGripper is the closing target and maxGripper the
        /// open position. forceGripperLimit is the sensor reading at which closing stops.
        /// </summary>
        private int minGripper = 8000;
        private int maxGripper = 20000;
        private int forceGripperLimit = 223;

        private int gripperEncoderValue = 6565;

        /// <summary>
        /// Camera-space position of the main hand, refreshed on each frame of a start hold; the
        /// last value before the startingTimer tick seeds the inverse kinematics.
        /// </summary>
        private CameraSpacePoint katanaStartPoint;

        /// <summary>
        /// Last successful inverse kinematics result; an out-of-range position leaves it unchanged,
        /// so the previous angles are sent again.
        /// </summary>
        private Matrix<double> angleMatrix = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.Create(4, 1, 0);

        /// <summary>
        /// Flipped on each moveKatana call so that commands go out on every other frame only.
        /// </summary>
        private Boolean katanaMoveCounter = true;

        private ThreadStart gripperStart;

        /// <summary>
        /// True while a grip thread is running, so a second close cannot start and an open cannot
        /// interrupt it.
        /// </summary>
        private bool gripperClosing = false;

        /// <summary>
        /// True while an arm command thread runs; moveKatana sends no new command until it ends.
        /// </summary>
        private bool katanaMoving = false;

        public MainWindow()
        {
            InitializeComponent();

            this.Width = 1920;
            // Sets the size from the 16:9 client area, for example 1920 × 9 / 16 = 1080. The 16
            // and 39 added next are the same frame amounts that WinProc removes.
            this.Height = this.Width * 9 / 16;
            this.Width += 16;
            this.Height += 39;

            // The Leap controller and listener are created before the Katana, so Leap events work
            // even when the Katana setup below throws.
            leapController = new Controller();
            leapListener = new LeapEventListener(this);
            leapController.AddListener(leapListener);

            // katana
            try
            {
                kcn = new KatanaControlNet();
                katanaInterface = new KatanaCalc(kcn);
            }
            catch (Exception e)
            {
                Console.WriteLine("Katana Control Net error");
                Console.WriteLine(e.ToString());
                MessageBox.Show("Katana initialization error");
                // No calibration will run without a Katana, so the flag is cleared here. The first
                // Kinect frame then enters the running state, finds no focused body and switches
                // to stopped.
                this.calibration = false;
            }
        }



        #region LeapMotion functions
        /// <summary>
        /// Called on the Leap listener's thread. When CheckAccess fails, the call is re-run
        /// synchronously on the UI thread so the handlers can update text blocks.
        /// </summary>
        public void LeapEventNotification(string EventName)
        {
            if (this.CheckAccess())
            {
                switch (EventName)
                {
                    case "onInit":
                        Console.WriteLine("Leap init");
                        break;
                    case "onConnect":
                        connectHandler();
                        break;
                    case "onFrame":
                        // Skips frame reads once closing has begun, because the controller is
                        // disposed in MainWindow_Closing.
                        if (isClosing == false)
                        {
                            newFrameHandler(leapController.Frame());
                        }
                        break;
                }
            }
            else
            {
                Dispatcher.Invoke(new LeapEventDelegate(LeapEventNotification), new object[] { EventName });
            }
        }

        private void connectHandler()
        {
            // Background-frames policy lets the window keep receiving Leap frames when it does not
            // have focus.
            leapController.SetPolicy(Leap.Controller.PolicyFlag.POLICY_BACKGROUND_FRAMES);
        }

        private void newFrameHandler(Leap.Frame frame)
        {
            // While stopped, Leap frames are ignored, so grabStrength and leapHandPresent keep
            // their last values.
            if (!manipulationStopped)
            {
                detectHand(frame);
            }
        }

        private void detectHand(Leap.Frame frame)
        {          
            if (frame.Hands.Count > 0)
            {
                HandList hands = frame.Hands;
                // Reset first, so that a frame holding only the arm-side hand counts as no gripper
                // hand.
                leapHandPresent = false;

                // When the right hand drives the arm, the Leftmost hand is used, but only if it is
                // really a left hand; the mirror case below handles the left-hand mode.
                if (useRightHand && hands.Leftmost.IsLeft)
                {
                    grabStrength = hands.Leftmost.GrabStrength;
                    leapHandPresent = true;
                }
                if (!useRightHand && hands.Rightmost.IsRight)
                {
                    grabStrength = hands.Rightmost.GrabStrength;
                    leapHandPresent = true;
                }
                // The label switches only at full strength, while controlGripper already closes at
                // 0.9.
                if (grabStrength >= 1f)
                {
                    tblGripper.Text = "Gripper: Closed";
                }
                else
                {
                    tblGripper.Text = "Gripper: Opened";
                }

                // Shown as a whole percent, for example 0.734 becomes 73.
                double roundedGrabStrength = Math.Round(grabStrength * 100.0);
                tblGripperPercentage.Text = "Closed: " + roundedGrabStrength + "%";
			}
            else                
            {
                leapHandPresent = false;
            }
        }

        #endregion

        #region Kinect functions
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The hook can only be added once the HWND exists, which is why it is done here and
            // not in the constructor.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(WinProc);   // hier kommen messages an
            }
        }

        /// <summary>
        /// When a move or resize ends, it derives the height from the width to keep a 16:9 client
        /// area. For example, width 1296 gives client 1280, then 720, then height 759.
        /// </summary>
        private IntPtr WinProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            IntPtr returnval = IntPtr.Zero;

            switch (msg)
            {
                case WM_EXITSIZEMOVE:
                    {
                        double newWidth = (this.Width - 16);
                        double newHeight = newWidth * 9 / 16;
                        if ((this.Height - 23 - 16) != newHeight)
                        {
                            this.Height = newHeight + 23 + 16;
                        }

                        break;
                    }
            }
            // Returns zero and leaves handled false, so Windows still processes every message
            // normally.
            return returnval;
        }


        

        /// <summary>
        /// Creates all timers before frames arrive, opens the color and body reader, and builds the
        /// gesture detectors. With a Katana it awaits calibration, moves the arm to its default
        /// position, then starts the 4 s calibration timer. Until that tick, calibration stays true
        /// and frames are only drawn.
        /// </summary>
        private async void WindowLoaded(object sender, RoutedEventArgs e)
        {
            kinectSensor = KinectSensor.GetDefault();
            startingTimer = createStartingTimer();
            stoppingTimer = createStoppingTimer();
            loggingTimer = createLoggingTimer();
            calibrationTimer = createCalibrationTimer();

            if (kinectSensor != null)
            {                
                kinectSensor.Open();
                reader = kinectSensor.OpenMultiSourceFrameReader(FrameSourceTypes.Color | FrameSourceTypes.Body);
                reader.MultiSourceFrameArrived += ReaderMultiSourceFrameArrived;

                // One detector per body slot the sensor reports, matching the index used in the
                // frame handler.
                initDetectors(kinectSensor.BodyFrameSource.BodyCount);

                if (katanaInterface != null)
                {
                    tblStatus.Text = "Status: calibrating";
                    tblHint.Text = "Please wait for Katana calibration.";
                    wrpHint.Visibility = Visibility.Visible;
                    await kcn.CalibrateAsync();
                    // Runs only after CalibrateAsync completes, because the default-position move
                    // needs a calibrated arm.
                    katanaInterface.moveToDefPos();
                    calibrationTimer.Start();
                }
            }
            else
            {
                MessageBox.Show("Kinect is not connected.");
            }
        }

        /// <summary>
        /// Disposes the reader before closing the sensor, so no further frame events arrive.
        /// </summary>
        private void WindowClosed(object sender, EventArgs e)
        {
            if (reader != null)
            {
                reader.Dispose();
            }

            if (kinectSensor != null)
            {
                kinectSensor.Close();
            }
        }

        private void MainWindow_Closing(object sender, EventArgs e)
        {
            isClosing = true;
            // Removes the listener before disposing the controller, after isClosing is set.
            leapController.RemoveListener(leapListener);
            leapController.Dispose();
        }
        #endregion


        private void initDetectors(int maxBodies)
        {
            this.gestureDetectorList = new List<GestureDetector>();

            for (int i = 0; i < maxBodies; i++)
            {
                // The GestureResult keeps the slot index, which GestureResult_PropertyChanged uses
                // to find this detector's current tracking id.
                GestureResult result = new GestureResult(i, false, false, 0.0f);
                GestureDetector detector = new GestureDetector(kinectSensor, result);

                result.PropertyChanged += GestureResult_PropertyChanged;
                this.gestureDetectorList.Add(detector);
            }
        }

        private void ReaderMultiSourceFrameArrived(object sender, MultiSourceFrameArrivedEventArgs e)
        {
            tblPaused.Text = "Paused: " + manipulationPaused;
            tblStopped.Text = "Stopped: " + manipulationStopped;

            // AcquireFrame returns null when the frame has already expired; the whole frame is
            // then skipped.
            MultiSourceFrame multiSourceFrame = e.FrameReference.AcquireFrame();
            if (multiSourceFrame == null)
            {
                return;
            }

            // color frame
            using (ColorFrame colorFrame = multiSourceFrame.ColorFrameReference.AcquireFrame())
            {
                if (colorFrame != null)
                {
                    frameDisplayImage.Source = ImageProcessing.ToBitmap(colorFrame);
                    // Derived from the camera frame interval: 0.0333 s gives 30 fps and 0.0666 s
                    // gives 15 fps. Below 30 fps the hold circle grows twice as fast.
                    fps = (1 / colorFrame.ColorCameraSettings.FrameInterval.TotalSeconds);
                    tblFPS.Text = "FPS: " + Math.Round(fps);
                }
            }

            // body frame
            using (BodyFrame bodyFrame = multiSourceFrame.BodyFrameReference.AcquireFrame())
            {
                if (bodyFrame != null)
                {
                    // All overlays are cleared and redrawn on every body frame, including the hold
                    // ellipses and circles drawn by the state handlers.
                    trackingCanvas.Children.Clear();
                    this.bodies = new Body[bodyFrame.BodyFrameSource.BodyCount];

                    Ellipse startingEllipse = null;

                    bodyFrame.GetAndRefreshBodyData(this.bodies);

                    // Starts at -1 and is increased before each test, so it equals the slot index
                    // even for null or untracked slots.
                    int bodyIndex = -1;

                    foreach (Body body in this.bodies)
                    {
                        bodyIndex++;
                        if (body != null)
                        {
                            if (body.IsTracked)
                            {
                                ulong trackingId = body.TrackingId;

                                // The order matters: the detector gets this slot's id,
                                // updateFocusedBody swaps in this frame's Body for the focused id,
                                // and changeFocusedBody may then hand focus to someone raising a
                                // hand.
                                updateGestureDetector(bodyIndex, trackingId);
                                updateFocusedBody(body);
                                changeFocusedBody(body);
                                Drawing.DrawBody(trackingCanvas, body, focusedBody, kinectSensor.CoordinateMapper, useRightHand);
                            }
                            else
                            {
                                // An untracked slot gets id 0, which pauses its detector.
                                updateGestureDetector(bodyIndex, 0);
                            }
                        }
                    }

                    // The value passed is always null; each handler draws its own ellipse and
                    // tests against that.
                    handleManipulation(startingEllipse);
                }
            }
        }

        /// <summary>
        /// Dispatches on the state flags. During calibration nothing happens, and while both
        /// stopped and paused are set the frame is skipped.
        /// </summary>
        private void handleManipulation(Ellipse startingEllipse)
        {
            if (calibration)
            {
                return;
            }
            if (this.manipulationStopped)
            {
                if (manipulationPaused)
                {
                    return;
                }
                else
                {
                    handleManipulationStopped(startingEllipse);
                }
            }
            else
            {
                if (!manipulationPaused)
                {
                    handleManipulationRunning();
                    controlGripper();
                }
                else
                {
                    handleManipulationPaused(startingEllipse);
                }
            }
        }

        /// <summary>
        /// Closes the gripper at a grab strength of 0.9 or more and opens it below that, only while
        /// a Leap hand is present. Closing runs on a background thread because GripRutine polls
        /// until contact. Opening is one direct command and is allowed only after a close has
        /// finished.
        /// </summary>
        private void controlGripper()
        {
            if (leapHandPresent && kcn != null)
            {
                if (grabStrength >= 0.9)
                {
                    if (!gripperClosing && !gripperClosed)
                    {
                        gripperClosing = true;
                        // The combined delegate runs handleGripper and then the lambda in order,
                        // so gripperClosed becomes true only after the grip routine returns.
                        gripperStart = new ThreadStart(handleGripper);
                        gripperStart += () =>
                        {
                            gripperClosed = true;
                            gripperClosing = false;
                        };
                        Thread call = new Thread(gripperStart);
                        call.IsBackground = true;
                        call.Start();
                    }
                }
                else
                {
                    if (gripperClosed && !gripperClosing)
                    {
                        try
                        {
                            // If the native call throws, gripperClosed stays true and the open is
                            // retried on the next frame.
                            kcn.MoveMotorToEnc(5, maxGripper, false);
                            gripperClosed = false;
                        }
                        catch (SEHException)
                        {
                        }
                    }
                }
            }
        }

        private void handleGripper()
        {
            GripRutine();
        }

        /// <summary>
        /// Starts motor 5 toward minGripper, then polls sensor channels 7, 6 and 14. It stops as
        /// soon as any reading reaches forceGripperLimit or the encoder reaches minGripper. A
        /// gripper already closed returns at once.
        /// </summary>
        private void GripRutine()
        {
            if (gripperClosed)
            {
                return;
            }
            int step = 0;
            try
            {
                kcn.MoveMotorToEnc(5, minGripper, false);
                // The loop keeps going only while all three readings are below the limit, so
                // contact on any one channel ends it.
                while (kcn.getGripperData(7) < forceGripperLimit && kcn.getGripperData(6) < forceGripperLimit && kcn.getGripperData(14) < forceGripperLimit)
                {
                    try
                    {
                        if (kcn.GetMotorEncoders(5) <= minGripper)
                        {
                            break;
                        }
                    }
                    catch (SEHException)
                    {
                    }
                    step++;
                }
            }
            catch (SEHException)
            {
            }
            try
            {
                // Targets the encoder's current value, so the gripper holds where it made contact
                // instead of driving on to minGripper.
                kcn.MoveMotorToEnc(5, kcn.GetMotorEncoders(5), false);
            }
            catch (SEHException)
            {
            }
        }

        /// <summary>
        /// Paused state: the main hand must return to within tolerance of pausedHandJoint in 3D and
        /// stay there 2 s to resume. Raising the other hand switches hands, and the push gesture is
        /// handled in GestureResult_PropertyChanged.
        /// </summary>
        private void handleManipulationPaused(Ellipse startingEllipse)
        {
            Drawing.RepaintEllipse(indicator, "yellow");
            String currentHandUsing = useRightHand ? "right" : "left";
            String currentHandNotUsing = useRightHand ? "left" : "right";
            tblHint.Text = "Put your " + currentHandUsing + " hand inside red circle to resume." + Environment.NewLine +
                "Put your " + currentHandNotUsing + " hand above your head to switch hands." + Environment.NewLine;
            tblHint.Text += "Push your " + currentHandNotUsing + " hand forward to stop.";

            // Skipped during the 2 s after a gesture, so a hand still at the paused spot does not
            // start a resume hold at once.
            if (!stoppingTimer.IsEnabled)
            {
                if (focusedBody == null)
                {
                    // Falls back to the body whose head is nearest the sensor when the focused id
                    // was not seen this frame.
                    focusedBody = getClosestBody(this.bodies);
                }

                if (focusedBody != null && focusedBody.IsTracked)

                {
                    mainHandType = switchHands();

                    Drawing.Scale(focusedBody.Joints[mainHandType], kinectSensor.CoordinateMapper);
                    
                    if (startingTimer.IsEnabled)
                    {
                        startingEllipse = Drawing.DrawPausedEllipse(this.trackingCanvas, kinectSensor.CoordinateMapper, pausedHandJoint, mainHandType, pausedMainHandType);
                        // With the default of 50, a 2 s hold at 30 fps (60 frames) ends near 290,
                        // and at 20 fps (40 frames at 8) near 370.
                        colorCounter += 4;
                        if (fps < 30)
                        {
                            colorCounter += 4;
                        }
                        Drawing.DrawCircle(this.trackingCanvas, getEllipseCenter(startingEllipse), colorCounter);

                        // Leaving the 3D tolerance cancels the hold and resets the circle size.
                        if (!isJointCollision3D(pausedHandJoint, focusedBody.Joints[mainHandType]))
                        {
                            startingTimer.Stop();
                            colorCounter = colorCounterDefault;
                        }
                    }else
                    {
                        startingEllipse = Drawing.DrawPausedEllipse(this.trackingCanvas, kinectSensor.CoordinateMapper, pausedHandJoint, mainHandType, pausedMainHandType);
                        if (isJointCollision3D(pausedHandJoint, focusedBody.Joints[mainHandType]))
                        {
                            // Unlike the stopped state, katanaStartPoint is not refreshed here, so
                            // resuming builds the inverse kinematics from the point stored at the
                            // last start.
                            startingTimer.Start();
                        }
                    }
                    
                    // Keeps the id and drops the object, so the next frame must find this person
                    // again by tracking id.
                    focusedBodyID = focusedBody.TrackingId;
                    focusedBody = null;
                }
                
            }
        }

        /// <summary>
        /// Stopped state: the main hand must stay inside the drawn starting ellipse for 2 s to
        /// start. Raising the other hand above the head switches hands.
        /// </summary>
        private void handleManipulationStopped(Ellipse startingEllipse)
        {
            Drawing.RepaintEllipse(indicator, "red");
            if (focusedBody == null)
            {
                // The hint is shown only when a focused body came from this frame.
                wrpHint.Visibility = Visibility.Hidden;
            }else
            {
                wrpHint.Visibility = Visibility.Visible;
            }
            String currentHandUsing = useRightHand ? "right" : "left";
            String currentHandNotUsing = useRightHand ? "left" : "right";
            tblHint.Text = "Put your " + currentHandUsing + " hand inside red circle to start."  + Environment.NewLine +
                "Put your " + currentHandNotUsing + " hand above your head to switch hands.";
            
            if (!stoppingTimer.IsEnabled)
            {
                if (focusedBody == null)
                {
                    focusedBody = getClosestBody(this.bodies);
                }

                if (focusedBody != null && focusedBody.IsTracked)
                {


                    mainHandType = switchHands();
                    Point mainHandScaled = Drawing.Scale(focusedBody.Joints[mainHandType], kinectSensor.CoordinateMapper);
                    if (startingTimer.IsEnabled)
                    {
                        
                        startingEllipse = Drawing.DrawStartingEllipse(
                        this.trackingCanvas,
                        focusedBody,
                        kinectSensor.CoordinateMapper, 
                        useRightHand);

                        colorCounter += 4;
                        if (fps < 30)
                        {
                            colorCounter += 4;
                        }
                        Drawing.DrawCircle(this.trackingCanvas, getEllipseCenter(startingEllipse), colorCounter);
                        // Refreshed on every frame of the hold, so the start reference is the hand
                        // position just before the timer ticks.
                        katanaStartPoint = focusedBody.Joints[mainHandType].Position;
                        if (!isPointInsideEllipse(startingEllipse, mainHandScaled))
                        {
                            startingTimer.Stop();
                            colorCounter = colorCounterDefault;
                        }
                    }
                    else
                    {                        
                        startingEllipse = Drawing.DrawStartingEllipse(this.trackingCanvas, focusedBody, kinectSensor.CoordinateMapper, useRightHand);
                        if (isPointInsideEllipse(startingEllipse, mainHandScaled))
                        {
                            startingTimer.Start();
                        }
                    }
                    
                    // Stored here so that, after a start, the gesture handler has a body to take
                    // pausedHandJoint from before the running state sets it.
                    pausedBody = focusedBody;
                    pausedMainHandType = mainHandType;

                    focusedBodyID = focusedBody.TrackingId;
                    focusedBody = null;
                }
            }
        }

        /// <summary>
        /// Running state: it moves the arm toward the focused body's main hand. If the focused id
        /// was missing this frame, it stops manipulation and returns the arm to its default
        /// position.
        /// </summary>
        private void handleManipulationRunning()
        {
            Drawing.RepaintEllipse(indicator, "green");
            String currentHandNotUsing = useRightHand ? "left" : "right";
            tblHint.Text = "Push your " + currentHandNotUsing + " hand forward to pause mainpulation." + Environment.NewLine +
                "Close or open your " + currentHandNotUsing + " hand to control the gripper.";
        
            if (focusedBody == null)                
            {
                manipulationStopped = true;
                tblStatus.Text = "Status: stopped";
                Console.WriteLine("manipulation stopped, body is lost");

                if (katanaInterface != null)
                {
                    katanaInterface.moveToDefPos();
                }
            }else
            {
                if (focusedBody.IsTracked)
                {
                    moveKatana(focusedBody);
                }

                // Records the body and hand used this frame; the gesture handler reads the paused
                // hand joint from them.
                pausedMainHandType = mainHandType;
                pausedBody = focusedBody;
                focusedBodyID = focusedBody.TrackingId;
                focusedBody = null;
            }
        }

        /// <summary>
        /// Offset in screen pixels of the main hand from a point on the upper spine. For example,
        /// shoulder y 300 and spine-mid (450, 400) give center (450, 350), so a hand at (500, 250)
        /// yields (50, -100). An untracked body gives (0, 0).
        /// </summary>
        private Point calcPausedHandOffset(Body body, CoordinateMapper mapper)
        {
            if (!body.IsTracked)
            {
                return new Point(0, 0);
            }
            Point spineMid = Drawing.Scale(body.Joints[JointType.SpineMid], mapper);
            Point spineShoulder = Drawing.Scale(body.Joints[JointType.SpineShoulder], mapper);
            Point center = new Point(Math.Abs(spineMid.X), Math.Abs(spineMid.Y - spineShoulder.Y) / 2 + spineShoulder.Y);
            Point mainHandScaled = Drawing.Scale(body.Joints[mainHandType], mapper);

            double x = mainHandScaled.X - center.X;
            double y = mainHandScaled.Y - center.Y;
            return new Point(x, y);
        }

        /// <summary>
        /// A hand raised more than 0.15 m above the head in camera space selects that hand. If both
        /// are raised, the right wins because it is tested last.
        /// </summary>
        private JointType switchHands()
        {
            Joint lHand = focusedBody.Joints[JointType.HandLeft];
            Joint rHand = focusedBody.Joints[JointType.HandRight];
            Joint head = focusedBody.Joints[JointType.Head];

            if (lHand.Position.Y > (head.Position.Y + 0.15))
            {
                useRightHand = false;
            }
            if (rHand.Position.Y > (head.Position.Y + 0.15))
            {
                useRightHand = true;
            }
            
            JointType jointType = JointType.HandRight;
            if (!useRightHand)
            {
                jointType = JointType.HandLeft;
            }
            return jointType;
        }

        /// <summary>
        /// Only while stopped or paused, a tracked body with a tracked head and a hand more than
        /// 0.15 m above the head takes focus. During a running hold (colorCounter not at default)
        /// focus is not moved.
        /// </summary>
        private void changeFocusedBody(Body body)
        {
            if (body == null)
            {
                return;
            }

            if (!body.IsTracked)
            {
                return;
            }

            if (!manipulationStopped && !manipulationPaused)
            {
                return;
            }
        
            if (body != focusedBody)
            {
                Joint lHand = body.Joints[JointType.HandLeft];
                Joint rHand = body.Joints[JointType.HandRight];
                Joint head = body.Joints[JointType.Head];
                if (head.TrackingState != TrackingState.Tracked)
                {
                    return;
                }
                if (lHand.Position.Y > (head.Position.Y+0.15) || rHand.Position.Y > (head.Position.Y+0.15))
                {
                    if(this.colorCounter!= colorCounterDefault)
                    {
                        return;
                    }
                    focusedBody = body;
                    focusedBodyID = body.TrackingId;
                    Console.WriteLine("focused body changed");
                }
            }
        }

        /// <summary>
        /// Replaces focusedBody with this frame's Body object when the ids match; called for every
        /// tracked body.
        /// </summary>
        private void updateFocusedBody(Body body)
        {
            if (body.TrackingId == focusedBodyID)
            {
                focusedBody = body;
            }
        }

        // with kinect
        private ulong getClosestBodyID(IList<Body> bodies)
        {
            float closestZ = float.MaxValue;
            ulong closestID = 0;

            foreach (Body body in bodies)
            {
                if (body != null && body.IsTracked)
                {
                    float headZ = body.Joints[JointType.Head].Position.Z;
                    if (headZ < closestZ)
                    {
                        closestZ = headZ;
                        closestID = body.TrackingId;
                    }
                }
            }
            Console.WriteLine(closestZ + ", trackingId: " + closestID);
            return closestID;
        }

        private Body getClosestBody(IList<Body> bodies)
        {
            float closestZ = float.MaxValue;
            Body closestBody = null;

            foreach (Body body in bodies)
            {
                if (body != null && body.IsTracked)
                {
                    float headZ = body.Joints[JointType.Head].Position.Z;
                    if (headZ < closestZ)
                    {
                        closestZ = headZ;
                        closestBody = body;
                    }
                }
            }
            if (closestZ < float.MaxValue)
            {
                Console.WriteLine(closestZ + ", trackingId: " + closestBody.TrackingId);
            }
            return closestBody;
        }

        /// <summary>
        /// Writes to the detector only when the id changed; id 0 also pauses it so an empty slot
        /// reports no gestures.
        /// </summary>
        private void updateGestureDetector(int bodyIndex, ulong trackingId)
        {
            if (trackingId != gestureDetectorList[bodyIndex].TrackingId)
            {
                gestureDetectorList[bodyIndex].TrackingId = trackingId;
                gestureDetectorList[bodyIndex].IsPaused = trackingId == 0;
            }
        }

        // with kinect
        private void trackBodies(IList<Body> bodies)
        {
            foreach (Body body in bodies)
            {
                if (body.IsTracked)
                {
                    Drawing.DrawBody(this.trackingCanvas, body, focusedBody, kinectSensor.CoordinateMapper, useRightHand);
                }
            }
        }

        /// <summary>
        /// Standard ellipse test dx²/a² + dy²/b² ≤ 1. For width 100, height 60, center (200,150)
        /// and point (230,160): 900/2500 + 100/900 ≈ 0.47, so the point is inside. Null or
        /// zero-size ellipses give false.
        /// </summary>
        private bool isPointInsideEllipse(Ellipse ellipse, Point point)
        {
            if (ellipse == null)
            {
                return false;
            }

            Point ellipseCenter = getEllipseCenter(ellipse);

            double semiMajorAxis = ellipse.Width / 2;
            double semiMinorAxis = ellipse.Height / 2;

            if (semiMajorAxis <= 0 || semiMinorAxis <= 0)
            {
                return false;
            }

            Point vectorEllipseCenterPoint = new Point(point.X - ellipseCenter.X, point.Y - ellipseCenter.Y);

            return ((vectorEllipseCenterPoint.X*vectorEllipseCenterPoint.X) / (semiMajorAxis * semiMajorAxis) +
                (vectorEllipseCenterPoint.Y * vectorEllipseCenterPoint.Y) / (semiMinorAxis * semiMinorAxis)) <= 1;
        }

        /// <summary>
        /// True when the current hand lies strictly within ±20 px of the paused hand on screen and
        /// within ±0.1 m in depth. Inside the box but outside the depth range, it draws a hint:
        /// "Too far" for larger Z, "Too near" for smaller.
        /// </summary>
        private bool isJointCollision3D(Joint pausedHandJoint, Joint joint)
        {
            int toleranceRadius2D = 20;
            float toleranceDepth = 0.1f;

            double pausedHandZ = pausedHandJoint.Position.Z;
            double currentHandZ = joint.Position.Z;

            Point pausedJointScaled = Drawing.Scale(pausedHandJoint, kinectSensor.CoordinateMapper);
            Point currentJointScaled = Drawing.Scale(joint, kinectSensor.CoordinateMapper);

            wrpPausedHand.Visibility = Visibility.Hidden;
            if (currentJointScaled.X > (pausedJointScaled.X - toleranceRadius2D) && currentJointScaled.X < (pausedJointScaled.X + toleranceRadius2D) &&
                currentJointScaled.Y > (pausedJointScaled.Y - toleranceRadius2D) && currentJointScaled.Y < (pausedJointScaled.Y + toleranceRadius2D))
            {
                if (currentHandZ > pausedHandZ - toleranceDepth && currentHandZ < pausedHandZ + toleranceDepth)
                {
                    return true;
                }else
                {
                    string hint = "";
                    if (currentHandZ > pausedHandZ + toleranceDepth)
                    {
                        hint = "Too far";
                    }                        
                    if (currentHandZ < pausedHandZ - toleranceDepth)
                    {
                        hint = "Too near";
                    }
                    
                    Drawing.DrawPausedHandText(this.trackingCanvas, pausedJointScaled, hint);
                    return false;
                }
            }else
            {
                return false;
            }
        }

        /// <summary>
        /// Center from the canvas Left and Top plus half the size; a null ellipse gives (0, 0).
        /// </summary>
        private Point getEllipseCenter(Ellipse ellipse)
        {
            if (ellipse == null)
            {
                return new Point();
            }

            Point point = new Point(Canvas.GetLeft(ellipse) + ellipse.Width / 2, Canvas.GetTop(ellipse) + ellipse.Height / 2);
            return point;
        }

        /// <summary>
        /// Reacts only to the focused body's detector. While running, the push of the non-arm hand
        /// (pushLeft when the right hand drives) at 0.5 or more pauses; 0.1 up to below 0.5 is
        /// collected as a failed attempt. While paused, the same push stops. Gestures are ignored
        /// while stoppingTimer runs.
        /// </summary>
        private void GestureResult_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            GestureResult current = sender as GestureResult;

            if (this.gestureDetectorList[current.BodyIndex].TrackingId == focusedBodyID)
            {
                if (!manipulationPaused)
                {
                    if (!manipulationStopped)
                    {
                        if (useRightHand)
                        {
                            if (current.GestureName == "pushLeft" && current.Confidence >= confidenceTreshhold)
                            {
                                if (!stoppingTimer.IsEnabled)
                                {
                                    pauseManipulation(current);
                                }
                            }else if (current.GestureName == "pushLeft" && current.Confidence >= 0.1)
                            {
                                if (!loggingTimer.IsEnabled)
                                {
                                    loggingTimer.Start();
                                }
                            
                                if (!manipulationPaused)
                                {
                                    failConfidences.Add(current.Confidence);
                                }
                            }
                        }else
                        {
                            if (current.GestureName == "pushRight" && current.Confidence >= confidenceTreshhold)
                            {
                                if (!stoppingTimer.IsEnabled)
                                {
                                    pauseManipulation(current);
                                }
                            }else if (current.GestureName == "pushRight" && current.Confidence >= 0.1)
                            {
                                if (!loggingTimer.IsEnabled)
                                {
                                    loggingTimer.Start();
                                }

                                if (!manipulationPaused)
                                {
                                    failConfidences.Add(current.Confidence);
                                }
                            }
                        }
                        
                        
                        // Runs after pauseManipulation within the same event, so the joint at the
                        // pausing gesture is what the resume check compares against.
                        pausedHandJoint = pausedBody.Joints[mainHandType];
                    }
                }else
                {
                    if (useRightHand)
                    {
                        if (current.GestureName == "pushLeft" && current.Confidence >= confidenceTreshhold )
                        {
                            if (!stoppingTimer.IsEnabled)
                            {
                                stopManiuplation(current);
                            }
                        }
                    }else
                    {
                        if (current.GestureName == "pushRight" && current.Confidence >= confidenceTreshhold )
                        {
                            if (!stoppingTimer.IsEnabled)
                            {
                                stopManiuplation(current);
                            }
                        }
                    }                    
                }

                // Collected for every result of the focused body at or above the threshold, in
                // both the running and paused branches, and reported by stoppingTimer.
                if (current.Confidence >= confidenceTreshhold)
                {
                    successCofidences.Add(current.Confidence);
                }
            }
        }

        /// <summary>
        /// Starts the 2 s gesture lockout, cancels any start hold, enters the stopped state and
        /// sends the arm to its default position.
        /// </summary>
        private void stopManiuplation(GestureResult result)
        {
            stoppingTimer.Start();
            startingTimer.Stop();
            Console.WriteLine("manipulation stopped");
            System.Media.SystemSounds.Asterisk.Play();
            manipulationStopped = true;
            manipulationPaused = false;
            tblStatus.Text = "Status: stopped";

            Console.WriteLine("gesture: " + result.GestureName + ", trackingId: " + gestureDetectorList[result.BodyIndex].TrackingId + ", focusedID: " + focusedBodyID);

            if (katanaInterface != null)
            {
                katanaInterface.moveToDefPos();
            }
        }

        /// <summary>
        /// Enters the paused state but leaves the arm where it is, so resuming continues from the
        /// same pose; collected failed attempts are cleared.
        /// </summary>
        private void pauseManipulation(GestureResult result)
        {
            stoppingTimer.Start();
            Console.WriteLine("manipulation paused");
            System.Media.SystemSounds.Asterisk.Play();
            manipulationPaused = true;
            tblStatus.Text = "Status: paused";

            pausedHandOffset = calcPausedHandOffset(pausedBody, kinectSensor.CoordinateMapper);
            Console.WriteLine("gesture: " + result.GestureName + ", trackingId: " + gestureDetectorList[result.BodyIndex].TrackingId + ", focusedID: " + focusedBodyID);
            failConfidences = new List<double>();
        }

        /// <summary>
        /// One-shot 2 s timer: its tick rebuilds the inverse kinematics at katanaStartPoint, enters
        /// the running state, resets the circle size and stops itself.
        /// </summary>
        private DispatcherTimer createStartingTimer()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 2);
            timer.Tick += (sender, args) =>
            {
                gripperEncoderValue = KatanaInversKinematics.MaxGripper - 1;
                katanaInvKin = new KatanaInversKinematics(katanaStartPoint.X, katanaStartPoint.Y, katanaStartPoint.Z);
                Console.WriteLine("manipulation started");
                System.Media.SystemSounds.Asterisk.Play();
                manipulationStopped = false;
                manipulationPaused = false;
                tblStatus.Text = "Status: running";
                
                colorCounter = colorCounterDefault;
                timer.Stop();
            };
            
            return timer;
        }

        
        /// <summary>
        /// One-shot 2 s lockout after a pause or stop; its tick logs and clears the highest
        /// successful confidence.
        /// </summary>
        private DispatcherTimer createStoppingTimer()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 2);
            timer.Tick += (sender, args) =>
            {
                if(successCofidences.Count > 0) 
                {
                    Console.WriteLine("max confidence: " + successCofidences.Max());
                    successCofidences = new List<double>();
                }
                Console.WriteLine("");
                timer.Stop();
            };
            return timer;
        }

        /// <summary>
        /// One-shot 3 s window started by a low-confidence push; if at least five such results
        /// arrived, it logs a failed gesture with their highest confidence.
        /// </summary>
        private DispatcherTimer createLoggingTimer()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 3);
            timer.Tick += (sender, args) =>
            {
                if (failConfidences.Count >= 5)
                {
                    Console.WriteLine("");
                    Console.WriteLine("gesture failed");
                    Console.WriteLine("confidence too low: " + failConfidences.Max());
                    failConfidences = new List<double>();
                }
                timer.Stop();
            };
            return timer;
        }

        private DispatcherTimer createFocusingTimer()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += (sender, args) =>
            {
                timer.Stop();
            };
            return timer;
        }

        /// <summary>
        /// Gives the arm 4 s after the default-position move, then ends calibration and enters the
        /// stopped state.
        /// </summary>
        private DispatcherTimer createCalibrationTimer()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 4);
            timer.Tick += (sender, args) =>
            {
                tblStatus.Text = "Status: stopped";
                calibration = false;
                manipulationStopped = true; 
                timer.Stop();
            };
            return timer;
        }


        /// <summary>
        /// Computes inverse kinematics for the main hand on every call, but sends the angles to the
        /// arm only on alternate calls, while running, with no Leap hand present and no command in
        /// flight.
        /// </summary>
        private void moveKatana(Body body)
        {
            if (katanaInterface != null)
            {
                // For example, at 30 fps this allows at most 15 commands per second.
                this.katanaMoveCounter = !this.katanaMoveCounter;
                CameraSpacePoint position = body.Joints[mainHandType].Position;
                float x = position.X;
                float y = position.Y;
                float z = position.Z;

                try
                {
                    // An exception here leaves angleMatrix unchanged, so a send on this frame
                    // repeats the last reachable angles.
                    angleMatrix = katanaInvKin.Ikine(x, y, z);
                }
                catch (Exception)
                {
                    Console.WriteLine("Out of manipulator range");
                }
                // The arm follows the hand only while the gripper hand is not over the Leap sensor.
                // Gripper use and arm motion therefore do not overlap.
                if (manipulationStopped == false && katanaMoveCounter && (!leapHandPresent) && !katanaMoving)
                {
                    try
                    {
                        // Each command runs on its own background thread so the UI frame handler
                        // is not held up while the arm moves. katanaMoving skips new commands until
                        // it ends, and the thread sends this frame's angles even if a later frame
                        // replaces angleMatrix. Errors are only logged, and a later frame simply
                        // sends new angles.
                        Matrix<double> angles = angleMatrix;
                        ThreadStart call = () =>
                        {
                            try
                            {
                                // Uses row 0, columns 0 to 3 of the captured matrix as the four
                                // motor angles.
                                katanaInterface.moveMotorsToPos(angles[0, 0], angles[0, 1], angles[0, 2], angles[0, 3], 2);
                            }
                            catch (SEHException)
                            {
                            }
                            catch (Exception)
                            {
                                Console.WriteLine("Can't rotate motor to given angle");
                            }
                            finally
                            {
                                katanaMoving = false;
                            }
                        };
                        Thread background = new Thread(call);
                        background.IsBackground = true;
                        // Set before the thread starts, so the thread's finally, which clears it,
                        // always comes after it.
                        katanaMoving = true;
                        background.Start();
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Can't rotate motor to given angle");
                    }
                }

            }
        }
    }
}
