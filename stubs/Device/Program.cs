// Stand-in for the Android phone (not a real device): the console the user drives the phone from. Reads commands
// from standard input and after each prints the shown page and what the OS recorded (see Phone).
using System;

namespace Device
{
    public static class Program
    {
        private const string Help =
            "commands:\n" +
            "  tap <x:Name | text shown | number>     tap a button or touch box\n" +
            "  type <entry x:Name | number> <text>     focus the entry, replace its text key by key, leave it\n" +
            "  pick <picker x:Name | number> <item text | index>\n" +
            "  answer <button text>                    answer the open alert\n" +
            "  back                                    the hardware back button\n" +
            "  show                                    print the screen again\n" +
            "  help, quit";

        public static int Main()
        {
            var phone = new Phone();
            phone.Start();
            Print(phone);
            string line;
            while (!phone.Closed && (line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + line);
                string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                string command = words.Length > 0 ? words[0] : "";
                string rest = line.Trim().Length > command.Length ? line.Trim().Substring(command.Length).Trim() : "";
                try
                {
                    switch (command)
                    {
                        case "":
                            continue;
                        case "quit":
                            return 0;
                        case "help":
                            Console.WriteLine(Help);
                            continue;
                        case "show":
                            break;
                        case "back":
                            phone.Back();
                            break;
                        case "tap":
                            phone.Tap(rest);
                            break;
                        case "answer":
                            phone.Answer(rest);
                            break;
                        case "type":
                            phone.Type(words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "");
                            break;
                        case "pick":
                            phone.Pick(words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "");
                            break;
                        default:
                            Console.WriteLine("unknown command \"" + command + "\"\n" + Help);
                            continue;
                    }
                }
                catch (DeviceCommandException e)
                {
                    Console.WriteLine(e.Message);
                    continue;
                }
                Print(phone);
            }
            return phone.Crash != null ? 1 : 0;
        }

        private static void Print(Phone phone)
        {
            Console.WriteLine(phone.Screen());
            string log = phone.TakeOsLog();
            if (log.Length > 0)
                Console.WriteLine(log);
        }
    }
}
