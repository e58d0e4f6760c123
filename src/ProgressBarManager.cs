/*
 * Pairs one progress bar with one button and shares that pair through a static instance. The first
 * GetInstance call fixes both controls and sets the bar's range to 0–100. SetValue disables the
 * button while it pushes a value to the bar, and Reset zeroes the bar and enables the button
 * again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DetailedEstimatingApp
{
    public class ProgressBarManager
    {
        static ProgressBarManager m_Instance;
        private ProgressBarManager(ProgressBar pb, Button btn)
        {
            m_ProgressBar = pb;
            m_Button = btn;
            m_UpdatePbDelegate = new UpdateProgressBarDelegate(m_ProgressBar.SetValue);
            m_ProgressBar.Minimum = 0;
            m_ProgressBar.Maximum = 100;

        }
        /// <summary>
        /// Later calls return the first instance and ignore the controls passed in.
        /// </summary>
        public static ProgressBarManager GetInstance(ProgressBar pb, Button btn)
        {
            if (m_Instance == null)
            {
                m_Instance = new ProgressBarManager(pb, btn);
            }
            return m_Instance;
        }
        public void Reset()
        {
            m_ProgressBar.Value = 0;
            m_Button.IsEnabled = true;
        }
        public void SetValue(double value)
        {
            m_Button.IsEnabled = false;
            // The value goes through the current thread's dispatcher at Background priority
            // instead of being assigned directly.
            Dispatcher.CurrentDispatcher.Invoke(m_UpdatePbDelegate, DispatcherPriority.Background, new object[] { ProgressBar.ValueProperty, value });
        }

        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);
        private UpdateProgressBarDelegate m_UpdatePbDelegate;
        private ProgressBar m_ProgressBar;
        private Button m_Button;
    }
}
