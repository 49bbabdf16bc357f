// Stand-in for the phone: the README's start command. Starts the app as Android does, prints the screen as
// text and reads what the person holding the phone does, one line at a time (see Phone.Help).
using System;

namespace Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (var phone = new Phone(args.Length > 0 ? args[0] : null))
            {
                phone.Start();
                Console.WriteLine(phone.Screen());
                Console.WriteLine(Phone.Help);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "quit")
                        break;
                    if (line.Trim().Length == 0)
                        continue;
                    try
                    {
                        Console.WriteLine(phone.Do(line));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("! " + ex.Message);
                    }
                }
            }
            return 0;
        }
    }
}
