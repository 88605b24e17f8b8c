namespace TelvoZo.Components
{
    #region Using Directives
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    #endregion

    /// <summary>
    /// A ContentControl that can play animations when its content is changed
    /// </summary>
    public class AnimatedContentControl : ContentControl
    {
        #region Properties
        /// <summary>
        /// The DependencyProperty that backs the ContentChangedAnimations attached property
        /// </summary>
        public static readonly DependencyProperty ContentChangedAnimationsProperty =
            DependencyProperty.RegisterAttached("ContentChangedAnimations", typeof(List<Storyboard>), typeof(AnimatedContentControl),
                new PropertyMetadata(null, ContentChangedAnimationsPropertyChangedCallback));

        /// <summary>
        /// The property that is set to 
        /// a List of Storyboards to play when the ContentControl's Content is set to a new value
        /// </summary>
        public static void SetContentChangedAnimations(DependencyObject element, List<Storyboard> value)
        {
            element.SetValue(ContentChangedAnimationsProperty, value);
        }
        public static List<Storyboard> GetContentChangedAnimations(DependencyObject element)
        {
            // Each element gets its own list on first read, so XAML collection syntax fills that
            // list and setting it hooks the control.
            List<Storyboard> value = (List<Storyboard>)element.GetValue(ContentChangedAnimationsProperty);
            if (value == null) element.SetValue(ContentChangedAnimationsProperty, value = new List<Storyboard>());
            return value;
        }

        /// <summary>
        /// Runs when the attached value changes. The control is unhooked while it is out of the
        /// visual tree, so the descriptor does not keep it alive.
        /// </summary>
        private static void ContentChangedAnimationsPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ContentControl contentControl = dependencyObject as ContentControl;
            if (contentControl == null)
            {
                throw new System.Exception("Can only be applied to a ContentControl");
            }

            PropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(ContentControl.ContentProperty, typeof(ContentControl));
            
            //unhook then hook to value changed instead of once and assume we only get the property changed callback once.
            dpd.RemoveValueChanged(contentControl, ContentChangedHandler);
            // Without the removal, each new list assigned would add another handler, and every
            // storyboard would begin once more per content change.
            dpd.AddValueChanged(contentControl, ContentChangedHandler);
            contentControl.Unloaded += (sender, e) => dpd.RemoveValueChanged(contentControl, ContentChangedHandler);
            contentControl.Loaded += (sender, e) =>
            {
                dpd.RemoveValueChanged(contentControl, ContentChangedHandler);
                dpd.AddValueChanged(contentControl, ContentChangedHandler);
            };
        }

        private static void ContentChangedHandler(object sender, System.EventArgs eventArgs)
        {
            FrameworkElement element = (FrameworkElement)sender;
            // The list is read at each change, so the current value is used; storyboards begin in
            // list order, and an empty list plays nothing.
            foreach (Storyboard storyboard in GetContentChangedAnimations(element))
            {
                // Passing the element makes it the containing object, so target names resolve
                // against it.
                storyboard.Begin(element);
            }
        }
        #endregion
    }
}
