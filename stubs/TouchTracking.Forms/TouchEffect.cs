// Stand-in for TouchTracking.Forms (not served by NuGet here): the touch effect that the gesture
// pad listens to. The host sends a touch through OnTouchAction and the effect raises TouchAction.
using System;
using Xamarin.Forms;

namespace TouchTracking
{
    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }

    public struct TouchTrackingPoint
    {
        public TouchTrackingPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }

        public float Y { get; }
    }

    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, TouchTrackingPoint location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        public long Id { get; }

        public TouchActionType Type { get; }

        /// <summary>
        /// Position relative to the element the effect is attached to, in its own units.
        /// </summary>
        public TouchTrackingPoint Location { get; }

        public bool IsInContact { get; }
    }
}

namespace TouchTracking.Forms
{
    public class TouchEffect : RoutingEffect
    {
        public TouchEffect() : base("TouchTracking.TouchEffect")
        {
        }

        public event EventHandler<TouchActionEventArgs> TouchAction;

        public bool Capture { get; set; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }
}
