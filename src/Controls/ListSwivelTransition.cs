/*
 * Builds swivel animations for individual list elements, each started after a delay that the
 * caller passes in. BackwardIn rotates the element from -45 degrees to flat over 350 ms with a
 * steep exponent-6 ease-out and sets its opacity to 1. Every other mode rotates it from flat to 60
 * degrees over 250 ms with an ease-in and hides it at 265 ms. The method takes an extra offset
 * parameter, so it is an overload and does not replace the base GetTransition.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace NORROVIO.ScoreCenter.Controls
{
    public class ListSwivelTransition : SwivelTransition
    {
        public ITransition GetTransition(UIElement element, TimeSpan offset)
        {
            element.Projection = new PlaneProjection() { CenterOfRotationX = 0.5 };
            // BeginTime delays the whole storyboard, so the offset shifts every key time below;
            // with an offset of 50 ms, the hide frame lands 315 ms after the storyboard begins.
            var swivel = new Storyboard() { BeginTime = offset };

            switch (Mode)
            {
                case SwivelTransitionMode.BackwardIn:
                    var x1 = new DoubleAnimationUsingKeyFrames()
                    {
                        KeyFrames =
                        {
                            new EasingDoubleKeyFrame{ KeyTime = KeyTime.FromTimeSpan(TimeSpan.Zero), Value = -45 },
                            new EasingDoubleKeyFrame{ KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(350)), Value = 0, EasingFunction = new ExponentialEase { Exponent = 6, EasingMode = EasingMode.EaseOut } },
                        }
                    };
                    Storyboard.SetTarget(x1, element.Projection);
                    Storyboard.SetTargetProperty(x1, new PropertyPath(PlaneProjection.RotationXProperty));
                    swivel.Children.Add(x1);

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

                default:
                    var x2 = new DoubleAnimationUsingKeyFrames()
                    {
                        KeyFrames =
                        {
                            new EasingDoubleKeyFrame{ KeyTime = KeyTime.FromTimeSpan(TimeSpan.Zero), Value = 0 },
                            new EasingDoubleKeyFrame{ KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(250)), Value = 60, EasingFunction = new ExponentialEase { Exponent = 3, EasingMode = EasingMode.EaseIn } },
                        }
                    };
                    Storyboard.SetTarget(x2, element.Projection);
                    Storyboard.SetTargetProperty(x2, new PropertyPath(PlaneProjection.RotationXProperty));
                    swivel.Children.Add(x2);

                    // There is no frame at time zero, so opacity keeps its current value until 265
                    // ms, 15 ms after the rotation finishes at 250 ms, and then drops to 0.
                    var o2 = new DoubleAnimationUsingKeyFrames()
                    {
                        KeyFrames =
                        {
                            new DiscreteDoubleKeyFrame(){ KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(265)), Value = 0 },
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
