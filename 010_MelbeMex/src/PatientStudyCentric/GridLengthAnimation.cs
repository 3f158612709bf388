/*
 * Animates a `GridLength` from `From` to `To` and always produces star-unit values, whatever the
 * units of `From` and `To`. The static constructor registers the two dependency properties before
 * any instance reads them. `GetCurrentValue` then interpolates linearly on the clock's progress
 * and ignores the default origin and destination values that WPF passes in.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace MelbeMex.PatientStudyCentric
{
    internal class GridLengthAnimation : AnimationTimeline
    {
        static GridLengthAnimation()
        {
            FromProperty = DependencyProperty.Register("From", typeof(GridLength), typeof(GridLengthAnimation));
            ToProperty = DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));

        }
        public override Type TargetPropertyType
        {
            get
            {
                return typeof(GridLength);
            }
        }

        /// <summary>
        /// `Freezable` cloning and freezing need this to return a fresh instance of this exact
        /// type.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        public GridLength From
        {
            get
            {
                return (GridLength)GetValue(FromProperty);
            }
            set
            {
                SetValue(FromProperty, value);
            }
        }

        public GridLength To
        {
            get
            {
                return (GridLength)GetValue(ToProperty);
            }
            set
            {
                SetValue(ToProperty, value);
            }
        }

        public static readonly DependencyProperty FromProperty;

        public static readonly DependencyProperty ToProperty;

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            var from = ((GridLength)GetValue(FromProperty)).Value;
            var to = ((GridLength)GetValue(ToProperty)).Value;

            // Both branches compute from + progress × (to − from). For example, from 3 to 1 at
            // progress 0.25 gives 0.75 × 2 + 1 = 2.5, and from 1 to 3 at 0.25 gives 0.25 × 2 + 1 =
            // 1.5.
            if (from > to)
                return new GridLength((1 - animationClock.CurrentProgress.Value) * (from - to) + to, GridUnitType.Star);
            else
                return new GridLength((animationClock.CurrentProgress.Value) * (to - from) + from, GridUnitType.Star);
        }
    }


}
