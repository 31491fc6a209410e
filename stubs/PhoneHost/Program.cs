// stand-in for the phone: starts the app as the phone does, prints the screen it shows, and closes it
using System;
using System.Reflection;
using WindowsPhone;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main()
        {
            Device.Start(Assembly.Load("BillReminder"));
            Console.WriteLine();
            Console.Write(Device.Render());
            Device.Close();
        }
    }
}
