/*
 * A Button subclass that adds no members and has an empty constructor.
 */
using Xamarin.Forms;


namespace FenneTor
{
    public class ButtonKeyboardHiding : Button
    {
        public ButtonKeyboardHiding()
        {

        }
    }
}
