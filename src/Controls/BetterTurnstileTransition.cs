/*
 * Builds the page turnstile animation by overriding GetTransition with hand-made storyboards in
 * place of the base class's. Each call gives the element a fresh PlaneProjection hinged on its
 * left edge, then fills one storyboard with a Y-rotation animation on that projection and an
 * opacity animation on the element, chosen by the inherited Mode. Outgoing modes swing the page
 * away over 250 ms and keep it visible until a 10 ms fade at the end. Incoming modes show it
 * within 1 ms and swing it flat over 350 ms. The storyboard is then wrapped in a Transition for
 * the caller to run.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone;

namespace NORROVIO.ScoreCenter.Controls
{
    public class BetterTurnstileTransition : TurnstileTransition
    {
        public override ITransition GetTransition(UIElement element)
        {
            // Replaces any projection the element already had, and CenterOfRotationX = 0 puts the
            // hinge on the left edge. It must be set before the SetTarget calls below, which read
            // element.Projection as the rotation target.
            element.Projection = new PlaneProjection { CenterOfRotationX = 0 };
            Storyboard storyboard = new Storyboard();
            DoubleAnimationUsingKeyFrames rotationAnimation = new DoubleAnimationUsingKeyFrames();
            DoubleAnimationUsingKeyFrames opacityAnimation = new DoubleAnimationUsingKeyFrames();
            // Only the four listed modes add animations; any other Mode value leaves the
            // storyboard empty, so the returned Transition animates nothing.
            switch (base.Mode)
            {
                case TurnstileTransitionMode.ForwardOut:
                    // Explicit zero-time frames pin the starting angle and opacity instead of
                    // taking whatever value the element currently has.
                    rotationAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.Zero,
                        Value = 0
                    });
                    // ExponentialEase EaseIn with exponent 6 keeps the angle near 0 for most of
                    // the 250 ms and then rushes to 50 degrees, so the page appears to snap away
                    // at the end.
                    rotationAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.FromMilliseconds(250),
                        Value = 50,
                        EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseIn, Exponent = 6 }
                    });
                    Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath(PlaneProjection.RotationYProperty));
                    Storyboard.SetTarget(rotationAnimation, element.Projection);
                    storyboard.Children.Add(rotationAnimation);
                    // Opacity holds at 1 from 0 to 240 ms and only then drops linearly to 0 by 250
                    // ms, so the page is visible for nearly the whole swing and vanishes during
                    // the fast final part of the ease.
                    opacityAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.Zero,
                        Value = 1
                    });
                    opacityAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.FromMilliseconds(240),
                        Value = 1
                    });
                    opacityAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.FromMilliseconds(250),
                        Value = 0
                    });
                    Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));
                    Storyboard.SetTarget(opacityAnimation, element);
                    storyboard.Children.Add(opacityAnimation);
                    break;
                case TurnstileTransitionMode.ForwardIn:
                    // Starts at -80 degrees, the same angle BackwardOut ends at, and EaseOut makes
                    // most of the turn happen early, settling slowly at 0 over 350 ms.
                    rotationAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.Zero,
                        Value = -80
                    });
                    rotationAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.FromMilliseconds(350),
                        Value = 0,
                        EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut, Exponent = 6 }
                    });
                    Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath(PlaneProjection.RotationYProperty));
                    Storyboard.SetTarget(rotationAnimation, element.Projection);
                    storyboard.Children.Add(rotationAnimation);
                    // Opacity goes from 0 to 1 within the first millisecond, hiding the page only
                    // for that first frame while it is turned to -80 degrees.
                    opacityAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.Zero,
                        Value = 0
                    });
                    opacityAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.FromMilliseconds(1),
                        Value = 1
                    });
                    Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));
                    Storyboard.SetTarget(opacityAnimation, element);
                    storyboard.Children.Add(opacityAnimation);
                    break;
                case TurnstileTransitionMode.BackwardOut:
                    rotationAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.Zero,
                        Value = 0
                    });
                    // Mirror of ForwardOut: swings toward -80 degrees instead of 50, with the same
                    // 250 ms ease-in and the same late fade.
                    rotationAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.FromMilliseconds(250),
                        Value = -80,
                        EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseIn, Exponent = 6 }
                    });
                    Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath(PlaneProjection.RotationYProperty));
                    Storyboard.SetTarget(rotationAnimation, element.Projection);
                    storyboard.Children.Add(rotationAnimation);
                    opacityAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.Zero,
                        Value = 1
                    });
                    opacityAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.FromMilliseconds(240),
                        Value = 1
                    });
                    opacityAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.FromMilliseconds(250),
                        Value = 0
                    });
                    Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));
                    Storyboard.SetTarget(opacityAnimation, element);
                    storyboard.Children.Add(opacityAnimation);
                    break;
                case TurnstileTransitionMode.BackwardIn:
                    // Mirror of ForwardIn: starts at 50 degrees, the angle ForwardOut ends at, and
                    // eases out to 0 over 350 ms with the same 1 ms fade-in.
                    rotationAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.Zero,
                        Value = 50
                    });
                    rotationAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.FromMilliseconds(350),
                        Value = 0,
                        EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut, Exponent = 6 }
                    });
                    Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath(PlaneProjection.RotationYProperty));
                    Storyboard.SetTarget(rotationAnimation, element.Projection);
                    storyboard.Children.Add(rotationAnimation);
                    opacityAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.Zero,
                        Value = 0
                    });
                    opacityAnimation.KeyFrames.Add(new EasingDoubleKeyFrame
                    {
                        KeyTime = TimeSpan.FromMilliseconds(1),
                        Value = 1
                    });
                    Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));
                    Storyboard.SetTarget(opacityAnimation, element);
                    storyboard.Children.Add(opacityAnimation);
                    break;
            }
            // Hands the element and storyboard to a Transition; nothing in this method begins the
            // storyboard.
            return new Transition(element, storyboard);
        }
    }
}
