/*
 * Raises a bubbling ContentChanged routed event whenever Content changes, so handlers on this
 * control or any ancestor element can react to the new content.
 */
namespace TelvoZo.Components
{
    using System.Windows;
    using System.Windows.Controls;

    public class MyContentControl : ContentControl
    {
        public static readonly RoutedEvent ContentChangedEvent = EventManager.RegisterRoutedEvent("ContentChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MyContentControl));

        public event RoutedEventHandler ContentChanged
        {
            add { AddHandler(ContentChangedEvent, value); }
            remove { RemoveHandler(ContentChangedEvent, value); }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // Raised only after the base update, with this control as source, so handlers see the
            // new content.
            RaiseEvent(new RoutedEventArgs(ContentChangedEvent, this));
        }
    }
}
