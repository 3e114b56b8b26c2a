/*
 * Turns the element named rotation by 10 degrees every 30 ms on the UI thread, so one full turn
 * takes 36 ticks, about 1.1 s. The timer runs only between the control's Loaded and Unloaded
 * events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SmartConnection
{
    /// <summary>A busy indicator that a DispatcherTimer turns while it is loaded.</summary>
    public partial class DarkSwirlSpinner : UserControl
    {
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(30) };

        public DarkSwirlSpinner()
        {
            InitializeComponent();
            // The modulo keeps the angle between 0 and 350: 350 + 10 gives 0, not 360.
            timer.Tick += (s, e) => rotation.Angle = (rotation.Angle + 10) % 360;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) => timer.Start();

        /// <summary>
        /// Stopping here keeps a removed spinner from ticking; loading it again restarts the timer
        /// from the last angle.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e) => timer.Stop();
    }
}
