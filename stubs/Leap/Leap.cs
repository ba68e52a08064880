// Stand-in for the Leap Motion SDK (namespace Leap), which no registry serves here: only the types
// and members that kinectApp calls, with the SDK's names. No device is attached: a listener gets
// its OnInit when added, but never OnConnect or OnFrame, and a frame holds no hand. On a machine
// with a Leap Motion the SDK's C# assembly and its native library take its place.
using System;
using System.Collections.Generic;

namespace Leap
{
    public class Listener
    {
        public virtual void OnInit(Controller controller) { }
        public virtual void OnConnect(Controller controller) { }
        public virtual void OnFrame(Controller controller) { }
    }

    public class Controller : IDisposable
    {
        public enum PolicyFlag
        {
            POLICY_BACKGROUND_FRAMES = 1
        }

        private readonly List<Listener> listeners = new List<Listener>();

        public bool AddListener(Listener listener)
        {
            listeners.Add(listener);
            listener.OnInit(this);
            return true;
        }

        public bool RemoveListener(Listener listener)
        {
            return listeners.Remove(listener);
        }

        public Frame Frame()
        {
            return new Frame();
        }

        public void SetPolicy(PolicyFlag policy) { }

        public void Dispose()
        {
            listeners.Clear();
        }
    }

    public class Frame
    {
        public HandList Hands { get; } = new HandList();
    }

    public class HandList
    {
        public int Count { get { return 0; } }
        public Hand Leftmost { get { return new Hand(); } }
        public Hand Rightmost { get { return new Hand(); } }
    }

    /// <summary>An invalid hand, as the SDK gives from an empty list.</summary>
    public class Hand
    {
        public bool IsLeft { get; }
        public bool IsRight { get; }
        public float GrabStrength { get; }
    }
}
