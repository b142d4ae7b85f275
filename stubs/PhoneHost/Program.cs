// The start, standing in for the phone's part and no more: it launches the app as the phone does and
// prints the screen, then takes one command a line from standard input (tap TEXT, back, swipe,
// agent, tiles, quit) and prints the screen after each, and while the app waits for the network.
// A message box's answer is the next line. An exception that the app leaves unhandled ends it, as
// on the phone.
using System;
using WindowsPhone;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main()
        {
            Phone phone = new Phone();
            phone.WhileWaiting = () => Console.Write(phone.Screen());
            try
            {
                phone.Launch(typeof(CascadeSkier.App));
                Console.Write(phone.Screen());
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] command = line.Trim().Split(new[] { ' ' }, 2);
                    switch (command[0])
                    {
                        case "tap":
                            phone.Tap(command.Length > 1 ? command[1] : "");
                            break;
                        case "back":
                            if (!phone.Back())
                                return 0;
                            break;
                        case "swipe":
                            phone.Swipe();
                            break;
                        case "agent":
                            phone.RunAgent();
                            break;
                        case "tiles":
                            Console.Write(phone.Tiles());
                            continue;
                        case "quit":
                            phone.Quit();
                            return 0;
                        default:
                            Console.WriteLine("commands: tap TEXT, back, swipe, agent, tiles, quit");
                            continue;
                    }
                    Console.Write(phone.Screen());
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("The app ended: " + ex);
                return 1;
            }
        }
    }
}
