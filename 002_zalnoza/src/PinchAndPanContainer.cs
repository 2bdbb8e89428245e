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
            foreach (var direction in new[] { SwipeDirection.Left, SwipeDirection.Right })
            {
                var swipe = new SwipeGestureRecognizer { Direction = direction };
                swipe.Swiped += (sender, e) => Swipe?.Invoke(this, e);
                GestureRecognizers.Add(swipe);
            }
        }
    }
}
