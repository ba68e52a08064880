/*
 * Keeps the last gesture result of one body slot and notifies listeners only when that result
 * changes. GestureDetector writes into it once per gesture in each frame, and a repeated identical
 * result raises nothing.
 */
using System.ComponentModel;

namespace kinectApp
{
    /// <summary>
    /// The last gesture result of one body slot; PropertyChanged tells MainWindow when it changes.
    /// </summary>
    public class GestureResult : INotifyPropertyChanged
    {
        /// <summary>
        /// isTracked and detected have no public getters, so here they take part only in the change
        /// test.
        /// </summary>
        private bool isTracked;
        private bool detected;

        public event PropertyChangedEventHandler PropertyChanged;

        public GestureResult(int bodyIndex, bool isTracked, bool detected, float confidence)
        {
            BodyIndex = bodyIndex;
            this.isTracked = isTracked;
            this.detected = detected;
            Confidence = confidence;
        }

        /// <summary>
        /// Set only by the constructor, so a slot keeps its index for its whole life.
        /// </summary>
        public int BodyIndex { get; private set; }
        public string GestureName { get; private set; }
        public float Confidence { get; private set; }

        public void UpdateGestureResult(string gestureName, bool isTracked, bool detected, float confidence)
        {
            // Confidence is compared exactly, so any change in the float notifies. GestureName
            // starts null, so the first update that carries a name always notifies.
            if (gestureName == GestureName && isTracked == this.isTracked && detected == this.detected && confidence == Confidence)
            {
                return;
            }
            GestureName = gestureName;
            this.isTracked = isTracked;
            this.detected = detected;
            Confidence = confidence;
            // An empty name says that every property changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
