/*
 * Forwards each of the Leap controller's init, connect and frame callbacks to one delegate as the
 * strings "onInit", "onConnect" and "onFrame". The delegate tells the events apart only by these
 * strings.
 */
using Leap;

namespace kinectApp
{
    public interface ILeapEventDelegate
    {
        void LeapEventNotification(string EventName);
    }

    /// <summary>
    /// Passes the Leap controller's callbacks to the delegate by name.
    /// </summary>
    public class LeapEventListener : Listener
    {
        /// <summary>
        /// Set once in the constructor; a null delegate throws NullReferenceException at the first
        /// callback.
        /// </summary>
        private ILeapEventDelegate eventDelegate;

        public LeapEventListener(ILeapEventDelegate eventDelegate)
        {
            this.eventDelegate = eventDelegate;
        }

        public override void OnInit(Controller controller)
        {
            eventDelegate.LeapEventNotification("onInit");
        }

        public override void OnConnect(Controller controller)
        {
            eventDelegate.LeapEventNotification("onConnect");
        }

        public override void OnFrame(Controller controller)
        {
            eventDelegate.LeapEventNotification("onFrame");
        }
    }
}
