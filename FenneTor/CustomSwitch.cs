/*
 * A Switch subclass that adds no members and has an empty constructor.
 */
using Xamarin.Forms;

namespace FenneTor
{
    public class CustomSwitch : Switch
    {
        public CustomSwitch()
        {
        }
    }
}
