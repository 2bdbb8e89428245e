using System;
using Xamarin.Forms;

namespace ZALNOZA
{
    // The picture frame of ProductImg: reports a finger's left or right swipe on it as Swipe.
    public class PinchAndPanContainer : ContentView
    {
        public event EventHandler<SwipedEventArgs> Swipe;

        public PinchAndPanContainer()
        {
            // One recognizer takes both directions, and e.Direction tells which one was swiped.
            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Left | SwipeDirection.Right };
            // The container, not the recognizer, is passed as sender.
            swipe.Swiped += (sender, e) => Swipe?.Invoke(this, e);
            GestureRecognizers.Add(swipe);
        }
    }
}
