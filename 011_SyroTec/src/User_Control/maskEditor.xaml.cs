/*
 * Wraps a masked text editor (maskedText) in a user control with string Text, Value and Mask
 * dependency properties, each two-way bindable by default. Key presses in the inner editor go
 * through maskedText_KeyDown: Escape clears the text, Return raises the bubbling Search routed
 * event, and other keys reach the KeyDownClick delegate. Value changes are passed on to
 * ValueChangedEvent. On unload the inner editor's Value and Mask bindings are cleared.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.Editors;

namespace SyroTec.User_Control
{
    /// <summary>
    /// Interaction logic for maskEditor.xaml
    /// </summary>
    public partial class maskEditor
    {
        /// <summary>
        /// These are plain delegate fields rather than events, so any holder can assign or invoke
        /// them; this class checks each for null before calling it.
        /// </summary>
        public Action<object, RoutedPropertyChangedEventArgs<object>> ValueChangedEvent;
        public Action<object, KeyEventArgs> KeyDownClick;

        public maskEditor()
        {
            InitializeComponent();
        }

        // ClearButton Events
        private void clearText(object sender, RoutedEventArgs e)
        {
            // The check skips the assignment when the editor is already blank, and focus returns
            // to the editor in both cases.
            if (!string.IsNullOrEmpty(maskedText.Text)) 
                maskedText.Text = string.Empty;

            maskedText.Focus();
        }

        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent(
            "Search", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (maskEditor));

        // Provide CLR accessors for the event
        public event RoutedEventHandler Search
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        // This method raises the Search event
        void RaiseSearchEvent()
        {
            // The event is raised on this control, so Search bubbles from here up through its
            // ancestors to handlers attached through the Search accessor.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(maskEditor.SearchEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// All three properties use BindsTwoWayByDefault, so a binding without an explicit Mode
        /// writes changes back to its source; each defaults to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof (string), typeof (maskEditor),
                                        new FrameworkPropertyMetadata(string.Empty,
                                                                      FrameworkPropertyMetadataOptions.
                                                                          BindsTwoWayByDefault));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof (string), typeof (maskEditor),
                                        new FrameworkPropertyMetadata(string.Empty,
                                                                      FrameworkPropertyMetadataOptions.
                                                                          BindsTwoWayByDefault));

        public static readonly DependencyProperty MaskProperty =
            DependencyProperty.Register("Mask", typeof (string), typeof (maskEditor),
                                        new FrameworkPropertyMetadata(string.Empty,
                                                                      FrameworkPropertyMetadataOptions.
                                                                          BindsTwoWayByDefault));

        /// <summary>
        /// gets the text
        /// </summary>
        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets the value
        /// </summary>
        public string Value
        {
            get { return (string) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets the mask
        /// </summary>
        public string Mask
        {
            get { return (string) GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }


        #region "Events"

        private void maskedText_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape clears the inner editor and returns at once, so neither base key handling nor
            // KeyDownClick sees this key.
            if (e.Key == Key.Escape)
            {
                maskedText.Text = string.Empty;
                return;
            }

            // Return raises Search and also returns early, so KeyDownClick is not called for it.
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                RaiseSearchEvent();

                return;
            }

            // Only keys other than Escape and Return get here, and base handling runs before
            // KeyDownClick receives the original sender and arguments.
            base.OnKeyDown(e);
            if (KeyDownClick != null)
                KeyDownClick(sender, e);
        }

        private void maskedText_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // When the new value is null, empty or not a string, KeyDownClick is called with a
            // null sender and null arguments, so its subscribers must cope with both being null.
            // ValueChangedEvent is still raised for every change.
            if (string.IsNullOrEmpty(e.NewValue as string))
                if (KeyDownClick != null)
                    KeyDownClick(null, null);

            if (ValueChangedEvent != null) ValueChangedEvent(sender, e);
        }

        #endregion

        private void maskEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clear the Value binding on the masked editor
            try
            {
                // Each cleanup step has its own try block, so a failure while clearing one binding
                // does not skip the later steps.
                BindingOperations.ClearBinding(maskedText, ValueEditor.ValueProperty);
            }
// ReSharper disable once EmptyGeneralCatchClause
            catch (Exception)
            {
            }

            // Clear the Mask binding on the masked editor
            try
            {
                BindingOperations.ClearBinding(maskedText, XamMaskedEditor.MaskProperty);
            }
// ReSharper disable once EmptyGeneralCatchClause
            catch (Exception)
            {
            }

            // Unregister Events
            try
            {
                Delegate.RemoveAll(ValueChangedEvent, ValueChangedEvent);
                Delegate.RemoveAll(KeyDownClick, KeyDownClick);
            }
// ReSharper disable once EmptyGeneralCatchClause
            catch (Exception)
            {
            }

        }
    }
}
