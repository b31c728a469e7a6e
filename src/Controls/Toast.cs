/*
 * Shows short-lived toast messages inside a host panel. A panel opts in by setting the ToastParent
 * attached property to true, which stores it in a static field. Show then builds a Toast and adds
 * it to that panel on the UI thread through the application dispatcher. Once its template is
 * applied, the toast fades in over 0.3 s, stays fully visible for the requested time, fades out
 * over 0.3 s and removes itself. A host panel must be registered before Show is called, or adding
 * the toast fails on the null panel.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DalnoMex.SoftwareEC.V3.WPF.Controls
{
    public class Toast : Control
    {
        /// <summary>
        /// Shared by all toasts. The last panel that set ToastParent to true wins, and setting it
        /// back to false leaves this field unchanged.
        /// </summary>
        private static Panel contentPanel;
        public static readonly DependencyProperty ToastParentProperty =
            DependencyProperty.RegisterAttached("ToastParent", typeof(bool), typeof(Toast), new PropertyMetadata(false, new PropertyChangedCallback((o, args) =>
            {
                if ((bool)args.NewValue)
                {
                    if (o is Panel panel)
                        SetToastPanel(panel);
                }
            })));
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(Toast), new PropertyMetadata(""));
        private TextBlock txtContent;
        private int interval;
        public override async void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            txtContent = GetTemplateChild("Part_Content") as TextBlock;

            var fadeIn = new DoubleAnimation
            {
                From = 0,
                To = 1,
                AccelerationRatio = 0.5,
                Duration = TimeSpan.FromSeconds(0.3)
            };
            BeginAnimation(OpacityProperty, fadeIn);

            // The extra 300 ms covers the fade-in, so with milliseconds = 2000 the toast is fully
            // opaque for about 2000 ms before it starts fading out.
            await Task.Delay(interval + 300);
            var fadeOut = new DoubleAnimation
            {
                From = 1,
                To = 0,
                AccelerationRatio = 0.5,
                Duration = TimeSpan.FromSeconds(0.3)
            };
            BeginAnimation(OpacityProperty, fadeOut);
            await Task.Delay(300);
            // Runs only after the 300 ms fade-out, so the toast leaves the panel once it is
            // already transparent.
            contentPanel.Children.Remove(this);
        }

        public static void SetToastParent(DependencyObject element, bool value)
        {
            element.SetValue(ToastParentProperty, value);
        }

        public static bool GetToastParent(DependencyObject element)
        {
            return (bool)element.GetValue(ToastParentProperty);
        }

        private static void SetToastPanel(Panel panel)
        {
            contentPanel = panel;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        /// <summary>
        /// milliseconds is the time that the toast stays fully visible.
        /// </summary>
        public static void Show(string content, int milliseconds)
        {
            var toast = new Toast
            {
                interval = milliseconds,
                Title = content
            };
            InitialUI(toast);
        }

        private static void InitialUI(Toast toast)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                contentPanel.Children.Add(toast);
            }));
        }
    }
}
