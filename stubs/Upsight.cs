// Stand-in for the Upsight push-notification plugin: there is no push service here, so its calls only log.
using System;

public static class Upsight
{
    public static void init()
    {
        Console.Error.WriteLine("Upsight: init (no push service)");
    }

    public static void registerForPushNotifications()
    {
        Console.Error.WriteLine("Upsight: registerForPushNotifications (no push service)");
    }
}
