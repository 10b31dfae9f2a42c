/*
 * Turns fling gestures into four directional swipe events and leaves every other gesture
 * unhandled. A GestureDetector built with this listener calls OnFling with the fling speed in
 * pixels per second. Horizontal speed is checked first, so a diagonal fling that is fast on both
 * axes raises only a left or right swipe.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.View;
using Android.Text;
using Android.Util;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Graphics;
using TaltaTra.Logic.Platform;
using TaltaTra.Platform;
using TaltaTra.Ui.Helper;
using TaltaTra.Common.Helper;
using Xamarin.Forms.Platform.Android;

namespace TaltaTra.Droid.Helper
{
    public class CustomGestureListener : GestureDetector.SimpleOnGestureListener
    {
        /// <summary>
        /// An axis must exceed this speed in absolute value, in pixels per second, to count as a
        /// swipe; the value is shared by every instance.
        /// </summary>
        private static int swipeVelocityThreshold = 50;

        public event EventHandler OnSwipeDown;
        public event EventHandler OnSwipeUp;
        public event EventHandler OnSwipeLeft;
        public event EventHandler OnSwipeRight;

        /// <summary>
        /// Each overridden callback returns false or does nothing, so these gestures are reported
        /// as not consumed.
        /// </summary>
        public override bool OnDoubleTap(MotionEvent e)
        {
            return false;
        }

        public override bool OnDoubleTapEvent(MotionEvent e)
        {
            return false;
        }

        public override bool OnDown(MotionEvent e)
        {
            return false;
        }

        public override void OnLongPress(MotionEvent e)
        {
        }

        public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return false;
        }

        public override void OnShowPress(MotionEvent e)
        {
        }

        public override bool OnSingleTapConfirmed(MotionEvent e)
        {
            return false;
        }

        public override bool OnSingleTapUp(MotionEvent e)
        {
            return false;
        }

        /// <summary>
        /// Example: velocityX -300 with velocityY 40 raises OnSwipeLeft. velocityX 30 with
        /// velocityY 200 raises OnSwipeDown, because positive Y points down the screen. The event
        /// args are always null.
        /// </summary>
        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            if (Math.Abs(velocityX) > swipeVelocityThreshold)
            {
                if (velocityX > 0)
                {
                    if (OnSwipeRight != null)
                    {
                        OnSwipeRight(this, null);
                    }
                }
                else
                {
                    if (OnSwipeLeft != null)
                    {
                        OnSwipeLeft(this, null);
                    }
                }
            }
            else if (Math.Abs(velocityY) > swipeVelocityThreshold)
            {
                if (velocityY > 0)
                {
                    if (OnSwipeDown != null)
                    {
                        OnSwipeDown(this, null);
                    }
                }
                else
                {
                    if (OnSwipeUp != null)
                    {
                        OnSwipeUp(this, null);
                    }
                }
            }
            // Returning false reports the fling as unconsumed even after a swipe event has fired.
            return false;
        }
    }
}
