/*
 * Behavior for an Entry that listens to TextChanged while attached and stops when detached; any
 * new text longer than MaxLength is replaced by its first MaxLength characters.
 */
using Xamarin.Forms;

namespace FenneTor.Behaviors
{
    /// <summary>
    /// Cuts the entry's text back to MaxLength characters whenever it grows longer.
    /// </summary>
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // With MaxLength 5, "abcdefg" becomes "abcde", whose own TextChanged then passes this
            // check.
            if (e.NewTextValue != null && e.NewTextValue.Length > MaxLength)
            {
                entry.Text = e.NewTextValue.Substring(0, MaxLength);
            }
        }
    }
}
