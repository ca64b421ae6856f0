/*
 * Builds the swivel animations for the forward navigation modes, tilting the element about its X
 * axis through a PlaneProjection while setting its opacity. ForwardIn swings the element from -30
 * degrees to flat over 350 ms with an ease-out and holds opacity at 1. ForwardOut swings it from
 * flat to 45 degrees over 250 ms with an ease-in and drops opacity to 0 at the end. Any other mode
 * matches no case, so it gets an empty storyboard. The storyboard is returned wrapped in a
 * Transition bound to the element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace NORROVIO.ScoreCenter.Controls
{
    public class BetterSwivelTransition : SwivelTransition
    {
        public override ITransition GetTransition(UIElement element)
        {
            // A new projection is assigned before the animations are built, because the rotation
            // animations target element.Projection and need this instance.
            element.Projection = new PlaneProjection();
            var swivel = new Storyboard();
            switch (Mode)
            {
                case SwivelTransitionMode.ForwardIn:
                    var x1 = new DoubleAnimationUsingKeyFrames()
                    {
                        KeyFrames =
                        {
                            new EasingDoubleKeyFrame{ KeyTime = KeyTime.FromTimeSpan(TimeSpan.Zero), Value = -30 },
                            new EasingDoubleKeyFrame{ KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(350)), Value = 0, EasingFunction = new ExponentialEase { Exponent = 3, EasingMode = EasingMode.EaseOut } },
                        }
                    };
                    Storyboard.SetTarget(x1, element.Projection);
                    Storyboard.SetTargetProperty(x1, new PropertyPath(PlaneProjection.RotationXProperty));
                    swivel.Children.Add(x1);

                    // A single key frame at time zero makes the element fully visible from the
                    // start, even if an earlier out transition left its opacity at 0.
                    var o1 = new DoubleAnimationUsingKeyFrames()
                    {
                        KeyFrames =
                        {
                            new EasingDoubleKeyFrame{ KeyTime = KeyTime.FromTimeSpan(TimeSpan.Zero), Value = 1 },
                        }
                    };
                    Storyboard.SetTarget(o1, element);
                    Storyboard.SetTargetProperty(o1, new PropertyPath(UIElement.OpacityProperty));
                    swivel.Children.Add(o1);
                    break;

                case SwivelTransitionMode.ForwardOut:
                    var x2 = new DoubleAnimationUsingKeyFrames()
                    {
                        KeyFrames =
                        {
                            new EasingDoubleKeyFrame{ KeyTime = KeyTime.FromTimeSpan(TimeSpan.Zero), Value = 0 },
                            new EasingDoubleKeyFrame{ KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(250)), Value = 45, EasingFunction = new ExponentialEase { Exponent = 3, EasingMode = EasingMode.EaseIn } },
                        }
                    };
                    Storyboard.SetTarget(x2, element.Projection);
                    Storyboard.SetTargetProperty(x2, new PropertyPath(PlaneProjection.RotationXProperty));
                    swivel.Children.Add(x2);

                    // The discrete frames hold opacity at 1 until 240 ms and switch it to 0 at 250
                    // ms, which is when the rotation reaches 45 degrees.
                    var o2 = new DoubleAnimationUsingKeyFrames()
                    {
                        KeyFrames =
                        {
                            new DiscreteDoubleKeyFrame(){ KeyTime = KeyTime.FromTimeSpan(TimeSpan.Zero), Value = 1 },
                            new DiscreteDoubleKeyFrame(){ KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(240)), Value = 1 } ,
                            new DiscreteDoubleKeyFrame(){ KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(250)), Value = 0 } ,
                        }
                    };
                    Storyboard.SetTarget(o2, element);
                    Storyboard.SetTargetProperty(o2, new PropertyPath(UIElement.OpacityProperty));
                    swivel.Children.Add(o2);
                    break;
            }

            return new Transition(element, swivel);
        }
    }
}
