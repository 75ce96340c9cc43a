using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace CallView.Utilits
{
    /// <summary>
    /// Flashes a hidden element: its opacity rises to 1 and falls back to 0.
    /// </summary>
    public class ApplyImageAnimation
    {
        public ApplyImageAnimation(UIElement element)
        {
            DoubleAnimation animation = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(1));
            animation.AutoReverse = true;
            element.BeginAnimation(UIElement.OpacityProperty, animation);
        }
    }
}
