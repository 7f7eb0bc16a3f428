/*
 * Drives the selection look of tappable BoxViews held inside Frames. The constructor tints the
 * boxes and wires a tap handler to each one, and Animate moves a pulsing red highlight from one
 * box to the next. The last selected box and its original color are stored so that the next
 * Animate call, or a call with null, can restore it and stop its pulse. The pulse repeats until
 * AbortAnimation is called with the same name, and the repeat callback flips the fade direction
 * each cycle.
 */
using quaveTix.Manager;
using quaveTix.UI.Helper;
using System;
using Xamarin.Forms;

namespace quaveTix.Manager
{
    public class IncidentManagementAnimationManager
    {
        private string animationName = "fading";
        private double selectionOpacity = 0.25;
        private Color selectionBorderColor = Color.Red;

        private Color partColor = Color.Transparent;
        private Color nonPartColor = Color.Yellow;

        private BoxView lastSelectedBoxView;
        private Color lastSelectedBoxViewColor;

        private Color hightlightColor = Color.Red;
        private bool selectionAnimationIsFadingIn = false;
        private double selectionAnimationMinOpacity = 0.1;
        private double selectionAnimationMaxOpacity = 0.5;
        private uint selectionAnimationLength = 1;

        public BoxView LastSelectedBoxView
        {
            get { return lastSelectedBoxView; }
        }

        /// <summary>
        /// Only direct children that are Frames with a BoxView as content are changed. A
        /// transparent box stays transparent (partColor), any other background becomes yellow, and
        /// every box starts at opacity 0.25.
        /// </summary>
        public IncidentManagementAnimationManager(Layout<View> imageSelectionView, EventHandler tapGestureEvent)
        {
            if (lastSelectedBoxView != null)
            {
                lastSelectedBoxView.BackgroundColor = lastSelectedBoxViewColor;
                lastSelectedBoxView.AbortAnimation(animationName);
            }

            foreach (View view in imageSelectionView.Children)
            {
                if (view is Frame frame)
                {
                    frame.BorderColor = selectionBorderColor;
                    if (frame.Content is BoxView boxView)
                    {
                        // Each call adds another recognizer to the box, so building a second
                        // manager over the same layout makes one tap fire the handler once per
                        // recognizer.
                        TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                        tapGesture.Tapped += tapGestureEvent;

                        boxView.Opacity = selectionOpacity;
                        if (boxView.BackgroundColor == Color.Transparent)
                        {
                            boxView.BackgroundColor = partColor;
                        }
                        else
                        {
                            boxView.BackgroundColor = nonPartColor;
                        }

                        boxView.GestureRecognizers.Add(tapGesture);
                    }
                }
            }
        }

        /// <summary>
        /// Passing null only restores the previous box's color and stops its pulse; that box stays
        /// in LastSelectedBoxView.
        /// </summary>
        public void Animate(BoxView boxView)
        {
            if (lastSelectedBoxView != null)
            {
                lastSelectedBoxView.BackgroundColor = lastSelectedBoxViewColor;
                lastSelectedBoxView.AbortAnimation(animationName);
            }

            if (boxView == null)
            {
                return;
            }

            if (lastSelectedBoxView != null)
            {
                lastSelectedBoxView.Opacity = selectionOpacity;
                lastSelectedBoxView.BackgroundColor = lastSelectedBoxViewColor;
            }
            selectionAnimationIsFadingIn = false;

            lastSelectedBoxView = boxView;
            // The color is captured before the highlight is applied, so the original color, not
            // red, is what gets restored later.
            lastSelectedBoxViewColor = boxView.BackgroundColor;

            boxView.Opacity = selectionAnimationMaxOpacity;
            boxView.BackgroundColor = hightlightColor;
            // Updates every 16 ms, and each cycle lasts selectionAnimationLength * 1000 = 1000 ms.
            boxView.Animate(animationName,
            (time) =>
            {
                OnSelectionAnimation(time);
            }, 16, selectionAnimationLength * 1000, Easing.SinInOut, OnSelectionAnimationFinished, OnSelectionAnimationRepeat);
        }

        /// <summary>
        /// Maps progress 0..1 onto opacity 0.1..0.5. While fading out the progress is inverted, so
        /// at time 0.25 the opacity is 0.1 + 0.4 * 0.75 = 0.4.
        /// </summary>
        private void OnSelectionAnimation(double time)
        {
            if (!selectionAnimationIsFadingIn)
            {
                time = 1 - time;
            }
            lastSelectedBoxView.Opacity = selectionAnimationMinOpacity + (selectionAnimationMaxOpacity - selectionAnimationMinOpacity) * time;
        }

        private void OnSelectionAnimationFinished(double d, bool b)
        {
            if (selectionAnimationIsFadingIn)
            {
                lastSelectedBoxView.Opacity = selectionAnimationMinOpacity;
            }
            else
            {
                lastSelectedBoxView.Opacity = selectionAnimationMaxOpacity;
            }
        }

        /// <summary>
        /// Always returns true, so only AbortAnimation ends the pulse.
        /// </summary>
        private bool OnSelectionAnimationRepeat()
        {
            selectionAnimationIsFadingIn = !selectionAnimationIsFadingIn;
            return true;
        }
    }
}
